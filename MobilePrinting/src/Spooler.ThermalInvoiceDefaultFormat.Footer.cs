/*
 * Turns orders, payments and truck counts into rows of thermal-printer report sections: item rows
 * and the totals footer of the default invoice, per-item pick totals grouped by category, a truck
 * inventory worksheet, and the header, body and footer sequence of one invoice layout. Values come
 * from an Order, its OrderLines and PrintInfo lookups. Each one is formatted as text and added as
 * cells to a PrintReport.SectionLines created by AddSection. The footer method and the two
 * Generate methods run in a fixed order, so that later sections and boxes land below earlier ones
 * in the same report.
 */
using System;
using System.Collections.Generic;
using MobileDatabase;
using sollevik.PricingLogic;
using sollevik;
using System.Drawing.Imaging;

namespace MobilePrinting
{
    public static partial class Spooler
    {
        partial class ThermalInvoiceDefaultFormat
        {
            /// <summary>
            /// Writes one order line as rows of seven cells: the main item row, up to two name
            /// continuation rows, an optional deposit row, and a return reason row when the
            /// quantity is negative.
            /// </summary>
            void DefaultInvoiceLineWriter(PrintInfo pi, PrintReport.SectionLines w, OrderLine line, bool printUPCInsteadOfRecKey)
            {
                string itemLineOne, itemLineTwo, itemLineThree;

                // The barcode stays empty when rec keys are printed, so the "-" placeholder only
                // appears in the item number column when a UPC was asked for and the lookup
                // returned null or empty.
                string barcode = "";
                if (printUPCInsteadOfRecKey)
                {
                    barcode = pi.GetItemRetailUpc(line.ItemNid);
                }

                if (string.IsNullOrEmpty(barcode))
                    barcode = "-";

                string itemNum = printUPCInsteadOfRecKey ? barcode : line.ItemRecKey;

                // Non-item lines print only their name and return here, so they never get price,
                // deposit or reason rows, even when QtyShipped is negative.
                if (line.ItemNid == 0)
                {
                    w.Add(   // junk cell for center of line.
                        line.ItemRecName, // EXTRA FOR POINT OF SALE NON-ITEM LINES
                        "", "", "", "", "", "");
                    return;
                }

                // The name's width budget shrinks as the item number grows: a 5-character item
                // number leaves 33 characters for each name line.
                SplitRecName(line.ItemRecName, 38 - itemNum.Length, out itemLineOne, out itemLineTwo, out itemLineThree);

                // With four price decimals, all four money strings switch to a four-decimal
                // pattern in widths 9 and 10. A unit price of 1.2345 becomes "   1.2345".
                // Otherwise unit prices use Prc9Format and totals use two decimals in width 10, so
                // 12.5 becomes "     12.50".
                bool tooBigForStandardFormat = pi.NumberOfDecimalsInLineItemPrices == 4;
                string itemPriceBreakdown = tooBigForStandardFormat ? string.Format("{0,9:###0.0000}", line.UnitPrice) : string.Format(Prc9Format, line.UnitPrice);
                string itemTotalBreakdown = tooBigForStandardFormat ? string.Format("{0,10:###0.0000}", line.XUnitPriceLessDisc) : string.Format("{0,10:#####0.00}", line.XUnitPriceLessDisc);
                string discountMarker = line.UnitDisc != 0 ? "*" : "";
                string depositPriceBreakdown = tooBigForStandardFormat ? string.Format("{0,9:###0.0000}", line.UnitDeposit) : string.Format(Prc9Format, line.UnitDeposit);
                string depositTotalBreakdown = tooBigForStandardFormat ? string.Format("{0,10:###0.0000}", line.XUnitDeposit) : string.Format("{0,10:#####0.00}", line.XUnitDeposit);
                string dsname = GetDiscountOnlyString(line);
                // Used only on the discount-only row. For a return it shows the negated total
                // including deposit, so -3.00 prints as 3.00; otherwise it is the line total less
                // discount.
                string lastColumn = line.QtyShipped < 0 ? string.Format(Prc9Format, -line.XUnitPriceLessDiscPlusDeposit) : itemTotalBreakdown;

                // A non-empty discount-only string replaces the normal row entirely: no item
                // number, name continuation rows or deposit row are written, only the description
                // and the last column.
                if (!string.IsNullOrEmpty(dsname))
                {
                    w.Add(dsname, "", "", "", "", "", lastColumn);
                }
                else
                {
                    w.Add(
                        itemLineOne,
                        itemNum,
                        line.ItemPackName,
                        itemPriceBreakdown,
                        discountMarker,
                        line.QtyShipped.ToString(),
                        itemTotalBreakdown);

                    // Name overflow from SplitRecName goes on its own rows, with the other six
                    // cells blank.
                    if (itemLineTwo != "")
                        w.Add(itemLineTwo, "", "", "", "", "", "");     // junk cell for center of line.

                    if (itemLineThree != "")
                        w.Add(itemLineThree, "", "", "", "", "", "");       // junk cell for center of line.

                    // The deposit row puts "DPST" in the quantity column and the deposit figures
                    // in the price and total columns.
                    if (line.UnitDeposit != 0)
                        w.Add(
                            "",   // EXTRA COLUMNS WILL MAKE THINGS RIGHT.
                            "",
                            "",
                            depositPriceBreakdown,
                            "",
                            "DPST",
                            depositTotalBreakdown);
                }

                // This runs after either branch, so a returned discount-only line also gets a
                // reason row. The row is added with a single cell.
                if (line.QtyShipped < 0)
                {
                    w.Add("Reason: " + pi.GetReturnReasonName(line.ItemWriteoffNid));
                }
            }


