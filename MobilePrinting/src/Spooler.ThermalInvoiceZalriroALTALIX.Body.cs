/*
 * Lays out a thermal invoice on a PrintReport in two passes: Header and Body. Header works out
 * display strings for the customer and order, then adds a fixed seller block and a four-column
 * block of customer and order details. Body has Spooler.SplitDelFreeReturns sort the order's lines
 * into delivered, free and returned index lists. PrintBodySections then totals each group and
 * prints a section for each non-empty group through LineWriter, Subtotal and CaseKegSubtotals.
 * Groups print in this order: delivered, free, combined case/keg totals, then returns with their
 * own totals, with every returned amount sign-flipped.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;

namespace MobilePrinting
{
    public static partial class Spooler
    {
        #region Local types

        private partial class ThermalInvoiceZalriroALTALIX
        {
            #region Print Methods

            /// <summary>
            /// Gathers every value first and prints afterwards. An unset delivery date
            /// (DateTime.MinValue) falls back to the current time, formatted as a two-digit
            /// month/day/year followed by a 12-hour time with an AM/PM marker. A missing license
            /// number or store number prints as "Not on file".
            /// </summary>
            private void Header(PrintInfo pi, sollevik.PricingLogic.Order o, PrintReport report)
            {
                // ** GET INFO NEEDED ****
                DateTime deliveredDate = (o.DeliveredDate != DateTime.MinValue)
                    ? o.DeliveredDate
                    : DateTime.Now;
                // phone
                string cusPhone = pi.GetCusPhoneNumber(o.ToCusNid);
                // delivered
                string delivered = String.Format("{0:MM/dd/yy hh:mmtt}",
                                                 deliveredDate);
                // ship
                string ship = (String.Format("{0}, {1} {2}",
                                             o.ShipCity, o.ShipState, o.ShipZip));
                // lic
                string cusLiqLicNum = (pi.GetCusLiquorLicenseNumber(o.ToCusNid).Length > 0)
                                          ? pi.GetCusLiquorLicenseNumber(o.ToCusNid)
                                          : "Not on file";
                // exp
                if (pi.GetCusLiquorLicenseNumber(o.ToCusNid).Length > 0)
                {
                    String.Format("{0:MM/dd/yy}",
                                                pi.GetCusLiquorLicenseExpirationDate(o.ToCusNid));
                }
                // sales rep
                if (o.SlsEmpNid != 0)
                {
                    var salesRep = o.SlsEmpRecName;
                }
                // terms
                if (o.PaymentTermsNid != 0)
                {
                    var terms = o.PaymentTermsRecName;
                }
                // store num
                string storeNum = (!string.IsNullOrEmpty(pi.GetCusStoreNum(o.ToCusNid)))
                                      ? pi.GetCusStoreNum(o.ToCusNid)
                                      : "Not on file";

                // ** PRINT ***
                // header rows (2-20)
                var headerSection = report.AddSection("L1", "L42", "L53", "L55");
                // Each Add call takes one value per column spec given to AddSection, in the same
                // order; the empty overload adds a blank row.
                headerSection.Add(); // first line of report always blank
                // comapny name and addr
                headerSection.Add("Harborview Beverage Company, Inc.", String.Empty, String.Empty, String.Empty);
                // Together with the row above, these fixed literals form the seller block; only
                // the first column is filled, so changing the seller means editing these strings.
                headerSection.Add("Premier Selections", String.Empty, String.Empty, String.Empty);
                headerSection.Add("100 Sample Street, Unit A", String.Empty, String.Empty, String.Empty);
                headerSection.Add("Anytown, ST 00000", String.Empty, String.Empty, String.Empty);
                headerSection.Add("Permit: 00000", String.Empty, String.Empty, String.Empty);
                headerSection.Add();
                // sold to and customer info
                headerSection.Add("Sold To:", String.Empty, String.Empty, String.Empty);
                // From here each row pairs customer text on the left with a label, a colon and a
                // value in the three right-hand columns.
                headerSection.Add(("Account: " + o.ToCusRecKey), "Delivered", ":", delivered);
                // Due date and invoice number use their default ToString output rather than a
                // fixed pattern like the delivered date above.
                headerSection.Add(String.Empty, "Due Date", ":", o.DueDate.ToString());
                headerSection.Add(String.Empty, "Invoice", ":", o.OrderNumber.ToString());
                // When the first ship address line differs from the customer name, the name goes
                // on the License row and the address on the PO row.
                if (o.ShipAdr1 != o.ToCusRecName)
                {
                    headerSection.Add(o.ToCusRecName, "License", ":", cusLiqLicNum);
                    headerSection.Add(o.ShipAdr1, "PO", ":", o.PoNumber);
                }
                else
                {
                    // When they match, the name column stays blank so the same text is not printed
                    // twice, and the label reads "PO number" instead of "PO".
                    headerSection.Add(String.Empty, "License", ":", cusLiqLicNum);
                    headerSection.Add(o.ShipAdr1, "PO number", ":", o.PoNumber);
                }
                headerSection.Add(o.ShipAdr2, "Truck", ":", o.TrkRecName);
                // The ship string is built as "City, State Zip"; for example Springfield, IL
                // 62701.
                headerSection.Add(ship, "Store", ":", storeNum);
                // Terms, Driver and Sold by print the record names straight from the order.
                headerSection.Add(String.Empty, "Terms", ":", o.PaymentTermsRecName);
                headerSection.Add(String.Empty, "Driver", ":", o.DrvEmpRecName);
                headerSection.Add("Ph: " + cusPhone, "Sold by", ":", o.SlsEmpRecName);
            }
            /// <summary>
            /// Delegates the line sorting to SplitDelFreeReturns and passes the three lists on. The
            /// lists hold positions into o.OrderLines, so they must stay valid for that collection,
            /// because PrintBodySections indexes it directly.
            /// </summary>
            private void Body(PrintInfo pi, sollevik.PricingLogic.Order o, PrintReport report)
            {
                // split the lines from the order into catagories
                List<int> deliveredIndexes;
                List<int> freeIndexes;
                List<int> returnedIndexes;
                // All three lists are filled through out parameters; an empty list means that
                // group's section is skipped later.
                Spooler.SplitDelFreeReturns(pi, o, out deliveredIndexes, out freeIndexes, out returnedIndexes);

                PrintBodySections(pi, o, report, deliveredIndexes
                                                     , freeIndexes, returnedIndexes);
            }

            /// <summary>
            /// Computes all totals first and only then builds the report sections. The section and
            /// header choices depend on which of the three index lists are empty.
            /// </summary>
            private void PrintBodySections(PrintInfo pi, sollevik.PricingLogic.Order o, PrintReport report
                                               , List<int> deliveredIndexes
                                               , List<int> freeIndexes, List<int> returnedIndexes)
            {
                #region Calcs (mega ugly)

                // - Delivered
                IEnumerable<sollevik.PricingLogic.OrderLine> deliveredLines = deliveredIndexes.Select(orderlineIndex => o.OrderLines[orderlineIndex]);
                // The case figure sums QtyShipped times the item's gallons-per-case, for example 3
                // × 2.5 = 7.5. Lines with ItemNid 0, discount-only lines and lines used on a
                // service ticket are left out. deliveredLines is a deferred query, so each Sum
                // walks the index list again.
                decimal extDelCase = deliveredLines.Where(x => x.ItemNid != 0 && !x.IsDiscountOnlyLine && !x.IsUsedOnServiceTicket).Sum(y => y.QtyShipped * pi.GetGallonsPerCase(y.ItemNid));
                // The money sums keep any line whose ItemNid is nonzero, including discount-only
                // lines that the case total leaves out.
                decimal extDelPrice = deliveredLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPrice); // ext del price
                decimal extDelDisc = deliveredLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDisc); // ext del disc
                decimal extDelDep = deliveredLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDeposit);
                decimal extDelDeliveryCharge = deliveredLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDeliveryCharge);
                decimal extDelFreight = deliveredLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitFreight);
                decimal extDelCharges = deliveredLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPriceLessDiscPlusDepositFreightAndDeliveryCharge); // ext del charges
                // Net is charges minus deposit; for example, charges of 120.00 with a deposit of
                // 6.00 give 114.00.
                decimal extDelNet = extDelCharges - extDelDep;
                
                // - Free
                IEnumerable<sollevik.PricingLogic.OrderLine> freeLines = freeIndexes.Select(orderlineIndex => o.OrderLines[orderlineIndex]);
                // The free group is totalled with exactly the same filters as the delivered group.
                decimal extFreCase = freeLines.Where(x => x.ItemNid != 0 && !x.IsDiscountOnlyLine && !x.IsUsedOnServiceTicket).Sum(y => y.QtyShipped * pi.GetGallonsPerCase(y.ItemNid));
                decimal extFrePrice = freeLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPrice); // ext fre price
                decimal extFreDisc = freeLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDisc); // ext fre disc
                decimal extFreDep = freeLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDeposit);
                decimal extFreDeliveryCharge = freeLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDeliveryCharge);
                decimal extFreFreight = freeLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitFreight);
                decimal extFreCharges = freeLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPriceLessDiscPlusDepositFreightAndDeliveryCharge);
                decimal extFreNet = extFreCharges - extFreDep;

                // - Total
                decimal totalCase = extDelCase + extFreCase;
                // Delivered and free cases and deposits are combined for the single case/keg
                // block. Returns stay separate because they print with flipped signs.
                decimal totalDep = extDelDep + extFreDep;

                // - Returned
                IEnumerable<sollevik.PricingLogic.OrderLine> retLines = returnedIndexes.Select(orderlineIndex => o.OrderLines[orderlineIndex]);
                // Returned lines are totalled with the same filters, and their case count also
                // uses QtyShipped.
                decimal extRetCase = retLines.Where(x => x.ItemNid != 0 && !x.IsDiscountOnlyLine && !x.IsUsedOnServiceTicket).Sum(y => y.QtyShipped*pi.GetGallonsPerCase(y.ItemNid)); // ext ret case
                decimal extRetPrice = retLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPrice); // ext ret price
                decimal extRetDisc = retLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDisc); // ext ret disc
                decimal extRetDep = retLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDeposit); // ext ret deposit
                decimal extRetDeliveryCharge = retLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitDeliveryCharge);
                decimal extRetFreight = retLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitFreight);
                decimal extRetCharges = retLines.Where(x => x.ItemNid != 0).Sum(y => y.XUnitPriceLessDiscPlusDepositFreightAndDeliveryCharge);
                // Returned net follows the same charges-minus-deposit rule before it is negated at
                // print time.
                decimal extRetNet = extRetCharges - extRetDep;

                #endregion

                #region Report

                // Subtotals
                // header rows
                var s = report.AddSection("L1", "R15", "L17", "R48", "R56", "R63", "R71", "R80");
                // Guards each adjacent pair of the eight columns, 0–1 through 6–7, so neighbouring
                // values do not run into each other.
                s.PreventCollisionBetween(0, 1);
                s.PreventCollisionBetween(1, 2);
                s.PreventCollisionBetween(2, 3);
                s.PreventCollisionBetween(3, 4);
                s.PreventCollisionBetween(4, 5);
                s.PreventCollisionBetween(5, 6);
                s.PreventCollisionBetween(6, 7);
                // if delivered products, start a section
                if (deliveredIndexes.Count > 0)
                {
                    // print the section header
                    if (returnedIndexes.Count > 0 || freeIndexes.Count > 0)
                    {
                        // When another group also prints, the delivered title gets a proportional
                        // underline above it.
                        s.Add();
                        s.Add(EightyProportionalUnders); 
                        s.Add("DELIVERED PRODUCTS");
                        s.Add();
                    }
                    else
                    {
                        // When delivered is the only group, the title instead follows two blank
                        // rows and carries a trailing underscore rule.
                        s.Add();
                        s.Add();
                        s.Add("DELIVERED PRODUCTS  ______________________________");
                        s.Add();
                    }
                    // These three rows stack the column titles, so each column's heading reads top
                    // to bottom, such as FRONT / LINE / PRICE.
                    s.Add("ITEM", "QTY", "DESCRIPTION", "PACK", "FRONT", "DISC", "NET", "TOTAL");
                    s.Add(string.Empty, string.Empty, string.Empty, "NAME", "LINE", string.Empty, "UNIT", "AMOUNT");
                    s.Add(string.Empty, string.Empty, string.Empty, string.Empty, "PRICE", string.Empty, string.Empty,
                          "COST");
                    s.Add();
                    // print each line
                    foreach (int i in deliveredIndexes)
                    {
                        // LineWriter adds one detail row per order line into this section.
                        // Afterwards Subtotal prints the delivered totals as a separate section.
                        LineWriter(pi, s, o.OrderLines[i]);
                    }

                    // Loop Sub Totals Del 3
                    Subtotal(pi, o, report, extDelPrice, extDelDisc, extDelDep,
                                       extDelDeliveryCharge, extDelFreight, extDelNet,
                                       extDelCharges, SubtotalsType.Delivered);
                }
                // free products
                if (freeIndexes.Count > 0)
                {
                    // new section
                    var f = report.AddSection("L1", "R15", "L17", "R48", "R56", "R63", "R71", "R80");
                    // The free group gets its own section with the same eight columns and the same
                    // collision guards.
                    f.PreventCollisionBetween(0, 1);
                    f.PreventCollisionBetween(1, 2);
                    f.PreventCollisionBetween(2, 3);
                    f.PreventCollisionBetween(3, 4);
                    f.PreventCollisionBetween(4, 5);
                    f.PreventCollisionBetween(5, 6);
                    f.PreventCollisionBetween(6, 7);
                    // print the section header
                    if (deliveredIndexes.Count == 0)
                    {
                        // With no delivered section above it, free lines get a full
                        // delivered-style heading tagged [FREE]. Its style is light or heavy
                        // depending on whether returns follow.
                        if (returnedIndexes.Count > 0)
                        {
                            // there are lines after this one, make it light
                            f.Add();
                            f.Add(EightyProportionalUnders); 
                            f.Add("DELIVERED PRODUCTS [FREE]");
                            f.Add();
                        }
                        else
                        {
                            f.Add();
                            f.Add();
                            f.Add("DELIVERED PRODUCTS [FREE]  ______________________________");
                            f.Add();
                        }
                        // nothing before this one, make it heavy
                        f.Add("ITEM", "QTY", "DESCRIPTION", "PACK", "FRONT", "DISC", "NET", "TOTAL");
                        // Column titles are repeated here only because no delivered section
                        // printed them first.
                        f.Add(string.Empty, string.Empty, string.Empty, "NAME", "LINE", string.Empty, "UNIT", "AMOUNT");
                        f.Add(string.Empty, string.Empty, string.Empty, string.Empty, "PRICE", string.Empty, string.Empty
                              , "COST");
                        f.Add();
                    }
                    else
                    {
                        // Indent less characters when a previous section was displayed
                        // there are lines before this one, make it heavy
                        f.Add();
                        // Otherwise a short banner in the description column is enough, and the
                        // delivered column titles above still apply.
                        f.Add(string.Empty, string.Empty, "*** FREE PRODUCTS ***");
                        f.Add();
                    }
                    // print each line
                    foreach (int i in freeIndexes)
                    {
                        // Free lines go through the same LineWriter as delivered lines; the
                        // Subtotal call after this loop labels them FREE.
                        LineWriter(pi, f, o.OrderLines[i]);
                    }
                    // Loop Sub Totals Fre 3
                    Subtotal(pi, o, report, extFrePrice, extFreDisc, extFreDep,
                                       extFreDeliveryCharge, extFreFreight, extFreNet,
                                       extFreCharges, SubtotalsType.Free);
                }

                // Case & Kegs section
                // print if delivered or free were displayed
                if (deliveredIndexes.Count > 0 || freeIndexes.Count > 0)
                {
                    // Prints one case/keg block covering delivered and free together, and only
                    // when at least one of them printed.
                    CaseKegSubtotals(pi, o, report, totalCase, totalDep, SubtotalsType.DeliveredAndFree);
                }

                // returned products
                if (returnedIndexes.Count > 0)
                {
                    // new section
                    var r = report.AddSection("L1", "R15", "L17", "R48", "R56", "R63", "R71", "R80");
                    // The returned section repeats the eight-column layout and its collision
                    // guards.
                    r.PreventCollisionBetween(0, 1);
                    r.PreventCollisionBetween(1, 2);
                    r.PreventCollisionBetween(2, 3);
                    r.PreventCollisionBetween(3, 4);
                    r.PreventCollisionBetween(4, 5);
                    r.PreventCollisionBetween(5, 6);
                    r.PreventCollisionBetween(6, 7);
                    // print the section header
                    if (deliveredIndexes.Count > 0 || freeIndexes.Count > 0)
                    {
                        // With delivered or free above, returns get the light underlined title;
                        // otherwise they get the heavy standalone one.
                        r.Add();
                        r.Add(EightyProportionalUnders); 
                        r.Add("RETURNED PRODUCTS");
                        r.Add();
                    }
                    else
                    {
                        r.Add();
                        r.Add();
                        r.Add("RETURNED PRODUCTS  ______________________________");
                        r.Add();
                    }
                    r.Add("ITEM", "QTY", "DESCRIPTION", "PACK", "FRONT", "DISC", "NET", "TOTAL");
                    r.Add(string.Empty, string.Empty, string.Empty, "NAME", "LINE", string.Empty, "UNIT", "AMOUNT");
                    // The last title reads CREDIT rather than COST, since these rows are returns.
                    r.Add(string.Empty, string.Empty, string.Empty, string.Empty, "PRICE", string.Empty, string.Empty, "CREDIT");
                    r.Add();
                    // print each line
                    foreach (int i in returnedIndexes)
                    {
                        // Returned lines are written by the same LineWriter as the other groups.
                        LineWriter(pi, r, o.OrderLines[i]);
                    }

                    // Every returned total is sign-flipped before formatting, so a return total of
                    // 40.00 prints as -40.00. Net goes in as XNetUnit and charges as
                    // XUnitPriceLessDiscPlusDeposit, matching the argument order used for the
                    // other groups.
                    Subtotal(pi, o, report, -extRetPrice, -extRetDisc,
                        -extRetDep, -extRetDeliveryCharge, -extRetFreight,
                        -extRetNet, -extRetCharges,
                        SubtotalsType.Returned);

                    // Case & Kegs section
                    CaseKegSubtotals(pi, o, report, -extRetCase, -extRetDep, SubtotalsType.Returned);
                }
                
                #endregion
            }


            /// <summary>
            /// Formats the group's totals with Prc9Format and adds two sections: a one-column
            /// underline, then a six-column subtotal row. Its label comes from subTotalsType, and
            /// the fifth column is left empty.
            /// </summary>
            private void Subtotal(PrintInfo pi, sollevik.PricingLogic.Order o, PrintReport report,
                                  decimal XUnitPrice, decimal XUnitDisc, decimal XUnitDeposit,
                                  decimal XUnitDeliveryCharge, decimal XUnitFreight, decimal XNetUnit, decimal XUnitPriceLessDiscPlusDeposit,
                                  SubtotalsType subTotalsType)
            {
                // Extended S/T
                string sTax =  string.Format(Prc9Format, XUnitPrice);
                string sTaxDisc =  string.Format(Prc9Format, XUnitDisc);
                // The charges column is delivery charge plus freight; for example, 5.00 + 12.50 =
                // 17.50.
                string charges =  string.Format(Prc9Format, (XUnitDeliveryCharge + XUnitFreight));
                // The last column shows the full charges total (price less discount plus deposit,
                // freight and delivery charge), not the net with the deposit taken out.
                string net =  string.Format(Prc9Format, XUnitPriceLessDiscPlusDeposit);

                // proportional line
                var underlineSection = report.AddSection("R80");
                // The underline sits in its own right-aligned single-column section so that it
                // prints above the subtotal row.
                underlineSection.Add(FortyFiveProportionalUnders);

                // add subtotal
                var subtotalSection = report.AddSection("R39", "R49", "R56", "R63", "R71", "R80");
                // Five guards cover the adjacent pairs of the six subtotal columns.
                subtotalSection.PreventCollisionBetween(0, 1);
                subtotalSection.PreventCollisionBetween(1, 2);
                subtotalSection.PreventCollisionBetween(2, 3);
                subtotalSection.PreventCollisionBetween(3, 4);
                subtotalSection.PreventCollisionBetween(4, 5);
                
                // Only Delivered, Free and Returned add a row. Any other value, such as
                // DeliveredAndFree, leaves just the underline already added above.
                switch (subTotalsType)
                {
                    case SubtotalsType.Delivered:
                        subtotalSection.Add("EXTENDED SUB-TOTALS | SOLD", sTax, sTaxDisc, charges, "", net);
                        break;
                    case SubtotalsType.Free:
                        subtotalSection.Add("EXTENDED SUB-TOTALS | FREE", sTax, sTaxDisc, charges, "", net);
                        break;
                    case SubtotalsType.Returned:
                        subtotalSection.Add("EXTENDED SUB-TOTALS | RETURNS", sTax, sTaxDisc, charges, "", net);
                        break;
                }
            }
            #endregion
        }

        #endregion
    }
}
