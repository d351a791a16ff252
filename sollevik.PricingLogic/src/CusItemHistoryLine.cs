/*
 * Builds a customer's item purchase history from raw order-line rows. Rows are grouped by order
 * ticket and walked in Seq order. Each row that has a price and is not fully discounted starts a
 * history entry. Each zero-price discount row that follows it is attached to that entry's
 * AutoDiscLines. Then, for every distinct item and price among the entries, a one-unit trial line
 * is run through the current order's discount calculator. Any qualifying freebie discounts are
 * added as extra auto-discount lines on each matching entry. IsMatch identifies an entry by item,
 * date, price and ticket.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace sollevik.PricingLogic
{
    public class CusItemHistoryLine
    {
        public int QtyShipped { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal UnitDisc { get; set; }
        public decimal? CMAOnAmt { get; set; }
        public decimal? CTMOnAmt { get; set; }
        public decimal? CCFOnAmt { get; set; }
        public decimal? CMAOffAmt { get; set; }
        public decimal? CTMOffAmt { get; set; }
        public decimal? CCFOffAmt { get; set; }
        public decimal? RebateAmount { get; set; }
        public int? Promo1Nid { get; set; }
        public int OrderTicketNumber { get; set; }
        public DateTime OrderedDate { get; set; }
        public int ItemNid { get; set; }
        public decimal UnitDeposit { get; set; }
        public List<CusItemHistoryLine> AutoDiscLines { get; set; }

        /// <summary>
        /// Requires Order to supply both DatabaseCache and OrderCalculatorCache. Entries come back
        /// grouped by ticket in the order the grouping yields them, and within a ticket by Seq.
        /// </summary>
        public static CusItemHistoryLine[] GetHistoryLinesWithGroupedAutoDiscountLines(Order Order, RawCusItemHistoryLine[] rawLines)
        {
            var retval = new List<CusItemHistoryLine>();

            var grouped = from x in rawLines
                          group x by x.OrderTicketNumber;
            
            foreach (var gr in grouped)
            {
                // Seq order matters: a discount row is attached to whichever priced row came most
                // recently before it in the same ticket.
                var lines = gr.OrderBy(x => x.Seq);

                var lastLine = int.MinValue;

                // Declared inside the ticket loop, so discount rows can never attach to an entry
                // from another ticket.
                CusItemHistoryLine currentLine = null;

                foreach (var line in lines)
                {
                    // The on-invoice discount total must stay below the price. For example, price
                    // 10, UnitDisc 2 and CMAOnAmt 3 with the other amounts null gives 5 < 10, so a
                    // new entry starts. A priced row discounted to 10 or more starts nothing and
                    // adds nothing. Any discount rows after it then attach to the previous entry,
                    // if there is one.
                    if (line.UnitPrice > 0 && line.UnitDisc + (line.CMAOnAmt ?? 0) + (line.CTMOnAmt ?? 0) + (line.CCFOnAmt ?? 0) < line.UnitPrice)
                    {
                        currentLine = new CusItemHistoryLine()
                        {
                            QtyShipped = line.QtyShipped,
                            UnitPrice = line.UnitPrice,
                            UnitDisc = line.UnitDisc,
                            RebateAmount = line.RebateAmount,
                            Promo1Nid = line.Promo1Nid,
                            OrderedDate = line.OrderedDate,
                            OrderTicketNumber = line.OrderTicketNumber,
                            ItemNid = line.ItemNid,
                            CMAOnAmt = line.CMAOnAmt,
                            CTMOnAmt = line.CTMOnAmt,
                            CCFOnAmt = line.CCFOnAmt,
                            UnitDeposit = line.UnitDeposit,
                            CMAOffAmt = line.CMAOffAmt,
                            CTMOffAmt = line.CTMOffAmt,
                            CCFOffAmt = line.CCFOffAmt
                        };
                        
                        retval.Add(currentLine);

                        // Every entry gets a list here. The freebie pass below relies on that when
                        // it adds to AutoDiscLines on each entry.
                        currentLine.AutoDiscLines = new List<CusItemHistoryLine>();

                        lastLine = line.Seq;
                    }
                    else if (line.UnitPrice == 0 && line.UnitDisc != 0)
                    {
                        if (currentLine == null)
                            continue; // should never happen

                        if (line.UnitDisc == line.UnitPrice)
                            continue; // caused by RemoveAutoDiscountsForClone which is used when cloning an auto-disc line
                        
                        // get rid of discounts they told us to not even consider when items are on return order lines
                        if (line.Promo1Nid != null && Order.DatabaseCache.PromoIsAdditionFeeIgnoresHistoryForReturns(line.Promo1Nid.Value)) 
                            continue;

                        // Copies the raw row's amounts but not UnitDeposit, which stays at its
                        // default of zero.
                        var autoLine = new CusItemHistoryLine()
                        {
                            QtyShipped = line.QtyShipped,
                            UnitPrice = line.UnitPrice,
                            UnitDisc = line.UnitDisc,
                            RebateAmount = line.RebateAmount,
                            Promo1Nid = line.Promo1Nid,
                            OrderedDate = line.OrderedDate,
                            OrderTicketNumber = line.OrderTicketNumber,
                            ItemNid = line.ItemNid,
                            CMAOnAmt = line.CMAOnAmt,
                            CTMOnAmt = line.CTMOnAmt,
                            CCFOnAmt = line.CCFOnAmt,
                            CMAOffAmt = line.CMAOffAmt,
                            CTMOffAmt = line.CTMOffAmt,
                            CCFOffAmt = line.CCFOffAmt
                        };

                        currentLine.AutoDiscLines.Add(autoLine);
                    }
                }
            }
            
            // now go find the applicable grouped promos applied for free goods that making up the current order would be hypothetically qualified to receive
            foreach (var grp in retval.GroupBy(x => new { x.ItemNid, x.UnitPrice }))
            {
                // A one-unit line priced like the history entry lets the calculator report which
                // freebies that item and price would earn under the current order's context.
                var tmpline = new OrderLine(Order.DatabaseCache) { ItemNid = grp.Key.ItemNid, QtyOrderedAndShipped = 1, UnitPrice = grp.Key.UnitPrice, Parent = Order };
                var fnol = new List<FreebieNeedingNewOrderLine>();
                Order.OrderCalculatorCache.ComputeDiscounts(new[] { tmpline }, fnol);
                
                // Where is deferred, so this filter is evaluated again for every entry in the
                // group.
                var applicableFreebies = fnol.Where(x => Order.DatabaseCache.PromoIsAdditionFeeIgnoresHistoryForReturns(x.PromoSectionNid));

                foreach (var x in grp)
                {
                    foreach (var freebie in applicableFreebies)
                    {
                        // Price is left at zero, so the added line has the same shape as a real
                        // auto-discount row. The promo and quantity come from the history entry,
                        // not from the freebie.
                        var freebieForHistory = new CusItemHistoryLine()
                        {
                            QtyShipped = x.QtyShipped,
                            UnitDisc = freebie.UnitDisc,
                            Promo1Nid = x.Promo1Nid,
                            OrderedDate = x.OrderedDate,
                            OrderTicketNumber = x.OrderTicketNumber,
                            ItemNid = x.ItemNid
                        };

                        x.AutoDiscLines.Add(freebieForHistory);
                    }
                }
            }
            
            return retval.ToArray();
        }
        
        /// <summary>
        /// Two entries match when item, ordered date, unit price and ticket agree. Quantity,
        /// discounts and promo are not compared. Decimal equality is numeric, so 10.0 and 10.00
        /// match.
        /// </summary>
        public bool IsMatch(CusItemHistoryLine item)
        {
            if (item == null)
                return false;

            return this.ItemNid == item.ItemNid && this.OrderedDate.Equals(item.OrderedDate) && this.UnitPrice.Equals(item.UnitPrice) && this.OrderTicketNumber == item.OrderTicketNumber;
        }
    }

    /// <summary>
    /// The row shape as read from the source. Seq sets the order of rows within one ticket and is
    /// not carried into the built entries.
    /// </summary>
    public class RawCusItemHistoryLine
    {
        public int QtyShipped { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal UnitDisc { get; set; }
        public decimal? CMAOnAmt { get; set; }
        public decimal? CTMOnAmt { get; set; }
        public decimal? CCFOnAmt { get; set; }
        public decimal? CMAOffAmt { get; set; }
        public decimal? CTMOffAmt { get; set; }
        public decimal? CCFOffAmt { get; set; }
        public decimal? RebateAmount { get; set; }
        public int? Promo1Nid { get; set; }
        public int OrderTicketNumber { get; set; }
        public DateTime OrderedDate { get; set; }
        public int ItemNid { get; set; }
        public int Seq { get; set; }
        public decimal UnitDeposit { get; set; }
    }
}
