/*
 * Holds one downloaded ad alert promotion: its date range, promotion and display names, unit
 * price, targeted customers and items, and per-customer compliance. The FieldScanner constructor
 * fills it in a fixed field order. Along the way it unpacks a flag string and two comma-separated
 * id lists, and it keeps a compliance string whose characters line up by position with CusNids.
 * GetMostRecentRecordedCompliance answers a compliance query by searching logged entries in the
 * current upload, then in prior uploads. If none match, it falls back to GetDownloadedCompliances,
 * which decodes that positional compliance string.
 */
using System.Linq;
using System;
using System.Globalization;

namespace MobileDatabase.Download
{
    public class AdAlert : PlusOptionRecord
    {
        private DateTime fromDate;
        private DateTime thruDate;
        private string promoTypeRecName = string.Empty;
        private string displayAuthRecName = string.Empty;
        private string displayLocationRecName = string.Empty;
        private string promoTypeCode = string.Empty;
        private string comments = string.Empty;
        private bool acknowledgementRequiredAtTimeOfService = false;
        private bool logIsPriceCompliant = false;
        private bool logIsDisplayCompliant = false;
        private bool logIsPOSCompliant = false;
        private bool adAlertFirstVisitCompliance = false;
        private bool adAlertSecondVisitCompliance = false;
        private bool adAlertOnOrBeforeLastVisitCompliance = false;
        /// <summary>
        /// Price kept in whole cents; UnitPrice converts it to and from a decimal currency value.
        /// </summary>
        private int unitPrice = 0;
        private int promoTypePriority = 0;
        private int minCaseRequirement = 0;
        private string customerRulesDescription = string.Empty;
        private int[] cusNids;
        private int[] itemNids;
        private string productRulesDescription = string.Empty;
        /// <summary>
        /// One digit character per entry of cusNids, at the same index; GetDownloadedCompliances
        /// decodes it.
        /// </summary>
        private string complianceBytes = string.Empty;
        private string details = string.Empty;

        public AdAlert()
        {
        }

        public DateTime FromDate
        {
            get { return this.fromDate; }
            internal set { this.fromDate = value; }
        }

        public DateTime ThruDate
        {
            get { return this.thruDate; }
            internal set { this.thruDate = value; }
        }

        /// <summary>
        /// Has no setter; only ParseFlags assigns it, from the first flag character.
        /// </summary>
        public bool AcknowledgementRequiredAtTimeOfService
        {
            get { return this.acknowledgementRequiredAtTimeOfService; }
        }

        public bool LogIsPriceCompliant
        {
            get { return this.logIsPriceCompliant; }
            internal set { this.logIsPriceCompliant = value; }
        }

        public bool LogIsDisplayCompliant
        {
            get { return this.logIsDisplayCompliant; }
            internal set { this.logIsDisplayCompliant = value; }
        }

        public bool LogIsPOSCompliant
        {
            get { return this.logIsPOSCompliant; }
            internal set { this.logIsPOSCompliant = value; }
        }

        public bool AdAlertFirstVisitCompliance
        {
            get { return this.adAlertFirstVisitCompliance; }
            internal set { this.adAlertFirstVisitCompliance = value; }
        }

        public bool AdAlertSecondVisitCompliance
        {
            get { return this.adAlertSecondVisitCompliance; }
            internal set { this.adAlertSecondVisitCompliance = value; }
        }

        public bool AdAlertOnOrBeforeLastVisitCompliance
        {
            get { return this.adAlertOnOrBeforeLastVisitCompliance; }
            internal set { this.adAlertOnOrBeforeLastVisitCompliance = value; }
        }

        public string PromoTypeRecName
        {
            get { return this.promoTypeRecName; }
            internal set { this.promoTypeRecName = value; }
        }

        public string DisplayAuthRecName
        {
            get { return this.displayAuthRecName; }
            internal set { this.displayAuthRecName = value; }
        }

        public string DisplayLocationRecName
        {
            get { return this.displayLocationRecName; }
            internal set { this.displayLocationRecName = value; }
        }

        public string PromoTypeCode
        {
            get { return this.promoTypeCode; }
            internal set { this.promoTypeCode = value; }
        }

        public string Comments
        {
            get { return this.comments; }
            internal set { this.comments = value; }
        }

        public string CustomerRulesDescription
        {
            get { return this.customerRulesDescription; }
            internal set { this.customerRulesDescription = value; }
        }

