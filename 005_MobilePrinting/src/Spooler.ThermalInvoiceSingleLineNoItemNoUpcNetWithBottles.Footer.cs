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
            private enum SubtotalsType
            {
                DeliveredAndFree = 0,
                Returned = 1,
                Delivered = 2,
                Free = 3
            }

            /// <summary>
            /// Prints one extended subtotal row for sold, returned or free lines. The deposit and
            /// CRV arguments are accepted but never printed.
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
                string str1 = string.Format(Spooler.Prc9Format, (object)XUnitPrice);
                string str2 = string.Format(Spooler.Prc9Format, (object)XUnitDisc);
                string str3 = string.Format(Spooler.Prc9Format, (object)XUnitPriceLessDiscPlusDeposit);
                string str4 = string.Format(Spooler.Prc9Format, (object)XUnitNet);
                PrintReport.SectionLines sectionLines1 = report.AddSection(new string[1]
                {
          "R80"
                });
                sectionLines1.Add(new string[1]
                {
          Spooler.FortyProportionalUnders
                });
                PrintReport.SectionLines sectionLines2 = report.AddSection(new string[5]
                {
          "R47",
          "R54",
          "R62",
          "R70",
          "R80"
                });
                // Each adjacent pair of right-aligned columns is guarded so that a wide price
                // cannot overprint its neighbour on the 80-column layout.
                sectionLines2.PreventCollisionBetween(0, 1);
                sectionLines2.PreventCollisionBetween(1, 2);
                sectionLines2.PreventCollisionBetween(2, 3);
                sectionLines2.PreventCollisionBetween(3, 4);
                // With the Illinois tax plugin the Free label is blank padding of the same width.
                // This keeps the column text the same length in both cases.
                string str5 = pi.IsIllinoisTaxPluginInstalled ? "    " : "FREE";
                // DeliveredAndFree has no case here, so for that type only the underline section
                // is printed and no subtotal row.
                switch (subTotalsType)
                {
                    case ThermalInvoiceSingleLineNoItemNoUpcNetWithBottles.SubtotalsType.Delivered:
                        sectionLines2.Add(new string[5]
                        {
              "EXTENDED SUB-TOTALS | SOLD",
              str1,
              str2,
              str4,
              str3
                        });
                        break;
                    case ThermalInvoiceSingleLineNoItemNoUpcNetWithBottles.SubtotalsType.Returned:
                        sectionLines2.Add(new string[5]
                        {
              "EXTENDED SUB-TOTALS | RETURNS",
              str1,
              str2,
              str4,
              str3
                        });
                        break;
                    case ThermalInvoiceSingleLineNoItemNoUpcNetWithBottles.SubtotalsType.Free:
                        sectionLines2.Add(new string[5]
                        {
              string.Format("EXTENDED SUB-TOTALS | {0}", (object) str5),
              str1,
              str2,
              str4,
              str3
                        });
                        break;
                }
            }

            /// <summary>
            /// Prints the case, bottle and gallon summary for either delivered or returned lines,
            /// followed by the CRV container summary. The overload below omits that summary.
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
                decimal num1 = new decimal(0);
                decimal num2 = new decimal(0);
                int num3 = 0;
                decimal num4 = new decimal(0);
                foreach (OrderLine orderLine in (Collection<OrderLine>)o.OrderLines)
                {
                    // Selects lines with a real item and nonzero quantity. For DeliveredAndFree
                    // the quantity must be positive, since zero was already excluded. For every
                    // other type the line must be a return with inventory impact, so a negative
                    // quantity on a line without inventory impact appears in neither block.
                    if ((int)orderLine.ItemNid != 0 && orderLine.QtyShipped != 0 && (subtotalType == ThermalInvoiceSingleLineNoItemNoUpcNetWithBottles.SubtotalsType.DeliveredAndFree ? (orderLine.QtyShipped >= 0 ? 1 : 0) : (!orderLine.HasInventoryImpact || orderLine.QtyShipped > 0 ? 0 : 1)) != 0)
                    {
                        if (pi.IsWineOrLiquorBottle((int)orderLine.ItemNid))
                        {
                            // Bottle counts add only lines with inventory impact, but the dollar
                            // total below adds every selected line. A line without inventory
                            // impact can therefore move the dollars without moving the count.
                            if (orderLine.HasInventoryImpact)
                                num3 += orderLine.QtyShipped;
                            num4 += (decimal)orderLine.QtyShipped * orderLine.UnitPriceLessDiscPlusDeposit;
                        }
                        else
                        {
                            // The case count comes from GetCaseQty, not the raw unit quantity, so
                            // bottles shipped loose inside a case item convert to fractional cases
                            // here.
                            if (orderLine.HasInventoryImpact)
                                num1 += (decimal)pi.GetCaseQty((int)orderLine.ItemNid, orderLine.QtyShipped);
                            num2 += (decimal)orderLine.QtyShipped * orderLine.UnitPriceLessDiscPlusDeposit;
                        }
                    }
                }
                // The cast to int drops the fractional part of the case total, so 3.75 cases
                // prints as 3. The dollar subtotal still counts every unit.
                int num5 = (int)num1;
                string str1 = string.Format("{0,11:#####0.00}", (object)num2);
                string str2 = string.Format("{0,11:#####0.00}", (object)num4);
                string str3 = string.Format("{0,9:#0.00}", (object)gallons);
                string str4 = string.Format("{0,11:#####0.00}", (object)(num2 + num4));
                PrintReport.SectionLines sectionLines1 = report.AddSection(new string[1]
                {
          "L1"
                });
                sectionLines1.Add(new string[0]);
                switch (subtotalType)
                {
                    case ThermalInvoiceSingleLineNoItemNoUpcNetWithBottles.SubtotalsType.DeliveredAndFree:
                        sectionLines1.Add(new string[1]
                        {
              "DELIVERED"
                        });
                        break;
                    case ThermalInvoiceSingleLineNoItemNoUpcNetWithBottles.SubtotalsType.Returned:
                        sectionLines1.Add(new string[1]
                        {
              "RETURNED"
                        });
                        break;
                }
                sectionLines1.Add(new string[0]);
                PrintReport.SectionLines sectionLines2 = report.AddSection(new string[6]
                {
          "L1",
          "R11",
          "R23",
          "L24",
          "R69",
          "R80"
                });
                sectionLines2.PreventCollisionBetween(0, 1);
                sectionLines2.PreventCollisionBetween(1, 2);
                sectionLines2.PreventCollisionBetween(4, 5);
                sectionLines2.Add(new string[6]
                {
          "Cases",
          num5.ToString(),
          str1,
          string.Empty,
          string.Empty,
          string.Empty
                });
                sectionLines2.Add(new string[6]
                {
          "Btls",
          num3.ToString(),
          str2,
          string.Empty,
          string.Empty,
          string.Empty
                });
                // The total count adds whole cases and individual bottles together as though they
                // were one unit, for example 3 cases plus 12 bottles prints 15. The dollar total
                // is the exact sum of the two subtotals.
                sectionLines2.Add(new string[6]
                {
          "Total",
          (num5 + num3).ToString(),
          str4,
          string.Empty,
          "Total gallons",
          str3
                });
                sectionLines2.Add(new string[0]);
                sectionLines2.Add(new string[0]);
                sectionLines2.Add(new string[0]);
                // The CRV container summary prints only when the California tax plugin is
                // installed. Without it the section ends after the three blank lines above.
                if (!pi.IsCaliforniaTaxPluginInstalled)
                    return;
                sectionLines2.Add(new string[6]
                {
          "*** CRV CONTAINER SUMMARY ***",
          string.Empty,
          string.Empty,
          string.Empty,
          string.Empty,
          string.Empty
                });
                // Prints one pair of rows per CRV container type: its name, then units, rate and
                // amount. The rows come out in the order the dictionary enumerates its keys.
                foreach (KeyValuePair<int, decimal> keyValuePair in XCRV)
                {
                    CrvContainerInfo crvContainerInfo = pi.GetCrvContainerTypeRecord(keyValuePair.Key);
                    string recName = crvContainerInfo.RecName;
                    // This lookup uses the indexer, so every key in XCRV must also exist in
                    // CRVUnits or it throws KeyNotFoundException. The caller has to fill both
                    // dictionaries with the same container keys.
                    int num6 = CRVUnits[keyValuePair.Key];
                    decimal taxRate = crvContainerInfo.TaxRate;
                    decimal num7 = keyValuePair.Value;
                    string str5 = string.Format(" @ {0,3:0.##}", (object)taxRate);
                    string str6 = string.Format(" = {0,9:###0.00}", (object)num7);
                    sectionLines2.Add(new string[6]
                    {
            recName,
            string.Empty,
            string.Empty,
            string.Empty,
            string.Empty,
            string.Empty
                    });
                    sectionLines2.Add(new string[6]
                    {
            string.Empty,
            num6.ToString(),
            str5,
            str6,
            string.Empty,
            string.Empty
                    });
                }
                sectionLines2.Add(new string[0]);
                sectionLines2.Add(new string[0]);
                sectionLines2.Add(new string[0]);
            }

            /// <summary>
            /// Same as the overload above, but without the CRV container summary.
            /// </summary>
            private void CaseKegSubtotals(
              PrintInfo pi,
              Order o,
              PrintReport report,
              decimal gallons,
              ThermalInvoiceSingleLineNoItemNoUpcNetWithBottles.SubtotalsType subtotalType)
            {
                decimal num1 = new decimal(0);
                decimal num2 = new decimal(0);
                int num3 = 0;
                decimal num4 = new decimal(0);
                foreach (OrderLine orderLine in (Collection<OrderLine>)o.OrderLines)
                {
                    // Same filter as the overload above: DeliveredAndFree takes positive
                    // quantities, and every other type takes only negative quantities on lines
                    // with inventory impact.
                    if ((int)orderLine.ItemNid != 0 && orderLine.QtyShipped != 0 && (subtotalType == ThermalInvoiceSingleLineNoItemNoUpcNetWithBottles.SubtotalsType.DeliveredAndFree ? (orderLine.QtyShipped >= 0 ? 1 : 0) : (!orderLine.HasInventoryImpact || orderLine.QtyShipped > 0 ? 0 : 1)) != 0)
                    {
                        if (pi.IsWineOrLiquorBottle((int)orderLine.ItemNid))
                        {
                            if (orderLine.HasInventoryImpact)
                                num3 += orderLine.QtyShipped;
                            num4 += (decimal)orderLine.QtyShipped * orderLine.UnitPriceLessDiscPlusDeposit;
                        }
                        else
                        {
                            if (orderLine.HasInventoryImpact)
                                num1 += (decimal)pi.GetCaseQty((int)orderLine.ItemNid, orderLine.QtyShipped);
                            num2 += (decimal)orderLine.QtyShipped * orderLine.UnitPriceLessDiscPlusDeposit;
                        }
                    }
                }
                int num5 = (int)num1;
                string str1 = string.Format("{0,11:#####0.00}", (object)num2);
                string str2 = string.Format("{0,11:#####0.00}", (object)num4);
                string str3 = string.Format("{0,9:#0.00}", (object)gallons);
                string str4 = string.Format("{0,11:#####0.00}", (object)(num2 + num4));
                PrintReport.SectionLines sectionLines1 = report.AddSection(new string[1]
                {
          "L1"
                });
                sectionLines1.Add(new string[0]);
                switch (subtotalType)
                {
                    case ThermalInvoiceSingleLineNoItemNoUpcNetWithBottles.SubtotalsType.DeliveredAndFree:
                        sectionLines1.Add(new string[1]
                        {
              "DELIVERED"
                        });
                        break;
                    case ThermalInvoiceSingleLineNoItemNoUpcNetWithBottles.SubtotalsType.Returned:
                        sectionLines1.Add(new string[1]
                        {
              "RETURNED"
                        });
                        break;
                }
                sectionLines1.Add(new string[0]);
                PrintReport.SectionLines sectionLines2 = report.AddSection(new string[6]
                {
          "L1",
          "R11",
          "R23",
          "L24",
          "R69",
          "R80"
                });
                sectionLines2.PreventCollisionBetween(0, 1);
                sectionLines2.PreventCollisionBetween(1, 2);
                sectionLines2.PreventCollisionBetween(4, 5);
                sectionLines2.Add(new string[6]
                {
          "Cases",
          num5.ToString(),
          str1,
          string.Empty,
          string.Empty,
          string.Empty
                });
                sectionLines2.Add(new string[6]
                {
          "Btls",
          num3.ToString(),
          str2,
          string.Empty,
          string.Empty,
          string.Empty
                });
                sectionLines2.Add(new string[6]
                {
          "Total",
          (num5 + num3).ToString(),
          str4,
          string.Empty,
          "Total gallons",
          str3
                });
                sectionLines2.Add(new string[0]);
                sectionLines2.Add(new string[0]);
                sectionLines2.Add(new string[0]);
            }

            /// <summary>
            /// Writes one invoice line into a seven-column section. A line with no item prints only
            /// its name, as a comment or heading line.
            /// </summary>
            private void LineWriter(PrintInfo pi, PrintReport.SectionLines w, OrderLine line)
            {
                if ((int)line.ItemNid == 0)
                {
                    w.Add(new string[1] { line.ItemRecName });
                }
                else
                {
                    string str1 = string.Format(Spooler.Prc9Format, (object)line.UnitPrice);
                    string str2 = string.Format(Spooler.Prc9Format, (object)line.XUnitPriceLessDiscPlusDeposit);
                    string str3 = string.Format(Spooler.Prc9Format, (object)line.UnitDisc);
                    string str4 = string.Format(Spooler.Prc9Format, (object)line.UnitPriceLessDisc);
                    string str5 = "";
                    string str6 = "";
                    string str7 = "";
                    // The item name is split into up to three pieces of at most 26 characters. The
                    // second and third pieces get their own continuation rows below.
                    Spooler.SplitRecName(line.ItemRecName, 26, out str5, out str6, out str7);
                    // The quantity is printed as an absolute value. The sign of a return shows
                    // instead through the negated extended amount and the reason row.
                    string str8 = Math.Abs(line.QtyShipped).ToString();
                    // The discount uses two currency decimals when MoneyX is configured for
                    // DotZero, and four otherwise.
                    string str9 = string.Format("=> {1} discounted @ {0} off", (object)line.UnitDisc.ToString(MoneyX.Decimals == MoneyX.eDecimals.two ? "c2" : "c4"), (object)str8);
                    // For returns the stored extended value is negated before printing. The code
                    // relies on XUnitPriceLessDiscPlusDeposit being positive for returns, so the
                    // credit prints with a minus sign.
                    string str10 = line.QtyShipped < 0 ? string.Format(Spooler.Prc9Format, (object)(-line.XUnitPriceLessDiscPlusDeposit)) : str2;
                    // A discount-only line with a non-negative discount prints as a single
                    // descriptive row. A negative discount on such a line falls through to the
                    // normal item row.
                    if (line.IsDiscountOnlyLine && line.UnitDisc >= new decimal(0))
                    {
                        w.Add(new string[7]
                        {
              "",
              "",
              str9,
              "",
              "",
              "",
              str10
                        });
                    }
                    else
                    {
                        w.Add(new string[7]
                        {
              str8,
              line.ItemPackName,
              str5,
              str1,
              str3,
              str4,
              str10
                        });
                        if (str6 != "")
                            w.Add(new string[7] { " ", " ", str6, " ", " ", " ", " " });
                        if (str7 != "")
                            w.Add(new string[7] { " ", " ", str7, " ", " ", " ", " " });
                    }
                    // Only returned lines, those with a negative quantity, get a return-reason
                    // row.
                    if (line.QtyShipped >= 0)
                        return;
                    w.Add(new string[1]
                    {
            "Reason: " + pi.GetReturnReasonName((int)line.ItemWriteoffNid)
                    });
                }
            }

            /// <summary>
            /// Prints the totals block, the amount box, payments and balance, term discount offer,
            /// IDOR, discrepancies, barcodes and ads. The order of these sections is the order on
            /// paper.
            /// </summary>
            private void Footer(PrintInfo pi, Order o, List<MobilePayment> p, PrintReport report)
            {
                string str1 = pi.IsReviewInvoice ? "REVIEW INVOICE" : "Received by:";
                // When a review invoice hides dollars, the header text changes to warn the
                // customer. The box further down then says DO NOT PAY instead of showing the
                // amount.
                if (pi.IsReviewInvoice && !pi.HandheldShowDollarsForInvoiceReview)
                    str1 = "THIS IS NOT A FINAL INVOICE";
                string str2 = pi.IsReviewInvoice ? string.Empty : o.ReceivedBy;
                PrintReport.SectionLines sectionLines1 = report.AddSection(new string[3]
                {
          "L1",
          "R69",
          "R80"
                });
                sectionLines1.Add(new string[1]
                {
          Spooler.EightyProportionalUnders
                });
                sectionLines1.Add(new string[0]);
                sectionLines1.Add(new string[3]
                {
          str1,
          "Total sales",
          string.Format("{0,11:#####0.00}", (object)o.XSoldTotalDollars)
                });
                sectionLines1.Add(new string[3]
                {
          str2,
          "Total credits",
          string.Format("{0,11:#####0.00}", (object)o.XReturnedTotalDollars)
                });
                Spooler.PrintTaxBreakdown(sectionLines1, pi, o, "{0,11:#####0.00}");
                if (o.OffInvoiceDiscPct != 0 || o.DiscountAmt != new decimal(0))
                {
                    string str3 = string.Format("{0}% Customer discount", (object)o.OffInvoiceDiscPct);
                    sectionLines1.Add(new string[3]
                    {
            string.Empty,
            str3,
            string.Format("{0,11:#####0.00}", (object)o.DiscountAmt)
                    });
                }
                if (o.TotalAllFreightAndDeliveryCharges != new decimal(0))
                    sectionLines1.Add(new string[3]
                    {
            string.Empty,
            "Delivery charge",
            string.Format("{0,11:#####0.00}", (object)o.TotalAllFreightAndDeliveryCharges)
                    });
                string str4 = string.Format("{0,11:#####0.00}", (object)o.TotalChargedOrCredited);
                string str5 = string.Format("{0:C2}", (object)o.TotalChargedOrCredited);
                sectionLines1.Add(new string[0]);
                sectionLines1.Add(new string[3]
                {
          string.Empty,
          "Invoice total",
          str4
                });
                // The box row is 5 when a receiver name is printed and 4 otherwise, matching the
                // extra line the name takes.
                if (pi.IsReviewInvoice && !pi.HandheldShowDollarsForInvoiceReview)
                    sectionLines1.AddBox(string.IsNullOrEmpty(str2) ? 4 : 5, 8, 1, 40, "DO NOT PAY");
                else
                    sectionLines1.AddBox(string.IsNullOrEmpty(str2) ? 4 : 5, 8, 1, 40, str5);
                List<string> strList = new List<string>();
                // The payment block appears when payments are recorded or the order is EFT.
                // Recorded payments take precedence over the EFT branch.
                if (p != null && p.Count > 0 || o.IsEft)
                {
                    if (p != null && p.Count > 0)
                    {
                        decimal d = new decimal(0);
                        foreach (MobilePayment mobilePayment in p)
                        {
                            d += mobilePayment.PaymentAmount;
                            string str6 = "";
                            switch (mobilePayment.PaymentType)
                            {
                                case ePaymentType.Check:
                                    // Each payment type that has a reference number falls back to
                                    // a bare label when that number is empty.
                                    string str7 = string.IsNullOrEmpty(mobilePayment.CheckNumber) ? "Check" : "Check #" + mobilePayment.CheckNumber;
                                    string str8 = "  ";
                                    decimal num = mobilePayment.PaymentAmount;
                                    string str9 = num.ToString("C");
                                    str6 = str7 + str8 + str9;
                                    break;
                                case ePaymentType.Voucher:
                                    string str10 = string.IsNullOrEmpty(mobilePayment.VoucherNumber) ? "Voucher" : "Voucher #" + mobilePayment.VoucherNumber;
                                    string str11 = "  ";
                                    decimal num1 = mobilePayment.PaymentAmount;
                                    string str12 = num1.ToString("C");
                                    str6 = str10 + str11 + str12;
                                    break;
                                case ePaymentType.Cash:
                                    string str13 = string.IsNullOrEmpty(mobilePayment.ReceiptNumber) ? "Cash" : "Cash receipt #" + mobilePayment.ReceiptNumber;
                                    string str14 = "  ";
                                    decimal num2 = mobilePayment.PaymentAmount;
                                    string str15 = num2.ToString("C");
                                    str6 = str13 + str14 + str15;
                                    break;
                                case ePaymentType.EFT:
                                    string str16 = string.IsNullOrEmpty(mobilePayment.ReceiptNumber) ? "EFT" : "EFT receipt #" + mobilePayment.ReceiptNumber;
                                    string str17 = "  ";
                                    decimal num3 = mobilePayment.PaymentAmount;
                                    string str18 = num3.ToString("C");
                                    str6 = str16 + str17 + str18;
                                    break;
                                case ePaymentType.Coupon:
                                    string str19 = string.IsNullOrEmpty(mobilePayment.CouponNumber) ? "Coupon" : "Coupon #" + mobilePayment.CouponNumber;
                                    string str20 = "  ";
                                    decimal num4 = mobilePayment.PaymentAmount;
                                    string str21 = num4.ToString("C");
                                    str6 = str19 + str20 + str21;
                                    break;
                                case ePaymentType.CreditCard:
                                    string str22 = "Credit card  ";
                                    decimal num5 = mobilePayment.PaymentAmount;
                                    string str23 = num5.ToString("C");
                                    str6 = str22 + str23;
                                    break;
                                case ePaymentType.CreditInvoice:
                                    string str24 = "Credit invoice #";
                                    // The credit invoice number is read from CheckNumber. No
                                    // fallback applies, so an empty value prints "Credit invoice
                                    // #" with nothing after it.
                                    string str25 = mobilePayment.CheckNumber;
                                    string str26 = "  ";
                                    decimal num6 = mobilePayment.PaymentAmount;
                                    string str27 = num6.ToString("C");
                                    str6 = str24 + str25 + str26 + str27;
                                    break;
                                default:
                                    string str28 = "Unknown payment type  ";
                                    decimal num7 = mobilePayment.PaymentAmount;
                                    string str29 = num7.ToString("C");
                                    str6 = str28 + str29;
                                    break;
                            }
                            if (!string.IsNullOrEmpty(str6))
                                strList.Add(str6);
                        }
                        sectionLines1.Add(new string[3]
                        {
              string.Empty,
              "Payment",
              string.Format("{0,11:#####0.00}", (object)-d)
                        });
                        if (o.EarlyPayDiscountAmt != new decimal(0))
                            sectionLines1.Add(new string[3]
                            {
                string.Empty,
                "Less term discount",
                string.Format("{0,11:#####0.00}", (object)-o.EarlyPayDiscountAmt)
                            });
                        // The amount due is the receivable after the early-pay discount, minus all
                        // payments printed here. A negative result is labelled Credit, for example
                        // 100.00 receivable and 120.00 paid prints Credit -20.00.
                        decimal num8 = (decimal)o.GetReceivableInfo().TotalReceivableRemainingAfterEarlyPayDiscount - d;
                        string str30 = num8 < new decimal(0) ? "Credit" : "Due";
                        sectionLines1.Add(new string[3]
                        {
              string.Empty,
              str30,
              string.Format("{0,11:#####0.00}", (object)num8)
                        });
                    }
                    else
                    {
                        // With no payment records, CC or EFT is assumed to cover the full invoice,
                        // so the amount due prints as zero.
                        if (pi.GetPaymentTermsRecord(o.PaymentTermsNid).PaymentProcessing == ePaymentProcessing.eCreditCardInPersonMobile)
                            sectionLines1.Add(new string[3]
                            {
                string.Empty,
                "CC Payment",
                string.Format("{0,11:#####0.00}", (object)-o.TotalChargedOrCredited)
                            });
                        else
                            sectionLines1.Add(new string[3]
                            {
                string.Empty,
                "EFT Payment",
                string.Format("{0,11:#####0.00}", (object)-o.TotalChargedOrCredited)
                            });
                        decimal num = new decimal(0);
                        sectionLines1.Add(new string[3]
                        {
              string.Empty,
              "Due",
              string.Format("{0,11:#####0.00}", (object)num)
                        });
                    }
                }
                // Total savings add the order-level discount and the summed unit discounts of the
                // lines.
                decimal num9 = o.DiscountAmt + o.XUnitDisc;
                if (num9 != new decimal(0))
                    sectionLines1.Add(new string[3]
                    {
            string.Empty,
            "Total discount savings",
            string.Format("{0,11:#####0.00}", (object)num9)
                    });
                // Keeps the payment breakdown and the lines after it from printing over the amount
                // box.
                sectionLines1.EnsureNextLineIsBelowLastBox();
                if (strList.Count > 0)
                {
                    sectionLines1.Add(new string[0]);
                    sectionLines1.Add(new string[3]
                    {
            "Payment breakdown",
            string.Empty,
            string.Empty
                    });
                    foreach (string str6 in strList)
                        sectionLines1.Add(new string[3]
                        {
              "     " + str6,
              string.Empty,
              string.Empty
                        });
                }
                if (pi.PrintARBalanceOnHandheldInvoices)
                {
                    decimal arBalance = pi.GetARBalance(o.ToCusNid);
                    decimal pastDueAmount = pi.GetPastDueAmount(o.ToCusNid);
                    sectionLines1.Add(new string[0]);
                    // The prior balance uses the last full sync time as its "as of" date, because
                    // the balance is as fresh as that sync.
                    if (arBalance != new decimal(0))
                        sectionLines1.Add(new string[3]
                        {
              string.Format("*** Prior account balance: {0:C2} as of {1:MM/dd/yyyy}", (object)arBalance, (object)pi.TimeOfLastFullSync),
              string.Empty,
              string.Empty
                        });
                    if (pastDueAmount > new decimal(0))
                        sectionLines1.Add(new string[3]
                        {
              string.Format("*** Past due: {0:C2}", (object)pastDueAmount),
              string.Empty,
              string.Empty
                        });
                }
                if (o.EarlyPayDiscountAmtPossible > new decimal(0))
                {
                    // The early-pay amount equals the invoice total minus the possible discount.
                    // For example, 500.00 with a 10.00 discount prints "Pay only $490.00".
                    decimal num10 = o.TotalChargedOrCredited - o.EarlyPayDiscountAmtPossible;
                    sectionLines1.Add(new string[0]);
                    sectionLines1.Add(new string[0]);
                    sectionLines1.Add(new string[3]
                    {
            "*** TERM DISCOUNT AVAILABLE ***",
            string.Empty,
            string.Empty
                    });
                    sectionLines1.Add(new string[3]
                    {
            string.Format("Pay only {0:C2} on or before {1:MM/dd/yy}", (object)num10, (object)o.EarlyPayByDate),
            string.Empty,
            string.Empty
                    });
                    sectionLines1.Add(new string[3]
                    {
            string.Format("For additional savings of {0:C2}", (object)o.EarlyPayDiscountAmtPossible),
            string.Empty,
            string.Empty
                    });
                }
                if (pi.GetCusIDORFlag(o.ToCusNid))
                    Spooler.PrintIDOR(pi, o, report);
                if (o.OrderType == eOrderType.DeliveryOfDownloadedOrder || o.OrderType == eOrderType.Return)
                {
                    List<Spooler.Discrepency> delDisc;
                    List<Spooler.Discrepency> retDisc;
                    Spooler.CollectDeliveryAndReturnDiscrepencies(o, out delDisc, out retDisc);
                    // Discrepancies print only for delivery or return orders, when at least one
                    // exists and the print setting is enabled.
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

            public void Generate(
              PrintReport report,
              PrintInfo pi,
              Order o,
              List<MobileDatabase.MobilePayment> p)
            {
                // The header, body and footer are added to the report in sequence, which fixes the
                // order they print in.
                this.Header(pi, o, report);
                this.Body(pi, o, report);
                this.Footer(pi, o, p, report);
            }
        }
    }
}
