using System;
using System.IO;
using System.Linq;
using MobileDatabase;
using sollevik.PricingLogic;
using Xunit;

namespace ralteVan.Tests
{
    /// <summary>
    /// 007's pricing rules on the sample route: price sheets, promotions, deposits, sales tax, payment-terms
    /// partitions and sell status, through orders made as the handheld makes them (OrderCreator) on a
    /// MobileCache of the test's own. Expected figures are worked out by hand from the sample data.
    /// </summary>
    [Collection("MoneyX.Decimals")] // loading the route sets MoneyX.Decimals
    public class PricingRulesTests
    {
        readonly MobileCache _cache;

        public PricingRulesTests()
        {
            MobileCache.SetFolders(Route.NewDataFolder(true), null);
            _cache = MobileCache.LoadFromDisk(MobileFolders.Singleton);
        }

        Order NewOrder(int cusNid, params int[] itemsAndQtys)
        {
            var order = OrderCreator.PrepareNewOrder(_cache, _cache.MobileDownload.Customer(cusNid), 0, 7, false, true, true);
            for (int i = 0; i < itemsAndQtys.Length; i += 2)
                order.AddOrderLine(itemsAndQtys[i], itemsAndQtys[i + 1], itemsAndQtys[i + 1]);
            return order;
        }

        /// <summary>
        /// Corner Market (101) buys at the STD sheet and pays 7.25% on taxable items; Westside Office (103) buys
        /// at the OFFICE sheet (STD + 10%) and pays no tax. Cola takes 1.00 off a case at any quantity and a
        /// 1.20 deposit; Orange Soda takes 0.50 off only from 5 cases on; Iced Tea has no tax class.
        /// </summary>
        [Theory]
        [InlineData(101, 1001, 2, 15.99, 1.00, 1.20, 2.17)] // tax 7.25% of 31.98 - 2.00 = 29.98
        [InlineData(101, 1004, 3, 6.99, 0.00, 0.00, 1.52)]  // tax 7.25% of 20.97
        [InlineData(101, 1006, 2, 14.25, 0.00, 0.00, 0.00)] // not a taxable item
        [InlineData(101, 1005, 7, 11.50, 0.50, 0.00, 5.58)] // qualifies; tax 7.25% of 80.50 - 3.50 = 77.00
        [InlineData(103, 1005, 4, 12.65, 0.00, 0.00, 0.00)] // one case short of the promotion; customer not taxable
        [InlineData(103, 1005, 5, 12.65, 0.50, 0.00, 0.00)]
        public void LineIsPricedDiscountedAndTaxed(int cusNid, int itemNid, int qty, double price, double disc, double deposit, double tax)
        {
            var order = NewOrder(cusNid, itemNid, qty);
            var line = order.OrderLines.Single();
            Assert.Equal(new[] { (decimal)price, (decimal)disc, (decimal)deposit }, new[] { line.UnitPrice, line.UnitDisc, line.UnitDeposit });
            Assert.Equal((decimal)tax, order.SalesTax);
            Assert.Equal(qty * ((decimal)price - (decimal)disc + (decimal)deposit) + (decimal)tax, order.InvoiceTotal);
        }

        /// <summary>
        /// Corner Market is partitioned on payment terms and buys tea (product set 1) on COD, all else on NET30;
        /// Harbor Deli is not partitioned.
        /// </summary>
        [Theory]
        [InlineData(101, new[] { 1001, 2, 1004, 1 }, "NET30 1001,1004 42.05")] // tax 7.25% of 29.98 + 6.99
        [InlineData(101, new[] { 1001, 2, 1006, 2 }, "COD 1006 28.50|NET30 1001 34.55")]
        [InlineData(102, new[] { 1001, 2, 1006, 2 }, "COD 1001,1006 63.05")]
        public void OrderIsSplitIntoInvoicesByPaymentTerms(int cusNid, int[] itemsAndQtys, string expected)
        {
            var invoices = NewOrder(cusNid, itemsAndQtys).GetPartitionedOrders();
            var described = invoices.Select(x => string.Format("{0} {1} {2}", _cache.MobileDownload.PaymentTerms(x.PaymentTermsNid).RecKey,
                string.Join(",", x.OrderLines.Select(l => l.ItemNid)), x.InvoiceTotal.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)));
            Assert.Equal(expected, string.Join("|", described.OrderBy(x => x)));
        }

        /// <summary>
        /// A line that fits the stock is no over-commit, whether or not part of it is on backorder.
        /// </summary>
        [Fact]
        public void BackorderedLineThatFitsStockIsNotCut()
        {
            var order = NewOrder(101, 1001, 1);
            order.OrderLines.Single().QtyBackordered = 1;
            var inventory = new AvailableInventory(_cache, order.IsInventoryComingFromTheDeliveryTruck, order.OrderNumber, 0, 0, 0) { TicketQtys = new ItemQtys(order, false) };
            var cut = new OrderCutMobile(_cache, order, OrderCut.CutMode.CutQtyOrderedAndShipped, false, inventory, order.ToCusNid);
            Assert.False(cut.HasSomethingToCut());
        }

        [Theory]
        [InlineData(102, 1005, AuthorizedItemStatus.Blacklisted, "Item is blacklisted")]
        [InlineData(101, 1005, AuthorizedItemStatus.OK, "")]
        public void CustomerMayNotBuyABlacklistedItem(int cusNid, int itemNid, AuthorizedItemStatus expected, string message)
        {
            var status = NewOrder(cusNid).GetSellStatus(itemNid);
            Assert.Equal(expected, status);
            Assert.Equal(message, Order.GetSellStatusMessage(status));
        }
    }
}
