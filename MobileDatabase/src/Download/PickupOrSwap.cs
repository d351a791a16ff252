/*
 * Turns a customer's recent item sales into pickup records. Within each delivery date and item,
 * every sale with a negative shipped quantity becomes a pickup. If a positive sale of the same
 * item and date shipped exactly that quantity, the two are paired as a swap. The sales window runs
 * back from the cache's sync date by the customer's number of sales-history days.
 */
using System.Collections.Generic;
using System.Linq;

namespace MobileDatabase.Download
{
    public class PickupOrSwap
    {
        public readonly int ItemNid;
        public readonly sollevik.ShortDate DeliveryDate;
        public readonly int QtyPickedUp;
        public readonly int SwapItemNid;
        public readonly int OrderNumber;

        /// <summary>
        /// A zero SwapItemNid means a plain pickup with no delivery paired to it.
        /// </summary>
        public bool IsSwap
        {
            get { return SwapItemNid != 0;}
        }

        public PickupOrSwap(int itemNid, sollevik.ShortDate deliveryDate, int qtyPickedUp, int swapItemNid, int orderNumber)
        {
            ItemNid = itemNid;
            DeliveryDate = deliveryDate;
            QtyPickedUp = qtyPickedUp;
            SwapItemNid = swapItemNid;
            OrderNumber = orderNumber;
        }

        /// <summary>
        /// As an iterator, none of this body, including the cache reads, runs until the result is
        /// enumerated.
        /// </summary>
        public static IEnumerable<PickupOrSwap> GetPickupsAndSwapsForCustomer(MobileCache cache, Customer customer)
        {
            int numberSalesHistoryDays = cache.GetNumberOfSalesHistoryDays(customer);

            sollevik.ShortDate today = cache.SyncDate;

            sollevik.ShortDate earliestSaleDate = today.AddDays(-numberSalesHistoryDays);

            foreach (var saleDateGroup in customer.GetCusItemSalesSortedByOrderedDate(earliestSaleDate).GroupBy(x => x.DeliveryDate))
            {
                var deliveryDate = saleDateGroup.Key;

                foreach (var itemSales in saleDateGroup.GroupBy(x => x.ItemNid))
                {
                    var itemNid = itemSales.Key;
                    // Only item groups with at least one negative sale yield records; groups
                    // holding only positive sales are skipped.
                    var negativeSales = itemSales.Where(x => x.QtyShipped < 0).ToArray();
                    if(!negativeSales.Any()) continue;

                    // now take out swapItems from positive quantities
                    List<CusItemSale> swapItems = itemSales.Where(x => x.QtyShipped > 0).ToList(); // put in a list so we can remove items from list as we find matches

                    foreach (var negativeSale in negativeSales)
                    {
                        int qtyPickedUp = -negativeSale.QtyShipped;
                        int swapQty = 0;
                        int orderNumber = negativeSale.OrderNumber;
                        // For example, QtyShipped -3 gives qtyPickedUp 3, which pairs with the
                        // first positive sale that shipped exactly 3.
                        CusItemSale match = swapItems.FirstOrDefault(x => x.QtyShipped == qtyPickedUp); // match swap sale to pickup sale
                        if (match != null)
                        {
                            swapQty = match.ItemNid;
                            // Removing the match lets each positive sale pair with one pickup
                            // only: two pickups of 3 against one sale of 3 give one swap and one
                            // plain pickup.
                            swapItems.Remove(match);
                        }
                        yield return new PickupOrSwap(itemNid, deliveryDate, qtyPickedUp, swapQty, orderNumber);
                    }
                }
            }
        }
    }
}
