/*
 * Appends the segments of a DEX/UCS transmission to a caller-owned StringBuilder, one method per
 * segment type. Each method writes fields through the two format strings, so fields are separated
 * by "*" and each segment ends with CR LF. Most methods return 1 when they write a segment and 0
 * when they skip one, so a caller can add up the results for the count passed to BuildSESegment.
 * The caller sets the order of calls. BuildG85Segment reads text already in the buffer, so it has
 * to run after the segments it covers.
 */
using System;
using System.Text;
using sollevik;

namespace DEXLib
{
    internal static class DEXSegment
    {
        /// <summary>
        /// Used for every field except the last; String.Format writes a null argument as an empty
        /// string, so null values give an empty field rather than an error.
        /// </summary>
        private static string seg = "{0}*";
        /// <summary>
        /// Used for the final field only: it writes the value followed by CR LF with no trailing
        /// separator.
        /// </summary>
        private static string end = "{0}\r\n";

        public static int BuildDXSSegment(StringBuilder buffer, string DEXCommID, IDEXCommInfo DEXCommInfo, int transmissionControlNumber)
        {
            buffer.AppendFormat(seg, "DXS");
            buffer.AppendFormat(seg, DEXCommID);
            buffer.AppendFormat(seg, "DX");
            // The version field depends only on the retailer flag: 4010 retailers get "004010UCS"
            // and all others get "005010UCS".
            buffer.AppendFormat(seg, DEXCommInfo.RetailerIs4010 ? "004010UCS" : "005010UCS");
            buffer.AppendFormat(seg, transmissionControlNumber);
            buffer.AppendFormat(seg, DEXCommInfo.RetailerDEXCommID);
            buffer.AppendFormat(end, "P");

            return 1;
        }
        public static int BuildSTSegment(StringBuilder buffer, int transactionSetNumber, bool IsResponse)
        {
            buffer.AppendFormat(seg, "ST");
            buffer.AppendFormat(seg, IsResponse ? "895" : "894");
            // Pads the number to at least four digits, so 7 becomes "0007"; values above 9999
            // print in full.
            buffer.AppendFormat(end, transactionSetNumber.ToString("0000"));

            return 1;
        }


        public static int BuildG82Segment(StringBuilder buffer, IDEXCommInfo DEXCommInfo, DateTime TransmissionDate, string OrderNumber, string PONumber, string DistributorLocationNumber,
            bool IsReturnInvoice, string DistributorDUNSNumber)
        {
            buffer.AppendFormat(seg, "G82");
            buffer.AppendFormat(seg, IsReturnInvoice ? "C" : "D");
            buffer.AppendFormat(seg, OrderNumber); //G82-03 [Order Number]:
            buffer.AppendFormat(seg, DEXCommInfo.RetailerDUNSNumber);
            buffer.AppendFormat(seg, DEXCommInfo.RetailerLocationNumber);
            // Only the first nine characters are kept. A shorter string throws
            // ArgumentOutOfRangeException, and a null one throws NullReferenceException.
            buffer.AppendFormat(seg, DistributorDUNSNumber.Substring(0, 9));
            buffer.AppendFormat(seg, DistributorLocationNumber);
            buffer.AppendFormat(seg, TransmissionDate.ToString("yyyyMMdd"));
            // The empty field holds its position, so the PO number lands in the field after the
            // date.
            buffer.AppendFormat(seg, "");
            buffer.AppendFormat(end, PONumber); //G82-08 [Purchase Order Number]:

            return 1;
        }

        public static int BuildG87Segment(StringBuilder buffer, string orderNumber, string retailerOrderNumber, string integrityCheckValue, int adjustmentNumber, bool isReturnInvoice, bool isFromRetailer)
        {
            buffer.AppendFormat(seg, "G87");
            buffer.AppendFormat(seg, isFromRetailer ? "R" : "S");
            buffer.AppendFormat(seg, isReturnInvoice ? "C" : "D");
            buffer.AppendFormat(seg, orderNumber);
            buffer.AppendFormat(seg, integrityCheckValue);
            buffer.AppendFormat(seg, adjustmentNumber);
            buffer.AppendFormat(end, retailerOrderNumber);

            return 1;
        }

