/*
 * Builds the footer of a two-line thermal invoice into a three-column report section. Unless the
 * customer's handheld format is Format22, it prints totals, tax, discounts, delivery charges, a
 * boxed invoice total, a payment summary, savings, a payment breakdown, AR balance, a
 * term-discount offer and the IDOR block. Whatever the format, it then prints delivery
 * discrepancies for orders being delivered or installed, UPC codes when the customer is flagged,
 * and ads last.
 */
namespace MobilePrinting
{
	using System.Collections.Generic;
	using System.Linq;
	using sollevik;
	using sollevik.VendLib;
	using sollevik.PricingLogic;

	public static partial class Spooler
	{
		/// <summary>
		/// Portrait mode to a thermal (POS) printer, PL-specific
		/// Two lines per item
		/// no dept description
		/// discounts itemized piecemeal
		/// barcode each SKU beneath its line
		/// Calls SpoolInvoiceFooterAds at the footer
		/// </summary>
		private partial class ThermalInvoiceTwoLineDiscountUPC
		{
			#region Specific Sections

			/// <summary>
			/// p may be null or empty; with no payments and no EFT, the payment summary and
			/// breakdown are skipped.
			/// </summary>
			private void SpoolFooter(PrintInfo pi, Order o, List<MobileDatabase.MobilePayment> p, PrintReport report)
			{
				// CHARGED ITEMS TOTALS
				var totalCasesChargedQty = o.XSoldCasesQty;
				var totalCasesChargedAmt = o.XReturnedCasesQty;
				var totalCasesChargedDollars = o.XSoldCasesDollars - o.XReturnedCasesDollars;

				var totalKegsChargedQty = o.XSoldKegsQty;
				var totalKegsChargedAmt = o.XReturnedKegsQty;
				var totalKegsChargedDollars = o.XSoldKegsDollars - o.XReturnedKegsDollars;

				var totalOtherQty = o.XSoldOtherQty;
				var totalOtherAmt = o.XReturnedOtherQty;
				var totalOtherDollars = o.XSoldOtherDollars - o.XReturnedOtherDollars;

				// A review invoice printed without dollars gets the stronger non-final warning
				// instead of the review label.
				var footerReceviedByOrReviewLabel = pi.IsReviewInvoice ? "REVIEW INVOICE" : "Received by:";
				if (pi.IsReviewInvoice && !pi.HandheldShowDollarsForInvoiceReview)
				{
					footerReceviedByOrReviewLabel = "THIS IS NOT A FINAL INVOICE";
				}
				var isCusHHFormat22 = pi.GetHandheldInvoiceFormat(o.ToCusNid, o.CompanyNid) == eHandheldInvoiceFormat.Format22;

				// The receiver name is blank on review invoices, which also moves the total box's
				// top from 5 to 4.
				string customerReceivedByLabel = pi.IsReviewInvoice
					? string.Empty
					: o.ReceivedBy;

				// Each Add call passes three values in the order of these column specs: a left
				// label, a middle caption and a right-hand amount.
				var section = report.AddSection(new[] { "L1", "R69", "R80" });
				if (!isCusHHFormat22)
				{
					section.Add();
					section.Add(string.Empty, string.Empty, "_____________________________________________________________________");
					// The format right-aligns the amount in ten characters with two decimals, so
					// 1234.5 becomes "   1234.50".
					section.Add(footerReceviedByOrReviewLabel, "Total Less Deposits", string.Format("{0,10:#####0.00}", o.XUnitPriceLessDisc));
					section.Add(customerReceivedByLabel, "Total Deposits Collected", string.Format("{0,10:#####0.00}", o.XUnitDepositCharged));
					// Redeemed deposits are negated so they read as a deduction, so 12 credited
					// prints "    -12.00".
					section.Add(string.Empty, "Total Deposits Redeemed", string.Format("{0,10:#####0.00}", -(o.XUnitDepositCredited)));
					PrintTaxBreakdown(section, pi, o, "{0,10:#####0.00}");

					// OFF INVOICE DISC
					if (o.OffInvoiceDiscPct != 0 || o.DiscountAmt != 0)
					{
						var d = string.Format("{0}% Customer Discount", o.OffInvoiceDiscPct);
						section.Add(string.Empty, d, string.Format("{0,10:#####0.00}", o.DiscountAmt));
					}

					// Handling charges / delivery fees
					if (o.TotalAllFreightAndDeliveryCharges != 0)
					{
						section.Add(string.Empty, "Delivery Charge", string.Format("{0,10:#####0.00}", o.TotalAllFreightAndDeliveryCharges));
					}

					var invoiceAmoutTxt = string.Format("{0,10:#####0.00}", o.TotalChargedOrCredited);
					// The C2 currency text, which depends on the current culture, is shown only in
					// the box, while the summary line uses the fixed-width numeric form.
					var formattedInvoiceTotal = string.Format("{0:C2}", o.TotalChargedOrCredited);

					section.Add();
					section.Add(string.Empty, "Invoice Total", invoiceAmoutTxt);

					if (pi.IsReviewInvoice && !pi.HandheldShowDollarsForInvoiceReview)
					{
						// Non-final review invoices show "DO NOT PAY" in the box instead of the
						// amount.
						var topPos = string.IsNullOrEmpty(customerReceivedByLabel) ? 4 : 5;
						section.AddBox(topPos, 8, 1, 40, "DO NOT PAY");
					}
					else
					{
						var topPos = string.IsNullOrEmpty(customerReceivedByLabel) ? 4 : 5;
						section.AddBox(topPos, 8, 1, 40, formattedInvoiceTotal);
					}

					//------BEGIN PAYMENT SECTION-------
					var paymentBreakdownLines = new List<string>();
					// && binds tighter than ||, so this is entered when there are payments or when
					// the order is EFT; when both hold, the payment branch wins.
					if (p != null && p.Count > 0 || o.IsEft)
					{
						if (p != null && p.Count > 0)
						{
							// collect all the payments
							decimal totalPayment = 0;
							foreach (var payment in p)
							{
								// The total sums every payment regardless of type, including
								// credit-invoice rows.
								totalPayment += payment.PaymentAmount;
								string printStr = "";
								// Each type appends its own reference field only when non-empty,
								// so a check numbered 1001 for 25 prints "Check #1001  $25.00"
								// under a US culture.
								switch (payment.PaymentType)
								{
									case MobileDatabase.ePaymentType.Check:
										printStr = "Check" +
											(string.IsNullOrEmpty(payment.CheckNumber) ? "" : " #" + payment.CheckNumber)
											+ "  " + payment.PaymentAmount.ToString("C");
										break;
									case MobileDatabase.ePaymentType.Voucher:
										printStr = "Voucher" +
											(string.IsNullOrEmpty(payment.VoucherNumber) ? "" : " #" + payment.VoucherNumber) +
											"  " + payment.PaymentAmount.ToString("C");
										break;
									case MobileDatabase.ePaymentType.Cash:
										printStr = "Cash" + (string.IsNullOrEmpty(payment.ReceiptNumber) ? "" : " receipt #" + payment.ReceiptNumber)
											+ "  " + payment.PaymentAmount.ToString("C");
										break;
									case MobileDatabase.ePaymentType.EFT:
										printStr = "EFT" + (string.IsNullOrEmpty(payment.ReceiptNumber) ? "" : " receipt #" + payment.ReceiptNumber)
											+ "  " + payment.PaymentAmount.ToString("C");
										break;
									case MobileDatabase.ePaymentType.Coupon:
										printStr = "Coupon" +
											(string.IsNullOrEmpty(payment.CouponNumber) ? "" : " #" + payment.CouponNumber)
											+ "  " + payment.PaymentAmount.ToString("C");
										break;
									case MobileDatabase.ePaymentType.CreditCard:
										printStr = "Credit card  " + payment.PaymentAmount.ToString("C");
										break;
									case MobileDatabase.ePaymentType.CreditInvoice:
										// CheckNumber here holds the source ticket number set by
										// GetAppliedPayments.
										printStr = "Credit invoice #" + payment.CheckNumber + "  " + payment.PaymentAmount.ToString("C");
										break;
									default:
										printStr = "Unknown payment type  " + payment.PaymentAmount.ToString("C");
										break;
								}
								if (!string.IsNullOrEmpty(printStr))
								{
									paymentBreakdownLines.Add(printStr);
								}
							}

							// The summed payment prints negated as a deduction from the invoice
							// total.
							section.Add(string.Empty, "Payment", string.Format("{0,10:#####0.00}", -totalPayment));

							if (o.EarlyPayDiscountAmt != 0)
							{
								section.Add(string.Empty, "Less Term Discount", string.Format("{0,10:#####0.00}", -o.EarlyPayDiscountAmt));
							}

							// Due is new payment subtracted from existing invoice balance
							var existingBalanceFromPastInvoices = (decimal)o.GetReceivableInfo().TotalReceivableRemainingAfterEarlyPayDiscount;
							// Due is the receivable remaining after the early-pay discount minus
							// this visit's payments; a balance of 100 with 120 paid prints
							// "Credit" and -20.00.
							var dueAmt = existingBalanceFromPastInvoices - totalPayment;
							var dueText = dueAmt < 0 ? "Credit" : "Due";
							section.Add(string.Empty, dueText, string.Format("{0,10:#####0.00}", dueAmt));
						}
						else
						{
							// With no recorded payments on an EFT order, the label comes from the
							// payment terms' processing type, the whole invoice total is shown as
							// paid, and Due is fixed at zero.
							var payproc = pi.GetPaymentTermsRecord(o.PaymentTermsNid).PaymentProcessing;
							var pmtType = payproc == ePaymentProcessing.CreditCardOnFile ? "CC Payment" : "EFT Payment";
							section.Add(string.Empty, pmtType, string.Format("{0,10:#####0.00}", -o.TotalChargedOrCredited));

							var due = 0.0M;
							section.Add(string.Empty, "Due", string.Format("{0,10:#####0.00}", due));
						}
					}

					//------END PAYMENT SECTION-------

					//------------OUR SAVINGS--------------
					var ourSavings = o.DiscountAmt + o.XUnitDisc;
					// Savings combine the order-level discount and the summed line unit discounts.
					if (ourSavings != 0)
					{
						section.Add(string.Empty, "Your Total Line-Item Discount Savings", string.Format("{0,10:#####0.00}", ourSavings));
					}

					//------------PL AR, TERM DISC------------------
					section.EnsureNextLineIsBelowLastBox();

					// Breakdown lines go in the left column, indented five spaces under a heading.
					if (paymentBreakdownLines.Count > 0)
					{
						section.Add();
						section.Add("Payment breakdown", string.Empty, string.Empty);
						foreach (var s in paymentBreakdownLines)
						{
							section.Add("     " + s, string.Empty, string.Empty);
						}
					}

					// The prior balance prints only when nonzero and is dated by the last full
					// sync; past due prints only when positive.
					if (pi.PrintARBalanceOnHandheldInvoices)
					{
						var arBalance = pi.GetARBalance(o.ToCusNid);
						var ltd = pi.GetPastDueAmount(o.ToCusNid);
						section.Add();
						if (arBalance != 0)
						{
							section.Add(string.Format("*** Prior account balance: {0:C2} as of {1:MM/dd/yyyy}", arBalance, pi.TimeOfLastFullSync), string.Empty, string.Empty);
						}
						if (ltd > 0)
						{
							section.Add(string.Format("*** Past Due: {0:C2}", ltd), string.Empty, string.Empty);
						}

						section.Add(string.Empty, string.Empty, "_____________________________________________________________________");
					}

					if (o.EarlyPayDiscountAmtPossible > 0)
					{
						// The offered amount is the invoice total less the possible discount, so
						// 500 with 10 off prints "Pay only $490.00".
						var payDiscAvailable = o.TotalChargedOrCredited - o.EarlyPayDiscountAmtPossible;
						section.Add();
						section.Add("*** Term Discount Available ***", string.Empty, string.Empty);
						section.Add(string.Format("Pay only {0:C2} on or before {1:MM/dd/yy}", payDiscAvailable, o.EarlyPayByDate), string.Empty, string.Empty);
						section.Add(string.Format("For additional savings of {0:C2}", o.EarlyPayDiscountAmtPossible), string.Empty, string.Empty);
					}

					var isCustIDOR = pi.GetCusIDORFlag(o.ToCusNid);
					if (isCustIDOR)
					{
						PrintIDOR(pi, o, report);
					}
				}

				// Discrepancies are checked regardless of invoice format and print only when
				// either list is non-empty and the setting is on.
				if ((o.OrderType == eOrderType.DownloadedOrderToBeDelivered || o.OrderType == eOrderType.PendingInstall))
				{
					List<Discrepency> returnQtyDiscrepencies;
					List<Discrepency> deliveryQtyDiscrepencies;
					CollectDeliveryAndReturnDiscrepencies(o, out deliveryQtyDiscrepencies, out returnQtyDiscrepencies);

					if (returnQtyDiscrepencies.Count != 0 || deliveryQtyDiscrepencies.Count != 0)
					{
						if (pi.PrintDeliveryDiscrepanciesOnHandheldInvoices)
						{
							Spooler.SpoolInvoiceFooterPrintDiscrepencies(pi, report, deliveryQtyDiscrepencies, returnQtyDiscrepencies);
						}
					}
				}
				// UpcCode footer
				if (pi.PrintBarcodesOnHHInvoicesFlag(o.ToCusNid))
				{
					// UPC codes follow any discrepancies, and the ads footer is always spooled
					// last.
					Spooler.SpoolInvoiceFooterUPCCodes(pi, report, o);
				}

				// Ads footer
				Spooler.SpoolInvoiceFooterAds(pi, report);
			}
			#endregion
		}
	}
}
