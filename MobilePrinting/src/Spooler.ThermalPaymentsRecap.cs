/*
 * Builds a thermal "Payments Recap" print report from every payment and delivery in the mobile
 * cache and returns it as a PrintRequest. Generate drops entries whose report section is None and
 * groups the rest by company, taking companies in order of company name. For each company it
 * prints three parts in turn: missing/over-short and EFT/credit-card sections from entries that
 * touched an order, then every payment grouped by section, then charges. Running non-EFT, EFT and
 * CC totals are kept per company and across all companies. A grand-totals block always closes the
 * report.
 */
using System;
using System.Linq;
using MobileDatabase;
using CommonTypes;
using System.Reflection;

namespace MobilePrinting
{
	public static partial class Spooler
	{
		private static partial class ThermalPaymentsRecap
		{
			private const string ReportName = "Payments Recap";

			/// <summary>
			/// Each company's entries pass through three separate filters, so one entry with a
			/// payment can print in both the first part and the payments part.
			/// </summary>
			public static PrintRequest Generate(MobileCache mobileCache, PrintInfo pi)
			{
				PrintReport report = new PrintReport(PrintReportType.PaymentsRecap);

				PrintReport.SectionLines headSect = report.AddSection("L1", "R38", "L39", "R80");
				headSect.Add(ReportName, "Handheld:", mobileCache.MobileDownload.HandheldRecord.RecKey, String.Format("{0:MM/dd/yy hh:mmt}", DateTime.Now));
				headSect.Add("", "Driver:", pi.CurrentEmployeeRecName);
				headSect.Add();

				var paymentsAndDeliveries = PaymentOrDelivery.GetAllPaymentsAndDeliveries(mobileCache);

				// The lookup's Count is the number of distinct companies, so per-company total
				// blocks print only when at least two companies have entries.
				var coToPaymentAndDeliveries = paymentsAndDeliveries.Where(x => x.ReportSection != PaymentOrDelivery.eReportSection.None).ToLookup(x => x.CompanyNid);
				bool showTotalsAtEnd = coToPaymentAndDeliveries.Count > 1;


				decimal grandTotalNonEFT = 0;
				decimal grandTotalEFT = 0;
				decimal grandTotalCC = 0;


				var byCo = coToPaymentAndDeliveries.OrderBy(x => mobileCache.GetCompanyRecName(x.Key));
				foreach (var coGrp in byCo)
				{
					int companyNid = coGrp.Key;
					// Sorting by descending section and then by timestamp sets the order of the
					// payments part, because GroupBy there keeps the order in which keys first
					// appear.
					var paysAndDlvs = coGrp.OrderByDescending(x => x.ReportSection).ThenBy(x => x.Timestamp).ToArray();

					PrintReport.SectionLines sect = report.AddSection("L1", "R20", "R32", "L35", "R62");
					sect.Add();
					sect.Add(EightyProportionalUnders);
					if (mobileCache.IsMultiCompanyPluginInstalled)
					{
						sect.Add("------ " + mobileCache.GetCompanyRecName(companyNid).ToUpper() + " ------");
						sect.Add();
					}

					decimal thisCoGrandTotalNonEFT = 0;
					decimal thisCoGrandTotalEFT = 0;
					decimal thisCoGrandTotalCC = 0;

					// An entry "had effect" if it is tied to an order, or if it is in the
					// MissingOverShort section even without one. The first part and the charges
					// part use only these entries.
					var payAndDlvsThatHadEffect = paysAndDlvs.Where(x => x.Order != null || x.ReportSection == PaymentOrDelivery.eReportSection.MissingOverShort).ToArray();
					var payAndDlvsNotCharge = payAndDlvsThatHadEffect.Where(x => x.ReportSection != PaymentOrDelivery.eReportSection.Charge);
					// The ascending sort prints these groups in ascending section order. Keying on
					// both section and name gives separate groups when one section carries
					// different names.
					var byReportSect = payAndDlvsNotCharge.OrderBy(x => x.ReportSection).GroupBy(x => new { x.ReportSection, x.ReportSectionName });
					foreach (var grp in byReportSect)
					{
						var reportSect = grp.Key.ReportSection;
						var reportSectionName = grp.Key.ReportSectionName;
						var pads = grp.ToArray();

						if (reportSect == PaymentOrDelivery.eReportSection.MissingOverShort)
						{
							// Miss/Over section (produced from Open Deliveries)
							decimal totalDelvAmt = 0;
							decimal totalShortAmt = 0;

							sect.Add(reportSectionName, "", "", "", EightyProportionalUnders);
							sect.Add("Invoice#", "Expected", "Paid", "Customer");

							var byCustomer = pads.GroupBy(delivery => delivery.CusRecKey);
							foreach (var customerGrp in byCustomer)
							{
								decimal thisCustomerExpTotal = 0;
								decimal thisCustomerPaidTotal = 0;
								var pds = customerGrp.ToArray();
								foreach (var pd in pds)
								{
									if (pd.Order != null)
									{
										var originalAmountExp = pd.OriginalAmount;
										// A negative original amount counts as nothing paid.
										// Otherwise paid is the amount payments applied to this
										// entry minus the amount applied from it. For example, 100
										// expected with 80 applied and 0 applied from gives 80
										// paid.
										var originalAmountPaid = pd.OriginalAmount < 0 ? 0 : pd.AmountAppliedToThisByPayments - pd.AmountAppliedFromThis;
										thisCustomerExpTotal += originalAmountExp;
										thisCustomerPaidTotal += originalAmountPaid;
										sect.Add(pd.OrderNumber.ToString(), originalAmountExp.ToString("0.00"), originalAmountPaid.ToString("0.00"), pd.CusRecKey);
									}
									else if (pd.Payment != null)
									{
										// "Missing Order" is just an off-invoice payment and should be treated as such.
										var originalAmountExp = pd.BalanceAfterApplies;
										thisCustomerExpTotal += originalAmountExp;
										sect.Add("N/A", originalAmountExp.ToString("0.00"), "-", pd.CusRecKey);
									}
									sect.Add("", "", "", pd.CusRecName);
									var customerAddress = pd.GetOneLineAddress(mobileCache);
									sect.Add("", "", "", customerAddress);
									if (pd.Payment != null)
									{
										sect.Add("", "", "", pd.Description);
									}
									sect.Add();
								}
								totalDelvAmt += thisCustomerExpTotal;
								totalShortAmt += thisCustomerPaidTotal;

								// With 150 expected and 120 paid, the balance is 30 and the text
								// reads "TOTAL IS SHORT BY 30.00". An exact match prints no text.
								// The "n2" format can add group separators, which the "0.00"
								// columns never show.
								var balance = thisCustomerExpTotal - thisCustomerPaidTotal;
								string proportionalUnderOrOverString;
								if (balance > 0)
								{
									proportionalUnderOrOverString = "TOTAL IS SHORT BY " + balance.ToString("n2");
								}
								else if (balance < 0)
								{
									proportionalUnderOrOverString = "TOTAL IS OVER BY " + (-balance).ToString("n2");
								}
								else
								{
									proportionalUnderOrOverString = "";
								}
								sect.Add("SUBTOTAL", thisCustomerExpTotal.ToString("0.00"), thisCustomerPaidTotal.ToString("0.00"), proportionalUnderOrOverString);
								sect.Add();
							}
							sect.Add();
							sect.Add();
							// The same short/over rule is applied to the sums for all customers in
							// this section.
							var total = totalDelvAmt - totalShortAmt;
							var totalProportionalUnderOrOverString = total > 0 ? "TOTAL IS SHORT BY " + total.ToString("n2") : total < 0 ? "TOTAL IS OVER BY " + (-total).ToString("n2") : "";
							sect.Add("TOTAL", totalDelvAmt.ToString("0.00"), totalShortAmt.ToString("0.00"), totalProportionalUnderOrOverString);
							sect.Add();
							sect.Add();
						}
						else if (reportSect == PaymentOrDelivery.eReportSection.EFTPayment || reportSect == PaymentOrDelivery.eReportSection.CreditCardPayment)
						{
							decimal totalOrigPayAmt = 0;
							decimal totalAppliedPayAmt = 0;
							sect.Add();
							sect.Add(reportSectionName, "", "", "", EightyProportionalUnders);
							sect.Add("Invoice#", "Payment", "Applied","Customer");
							foreach (var pd in pads)
							{
								// The applied column uses AmountAppliedToThis, while the section
								// totals below use only OriginalAmount.
								var appliedPayAmt = (pd.AmountAppliedToThis - pd.AmountAppliedFromThis);
								var customerAddress = pd.GetOneLineAddress(mobileCache);
								totalOrigPayAmt += pd.OriginalAmount;
								totalAppliedPayAmt += appliedPayAmt;
								sect.Add(pd.OrderNumber.ToString(), pd.OriginalAmount.ToString("0.00"), appliedPayAmt.ToString("0.00"), pd.CusRecKey);
								sect.Add("", "", "", pd.CusRecName);
								sect.Add("", "", "", customerAddress);
								sect.Add();
							}
							sect.Add();
							sect.Add("", totalOrigPayAmt.ToString("0.00"), totalAppliedPayAmt.ToString("0.00"), "TOTAL " + reportSectionName);
							sect.Add();
							sect.Add();

							// The EFT and CC grand totals come only from this branch. The payments
							// part leaves both sections out of its totals, so they are not counted
							// twice.
							if (reportSect == PaymentOrDelivery.eReportSection.EFTPayment)
							{
								thisCoGrandTotalEFT += totalOrigPayAmt;
								grandTotalEFT += totalOrigPayAmt;
							}
							else
							{
								thisCoGrandTotalCC += totalOrigPayAmt;
								grandTotalCC += totalOrigPayAmt;
							}

						}
						else
						{
							// Charge and None entries are filtered out earlier. Any section other
							// than the three handled here throws and stops report generation.
							throw new Exception("Logic error (a): " + reportSect.ToString());
						}
					}


					PrintReport.SectionLines pmtSect = report.AddSection("L1", "R20", "L22", "R62");
					// This uses the full sorted list rather than the "had effect" subset, so
					// payments with no order appear here. EFT and credit-card payments are printed
					// a second time.
					var pmtPads = paysAndDlvs.Where(x => x.Payment != null);
					var pmtsByRptSect = pmtPads.Where(x => x.ReportSection != PaymentOrDelivery.eReportSection.MissingOverShort).GroupBy(x => new { x.ReportSection, x.ReportSectionName });
					foreach (var pmtGrp in pmtsByRptSect)
					{
						var reportSectionName = pmtGrp.Key.ReportSectionName;
						var pads = pmtGrp.ToArray();

						decimal total = 0;
						pmtSect.Add();
						pmtSect.Add(reportSectionName, "", "", EightyProportionalUnders);
						pmtSect.Add("Invoice#", "Payment", "Customer", "");
						foreach (var pd in pads)
						{
							// A null or zero order number both mark an off-invoice payment, shown
							// as "N/A".
							var orderStr = pd.OrderNumber ?? 0;
							bool thisIsOffInvoicePayment = orderStr == 0;
							var orderStrStr = thisIsOffInvoicePayment ? "N/A" : orderStr.ToString();

							// "Credit" payments sometimes have a zero balance after applies.
							decimal amt;
							// Off-invoice payments, and payments with a zero balance after
							// applies, show their original amount. Any other payment shows the
							// amount applied from it. For example, 200 original with a 50 balance
							// left might show 150 applied.
							if (thisIsOffInvoicePayment)
							{
								amt = pd.OriginalAmount;
							}
							else if (pd.BalanceAfterApplies == 0)
							{
								amt = pd.OriginalAmount;
							}
							else
							{
								amt = pd.AmountAppliedFromThis;
							}

							// Absolute values are printed and summed, so a negative credit raises
							// the section total.
							var amtAbs = Math.Abs(amt);
							var amtAbsStr = amtAbs.ToString("0.00");

							pmtSect.Add(orderStrStr, amtAbsStr, pd.CusRecKey);
							var customerAddress = pd.GetOneLineAddress(mobileCache);
							pmtSect.Add("", "", pd.CusRecName);
							pmtSect.Add("", "", customerAddress);
							pmtSect.Add("", "", pd.Description);
							// Often, "Credits" don't indicate they are not involving an order.
							if (thisIsOffInvoicePayment)
							{
								pmtSect.Add("", "", "Off-Invoice Payment");
							}

							// Payment is non-null here because of the filter on pmtPads.
							if (!String.IsNullOrEmpty(pd.Payment.PaymentNote))
							{
								pmtSect.Add("", "", pd.Payment.PaymentNote);
							}
							pmtSect.Add();

							total += amtAbs;
						}
						pmtSect.Add();
						pmtSect.Add("", Math.Abs(total).ToString("0.00"), string.Format("TOTAL {0}", reportSectionName));
						pmtSect.Add();



						// Only non-EFT, non-credit-card sections add to the non-EFT totals.
						if (pmtGrp.Key.ReportSection != PaymentOrDelivery.eReportSection.EFTPayment && pmtGrp.Key.ReportSection != PaymentOrDelivery.eReportSection.CreditCardPayment)
						{
							grandTotalNonEFT += total;
							thisCoGrandTotalNonEFT  += total;
						}
					}





					// Charges are different.
					PrintReport.SectionLines chargesSect = report.AddSection("L1", "R20", "R32", "L35", "R62");
					// Charges come only from the "had effect" set and are grouped by section name.
					var chargeDlvs = payAndDlvsThatHadEffect.Where(x => x.ReportSection == PaymentOrDelivery.eReportSection.Charge);
					var chargesByRpt = chargeDlvs.GroupBy(x => new { x.ReportSection, x.ReportSectionName });
					foreach (var rptGrp in chargesByRpt)
					{
						var reportSectionName = rptGrp.Key.ReportSectionName;
						var dlvs = rptGrp.ToArray();
						decimal total = 0;
						chargesSect.Add();
						chargesSect.Add(reportSectionName, "", "", "", EightyProportionalUnders);
						chargesSect.Add("Invoice#", "Charged", "", "Customer");
						// Deliveries with a zero balance after applies are skipped. Each remaining
						// delivery adds its original amount to the total.
						var apisgc = dlvs.Where(delivery => delivery.BalanceAfterApplies != 0);
						foreach (var delivery in apisgc)
						{
							var customerAddress = delivery.GetOneLineAddress(mobileCache);
							total += delivery.OriginalAmount;
							chargesSect.Add(delivery.OrderNumber.ToString(), delivery.OriginalAmount.ToString("0.00"), "", delivery.CusRecKey);
							chargesSect.Add("", "", "", delivery.CusRecName);
							chargesSect.Add("", "", "", customerAddress);
							chargesSect.Add();
						}
						chargesSect.Add();
						chargesSect.Add("", total.ToString("0.00"), "", "TOTAL " + reportSectionName);
						chargesSect.Add();
						chargesSect.Add();
					}

					// These per-company totals print only in multi-company runs and are shown as
					// absolute values.
					if (showTotalsAtEnd)
					{
						PrintReport.SectionLines secLns = report.AddSection("L1", "R65");
						secLns.Add();
						secLns.Add("Total for all non-EFT payment types", Math.Abs(thisCoGrandTotalNonEFT).ToString("0.00"));
						secLns.Add();
						secLns.Add("Total for all EFT payments", Math.Abs(thisCoGrandTotalEFT).ToString("0.00"));
						secLns.Add();
						secLns.Add("Total for all CC (EFT) payments", Math.Abs(thisCoGrandTotalCC).ToString("0.00"));
						secLns.Add();
						secLns.Add(EightyProportionalUnders);
						secLns.Add();
					}
				}

				{
					// The grand totals always print, as 0.00 values when there are no entries.
					PrintReport.SectionLines secLns = report.AddSection("L1", "R65");
					secLns.Add();
					secLns.Add(">>>>> TOTAL FOR ALL NON-EFT PAYMENT TYPES", Math.Abs(grandTotalNonEFT).ToString("0.00"));
					secLns.Add();
					secLns.Add(">>>>> TOTAL FOR ALL EFT PAYMENTS", Math.Abs(grandTotalEFT).ToString("0.00"));
					secLns.Add();
					secLns.Add(">>>>> TOTAL FOR ALL CC (EFT) PAYMENTS", Math.Abs(grandTotalCC).ToString("0.00"));
					secLns.Add();
					secLns.Add();
				}
				return new PrintRequest(pi, report, ReportName);
			}
		}
	}
}