            /// <summary>
            /// Builds the invoice footer in one three-cell section: totals, tax, discounts and
            /// freight, then the boxed total, then payments and balance, then savings, AR,
            /// term-discount text. After that, helpers append IDOR, discrepancy, barcode and ad
            /// sections to the report. The order matters because the box row numbers count from the
            /// rows already added.
            /// </summary>
            void SpoolDefaultFooter(PrintInfo pi, Order o, List<MobilePayment> payments, PrintReport report)
            {
                // A review invoice shows "REVIEW INVOICE" in the left column, or "THIS IS NOT A
                // FINAL INVOICE" when dollars are hidden for review. Only a final invoice shows
                // "Received by:" with the ReceivedBy name on the next row.
                string leftMessageLine3 = pi.IsReviewInvoice ? "REVIEW INVOICE" : "Received by:"; // We're not printing a "Resale" line on the review invoice
                if (pi.IsReviewInvoice && pi.HandheldShowDollarsForInvoiceReview == false)
                {
                    leftMessageLine3 = "THIS IS NOT A FINAL INVOICE";
                }

                string leftMessageLine4 = pi.IsReviewInvoice ? string.Empty : o.ReceivedBy;

                PrintReport.SectionLines fw = report.AddSection("L1", "R69", "R80");

                fw.Add();
                fw.Add(string.Empty, string.Empty, "_____________________________________________________________________");
                fw.Add(leftMessageLine3, "Total Less Deposits", string.Format("{0,10:#####0.00}", o.XUnitPriceLessDisc));
                fw.Add(leftMessageLine4, "Total Deposits Collected", string.Format("{0,10:#####0.00}", o.XUnitDepositCharged));
                // Redeemed deposits are negated so the credit prints as a subtraction, for example
                // 6.00 credited shows as -6.00.
                fw.Add(string.Empty, "Total Deposits Redeemed", string.Format("{0,10:#####0.00}", -o.XUnitDepositCredited));

                PrintTaxBreakdown(fw, pi, o, "{0,10:#####0.00}");

                // The row is added if either the percent or the amount is nonzero. With 5 and 12.5
                // it reads "5% Customer Discount" and "     12.50". The amount is printed as
                // stored, not negated.
                if (o.OffInvoiceDiscPct != 0 || o.DiscountAmt != 0)
                {
                    string message = "{0}% Customer Discount";
                    string custDiscAmt = string.Format("{0,10:#####0.00}", o.DiscountAmt);
                    fw.Add(string.Empty, string.Format(message, o.OffInvoiceDiscPct), custDiscAmt);
                }

                if (o.TotalAllFreightAndDeliveryCharges != 0)
                {
                    fw.Add(string.Empty, "Delivery Charge", string.Format("{0,10:#####0.00}", o.TotalAllFreightAndDeliveryCharges));
                }

                string invoiceTotalNum = string.Format("{0,10:#####0.00}", o.TotalChargedOrCredited);
                // Currency format with two decimals, using the current culture; this text goes in
                // the total box, while invoiceTotalNum goes in the column.
                string invoiceTotalDollar = string.Format("{0:C2}", o.TotalChargedOrCredited);
                
                fw.Add();
                fw.Add(string.Empty, "Invoice Total", invoiceTotalNum);

                // Both branches place the box at the same spot; only its text differs. Review
                // invoices with hidden dollars show "DO NOT PAY" instead of the amount.
                if (pi.IsReviewInvoice && pi.HandheldShowDollarsForInvoiceReview == false)
                {
                    int row = string.IsNullOrEmpty(leftMessageLine4) ? 4 : 5; // There needs to be extra padding when we don't print the received by line
                    fw.AddBox(row, 8, 1, 40, "DO NOT PAY");
                }
                else
                {
                    int row = string.IsNullOrEmpty(leftMessageLine4) ? 4 : 5; // There needs to be extra padding when we don't print the received by line
                    fw.AddBox(row, 8, 1, 40, invoiceTotalDollar);
                }

                // Payment type printing
                List<string> payStrings = new List<string>();

                // Because && binds tighter than ||, this block runs when there is at least one
                // payment, or when the order is EFT even with no payments.
                if (payments != null && payments.Count > 0 || o.IsEft)
                {

                    if (payments != null && payments.Count > 0)
                    {
                        // Sums every payment, including ones of an unknown type, so the Payment
                        // and Due rows agree with the breakdown list printed later.
                        decimal paymentat = 0;
                        foreach (MobilePayment mp in payments)
                        {
                            paymentat += mp.PaymentAmount;
                            string payMessage = "";
                            switch (mp.PaymentType)
                            {
                                case ePaymentType.Check:
                                    payMessage = (string.IsNullOrEmpty(mp.CheckNumber) ? "Check" : "Check #" + mp.CheckNumber) + "  " + mp.PaymentAmount.ToString("C");
                                    break;
                                case ePaymentType.Voucher:
                                    payMessage = (string.IsNullOrEmpty(mp.VoucherNumber) ? "Voucher" : "Voucher #" + mp.VoucherNumber) + "  " + mp.PaymentAmount.ToString("C");
                                    break;
                                case ePaymentType.Cash:
                                    payMessage = (string.IsNullOrEmpty(mp.ReceiptNumber) ? "Cash" : "Cash receipt #" + mp.ReceiptNumber) + "  " + mp.PaymentAmount.ToString("C");
                                    break;
                                case ePaymentType.EFT:
                                    payMessage = (string.IsNullOrEmpty(mp.ReceiptNumber) ? "EFT" : "EFT receipt #" + mp.ReceiptNumber) + "  " + mp.PaymentAmount.ToString("C");
                                    break;
                                case ePaymentType.Coupon:
                                    payMessage = (string.IsNullOrEmpty(mp.CouponNumber) ? "Coupon" : "Coupon #" + mp.CouponNumber) + "  " + mp.PaymentAmount.ToString("C");
                                    break;
                                case ePaymentType.CreditCard:
                                    payMessage = "Credit card  " + mp.PaymentAmount.ToString("C");
                                    break;
                                case ePaymentType.CreditInvoice:
                                    // A credit invoice takes its number from CheckNumber, and the
                                    // number is printed even when empty.
                                    payMessage = "Credit invoice #" + mp.CheckNumber + "  " + mp.PaymentAmount.ToString("C");
                                    break;
                                default:
                                    payMessage = "Unknown payment type  " + mp.PaymentAmount.ToString("C");
                                    break;
                            }
                            if (!string.IsNullOrEmpty(payMessage))
                                payStrings.Add(payMessage);
                        }
                        fw.Add(string.Empty, "Payment", string.Format("{0,10:#####0.00}", -paymentat));

                        if (o.EarlyPayDiscountAmt != 0)
                        {
                            fw.Add(string.Empty, "Less Term Discount", string.Format("{0,10:#####0.00}", -o.EarlyPayDiscountAmt));
                        }

                        // The balance is the receivable left after the early-pay discount, minus
                        // the payments. With 100.00 remaining and 120.00 paid it is -20.00, which
                        // is labelled "Credit"; zero or more is labelled "Due".
                        decimal balanceRemaining = (decimal)o.GetReceivableInfo().TotalReceivableRemainingAfterEarlyPayDiscount - paymentat;
                        string creditOrBalanceRemaining = balanceRemaining < 0 ? "Credit" : "Due";
                        fw.Add(string.Empty, creditOrBalanceRemaining, string.Format("{0,10:#####0.00}", balanceRemaining));
                    }
                    else
                    {
                        // An EFT order with no recorded payments is shown as fully paid: the whole
                        // total is negated as a card-on-file or EFT payment, and Due is printed as
                        // zero.
                        if (pi.GetPaymentTermsRecord(o.PaymentTermsNid).PaymentProcessing == ePaymentProcessing.CreditCardOnFile)
                        {
                            fw.Add(string.Empty, "CC Payment", string.Format("{0,10:#####0.00}", -o.TotalChargedOrCredited));
                        }
                        else
                        {
                            fw.Add(string.Empty, "EFT Payment", string.Format("{0,10:#####0.00}", -o.TotalChargedOrCredited));
                        }

                        decimal balanceRemaining = 0;
                        fw.Add(string.Empty, "Due", string.Format("{0,10:#####0.00}", balanceRemaining));
                    }
                }

                {
                    // Adds the order-level discount amount to the summed line discounts; 5.00 and
                    // 2.50 give a savings row of 7.50. The row is skipped when the sum is zero.
                    decimal totalLineItemDiscountSavings = o.DiscountAmt + o.XUnitDisc;
                    if (totalLineItemDiscountSavings != 0)
                    {
                        fw.Add(string.Empty, "Your Total Line-Item Discount Savings", string.Format("{0,10:#####0.00}", totalLineItemDiscountSavings));
                    }

                    // Called after the last right-column amount and before the left-column text
                    // rows, which are written with empty right cells.
                    fw.EnsureNextLineIsBelowLastBox();

                    // Each payment description collected above is listed under its own heading,
                    // indented by five spaces.
                    if (payStrings.Count > 0)
                    {
                        fw.Add();
                        fw.Add("Payment breakdown", string.Empty, string.Empty);

                        foreach (string str in payStrings)
                        {
                            fw.Add("     " + str, string.Empty, string.Empty);
                        }
                    }

                    // A nonzero prior balance prints even when negative, dated by the last full
                    // sync in MM/dd/yyyy; the past-due row prints only for a positive amount.
                    if (pi.PrintARBalanceOnHandheldInvoices)
                    {
                        decimal priorBalance = pi.GetARBalance(o.ToCusNid);
                        decimal pastDueAmount = pi.GetPastDueAmount(o.ToCusNid);

                        fw.Add();

                        if (priorBalance != 0)
                        {
                            fw.Add("*** Prior account balance: " + priorBalance.ToString("C2") + " as of " + pi.TimeOfLastFullSync.ToString("MM/dd/yyyy"), string.Empty, string.Empty);
                        }

                        if (pastDueAmount > 0)
                        {
                            fw.Add("*** Past Due: " + pastDueAmount.ToString("C2"), string.Empty, string.Empty);
                        }
                    }

                    // Shows the reduced amount and its deadline. A total of 200.00 with 4.00
                    // possible reads "Pay only $196.00" in the current culture's currency, with
                    // the date as MM/dd/yy.
                    if (o.EarlyPayDiscountAmtPossible > 0)
                    {
                        decimal invoiceTotalWithTermDiscount = o.TotalChargedOrCredited - o.EarlyPayDiscountAmtPossible;

                        fw.Add();
                        fw.Add("*** Term Discount Available ***", string.Empty, string.Empty);
                        fw.Add("Pay only " + invoiceTotalWithTermDiscount.ToString("C2") + " on or before " + o.EarlyPayByDate.ToString("MM/dd/yy"), string.Empty, string.Empty);
                        fw.Add("For additional savings of " + o.EarlyPayDiscountAmtPossible.ToString("C2"), string.Empty, string.Empty);
                    }
                    // From here on the helpers are given the report rather than fw, so they add
                    // rows of their own instead of appending to this section.
                    if (pi.GetCusIDORFlag(o.ToCusNid))
                    {
                        PrintIDOR(pi, o, report);
                    }

                    {
                        // Discrepancies are only collected for deliveries of downloaded orders and
                        // miscellaneous returns. They print only when a list is non-empty and the
                        // print flag is set, but they are collected either way.
                        if (o.OrderType == eOrderType.DeliveryOfDownloadedOrder || o.OrderType == eOrderType.MISC_RETURN)
                        {
                            List<Discrepency> missingList, overList;
                            CollectDeliveryAndReturnDiscrepencies(o, out missingList, out overList);

                            if (overList.Count != 0 || missingList.Count != 0)
                            {
                                if (pi.PrintDeliveryDiscrepanciesOnHandheldInvoices)
                                {
                                    SpoolInvoiceFooterPrintDiscrepencies(pi, report, missingList, overList);
                                }
                            }
                        }

                        if (pi.PrintBarcodesOnHHInvoicesFlag(o.ToCusNid))
                        {
                            SpoolInvoiceFooterUPCCodes(pi, report, o);
                        }

                        SpoolInvoiceFooterAds(pi, report);
                    }
                }
            }
        }


