using System.Collections.Generic;
using System.Linq;

namespace sollevik.PricingLogic
{
    /// <summary>
    /// Partition orders by payment terms.
    /// </summary>
    public class PaymentTermsPartitioner : IOrderPartitioner
    {
        OrderCalculatorCache OrderCalculatorCache;

        public PaymentTermsPartitioner(OrderCalculatorCache OrderCalculatorCache)
        {
            this.OrderCalculatorCache = OrderCalculatorCache;
        }

        public IList<OrderPartition> GetOrderPartitions(IDatabaseCache databaseCache, OrderCalculatorCache OrderCalculatorCache, OrderPartition OriginalPartition)
        {
            //Exit early if there are no order lines.
            if (OriginalPartition.Lines.Count == 0)
                return new OrderPartition[] { OriginalPartition };
            
            //Exit early if there is not enough information available.
            if (!OriginalPartition.CusNid.HasValue || OriginalPartition.CusNid == 0)
                return new OrderPartition[] { OriginalPartition };

            //Exit early if the customer doesn't have any special payment terms.
            OrderCalculatorCache.CusNid = OriginalPartition.CusNid.Value;
            // Depends on CusNid being set on the previous line; the cache picks the customer from
            // it.
            var customer = OrderCalculatorCache.CachedCustomer;
            if (!customer.IsPartitionedOnPaymentTerms)
                return new OrderPartition[] { OriginalPartition };
            var specialPaymentTerms = customer.SpecialPaymentTerms;
            if (specialPaymentTerms.Length == 0)
                return new OrderPartition[] { OriginalPartition };

            /*
             Group all lines together by what their main item is as we're going to assume a group of lines wants
             the same payment terms (because if so, there is a minimum price that needs to be met).
             */
            var actions = new Dictionary<Key, List<PartitionLineGroup>>();
            // The false argument is passed to GroupNonProductsWithProducts; its meaning is defined
            // there.
            var lineGroup = PartitionLineGroup.GroupNonProductsWithProducts(databaseCache, OriginalPartition.Lines, false);
            foreach (var g in lineGroup.Where(g => g.HasRealItems))
            {
                int itemInfoPackFamily = databaseCache.GetItemInfo(g.BaseLine.ItemNid).AltPackFamilyNid;
                Key key = new Key()
                              {
                                  PaymentTermsNid = customer.PaymentTermsNid,
                                  ProductSetNid = 0
                              };

                //Use the first special payment term whose product set contains this pack family.
                foreach (var ps in customer.SpecialPaymentTerms)
                {
                    if (OrderCalculatorCache.ProductSetContainsAltPackFamilyNid(ps.ProductSetNid, itemInfoPackFamily))
                    {
                        key = new Key()
                                  {
                                      PaymentTermsNid = ps.PaymentTermsNid,
                                      ProductSetNid = ps.ProductSetNid
                                  };
                        break;
                    }
                }

                //Add to *THE* hash if nobody else used these terms.
                List<PartitionLineGroup> list = null;
                // Key is a struct, so dictionary lookups compare PaymentTermsNid and ProductSetNid
                // by value; two special terms sharing a terms nid but with different product sets
                // still give separate partitions.
                if (!actions.TryGetValue(key, out list))
                    actions[key] = list = new List<PartitionLineGroup>();
                list.Add(g);
            }

            //Add non-products on last - at the end of any hash, since mixed payment terms aren't as important with non-alcohol items.
            foreach (var g in lineGroup.Where(g => !g.HasRealItems))
            {
                // Dictionary enumeration order is not guaranteed, so which product partition gets
                // the non-product lines is not fixed.
                if (actions.Any()) //If the order has products, then we pick the first terms arbitrarily.
                    actions.Values.First().Add(g);
                else    //If there are no products in the order, then use the customer's base terms.
                    (actions[new Key() { PaymentTermsNid = customer.PaymentTermsNid, ProductSetNid = 0 }] = new List<PartitionLineGroup>()).Add(g);
                
            }

            //If there is only one payment terms to deal with, don't bother making new objects.
            if (actions.Count == 1)
                return new OrderPartition[] { OriginalPartition };

            //For each distinct payment term required in the order, create a new order partition - with the associated line items and payment term id.
            List<OrderPartition> answer = new List<OrderPartition>();
            foreach (var pair in actions)
            {
                // Every line group ends up in exactly one partition, so all the original lines are
                // spread across the new partitions; each one takes the terms record name and
                // PaymentTermsNid from its key.
                var p = new OrderPartition(pair.Value.SelectMany(g => g.AllLines), databaseCache.GetPaymentTermsRecName(pair.Key.PaymentTermsNid), OriginalPartition);
                p.PaymentTermsNid = pair.Key.PaymentTermsNid;
                answer.Add(p);
            }

            return answer.ToArray();
        }

        private struct Key
        {
            public int PaymentTermsNid { get; set; }
            public int ProductSetNid { get; set; }
        }
    }
}
