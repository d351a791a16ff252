/*
 * Builds the cache from a mobile download plus every upload file in the data folder, answers
 * lookups (barcodes, downloaded deliveries, stock locations, credit limits, next temporary
 * numbers), and saves pre-sell orders into the open upload with session log entries.
 * GetMobileUploads reads each upload file and settles on one open upload, creating and saving a
 * fresh one when none is found. ReloadMobileUploadsOnly splits the result into MobileUpload (the
 * open one), PriorMobileUploads and AllMobileUploads, which most other members scan. The public
 * constructor leaves the upload arrays empty, so LoadMobileUploads has to run before
 * upload-dependent members give meaningful answers; the private constructor does this itself.
 * Config files are read through a repair step that reconciles the config file with its temporary
 * copy.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using CommonTypes;
using sollevik;
using sollevik.PricingLogic;
using MobileDatabase.Download;
using MobileDatabase.Upload;

namespace MobileDatabase {
    public partial class MobileCache : IDatabaseCache {

        /// <summary>
        /// Starts as an empty array; the public constructor resets it to empty again.
        /// </summary>
        MobileUpload[] priorMobileUploads = new MobileUpload[0];
        /// <summary>
        /// Keyed by WhseNid when LoadMobileUploads reads the sellable inventory file; a failed
        /// load, including a duplicate WhseNid that makes ToDictionary throw, leaves it empty.
        /// </summary>
        Dictionary<int, MobileSellableInventory> _sellableInventoryByWarehouse = new Dictionary<int, MobileSellableInventory>();

        /// <summary>
        /// An invalid UPC is retried through the string overload using its text form; a valid one
        /// asks the download for every matching item, with duplicates removed. An empty result is
        /// turned into null, so callers only need to test for null.
        /// </summary>
        public int[] GetBarcodeItemNidsOrDefault(UPC upc, bool searchSkinnyItems, int[] allAvailableItemNids) {
            int[] result;
            if( !upc.IsValid ) result = GetBarcodeItemNidsOrDefault(upc.ToString(), searchSkinnyItems, allAvailableItemNids);
            else result = mobileDownload.AllItemNidsForUpc(upc, searchSkinnyItems, allAvailableItemNids).Distinct().ToArray();
            return result.SafeLength() == 0 ? null : result;
        }

        /// <summary>
        /// Deliveries made to the customer itself are the ones with no equipment (ToEquipNid 0);
        /// deliveries to a machine are returned by the vend replenishment query instead.
        /// </summary>
        public IEnumerable<OrderBlob> GetDownloadedDeliveriesForCustomer(int cusNid) {
            return DownloadedDeliveries.Where(x => x.ToEquipNid == 0 && x.ToCusNid == cusNid);
        }

        /// <summary>
        /// Passing equipNid 0 gives the same set as GetDownloadedDeliveriesForCustomer.
        /// </summary>
        public IEnumerable<OrderBlob> GetDownloadedVendReplenishmentsForMachine(int cusNid, int equipNid) {
            return DownloadedDeliveries.Where(x => x.ToCusNid == cusNid && x.ToEquipNid == equipNid);
        }

        public int GetNumberOfDownloadedDeliveriesForCustomer( int cusNid ) {
            // Re-runs the filter over DownloadedDeliveries on every call.
            return GetDownloadedDeliveriesForCustomer( cusNid ).Count( );
        }

        public int GetNumberOfDownloadedOrdersToPick() {
            return DownloadedOrdersToPick.Length;
        }

        public bool RequiresLineItemChargesSupport() {
            // Returns true at the first package with a nonzero unit delivery charge or unit
            // freight; with no packages the answer is false.
            foreach (var package in mobileDownload.AllPackages) {
                if (package.UnitDeliveryCharge != 0m || package.UnitFreight != 0m) return true;
            }
            return false;
        }

        /// <summary>
        /// Each check returns false as soon as it fails, so true means every condition held; the
        /// draft beer flag is read last, only after the survey lookup finds nothing for this
        /// customer.
        /// </summary>
        public bool HasMandatoryTapSurvey(int cusNid) {
            // Conditions - All must be present
            // 1) Tap surveys must be required for on premise customers
            // 2) Customer has to be on premise
            // 3) Item table has to contain at least one tap handle
            // 5) Customer has to be flagged as a draft beer customer
            // 6+7) Don't already have a tap survey defined for this customer

            // 1) Tap surveys must be required for on premise customers
            if (!MobileDownload.HandheldRecord.RequireTapSurveyForOnPremiseBeerCustomers) return false;

            // 2) Has to be onpremise
            if (MobileDownload.Customer(cusNid).IsOffPremise) return false;

            // 3) Item table has to contain at least one tap handle
            if (!MobileDownload.AllItemRecords.Any(x => x.IsTapHandle)) return false;

            // 6/7) Don't already have a tap survey defined for this customer
            if (CustomerHasTapSurveyToday(cusNid)) return false;

            // 5) Customer has to be flagged as a draft beer customer
            return UpdatableCustomerRecord.GetCustomerHasDraftBeerFlag(cusNid);
        }

        /// <summary>
        /// Any item sold this month counts whatever it is, while last month's sales count only for
        /// keg items; for example, an item with ThisMonth 0 and LastMonth 3 that is not a keg does
        /// not qualify.
        /// </summary>
        bool CustomerHasDraftBeerHistory(int cusNid) {
            // See if customer has ordered draft beer for this month or last
            Dictionary<int, Customer.ItemMonthlySalesData> customerItemData = MobileDownload.Customer(cusNid).ItemMonthlySales;
            foreach (var item in customerItemData) {
                if (item.Value.ThisMonth > 0 || (item.Value.LastMonth > 0 && MobileDownload.ItemRecord(item.Value.ItemNid).IsKeg)) return true;
            }
            return false;
        }

        bool CustomerHasTapSurveyToday(int cusNid) {
            // The open upload is checked first, then each prior upload on the device; a single
            // entry in any of them is enough.
            if (MobileUpload.GetNumberOfTapSurveyEntriesForCustomer(cusNid) > 0) return true;
            foreach (var mobileUpload in PriorMobileUploads) {
                if (mobileUpload.GetNumberOfTapSurveyEntriesForCustomer(cusNid) > 0) return true;
            }
            return false;
        }

        public AvailableCreditInfo GetAvailableCreditInfoIfOrderExceedsStrictCreditLimit(Order order, bool isVoidingCreditInvoice, decimal newPaymentsOrCredits) {
            // Both object overloads pass the order number, customer and on-account total to the
            // numeric overload below.
            return GetAvailableCreditInfoIfOrderExceedsStrictCreditLimit(order.OrderNumber, order.ToCusNid, order.GetTotalChargedOnAccount(), isVoidingCreditInvoice, newPaymentsOrCredits);
        }

        public AvailableCreditInfo GetAvailableCreditInfoIfOrderExceedsStrictCreditLimit(OrderBlob orderBlob, bool isVoidingCreditInvoice, decimal newPaymentsOrCredits) {
            return GetAvailableCreditInfoIfOrderExceedsStrictCreditLimit(orderBlob.OrderNumber, orderBlob.ToCusNid, orderBlob.GetTotalChargedOnAccount(), isVoidingCreditInvoice, newPaymentsOrCredits);
        }

        /// <summary>
        /// Returns null when the customer has no strict enforcement or a credit limit of 0, so a
        /// zero limit disables the check. When voiding a credit invoice, the order's own charge is
        /// treated as 0 before the available credit is computed. Credit info is returned only when
        /// it reports the customer over the limit.
        /// </summary>
        public AvailableCreditInfo GetAvailableCreditInfoIfOrderExceedsStrictCreditLimit(int orderNumber, int cusNid, decimal totalChargedOnAccount, bool isVoidingCreditInvoice, decimal newPaymentsOrCredits) {
            var customer = mobileDownload.Customer(cusNid);
            if (!customer.HasStrictCreditLimitEnforcement) return null;
            if (customer.CreditLimit == 0) return null;
            if (isVoidingCreditInvoice) totalChargedOnAccount = 0m;
            var creditInfo = GetAvailableCreditInfo(cusNid, orderNumber, totalChargedOnAccount, newPaymentsOrCredits);
            return creditInfo.IsOverTheCreditLimit ? creditInfo : null;
        }

        /// <summary>
        /// A held order skips the line cleanup and is only marked held. Either way the order is
        /// partitioned and given order numbers, stored in the open upload, and logged.
        /// </summary>
        public void SaveOrderAndUpdateRetailPrices(Order Order, bool bHolding) {
            if (!bHolding)
            {
                // BeginLoad and EndLoad bracket every line change and removal made in this block.
                Order.BeginLoad();
                List<OrderLine> linesToRemove = new List<OrderLine>();
                bool bThereAreLinesToRemove = false;
                Customer customer = mobileDownload.Customer(Order.ToCusNid);
                foreach (var line in Order.OrderLines)
                {
                    // Each line takes the order's bill-and-hold flag before the removal test reads
                    // it.
                    line.IsBillAndHold = Order.IsBillAndHold;
                    // Remove Bill & Hold retail prices that are not the default pricing tiers price:
                    //
                    // ItemNid NotEquals 0
                    //   AND Quantity Equals -999999
                    //   AND QtyShippedPreviouslyFromOtherBranches Equals 0
                    //   AND RetailPriceWasEditedByUser Equals 'N'
                    //   AND BuildTo equals -999999, or today's BuildToLevel is -999999 or equals BuildTo
                    if (line.ItemNid != 0
                        && line.Count == -999999
                        && line.QtyShipped == 0
                        && !line.EditedRetailPrice)
                    {
                        // Despite its name, shouldRemove set to true means the line is kept. With
                        // BuildTo 12 and today's build-to level 12, the line is removed. With
                        // today's level 10 it is kept. With BuildTo -999999, or no level for
                        // today, it is removed.
                        bool shouldRemove = false;
                        if (line.BuildTo != -999999)
                        {
                            int BuildToForToday = -999999;
                            BuildToLevel BuildToLevel = customer.GetBuildToLevel(line.ItemNid);
                            if (BuildToLevel != null)
                                BuildToForToday = BuildToLevel[DateTime.Today.DayOfWeek];
                            if (BuildToForToday != -999999)
                            {
                                if (line.BuildTo != BuildToForToday)
                                    shouldRemove = true;
                            }
                        }

                        if (!shouldRemove)
                        {
                            // Lines are collected here and removed after the loop, so the
                            // collection being enumerated is not changed mid-loop.
                            linesToRemove.Add(line);
                            bThereAreLinesToRemove = true;
                        }
                    }

                    // A user-edited retail price becomes a per-customer, per-item override in the
                    // open upload, replacing any earlier override for that pair.
                    if (line.EditedRetailPrice)
                    {
                        // Update the tier price (Retail Price Override)
                        MobileUpload.AddOrReplaceMobileRetailPriceOverride(new RetailPriceOverride(
                            Order.ToCusNid, line.ItemNid, line.RetailPrice));
                    }
                }
                if (bThereAreLinesToRemove)
                    Order.RemoveOrderLines(linesToRemove.ToArray());
                Order.EndLoad();
            }

            if (bHolding)
                Order.HeldStatus = true;
            var ppos = Order.GetPartitionedOrders();

            // Asks for one extra order number per partition beyond the first; for example, 3
            // partitions ask for 2 numbers after the order's own number, and a single partition
            // asks for none.
            var availableOrderNumbers = GetNextAvailableOrderNumbers(Order.OrderNumber, Order.GetNumberOfPartitions() - 1, !Order.IsOffTruck);
            Order.OrderNumbersForPartitioner = availableOrderNumbers;

            // The saved blob replaces any blob already in the open upload for this order, so
            // saving again overwrites rather than duplicates.
            OrderBlob fillInfo = new OrderBlob(this, Order, null);
            MobileUpload.AddOrReplaceOrder(fillInfo);
            
            // Only when some line has a manual discount, price or deposit is the summary entry
            // written; each such line then logs one entry per kind of change, up to three per
            // line.
            bool manualChangesMade = false;
            foreach (var line in Order.OrderLines)
            {
                 if (line.IsManualDiscount || line.IsManualPrice || line.IsManualDeposit)
                     manualChangesMade = true;           
            }

            if(manualChangesMade)
            {
                // Session log msg
                MobileUpload.AddSessionLogEntry
                    (
                        Order.ToCusNid,
                        Order.OrderNumber,
                        "Changes to prices and/or discounts were made"
                    );


                // Log one entry for each line that was changed
                foreach (var line in Order.OrderLines)
                {
                    if (line.IsManualDiscount)
                    {
                        // Session log msg
                        MobileUpload.AddSessionLogEntry(Order.ToCusNid, Order.OrderNumber, "Disc chg -> " + line.ItemRecName + ": " + line.UnitDisc.ToString("0.00"));
                    }

                    if (line.IsManualPrice)
                    {
                        // Session log msg
                        MobileUpload.AddSessionLogEntry(Order.ToCusNid, Order.OrderNumber, "Price chg -> " + line.ItemRecName + ": " + line.UnitPrice.ToString("0.00"));
                    }

                    if (line.IsManualDeposit)
                    {
                        // Session log msg
                        MobileUpload.AddSessionLogEntry(Order.ToCusNid, Order.OrderNumber, "Dpst chg -> " + line.ItemRecName + ": " + line.UnitDeposit.ToString("0.00"));
                    }
                }
            }

            // Session log msg
            var total = Order.TotalChargedOrCredited;
            // The same quantity and total are logged whether the order was saved or held; only the
            // message text differs.
            var qty = Order.XSoldTotalQty;
            if (bHolding == false)
                MobileUpload.AddSessionLogEntry(Order.ToCusNid, Order.OrderNumber, "Saved pre-sell order", null, qty, total);
            else MobileUpload.AddSessionLogEntry(Order.ToCusNid, Order.OrderNumber, "Held pre-sell order", null, qty, total);

            // Written after the save or hold entry, so it closes the session log for this order.
            MobileUpload.AddSessionLogEndEvent(); // completion of session log from start to end
        }

        public Order GetCloneOfDownloadedDelivery(int orderNumber) {
            // Downloaded records are keyed by the order number's invariant-culture text; a missing
            // record gives null rather than an exception.
            var record = mobileDownload.DownloadedDeliveryRecord(orderNumber.ToString(CultureInfo.InvariantCulture));
            return record != null ? record.LoadMobileOrder(this, orderCalculatorCache) : null;
        }

        /// <summary>
        /// Works like GetCloneOfDownloadedDelivery, but over the downloaded orders to pick.
        /// </summary>
        public Order GetCloneOfOrderToPick(int orderNumber) {
            var record = mobileDownload.DownloadedOrderToPick(orderNumber.ToString(CultureInfo.InvariantCulture));
            return record != null ? record.LoadMobileOrder( this, orderCalculatorCache ) : null;
        }

        /// <summary>
        /// Prior uploads are scanned in order and then the open upload, so the last learned
        /// location found wins, with the open upload taking priority; within one upload, which may hold
        /// a location for the item per warehouse, the last one wins. With none learned, the downloaded
        /// item record's location is used.
        /// </summary>
        public string GetItemStockLocation(int itemNid) {
            LearnedLocation mostRecentLocation = null;
            foreach (var mobileUpload in PriorMobileUploads) {
                var found = mobileUpload.NewLocations.LastOrDefault(x => x.ItemNid == itemNid);
                if (found != null) mostRecentLocation = found;
            }
            var foundLocation = MobileUpload.NewLocations.LastOrDefault(x => x.ItemNid == itemNid);
            if (foundLocation != null) mostRecentLocation = foundLocation;
            // As soon as any learned location exists for the item, its Location is returned, even
            // if blank; the item record's location is used only when nothing was learned.
            return mostRecentLocation != null ? mostRecentLocation.Location : MobileDownload.ItemRecord(itemNid).StockLocation;
        }

        /// <summary>
        /// Uses the same search as GetItemStockLocation and returns the Backstock of the winning
        /// learned location. The item record's back stock location is used only when the item has
        /// no learned location at all.
        /// </summary>
        public string GetItemBackStockLocation(int itemNid) {
            LearnedLocation mostRecentLocation = null;
            foreach (var mobileUpload in PriorMobileUploads) {
                var found = mobileUpload.NewLocations.LastOrDefault(x => x.ItemNid == itemNid);
                if (found != null) mostRecentLocation = found;
            }
            var foundLocation = MobileUpload.NewLocations.LastOrDefault(x => x.ItemNid == itemNid);
            if (foundLocation != null) mostRecentLocation = foundLocation;
            return mostRecentLocation != null ? mostRecentLocation.Backstock : MobileDownload.ItemRecord(itemNid).BackStockLocation;
        }

        /// <summary>
        /// Scans all uploads, prior and open, so temp nids on the device are not reused. Existing
        /// nids 4 and 7 give 8, and none gives 1.
        /// </summary>
        public int GetNextObjectiveTempNid() {
            var obj = AllMobileUploads.SelectMany(x => x.RecordedObjectives);
            if (!obj.Any()) return 1;
            return obj.Max(x => x.TempNid) + 1;
        }

        /// <summary>
        /// Uses the same max-plus-one rule over recorded trade returns across every upload,
        /// starting at 1.
        /// </summary>
        public int GetNextTradeReturnTempTicketNumber() {
            var objs = AllMobileUploads.SelectMany(x => x.RecordedTradeReturns);
            if (!objs.Any()) return 1;
            return objs.Max(x => x.TicketNumber) + 1;
        }

        public int GetNextServiceTicketNumber() {
            // Materialised once, so the Any and Max calls below do not each re-walk every upload.
            var tickets = AllMobileUploads.SelectMany(x => x.ServiceTickets).ToList();
            if (!tickets.Any()) return 1;
            return tickets.Max(x => x.ServiceTicketNumber) + 1;
        }
        /// <summary>
        /// Loads the download from the configured file (zipped or not), runs the public
        /// constructor, then loads the uploads. Any failure sets ErrorMessage (only if none was
        /// set) and is rethrown wrapped in an ApplicationException with the original as inner
        /// exception.
        /// </summary>
        private MobileCache(MobileFolders mobileFolders, bool setMoneyXDecimals)
            : this(mobileFolders, MobileDownload.LoadFromZippedOrUnzippedFile(mobileFolders.MobileDownloadFileName), setMoneyXDecimals) {
            try {
                LoadMobileUploads();
            } catch (Exception e) {
                ErrorMessage = "Could not initialize MobileCache\r\n" + e.Message;
                throw new ApplicationException(ErrorMessage, e);
            }
        }

        /// <summary>
        /// Does not read any upload files: the upload arrays stay empty until LoadMobileUploads
        /// runs.
        /// </summary>
        public MobileCache(MobileFolders mobileFolders, MobileDownload mobileDownload, bool setMoneyXDecimals) {
            _mobileFolders = mobileFolders;
            this.mobileDownload = mobileDownload;

            // MoneyX.Decimals is a static setting, so this changes decimal handling for all money
            // values in the process. Four decimals in line item prices select four; anything else
            // selects two.
            if( setMoneyXDecimals ) MoneyX.Decimals = NumberOfDecimalsInLineItemPrices == 4 ? MoneyX.eDecimals.four : MoneyX.eDecimals.two;
            MobileDevice.InitializeSyncData(mobileDownload);

            // The handheld's employee nid is kept for building the mobile event summary later.
            _loggedInEmpNid = this.MobileDownload.HandheldRecord.HandheldEmpNid;

            // Built before any upload is created, because GetFreshMobileUpload and
            // GetMobileUploads hand it to each upload.
            orderCalculatorCache = new OrderCalculatorCache(this);

            priorMobileUploads = new MobileUpload[0];
            AllMobileUploads = new MobileUpload[0];

            // One Stop pallet/case winners are calculated in the background by the server and a One Stop Status downloaded record is sent to the hand held.
            // This residue has no place in a new instance of the mobile cache.
            TriggerQtys.OneStopTriggers.ClearOneStopOrders();
        }

        /// <summary>
        /// The first non-empty message sticks: later assignments are ignored, so the earliest error
        /// is the one reported.
        /// </summary>
        public string ErrorMessage {
            get {
                return _ErrorMessage;
            }
            set {
                if (string.IsNullOrEmpty(_ErrorMessage)) {
                    _ErrorMessage = value;
                }
            }
        }

        /// <summary>
        /// An open upload counts only if it holds something, but any closed upload counts
        /// regardless of content; uploads with other statuses are ignored.
        /// </summary>
        public bool HasStuffToUpload {
            get {
                foreach (var mobileUpload in AllMobileUploads) {
                    if (mobileUpload.UploadStatus == eMobileUploadStatus.Open && mobileUpload.HasStuffToUpload) return true;
                    if (mobileUpload.UploadStatus == eMobileUploadStatus.Closed) return true;
                }
                return false;
            }
        }

        public bool HasAnyOrders {
            get { return AllMobileUploads.Any(x => x.Orders.Any()); }
        }

        /// <summary>
        /// Each file's upload is added to the result before it is read, so an unreadable file is
        /// still returned, carrying its error text. File order decides which open upload is met
        /// first.
        /// </summary>
        public static IEnumerable<MobileUpload> GetMobileUploads(MobileCache mobileCache) {
            MobileFolders mobileFolders = mobileCache._mobileFolders;

            MobileUpload openMobileUpload = null;
            List<MobileUpload> result = new List<MobileUpload>();
            foreach (var mobileUploadFileName in GetMobileUploadFileNames(mobileFolders.DataFolder)) {
                MobileUpload mobileUpload = MobileUpload.GetMobileUploadForLoadFromFile(mobileCache,
                    mobileCache.orderCalculatorCache);
                mobileUpload.PrimaryMobileUploadFileName = mobileUploadFileName;
                // The backup copy uses the same file name inside the backup folder, and is set
                // only when a backup folder is configured.
                if (!string.IsNullOrEmpty(mobileFolders.BackupDataFolder)) {
                    var fileName = Path.GetFileName(mobileUploadFileName);
                    mobileUpload.BackupMobileUploadFileName = Path.Combine(mobileFolders.BackupDataFolder, fileName);
                }
                result.Add(mobileUpload);
                try {
                    mobileUpload.LoadFromFile(mobileCache, mobileUploadFileName);
                    if (mobileUpload.UploadStatus == eMobileUploadStatus.Open) {
                        // The first open upload found is kept provisionally.
                        if (openMobileUpload == null) { // first iteration
                            openMobileUpload = mobileUpload;
                            continue;
                        } else {
                            // there is already an open one..
                            MobileUpload keep = openMobileUpload;
                            MobileUpload discard = mobileUpload;
                            // With two open uploads, the later one replaces the earlier only if it
                            // has something to upload and the earlier does not; otherwise the
                            // earlier stays, and the loser is annotated.
                            if (discard.HasStuffToUpload && !keep.HasStuffToUpload) {
                                keep = mobileUpload;
                                discard = openMobileUpload;
                            }
                            openMobileUpload = keep;
                            discard.AdditionalErrorMessage = string.Format(
                                "Found two open MobileUploads: keeping {0}, ignoring {1}", keep, discard);
                        }
                    } else if (openMobileUpload != null) {
                        // open one has been already found - don't mark this file as closed
                        mobileUpload.AdditionalErrorMessage = string.Format(
                            "Ignoring {0} MobileUpload {1} after open MobileUpload {2}", mobileUpload.UploadStatus,
                            mobileUpload, openMobileUpload);
                    }
                } catch (Exception e) {
                    mobileUpload.AdditionalErrorMessage = string.Format("Cannot read {0} - {1}", mobileUpload, e.Message);
                }
                string mobileUploadErrorMessage = mobileUpload.ErrorMessage;
            }
            // With no usable open upload, a fresh one is created and written to disk immediately
            // so it exists as a file.
            if (openMobileUpload == null) {
                openMobileUpload = mobileCache.GetFreshMobileUpload();
                openMobileUpload.SaveAndBackup();
                result.Add(openMobileUpload);
            }
            // Every open upload with a non-null ErrorMessage is switched to Closed.
            // ReloadMobileUploadsOnly then needs exactly one open upload left, since Single throws
            // on zero or several.
            foreach (var old in result.Where(x => x.UploadStatus == eMobileUploadStatus.Open && x.ErrorMessage != null)) {
                old.UploadStatus = eMobileUploadStatus.Closed;
            }
            return result;
        }

        public void PrepareForUploadOnlyOrUploadAfterDelivery() {
            // Reading UploadabilityInfo after invalidating it rebuilds it, and the save below
            // works on that rebuilt state.
            InvalidateUploadabilityInfo();
            var pretendToUse = UploadabilityInfo; // just for the side effecty getter
            // If they're pressing Upload, then we don't want the hh to change what it is thinking about its open/new/closed spares any more:
            //  they should already be the same as the files on disk, so saving here should be just safety:
            UploadabilityInfo.SaveOpenAndNewlyClosedMobileUploads();
            // After they're done uploading, it's possible the intermediate file has changed, but
            //  we're going to just throw away our in memory copy now, and let them reload after
            ReloadMobileUploadsOnly();
        }

        void ReloadMobileUploadsOnly() {
            var mobileUploads = GetMobileUploads(this).ToArray();
            // Throws unless exactly one upload is open.
            MobileUpload = mobileUploads.Where(x => x.UploadStatus == eMobileUploadStatus.Open).Single();
            PriorMobileUploads = mobileUploads.Where(x => x.UploadStatus != eMobileUploadStatus.Open).ToArray();
            // Prior uploads come first and the open one last, so scans over AllMobileUploads meet
            // the open upload at the end.
            AllMobileUploads = PriorMobileUploads.Concat(new[] { MobileUpload }).ToArray();
        }
        /// <summary>
        /// The uploads are loaded before the crash dump step, because the dump is added to the open
        /// upload. Mobile events are skipped in HHSim mode or when no MobileFolders singleton
        /// exists.
        /// </summary>
        public void LoadMobileUploads() {
            ReloadMobileUploadsOnly();
            AddCrashDumpToMobileUpload();
            RecomputeMBOGoals();
            try {
                _sellableInventoryByWarehouse =
                    MobileSellableInventory.LoadFromDisk(MobileFolders.SellableInventoryFileName).ToDictionary(x => x.WhseNid);
            } catch (Exception) {
                _sellableInventoryByWarehouse = new Dictionary<int, MobileSellableInventory>();
            }
            if (!HHSim && MobileDatabase.MobileFolders.Singleton != null) LoadMobileEvents();
        }

        void LoadMobileEvents() {
            // The event file cache must point at the data folder before the summary is built from
            // it.
            MobileEventFiles.SetCache(_mobileFolders.DataFolder);
            MobileEventSummary = new MobileEventSummary(_loggedInEmpNid);
        }

        public void DeleteAllMobileEventFilesAndGetFreshState() {
            // The summary is rebuilt after deletion, so it reflects the emptied event files.
            MobileEventFiles.DeleteAllMobileEventFilesAndGetFreshState();
            MobileEventSummary = new MobileEventSummary(_loggedInEmpNid);
        }

        public void AddMobileEventsBeingCollectedToMobileEventsToUploadNext() {
            MobileEventFiles.AddMobileEventsBeingCollectedToMobileEventsToUploadNext();
        }

        public void MoveMobileEventsToUploadNowToMobileEventsUploadedAlready() {
            MobileEventFiles.MoveMobileEventsToUploadNowToMobileEventsUploadedAlready();
        }

        public InfoForMobileEventsToUploadNow GetOrCreateMobileEventsToUploadNow() {
            return MobileEventFiles.GetOrCreateMobileEventsToUploadNow();
        }

        /// <summary>
        /// The primary copy is always written through its temp file name. The backup is written
        /// only when a backup name is configured, with the flag set to true, the same flag
        /// ReadBackupConfigFile passes when loading.
        /// </summary>
        public static void SaveAndBackupConfigFile(MobileFolders mobileFolders, Config config) {
            Config.SaveToFile(config, mobileFolders.ConfigFileName, false, mobileFolders.ConfigTempFileName);
            if (mobileFolders.BackupConfigFileName != null) {
                Config.SaveToFile(config, mobileFolders.BackupConfigFileName, true, mobileFolders.BackupConfigTempFileName);
            }
        }

        public static Config ReadBackupConfigFile(string dataFolder, string configFileName, string mobileDownloadFileName) {
            return Config.LoadFromFile(dataFolder, configFileName, mobileDownloadFileName, true);
        }

        public static Config ReadConfigFile(MobileFolders mobileFolders) {
            // Idea is pick guaranteed good one by process of elimination
            //  - File.Copy({configFileName}.tmp -> configFileName) [overwrite] will solve a lot of it
            //  - try to resolve cases where something hasn't been written, and there's a 0 length tmp, by deleting the tmp
            if (File.Exists(mobileFolders.ConfigFileName)) {
                if (File.Exists(mobileFolders.ConfigTempFileName)) {
                    var fiConfigFileName = new FileInfo(mobileFolders.ConfigFileName);
                    var fiConfigTempFileName = new FileInfo(mobileFolders.ConfigTempFileName);
                    var dtConfigFileName = fiConfigFileName.LastWriteTime;
                    var dtConfigTempFileName = fiConfigTempFileName.LastWriteTime;
                    var fileLength = fiConfigTempFileName.Length;
                    // The temp copy wins only when it is strictly newer and non-empty. With equal
                    // timestamps, or a zero-length temp, the temp is deleted and the existing
                    // config file is loaded.
                    if (dtConfigTempFileName > dtConfigFileName && fileLength > 0L) {
                        // if the tmp is newer and is non-zero, prefer the tmp
                        // repair normal file
                        ExecWithRetryEvent(null, false/*forceFail*/, () => {
                            File.Copy(mobileFolders.ConfigTempFileName, mobileFolders.ConfigFileName, true);
                        });
                        // delete tmp
                        ExecWithRetryEvent(null, false/*forceFail*/, () => FileSystem.Exec(() => File.Delete(mobileFolders.ConfigTempFileName)));
                    } else {
                        // if the tmp is older, or is zero, delete it
                        ExecWithRetryEvent(null, false/*forceFail*/, () => FileSystem.Exec(() => File.Delete(mobileFolders.ConfigTempFileName)));
                    }
                }
            } else {
                if (File.Exists(mobileFolders.ConfigTempFileName)) {
                    // something wrong, we lost the actual file (it may have been a devastating crash in the middle of
                    // writing the temp file), see if we can revive it
                    ExecWithRetryEvent(null, false/*forceFail*/, () => FileSystem.Exec(() => File.Move(mobileFolders.ConfigTempFileName, mobileFolders.ConfigFileName)));
                    return Config.LoadFromFile(mobileFolders.DataFolder, mobileFolders.ConfigFileName,
                        mobileFolders.MobileDownloadFileName, false);
                } else {
                    // neither file exists - hopeless...
                    return Config.LoadBlankConfig();
                }
            }
            // Reached when the config file existed, after any temp-file repair or cleanup above.
            return Config.LoadFromFile(mobileFolders.DataFolder, mobileFolders.ConfigFileName,
                mobileFolders.MobileDownloadFileName, false);
        }

        /// <summary>
        /// Creates the upload and its file paths but writes nothing; the caller saves it, as
        /// GetMobileUploads does with SaveAndBackup.
        /// </summary>
        public MobileUpload GetFreshMobileUpload() {
            MobileUpload mobileUpload = MobileUpload.GetNewMobileUpload(this, orderCalculatorCache);
            string mobileUploadFileName = _mobileFolders.GetNewMobileUploadFileName();
            // The file name comes from the folders object, and the primary copy lives in the data
            // folder.
            mobileUpload.PrimaryMobileUploadFileName = Path.Combine(_mobileFolders.DataFolder, mobileUploadFileName);
            if (!string.IsNullOrEmpty(_mobileFolders.BackupDataFolder)) {
                mobileUpload.BackupMobileUploadFileName = Path.Combine(
                    _mobileFolders.BackupDataFolder, mobileUploadFileName);
            }
            return mobileUpload;
        }

        /// <summary>
        /// Must run after the open upload is loaded. The dump file is deleted only after the upload
        /// holding its text has been saved and backed up, so the text is never held only in memory.
        /// </summary>
        private void AddCrashDumpToMobileUpload() {
            var dumpFileName = _mobileFolders.CrashDumpFileName;
            if (File.Exists(dumpFileName)) {
                var sb = new StringBuilder();
                using (var srCrashDump = new StreamReader(dumpFileName)) {
                    sb.Append(srCrashDump.ReadToEnd());
                }
                MobileUpload.AddCrashDump(new MobileCrashDump { Text = sb.ToString() });
                MobileUpload.SaveAndBackup(); // safety net! we want to upload file AND crash dump
                FileSystem.Exec(() => File.Delete(dumpFileName));
            }
        }

        public static void AppendCrashDump(MobileFolders mobileFolders, Exception ex) {
            AppendCrashDump(mobileFolders, null, ex);
        }

        /// <summary>
        /// File.AppendText creates the dump file when missing, so crashes accumulate until
        /// AddCrashDumpToMobileUpload consumes them. The outer exception is written first, then
        /// each inner exception in turn. For A wrapping B, the output is A, INNER EXCEPTION, B,
        /// then B again with the separator.
        /// </summary>
        public static void AppendCrashDump(MobileFolders mobileFolders, string msg, Exception ex) {
            using (TextWriter tw = File.AppendText(mobileFolders.CrashDumpFileName)) {
                tw.WriteLine("CRASH AT " + DateTime.Now);
                tw.WriteLine(ex + "\r\n");
                while (ex.InnerException != null) {
                    tw.WriteLine("INNER EXCEPTION");
                    tw.WriteLine(ex.InnerException);
                    ex = ex.InnerException;
                }
                tw.WriteLine(ex + "\r\n-----------------------------------------------------------------\r\n");
            }
        }
    }
}