        /// <summary>
        /// One item's summed quantity in one direction, delivery or pickup. CompareTo orders by
        /// ItemNid alone, not by SortOrder.
        /// </summary>
        internal class PickData : IComparable<PickData>
        {
            /// <summary>
            /// Kept so that PackageName can look the name up on each read, unlike PackName, which
            /// is copied once from ItemPrintInfo.
            /// </summary>
            private PrintInfo pi;

            public int ItemNid { get; set; }
            public string PackageName
            {
                get { return pi.GetItemPackageName(this.ItemNid); }
            }
            public string PackName { get; set; }
            public string RecKey { get; set; }
            public string RecName { get; set; }
            public string ItemCategory { get; set; }
            public int Qty { get; set; }
            public int SortOrder { get; set; }
            public eAutoPutaway AutoPutaway { get; set; }

            public PickData(PrintInfo pi)
            {
                this.pi = pi;
            }

            public int CompareTo(PickData other)
            {
                return this.ItemNid.CompareTo(other.ItemNid);
            }
        }

        /// <summary>
        /// Holds the result of CollectPickData as lists keyed by item category. Both Has properties
        /// report false until CollectPickData has run, because the dictionaries start null.
        /// </summary>
        internal class PickDataCollector
        {
            public Dictionary<string, List<PickData>> ToBeDelivered { get; set; }
            public Dictionary<string, List<PickData>> ToBePickedUp { get; set; }

