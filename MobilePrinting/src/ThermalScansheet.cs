using System;
using System.Linq;
using sollevik.PricingLogic;

namespace MobilePrinting
{
    internal static class ThermalScansheet
    {
        internal static PrintRequest Generate(PrintInfo pi, Order o)
        {
            // The scansheet is built in order: header, items (grouped by package or in print
            // sequence), then a totals block.
            PrintReport report = new PrintReport(PrintReportType.Scansheet);


            //Print header
            PrintReport.SectionLines tableBegin1 = report.AddSection(new[] { "L1", "R80" });

            tableBegin1.Add(new[] { "Scansheet" });
            tableBegin1.Add(new[] { pi.GetCusRecName(o.ToCusNid) });
            tableBegin1.Add(new[] { "Customer #" + pi.GetCusRecKey(o.ToCusNid), String.Format("{0:MM/dd/yy hh:mmt}", DateTime.Now) });
            tableBegin1.Add(new[] { pi.GetCusShipAdr2(o.ToCusNid) });
            tableBegin1.Add(new[] { String.Format("Driver: {0, -56}", pi.CurrentEmployeeRecName), String.Format("Invoice #{0}", o.OrderNumber) });


            //Print items
            tableBegin1.Add(new string[0]);

            // Determine which lines have multiple prices and/or discounted and/or discount-only lines
            // If 2 lines that have the same price and discount exist, there should be two print sequence lines so that the driver knows to pick more of the same item when he gets from the cooler (line 1) to the back in the warehouse (line 2)
            // If there is a discounted and non-discounted line, there should be 2 print sequence lines
            // If there is a single discount-only line, there should be only 1 print sequence lines 
            var itemNidsWithComplexPricing = o.OrderLines.Where(x => x.QtyShipped != 0).GroupBy(x => x.ItemNid).Where(IsPricingComplex).Select(x => x.Key).ToArray();

            tableBegin1.Add(new string[0]);

            if (pi.MustGroupScansheetsByPackage(o.CompanyNid))
            {
                PrintWithGrouping(pi, report, o, itemNidsWithComplexPricing);                
            }
            else
            {
                PrintWithoutGrouping(pi, report, o, itemNidsWithComplexPricing);                
            }

            //Print Cur Totals
            PrintReport.SectionLines tableBreak = report.AddSection(new[] { "L1", "L8", "L14", "L22", "L28", "L36", "L42", "L50", "L64" });

            tableBreak.Add(new[] { "__________________________________________________________________" });
            tableBreak.Add(new[] { "__________________________________________________________________" });
            tableBreak.Add(new[] { "Cases:", o.XSoldCasesQty.ToString(), "Kegs:", o.XSoldKegsQty.ToString(), "Other:", o.XSoldOtherQty.ToString(), "Total:", o.XSoldTotalQty.ToString() + " items", o.InvoiceTotal.ToString("c2") });
            // The packs total counts only positive shipped lines, so returns are excluded. Each
            // line adds its whole packs, truncated.
            tableBreak.Add(new[] { "Packs:", o.OrderLines.Where(x => x.QtyShipped > 0).Sum(x => GetWholePacksPerLine(pi, x)).ToString() });
            tableBreak.Add(new string[0]);

            return new PrintRequest(pi, report);
        }

