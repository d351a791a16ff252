/*
 * Prints the body of a thermal invoice by splitting order lines into delivered, free and returned
 * sections, each with its own header, pack-grouped item lines and subtotals. PrintBodySections
 * totals each section from its lines, writes a header whose style depends on which other sections
 * are present, and calls WritePackageGroups to print the lines. It then shifts the
 * negative-discount amounts into price, discount or total, depending on whether additional fees
 * are rolled into price, before calling Subtotal. WritePackageGroups prints each line through
 * LineWriter and adds up a case count and balance per pack group, folding in fees from
 * CalculateFees. Sections reach the report in a fixed order: delivered, free, combined case
 * subtotals, then returned, whose amounts are passed negated.
 */
namespace MobilePrinting
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using sollevik.PricingLogic;

    public static partial class Spooler
    {
        private partial class ThermalInvoiceTwoLineUPCByPack
        {
            /// <summary>
            /// Each index list holds positions into o.OrderLines, and an index outside that range
            /// throws in the Select below. An empty list prints nothing for its section, but its
            /// totals are still computed as zero.
            /// </summary>
            private void PrintBodySections(
                PrintInfo pi, 
                Order o, 
                PrintReport report, 
                List<int> deliveredIndexes, 
                List<int> freeIndexes, 
                List<int> returnedIndexes)
            {
                // Read once per customer; the same flag decides how negative unit discounts are
                // applied in every section below.
                bool rAFIP = pi.RollAdditionalFeesIntoPrice(o.ToCusNid);

                // ToArray builds the array once, so the eight sums below do not each re-run the
                // projection over o.OrderLines.
                OrderLine[] deliveredLines = deliveredIndexes.Select(orderlineIndex => o.OrderLines[orderlineIndex]).ToArray();

                // Multiplies each shipped quantity by the per-item factor from pi, skipping lines
                // with ItemNid 0, discount-only lines and service-ticket lines; for example, 3
                // shipped with a factor of 2 gives 6.
                decimal deliveredCaseTotal = deliveredLines.Where(x => x.ItemNid != 0 && !x.IsDiscountOnlyLine && !x.IsUsedOnServiceTicket).Sum(y => y.QtyShipped * pi.GetGallonsPerCase(y.ItemNid));
                decimal deliveredPrice = deliveredLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPrice);
                // Only positive discounts are summed here; negative ones are handled after the
                // lines are printed.
                decimal deliveredDisc = deliveredLines.Where(x => x.ItemNid != 0 && 0 < x.UnitDisc).Sum(y => y.XUnitDisc);
                decimal deliveredDeposit = deliveredLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDeposit);
                decimal deliveredPriceLessDiscPlusDeposit = deliveredLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPriceLessDiscPlusDeposit);
                decimal deliveredDelivery = deliveredLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDeliveryCharge);
                decimal deliveredFreight = deliveredLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitFreight);
                decimal deliveredTotal = deliveredLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPriceLessDiscPlusDepositFreightAndDeliveryCharge);
                // For example, a total of 110.00 that includes 10.00 of deposit gives 100.00.
                decimal deliveredTotalLessDeposit = deliveredTotal - deliveredDeposit;

                OrderLine[] freeLines = freeIndexes.Select(orderlineIndex => o.OrderLines[orderlineIndex]).ToArray();

                // Same filters and arithmetic as the delivered figures, applied to the free lines.
                decimal freeCaseTotal = freeLines.Where(x => x.ItemNid != 0 && !x.IsDiscountOnlyLine && !x.IsUsedOnServiceTicket).Sum(y => y.QtyShipped * pi.GetGallonsPerCase(y.ItemNid));
                decimal freePrice = freeLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPrice);
                decimal freeDisc = freeLines.Where(x => x.ItemNid != 0 && 0 < x.UnitDisc).Sum(y => y.XUnitDisc);
                decimal freeDeposit = freeLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDeposit);
                decimal freePriceLessDiscPlusDeposit = freeLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPriceLessDiscPlusDeposit);
                decimal freeDelivery = freeLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDeliveryCharge);
                decimal freeFreight = freeLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitFreight);
                decimal freeTotal = freeLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPriceLessDiscPlusDepositFreightAndDeliveryCharge);
                decimal freeTotalLessDeposit = freeTotal - freeDeposit;

                OrderLine[] returnedLines = returnedIndexes.Select(orderlineIndex => o.OrderLines[orderlineIndex]).ToArray();

                // Same filters and arithmetic again, for returned lines; the results are negated
                // when passed to Subtotal.
                decimal returnedCaseTotal = returnedLines.Where(x => x.ItemNid != 0 && !x.IsDiscountOnlyLine && !x.IsUsedOnServiceTicket).Sum(y => y.QtyShipped * pi.GetGallonsPerCase(y.ItemNid));
                decimal returnedPrice = returnedLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPrice);
                decimal returnedDisc = returnedLines.Where(x => x.ItemNid != 0 && 0 < x.UnitDisc).Sum(y => y.XUnitDisc);
                decimal returnedDeposit = returnedLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDeposit);
                decimal returnedPriceLessDiscPlusDeposit = returnedLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPriceLessDiscPlusDeposit);
                decimal returnedDelivery = returnedLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDeliveryCharge);
                decimal returnedFreight = returnedLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitFreight);
                decimal returnedTotal = returnedLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPriceLessDiscPlusDepositFreightAndDeliveryCharge);
                decimal returnedTotalLessDeposit = returnedTotal - returnedDeposit;

                // Returned quantities and deposits are left out of these combined figures and get
                // their own negated CaseSubtotals call.
                decimal totalCaseCount = deliveredCaseTotal + freeCaseTotal;
                decimal totalDeposit = deliveredDeposit + freeDeposit;

                // Seven column specifications; every Add below passes at most seven values in the
                // same order, and each adjacent pair of columns is guarded against overlap.
                PrintReport.SectionLines line1 = report.AddSection("L1", "R12", "L14", "R50", "R59", "R70", "R80");
                line1.PreventCollisionBetween(0, 1);
                line1.PreventCollisionBetween(1, 2);
                line1.PreventCollisionBetween(2, 3);
                line1.PreventCollisionBetween(3, 4);
                line1.PreventCollisionBetween(4, 5);
                line1.PreventCollisionBetween(5, 6);

                if (0 < deliveredIndexes.Count)
                {
                    // When another section will also print, the title sits under a full rule line;
                    // when delivered is the only section, the title carries its own trailing
                    // underscores instead.
                    if (0 < returnedIndexes.Count || 0 < freeIndexes.Count)
                    {
                        line1.Add();
                        line1.Add(Spooler.EightyProportionalUnders);
                        line1.Add("DELIVERED PRODUCTS");
                        line1.Add();
                    }
                    else
                    {
                        line1.Add();
                        line1.Add();
                        line1.Add("DELIVERED PRODUCTS  ______________________________");
                        line1.Add();
                    }

                    line1.Add("ITEM", "QTY", "DESCRIPTION", "FRONT", "DISC", "NET", "TOTAL");
                    line1.Add(string.Empty, string.Empty, string.Empty, "LINE", string.Empty, "UNIT", "AMOUNT");
                    line1.Add(string.Empty, string.Empty, string.Empty, "PRICE", string.Empty, string.Empty, "COST");
                    line1.Add();

                    // Lines print before the negative-discount adjustment below, so that
                    // adjustment changes only the subtotal figures.
                    WritePackageGroups(deliveredIndexes, o, line1, pi);

                    // With positive quantities this sum is negative; for example, UnitDisc -0.50
                    // on 4 shipped gives -2.00. When fees are rolled in, subtracting it raises a
                    // price of 100.00 to 102.00. Otherwise it is added to the total less deposit,
                    // lowering 100.00 to 98.00.
                    decimal NegUnitDiscountExtendedTotal = deliveredLines.Where(x => x.ItemNid != 0 && 0 > x.UnitDisc).Sum(y => y.UnitDisc * y.QtyShipped);

                    if (rAFIP)
                    {
                        deliveredPrice -= NegUnitDiscountExtendedTotal;
                    }
                    else
                    {
                        deliveredTotalLessDeposit += NegUnitDiscountExtendedTotal;
                    }

                    Subtotal(pi, o, report, deliveredPrice, deliveredDisc, deliveredDeposit, deliveredDelivery, deliveredFreight, deliveredTotalLessDeposit, deliveredPriceLessDiscPlusDeposit, SubtotalsType.Delivered);
                }

                if (0 < freeIndexes.Count)
                {
                    // The free section gets its own section object with the same seven-column
                    // layout as the delivered one.
                    PrintReport.SectionLines line2 = report.AddSection("L1", "R12", "L14", "R50", "R59", "R70", "R80");
                    line2.PreventCollisionBetween(0, 1);
                    line2.PreventCollisionBetween(1, 2);
                    line2.PreventCollisionBetween(2, 3);
                    line2.PreventCollisionBetween(3, 4);
                    line2.PreventCollisionBetween(4, 5);
                    line2.PreventCollisionBetween(5, 6);

                    // The full title and column header print only when no delivered section came
                    // first; otherwise a marker in the description column is enough, because the
                    // delivered header is already above.
                    if (0 == deliveredIndexes.Count)
                    {
                        if (0 < returnedIndexes.Count)
                        {
                            line2.Add();
                            line2.Add(Spooler.EightyProportionalUnders);
                            line2.Add("DELIVERED PRODUCTS [FREE]");
                            line2.Add();
                        }
                        else
                        {
                            line2.Add();
                            line2.Add();
                            line2.Add("DELIVERED PRODUCTS [FREE]  ______________________________");
                            line2.Add();
                        }

                        line2.Add("ITEM", "QTY", "DESCRIPTION", "FRONT", "DISC", "NET", "TOTAL");
                        line2.Add(string.Empty, string.Empty, string.Empty, "LINE", string.Empty, "UNIT", "AMOUNT");
                        line2.Add(string.Empty, string.Empty, string.Empty, "PRICE", string.Empty, string.Empty, "COST");
                        line2.Add();
                    }
                    else
                    {
                        line2.Add();
                        line2.Add(string.Empty, string.Empty, "*** FREE PRODUCTS ***");
                        line2.Add();
                    }

                    WritePackageGroups(freeIndexes, o, line2, pi);

                    // Only when fees are rolled in, the same negative-discount amount is
                    // subtracted from both price and discount; otherwise the free totals go to
                    // Subtotal unchanged.
                    if (rAFIP)
                    {
                        decimal NegUnitDiscountExtendedTotal = freeLines.Where(x => x.ItemNid != 0 && 0 > x.UnitDisc).Sum(y => y.UnitDisc * y.QtyShipped);
                        freePrice -= NegUnitDiscountExtendedTotal;
                        freeDisc -= NegUnitDiscountExtendedTotal;
                    }

                    Subtotal(pi, o, report, freePrice, freeDisc, freeDeposit, freeDelivery, freeFreight, freeTotalLessDeposit, freePriceLessDiscPlusDeposit, SubtotalsType.Free);
                }

                // A single case subtotal covers delivered and free together, and it prints only
                // when at least one of them has lines.
                if (0 < deliveredIndexes.Count || 0 < freeIndexes.Count)
                {
                    CaseSubtotals(pi, o, report, totalCaseCount, totalDeposit, SubtotalsType.DeliveredAndFree);
                }

                if (0 < returnedIndexes.Count)
                {
                    PrintReport.SectionLines line3 = report.AddSection("L1", "R12", "L14", "R50", "R59", "R70", "R80");
                    line3.PreventCollisionBetween(0, 1);
                    line3.PreventCollisionBetween(1, 2);
                    line3.PreventCollisionBetween(2, 3);
                    line3.PreventCollisionBetween(3, 4);
                    line3.PreventCollisionBetween(4, 5);
                    line3.PreventCollisionBetween(5, 6);

                    // Same choice of title style as the delivered section: a rule line when other
                    // sections precede, trailing underscores when returns are the only section.
                    if (0 < deliveredIndexes.Count || 0 < freeIndexes.Count)
                    {
                        line3.Add();
                        line3.Add(Spooler.EightyProportionalUnders);
                        line3.Add("RETURNED PRODUCTS");
                        line3.Add();
                    }
                    else
                    {
                        line3.Add();
                        line3.Add();
                        line3.Add("RETURNED PRODUCTS  ______________________________");
                        line3.Add();
                    }

                    line3.Add("ITEM", "QTY", "DESCRIPTION", "FRONT", "DISC", "NET", "TOTAL");
                    line3.Add(string.Empty, string.Empty, string.Empty, "LINE", string.Empty, "UNIT", "AMOUNT");
                    // The last column reads CREDIT rather than COST, since these amounts are
                    // passed as credits.
                    line3.Add(string.Empty, string.Empty, string.Empty, "PRICE", string.Empty, string.Empty, "CREDIT");
                    line3.Add();

                    WritePackageGroups(returnedIndexes, o, line3, pi);

                    // Unlike the delivered section, when fees are not rolled in the amount is
                    // taken from the discount rather than added to the total.
                    decimal NegUnitDiscountExtendedTotal = returnedLines.Where(x => x.ItemNid != 0 && 0 > x.UnitDisc).Sum(y => y.UnitDisc * y.QtyShipped);

                    if (rAFIP)
                    {
                        returnedPrice -= NegUnitDiscountExtendedTotal;
                    }
                    else
                    {
                        returnedDisc -= NegUnitDiscountExtendedTotal;
                    }

                    // Each amount is negated, so a returned price of 50.00 reaches Subtotal as
                    // -50.00; the case total and deposit are negated the same way for
                    // CaseSubtotals.
                    Subtotal(pi, o, report, -returnedPrice, -returnedDisc, -returnedDeposit, -returnedDelivery, -returnedFreight, -returnedTotalLessDeposit, -returnedPriceLessDiscPlusDeposit, SubtotalsType.Returned);
                    CaseSubtotals(pi, o, report, -returnedCaseTotal, -returnedDeposit, SubtotalsType.Returned);
                }
            }

            /// <summary>
            /// Prints the lines at the given indexes grouped by the keys from GetPackGroupings.
            /// Each group gets a leading blank line, its printed lines, a separator, and a summary
            /// row holding the group's case count and balance.
            /// </summary>
            private void WritePackageGroups(List<int> indexes, Order o, PrintReport.SectionLines w, PrintInfo pi)
            {
                Dictionary<string, List<int>> groups = Spooler.GetPackGroupings(pi, indexes, o);

                foreach (string group in groups.Keys)
                {
                    // Both running figures reset for each group, so each summary row covers only
                    // its own group.
                    int caseTotal = 0;
                    decimal balDue = 0;

                    w.Add();

                    bool rAFIP = pi.RollAdditionalFeesIntoPrice(o.ToCusNid);

                    foreach (int i in groups[group])
                    {
                        OrderLine line = o.OrderLines[i];

                        // Skipped lines are neither printed nor counted. When fees are rolled in,
                        // balDue already picks up negative discount-only amounts through the
                        // extendedFees from CalculateFees for the line they are associated with.
                        if (rAFIP && line.IsDiscountOnlyLine && line.UnitDisc < 0)
                        {
                            continue;
                        }

                        // Applies whatever the fee setting: a discount-only line with a negative
                        // discount and a negative quantity is always left out.
                        if (line.UnitDisc < 0 && line.IsDiscountOnlyLine && line.QtyShipped < 0)
                        {
                            continue;
                        }

                        this.LineWriter(pi, w, o, line);

                        decimal unitFees = 0, extendedFees = 0;
                        this.CalculateFees(o, line, out unitFees, out extendedFees);

                        // Fees are added when they are rolled into price, or for any return line,
                        // whatever the setting.
                        if (rAFIP || line.QtyShipped < 0)
                        {
                            // A negative quantity flips the sign; for example, a line total of
                            // 12.00 with 1.50 of fees and QtyShipped -2 lowers balDue by 13.50.
                            balDue += (o.OrderLines[i].QtyShipped < 0 ? -1 : 1)
                                * (line.XUnitPriceLessDiscPlusDepositFreightAndDeliveryCharge + extendedFees);
                        }
                        else
                        {
                            balDue += (o.OrderLines[i].QtyShipped < 0 ? -1 : 1)
                                * line.XUnitPriceLessDiscPlusDepositFreightAndDeliveryCharge;
                        }

                        // Math.Abs makes returned quantities count upward, so QtyShipped -3 adds
                        // 3; discount-only and service-ticket lines add nothing.
                        caseTotal += (o.OrderLines[i].IsDiscountOnlyLine
                            || o.OrderLines[i].IsUsedOnServiceTicket
                            ? 0
                            : Math.Abs(line.QtyShipped));
                    }

                    w.Add(string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, "----------------------------------------------------");
                    // The case count goes in the QTY column and the upper-cased group key in the
                    // description column; N2 formats the balance with group separators and two
                    // decimals under the current culture.
                    w.Add(string.Empty, caseTotal.ToString(), group.ToUpper(), string.Empty, string.Empty, string.Empty, balDue.ToString("N2"));
                }
            }

            /// <summary>
            /// Only associated discount-only lines with a negative UnitDisc contribute, and both
            /// outputs stay zero when there are none. For example, UnitDisc -0.25 on 8 shipped
            /// gives unitFees -0.25 and extendedFees 2.00, since the extended amount is the negated
            /// product.
            /// </summary>
            private void CalculateFees(Order o, OrderLine line, out decimal unitFees, out decimal extendedFees)
            {
                unitFees = 0;
                extendedFees = 0;

                foreach (OrderLine discountOnlyLine in o.GetAssociatedDiscountOnlyLines(line))
                {
                    if (0 > discountOnlyLine.UnitDisc)
                    {
                        unitFees += discountOnlyLine.UnitDisc;
                        extendedFees -= (discountOnlyLine.UnitDisc * discountOnlyLine.QtyShipped);
                    }
                }
            }
        }
    }
}
