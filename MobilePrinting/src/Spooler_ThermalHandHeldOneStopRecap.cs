/*
 * Builds a thermal-printer one-stop recap report for a customer's stop in two stages. Generate
 * first gives the stop's orders, receivable records, recorded payments and payment applies to a
 * DataProcessor. Its ProcessData reduces them to owed charges, applied credits and totals.
 * Generate then passes that result, the same orders and payments, and fixed layout settings to a
 * RecapReportFactory, which appends sections to a PrintReport in print order. The review flag
 * reaches both stages: it changes how credits are counted and how orders are grouped into
 * sections.
 */
namespace MobilePrinting
{
    using sollevik;
    using sollevik.PricingLogic;
    using MobileDatabase;
    using MobileDatabase.Download;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static partial class Spooler
    {
        private static partial class ThermalOneStopRecap
        {
            /// <summary>
            /// ProcessData must run before the factory is built, because the factory reads its
            /// totals only from the precomputed Results. Every section uses header layout L1, line
            /// layout L4 with price column L40, and EightyProportionalUnders as the content of each
            /// section break.
            /// </summary>
            public static PrintReport Generate(MobileCache mobileCache, Customer currentCustomer, ICollection<Order> stopOrdersToPrint, ICollection<ArInfoRecord> arInfoRecords, ICollection<MobilePayment> recordedPayments, bool showPrices, ICollection<CusPaymentApply> cusPaymentApplies, bool isReview)
            {
                var dataProcessor = new DataProcessor
                {
                    MobileCache = mobileCache,
                    StopOrdersToPrint = stopOrdersToPrint,
                    CusPaymentApplies = cusPaymentApplies,
                    ArInfoRecords = arInfoRecords,
                    RecordedPayments = recordedPayments,
                    IsReview = isReview
                };
                var processedData = dataProcessor.ProcessData();
                var factory = new RecapReportFactory
                {
                    CurrentCustomer = currentCustomer,
                    StopOrdersToPrint = stopOrdersToPrint,
                    RecordedPayments = recordedPayments,
                    ShowPrices = showPrices,
                    IsReview = isReview,
                    PrintDoNotPayOnReview = !mobileCache.HandheldShowDollarsForInvoiceReview,
                    ProcessedData = processedData,
                    FormatSettings = new FormatSettings
                    {
                        HeaderDefinition = "L1",
                        LineDefinition = "L4",
                        PriceDefinition = "L40",
                        LineBreakContent = EightyProportionalUnders
                    }
                };
                var report = factory.Generate();

                return report;
            }
            
            /// <summary>
            /// Holds the layout definition strings handed to report.AddSection; the header
            /// definition also lays out the section breaks.
            /// </summary>
            private class FormatSettings
            {
                public string HeaderDefinition { get; set; }
                public string LineDefinition { get; set; }
                public string PriceDefinition { get; set; }
                public string LineBreakContent { get; set; }
            }

            private partial class RecapReportFactory
            {
                public Customer CurrentCustomer { get; set; }
                public ICollection<Order> StopOrdersToPrint { get; set; }
                public ICollection<MobilePayment> RecordedPayments { get; set; }
                public bool ShowPrices { get; set; }
                public bool IsReview { get; set; }
                public bool PrintDoNotPayOnReview { get; set; }
                public FormatSettings FormatSettings { get; set; }
                public DataProcessor.Results ProcessedData { get; set; }

                /// <summary>
                /// Sections are appended in this order: header, break, orders, outstanding charges
                /// and credits used (both given this stop's order numbers), and another break.
                /// Total due today follows when prices are shown. Payments come next, then
                /// remaining balance and total delivered when prices are shown. With ShowPrices
                /// false, payments still print, but with descriptions only.
                /// </summary>
                public PrintReport Generate()
                {
                    var report = new PrintReport(PrintReportType.OneStopRecap);
                    // The order numbers are captured once so that the charge and credit sections
                    // work from the same set as the orders section.
                    var orderTicketNumbers = StopOrdersToPrint.Select(x => x.OrderNumber).ToArray();
                    
                    GenerateHeaderSection(report);
                    GenerateSectionBreak(report);
                    
                    if (IsReview)
                    {
                        // In review, the stop is split by IsDelivered. The to-deliver section
                        // always prints, even when empty, while the delivered section prints only
                        // if at least one order is already delivered. Except also removes
                        // duplicates, so an order listed twice appears once under to-deliver.
                        var alreadyDeliveredOrders = StopOrdersToPrint.Where(x => x.IsDelivered).ToArray();
                        var notDeliveredYetOrders = StopOrdersToPrint.Except(alreadyDeliveredOrders).ToArray();
                        GenerateOrdersSection(report, notDeliveredYetOrders, isDelivered: false);
                        if (alreadyDeliveredOrders.Any())
                        {
                            GenerateOrdersSection(report, alreadyDeliveredOrders, isDelivered: true);
                        }
                    }
                    else
                    {
                        // Outside review, every order is listed under the delivered heading,
                        // whatever its IsDelivered flag.
                        GenerateOrdersSection(report, StopOrdersToPrint.ToArray(), isDelivered: true);
                    }
                    GenerateOutstandingChargesSection(report, orderTicketNumbers);
                    GenerateCreditsUsedSection(report, orderTicketNumbers);
                    GenerateSectionBreak(report);
                    
                    if (ShowPrices)
                    {
                        GenerateTotalDueTodaySection(report);
                        GenerateSectionBreak(report);
                    }

                    GeneratePaymentsSection(report);
                    GenerateSectionBreak(report);

                    if (ShowPrices)
                    {
                        GenerateRemainingBalanceSection(report);
                        GenerateSectionBreak(report);
                        GenerateTotalDeliveredSection(report);
                    }

                    return report;
                }

                private void GenerateHeaderSection(PrintReport report)
                {
                    var section = report.AddSection(FormatSettings.HeaderDefinition);
                    section.Add(string.Format("One stop recap for {0} ({1})", CurrentCustomer.RecName, CurrentCustomer.RecKey));
                    // The date is the handheld clock at print time in short-date form, not a date
                    // stored on the orders.
                    section.Add(string.Format("Stop delivered on {0:d}", DateTime.Now));
                }
                
                /// <summary>
                /// A break is a one-line header section holding LineBreakContent.
                /// </summary>
                private void GenerateSectionBreak(PrintReport report)
                {
                    var section = report.AddSection(FormatSettings.HeaderDefinition);
                    section.Add(FormatSettings.LineBreakContent);
                }
                
                private void GenerateOrdersSection(PrintReport report, Order[] orders, bool isDelivered)
                {
                    var sectionTitle = isDelivered
                                           ? eoLocale.Translated("Delivered orders")
                                           : eoLocale.Translated("Orders to deliver");
                    // The count-and-sum suffix appears only with prices shown and two or more
                    // orders. For example, orders of 10, 20 and -5 give "  3 orders for" followed
                    // by 25 in the current culture's currency format.
                    if (ShowPrices && orders.Length > 1)
                    {
                        sectionTitle += string.Format("  {0} orders for {1:c}", orders.Length, orders.Sum(order => order.TotalChargedOrCredited));
                    }

                    var headerSection = report.AddSection(FormatSettings.HeaderDefinition);
                    // The blank first line separates the title from the previous section.
                    headerSection.Add();
                    headerSection.Add(sectionTitle);

                    var contentSection = report.AddSection(FormatSettings.LineDefinition, FormatSettings.PriceDefinition);
                    // An empty array still prints the heading plus a message, then returns early;
                    // the wording depends on isDelivered.
                    if (!orders.Any())
                    {
                        if (isDelivered)
                        {
                            contentSection.Add(eoLocale.Translated("No orders delivered (all are held or voided)"));
                        }
                        else
                        {
                            contentSection.Add(eoLocale.Translated("No orders to be delivered"));
                        }
                        return;
                    }

                    foreach (var order in orders)
                    {
                        var orderName = string.Format("Order {0}", order.OrderNumber);
                        var orderTotal = order.TotalChargedOrCredited.ToCurrency();

                        // With prices hidden, each row carries only the order name in the first
                        // column.
                        if (ShowPrices)
                        {
                            contentSection.Add(orderName, orderTotal);
                        }
                        else
                        {
                            contentSection.Add(orderName);
                        }
                    }
                }

                private void GeneratePaymentsSection(PrintReport report)
                {
                    var sectionTitle = "Payments";
                    // Same suffix rule as orders, but the sum comes from
                    // ProcessedData.TotalPayments, which ProcessData summed from the same
                    // RecordedPayments.
                    if (ShowPrices && RecordedPayments.Count > 1)
                    {
                        sectionTitle += string.Format("  {0} payments for {1:c}", RecordedPayments.Count, ProcessedData.TotalPayments);
                    }

                    var headerSection = report.AddSection(FormatSettings.HeaderDefinition);
                    headerSection.Add();
                    headerSection.Add(sectionTitle);

                    var contentSection = report.AddSection(FormatSettings.LineDefinition, FormatSettings.PriceDefinition);
                    // With no payments, the heading still prints, followed by a single notice
                    // line.
                    if (!RecordedPayments.Any())
                    {
                        contentSection.Add("No payments recorded for this delivery");
                        return;
                    }

                    foreach (var payment in RecordedPayments)
                    {
                        var paymentName = payment.GetDescription();
                        var paymentAmount = payment.PaymentAmount.ToCurrency();

                        if (ShowPrices)
                        {
                            contentSection.Add(paymentName, paymentAmount);
                        }
                        else
                        {
                            contentSection.Add(paymentName);
                        }
                    }
                }
            }

            /// <summary>
            /// Holds the inputs set by Generate. Every collection property must be set before
            /// ProcessData runs, since LINQ calls on a null collection throw.
            /// </summary>
            private class DataProcessor
            {
                public MobileCache MobileCache { get; set; }
                public ICollection<Order> StopOrdersToPrint { get; set; }
                public ICollection<ArInfoRecord> ArInfoRecords { get; set; }
                public ICollection<MobilePayment> RecordedPayments { get; set; }
                public ICollection<CusPaymentApply> CusPaymentApplies { get; set; }
                public bool IsReview { get; set; }

                /// <summary>
                /// Carries the values the factory prints; TotalDueToday and RemainingBalance are
                /// clamped so they are never below zero.
                /// </summary>
                public class Results
                {
                    public ArInfoRecord[] Charges { get; set; }
                    public AppliedCredit[] AppliedCredits { get; set; }
                    public decimal TotalDueToday { get; set; }
                    public decimal RemainingBalance { get; set; }
                    public decimal TotalDelivered { get; set; }
                    public decimal TotalPayments { get; set; }
                }

                // Some info is stored differently, use this container to make it easier to work with
                public class AppliedCredit
                {
                    public ArInfoRecord ArInfo { get; set; }
                    public decimal TotalApplied { get; set; }
                }

                /// <summary>
                /// Only records with TotalOwed above zero count as charges. Example: owed amounts
                /// of 100 and 50 give 150. Applied credits of 30 plus payments of 80 make 110, so
                /// RemainingBalance is 40. TotalDueToday subtracts credits only: 150 - 30 = 120.
                /// With payments of 200, RemainingBalance is max(-80, 0) = 0. TotalDelivered sums
                /// TotalChargedOrCredited over all stop orders, separately from the receivable
                /// records.
                /// </summary>
                public Results ProcessData()
                {
                    // charges
                    var filteredCharges = ArInfoRecords.Where(arInfoRecord => arInfoRecord.TotalOwed > 0).ToArray();
                    var remainingChargesAmount = filteredCharges.Sum(charge => charge.TotalOwed);

                    // credits used
                    var appliedCredits = GetAppliedCredits();
                    var totalAppliedCredits = appliedCredits.Select(appliedCredit => appliedCredit.TotalApplied).Sum();

                    var totalDelivered = StopOrdersToPrint.Sum(order => order.TotalChargedOrCredited);
                    var recordedPaymentsAmount = RecordedPayments.Sum(x => x.PaymentAmount);
                    
                    var totalPaidAndCredited = recordedPaymentsAmount + totalAppliedCredits;
                    var remainingBalance = Math.Max(remainingChargesAmount - totalPaidAndCredited, 0);
                    var totalDueToday = Math.Max(remainingChargesAmount - totalAppliedCredits, 0);

                    var results = new Results
                    {
                        AppliedCredits = appliedCredits,
                        Charges = filteredCharges,
                        RemainingBalance = remainingBalance,
                        TotalDueToday = totalDueToday,
                        TotalPayments = recordedPaymentsAmount,
                        TotalDelivered = totalDelivered,
                    };
                    return results;
                }

                /// <summary>
                /// Yields one AppliedCredit per record whose OpenCredit is above zero. TotalApplied
                /// is the sum of the matching apply amounts. In review, a credit with no matching
                /// applies counts its whole OpenCredit as applied. For example, an open credit of
                /// 25 with no applies yields 25 in review but 0 otherwise.
                /// </summary>
                private AppliedCredit[] GetAppliedCredits()
                {
                    var filteredCredits = ArInfoRecords.Where(arInfoRecord => arInfoRecord.OpenCredit > 0);
                    var appliedCredits = filteredCredits.Select(existingCreditArInfo =>
                    {
                        // all payment applies to this credit record...
                        var paymentApplies = CusPaymentApplies.Where(apply => IsMatchingPaymentApplyFromCredit(apply, existingCreditArInfo)).ToArray();
                        // Reviews don't write anything to the db until the order is saved.
                        var totalApplied = (IsReview && !paymentApplies.Any())
                                               ? existingCreditArInfo.OpenCredit
                                               : paymentApplies.Select(apply => apply.Amount).Sum();

                        return new AppliedCredit
                        {
                            ArInfo = existingCreditArInfo,
                            TotalApplied = totalApplied
                        };
                    }).ToArray();
                    return appliedCredits;
                }
                
                /// <summary>
                /// A credit record matches an apply when any source key matches, checked in order:
                /// payment nid, charge nid, then order ticket number. A null key on the apply is
                /// skipped, so null on both sides never counts as a match.
                /// </summary>
                private bool IsMatchingPaymentApplyFromCredit(CusPaymentApply apply, ArInfoRecord arInfoRecord)
                {
                    if (apply.FromCusPaymentNid != null && apply.FromCusPaymentNid == arInfoRecord.CusPaymentNid)
                    {
                        return true;
                    }

                    if (apply.FromCusChargeNid != null && apply.FromCusChargeNid == arInfoRecord.CusChargeNid)
                    {
                        return true;
                    }

                    if (apply.FromOrderTicketNumber != null && apply.FromOrderTicketNumber == arInfoRecord.OrderNumber)
                    {
                        return true;
                    }

                    return false;
                }
                
                private bool IsMatchingPaymentApplyToOrder(CusPaymentApply apply, ArInfoRecord arInfoRecord)
                {
                    if (apply.ToCusPaymentNid != null && apply.ToCusPaymentNid == arInfoRecord.CusPaymentNid)
                    {
                        return true;
                    }

                    if (apply.ToCusChargeNid != null && apply.ToCusChargeNid == arInfoRecord.CusChargeNid)
                    {
                        return true;
                    }

                    if (apply.ToOrderTicketNumber != null && apply.ToOrderTicketNumber == arInfoRecord.OrderNumber)
                    {
                        return true;
                    }

                    return false;
                }
            }
        }
    }
}
