/*
 * Builds the closing parts of a thermal invoice into a PrintReport: subtotal rows by kind, case
 * and bottle summaries (one overload adding a CRV container summary), the printed form of a single
 * order line, and the footer with totals, payments, balances, term discount and trailing sections.
 * The methods keep no fields of their own. Every input comes in through parameters, chiefly the
 * PrintInfo settings object, the Order and the report. Each method only adds sections and rows to
 * the report it is given and returns nothing. A second nested class drives header, body and footer
 * generation for one report.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using sollevik;
using sollevik.PricingLogic;
using System.Windows.Forms;
using Zebra;
using CommonTypes;
using MobileDatabase;

namespace MobilePrinting
{
    public static partial class Spooler
    {
        private partial class ThermalInvoiceSingleLineNoItemNoUpcNetWithBottles
        {
            /// <summary>
            /// Selects which rows Subtotal and CaseKegSubtotals print. The explicit values 0 to 3
            /// are fixed, so reordering members does not renumber them.
            /// </summary>
            private enum SubtotalsType
            {
                /// <summary>
                /// In CaseKegSubtotals this value alone selects lines with non-negative shipped
                /// quantity. Every other value selects inventory-affecting lines with negative
                /// quantity.
                /// </summary>
                DeliveredAndFree = 0,
                Returned = 1,
                Delivered = 2,
                Free = 3
            }

            /// <summary>
            /// Adds an underline section, then one five-column extended-subtotal row for Delivered,
            /// Returned or Free. DeliveredAndFree matches no case, so it leaves only the underline.
            /// The amounts arrive already totalled. XCRV and o are not read here.
            /// </summary>
            private void Subtotal(
              PrintInfo pi,
              Order o,
              PrintReport report,
              decimal XUnitPrice,
              decimal XUnitDisc,
              decimal XUnitDeposit,
              decimal XUnitPriceLessDiscPlusDeposit,
              decimal XCRV,
              decimal XUnitNet,
              ThermalInvoiceSingleLineNoItemNoUpcNetWithBottles.SubtotalsType subTotalsType)
            {
                // All four amounts share Spooler.Prc9Format so they line up under the per-line
                // columns LineWriter prints with the same format.
                string unitPriceText = string.Format(Spooler.Prc9Format, (object)XUnitPrice);
                string unitDiscText = string.Format(Spooler.Prc9Format, (object)XUnitDisc);
                string priceLessDiscPlusDepositText = string.Format(Spooler.Prc9Format, (object)XUnitPriceLessDiscPlusDeposit);
                string unitNetText = string.Format(Spooler.Prc9Format, (object)XUnitNet);
                // The underline gets its own one-column section so its width is independent of the
                // five subtotal columns below.
                PrintReport.SectionLines underlineSection = report.AddSection(new string[1]
                {
          "R80"
                });
                underlineSection.Add(new string[1]
                {
          Spooler.FortyProportionalUnders
                });
                // Five layout specs, one per cell of each row added below. Every Add on this
                // section must supply exactly five strings in this order.
                PrintReport.SectionLines subtotalSection = report.AddSection(new string[5]
                {
          "R47",
          "R54",
          "R62",
          "R70",
          "R80"
                });
                // Collision prevention is set for each adjacent column pair, 0-1 through 3-4, so
                // neighbouring amounts cannot overprint one another.
                subtotalSection.PreventCollisionBetween(0, 1);
                subtotalSection.PreventCollisionBetween(1, 2);
                subtotalSection.PreventCollisionBetween(2, 3);
                subtotalSection.PreventCollisionBetween(3, 4);
                // With the Illinois tax plugin the Free row's label becomes "EXTENDED SUB-TOTALS |
                // ", four spaces in place of the word.
                string freeLabel = pi.IsIllinoisTaxPluginInstalled ? "    " : "FREE";
                switch (subTotalsType)
                {
                    case ThermalInvoiceSingleLineNoItemNoUpcNetWithBottles.SubtotalsType.Delivered:
                        // The net text sits in the fourth cell and
                        // price-less-discount-plus-deposit in the fifth, which reverses the order
                        // of the two parameters. All three cases keep that order.
                        subtotalSection.Add(new string[5]
                        {
              "EXTENDED SUB-TOTALS | SOLD",
              unitPriceText,
              unitDiscText,
              unitNetText,
              priceLessDiscPlusDepositText
                        });
                        break;
                    case ThermalInvoiceSingleLineNoItemNoUpcNetWithBottles.SubtotalsType.Returned:
                        subtotalSection.Add(new string[5]
                        {
              "EXTENDED SUB-TOTALS | RETURNS",
              unitPriceText,
              unitDiscText,
              unitNetText,
              priceLessDiscPlusDepositText
                        });
                        break;
                    case ThermalInvoiceSingleLineNoItemNoUpcNetWithBottles.SubtotalsType.Free:
                        subtotalSection.Add(new string[5]
                        {
              string.Format("EXTENDED SUB-TOTALS | {0}", (object) freeLabel),
              unitPriceText,
              unitDiscText,
              unitNetText,
              priceLessDiscPlusDepositText
                        });
                        break;
                }
            }

            /// <summary>
            /// Sums quantities and dollars over the order's lines into case and bottle buckets. It
            /// prints a DELIVERED or RETURNED heading and a Cases/Btls/Total block with total
            /// gallons. When the California tax plugin is installed it also prints a CRV container
            /// summary from XCRV and CRVUnits. Delivered and Free get no heading text, only blank
            /// lines, but still use the returns filter.
            /// </summary>
            private void CaseKegSubtotals(
              PrintInfo pi,
              Order o,
              PrintReport report,
              decimal gallons,
              Dictionary<int, decimal> XCRV,
              Dictionary<int, int> CRVUnits,
              ThermalInvoiceSingleLineNoItemNoUpcNetWithBottles.SubtotalsType subtotalType)
            {
                // Case quantity is a decimal because GetCaseQty can give fractional cases. Bottles
                // are counted in whole units.
                decimal caseQty = new decimal(0);
                decimal caseDollars = new decimal(0);
                int bottleQty = 0;
                decimal bottleDollars = new decimal(0);
                // The loop runs over the order lines with no ordering requirement, since it only
                // accumulates sums.
                foreach (OrderLine orderLine in (Collection<OrderLine>)o.OrderLines)
                {
                    // Skips text-only lines (ItemNid 0) and zero quantities. For DeliveredAndFree
                    // a line passes when the quantity is at least 0, which, with zero already
                    // excluded, means positive. For every other type it needs HasInventoryImpact
                    // and a quantity of 0 or less, so negative. Example: quantity -3 with impact
                    // passes for Returned, but quantity -3 without impact is dropped.
                    if ((int)orderLine.ItemNid != 0 && orderLine.QtyShipped != 0 && (subtotalType == ThermalInvoiceSingleLineNoItemNoUpcNetWithBottles.SubtotalsType.DeliveredAndFree ? (orderLine.QtyShipped >= 0 ? 1 : 0) : (!orderLine.HasInventoryImpact || orderLine.QtyShipped > 0 ? 0 : 1)) != 0)
                    {
                        // Wine and liquor items are summed as bottles; everything else is summed
                        // as cases.
                        if (pi.IsWineOrLiquorBottle((int)orderLine.ItemNid))
                        {
                            // Only inventory-affecting lines add to the count, but dollars below
                            // are added for every selected line. A bottle line of quantity 2 at
                            // 10.50 with no inventory impact adds 21.00 to bottleDollars and
                            // nothing to bottleQty.
                            if (orderLine.HasInventoryImpact)
                                bottleQty += orderLine.QtyShipped;
                            bottleDollars += (decimal)orderLine.QtyShipped * orderLine.UnitPriceLessDiscPlusDeposit;
                        }
                        else
                        {
                            if (orderLine.HasInventoryImpact)
                                caseQty += (decimal)pi.GetCaseQty((int)orderLine.ItemNid, orderLine.QtyShipped);
                            caseDollars += (decimal)orderLine.QtyShipped * orderLine.UnitPriceLessDiscPlusDeposit;
                        }
                    }
                }
                // The decimal-to-int cast truncates toward zero, so 2.75 cases prints as 2 and
                // -2.75 as -2. The Total count uses this truncated figure.
                int wholeCases = (int)caseQty;
                // Right-aligned in 11 characters with two decimals, so 1234.5 becomes "
                // 1234.50".
                string caseDollarsText = string.Format("{0,11:#####0.00}", (object)caseDollars);
                string bottleDollarsText = string.Format("{0,11:#####0.00}", (object)bottleDollars);
                // Gallons come in already computed and are right-aligned in 9 characters, so 3.5
                // prints as "     3.50".
                string gallonsText = string.Format("{0,9:#0.00}", (object)gallons);
                string totalDollarsText = string.Format("{0,11:#####0.00}", (object)(caseDollars + bottleDollars));
                PrintReport.SectionLines headingSection = report.AddSection(new string[1]
                {
          "L1"
                });
                // The heading is framed by a blank row above and below. Types without a case in
                // the switch leave just the two blank rows.
                headingSection.Add(new string[0]);
                switch (subtotalType)
                {
                    case ThermalInvoiceSingleLineNoItemNoUpcNetWithBottles.SubtotalsType.DeliveredAndFree:
                        headingSection.Add(new string[1]
                        {
              "DELIVERED"
                        });
                        break;
                    case ThermalInvoiceSingleLineNoItemNoUpcNetWithBottles.SubtotalsType.Returned:
                        headingSection.Add(new string[1]
                        {
              "RETURNED"
                        });
                        break;
                }
                headingSection.Add(new string[0]);
                // Six layout specs, one per cell of each summary row. Only pairs 0-1, 1-2 and 4-5
                // get collision prevention. Column 3 holds CRV text that may run long.
                PrintReport.SectionLines summarySection = report.AddSection(new string[6]
                {
          "L1",
          "R11",
          "R23",
          "L24",
          "R69",
          "R80"
                });
                summarySection.PreventCollisionBetween(0, 1);
                summarySection.PreventCollisionBetween(1, 2);
                summarySection.PreventCollisionBetween(4, 5);
                summarySection.Add(new string[6]
                {
          "Cases",
          wholeCases.ToString(),
          caseDollarsText,
          string.Empty,
          string.Empty,
          string.Empty
                });
                summarySection.Add(new string[6]
                {
          "Btls",
          bottleQty.ToString(),
          bottleDollarsText,
          string.Empty,
          string.Empty,
          string.Empty
                });
                // The Total row's count adds whole cases to bottles. Its dollars are the
                // untruncated sums, so count and dollars follow different rounding.
                summarySection.Add(new string[6]
                {
          "Total",
          (wholeCases + bottleQty).ToString(),
          totalDollarsText,
          string.Empty,
          "Total gallons",
          gallonsText
                });
                summarySection.Add(new string[0]);
                summarySection.Add(new string[0]);
                summarySection.Add(new string[0]);
                // Without the California plugin the method ends after the three blank rows, and
                // XCRV and CRVUnits are never read.
                if (!pi.IsCaliforniaTaxPluginInstalled)
                    return;
                summarySection.Add(new string[6]
                {
          "*** CRV CONTAINER SUMMARY ***",
          string.Empty,
          string.Empty,
          string.Empty,
          string.Empty,
          string.Empty
                });
                // Each container type prints two rows: its name alone, then the units, rate and
                // CRV amount in columns 1 to 3. CRVUnits must hold every key in XCRV, or the
                // indexer below throws KeyNotFoundException.
                foreach (KeyValuePair<int, decimal> keyValuePair in XCRV)
                {
                    CrvContainerInfo crvContainerInfo = pi.GetCrvContainerTypeRecord(keyValuePair.Key);
                    string recName = crvContainerInfo.RecName;
                    int containerUnits = CRVUnits[keyValuePair.Key];
                    decimal taxRate = crvContainerInfo.TaxRate;
                    decimal containerCrv = keyValuePair.Value;
                    // The rate is padded to at least three characters and keeps up to two
                    // decimals, so 0.1 gives " @ 0.1" and 0.05 gives " @ 0.05".
                    string crvRateText = string.Format(" @ {0,3:0.##}", (object)taxRate);
                    // The amount is right-aligned in 9 characters, so 1.2 gives " =      1.20".
                    string crvAmountText = string.Format(" = {0,9:###0.00}", (object)containerCrv);
                    summarySection.Add(new string[6]
                    {
            recName,
            string.Empty,
            string.Empty,
            string.Empty,
            string.Empty,
            string.Empty
                    });
                    summarySection.Add(new string[6]
                    {
            string.Empty,
            containerUnits.ToString(),
            crvRateText,
            crvAmountText,
            string.Empty,
            string.Empty
                    });
                }
                // A second set of three blank rows closes the CRV block. This happens only when
                // the block printed.
                summarySection.Add(new string[0]);
                summarySection.Add(new string[0]);
                summarySection.Add(new string[0]);
            }

            /// <summary>
            /// Same selection, sums and Cases/Btls/Total block as the CRV-taking overload, with no
            /// CRV container summary. The filter and formats here must stay in step with that
            /// overload so both print alike.
            /// </summary>
            private void CaseKegSubtotals(
              PrintInfo pi,
              Order o,
              PrintReport report,
              decimal gallons,
              ThermalInvoiceSingleLineNoItemNoUpcNetWithBottles.SubtotalsType subtotalType)
            {
                decimal caseQty = new decimal(0);
                decimal caseDollars = new decimal(0);
                int bottleQty = 0;
                decimal bottleDollars = new decimal(0);
                foreach (OrderLine orderLine in (Collection<OrderLine>)o.OrderLines)
                {
                    if ((int)orderLine.ItemNid != 0 && orderLine.QtyShipped != 0 && (subtotalType == ThermalInvoiceSingleLineNoItemNoUpcNetWithBottles.SubtotalsType.DeliveredAndFree ? (orderLine.QtyShipped >= 0 ? 1 : 0) : (!orderLine.HasInventoryImpact || orderLine.QtyShipped > 0 ? 0 : 1)) != 0)
                    {
                        if (pi.IsWineOrLiquorBottle((int)orderLine.ItemNid))
                        {
                            if (orderLine.HasInventoryImpact)
                                bottleQty += orderLine.QtyShipped;
                            bottleDollars += (decimal)orderLine.QtyShipped * orderLine.UnitPriceLessDiscPlusDeposit;
                        }
                        else
                        {
                            if (orderLine.HasInventoryImpact)
                                caseQty += (decimal)pi.GetCaseQty((int)orderLine.ItemNid, orderLine.QtyShipped);
                            caseDollars += (decimal)orderLine.QtyShipped * orderLine.UnitPriceLessDiscPlusDeposit;
                        }
                    }
                }
                int wholeCases = (int)caseQty;
                string caseDollarsText = string.Format("{0,11:#####0.00}", (object)caseDollars);
                string bottleDollarsText = string.Format("{0,11:#####0.00}", (object)bottleDollars);
                string gallonsText = string.Format("{0,9:#0.00}", (object)gallons);
                string totalDollarsText = string.Format("{0,11:#####0.00}", (object)(caseDollars + bottleDollars));
                PrintReport.SectionLines headingSection = report.AddSection(new string[1]
                {
          "L1"
                });
                headingSection.Add(new string[0]);
                switch (subtotalType)
                {
                    case ThermalInvoiceSingleLineNoItemNoUpcNetWithBottles.SubtotalsType.DeliveredAndFree:
                        headingSection.Add(new string[1]
                        {
              "DELIVERED"
                        });
                        break;
                    case ThermalInvoiceSingleLineNoItemNoUpcNetWithBottles.SubtotalsType.Returned:
                        headingSection.Add(new string[1]
                        {
              "RETURNED"
                        });
                        break;
                }
                headingSection.Add(new string[0]);
                PrintReport.SectionLines summarySection = report.AddSection(new string[6]
                {
          "L1",
          "R11",
          "R23",
          "L24",
          "R69",
          "R80"
                });
                summarySection.PreventCollisionBetween(0, 1);
                summarySection.PreventCollisionBetween(1, 2);
                summarySection.PreventCollisionBetween(4, 5);
                summarySection.Add(new string[6]
                {
          "Cases",
          wholeCases.ToString(),
          caseDollarsText,
          string.Empty,
          string.Empty,
          string.Empty
                });
                summarySection.Add(new string[6]
                {
          "Btls",
          bottleQty.ToString(),
          bottleDollarsText,
          string.Empty,
          string.Empty,
          string.Empty
                });
                summarySection.Add(new string[6]
                {
          "Total",
          (wholeCases + bottleQty).ToString(),
          totalDollarsText,
          string.Empty,
          "Total gallons",
          gallonsText
                });
                summarySection.Add(new string[0]);
                summarySection.Add(new string[0]);
                summarySection.Add(new string[0]);
            }

            /// <summary>
            /// Writes one order line into a seven-column section w. Lines with ItemNid 0 print only
            /// their name. Discount-only lines with a non-negative discount print a discount
            /// sentence. Other lines print quantity, pack, name and four amounts, plus up to two
            /// wrapped name rows. Any line with a negative quantity then gets a return-reason row.
            /// </summary>
            private void LineWriter(PrintInfo pi, PrintReport.SectionLines w, OrderLine line)
            {
                if ((int)line.ItemNid == 0)
                {
                    w.Add(new string[1] { line.ItemRecName });
                }
                else
                {
                    // These amounts use Prc9Format so they align with the subtotal rows Subtotal
                    // prints.
                    string unitPriceText = string.Format(Spooler.Prc9Format, (object)line.UnitPrice);
                    string extendedText = string.Format(Spooler.Prc9Format, (object)line.XUnitPriceLessDiscPlusDeposit);
                    string unitDiscText = string.Format(Spooler.Prc9Format, (object)line.UnitDisc);
                    string unitPriceLessDiscText = string.Format(Spooler.Prc9Format, (object)line.UnitPriceLessDisc);
                    string name1 = "";
                    string name2 = "";
                    string name3 = "";
                    // The item name is split at width 26 into up to three parts. The parts after
                    // the first become continuation rows when non-empty.
                    Spooler.SplitRecName(line.ItemRecName, 26, out name1, out name2, out name3);
                    // The quantity is printed unsigned, so a return of -4 shows 4. The sign is
                    // instead carried by the extended amount and the reason row.
                    string qtyText = Math.Abs(line.QtyShipped).ToString();
                    // Argument {1} is the quantity and {0} the discount, so 4 units at 0.25 off
                    // read "=> 4 discounted @ $0.25 off" under a US culture. Currency uses two or
                    // four decimals to follow MoneyX.Decimals.
                    string discountText = string.Format("=> {1} discounted @ {0} off", (object)line.UnitDisc.ToString(MoneyX.Decimals == MoneyX.eDecimals.two ? "c2" : "c4"), (object)qtyText);
                    // For a negative quantity the extended amount is printed with its sign
                    // flipped. Otherwise it prints as stored.
                    string signedExtendedText = line.QtyShipped < 0 ? string.Format(Spooler.Prc9Format, (object)(-line.XUnitPriceLessDiscPlusDeposit)) : extendedText;
                    // Only discount-only lines with a discount of zero or more use the sentence
                    // layout. A negative discount falls through to the normal row.
                    if (line.IsDiscountOnlyLine && line.UnitDisc >= new decimal(0))
                    {
                        w.Add(new string[7]
                        {
              "",
              "",
              discountText,
              "",
              "",
              "",
              signedExtendedText
                        });
                    }
                    else
                    {
                        w.Add(new string[7]
                        {
              qtyText,
              line.ItemPackName,
              name1,
              unitPriceText,
              unitDiscText,
              unitPriceLessDiscText,
              signedExtendedText
                        });
                        if (name2 != "")
                            w.Add(new string[7] { " ", " ", name2, " ", " ", " ", " " });
                        if (name3 != "")
                            w.Add(new string[7] { " ", " ", name3, " ", " ", " ", " " });
                    }
                    // Non-negative quantities are done here. Only returns get the reason row,
                    // looked up from ItemWriteoffNid.
                    if (line.QtyShipped >= 0)
                        return;
                    w.Add(new string[1]
                    {
            "Reason: " + pi.GetReturnReasonName((int)line.ItemWriteoffNid)
                    });
                }
            }

            /// <summary>
            /// Adds a three-column footer section with the signature labels, sales, credits, tax,
            /// discount, delivery and invoice total. It draws a box holding either the currency
            /// total or "DO NOT PAY", then prints payment lines and balance, total savings and a
            /// per-payment breakdown below the box. It finishes with AR balance, term-discount
            /// offer, IDOR, delivery discrepancies, barcodes and ads, each added only under its own
            /// condition except the ads.
            /// </summary>
            private void Footer(PrintInfo pi, Order o, List<MobilePayment> p, PrintReport report)
            {
                // There are three outcomes: "Received by:" on a final invoice, "REVIEW INVOICE" on
                // a review that shows dollars, and "THIS IS NOT A FINAL INVOICE" on a review that
                // hides them.
                string receivedBy = pi.IsReviewInvoice ? "REVIEW INVOICE" : "Received by:";
                if (pi.IsReviewInvoice && !pi.HandheldShowDollarsForInvoiceReview)
                    receivedBy = "THIS IS NOT A FINAL INVOICE";
                // A review invoice never prints the receiver's name. That also makes the box below
                // use the shorter first argument.
                string receivedByName = pi.IsReviewInvoice ? string.Empty : o.ReceivedBy;
                PrintReport.SectionLines footerSection = report.AddSection(new string[3]
                {
          "L1",
          "R69",
          "R80"
                });
                footerSection.Add(new string[1]
                {
          Spooler.EightyProportionalUnders
                });
                footerSection.Add(new string[0]);
                footerSection.Add(new string[3]
                {
          receivedBy,
          "Total sales",
          string.Format("{0,11:#####0.00}", (object)o.XSoldTotalDollars)
                });
                footerSection.Add(new string[3]
                {
          receivedByName,
          "Total credits",
          string.Format("{0,11:#####0.00}", (object)o.XReturnedTotalDollars)
                });
                // Tax rows use the same 11-wide amount format as the other footer figures so they
                // stay in one column.
                Spooler.PrintTaxBreakdown(footerSection, pi, o, "{0,11:#####0.00}");
                // The discount row prints if either the percentage or the amount is non-zero, so a
                // 0% row can appear when only an amount is set.
                if (o.OffInvoiceDiscPct != 0 || o.DiscountAmt != new decimal(0))
                {
                    string discountLabel = string.Format("{0}% Customer discount", (object)o.OffInvoiceDiscPct);
                    footerSection.Add(new string[3]
                    {
            string.Empty,
            discountLabel,
            string.Format("{0,11:#####0.00}", (object)o.DiscountAmt)
                    });
                }
                if (o.TotalAllFreightAndDeliveryCharges != new decimal(0))
                    footerSection.Add(new string[3]
                    {
            string.Empty,
            "Delivery charge",
            string.Format("{0,11:#####0.00}", (object)o.TotalAllFreightAndDeliveryCharges)
                    });
                string orderTotalString = string.Format("{0,11:#####0.00}", (object)o.TotalChargedOrCredited);
                // Two renderings of the same total are made: the padded plain number for the total
                // row and a currency string for the box.
                string orderTotalDollarString = string.Format("{0:C2}", (object)o.TotalChargedOrCredited);
                footerSection.Add(new string[0]);
                footerSection.Add(new string[3]
                {
          string.Empty,
          "Invoice total",
          orderTotalString
                });
                // The box's first argument is 4 when no receiver name prints and 5 when one does.
                // A review that hides dollars puts "DO NOT PAY" in the box instead of the amount.
                if (pi.IsReviewInvoice && !pi.HandheldShowDollarsForInvoiceReview)
                    footerSection.AddBox(string.IsNullOrEmpty(receivedByName) ? 4 : 5, 8, 1, 40, "DO NOT PAY");
                else
                    footerSection.AddBox(string.IsNullOrEmpty(receivedByName) ? 4 : 5, 8, 1, 40, orderTotalDollarString);
                // Receipt strings are gathered here and printed only after
                // EnsureNextLineIsBelowLastBox, so the breakdown lands under the box.
                List<string> paymentBreakdown = new List<string>();
                // The payment block runs when there is at least one payment or when the order is
                // EFT. Listed payments take precedence over the EFT layout.
                if (p != null && p.Count > 0 || o.IsEft)
                {
                    if (p != null && p.Count > 0)
                    {
                        decimal totalPaid = new decimal(0);
                        foreach (MobilePayment mobilePayment in p)
                        {
                            // Every payment counts toward totalPaid, whatever its type, including
                            // the default case.
                            totalPaid += mobilePayment.PaymentAmount;
                            string receipt = "";
                            switch (mobilePayment.PaymentType)
                            {
                                case ePaymentType.Check:
                                    string checkLabel = string.IsNullOrEmpty(mobilePayment.CheckNumber) ? "Check" : "Check #" + mobilePayment.CheckNumber;
                                    string checkSeparator = "  ";
                                    decimal checkAmount = mobilePayment.PaymentAmount;
                                    string checkAmountText = checkAmount.ToString("C");
                                    receipt = checkLabel + checkSeparator + checkAmountText;
                                    break;
                                case ePaymentType.Voucher:
                                    string voucherLabel = string.IsNullOrEmpty(mobilePayment.VoucherNumber) ? "Voucher" : "Voucher #" + mobilePayment.VoucherNumber;
                                    string voucherSeparator = "  ";
                                    decimal voucherAmount = mobilePayment.PaymentAmount;
                                    string voucherAmountText = voucherAmount.ToString("C");
                                    receipt = voucherLabel + voucherSeparator + voucherAmountText;
                                    break;
                                case ePaymentType.Cash:
                                    string cashLabel = string.IsNullOrEmpty(mobilePayment.ReceiptNumber) ? "Cash" : "Cash receipt #" + mobilePayment.ReceiptNumber;
                                    string cashSeparator = "  ";
                                    decimal cashAmount = mobilePayment.PaymentAmount;
                                    string cashAmountText = cashAmount.ToString("C");
                                    receipt = cashLabel + cashSeparator + cashAmountText;
                                    break;
                                case ePaymentType.EFT:
                                    string eftLabel = string.IsNullOrEmpty(mobilePayment.ReceiptNumber) ? "EFT" : "EFT receipt #" + mobilePayment.ReceiptNumber;
                                    string eftSeparator = "  ";
                                    decimal eftAmount = mobilePayment.PaymentAmount;
                                    string eftAmountText = eftAmount.ToString("C");
                                    receipt = eftLabel + eftSeparator + eftAmountText;
                                    break;
                                case ePaymentType.Coupon:
                                    string couponLabel = string.IsNullOrEmpty(mobilePayment.CouponNumber) ? "Coupon" : "Coupon #" + mobilePayment.CouponNumber;
                                    string couponSeparator = "  ";
                                    decimal couponAmount = mobilePayment.PaymentAmount;
                                    string couponAmountText = couponAmount.ToString("C");
                                    receipt = couponLabel + couponSeparator + couponAmountText;
                                    break;
                                case ePaymentType.CreditCard:
                                    string creditCardLabel = "Credit card  ";
                                    decimal creditCardAmount = mobilePayment.PaymentAmount;
                                    string creditCardAmountText = creditCardAmount.ToString("C");
                                    receipt = creditCardLabel + creditCardAmountText;
                                    break;
                                case ePaymentType.CreditInvoice:
                                    // Credit-invoice payments take their invoice number from
                                    // CheckNumber and always print the '#' prefix, even when that
                                    // number is empty.
                                    string creditInvoiceLabel = "Credit invoice #";
                                    string creditInvoiceNumber = mobilePayment.CheckNumber;
                                    string creditInvoiceSeparator = "  ";
                                    decimal creditInvoiceAmount = mobilePayment.PaymentAmount;
                                    string creditInvoiceAmountText = creditInvoiceAmount.ToString("C");
                                    receipt = creditInvoiceLabel + creditInvoiceNumber + creditInvoiceSeparator + creditInvoiceAmountText;
                                    break;
                                default:
                                    string unknownLabel = "Unknown payment type  ";
                                    decimal unknownAmount = mobilePayment.PaymentAmount;
                                    string unknownAmountText = unknownAmount.ToString("C");
                                    receipt = unknownLabel + unknownAmountText;
                                    break;
                            }
                            // Every branch builds a non-empty label, so each payment gets one
                            // breakdown entry.
                            if (!string.IsNullOrEmpty(receipt))
                                paymentBreakdown.Add(receipt);
                        }
                        // Payments print as a negative figure, so 50.00 paid shows as -50.00
                        // beneath the totals.
                        footerSection.Add(new string[3]
                        {
              string.Empty,
              "Payment",
              string.Format("{0,11:#####0.00}", (object)-totalPaid)
                        });
                        if (o.EarlyPayDiscountAmt != new decimal(0))
                            footerSection.Add(new string[3]
                            {
                string.Empty,
                "Less term discount",
                string.Format("{0,11:#####0.00}", (object)-o.EarlyPayDiscountAmt)
                            });
                        // The balance is the receivable remaining after the early-pay discount,
                        // minus what was paid. With 100.00 remaining and 120.00 paid it is -20.00,
                        // labelled "Credit" and printed with its minus sign.
                        decimal balance = (decimal)o.GetReceivableInfo().TotalReceivableRemainingAfterEarlyPayDiscount - totalPaid;
                        string balanceLabel = balance < new decimal(0) ? "Credit" : "Due";
                        footerSection.Add(new string[3]
                        {
              string.Empty,
              balanceLabel,
              string.Format("{0,11:#####0.00}", (object)balance)
                        });
                    }
                    else
                    {
                        // An EFT order with no recorded payments shows the whole invoice total as
                        // paid. It is labelled CC when the payment terms process cards in person,
                        // otherwise EFT.
                        if (pi.GetPaymentTermsRecord(o.PaymentTermsNid).PaymentProcessing == ePaymentProcessing.eCreditCardInPersonMobile)
                            footerSection.Add(new string[3]
                            {
                string.Empty,
                "CC Payment",
                string.Format("{0,11:#####0.00}", (object)-o.TotalChargedOrCredited)
                            });
                        else
                            footerSection.Add(new string[3]
                            {
                string.Empty,
                "EFT Payment",
                string.Format("{0,11:#####0.00}", (object)-o.TotalChargedOrCredited)
                            });
                        // The amount due is a fixed 0.00 in this layout.
                        decimal amountDue = new decimal(0);
                        footerSection.Add(new string[3]
                        {
              string.Empty,
              "Due",
              string.Format("{0,11:#####0.00}", (object)amountDue)
                        });
                    }
                }
                // Savings add the order-level discount to the extended per-unit discount. The row
                // prints only when that sum is non-zero.
                decimal totalDiscountSavings = o.DiscountAmt + o.XUnitDisc;
                if (totalDiscountSavings != new decimal(0))
                    footerSection.Add(new string[3]
                    {
            string.Empty,
            "Total discount savings",
            string.Format("{0,11:#####0.00}", (object)totalDiscountSavings)
                    });
                // Must come after all boxed-area rows and before the breakdown so free text does
                // not overlap the total box.
                footerSection.EnsureNextLineIsBelowLastBox();
                if (paymentBreakdown.Count > 0)
                {
                    footerSection.Add(new string[0]);
                    footerSection.Add(new string[3]
                    {
            "Payment breakdown",
            string.Empty,
            string.Empty
                    });
                    // Each receipt is indented five spaces under the "Payment breakdown" heading,
                    // in the order the payments were listed.
                    foreach (string receipt in paymentBreakdown)
                        footerSection.Add(new string[3]
                        {
              "     " + receipt,
              string.Empty,
              string.Empty
                        });
                }
                // A blank row always precedes this block when it is enabled. A prior balance
                // prints when it is non-zero, even if negative, but a past-due amount prints only
                // when positive.
                if (pi.PrintARBalanceOnHandheldInvoices)
                {
                    decimal arBalance = pi.GetARBalance(o.ToCusNid);
                    decimal pastDueAmount = pi.GetPastDueAmount(o.ToCusNid);
                    footerSection.Add(new string[0]);
                    if (arBalance != new decimal(0))
                        footerSection.Add(new string[3]
                        {
              string.Format("*** Prior account balance: {0:C2} as of {1:MM/dd/yyyy}", (object)arBalance, (object)pi.TimeOfLastFullSync),
              string.Empty,
              string.Empty
                        });
                    if (pastDueAmount > new decimal(0))
                        footerSection.Add(new string[3]
                        {
              string.Format("*** Past due: {0:C2}", (object)pastDueAmount),
              string.Empty,
              string.Empty
                        });
                }
                // The offer prints only when a positive early-pay discount is possible. Paying
                // early costs the total minus that discount, so 200.00 with a possible 4.00
                // discount offers 196.00.
                if (o.EarlyPayDiscountAmtPossible > new decimal(0))
                {
                    decimal earlyPayAmount = o.TotalChargedOrCredited - o.EarlyPayDiscountAmtPossible;
                    footerSection.Add(new string[0]);
                    footerSection.Add(new string[0]);
                    footerSection.Add(new string[3]
                    {
            "*** TERM DISCOUNT AVAILABLE ***",
            string.Empty,
            string.Empty
                    });
                    footerSection.Add(new string[3]
                    {
            string.Format("Pay only {0:C2} on or before {1:MM/dd/yy}", (object)earlyPayAmount, (object)o.EarlyPayByDate),
            string.Empty,
            string.Empty
                    });
                    footerSection.Add(new string[3]
                    {
            string.Format("For additional savings of {0:C2}", (object)o.EarlyPayDiscountAmtPossible),
            string.Empty,
            string.Empty
                    });
                }
                // The IDOR section, discrepancies, barcodes and ads are added as their own report
                // sections after the footer section, in this order.
                if (pi.GetCusIDORFlag(o.ToCusNid))
                    Spooler.PrintIDOR(pi, o, report);
                // Discrepancies are collected only for deliveries of downloaded orders and for
                // returns. They print only when at least one list is non-empty and the print
                // setting allows it.
                if (o.OrderType == eOrderType.DeliveryOfDownloadedOrder || o.OrderType == eOrderType.Return)
                {
                    List<Spooler.Discrepency> delDisc;
                    List<Spooler.Discrepency> retDisc;
                    Spooler.CollectDeliveryAndReturnDiscrepencies(o, out delDisc, out retDisc);
                    if ((retDisc.Count != 0 || delDisc.Count != 0) && pi.PrintDeliveryDiscrepanciesOnHandheldInvoices)
                        Spooler.SpoolInvoiceFooterPrintDiscrepencies(pi, report, delDisc, retDisc);
                }
                if (pi.PrintBarcodesOnHHInvoicesFlag(o.ToCusNid))
                    Spooler.SpoolInvoiceFooterUPCCodes(pi, report, o);
                Spooler.SpoolInvoiceFooterAds(pi, report);
            }
        }

        private partial class ThermalInvoiceZalriroALTALIX
        {
            internal ThermalInvoiceZalriroALTALIX()
            {
            }

            /// <summary>
            /// Fills one report in three steps: header, then body, then footer. Each step receives
            /// the same report, and only the footer also receives the payment list p.
            /// </summary>
            public void Generate(
              PrintReport report,
              PrintInfo pi,
              Order o,
              List<MobileDatabase.MobilePayment> p)
            {
                this.Header(pi, o, report);
                this.Body(pi, o, report);
                this.Footer(pi, o, p, report);
            }
        }
    }
}