        // Determine which lines have multiple prices and/or discounted and/or discount-only lines
        // If 2 lines that have the same price and discount exist, there should be two print sequence lines so that the driver knows to pick more of the same item when he gets from the cooler (line 1) to the back in the warehouse (line 2)
        // If there is a discounted and non-discounted line, there should be 2 print sequence lines
        // If there is a single discount-only line, there should be only 1 print sequence lines 
        private static bool IsPricingComplex(IGrouping<int, OrderLine> orderLinesGroupedByItemNid)
        {
            // Two distinct (UnitPrice, UnitDisc) pairs for one item mark it complex. Identical
            // pairs do not.
            if (orderLinesGroupedByItemNid.GroupBy(y => new { y.UnitPrice, y.UnitDisc }).Count() > 1)
            {
                return true;
            }
            // A line that is only partly discounted, or a discount-only line, also marks the item
            // complex. A line whose discounted quantity is 0 or equal to its shipped quantity does
            // not.
            if (orderLinesGroupedByItemNid.Any(y => (y.QtyDiscounted != 0 && y.QtyDiscounted != y.QtyShipped) || y.IsDiscountOnlyLine))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Converts a line's shipped quantity to cases and multiplies by packs per case, truncating
        /// toward zero. For example, 2.5 cases at 4 packs gives 10, and 0.3 cases at 4 packs gives
        /// 1. Lines without inventory impact count as 0.
        /// </summary>
        private static int GetWholePacksPerLine(PrintInfo pi, OrderLine l)
        {
            if (!l.HasInventoryImpact)
            {
                return 0;
            }
            var packsPerCase = pi.GetItemPacksPerCase(l.ItemNid);
            var casesQty = pi.GetCaseQty(l.ItemNid, l.QtyShipped);
            var rtn = (int) (casesQty.Decimal*packsPerCase);

            return rtn;
        }

        private static void PrintWithoutGrouping(PrintInfo pi, PrintReport report, Order o, int[] itemNidsWithComplexPricing)
        {
            // Lines are indexed through the print-sequence entries, so each OrderLineIndex must be
            // valid for o.OrderLines.
            var orderLinesInPrintSequence = pi.OrderLinePrintSequence.OrderBy(n => n.PrintSequence)
                .Select(n => o.OrderLines[n.OrderLineIndex]);

            foreach (var l in orderLinesInPrintSequence)
            {
                PrintItem(pi, report, o, l, itemNidsWithComplexPricing);
            }
        }

        private static void PrintWithGrouping(PrintInfo pi, PrintReport report, Order o, int[] itemNidsWithComplexPricing)
        {
            // Packages whose lines are all unprintable are dropped, so they get no empty header.
            // Within each package the print-sequence order is kept.
            var prnSeq = pi.OrderLinePrintSequence.OrderBy(n => n.PrintSequence)
                .GroupBy(x => pi.GetItemPackageName(o.OrderLines[x.OrderLineIndex].ItemNid)).Where(x => x.Any(y => IsOrderLinePrintable(o.OrderLines[y.OrderLineIndex])));
            foreach (var g in prnSeq)
            {
                var gHeader = report.AddSection(new[] { "L1" });
                gHeader.Add(new[] { "__________________________________________________________________" });
                gHeader.Add(new[] { g.Key });

                foreach (var seq in g)
                {
                    PrintItem(pi, report, o, o.OrderLines[seq.OrderLineIndex], itemNidsWithComplexPricing);
                }
            }
        }

        private static bool IsOrderLinePrintable(OrderLine c)
        {
            return c.ItemNid != 0 && !c.IsDiscountOnlyLine && !c.IsUsedOnServiceTicket && c.QtyShipped != 0;
        }

        private static void PrintItem(PrintInfo pi, PrintReport report, Order o, OrderLine c, int[] itemNidsWithComplexPricing)
        {
            // Same filter as the grouping check: it skips lines with no item, discount-only lines,
            // service-ticket lines and zero-quantity lines. Negative (return) lines still print.
            if (!IsOrderLinePrintable(c))
            {
                return;
            }

            var tbl = report.AddSection(new[] { "L1", "L22" });

            var rtn = pi.GetItemRetailUpc(c.ItemNid);
            // A missing UPC is passed as an empty string rather than null.
            tbl.AddBarcode(2, 8, 49, 79, PrintReport.PrintBarcode.CodeType.Code39, rtn ?? "", c.QtyShipped.ToString(),
                PrintReport.PrintBarcode.PhatTextSide.LeftOfBarcode);

            tbl.Add(new[] { "__________________________________________________________________" });
            tbl.Add(new[] { string.Empty});
            tbl.Add(new[] { c.ItemRecName });
            tbl.Add(new[] { c.ItemPackName.Trim() == "" ? c.ItemRecKey: c.ItemRecKey + " [" + c.ItemPackName + "]" });

            tbl.Add(new[] { string.IsNullOrEmpty(rtn) ? "NO RETAIL UPC" : "UPC " + rtn, string.Format("{0}: {1}", c.ItemPackName, c.QtyShipped) });

            // Values for the following fields: below:
            //  1. Packs per: packs per case from item v1 definition (its either set in DEX or automatically by the 97 tool in Qbox when QBD is FG version'd)
            //  2. Total packs: actual packs: you would take the cases quantity * the packs per case for the item
            //  3. Unit Price: Price/Cost
            // A)Cases should have an equivalent entry for "Packs per" and "Total packs", because the drive standing in the cooler can already see the case quantity
            // B)If loose beer (kegs) have no price/cost they should not have an entry for "Unit Price" or "Total packs"
            //   Also they shouldn't have an entry for "Packs per" or "Total packs" because since the driver has loaded the kegs himself, he already knows what that's going to be so its a waste of paper.
            //   This is fairly complex data to base the calculation on, but its ok because rare chance you would not have a price/cost attached to kegs
            //C)If Other/Non-taxable items have no price/cost, they should not have "Unit Price" entries. If they don't have packs per case 999, then they should be handled like cases

            int packsPerCase = pi.GetItemPacksPerCase(c.ItemNid);
            var oneCase = pi.GetCaseQty(c.ItemNid, 1);
            var caseDecimal = oneCase.Decimal;
            // This is packs in one case. A result below 1 prints "N/A".
            var mulMe = (int) ((caseDecimal)*packsPerCase);
            var totalPacks = GetWholePacksPerLine(pi, c);
            // When fees are rolled into the price for this customer, the fees are subtracted so
            // the unit price shown leaves them out.
            var unit = pi.RollAdditionalFeesIntoPrice(o.ToCusNid) ? c.UnitPriceLessDisc - c.AdditionalFees : c.UnitPriceLessDisc;
            tbl.Add(new[] { unit.ToString("c2"), string.Format("Packs per: {0}", mulMe < 1 ? "N/A" : mulMe.ToString()) });
            // Complex-priced items show a pointer to the invoice instead of a single extended unit
            // price, because one price would be misleading.
            tbl.Add(new[] { itemNidsWithComplexPricing.Contains(c.ItemNid) ? "---See invoice---" : c.XUnitPriceLessDiscPlusDepositFreightAndDeliveryCharge.ToString("c2"), string.Format("Total packs: {0}", totalPacks < 1 ? "N/A" : totalPacks.ToString()) });

            //Has return reason
            if (c.QtyShipped < 0)
                tbl.Add(new[] { string.Format("Reason: {0}", pi.GetReturnReasonName(c.ItemWriteoffNid)) });
        }
    }
}