            public bool HasDeliveries
            {
                get {return (ToBeDelivered != null) && (ToBeDelivered.Count > 0); }
            }

            public bool HasPickups
            {
                get { return (ToBePickedUp != null) && (ToBePickedUp.Count > 0); }
            }

            /// <summary>
            /// Sums shipped quantities per item, keeping positive and negative quantities apart,
            /// then groups each set by category. Billing-code, zero-quantity, discount-only and
            /// service-ticket lines are skipped. An item with lines +3, +2 and -1 ends up with a
            /// delivery of 5 and a pickup of -1; pickup quantities stay negative.
            /// </summary>
            internal void CollectPickData(PrintInfo pi, Order o)
            {
                Dictionary<int, PickData> positivePicks = new Dictionary<int, PickData>();
                Dictionary<int, PickData> negativePicks = new Dictionary<int, PickData>();

                // Without delivery sequences every pick keeps SortOrder 0.
                bool useDeliverySeqNums = pi.HasItemDeliverySequences;

                // sum up the picking for each item
                foreach (OrderLine line in o.OrderLines)
                {
                    if (!line.IsBillingCode &&
                        line.QtyShipped != 0 &&
                        !line.IsDiscountOnlyLine &&
                        !line.IsUsedOnServiceTicket)
                    {
                        if (line.QtyShipped > 0)
                        {
                            PickData positivePick;
                            if (positivePicks.TryGetValue(line.ItemNid, out positivePick))
                                positivePick.Qty += line.QtyShipped;
                            else
                            {
                                // Category, names and rec key come from the lookup done for the
                                // item's first line; later lines only add to Qty.
                                ItemPrintInfo itemPrintInfo = pi.GetItemPrintInfo(line.ItemNid);

                                int sortOrder = 0;
                                if(useDeliverySeqNums)
                                    sortOrder = pi.GetItemDeliverySequence(line.ItemNid);

                                positivePick = new PickData(pi)
                                {
                                    Qty = line.QtyShipped,
                                    ItemCategory = itemPrintInfo.ItemCategory,
                                    ItemNid = line.ItemNid,
                                    PackName = itemPrintInfo.PackName,
                                    RecKey = itemPrintInfo.RecKey,
                                    RecName = itemPrintInfo.RecName,
                                    SortOrder = sortOrder
                                };
                                positivePicks[line.ItemNid] = positivePick;
                            }
                        }
                        else
                        {
                            PickData negativePick;
                            if (negativePicks.TryGetValue(line.ItemNid, out negativePick))
                                negativePick.Qty += line.QtyShipped;
                            else
                            {
                                ItemPrintInfo itemPrintInfo = pi.GetItemPrintInfo(line.ItemNid);

                                int sortOrder = 0;
                                if (useDeliverySeqNums)
                                    sortOrder = pi.GetItemDeliverySequence(line.ItemNid);

                                negativePick = new PickData(pi)
                                {
                                    Qty = line.QtyShipped,
                                    ItemCategory = itemPrintInfo.ItemCategory,
                                    ItemNid = line.ItemNid,
                                    PackName = itemPrintInfo.PackName,
                                    RecKey = itemPrintInfo.RecKey,
                                    RecName = itemPrintInfo.RecName,
                                    SortOrder = sortOrder
                                };
                                negativePicks[line.ItemNid] = negativePick;
                            } // else not seen before
                        }  // if
                    }
                }

                // categorize positive picks
                this.ToBeDelivered = new Dictionary<string, List<PickData>>();
                this.ToBePickedUp = new Dictionary<string, List<PickData>>();

                // The collector's dictionaries are replaced on each call, so earlier results are
                // dropped. Within a category, picks follow Dictionary enumeration order, which is
                // not sorted.
                foreach (PickData pd in positivePicks.Values)
                {
                    List<PickData> picksInCategory;
                    if (!this.ToBeDelivered.TryGetValue(pd.ItemCategory, out picksInCategory))
                    {
                        picksInCategory = new List<PickData>();
                        this.ToBeDelivered[pd.ItemCategory] = picksInCategory;
                    }
                    picksInCategory.Add(pd);
                }

                // categorize negative pickups
                foreach (PickData pd in negativePicks.Values)
                {
                    List<PickData> picksInCategory;
                    if (!this.ToBePickedUp.TryGetValue(pd.ItemCategory, out picksInCategory))
                    {
                        picksInCategory = new List<PickData>();
                        this.ToBePickedUp[pd.ItemCategory] = picksInCategory;
                    }
                    picksInCategory.Add(pd);
                }
            }
        }

