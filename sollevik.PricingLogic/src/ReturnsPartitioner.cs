/*
 * Splits a customer's order into a Sales partition and a Returns partition when the customer wants
 * returns on a separate invoice or the order is bill-and-hold. In every other case, the original
 * partition is returned alone. Lines are first grouped so that each zero-quantity line stays with
 * the nonzero line above it. Whole groups are then sorted by the sign of their lead line's
 * quantity.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Xml.Schema;
using CommonTypes;

namespace sollevik.PricingLogic
{
    public class ReturnsPartitioner : IOrderPartitioner
    {
        public IList<OrderPartition> GetOrderPartitions(IDatabaseCache databaseCache, OrderCalculatorCache OrderCalculatorCache, OrderPartition OriginalPartition)
        {
            // No lines? Get outta here.
            if (OriginalPartition.Lines.Count == 0) return new [] { OriginalPartition };

            // Make sure this is a customer partition
            if (OriginalPartition.CusNid == null || OriginalPartition.CusNid == 0) return new[] { OriginalPartition };

            var Customer = databaseCache.GetCustomerInfo(OriginalPartition.CusNid.Value);
            if (!Customer.ReturnsOnSeparateInvoice && ! OriginalPartition.IsBillAndHold) return new[] { OriginalPartition };

            var LineGroups = PartitionLineGroup.GroupZeroLinesWithParents(databaseCache, OriginalPartition.Lines);

            var Returns = new List<PartitionLineGroup>();
            var Sales = new List<PartitionLineGroup>();

            // Separate things into Sales or Returns
            // Billing codes and empty spaces go into whatever the default is
            var ItemsWithBaseLine = LineGroups.Where(g => g.BaseLine != null);
            var ItemsWithoutBaseLine = LineGroups.Where(g => g.BaseLine == null);
            var ConditionalItems = new List<PartitionLineGroup>();

            foreach (var group in ItemsWithBaseLine)
            {
                if (Customer.ReturnsPartitionerIgnoresBillingCodes)
                {
                    // With this flag set, groups led by billing-code or empty items are held back
                    // and placed only after the sales and returns split is known.
                    var Item = databaseCache.GetItemInfo(group.BaseLine.ItemNid);
                    if (Item.IsBillingCode || Item.IsEmpty)
                    {
                        ConditionalItems.Add(group);
                        continue;
                    }
                }

                // A lead quantity is never zero here, so any group that is not positive is a
                // return.
                if (group.BaseLine.Quantity > 0) Sales.Add(group);
                else Returns.Add(group);
            }

            // Lines without a base are like billing code groups...
            var AbsoluteNoBaseItem = ItemsWithoutBaseLine.SingleOrDefault();
            if (AbsoluteNoBaseItem != null)
            {
                // Leftover groups join Sales if there are any sales, and Returns otherwise, so an
                // order with no positive lines puts them all in Returns.
                if (Sales.Any()) Sales.Add(AbsoluteNoBaseItem);
                else Returns.Add(AbsoluteNoBaseItem);
            }

            if (ConditionalItems.Any())
            {
                if (Sales.Any()) Sales.AddRange(ConditionalItems);
                else Returns.AddRange(ConditionalItems);
            }

            var ResultPartitions = new List<OrderPartition>();

            // Sales is added before Returns, and each new partition copies the original header and
            // appends its label, so "Order" becomes "Order; Sales". Lines come out as sale or
            // return groups in their original order, then the base-less group, then the held-back
            // groups.
            if (Sales.Any()) ResultPartitions.Add(new OrderPartition(Sales.SelectMany(g => g), "Sales", OriginalPartition));
            if (Returns.Any()) ResultPartitions.Add(new OrderPartition(Returns.SelectMany(g => g), "Returns", OriginalPartition));

            return ResultPartitions;
        }
    }

}