        public string ProductRulesDescription
        {
            get { return this.productRulesDescription; }
            internal set { this.productRulesDescription = value; }
        }

        public decimal UnitPrice
        {
            // Example: a stored 1299 reads as 12.99.
            get { return ((decimal)this.unitPrice) / 100M; }
            // The int cast truncates toward zero, so anything past two decimal places is dropped:
            // 1.239 is stored as 123 and reads back as 1.23.
            internal set { this.unitPrice = (int)(value * 100M); }
        }

        public int PromoTypePriority
        {
            get { return this.promoTypePriority; }
            internal set { this.promoTypePriority = value; }
        }

        public int MinCaseRequirement
        {
            get { return this.minCaseRequirement; }
            internal set { this.minCaseRequirement = value; }
        }

        /// <summary>
        /// Customer nids this alert targets, in download order; a customer's index here selects its
        /// character in ComplianceBytes.
        /// </summary>
        public int[] CusNids
        {
            get { return this.cusNids; }
            internal set { this.cusNids = value; }
        }

        public int[] ItemNids
        {
            get { return this.itemNids; }
            internal set { this.itemNids = value; }
        }

        public string ComplianceBytes
        {
            get { return this.complianceBytes; }
            internal set { this.complianceBytes = value; }
        }

        public string Details
        {
            get { return this.details; }

            set { this.details = value; }
        }

        /// <summary>
        /// base(rr) runs before this body on the same scanner, so these reads continue from where
        /// the base record stops; moving any Fetch call shifts every later field.
        /// </summary>
        internal AdAlert(FieldScanner rr)
            : base(rr)
        {
            // The first field after the base record is a flag string, one character per boolean.
            ParseFlags(rr.FetchField());

            this.fromDate = rr.FetchDate();
            this.thruDate = rr.FetchDate();
            this.promoTypeRecName = rr.FetchField();
            this.displayAuthRecName = rr.FetchField();
            this.displayLocationRecName = rr.FetchField();
            this.promoTypeCode = rr.FetchField();
            this.comments = rr.FetchField();
            this.promoTypePriority = rr.FetchInt();
            // Read as an integer count of cents, matching the UnitPrice conversion.
            this.unitPrice = rr.FetchInt();
            this.minCaseRequirement = rr.FetchInt();
            // Splitting on commas gives one array element per entry, so the array length is the
            // number of commas plus one.
            var cusNidsArray = rr.FetchField().Split(new char[] { ',' });
            this.cusNids = new int[cusNidsArray.Length];
            for (int i = 0; i < this.cusNids.Length; i++)
            {
                int val = 0;
                // An entry that Misc.IntTryParse rejects is stored as 0 instead of failing the
                // record, so each entry keeps its position.
                bool success = Misc.IntTryParse(cusNidsArray[i], out val);
                if (success)
                {
                    this.cusNids[i] = val;
                }
                else
                {
                    this.cusNids[i] = 0;
                }
            }
            this.customerRulesDescription = rr.FetchField();
            // Parsed the same way as the customer list, with rejected entries stored as 0.
            var itemNidsArray = rr.FetchField().Split(new char[] { ',' });
            this.itemNids = new int[itemNidsArray.Length];
            for (int i = 0; i < this.itemNids.Length; i++)
            {
                int val = 0;
                bool success = Misc.IntTryParse(itemNidsArray[i], out val);
                if (success)
                {
                    this.itemNids[i] = val;
                }
                else
                {
                    this.itemNids[i] = 0;
                }
            }
            this.productRulesDescription = rr.FetchField();
            // Must stay in step with the cusNids list, because GetDownloadedCompliances reads the
            // character at a customer's index.
            this.complianceBytes = rr.FetchField();
        }

        private void ParseFlags(string flags)
        {
            // Padding to ten characters lets a short or empty flag string be indexed without
            // error. Padded positions are spaces, so those flags come out false. Only the first
            // seven positions are read; for example "101" sets acknowledgement and display logging
            // true and the rest false.
            flags = flags.PadRight(10);
            int i = 0;
            this.acknowledgementRequiredAtTimeOfService = flags[i++] == '1';
            this.logIsPriceCompliant = flags[i++] == '1';
            this.logIsDisplayCompliant = flags[i++] == '1';
            this.logIsPOSCompliant = flags[i++] == '1';
            this.adAlertFirstVisitCompliance = flags[i++] == '1';
            this.adAlertSecondVisitCompliance = flags[i++] == '1';
            this.adAlertOnOrBeforeLastVisitCompliance = flags[i++] == '1';
        }

