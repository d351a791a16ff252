/*
 * Lays out a thermal-printer invoice. Generate stores the rollup flag and, when it is set,
 * precomputes per-line tax details. It then spools the shared header lines and writes the header,
 * body and footer sections in that order. Header fills two sections with customer, salesman,
 * license, permit and vendor-category rows, substituting "Not on file" for missing values. Body
 * sorts the order lines into delivered, free and returned index lists before printing them.
 * LineWriter formats one order line, including wrapped names, discounts and returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sollevik.PricingLogic;

namespace MobilePrinting
{
	public static partial class Spooler
	{
		private partial class ThermalInvoiceZalriroFormat
		{
			/// <summary>
			/// Filled only when Generate is called with the rollup format; otherwise it keeps its
			/// previous value, which is null on a fresh instance.
			/// </summary>
			private Dictionary<OrderLine, DetailedUnitSalesTaxes> _detailedLineSalesTaxes;
			private bool _rollupTaxBAndC;

			internal ThermalInvoiceZalriroFormat()
			{
			}

			public void Generate(PrintReport report, PrintInfo pi, Order o, List<MobileDatabase.MobilePayment> p, bool isRollupTaxBAndCFormat)
			{
				// Stored before any section is written so that every step Generate calls
				// afterwards runs with the current flag.
				_rollupTaxBAndC = isRollupTaxBAndCFormat;
				if (isRollupTaxBAndCFormat)
				{
					_detailedLineSalesTaxes = GetDetailedTaxInformation(o);
				}

				SpoolInvoiceHeaderLines(pi, report, o.CompanyNid, o.ToCusNid);

				Header(pi, o, report);

				Body(pi, o, report);

				Footer(pi, o, p, report);
			}

			private void Header(PrintInfo pi, Order o, PrintReport report)
			{
				// DateTime.MinValue stands for an order not yet delivered, so the current time is
				// printed instead.
				DateTime deliveryDateTime = o.DeliveredDate == DateTime.MinValue ? DateTime.Now : o.DeliveredDate;
				string customerPhoneNumber = pi.GetCusPhoneNumber(o.ToCusNid);
				// hh:mmtt gives a 12-hour time with an AM/PM marker; for example, 15:05 prints as
				// 03:05PM.
				string deliveryDateTimeString = string.Format("{0:MM/dd/yy hh:mmtt}", deliveryDateTime);
				string shipCityStateZip = string.Format("{0}, {1} {2}", o.ShipCity, o.ShipState, o.ShipZip);
				string customerLicense = pi.GetCusLiquorLicenseNumber(o.ToCusNid).Length > 0 ? pi.GetCusLiquorLicenseNumber(o.ToCusNid) : "Not on file";
				string customerLicensedTo = pi.GetCusLiquorLicenseTo(o.ToCusNid).Length > 0 ? pi.GetCusLiquorLicenseTo(o.ToCusNid) : "Not on file";
				// The expiry date is printed only when a license number exists; otherwise the row
				// shows "N/A".
				string customerLicenseExpirationDate = pi.GetCusLiquorLicenseNumber(o.ToCusNid).Length > 0 ? string.Format("{0:MM/dd/yy}", pi.GetCusLiquorLicenseExpirationDate(o.ToCusNid)) : "N/A";
				string orderSalesmanRecName = o.SlsEmpNid == 0 ? "Not on file" : o.SlsEmpRecName;
				string orderSalesmanWorkPhone = o.SlsEmpNid == 0 ? "Not on file" : pi.GetEmpWorkPhoneNumber(o.SlsEmpNid);
				string orderPaymentTermsRecName = o.PaymentTermsNid == 0 ? "Not on file" : o.PaymentTermsRecName;
				string customerVendorIDString = pi.GetCusVendorID(o.ToCusNid);
				// A salesman phone that is empty or only whitespace also falls back to "Not on
				// file".
				if (string.IsNullOrEmpty(orderSalesmanWorkPhone.Trim()))
				{
					orderSalesmanWorkPhone = "Not on file";
				}
				string storeNumber;
				if (string.IsNullOrEmpty(pi.GetCusStoreNum(o.ToCusNid)))
				{
					storeNumber = "Not on file";
				}
				else
				{
					storeNumber = pi.GetCusStoreNum(o.ToCusNid);
				}

				// The same column layout is reused for the vendor-category section below. Rows
				// pass between zero and five values.
				string[] columns = new string[] { "L1", "L12", "R57", "L58", "R80" };
				PrintReport.SectionLines w = report.AddSection(columns);

				w.Add();
				// The customer name gets its own row only when it differs from the first address
				// line, so the name is not printed twice.
				if (o.ShipAdr1 != o.ToCusRecName)
				{
					w.Add(o.ToCusRecName, string.Empty, string.Empty);
					w.Add(o.ShipAdr1, string.Empty, "Phone", customerPhoneNumber);
				}
				else
				{
					w.Add(o.ShipAdr1, string.Empty, "Phone", customerPhoneNumber);
				}
				w.Add(o.ShipAdr2, string.Empty, "Account", o.ToCusRecKey);
				w.Add(shipCityStateZip, string.Empty, "Store", storeNumber);
				w.Add("Vndr ID", customerVendorIDString, "Terms", orderPaymentTermsRecName);
				w.Add();
				w.Add("Sold by", orderSalesmanRecName, "Invoice", o.OrderNumber.ToString());
				w.Add("Rep phone", orderSalesmanWorkPhone, "PO", o.PoNumber);
				w.Add("Driver", o.DrvEmpRecName, "License", customerLicense);

				string customerLicensedToLineOne;
				string customerLicensedToLineTwo;
				string customerLicensedToLineThree;

				// The license holder name is wrapped into up to three pieces of at most 18
				// characters. Any extra pieces push the Delivered and Expires rows down.
				SplitRecName(customerLicensedTo, 18, out customerLicensedToLineOne, out customerLicensedToLineTwo, out customerLicensedToLineThree);

				w.Add("Truck", o.TrkRecName, "Lic'd To", customerLicensedToLineOne);
				// When the name wraps, Delivered shares a row with the second piece and Expires
				// moves to a row of its own. Otherwise Delivered and Expires share one row.
				if (!string.IsNullOrEmpty(customerLicensedToLineTwo))
				{
					w.Add("Delivered", deliveryDateTimeString, string.Empty, customerLicensedToLineTwo);
					if (!string.IsNullOrEmpty(customerLicensedToLineThree))
					{
						w.Add(string.Empty, string.Empty, string.Empty, customerLicensedToLineThree);
					}
					w.Add(string.Empty, string.Empty, "Expires", customerLicenseExpirationDate);
				}
				else
				{
					w.Add("Delivered", deliveryDateTimeString, "Expires", customerLicenseExpirationDate);
				}

				// Permits are listed only when the plugin is absent; otherwise a blank row keeps
				// the spacing.
				if (!pi.IsUserGarlaBexPluginInstalled)
				{
					PrintPermitsOnFile(pi, o.ToCusNid, report, w);
				}
				else
				{
					w.Add();
				}

				// Display the vendor categories
				w = report.AddSection(columns);
				// Each category prints as "name vendor ID: id" in the fifth column of its own row.
				var categoryInfos = pi.GetTradingPartnerVendorCategoryInfos(o).ToArray();
				foreach (var categoryInfo in categoryInfos)
				{
					w.Add(string.Empty, string.Empty, string.Empty, string.Empty, string.Format("{0} vendor ID: {1}", categoryInfo.CategoryName, categoryInfo.VendorId));
				}

				w.Add();
			}

			private void Body(PrintInfo pi, Order o, PrintReport report)
			{
				List<int> deliveredOrderLineIndices;
				List<int> freeOrderLineIndices;
				List<int> returnedOrderLineIndices;
				// Each list holds indices into the order's lines, one list per kind of line.
				SplitDelFreeReturns(pi, o, out deliveredOrderLineIndices, out freeOrderLineIndices, out returnedOrderLineIndices);

				PrintBodySections(pi, o, report, deliveredOrderLineIndices, freeOrderLineIndices, returnedOrderLineIndices);
			}

			private void LineWriter(PrintInfo pi, PrintReport.SectionLines w, OrderLine line)
			{
				// Lines with no item are text-only rows: the name goes in the first of eight
				// columns and the rest are blank.
				if (line.ItemNid == 0)
				{
					w.Add(line.ItemRecName, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
					return;
				}

				string rec1;
				string rec2;
				string rec3;
				// The item name is wrapped into pieces of at most 17 characters. Pieces two and
				// three print on their own rows under the description column.
				SplitRecName(line.ItemRecName, 17, out rec1, out rec2, out rec3);

				// Unit and extended prices pass through the tax rollup helpers before formatting.
				decimal rolledUpUnitPrice = RollUpUnitTax(line, line.UnitPrice);
				decimal rolledUpTotalPrice = RollUpExtendedTax(line, line.XUnitPriceLessDiscPlusDeposit);

				string itemRetailUPC = pi.GetItemRetailUpc(line.ItemNid);
				string price = string.Format(Prc9Format, rolledUpUnitPrice);
				string extdPrice = string.Format(Prc9Format, rolledUpTotalPrice);
				// The deposit column combines the unit deposit and the unit CRV.
				string dep = string.Format(Prc9Format, line.UnitDeposit + line.UnitCRV);

				string unitDisc = string.Format(Prc9Format, line.UnitDisc);

				// if any discount, place a special string in the Description area of the line
				string discount = GetDiscountOnlyString(line);

				// For negative quantities, the extended amount is negated; for example, a
				// rolled-up total of -10.00 prints as 10.00.
				string extd = line.QtyShipped < 0 ? string.Format(Prc9Format, -rolledUpTotalPrice) : extdPrice;

				// Discount rows show only the discount text and the extended amount, with no item
				// key, quantity or wrapped name rows.
				if (!string.IsNullOrEmpty(discount))
				{
					w.Add(string.Empty, string.Empty, discount, string.Empty, string.Empty, string.Empty, string.Empty, extd);
				}
				else if (line.QtyShipped < 0)
				{
					string negate = string.Format(Prc9Format, -rolledUpTotalPrice);
					// Return quantities also print as positive numbers; for example, -3 prints as
					// 3.
					int negateQty = -(line.QtyShipped);
					w.Add(line.ItemRecKey, negateQty.ToString(), rec1, itemRetailUPC, price, unitDisc, dep, negate);
					if (rec2 != "")
						w.Add(string.Empty, string.Empty, rec2, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
					if (rec3 != "")
						w.Add(string.Empty, string.Empty, rec3, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
				}
				else
				{
					w.Add(line.ItemRecKey, line.QtyShipped.ToString(), rec1, itemRetailUPC, price, unitDisc, dep, extdPrice);
					if (rec2 != "")
						w.Add(string.Empty, string.Empty, rec2, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
					if (rec3 != "")
						w.Add(string.Empty, string.Empty, rec3, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
				}
				// Every negative-quantity line gets a reason row, including lines printed as
				// discount rows.
				if (line.QtyShipped < 0)
				{
					w.Add("Reason: " + pi.GetReturnReasonName(line.ItemWriteoffNid));
				}
			}
		}
	}
}