        public static int BuildLSSegment(StringBuilder buffer)
        {
            buffer.AppendFormat(end, "LS*0100");

            return 1;
        }

        public static int BuildG83Segment(StringBuilder buffer, bool Is4010, int sequenceNumber, DEXDeliveryDocument.Line line)
        {
            // A line is a case line only when the pack name is exactly "CA"; that choice switches
            // several fields below.
            bool isCase = line.DEXPackName == "CA";
            string retailUPC;
            string caseUPC;

            if (Is4010)
            {
                retailUPC = line.RetailUPC.ToStringUPC12FormattedForDEX4010();
                caseUPC = line.CaseUPC.ToStringUPC12FormattedForDEX4010();
            }
            else
            {
                retailUPC = line.RetailUPC.ToStringUPC12Formatted();
                caseUPC = line.CaseUPC.ToStringUPC12Formatted();
            }

            buffer.AppendFormat(seg, "G83");
            buffer.AppendFormat(seg, sequenceNumber);
            // The absolute value is written, so a returned quantity of -6 prints as 6;
            // int.MinValue would throw OverflowException.
            buffer.AppendFormat(seg, Math.Abs(line.QtyShipped));
            buffer.AppendFormat(seg, line.DEXPackName);
            // In 4010 the retail UPC goes directly into this field. In 5010 the field is empty,
            // and the UPC follows the "UP" qualifier in the next field.
            buffer.AppendFormat(seg, Is4010 ? retailUPC : "");
            buffer.AppendFormat(seg, Is4010 ? "" : "UP");
            buffer.AppendFormat(seg, Is4010 ? "" : retailUPC);
            // Only 4010 case lines carry the case UPC here. 5010 case lines write it near the end
            // with its own "UP" qualifier.
            buffer.AppendFormat(seg, ((Is4010 && isCase) ? caseUPC : ""));
            buffer.AppendFormat(seg, line.UnitPrice);
            // Packs per case is written only for case lines; other lines leave the field blank.
            buffer.AppendFormat(seg, isCase ? line.PacksPerCase.ToString() : "");
            buffer.AppendFormat(seg, line.ItemRecNameTruncated);
            buffer.AppendFormat(seg, (Is4010 || !isCase) ? "" : "UP");
            buffer.AppendFormat(seg, (Is4010 || !isCase) ? "" : caseUPC);
            buffer.AppendFormat(end, line.UnitsPerPack);

            return 1;
        }
        
        //		2	5090	G89	Invoice Line Item	M
        //	3	5100	G8902	Line Number	M	N0	[1..7]
        //	4	5110	G8903	Quantity Shipped	M	N0	[1..10]
        //	8	5150	G8907	Price	M	N2	[1..12]

        public static int BuildG89Segment(StringBuilder buffer, int DexSeqNum, int QtyShipped, decimal Price)
        {
            buffer.AppendFormat(seg, "G89");
            buffer.AppendFormat(seg, DexSeqNum);
            // Five empty fields follow, keeping the price in its fixed position after the
            // quantity.
            buffer.AppendFormat(seg, Math.Abs(QtyShipped));
            buffer.AppendFormat(seg, "");
            buffer.AppendFormat(seg, "");
            buffer.AppendFormat(seg, "");
            buffer.AppendFormat(seg, "");
            buffer.AppendFormat(seg, "");
            buffer.AppendFormat(end, Price);

            return 1;
        }

        public static int BuildG89Segment(StringBuilder buffer, DEXDeliveryDocument.Line line)
        {
            buffer.AppendFormat(seg, "G89");
            // The index is shifted by one, so line index 0 is written as line number 1.
            buffer.AppendFormat(seg, line.OrderLineIndex + 1);
            buffer.AppendFormat(seg, Math.Abs(line.QtyShipped));
            buffer.AppendFormat(seg, "");
            buffer.AppendFormat(seg, "");
            buffer.AppendFormat(seg, "");
            buffer.AppendFormat(seg, "");
            buffer.AppendFormat(seg, "");
            buffer.AppendFormat(end, line.UnitPrice);

            return 1;
        }

