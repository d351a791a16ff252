using System.Linq;
using System.Collections.Generic;
using sollevik;
using sollevik.VendLib;
using sollevik.PricingLogic;
#if CLRv2
using EmbeddedObjects;
using Intermec.Printer;
using Intermec.DataCollection;
#endif


namespace MobilePrinting
{
    public static partial class Spooler
    {
        // Printing functions for the thermal invoice format
        private partial class ThermalInvoiceZalriroFormat
        {
            private decimal RollUpExtendedTax(OrderLine ol, decimal originalAmount)
            {
                if (!_rollupTaxBAndC) 
                    return originalAmount;

                DetailedUnitSalesTaxes t = _detailedLineSalesTaxes[ol];
                decimal xtraAmount = t.StateB + t.StateC;
                return originalAmount + xtraAmount;
            }

            private decimal RollUpUnitTax(OrderLine ol, decimal originalAmount)
            {
                decimal extendedTax = RollUpExtendedTax(ol, 0);
                decimal unitTax = extendedTax / ol.QtyShipped;
                unitTax = Numbers.Ceiling(unitTax * 100) / 100;
                return originalAmount + unitTax;
            }

            private enum SubtotalsType { DeliveredAndFree, Returned, Delivered, Free };
            private void Subtotal(PrintInfo pi, Order o, PrintReport report, decimal XUnitPrice, decimal XUnitDisc, decimal XUnitDeposit, decimal XUnitPriceLessDiscPlusDeposit, decimal XCRV, SubtotalsType subTotalsType)
            {
                //NEW LINE FOR THE "SOLD ITEMS - TOTAL"
                string prc8 = string.Format(Prc9Format, XUnitPrice);
                string disc8 = string.Format(Prc9Format, XUnitDisc);
                string depCrv8 = string.Format(Prc9Format, XUnitDeposit + XCRV);
                string pricep = string.Format(Prc9Format, XUnitPriceLessDiscPlusDeposit);

                PrintReport.SectionLines sl;

                sl = report.AddSection("R80");
                sl.Add(FortyProportionalUnders);

                sl = report.AddSection("R47", "R57", "R64", "R71", "R80");
                sl.PreventCollisionBetween(0, 1);
                sl.PreventCollisionBetween(1, 2);
                sl.PreventCollisionBetween(2, 3);
                sl.PreventCollisionBetween(3, 4);

                string freeLineDescription = pi.IsIllinoisTaxPluginInstalled ? "    " : "FREE";
                switch (subTotalsType)
				{
				case SubtotalsType.Delivered:
                    sl.Add("EXTENDED SUB-TOTALS | SOLD ITEMS", prc8, disc8, depCrv8, pricep);
					break;
				case SubtotalsType.Free:
                    sl.Add(string.Format("EXTENDED SUB-TOTALS | {0}", freeLineDescription), prc8, disc8, depCrv8, pricep);
					break;
				case SubtotalsType.Returned:
                    sl.Add("EXTENDED SUB-TOTALS | RETURNED ITEMS", prc8, disc8, depCrv8, pricep);
					break;
				default:
					break;
				}
            }

