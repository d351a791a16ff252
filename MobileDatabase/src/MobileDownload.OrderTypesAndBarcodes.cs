/*
 * Serves lookups over downloaded reference tables (void reasons, retailer list types, planograms,
 * display locations, coops, counties and complaint codes), turns newline-separated section blobs
 * into record arrays, picks order types for samples, orders and POS requests, and resolves
 * barcodes to item numbers. Except for the hotshot branch, every order-type filter starts from
 * GetOrderTypesForMobileUsers. The barcode search expands one scanned string into several
 * candidate forms and matches them against item UPCs and barcodes. Matches on case UPCs and extra
 * barcodes win over retail UPC matches, and a direct item lookup is the last fallback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sollevik;

namespace MobileDatabase
{
    public partial class MobileDownload
    {
        #region VoidReason

        public Download.VoidReason VoidReason(string RecKey)
        {
            return FindRecord(AllVoidReasons, RecKey);
        }

        public Download.VoidReason[] AllVoidReasons { get; private set; }

        #endregion

        #region RetailerListType

        public Download.RetailerListType RetailerListType(int RecNid)
        {
            return FindRecord(ZeroRetailerListType, AllRetailerListTypes, RecNid);
        }

        public Download.RetailerListType RetailerListType(string RecKey)
        {
            return FindRecord(AllRetailerListTypes, RecKey);
        }

        public Download.RetailerListType[] AllRetailerListTypes { get; private set; }

        #endregion

        #region RetailPlanogram

        public Download.RetailPlanogram RetailPlanogram(int recNid)
        {
            return RetailPlanograms[recNid];
        }

        public Download.RetailPlanogram RetailPlanogram(string recKey)
        {
            return RetailPlanograms[recKey];
        }

        public IEnumerable<Download.RetailPlanogram> AllRetailPlanograms
        {
            get { return RetailPlanograms; }
        }

        #endregion

        #region CustomerRetailPlanogram

        public CustomerRetailPlanogram[] AllCustomerRetailPlanograms { get; private set; }

        void LoadCustomerRetailPlanograms(string sectionBlob)
        {
            // The split is on '\n' only, so a blank line or trailing newline gives an empty entry
            // that the filter below drops, while any '\r' stays at the end of each line.
            string[] lines = sectionBlob.Split('\n');
            this.AllCustomerRetailPlanograms = lines
                .Where(x => !string.IsNullOrEmpty(x))
                .Select(x => CustomerRetailPlanogram.FromBlob(x))
                .ToArray();
        }
        #endregion


        #region DisplayLocationType

        public Download.DisplayLocationType DisplayLocationType(int recNid)
        {
            return DisplayLocationTypes[recNid];
        }

        public Download.DisplayLocationType DisplayLocationType(string recKey)
        {
            return DisplayLocationTypes[recKey];
        }

        public IEnumerable<Download.DisplayLocationType> AllDisplayLocationTypes
        {
            get { return DisplayLocationTypes; }
        }
        #endregion

        #region DisplayLocation

        public sollevik.DisplayLocation[] AllDisplayLocations { get; private set; }

        void LoadDisplayLocations(string sectionBlob)
        {
            string[] lines = sectionBlob.Split('\n');
            // Same parsing as the planogram loader, but each line is turned into a record by
            // DisplayLocationBlob.
            this.AllDisplayLocations = lines
                .Where(x => !string.IsNullOrEmpty(x))
                .Select(x => DisplayLocationBlob.FromBlob(x))
                .ToArray();
        }
        #endregion

        #region DisplayLocationSurvey

        public sollevik.DisplayLocationSurvey[] AllDisplayLocationSurveys { get; private set; }

        void LoadDisplayLocationSurveys(string sectionBlob)
        {
            string[] lines = sectionBlob.Split('\n');
            // Same line-by-line parsing, with DisplayLocationSurveyBlob building each record.
            this.AllDisplayLocationSurveys = lines
                .Where(x => !string.IsNullOrEmpty(x))
                .Select(x => DisplayLocationSurveyBlob.FromBlob(x))
                .ToArray();
        }
        #endregion

        #region Coop

        public Download.Coop Coop(int RecNid)
        {
            return FindRecord(ZeroCoop, AllCoops, RecNid);
        }

        /// <summary>
        /// Unlike the other arrays in this class, this one has a public setter, so outside code can
        /// replace it.
        /// </summary>
        public sollevik.ReportLayout[] AllReportLayouts { get; set; }

        public Download.Coop Coop(string RecKey)
        {
            return FindRecord(AllCoops, RecKey);
        }

        public Download.Coop[] AllCoops { get; private set; }

        #endregion

        #region County

        public Download.County County(int RecNid)
        {
            return FindRecord(ZeroCounty, AllCounties, RecNid);
        }

        public Download.County County(string RecKey)
        {
            return FindRecord(AllCounties, RecKey);
        }

        public Download.County[] AllCounties { get; private set; }

        #endregion

        #region ComplaintCode

        public Download.ComplaintCode ComplaintCode(int RecNid)
        {
            return FindRecord(ZeroComplaintCode, AllComplaintCodes, RecNid);
        }

        public Download.ComplaintCode ComplaintCode(string RecKey)
        {
            return FindRecord(AllComplaintCodes, RecKey);
        }

        public Download.ComplaintCode[] AllComplaintCodes { get; private set; }

        #endregion

        public IEnumerable<Download.OrderType> GetOrderTypesForSamples()
        {
            // Bill-and-hold types are left out of samples even when they are flagged for samples.
            return GetOrderTypesForMobileUsers().Where(x => x.IsForSamples && !x.IsBillAndHold);
        }

        public IEnumerable<Download.OrderType> GetOrderTypesForOrders()
        {
            // Regular orders are whatever mobile order types remain after POS and sample types are
            // removed.
            return GetOrderTypesForMobileUsers()
                .Where(x => !x.IsForPOS && !x.IsForSamples);
        }

        public IEnumerable<Download.OrderType> GetOrderTypesForOrders(bool includeHotShot)
        {
            IEnumerable<Download.OrderType> types = GetOrderTypesForOrders();

            if (includeHotShot)
            {
                // Hotshot types are read straight from AllOrderTypes because the shared mobile
                // filter always removes them. Only the mobile-device exclusion is applied to them
                // again here.
                var allHotShots = AllOrderTypes
                    .Where(x => x.IsHotshotFlag && !x.ExcludeFromUseOnMobileDevices);

                types = types.Append(allHotShots);
            }

            return types;
        }

        public IEnumerable<Download.OrderType> GetOrderTypesForPOSRequests()
        {
            // POS requests also leave out bill-and-hold types and the POS removals order type.
            return GetOrderTypesForMobileUsers()
                .Where(x => x.IsForPOS && !x.IsBillAndHold && x.RecNid != HandheldRecord.POSRemovalsOrderTypeNid);
        }

        public int GetOrderTypeDefaultForSamples()
        {
            // The default is the first sample type in AllOrderTypes order. A setup with no sample
            // type throws instead of returning 0.
            Download.OrderType ot = GetOrderTypesForSamples().FirstOrDefault();
            if (ot != null)
                return ot.RecNid;
            else
                throw new Exception("No OrderType is defined for Samples");
        }

        /// <returns>Omits OrderTypes that have IsHotshotFlag or CumulativePromo, the Web OrderType,
        /// and OrderTypes excluded from use on mobile devices.</returns>
        private IEnumerable<Download.OrderType> GetOrderTypesForMobileUsers()
        {
            // Shared base filter for the sample, order and POS lists.
            return AllOrderTypes
                .Where(x => !x.IsHotshotFlag && !x.IsForCumulativePromotions && x.RecNid != HandheldRecord.WebOrderTypeNid && !x.ExcludeFromUseOnMobileDevices);

        }
        #region Customer Returns

        public bool CustomerReturnsAreInUnits()
        {
            // Units are used only when IsEvvofen is set; every other case returns false.
            if (IsEvvofen) return true;

            return false;
        }
        #endregion

        #region Barcodes

        public string[] GetBarcodes(int ItemNid)
        {
            Download.ItemRecord itemRecord = ItemRecord(ItemNid);

            List<string> List = new List<string>();

            // The retail UPC is added first, so when present it is the barcode GetBarcode returns.
            if (!String.IsNullOrEmpty(itemRecord.RetailUPC))
                List.Add(itemRecord.RetailUPC);

            if (itemRecord.Barcodes != null)
            {
                foreach (var x in itemRecord.Barcodes)
                    List.Add(x.Value);
            }

            // No barcodes gives null, not an empty array, so callers must check for null.
            if (List.Count == 0)
                return null;

            return List.ToArray();
        }

        internal bool HasBarcode(int ItemNid)
        {
            // Only the Barcodes collection is checked, not RetailUPC. An item with a retail UPC
            // but null Barcodes counts as having no barcode.
            return (ItemRecord(ItemNid).Barcodes != null);
        }

        /// <returns>The first barcode.</returns>
        internal string GetBarcode(int ItemNid, string StringIfMissing)
        {
            // Because of HasBarcode, an item whose only code is its retail UPC gets
            // StringIfMissing here, even though GetBarcodes would return that UPC.
            if (HasBarcode(ItemNid) == false || GetBarcodes(ItemNid) == null)
                return StringIfMissing;
            else
                return GetBarcodes(ItemNid)[0];
        }

        /// <param name="searchSkinnyItems">True to include ItemNids from SkinnyItems.</param>
        internal IEnumerable<int> GetBarcodeItemNids(sollevik.UPC upc, bool searchSkinnyItems)
        {
            return AllItemNidsForUpc(upc, searchSkinnyItems, null);
        }

        internal int[] GetBarcodeItemNids(string Barcode, bool searchSkinnyItems)
        {
            // Passing null means every item is searched, with no availability filter.
            return GetBarcodeItemNids(Barcode, searchSkinnyItems, null);
        }

        // <param name="allAvailableItemNids">Optionally filter results to only consider the 
        // handheld's current available ItemNids.</param>
        internal int[] GetBarcodeItemNids(string originalBarcode, bool searchSkinnyItems, int[] allAvailableItemNids)
        {
            List<int> Rows = new List<int>();
            // Retail UPC hits are kept apart from the other hits and used only if no case UPC or
            // extra barcode matches.
            List<int> RowsWithUPCA = new List<int>(); // match on retail UPC.

            // The untrimmed scan is kept as the first candidate, and the trimmed form is added
            // after it.
            List<string> Buffer = new List<string>()
            {
                originalBarcode
            };

            originalBarcode = originalBarcode.Trim();
            Buffer.Add(originalBarcode);

            if (originalBarcode.Length >= 11)
            {
                string UPCE = null;

                // A 13-digit code loses its first character before UPC-A to UPC-E conversion. A
                // null result means no UPC-E form was produced, and nothing is added.
                if (originalBarcode.Length == 13)
                    UPCE = sollevik.UPC.ConvertUPCAToUPCE(originalBarcode.Substring(1));
                else
                    UPCE = sollevik.UPC.ConvertUPCAToUPCE(originalBarcode);

                if (UPCE != null)
                    Buffer.Add(UPCE);
            }

            //	UPC-E barcode.  (6 or 8 digit)
            if (originalBarcode.Length == 6 || originalBarcode.Length == 8)
            {
                // A 6- or 8-character scan is treated as UPC-E and expanded to UPC-A when the
                // conversion succeeds.
                string UPCA = sollevik.UPC.ConvertUPCEToUPCA(originalBarcode, true);
                if (UPCA != null)
                    Buffer.Add(UPCA);
            }

            if (originalBarcode.Length == 13)
                Buffer.Add(originalBarcode.Substring(1));

            if (originalBarcode.Length > 10)
            {
                // Covers codes read with an extra leading digit, an extra trailing check digit, or
                // both. For "012345678905" this adds "12345678905", "01234567890" and
                // "1234567890".
                Buffer.Add(originalBarcode.Substring(1, originalBarcode.Length - 1));
                Buffer.Add(originalBarcode.Substring(0, originalBarcode.Length - 1));
                Buffer.Add(originalBarcode.Substring(1, originalBarcode.Length - 2));
            }

            // Removes empty candidates and duplicates, such as the trimmed form when the scan had
            // no surrounding whitespace.
            Buffer = Buffer.Where(x => !String.IsNullOrEmpty(x)).Distinct().ToList();

            var Barcodes = Buffer.Select(x => new sollevik.NumericStringLong(x)).ToArray();

            if (!searchSkinnyItems)
            {
                // When a list of available numbers is given, Single throws if any number has no
                // item record or more than one.
                var Items = (allAvailableItemNids == null)
                    ? AllItemRecords
                    : allAvailableItemNids.Select(n => AllItemRecords.Single(i => i.ItemNid == n)).ToArray();

                foreach (var item in Items)
                {
                    {
                        var retailUPC = item.RetailUPC;
                        if (retailUPC != null)
                            if (retailUPC.MatchesAny(Barcodes))
                            {
                                // A wine match with WineBottleRetailUPC set returns at once with
                                // only the smallest pack in the item's alt-pack family, and no
                                // further items are checked.
                                if (item.IsWine && HandheldRecord.WineBottleRetailUPC)
                                {
                                    int smallest = GetSmallestAltPack(item.AltPackFamilyNid).ItemNid;
                                    return new[] { smallest };
                                }

                                RowsWithUPCA.Add(item.ItemNid);
                            }
                    }
                    {
                        var caseUPC = item.CaseUPC;
                        if (caseUPC != null)
                            if (caseUPC.MatchesAny(Barcodes))
                                Rows.Add(item.ItemNid);
                    }

                    if (item.Barcodes != null)
                    {
                        foreach (var barcode in item.Barcodes)
                        {
                            // The loop stops at the first matching extra barcode, so one barcode
                            // list adds an item only once. The final Distinct handles an item also
                            // matched by its case UPC.
                            if (barcode.MatchesAny(Barcodes))
                            {
                                Rows.Add(item.ItemNid);
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                // Skinny items are matched only on retail and case UPC. There is no extra-barcode
                // search and no wine rule on this path.
                var Items = (allAvailableItemNids == null)
                    ? AllSkinnyItems
                    : allAvailableItemNids.Select(n => AllSkinnyItems.Single(i => i.RecNid == n)).ToArray();

                foreach (var item in Items)
                {
                    {
                        sollevik.UPC retailUPC = item.RetailUPC;
                        if (retailUPC != null)
                        {
                            // Each candidate is converted to a UPC and compared with Equals, not
                            // with MatchesAny as on the full-item path.
                            if (Barcodes.Any(x => new sollevik.UPC((string)x).Equals(item.RetailUPC)))
                                RowsWithUPCA.Add(item.RecNid);
                        }
                    }

                    {
                        sollevik.UPC caseUPC = item.CaseUPC;
                        if (caseUPC != null)
                        {
                            if (Barcodes.Any(x => new sollevik.UPC((string)x).Equals(item.CaseUPC)))
                                Rows.Add(item.RecNid);
                        }
                    }
                }
            }

            // For example, if one item matches by case UPC and another by retail UPC, only the
            // case UPC item is returned.
            if (Rows.Count == 0)
                Rows = RowsWithUPCA;

            if (Rows.Count == 0)
            {
                // Last fallback: the trimmed scan is looked up directly as an item key, on
                // whichever item set was searched.
                PlusOptionRecord Item = (!searchSkinnyItems)
                    ? (PlusOptionRecord)ItemRecord(originalBarcode)
                    : SkinnyItem(originalBarcode);

                if (Item != null)
                    return new[] { Item.RecNid };

                // Returns null, not an empty array, when nothing matches.
                return null;
            }

            return Rows.Distinct().ToArray();
        }

        #endregion

    }
}
