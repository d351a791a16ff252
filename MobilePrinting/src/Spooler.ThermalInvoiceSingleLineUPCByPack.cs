/*
 * Spools a thermal invoice that prints one row per order line, showing the item's retail UPC and a
 * pack total. Generate writes the shared invoice header lines, then calls Header, Body and Footer
 * in that order on the same PrintReport. Header builds a four-column section for the address and
 * order details, then a second section of trading partner vendor IDs. Body splits the order lines
 * into three lists of indexes for PrintBodySections. LineWriter formats a single order line as
 * eight columns, and GetPacks adds up packs over a list of line indexes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sollevik.PricingLogic;
using MobileDatabase;
namespace MobilePrinting
{
    public static partial class Spooler
    {
        partial class ThermalInvoiceSingleLineUPCByPack
        {
            /// <summary>
            /// The shared header lines are looked up by the order's company and the receiving
            /// customer (ToCusNid); only Footer needs the payment list p.
            /// </summary>
            public void Generate(PrintReport report, PrintInfo pi, Order o, List<MobilePayment> p)
            {
                int cusNid = o.ToCusNid;
                SpoolInvoiceHeaderLines(pi, report, o.CompanyNid, cusNid);

                Header(pi, o, report);
                Body(pi, o, report);
                Footer(pi, o, p, report);
            }

            private void Header(PrintInfo pi, Order o, PrintReport report)
            {
                // An unset delivery date (DateTime.MinValue) prints as the current time instead of
                // a meaningless default.
                DateTime deliveryDate = o.DeliveredDate == DateTime.MinValue ? DateTime.Now : o.DeliveredDate;

                string cusPhone = pi.GetCusPhoneNumber(o.ToCusNid);
                string dtDeliveredStr = string.Format("{0:MM/dd/yy hh:mmtt}", deliveryDate);
                string citySTZip = string.Format("{0}, {1} {2}", o.ShipCity, o.ShipState, o.ShipZip);
                // Both the license number and its expiry depend on the number's length: with no
                // number on file, the expiry prints "N/A" even if a date is stored.
                string custLiquorLicenseNum = pi.GetCusLiquorLicenseNumber(o.ToCusNid).Length > 0 ? pi.GetCusLiquorLicenseNumber(o.ToCusNid) : "Not on file";
                string custLiquorLicenseExpiration = pi.GetCusLiquorLicenseNumber(o.ToCusNid).Length > 0 ? string.Format("{0:MM/dd/yy}", pi.GetCusLiquorLicenseExpirationDate(o.ToCusNid)) : "N/A";
                string sellerRecName = o.SlsEmpNid == 0 ? "Not on file" : o.SlsEmpRecName;
                string terms = o.PaymentTermsNid == 0 ? "Not on file" : o.PaymentTermsRecName;
                string storeNum = string.IsNullOrEmpty(pi.GetCusStoreNum(o.ToCusNid)) ? "Not on file" : pi.GetCusStoreNum(o.ToCusNid);

                // The four columns match each row below: a label and value on the left, then a
                // label and value on the right, as in "Sold by", seller, "Invoice", number.
                string[] pd = { "L1", "L12", "R57", "L58" }; // Pos of Fields

                PrintReport.SectionLines head = report.AddSection(pd);
                head.Add(new string[0]); // Blank line 

                // When ShipAdr1 differs from the customer name, the name gets its own first row
                // and each right-hand label moves down one row, giving five address rows. When
                // they match, ShipAdr1 takes the name's place and four rows are enough.
                head.Add(o.ShipAdr1 != o.ToCusRecName ? new[] { o.ToCusRecName, "", "" } : new[] { o.ShipAdr1, "", "Phone", cusPhone });
                head.Add(o.ShipAdr1 != o.ToCusRecName ? new[] { o.ShipAdr1, "", "Phone", cusPhone } : new[] { o.ShipAdr2, "", "Account", o.ToCusRecKey });
                head.Add(o.ShipAdr1 != o.ToCusRecName ? new[] { o.ShipAdr2, "", "Account", o.ToCusRecKey } : new[] { citySTZip, "", "Store", storeNum });
                head.Add(o.ShipAdr1 != o.ToCusRecName ? new[] { citySTZip, "", "Store", storeNum } : new[] { "", "", "Terms", terms });
                if (o.ShipAdr1 != o.ToCusRecName) head.Add(new[] { "", "", "Terms", terms });

                head.Add(new string[0]); // Blank line 
                head.Add(new[] { "Sold by", sellerRecName, "Invoice", o.OrderNumber.ToString() });
                head.Add(new[] { "Driver", o.DrvEmpRecName, "PO", o.PoNumber });
                head.Add(new[] { "Truck", o.TrkRecName, "License", custLiquorLicenseNum });
                head.Add(new[] { "Delivered", dtDeliveredStr, "Expires", custLiquorLicenseExpiration });
                // When this plugin flag is set, a blank line replaces the permits-on-file block.
                if (pi.IsUserGarlaBexPluginInstalled)
                {
                    head.Add(new string[0]);
                }
                else
                {
                    PrintPermitsOnFile(pi, o.ToCusNid, report, head);
                }

                // A new section with the same column layout; each vendor category gets a blank
                // spacer and then one line of text in the first column.
                head = report.AddSection(pd);
                var tps = pi.GetTradingPartnerVendorCategoryInfos(o).ToArray();
                foreach (var tp in tps)
                {
                    head.Add(new string[0]);
                    head.Add(new[] { $"{tp.CategoryName} vendor ID: {tp.VendorId}", "", "", "" });
                }
                head.Add(new string[0]); // Blank line 
            }

            private void Body(PrintInfo pi, Order o, PrintReport report)
            {
                List<int> indexOrderLinesNotDelAndNotFree, indexOrderLinesDelFreeReturn, indexOrderLinesJustReturn;
                // Fills three lists of indexes into o.OrderLines, which are passed on to
                // PrintBodySections in the same order.
                SplitDelFreeReturns(pi, o, out indexOrderLinesNotDelAndNotFree, out indexOrderLinesDelFreeReturn, out indexOrderLinesJustReturn);
                PrintBodySections(pi, o, report, indexOrderLinesNotDelAndNotFree, indexOrderLinesDelFreeReturn, indexOrderLinesJustReturn);
            }

            void LineWriter(PrintInfo pi, PrintReport.SectionLines w, OrderLine line)
            {
                // A line with no item (ItemNid 0) prints only its name in the first of the eight
                // columns.
                if (line.ItemNid == 0)
                {
                    w.Add(new[]
                    {
                            line.ItemRecName, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
                            string.Empty, string.Empty
                        });
                    return;
                }

                // retail/hc upc style
                bool isDiscountOnly = line.IsDiscountOnlyLine;
                // A discount-only line with a negative UnitDisc is treated as a promo redemption.
                // Its text comes from the promo name and is split at width 34 instead of 17,
                // because its rows leave the key, quantity and UPC columns empty.
                bool isDiscountAndRedeemOnly = isDiscountOnly && line.UnitDisc < 0;

                string promoCodeName = isDiscountAndRedeemOnly ? pi.GetPromoCodeNameFromPromoSectionNid(line.Promo1Nid) : line.ItemRecName;

                string descLine1, descLine2, descLine3;
                SplitRecName(promoCodeName, isDiscountAndRedeemOnly ? 34 : 17, out descLine1, out descLine2, out descLine3);

                string itemRetailUpc = pi.GetItemRetailUpc(line.ItemNid);
                string unitPriceStr = string.Format(Prc9Format, line.UnitPrice);
                string priceMinusTotalDiscountsStr = string.Format(Prc9Format, line.XUnitPriceLessDiscPlusDeposit);
                string plusDepositStr = string.Format(Prc9Format, line.UnitDeposit + line.UnitCRV);
                string minusDiscountsStr = string.Format(Prc9Format, line.UnitDiscPlusCokeOnInvoiceDiscounts);
                string discountOnlyStr = Spooler.GetDiscountOnlyString(line);

                // For returns (negative QtyShipped) the value is negated, so it prints with the
                // opposite sign from the stored amount.
                string posOrNegValue = line.QtyShipped < 0 ? string.Format(Prc9Format, -line.XUnitPriceLessDiscPlusDeposit) : priceMinusTotalDiscountsStr;

                // A non-empty discount-only string replaces the whole line: the text goes in the
                // third column and the value in the sixth. No continuation rows and no return
                // reason are written for it.
                if (!string.IsNullOrEmpty(discountOnlyStr))
                {
                    w.Add(new[] { string.Empty, string.Empty, discountOnlyStr, string.Empty, string.Empty, posOrNegValue, string.Empty, string.Empty });
                    return;
                }

                // Returns print the quantity and value as positive numbers (QtyShipped -3 prints
                // 3); the Reason row added at the end marks them as returns.
                if (line.QtyShipped < 0) //returns
                {
                    string posValue = string.Format(Prc9Format, -line.XUnitPriceLessDiscPlusDeposit);
                    int posQty = -line.QtyShipped;

                    if (isDiscountAndRedeemOnly)
                        w.Add(new[] { string.Empty, string.Empty, descLine1, string.Empty, string.Empty, string.Empty, string.Empty, posValue });
                    else
                        w.Add(new[]
                        {
                            line.ItemRecKey,
                            posQty.ToString(),
                            descLine1,
                            itemRetailUpc,
                            unitPriceStr,
                            minusDiscountsStr,
                            plusDepositStr,
                            posValue
                        });

                    // Continuation rows fill only the description column, so wrapped names line up
                    // under the first row.
                    if (descLine2 != "") w.Add(new[] { string.Empty, string.Empty, descLine2, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty });
                    if (descLine3 != "") w.Add(new[] { string.Empty, string.Empty, descLine3, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty });
                }

                else
                {
                    if (isDiscountAndRedeemOnly)
                        w.Add(new[] { string.Empty, string.Empty, descLine1, string.Empty, string.Empty, string.Empty, string.Empty, priceMinusTotalDiscountsStr });
                    else
                        w.Add(new[]
                        {
                            line.ItemRecKey,
                            line.QtyShipped.ToString(),
                            descLine1,
                            itemRetailUpc,
                            unitPriceStr,
                            minusDiscountsStr,
                            plusDepositStr,
                            priceMinusTotalDiscountsStr
                        });

                    if (descLine2 != "") w.Add(new[] { string.Empty, string.Empty, descLine2, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty });
                    if (descLine3 != "") w.Add(new[] { string.Empty, string.Empty, descLine3, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty });
                }
                // Every return gets a single-column reason row looked up from ItemWriteoffNid, and
                // this includes redemption rows.
                if (line.QtyShipped < 0)
                {
                    w.Add(new[] { "Reason: " + pi.GetReturnReasonName(line.ItemWriteoffNid) });
                }
            }

            /// <summary>
            /// Adds up packs over the given indexes and skips discount-only lines; an empty list
            /// gives 0. The case quantity from GetCaseQty is cut to a whole number by
            /// decimal.ToInt32, which drops any fraction toward zero, and is then multiplied by
            /// packs per case. For example, 2 cases at 4 packs each adds 8, and 2.5 cases also adds
            /// 8.
            /// </summary>
            int GetPacks(PrintInfo pi, Order o, List<int> indexes)
            {
                int result = 0;

                foreach (var i in indexes)
                {
                    if (!o.OrderLines[i].IsDiscountOnlyLine)
                    {
                        int itemNid = o.OrderLines[i].ItemNid;
                        var caseQty = pi.GetCaseQty(itemNid, o.OrderLines[i].QtyShipped);
                        int numPacksPerCase = pi.GetItemPacksPerCase(itemNid);
                        result += decimal.ToInt32(caseQty.Decimal) * numPacksPerCase;
                    }
                }
                return result;
            }
        }
    }
}