            private void CaseKegSubtotals(PrintInfo pi, Order o, PrintReport report, decimal gallons, Dictionary<int, decimal> XCRV, Dictionary<int, int> CRVUnits, SubtotalsType subtotalType)
			{
                int XUnits1 = 0;
                decimal Xprc1 = 0;
                int XUnits2 = 0;
                decimal Xprc2 = 0;
                int XMiscUnits = 0;
                decimal XMiscDollars = 0;

                switch (subtotalType)
				{
				case SubtotalsType.DeliveredAndFree:
					XUnits1 = o.XSoldCasesQty;
					Xprc1 = o.XSoldCasesDollars;
					XUnits2 = o.XSoldKegsQty;
					Xprc2 = o.XSoldKegsDollars;
					XMiscUnits = o.XSoldOtherQty;
					XMiscDollars = o.XSoldOtherDollars;

                    if (_rollupTaxBAndC)
                    {
                        Xprc1 = Xprc1
                            + _detailedLineSalesTaxes.Where(x => x.Key.QtyShipped > 0 && x.Key.IsCase)
                            .Sum(x => x.Value.StateB + x.Value.StateC);
                        Xprc2 = Xprc2
                            + _detailedLineSalesTaxes.Where(x => x.Key.QtyShipped > 0 && x.Key.IsKeg)
                            .Sum(x => x.Value.StateB + x.Value.StateC);
                        XMiscDollars = XMiscDollars
                            + _detailedLineSalesTaxes.Where(x => x.Key.QtyShipped > 0 && !x.Key.IsCase && !x.Key.IsKeg)
                            .Sum(x => x.Value.StateB + x.Value.StateC);
                    }
					break;
				case SubtotalsType.Returned:
					XUnits1 = o.XReturnedCasesQty;
					Xprc1 = o.XReturnedCasesDollars;
					XUnits2 = o.XReturnedKegsQty;
					Xprc2 = o.XReturnedKegsDollars;
					XMiscUnits = o.XReturnedOtherQty;
					XMiscDollars = o.XReturnedOtherDollars;

                    if (_rollupTaxBAndC)
                    {
                        Xprc1 = Xprc1
                            + _detailedLineSalesTaxes.Where(x => x.Key.QtyShipped < 0 && x.Key.IsCase)
                            .Sum(x => x.Value.StateB + x.Value.StateC);
                        Xprc2 = Xprc2
                            + _detailedLineSalesTaxes.Where(x => x.Key.QtyShipped < 0 && x.Key.IsKeg)
                            .Sum(x => x.Value.StateB + x.Value.StateC);
                        XMiscDollars = XMiscDollars
                            + _detailedLineSalesTaxes.Where(x => x.Key.QtyShipped < 0 && !x.Key.IsCase && !x.Key.IsKeg)
                            .Sum(x => x.Value.StateB + x.Value.StateC);
                    }
					break;
				default:
					break;
				}

				string XSumprc1 = string.Format("{0,11:#####0.00}", Xprc1);
				string XSumprc2 = string.Format("{0,11:#####0.00}", Xprc2);
				string XSumMiscDollars = string.Format("{0,11:#####0.00}", XMiscDollars);
				string totalGallons = string.Format("{0,9:#0.00}", gallons);

                PrintReport.SectionLines sl;

                sl = report.AddSection("L1");
				sl.Add();
				switch (subtotalType)
				{
				case SubtotalsType.DeliveredAndFree:
                    sl.Add("DELIVERED");
					break;
				case SubtotalsType.Returned:
                    sl.Add("RETURNED");
					break;
				default:
					break;
				}
				sl.Add();

                sl = report.AddSection("L1", "R11", "R23", "L24", "R69", "R80");
                sl.PreventCollisionBetween(0, 1);
                sl.PreventCollisionBetween(1, 2);
                sl.PreventCollisionBetween(4, 5);
                sl.Add("Cases", XUnits1.ToString(), XSumprc1, string.Empty, string.Empty, string.Empty);

                eHandheldInvoiceFormat hif = pi.GetHandheldInvoiceFormat(o.ToCusNid, o.CompanyNid);
				if (hif != eHandheldInvoiceFormat.Thermal42)
				{
                    sl.Add("Kegs", XUnits2.ToString(), XSumprc2, string.Empty, string.Empty, string.Empty);
                    sl.Add("Misc", XMiscUnits.ToString(), XSumMiscDollars, string.Empty, "Total gallons", totalGallons);
				}
                sl.Add();
                sl.Add();
                sl.Add();

				if (pi.IsCaliforniaTaxPluginInstalled)
				{
                    sl.Add("*** CRV CONTAINER SUMMARY ***", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
					foreach(KeyValuePair<int, decimal> kvp in XCRV)
					{
						CrvContainerInfo cci = pi.GetCrvContainerTypeRecord(kvp.Key);
						string recName = cci.RecName;
						int CRVCaseUnitsInt = CRVUnits[kvp.Key];
						decimal cciTaxRate = cci.TaxRate;
						decimal containerCrv = kvp.Value;

						string CCIRate = string.Format(" @ {0,3:0.##}", cciTaxRate);
						string CCITotalZ = string.Format(" = {0,9:###0.00}", containerCrv);

                        sl.Add(recName, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                        sl.Add(string.Empty, CRVCaseUnitsInt.ToString(), CCIRate, CCITotalZ, string.Empty, string.Empty);
					}
                    sl.Add();
                    sl.Add();
                    sl.Add();
				}
			}

            
            private void Footer(PrintInfo pi, Order o, List<MobileDatabase.MobilePayment> p, PrintReport report)
            {
                string receivedBy = pi.IsReviewInvoice ? "REVIEW INVOICE" : "Received by:";
                if (pi.IsReviewInvoice && !pi.HandheldShowDollarsForInvoiceReview)
                    receivedBy = "THIS IS NOT A FINAL INVOICE";

                string receivedName = pi.IsReviewInvoice ? string.Empty : o.ReceivedBy;

                PrintReport.SectionLines sl;

                sl = report.AddSection("L1", "R69", "R80");
                sl.Add(EightyProportionalUnders);

                decimal XpaidSold = o.XSoldTotalDollars;
                decimal XpaidCredit = o.XReturnedTotalDollars;

                if (_rollupTaxBAndC)
                {
                    XpaidSold = XpaidSold
                        + _detailedLineSalesTaxes.Where(x => x.Key.QtyShipped > 0)
                        .Sum(x => x.Value.StateB + x.Value.StateC);
                    XpaidCredit = XpaidCredit
                        + _detailedLineSalesTaxes.Where(x => x.Key.QtyShipped < 0)
                        .Sum(x => x.Value.StateB + x.Value.StateC);
                }

                sl.Add();
                sl.Add(receivedBy, "Total sales", string.Format("{0,11:#####0.00}", XpaidSold));
                sl.Add(receivedName, "Total credits", string.Format("{0,11:#####0.00}", XpaidCredit));

                if (!_rollupTaxBAndC)
                    PrintTaxBreakdown(sl, pi, o, "{0,11:#####0.00}");

                if (o.OffInvoiceDiscPct != 0 || o.DiscountAmt != 0)
                {
                    string DiscountPctDesc = string.Format("{0}% Customer discount", o.OffInvoiceDiscPct);
                    sl.Add(string.Empty, DiscountPctDesc, string.Format("{0,11:#####0.00}", o.DiscountAmt));
                }

                if (o.TotalAllFreightAndDeliveryCharges != 0)
                    sl.Add(string.Empty, "Delivery charge", string.Format("{0,11:#####0.00}", o.TotalAllFreightAndDeliveryCharges));

                decimal totalPaid = 0;
                if (p != null && p.Count > 0)
                    foreach (MobileDatabase.MobilePayment pmt in p)
                        totalPaid += pmt.PaymentAmount;

                string Total = string.Format("{0,11:#####0.00}", o.TotalChargedOrCredited);
                string Total2;
                decimal amt;
                if (pi.GetHandheldInvoiceFormat(o.ToCusNid, o.CompanyNid) == eHandheldInvoiceFormat.FullSizeFromThermalPrinter)
                    amt = o.TotalChargedOrCredited - totalPaid;
                else
                    amt = o.TotalChargedOrCredited - 0;

                Total2 = string.Format("{0:C2}", amt);

                int row;

                sl.Add();
                sl.Add(string.Empty, "Invoice total", Total);

                if (pi.IsReviewInvoice && !pi.HandheldShowDollarsForInvoiceReview)
                {
                    row = (string.IsNullOrEmpty(receivedName) ? 3 : 4) + 1;
                    sl.AddBox(row, 8, 1, 40, "DO NOT PAY");
                }
                else
                {
                    row = (string.IsNullOrEmpty(receivedName) ? 3 : 4) + 1;
                    sl.AddBox(row, 8, 1, 40, Total2);
                }

                List<string> paymentBreakdown = new List<string>();

                if ((p != null && p.Count > 0) || o.IsEft)
                {
                    if (p != null && p.Count > 0)
                    {
                        foreach (MobileDatabase.MobilePayment p1 in p)
                        {
                            string pmtType = "";
                            switch (p1.PaymentType)
                            {
                                case MobileDatabase.ePaymentType.Check:
                                    pmtType = (string.IsNullOrEmpty(p1.CheckNumber) ? "Check" : "Check #" + p1.CheckNumber) + "  " + p1.PaymentAmount.ToString("C");
                                    break;
                                case MobileDatabase.ePaymentType.Voucher:
                                    pmtType = (string.IsNullOrEmpty(p1.VoucherNumber) ? "Voucher" : "Voucher #" + p1.VoucherNumber) + "  " + p1.PaymentAmount.ToString("C");
                                    break;
                                case MobileDatabase.ePaymentType.Cash:
                                    pmtType = (string.IsNullOrEmpty(p1.ReceiptNumber) ? "Cash" : "Cash receipt #" + p1.ReceiptNumber) + "  " + p1.PaymentAmount.ToString("C");
                                    break;
                                case MobileDatabase.ePaymentType.EFT:
                                    pmtType = (string.IsNullOrEmpty(p1.ReceiptNumber) ? "EFT" : "EFT receipt #" + p1.ReceiptNumber) + "  " + p1.PaymentAmount.ToString("C");
                                    break;
                                case MobileDatabase.ePaymentType.Coupon:
                                    pmtType = (string.IsNullOrEmpty(p1.CouponNumber) ? "Coupon" : "Coupon #" + p1.CouponNumber) + "  " + p1.PaymentAmount.ToString("C");
                                    break;
                                case MobileDatabase.ePaymentType.CreditCard:
                                    pmtType = "Credit card  " + p1.PaymentAmount.ToString("C");
                                    break;
                                case MobileDatabase.ePaymentType.CreditInvoice:
                                    pmtType = "Credit invoice #" + p1.CheckNumber + "  " + p1.PaymentAmount.ToString("C");
                                    break;
                                default:
                                    pmtType = "Unknown payment type  " + p1.PaymentAmount.ToString("C");
                                    break;

                            }
                            if (!string.IsNullOrEmpty(pmtType))
                                paymentBreakdown.Add(pmtType);
                        }

                        string paid = string.Format("{0,11:#####0.00}", -totalPaid);
                        sl.Add(string.Empty, "Payment", paid);
                        if (o.EarlyPayDiscountAmt != 0)
                        {
                            string term = string.Format("{0,11:#####0.00}", -o.EarlyPayDiscountAmt);
                            sl.Add(string.Empty, "Less term discount", term);
                        }
                        decimal due = (decimal)o.GetReceivableInfo().TotalReceivableRemainingAfterEarlyPayDiscount - totalPaid;
                        string dueString = due < 0 ? "Credit" : "Due";
                        sl.Add(string.Empty, dueString, string.Format("{0,11:#####0.00}", due));
                    }
                    else
                    {
                        ePaymentProcessing ppf = pi.GetPaymentTermsRecord(o.PaymentTermsNid).PaymentProcessing;  // paymentProcessingFlag;
                        if (ppf == ePaymentProcessing.CreditCardOnFile)
                            sl.Add(string.Empty, "CC payment", string.Format("{0,11:#####0.00}", -o.TotalChargedOrCredited));
                        else
                            sl.Add(string.Empty, "EFT payment", string.Format("{0,11:#####0.00}", -o.TotalChargedOrCredited));

                        decimal due = 0;
                        sl.Add(string.Empty, "Due", string.Format("{0,11:#####0.00}", due));
                    }

                    if (pi.GetHandheldInvoiceFormat(o.ToCusNid, o.CompanyNid) == eHandheldInvoiceFormat.Thermal42)
                    {
                        sl.Add();
                        sl.Add();
                        sl.Add("MAKE CHECK PAYABLE TO:", string.Empty, string.Empty);
                        sl.Add("EXAMPLE BEVERAGE DISTRIBUTOR", string.Empty, string.Empty);
                    }
                }



                decimal totalDiscount = o.DiscountAmt + o.XUnitDisc;
                if (totalDiscount != 0)
                {
                    string discount = string.Format("{0,11:#####0.00}", totalDiscount);
                    sl.Add(string.Empty, "Total discount savings", discount);
                }

                sl.EnsureNextLineIsBelowLastBox();


                if (paymentBreakdown.Count > 0)
                {
                    sl.Add();
                    sl.Add("Payment breakdown", string.Empty, string.Empty);
                    foreach (string pmtStr in paymentBreakdown)
                        sl.Add("     " + pmtStr, string.Empty, string.Empty);
                }

                if (pi.PrintARBalanceOnHandheldInvoices)
                {
                    decimal ARBalance = pi.GetARBalance(o.ToCusNid);
                    decimal PastDueAmount = pi.GetPastDueAmount(o.ToCusNid);
                    decimal? neededPaymentAmount = pi.NeededPaymentAmount;

                    sl.Add();

                    if (ARBalance != 0)
                        sl.Add(string.Format("*** Prior account balance {0:C2} as of {1:MM/dd/yyyy}", ARBalance, pi.TimeOfLastFullSync), string.Empty, string.Empty);

                    if (PastDueAmount > 0)
                        sl.Add(string.Format("*** Past due {0:C2}", PastDueAmount), string.Empty, string.Empty);

                    if (neededPaymentAmount != null && neededPaymentAmount > 0 && neededPaymentAmount != null)
                    {
                        sl.Add("", "", "");
                        sl.AddBigText(1, new string[]{ string.Format("*** Due today {0:C2}", neededPaymentAmount), string.Empty, string.Empty });
                    }
                }

                if (o.EarlyPayDiscountAmtPossible > 0)
                {
                    decimal NextPayAmt = o.TotalChargedOrCredited - o.EarlyPayDiscountAmtPossible;
                    sl.Add();
                    sl.Add();
                    sl.Add("*** TERM DISCOUNT AVAILABLE ***", string.Empty, string.Empty);
                    sl.Add(string.Format("Pay only {0:C2} on or before {1:MM/dd/yy}", NextPayAmt, o.EarlyPayByDate), string.Empty, string.Empty);
                    sl.Add(string.Format("For additional savings of {0:C2}", o.EarlyPayDiscountAmtPossible), string.Empty, string.Empty);
                }
                if (pi.GetCusIDORFlag(o.ToCusNid))
                    PrintIDOR(pi, o, report);

                if (o.OrderType == eOrderType.DeliveryOfDownloadedOrder || o.OrderType == eOrderType.Returned)
                {
                    List<Discrepency> lstDiscrepencies;
                    List<Discrepency> lstTeamTrac;
                    CollectDeliveryAndReturnDiscrepencies(o, out lstDiscrepencies, out lstTeamTrac);

                    if (lstTeamTrac.Count != 0 || lstDiscrepencies.Count != 0)
                        if (pi.PrintDeliveryDiscrepanciesOnHandheldInvoices)
                            SpoolInvoiceFooterPrintDiscrepencies(pi, report, lstDiscrepencies, lstTeamTrac);
                }

                if (pi.PrintBarcodesOnHHInvoicesFlag(o.ToCusNid))
                    SpoolInvoiceFooterUPCCodes(pi, report, o);

                SpoolInvoiceFooterAds(pi, report);
            }
        }
    }
}