        /// <summary>
        /// Linear scan of cusNids through LINQ Contains.
        /// </summary>
        public bool CustomerIsTargeted(int cusNid)
        {
            return cusNids.Contains(cusNid);
        }

        public bool ItemIsTargeted(int itemNid)
        {
            return itemNids.Contains(itemNid);
        }

        /// <summary>
        /// Decodes the downloaded compliance for one customer from the positional ComplianceBytes
        /// string. All outputs start false and stay false if the customer is not targeted or its
        /// digit is 8.
        /// </summary>
        public void GetDownloadedCompliances(
            int cusNid,
            out bool bComplianceRecorded,
            out bool bIsPriceCompliant,
            out bool bIsPOSCompliant,
            out bool bIsDisplayCompliant)
        {
            bComplianceRecorded = false;
            bIsPriceCompliant = false;
            bIsPOSCompliant = false;
            bIsDisplayCompliant = false;

            int i = 0;
            bool foundCusNid = false;
            // Finds the index of the first occurrence of cusNid; if the list holds duplicates, the
            // first position wins.
            foreach (int targetedCusNid in cusNids)
            {
                if (targetedCusNid == cusNid)
                {
                    foundCusNid = true;
                    break;
                }
                i++;
            }

            if (!foundCusNid)
            {
                bComplianceRecorded = false;
                return;
            }

            // The character at the customer's index is parsed as a single digit; a non-digit
            // character makes byte.Parse throw a FormatException.
            byte compliance = byte.Parse(this.complianceBytes[i].ToString(), NumberStyles.Number, CultureInfo.InvariantCulture);
            // A digit of 8 marks that no compliance was recorded for this customer.
            if (compliance == 8)
            {
                bComplianceRecorded = false;
                return;
            }
            // Any other digit is a bit mask: 4 is price, 2 is POS and 1 is display. For example
            // '6' means price and POS compliant but not display, while '0' is recorded with all
            // three false.
            bIsPriceCompliant = (compliance & 4) == 4;
            bIsPOSCompliant = (compliance & 2) == 2;
            bIsDisplayCompliant = (compliance & 1) == 1;
            bComplianceRecorded = true;
        }

        /// <summary>
        /// Looks for a logged entry matching both this customer and this alert's RecNid; the first
        /// match ends the search.
        /// </summary>
        public void GetMostRecentRecordedCompliance(
            MobileCache mobileCache,
            int cusNid,
            out bool bComplianceRecorded,
            out bool bIsPriceCompliant,
            out bool bIsPOSCompliant,
            out bool bIsDisplayCompliant)
        {
            bComplianceRecorded = false;
            bIsPriceCompliant = false;
            bIsPOSCompliant = false;
            bIsDisplayCompliant = false;

            // Entries in the current upload are checked first, so they take precedence over prior
            // uploads and over the downloaded data.
            foreach (MobileDatabase.Upload.AdAlertComplianceLogEntry item in mobileCache.MobileUpload.RecordedAdAlertComplianceLogEntries)
            {
                if (item.CusNid == cusNid && item.AdAlertNid == this.RecNid)
                {
                    bComplianceRecorded = true;
                    bIsPriceCompliant = item.IsPriceCompliant;
                    bIsPOSCompliant = item.IsPOSCompliant;
                    bIsDisplayCompliant = item.IsDisplayCompliant;
                    return;
                }
            }

            // Prior uploads are scanned in array order, starting at index 0.
            foreach (MobileUpload priorMobileUploads in mobileCache.PriorMobileUploads)
            {
                foreach (MobileDatabase.Upload.AdAlertComplianceLogEntry item in priorMobileUploads.RecordedAdAlertComplianceLogEntries)
                {
                    if (item.CusNid == cusNid && item.AdAlertNid == this.RecNid)
                    {
                        bComplianceRecorded = true;
                        bIsPriceCompliant = item.IsPriceCompliant;
                        bIsPOSCompliant = item.IsPOSCompliant;
                        bIsDisplayCompliant = item.IsDisplayCompliant;
                        return;
                    }
                }
            }

            // With no logged entry anywhere, falls back to the compliance string that came with
            // the download.
            this.GetDownloadedCompliances(cusNid, out bComplianceRecorded, out bIsPriceCompliant, out bIsPOSCompliant, out bIsDisplayCompliant);
        }
    }
}