        //	25	6010	G22	Line Item Unit Merchandise Allowance	-
        //	26	6015	G2201	Allowance or Charge Indicator	M	ID	1/1
        //	27	6020	G2202	Amount	M	N2	[1..12]		
        public static int BuildG22Segment(StringBuilder buffer, decimal RetailPrice)
        {
            // A retail price of zero or less writes nothing and returns 0, which leaves the
            // caller's segment count unchanged.
            if (RetailPrice <= 0)
                return 0;

            buffer.AppendFormat(seg, "G22");
            buffer.AppendFormat(seg, "Y");
            buffer.AppendFormat(end, RetailPrice);

            return 1;
        }

        public static int BuildG72ResetSegment(StringBuilder buffer)
        {
            buffer.AppendFormat(seg, "G72");
            buffer.AppendFormat(seg, "96");  //<< Code for Misc Adjustment Amount
            buffer.AppendFormat(seg, "12");  //<< Reserved by OEM for Future Use
            buffer.AppendFormat(end, "REMOVE");

            return 1;
        }

        public static int BuildG72Segment(StringBuilder buffer, string adjustmentType, decimal adjustmentAmount, int? adjustmentQty, string packMapping)
        {
            // A quantity of 0 or an amount of 0 suppresses the segment. A null quantity is not 0,
            // so it still passes.
            if (adjustmentQty == 0 || adjustmentAmount == 0)
                return 0;

            // The amount uses two decimals when MoneyX.Decimals is 0 and four otherwise, so 1.5
            // becomes "1.50" or "1.5000".
            string p = sollevik.MoneyX.Decimals == 0 ? "f2" : "f4";
            // Quantity and pack mapping come out together or both blank. For example, qty 3 with
            // "CA" writes "3" and "CA", while qty null or an empty mapping leaves both fields
            // empty.
            string s = adjustmentQty == null ? "" : packMapping;
            int? q = string.IsNullOrEmpty(packMapping) ? null : adjustmentQty;

            buffer.AppendFormat(seg, "G72");
            buffer.AppendFormat(seg, adjustmentType);
            buffer.AppendFormat(seg, "02");
            buffer.AppendFormat(seg, "");
            buffer.AppendFormat(seg, "");
            buffer.AppendFormat(seg, adjustmentAmount.ToString(p));
            buffer.AppendFormat(seg, q);
            buffer.AppendFormat(end, s);

            return 1;
        }

        public static int BuildLESegment(StringBuilder buffer)
        {
            buffer.AppendFormat(end, "LE*0100");

            return 1;
        }

        public static int BuildOrderG72Segment(StringBuilder buffer, DEXResponse.DEXChange.DEXAdjustmentChange adjustment)
        {
            // Multiplication binds tighter than ??, so a null ChangeAdjustmentTo gives null, then
            // 0, and nothing is written. A discount of 5 becomes -5.
            return BuildOrderG72Segment(buffer, adjustment.AdjustmentType,
                (adjustment.IsDiscount ? -1 : 1) * adjustment.ChangeAdjustmentTo ?? 0);
        }

        public static int BuildOrderG72Segment(StringBuilder buffer, string adjustmentType, decimal adjustmentAmount)
        {
            string p = sollevik.MoneyX.Decimals == 0 ? "f2" : "f4";

            // A zero amount returns 0 without writing. The format is chosen before this check but
            // is used only when a segment is written.
            if (adjustmentAmount == 0)
                return 0;

            buffer.AppendFormat(seg, "G72");
            buffer.AppendFormat(seg, adjustmentType);
            buffer.AppendFormat(seg, "02");
            buffer.AppendFormat(seg, "");
            buffer.AppendFormat(seg, "");
            buffer.AppendFormat(end, adjustmentAmount.ToString(p));

            return 1;
        }