        class ThermalTruckWorksheet
        {
            const string ReportName = "Inventory Worksheet For Truck";

            internal ThermalTruckWorksheet()
            {
            }

            /// <summary>
            /// Builds a worksheet report: a header with truck and driver, then each category's
            /// expected quantities with a blank column to fill in, a subtotal per category and a
            /// grand total. It returns the report wrapped in a PrintRequest.
            /// </summary>
            public PrintRequest Generate(MobileCache mobileCache, PrintInfo pi, TruckCount count, int TrkNid)
            {
                // Supplies the category list, the levels per category and the grand total used
                // below.
                InvWorksheetCollection iw = new InvWorksheetCollection(mobileCache, pi, count);

                PrintReport report = new PrintReport(PrintReportType.TruckWorksheet);

                // @"Inventory Worksheet For Truck {0}"
                PrintReport.SectionLines headerSection = report.AddSection("L1", "R80");
                headerSection.Add(string.Format("Inventory Worksheet For Truck {0} ({1})", pi.GetTruckRecKey(TrkNid), pi.GetTruckRecName(TrkNid)));
                // The driver name is left-aligned and padded to 56 characters. The "t" in the time
                // format adds a single-letter A or P after the minutes.
                headerSection.Add(string.Format("Driver: {0, -56}", pi.CurrentEmployeeRecName), string.Format("{0:MM/dd/yy hh:mmt}", count.EnteredDateTime));
                headerSection.Add();

                // @"Item                Pack     Expect Actual Description"
                PrintReport.SectionLines fw = report.AddSection("R14", "L17", "R29", "R38", "L39");
                // Every row in this section has at most five cells, matching the five column
                // specs: item, pack, expected, actual and description.
                fw.Add();
                fw.Add("Item", "Pack", "Expect", "Actual", "Description");
                fw.Add(EightyProportionalUnders);

                foreach (int categoryNid in iw.CategoryNids)
                {
                    // Category id 0 prints as "Products"; any other id is looked up and cast to
                    // PlusOptionRecord for its name.
                    string categoryRecName = categoryNid == 0 ? "Products" : (mobileCache.MobileDownload.Category(categoryNid) as PlusOptionRecord).RecName;

                    fw.Add(EightyProportionalDashes);
                    fw.Add(categoryRecName);
                    fw.Add();

                    // Sums expected quantities in this category as a CaseQty and prints the sum
                    // under the category's rows.
                    sollevik.CaseQty subtotal = new sollevik.CaseQty(0);
                    foreach (TruckLevels.Level line in iw.Levels[categoryNid])
                    {
                        fw.Add(line.ItemRecKey, line.ItemPackName, line.Exp.ToString(), "_____", line.ItemRecName);
                        subtotal += line.Exp;
                    }

                    fw.Add(string.Empty, string.Empty, "--------");
                    fw.Add(string.Empty, string.Empty, subtotal.ToString(), "_____", categoryRecName);
                    fw.Add();
                }

                fw.Add(string.Empty, string.Empty, "--------");
                // The grand total is taken from the collection's TotalTotal rather than by adding
                // the printed subtotals.
                fw.Add(string.Empty, string.Empty, iw.TotalTotal.ToString(), "_____", "Total");
                fw.Add();
                fw.Add();

                return new PrintRequest(pi, report, ReportName);
            }
        }

