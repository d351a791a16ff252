/*
 * Lays out an invoice's header, footer, barcode and summary blocks as report sections, and splits
 * its sales tax into per-line, per-kind amounts. Header and advertisement text run through the
 * same steps: read up to ten configured lines, keep the span from the first non-empty line to the
 * last, choose a justification from how those lines start, then add them trimmed between blank
 * padding lines. Barcode footers go through one of two lazy iterators, chosen by a per-company
 * setting, that walk order lines in print-sequence order and yield the item of each printable
 * line. The tax routine scales each line's unit taxes by quantity shipped and prorates any gap
 * against the invoice's sales tax.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MobileDatabase.Download;
using sollevik;
using sollevik.PricingLogic;

namespace MobilePrinting
{
    public static partial class Spooler
    {
        /// <summary>
        /// Returns each order line's taxes multiplied out by quantity shipped. When their rounded
        /// total differs from the invoice sales tax, the difference is spread over the lines and
        /// then each line's tax over its tax kinds, so the printed parts add up to the invoice figure.
        /// </summary>
        static Dictionary<OrderLine, DetailedUnitSalesTaxes> GetDetailedTaxInformation(Order o)
        {
            // Keyed by the OrderLine instances themselves, so every later lookup must use the same
            // objects taken from o.OrderLines.
            var taxdic = new Dictionary<OrderLine, DetailedUnitSalesTaxes>();

            decimal thisUnitFees;
            decimal thisLineFees;
            foreach (var line in o.OrderLines)
            {
                // Only the unit fee goes on to the tax lookup; the extended fee is discarded here.
                CalculateFees(o, line, out thisUnitFees, out thisLineFees);

                var tax = o.OrderCalculatorCache.GetDetailedUnitSalesTaxes(line, thisUnitFees);

                var multiplier = line.QtyShipped;

                // Scales the returned object's fields in place, so the values stored below are
                // line totals rather than unit amounts.
                tax.City *= multiplier;
                tax.County *= multiplier;
                tax.Local *= multiplier;
                tax.State *= multiplier;
                tax.StateB *= multiplier;
                tax.StateC *= multiplier;
                tax.Wholesale *= multiplier;

                taxdic.Add(line, tax);
            }

            // Taken in OrderLines order so that index x in taxObjs, taxCalcAmts and the prorated
            // results refers to the same line.
            var taxObjs = o.OrderLines.Select(x => taxdic[x]).ToArray();
            // Signed, so that the negative tax of return lines is netted as on the invoice.
            var taxCalcAmts = taxObjs.Select(x => (double)(x.City + x.County + x.Local + x.State + x.StateB + x.StateC + x.Wholesale)).ToArray();

            var invoiceTax = (double)o.SalesTax;
            // Only this comparison uses the rounded sum. The gap passed to Prorate below uses the
            // unrounded sum, so lines end up totalling the invoice figure itself. For example,
            // line totals of 10.004 and 5.003 round to 15.01; against an invoice tax of 15.00 the
            // gap is -0.007.
            var incombusrtableSum = sollevik.Numbers.Round2(taxCalcAmts.Sum());

            // An exact double comparison. Any difference, even a fraction of a cent, leads to the
            // correction below.
            if (incombusrtableSum == invoiceTax)
            {
                return taxdic;
            }

            // Splits what the calculated total misses of the invoice tax across lines in
            // proportion to each line's tax, to four decimals. Magnitudes are used so that return
            // lines with negative tax still act as positive weights and keep their sign. The
            // result keeps the same order as taxObjs and OrderLines.
            var prorated = Prorater.Prorate(invoiceTax - taxCalcAmts.Sum(), taxCalcAmts.Select(Math.Abs).ToArray(), 4);

            for (int x = 0; x < taxObjs.Length; x++)
            {
                // The corrected total for this line, which is then spread over its seven tax
                // kinds.
                var invoiceLineTax = taxCalcAmts[x] + prorated[x];

                var linetax = taxObjs[x];

                // Magnitudes act as weights, in the same field order that the seven assignments
                // below read back. The corrected line total carries the sign.
                var linetaxes = new[]{
                    (double)Math.Abs(linetax.City), 
                    (double)Math.Abs(linetax.County),
                    (double)Math.Abs(linetax.Local), 
                    (double)Math.Abs(linetax.State), 
                    (double)Math.Abs(linetax.StateB),
                    (double)Math.Abs(linetax.StateC),
                    (double)Math.Abs(linetax.Wholesale), 
                };

                var linetaxescorrected = Prorater.Prorate(invoiceLineTax, linetaxes, 4);

                linetax.City = (decimal)linetaxescorrected[0];
                linetax.County = (decimal)linetaxescorrected[1];
                linetax.Local = (decimal)linetaxescorrected[2];
                linetax.State = (decimal)linetaxescorrected[3];
                linetax.StateB = (decimal)linetaxescorrected[4];
                linetax.StateC = (decimal)linetaxescorrected[5];
                linetax.Wholesale = (decimal)linetaxescorrected[6];
            }

            return taxdic;
        }

        /// <summary>
        /// Adds up the discount-only lines linked to this line whose UnitDisc is below zero;
        /// discounts of zero or more are ignored. The unit result keeps the negative sign, and the
        /// extended result flips it and multiplies by quantity shipped. For a UnitDisc of -0.50
        /// with 3 shipped, the unit fees are -0.50 and the extended fees are +1.50.
        /// </summary>
        static void CalculateFees(Order o, OrderLine line, out decimal additionalUnitFees, out decimal extendedAdditionalFees)
        {
            additionalUnitFees = 0;
            extendedAdditionalFees = 0;

            foreach (var discLine in o.GetAssociatedDiscountOnlyLines(line))
            {
                if (!(discLine.UnitDisc >= 0))
                {
                    additionalUnitFees += discLine.UnitDisc;
                    extendedAdditionalFees -= discLine.UnitDisc * discLine.QtyShipped;
                }
            }
        }

        /// <summary>
        /// Prints the delivery table and the return table only when each has entries, each after a
        /// divider line. A back-order footnote follows only if at least one delivery line was
        /// marked.
        /// </summary>
        public static void SpoolInvoiceFooterPrintDiscrepencies(PrintInfo pi, PrintReport report, List<Discrepency> RealDeliveryDiscrepencies, List<Discrepency> RealReturnDiscrepencies)
        {
            var divider1 = report.AddSection("C40");
            divider1.Add(EightyProportionalUnders);

            var hasBackOrderedProducts = false;
            if (RealDeliveryDiscrepencies.Count > 0)
            {
                var delSection = report.AddSection("L1", "R53", "R62", "R71", "R80");
                // Collision checks cover column pairs 0-1, 1-2 and 2-3; the last two columns get
                // none.
                delSection.PreventCollisionBetween(0, 1);
                delSection.PreventCollisionBetween(1, 2);
                delSection.PreventCollisionBetween(2, 3);
                delSection.Add("Delivery discrepancies on this order", "Item", "Pack", "Ordered", "Shipped");
                delSection.Add();
                foreach (var d in RealDeliveryDiscrepencies)
                {
                    // A line with any back-ordered quantity gets a leading asterisk on its name,
                    // and the flag turns on the footnote added at the end.
                    if (d.QtyBackordered > 0)
                    {
                        hasBackOrderedProducts = true;
                        delSection.Add("*" + pi.GetItemRecName(d.ItemNid), pi.GetItemRecKey(d.ItemNid),
                            pi.GetItemPackName(d.ItemNid), d.QtyOrdered.ToString(), d.QtyDelivered.ToString());
                    }
                    else
                    {
                        delSection.Add(pi.GetItemRecName(d.ItemNid), pi.GetItemRecKey(d.ItemNid),
                            pi.GetItemPackName(d.ItemNid), d.QtyOrdered.ToString(), d.QtyDelivered.ToString());
                    }
                }
                delSection.Add();
            }


            if (RealReturnDiscrepencies.Count > 0)
            {
                var divider2 = report.AddSection("C40");
                divider2.Add(EightyProportionalUnders);

                var retSection = report.AddSection("L1", "R53", "R62", "R71", "R80");
                retSection.PreventCollisionBetween(0, 1);
                retSection.PreventCollisionBetween(1, 2);
                retSection.PreventCollisionBetween(2, 3);
                // Column headings are printed once. If the delivery table already showed them, the
                // return table gets only its title.
                if (RealDeliveryDiscrepencies.Count > 0)
                {
                    retSection.Add("Return discrepancies on this order");
                }
                else
                {
                    retSection.Add("Return discrepancies on this order", "Item", "Pack", "Ordered", "Shipped");
                }
                retSection.Add();
                foreach (var d in RealReturnDiscrepencies)
                {
                    retSection.Add(pi.GetItemRecName(d.ItemNid), pi.GetItemRecKey(d.ItemNid),
                        pi.GetItemPackName(d.ItemNid), d.QtyOrdered.ToString(), d.QtyDelivered.ToString());
                }
            }

            if (hasBackOrderedProducts)
            {
                var backorderdNote = report.AddSection("C40");
                backorderdNote.Add();
                backorderdNote.Add("* Denotes product on back order");
                backorderdNote.Add();
                backorderdNote.Add(EightyProportionalUnders);
                backorderdNote.Add();
                backorderdNote.Add();
            }
        }

        /// <summary>
        /// Prints the logo, then the header text chosen by GetRawInvoiceHeaderLinesToSpool, with
        /// three blank lines above and two below.
        /// </summary>
        public static void SpoolInvoiceHeaderLines(PrintInfo pi, PrintReport report, int companyNid, int? cusNid = null)
        {
            SpoolThermalInvoiceLogo(pi, report, companyNid);

            pi.CompanyNid = companyNid;

            // Justification is judged from the untrimmed lines, because leading spaces decide
            // between left and centred. Trimming happens only when each line is added.
            var rawLines = GetRawInvoiceHeaderLinesToSpool(pi, report, companyNid, cusNid); //do not trim lines, trim them where needed

            var Section = DetermineSectionJustification(rawLines);

            var textSection = report.AddSection(Section);
            textSection.Add();
            textSection.Add();
            textSection.Add();

            if (rawLines != null)
            {
                foreach (var oldLine in rawLines)
                {
                    var line = oldLine.Trim();
                    textSection.Add(line);
                }
            }

            textSection.Add();
            textSection.Add();
        }

        /// <summary>
        /// Reads header slots 1 through 10 and returns the run from the first non-empty slot to the
        /// last, blanks between them included. If slots 3 and 6 are filled, slots 3, 4, 5 and 6
        /// come back. If none are filled, the array is empty.
        /// </summary>
        static string[] GetRawInvoiceHeaderLinesToSpool(PrintInfo pi, PrintReport report, int companyNid, int? cusNid)
        {
            var lines = new List<string>();

            var firstNon0Index = -1;
            var last2Non0Index = 10;

            var isELVIFEN = pi.GetIsELVIFEN(cusNid, companyNid);
            for (var i = 1; i <= 10; i++)
            {
                // For these customers, slots 1 and 2 never count toward the span and are replaced
                // by the fixed name line added below.
                if (isELVIFEN && i <= 2) //skip original header completely
                {
                    continue;
                }
                var line = pi.GetHandheldInvoiceHeaderLine(i);

                if (!string.IsNullOrEmpty(line))
                {
                    if (firstNon0Index == -1)
                    {
                        firstNon0Index = i;
                    }
                }

                if (!string.IsNullOrEmpty(line))
                {
                    // Overwritten by each non-empty slot, so it ends on the last one. The starting
                    // value of 10 is only read when some slot was non-empty.
                    last2Non0Index = i;
                }
            }

            if (firstNon0Index != -1)
            {
                if (isELVIFEN)
                {
                    lines.Add("Example Wholesale Inc.");
                }
                for (var i = firstNon0Index; i <= last2Non0Index; i++)
                {
                    var line = pi.GetHandheldInvoiceHeaderLine(i);
                    lines.Add(line);
                }
            }

            return lines.ToArray();
        }

        /// <summary>
        /// Counts blank, full-width, space-led and text-led lines. It returns "R80" when every
        /// non-blank line is exactly TotalNumberOfColumns long, and that includes an array made up
        /// only of blank lines.
        /// </summary>
        static string DetermineSectionJustification(string[] RawSectionLines)
        {
            if (RawSectionLines == null || RawSectionLines.Length == 0)
            {
                return "L1";
            }

            var blank = 0;
            var leftJustified = 0;
            var centered = 0;
            var rightJustified = 0;

            foreach (var line in RawSectionLines)
            {
                // The checks run in order, so a full-width line counts as right-justified even if
                // it starts with a space.
                if (line.Length == 0)
                {
                    blank++;
                }
                else if (line.Length == TotalNumberOfColumns)
                {
                    rightJustified++;
                }
                else if (line[0] != ' ')
                {
                    leftJustified++;
                }
                else if (line[0] == ' ')
                {
                    centered++;
                }
            }

            if (rightJustified == RawSectionLines.Length - blank)
            {
                return "R80";
            }
            // Since blank is never negative, "L1" wins whenever any line starts with text or no
            // line was counted left or centred. "C40" is left only when every non-blank line
            // starts with a space and is shorter than full width, for example two lines that both
            // begin with spaces.
            if (leftJustified > 0 || ((centered == 0) && (leftJustified == 0) && blank >= 0))
            {
                return "L1";
            }
            return "C40";
        }

        /// <summary>
        /// Adds the logo as a centred icon when one exists for the company; otherwise nothing is
        /// added.
        /// </summary>
        public static void SpoolThermalInvoiceLogo(PrintInfo pi, PrintReport report, int? companyNid)
        {
            var image = pi.GetInvoiceLogo(companyNid);

            if (image != null)
            {
                var section = report.AddSection("C40");
                // Image height in print rows, counting 18 pixels per row, minus one. A 100-pixel
                // image gives ceil(5.56) - 1 = 5.
                var thermalHeight = (int)Math.Ceiling(image.Height / 18d) - 1;
                var thermalByteWidth = 10; //eighty columns divided by 8 = 10 bytes
                var imageBitWidth = image.Stride * 8;
                // Stride is in bytes, so a stride of 20 gives 160 bits, and 160 / 10 = 16 columns.
                // The padding is then half of TotalNumberOfColumns - 16 on each side.
                var imageScaledWidth = imageBitWidth / thermalByteWidth;
                var padWidth = (TotalNumberOfColumns - imageScaledWidth) / 2;
                section.AddIcon(1, thermalHeight, padWidth, TotalNumberOfColumns - padWidth, image.GrfPixelBytes, image.JpgFileBytes, "LOGO" + companyNid, image.Stride, image.Height);
            }
        }

        /// <summary>
        /// Unlike SpoolInvoiceHeaderLines, this always centres, skips every empty slot rather than
        /// only leading and trailing ones, and does not trim.
        /// </summary>
        public static void SpoolCenteredInvoiceHeaderLines(PrintInfo pi, PrintReport report, int companyNid)
        {
            SpoolThermalInvoiceLogo(pi, report, companyNid);

            var textSection = report.AddSection("C40");
            textSection.Add();
            textSection.Add();
            for (var i = 1; i <= 10; i++)
            {
                var line = pi.GetHandheldInvoiceHeaderLine(i);

                if (!string.IsNullOrEmpty(line))
                {
                    textSection.Add(line);
                }
            }
            textSection.Add();
            textSection.Add();
        }

        /// <summary>
        /// A lazy iterator: the print-sequence order is worked out on first enumeration. It yields
        /// the item of every printable line, so an item that appears on several lines repeats.
        /// </summary>
        static IEnumerable<int> BarcodesWithoutGrouping(PrintInfo pi, PrintReport report, Order o)
        {
            var orderLineIndexer = pi.OrderLinePrintSequence.OrderBy(n => n.PrintSequence).Select(n => n.OrderLineIndex).ToList();
            foreach (var olindex in orderLineIndexer)
            {
                var itemNid = o.OrderLines[olindex].ItemNid;
                if (!IsPrintable(o.OrderLines[olindex]))
                {
                    continue;
                }
                yield return itemNid;
            }
        }

        /// <summary>
        /// Like BarcodesWithoutGrouping, but each item is yielded only at its first printable line
        /// in print order.
        /// </summary>
        static IEnumerable<int> BarcodesWithGrouping(PrintInfo pi, PrintReport report, Order o)
        {
            var orderLineIndexer = pi.OrderLinePrintSequence.OrderBy(n => n.PrintSequence).Select(n => n.OrderLineIndex).ToList();

            var seenItemNids = new List<int>();

            foreach (var olindex in orderLineIndexer)
            {
                var itemNid = o.OrderLines[olindex].ItemNid;
                // Unprintable lines are skipped before their item is recorded, so a later
                // printable line for the same item can still yield it.
                if (!IsPrintable(o.OrderLines[olindex]) || seenItemNids.Contains(itemNid))
                {
                    continue;
                }
                seenItemNids.Add(itemNid);
                yield return itemNid;
            }
        }

        /// <summary>
        /// Printable means the line names an item, is neither a discount-only line nor used on a
        /// service ticket, and has a nonzero quantity shipped. Negative quantities pass.
        /// </summary>
        static bool IsPrintable(OrderLine c)
        {
            return c.ItemNid != 0
                && c.IsDiscountOnlyLine == false
                && c.IsUsedOnServiceTicket == false
                && c.QtyShipped != 0;
        }

        public static void SpoolInvoiceFooterUPCCodes(PrintInfo pi, PrintReport report, Order o)
        {
            // The per-company setting picks deduplicated or one-per-line barcode output.
            var spoolOutByPackage = pi.MustGroupScansheetsByPackage(o.CompanyNid);
            var itemNids = spoolOutByPackage ? BarcodesWithGrouping(pi, report, o) : BarcodesWithoutGrouping(pi, report, o);

            foreach (var itemNid in itemNids)
            {
                var itemName = pi.GetItemRecName(itemNid);
                var itemKey = pi.GetItemRecKey(itemNid);
                var itemPack = pi.GetItemPackName(itemNid);

                var barcodeSection = report.AddSection("L1");
                int startx = 49;
                int endx = 79;

                var side = PrintReport.PrintBarcode.PhatTextSide.LeftOfBarcode;
                // A missing UPC becomes an empty string, so the text line below can report that
                // there is none.
                var upc = pi.GetItemRetailUpc(itemNid) ?? "";

                // The barcode sits in columns 49 to 79 with its text on the left, beside the name,
                // key and UPC lines added next.
                barcodeSection.AddBarcode(2, 6, startx, endx, PrintReport.PrintBarcode.CodeType.Upc, upc, "", side);


                var barcodeTextEmphized = "";
                if (string.IsNullOrEmpty(upc))
                {
                    barcodeTextEmphized = "NO RETAIL UPC";
                }
                else
                {
                    barcodeTextEmphized = "UPC " + upc;
                }

                barcodeSection.Add(EightyProportionalUnders);
                barcodeSection.Add(string.Empty);
                barcodeSection.Add(itemName);
                //item num
                if (itemPack.Trim() == "")
                {
                    barcodeSection.Add(itemKey);
                }
                else
                {
                    barcodeSection.Add(itemKey + " [" + itemPack + "]");
                }
                barcodeSection.Add(barcodeTextEmphized); //add upc text

            }
        }

        /// <summary>
        /// Follows the same steps as the header text, with two blank lines on each side, but only
        /// when HasAdvertisements reports true.
        /// </summary>
        public static void SpoolInvoiceFooterAds(PrintInfo pi, PrintReport report)
        {
            if (HasAdvertisements(pi))
            {
                var rawLines = GetRawInvoiceFooterAdLines(pi);

                var Section = DetermineSectionJustification(rawLines);

                var textSection = report.AddSection(Section);
                textSection.Add();
                textSection.Add();
                foreach (var oldLine in rawLines)
                {
                    var line = oldLine.Trim();
                    textSection.Add(line);
                }
                textSection.Add();
                textSection.Add();
            }
        }

        /// <summary>
        /// Applies the same first-to-last span rule as GetRawInvoiceHeaderLinesToSpool, to
        /// advertisement slots 1 through 10, with no lines skipped or prepended.
        /// </summary>
        static string[] GetRawInvoiceFooterAdLines(PrintInfo pi)
        {
            var lines = new List<string>();

            var firstNon0Index = -1;
            var last2Non0Index = 10;

            for (var i = 1; i <= 10; i++)
            {
                var line = pi.GetAdvertisementLine(i);

                if (!string.IsNullOrEmpty(line))
                {
                    if (firstNon0Index == -1)
                    {
                        firstNon0Index = i;
                    }
                }

                if (!string.IsNullOrEmpty(line))
                {
                    last2Non0Index = i;
                }
            }

            if (firstNon0Index != -1)
            {
                for (var i = firstNon0Index; i <= last2Non0Index; i++)
                {
                    var line = pi.GetAdvertisementLine(i);
                    lines.Add(line);
                }
            }

            return lines.ToArray();
        }

        /// <summary>
        /// Month names come from the last full sync time, not the current clock; the prior month is
        /// one calendar month before it.
        /// </summary>
        public static void PrintIDOR(PrintInfo pi, Order o, PrintReport report)
        {
            var data = pi.GetIDORTaxableSales(o);

            var thismonth = String.Format("IDOR taxable {0:MMMM} sales as of {0:MM/dd/yy} (this invoice excluded)", pi.TimeOfLastFullSync);
            var lastmonth = String.Format("IDOR taxable {0:MMMM} sales", pi.TimeOfLastFullSync.AddMonths(-1));

            var section = report.AddSection("L1", "R80");
            section.Add();
            section.Add();
            section.Add();
            section.Add();
            section.Add(thismonth, " ");
            // "{0,9:###0.00}" right-aligns a value to nine characters with two decimals, so 1234.5
            // prints as "  1234.50".
            section.Add("== ", String.Format("{0,9:###0.00}", data.ThisMonth));
            section.Add(lastmonth, String.Format("{0,9:###0.00}", data.PriorMonth));
            section.Add("IDOR taxable sales on this invoice", String.Format("{0,9:###0.00}", data.ThisOrder));
            section.Add();
        }


        /// <summary>
        /// Lists at most ten receivable records for the ship-to customer, oldest received first.
        /// Headings print only when there is at least one record, though the section is added
        /// either way.
        /// </summary>
        public static void PrintARSummary(PrintInfo pi, Order o, PrintReport report)
        {
            var section = report.AddSection("L1", "L27", "R53", "R65");

            var allRecs = pi.GetCustomerArInfoRecords(o.ToCusNid).OrderBy(x => x.RecvDate).Take(10).ToArray();

            if (allRecs.Any())
            {
                section.Add();
                section.Add();
                section.Add("Order number", "Delivered", "Amount", "Days old");
                section.Add("------------", "---------", "------", "--------");
            }

            foreach (var rec in allRecs)
            {
                var dateRecvd = rec.RecvDate.ToString("MM/dd/yyyy");
                // TotalOwed is shown unless it is zero, in which case the negated open credit is
                // shown. A credit of 25 prints as "-$25.00".
                var amtDue = (rec.TotalOwed != 0 ? rec.TotalOwed : -rec.OpenCredit).ToString("$0.00");
                // Age is measured from the device's local current time, and the "0" format rounds
                // fractional days to a whole number.
                var daysoldnum = (DateTime.Now - rec.RecvDate).TotalDays;
                var daysOld = daysoldnum.ToString("0");

                section.Add(rec.FullDescription, dateRecvd, amtDue, daysOld);
            }
        }    
    }
}