        public static int BuildG84Segment(StringBuilder buffer, DEXDeliveryDocument doc)
        {
            // On return invoices the deposit total is negated before being written.
            decimal totalDeposit = doc.IsReturnInvoice ? (-1) * doc.GetTotalDepositForG84() : doc.GetTotalDepositForG84();
            return BuildG84Segment(buffer, doc.GetQtyShippedForG84(), doc.GetTotalChargedOrCreditedForG84(), totalDeposit);
        }

        public static int BuildG84Segment(StringBuilder buffer, DEXResponse response)
        {
            // TotalQty and TotalDollars must have values, or .Value throws
            // InvalidOperationException; a missing deposit is treated as 0.
            return BuildG84Segment(buffer, response.TotalQty.Value, response.TotalDollars.Value, response.TotalDeposit ?? 0);
        }

        public static int BuildG84Segment(StringBuilder buffer, int QtyShipped, decimal TotalChargedOrCredited, decimal TotalDeposit)
        {
            buffer.AppendFormat(seg, "G84");
            buffer.AppendFormat(seg, QtyShipped);
            // The amount is rounded to two decimals and the point is removed, so 12.5 becomes
            // "12.50" and then "1250", and -3.4 becomes "-340".
            buffer.AppendFormat(seg, TotalChargedOrCredited.ToString("f2").Replace(".", ""));
            buffer.AppendFormat(end, TotalDeposit.ToString("f2").Replace(".", ""));

            return 1;
        }

        //	3	5550	G86	Key Number	M
        //	4	5551	G8603	Key	O	Nb	[1..1]
        //	            G8607	Reference Number	M	AN	[0..30]
        public static int BuildG86Segment(StringBuilder buffer, int sigKey)
        {
            // The key is written as uppercase hex of at least four digits, so 255 becomes "00FF".
            // Its check value is computed over that text from offset 0 and written before the key.
            string key = sigKey.ToString("X4");
            string crc16 = sollevik.Crc16Fast.GetCrc16ForDEXG85(key, 0);

            buffer.AppendFormat(seg, "G86");
            buffer.AppendFormat(seg, crc16);
            buffer.AppendFormat(end, key);

            return 1;
        }
        //	2	5000	G85	Integrity Check Value	M
        //	3	5001	G8501	Base Segment	M	ID	3/3
        //	4	5004	G8504	Integrity Check Value	M	AN	22/22	delimited string composed of the integrity check values for all delimiter-isolated substrings of this segment

        public static int BuildG85Segment(StringBuilder buffer, int DocumentSTSegmentStart)
        {
            // The check value is computed by Crc16Fast over the buffer text starting at
            // DocumentSTSegmentStart. Everything appended from the ST segment up to this point is
            // included, and the G85 segment itself is not.
            var g85 = sollevik.Crc16Fast.GetCrc16ForDEXG85(buffer.ToString(), DocumentSTSegmentStart);
            buffer.AppendFormat(end, string.Format("{0}*{1}", "G85", g85));

            return 1;
        }

        /// <summary>
        /// Returns nothing, unlike the other builders. The written count is segmentCount + 1 so the
        /// SE segment counts itself: 10 earlier segments are reported as 11.
        /// </summary>
        public static void BuildSESegment(StringBuilder buffer, int segmentCount, int transactionSetControlNumber)
        {

            buffer.AppendFormat(seg, "SE");
            buffer.AppendFormat(seg, segmentCount + 1);
            // The control number is zero-padded to four digits in the same way as in
            // BuildSTSegment.
            buffer.AppendFormat(end, transactionSetControlNumber.ToString("0000"));
        }

        /// <summary>
        /// Writes the transmission control number first and then the number of transaction sets,
        /// the reverse of the parameter order.
        /// </summary>
        public static int BuildDXESegment(StringBuilder buffer, int setCount, int transmissionControlNumber)
        {

            buffer.AppendFormat(seg, "DXE");
            buffer.AppendFormat(seg, transmissionControlNumber);
            buffer.AppendFormat(end, setCount);

            return 1;
        }
    }
}
