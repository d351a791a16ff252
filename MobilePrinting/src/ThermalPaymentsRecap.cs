/*
 * Builds the rows of a payments recap for the thermal printer. Each recorded payment and each
 * delivered order becomes one PaymentOrDelivery entry, holding its amount, the sums applied from
 * and to it, and the report section it prints under. GetAllPaymentsAndDeliveries first builds one
 * shared array of CusPaymentApply records. This joins the new-style applies with applies made up
 * from old-style payments that name an order. It then hands that array to CreateForPayment and
 * CreateForOrder, which match applies by payment number or order ticket number. The two result
 * sets are joined and sorted by timestamp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sollevik;
using sollevik.PricingLogic;
using MobileDatabase;
using MobileDatabase.Download;

namespace MobilePrinting
{
	public static partial class Spooler
	{
		private static partial class ThermalPaymentsRecap
		{
			private partial class PaymentOrDelivery
			{
				public DateTime Timestamp { get; private set; }
				public OrderBlob Order { get; private set; }
				public MobilePayment Payment { get; private set; }

				public int? OrderNumber { get; private set; }
				public String Description { get; private set; }

				public int CusNid { get; private set; }
				public String CusRecKey { get; private set; }
				public String CusRecName { get; private set; }
				public int CompanyNid { get; private set; }

				public decimal OriginalAmount { get; private set; }
				/// <summary>
				/// Sum of the applies whose source is this payment or order.
				/// </summary>
				public decimal AmountAppliedFromThis { get; private set; }
				public decimal AmountAppliedToThis
				{
					get
					{
						return AmountAppliedToThisByCreditInvoices + AmountAppliedToThisByPayments;
					}
				}
				/// <summary>
				/// Applies to this entry are split by source: those carrying a
				/// FromOrderTicketNumber count as credit invoices, and all others count as
				/// payments.
				/// </summary>
				public decimal AmountAppliedToThisByPayments { get; private set; }
				public decimal AmountAppliedToThisByCreditInvoices { get; private set; }
				public decimal BalanceAfterApplies
				{
					get
					{
						// Example: an order of 100 with nothing applied from it and 100 applied to
						// it has a balance of 0.
						return OriginalAmount + AmountAppliedFromThis - AmountAppliedToThis;
					}
				}
				/// <summary>
				/// Set once by the factory methods. It is None for a non-EFT, non-charge order
				/// whose payments balance it exactly.
				/// </summary>
				public ThermalPaymentsRecap.PaymentOrDelivery.eReportSection ReportSection { get; private set; }

				public String ReportSectionName
				{
					get
					{
						switch (this.ReportSection)
						{
							case ThermalPaymentsRecap.PaymentOrDelivery.eReportSection.EFTPayment:
								return "EFT PAYMENTS";
							case ThermalPaymentsRecap.PaymentOrDelivery.eReportSection.CashPayment:
								return "CASH PAYMENTS";
							case ThermalPaymentsRecap.PaymentOrDelivery.eReportSection.CheckPayment:
								return "CHECK PAYMENTS";
							case ThermalPaymentsRecap.PaymentOrDelivery.eReportSection.CreditCardPayment:
								return "PAYMENTS BY CREDIT CARD ON-FILE";
							case ThermalPaymentsRecap.PaymentOrDelivery.eReportSection.OtherPayment:
								return "OTHER PAYMENTS";
							case ThermalPaymentsRecap.PaymentOrDelivery.eReportSection.MissingOverShort:
								return "PAYMENT EXCEPTIONS (OVER/SHORT/CREDIT)";
							case ThermalPaymentsRecap.PaymentOrDelivery.eReportSection.Charge:
								return "CHARGE ORDERS";
							default:
								// Covers None and any other value by printing the enum name.
								return this.ReportSection.ToString();
						}
					}
				}

				public String GetOneLineAddress(MobileDatabase.MobileCache mobileCache)
				{
					String addr = mobileCache.GetCusShipAdr2(this.CusNid) + "/" + mobileCache.GetCusShipCity(this.CusNid) + " " + mobileCache.GetCusShipState(this.CusNid) + " " + mobileCache.GetCusShipZip(this.CusNid);
					addr = StringHelper.CleanWhiteSpace(addr);
					return addr;
				}

				/// <summary>
				/// Private, so instances come only from CreateForOrder and CreateForPayment.
				/// </summary>
				private PaymentOrDelivery()
				{}

				public static PaymentOrDelivery CreateForOrder(MobileDatabase.MobileCache mobileCache, MobileDatabase.OrderBlob order, CusPaymentApply[] allCusPaymentApplies)
				{
					// Check if this is EFT. If it is, then set PaymentType description to the mobile prefs PaymentTerms desc.
					// If it isn't, then it is a COD order. Set PaymentType description to "COD"
					PaymentTerms paymentTerms = order.PaymentTermsNid == 0 ? null : mobileCache.MobileDownload.PaymentTerms(order.PaymentTermsNid);
					// A PaymentTermsNid of 0, or a lookup that returns null, gives the description
					// "COD".
					String paymentTypeDescr = paymentTerms == null ? "COD" : paymentTerms.RecName;

					String descr = String.Format("Order #{0}: {1}", order.OrderNumber, paymentTypeDescr);

					// The HasValue tests stop applies that have no ticket number from matching an
					// order.
					CusPaymentApply[] appliesFromThisOrder = allCusPaymentApplies.Where(x => x.FromOrderTicketNumber == order.OrderNumber && x.FromOrderTicketNumber.HasValue).ToArray();
					CusPaymentApply[] appliesToThisOrder = allCusPaymentApplies.Where(x => x.ToOrderTicketNumber == order.OrderNumber && x.ToOrderTicketNumber.HasValue).ToArray();

					var paymentOrDelivery = new PaymentOrDelivery
					{
						Order = order,
						OrderNumber = order.OrderNumber,
						CusNid = order.ToCusNid,
						CusRecKey = mobileCache.GetCusRecKey(order.ToCusNid),
						CusRecName = mobileCache.GetCusRecName(order.ToCusNid),
						Description = descr,
						Timestamp = order.DeliveredDate.Value,
						CompanyNid = order.CompanyNid,
						OriginalAmount = order.TotalChargedOrCredited,
						AmountAppliedFromThis = appliesFromThisOrder.Sum(x => x.Amount),
						AmountAppliedToThisByCreditInvoices = appliesToThisOrder.Where(x => x.FromOrderTicketNumber.HasValue).Sum(x => x.Amount),
						AmountAppliedToThisByPayments = appliesToThisOrder.Where(x => !x.FromOrderTicketNumber.HasValue).Sum(x => x.Amount),
					};

					// EFT orders go under the card-on-file section when their terms process by
					// CreditCardOnFile, and under EFT otherwise. Charge orders get their own
					// section.
					if (order.IsEft)
					{
						if (paymentTerms.PaymentProcessing == ePaymentProcessing.CreditCardOnFile)
							paymentOrDelivery.ReportSection = eReportSection.CreditCardPayment;
						else
							paymentOrDelivery.ReportSection = eReportSection.EFTPayment;
					}
					else if (order.IsCharge)
					{
						paymentOrDelivery.ReportSection = eReportSection.Charge;
					}
					else
					{
						// Unlike BalanceAfterApplies, this leaves out credit-invoice applies.
						// Example: a COD order of 50 with a cash payment of 50 applied gives 0, so
						// the section is None. If only 40 is applied, it gives 10, so the order
						// goes to MissingOverShort.
						decimal balanceAfterApplies = paymentOrDelivery.OriginalAmount + paymentOrDelivery.AmountAppliedFromThis - paymentOrDelivery.AmountAppliedToThisByPayments;
						// A negative original amount (a credit) is always listed as an exception,
						// even when it balances.
						if (balanceAfterApplies != 0 || paymentOrDelivery.OriginalAmount < 0)
						{
							paymentOrDelivery.ReportSection = eReportSection.MissingOverShort;
						}
						else
						{
							paymentOrDelivery.ReportSection = eReportSection.None;
						}
					}

					return paymentOrDelivery;
				}

				public static IEnumerable<PaymentOrDelivery> CreateForPayment(MobileDatabase.MobileCache mobileCache, MobilePayment payment, CusPaymentApply[] allCusPaymentApplies)
				{
					// The section depends only on the payment type, not on how the payment was
					// applied.
					eReportSection reportSection = PaymentOrDelivery.GetReportSectionForPayment(payment);

					//Populate AmountAppliedFromThis and AmountAppliedToThis
					CusPaymentApply[] appliesFromThis = allCusPaymentApplies.Where(x => x.FromCusPaymentNid == payment.PaymentNumber && x.FromCusPaymentNid.HasValue).ToArray();
					// Applies whose target is this payment number.
					CusPaymentApply[] appliesToThis = allCusPaymentApplies.Where(x => x.ToCusPaymentNid == payment.PaymentNumber && x.ToCusPaymentNid.HasValue).ToArray();

					// Exactly one entry is yielded for each payment, carrying its full totals,
					// whether or not anything is applied to it.
					var grouped = new[] { appliesToThis };

					// grouped holds a single array, so this loop yields exactly one entry per
					// payment. Its sums come from the full appliesFromThis and appliesToThis
					// arrays.
					foreach (var groupedByFromPayment in grouped)
					{
						var paymentOrDelivery = new PaymentOrDelivery
						{
							Timestamp = payment.EntryTime,
							OrderNumber = null,
							CusNid = payment.CusNid,
							CusRecKey = mobileCache.GetCusRecKey(payment.CusNid),
							CusRecName = mobileCache.GetCusRecName(payment.CusNid),
							CompanyNid = payment.CompanyNid,
							Description = "",
							Payment = payment,
							OriginalAmount = payment.PaymentAmount,
							ReportSection = reportSection,
							AmountAppliedFromThis = appliesFromThis.Sum(x => x.Amount),
							AmountAppliedToThisByCreditInvoices = appliesToThis.Where(x => x.FromOrderTicketNumber.HasValue).Sum(x => x.Amount),
							AmountAppliedToThisByPayments = appliesToThis.Where(x => !x.FromOrderTicketNumber.HasValue).Sum(x => x.Amount),
						};
						// Payments have no order number and an empty description.
						yield return paymentOrDelivery;
					}
				}

				static ThermalPaymentsRecap.PaymentOrDelivery.eReportSection GetReportSectionForPayment(MobilePayment payment)
				{
					// Check, cash and EFT get their own sections. Every other payment type falls
					// into OtherPayment.
					if (payment.PaymentType == ePaymentType.Check)
						return eReportSection.CheckPayment;
					if (payment.PaymentType == ePaymentType.Cash)
						return eReportSection.CashPayment;
					if (payment.PaymentType == ePaymentType.EFT)
						return eReportSection.EFTPayment;
					return eReportSection.OtherPayment;
				}

				public static IEnumerable<PaymentOrDelivery> GetAllPaymentsAndDeliveries(MobileDatabase.MobileCache mobileCache)
				{
					// Payments are gathered from every mobile upload in the cache.
					MobilePayment[] allPaymentsRecorded = mobileCache.AllMobileUploads.SelectMany(x => x.RecordedPayments).ToArray();
					// Only delivered orders appear on the recap. Both downloaded and uploaded
					// orders are included.
					OrderBlob[] allDeliveredOrders = mobileCache.GetAllDownloadedAndUploadedOrders().Where(x => x.IsDelivered).ToArray();


					IEnumerable<CusPaymentApply> appliesFromNewStylePayments = mobileCache.AllMobileUploads.SelectMany(x => x.RecordedCusPaymentApplies);																																
					// An old-style payment records its target order in PaymentOrderNumber. If that
					// number is nonzero and no new-style apply comes from the payment, its whole
					// amount becomes one apply to that order. Example: payment 7 for 30 against
					// order 12, with no CusPaymentApply from 7, yields an apply of 30 from payment
					// 7 to ticket 12.
					IEnumerable<CusPaymentApply> appliesFromOldStylePayments = from x in allPaymentsRecorded	// For old style payments
																			   where x.PaymentOrderNumber != 0 && !
																						(from y in appliesFromNewStylePayments
																						 where y.FromCusPaymentNid == x.PaymentNumber	// Discard any vs payment applies where there is a 
																						 select y).Any()									// CusPaymentApply associated with the old payment.
																			   select new CusPaymentApply	// Convert MobilePayments -> CusPaymentApplies when applicable
																			   {
																				   Amount = x.PaymentAmount,
																				   FromCusPaymentNid = x.PaymentNumber,
																				   ToOrderTicketNumber = x.PaymentOrderNumber
																			   };

					// Built once into an array, so every factory call sees the same set of
					// applies.
					CusPaymentApply[] allCusPaymentApplies = appliesFromNewStylePayments.Concat(appliesFromOldStylePayments).ToArray();

					PaymentOrDelivery[] allPayments = allPaymentsRecorded
						.SelectMany(x => CreateForPayment(mobileCache, x, allCusPaymentApplies)).ToArray();

					PaymentOrDelivery[] allOrders = allDeliveredOrders
						.Select(x => CreateForOrder(mobileCache, x, allCusPaymentApplies)).ToArray();

					// OrderBy is stable, so when a payment and an order share a timestamp, the
					// payment stays ahead of the order.
					var combined = allPayments.Concat(allOrders).OrderBy(x => x.Timestamp).ToArray();
					return combined;
				}
			}
		}
	}
}