        partial class ThermalInvoiceTwoLineUPCWithBottles
        {
            internal ThermalInvoiceTwoLineUPCWithBottles()
            {
            }

            /// <summary>
            /// Appends the shared invoice header lines, then this layout's header, body and footer,
            /// all to the caller's report; nothing is returned.
            /// </summary>
            public void Generate(PrintReport report, PrintInfo pi, Order o, List<MobilePayment> payments)
            {
                SpoolInvoiceHeaderLines(pi, report, o.CompanyNid);

                Header(pi, o, report);
                Body(pi, o, report);
                Footer(pi, o, payments, report);
            }

            void Header(PrintInfo pi, Order o, PrintReport report)
            {
                // A DeliveredDate of MinValue counts as unset, so the current time is printed
                // instead.
                DateTime deliveryDateTime = o.DeliveredDate == System.DateTime.MinValue ? System.DateTime.Now : o.DeliveredDate;
                
                string cusPhone = pi.GetCusPhoneNumber(o.ToCusNid);
                string deliveredDateTime = string.Format("{0:MM/dd/yy hh:mmtt}", deliveryDateTime);
                string cityStateZip = string.Format("{0}, {1} {2}", o.ShipCity, o.ShipState, o.ShipZip);
                // Both the license and the store number fall back to "Not on file" when empty;
                // each is looked up again to get its value.
                string liquorLicenseNumber = pi.GetCusLiquorLicenseNumber(o.ToCusNid).Length > 0 ? pi.GetCusLiquorLicenseNumber(o.ToCusNid) : "Not on file";
                string storeNumber = (string.IsNullOrEmpty(pi.GetCusStoreNum(o.ToCusNid))) ? "Not on file" : pi.GetCusStoreNum(o.ToCusNid);

                PrintReport.SectionLines fw = report.AddSection("L1", "L42", "L53", "L55");
                fw.Add();
                fw.Add("Account: " + o.ToCusRecKey, "Delivered", ":", deliveredDateTime);
                fw.Add(string.Empty, "Invoice", ":", o.OrderNumber.ToString());
                // When the first address line is not the customer name, the name gets its own row
                // beside License. Otherwise that cell is left blank and the PO row is labelled "PO
                // number" instead of "PO".
                if (o.ShipAdr1 != o.ToCusRecName)
                {
                    fw.Add(o.ToCusRecName, "License", ":", liquorLicenseNumber);
                    fw.Add(o.ShipAdr1, "PO", ":", o.PoNumber);
                }
                else
                {
                    fw.Add(string.Empty, "License", ":", liquorLicenseNumber);
                    fw.Add(o.ShipAdr1, "PO number", ":", o.PoNumber);
                }
                fw.Add(o.ShipAdr2, "Truck", ":", o.TrkRecName);
                fw.Add(cityStateZip, "Store", ":", storeNumber);
                fw.Add(string.Empty, "Terms", ":", o.PaymentTermsRecName);
                fw.Add(string.Empty, "Driver", ":", o.DrvEmpRecName);
                fw.Add("Ph: " + cusPhone, "Sold by", ":", o.SlsEmpRecName);

                // Permit rows are added to this same header section.
                PrintPermitsOnFile(pi, o.ToCusNid, report, fw);
            }

            void Body(PrintInfo pi, Order o, PrintReport report)
            {
                List<int> HasFree;
                List<int> HasDelAttr;
                List<int> HasRtnAttr;
                // Fills three item-id lists from the order, then passes them to PrintBodySections,
                // which writes the body sections.
                SplitDelFreeReturns(pi, o, out HasFree, out HasDelAttr, out HasRtnAttr);

                PrintBodySections(pi, o, report, HasFree, HasDelAttr, HasRtnAttr);

            }
        }
    }
}
