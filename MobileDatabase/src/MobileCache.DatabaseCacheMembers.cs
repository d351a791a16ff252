/*
 * Answers the pricing logic's questions about inventory, permits, due dates, hold codes, company
 * ownership, order types, contacts and barcodes, mostly by reading the downloaded handheld data in
 * mobileDownload. Several lookups are built on first use and then reused for the life of the
 * instance: the company blocking arrays, CompanyItems, the three downloaded order lists and the
 * delivery dictionary keyed by order number. The downloaded order lists are loaded through
 * whatever orderCalculatorCache is current at that moment, and InvalidateOrderCalculatorCache
 * replaces that cache while carrying over its promo sections. Static members prepare the data and
 * backup folders and stamp the status marker at the start of an upload file, in the primary copy
 * and then the backup copy. GetMobileChangeValue lets changes recorded in prior and current
 * uploads override values from the download.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using r = sollevik.PricingLogic;

namespace MobileDatabase
{
    public partial class MobileCache : r.IDatabaseCache
    {
        public bool CanRefreshSellableInventory => this.MobileDownload.HandheldRecord.EoNetServiceVersion > new Version(16, 10, 1, 0);

        public int GetSellableInventoryInRouteWhseNid(int itemNid)
        {
            return GetSellableInventory(mobileDownload.HandheldRecord.RouteWhseNid, itemNid);
        }

        /// <summary>
        /// Prefers the per-warehouse entry in _sellableInventoryByWarehouse. It falls back to the
        /// download both when the warehouse has no entry and when that warehouse has no value for
        /// the item.
        /// </summary>
        public int GetSellableInventory(int whseNid, int itemNid)
        {
            if (!_sellableInventoryByWarehouse.ContainsKey(whseNid))
                return mobileDownload.GetSellableInventory(whseNid, itemNid);

            int? rc = _sellableInventoryByWarehouse[whseNid].Get(itemNid);

            if (rc == null)
                return mobileDownload.GetSellableInventory(whseNid, itemNid);

            return rc.GetValueOrDefault();
        }

        /// <summary>
        /// For the route's own warehouse the warehouse lookup is skipped, so the result is the
        /// item's CloseDateLevel. For any other warehouse, that warehouse's available close-dated
        /// count is used, and CloseDateLevel is used only when that count is null.
        /// </summary>
        public int GetSellableCloseDateInventory(int whseNid, int itemNid)
        {
            int? rc = null;

            if (whseNid != this.MobileDownload.HandheldRecord.RouteWhseNid)
                rc = this.MobileDownload.Warehouse(whseNid).GetAvailableCloseDatedInventory(itemNid);

            if (rc == null)
                return this.MobileDownload.ItemRecord(itemNid).CloseDateLevel;

            return rc.GetValueOrDefault();
        }

        public r.IPermit[] GetAllPermits()
        {
            return mobileDownload.AllPermits;
        }

        public r.ICusPermit[] GetCusPermits(int CusNid)
        {
            return mobileDownload.Customer(CusNid).CusPermits;
        }

        public void SetUploadAfterDelivery(bool flag)
        {
            _uploadAfterDelivery = flag;
        }

        public void SetUploadPresellAfterSave(bool flag)
        {
            _uploadPresellAfterSave = flag;
        }

        #region PricingLogic.IDatabaseCache Members

        /// <summary>
        /// Fills the nullable flags from the handheld record the first time either property is
        /// read. A value supplied earlier through SetUploadAfterDelivery or
        /// SetUploadPresellAfterSave is not overwritten.
        /// </summary>
        private void InitializeAutoUploadFlags()
        {
            if (_uploadAfterDelivery == null)
            {
                _uploadAfterDelivery = mobileDownload.HandheldRecord.UploadAfterDelivery;
                if (_uploadPresellAfterSave == null)
                    _uploadPresellAfterSave = mobileDownload.HandheldRecord.UploadPresellAfterSave;
            }
        }

        public bool UploadAfterDelivery
        {
            get
            {
                InitializeAutoUploadFlags();
                return _uploadAfterDelivery.Value;
            }
        }

        public bool UploadPresellAfterSave
        {
            get
            {
                InitializeAutoUploadFlags();
                return _uploadPresellAfterSave.Value;
            }
        }

        /// <summary>
        /// A PaymentTermsNid of 0 means no terms, so the delivery date itself is the due date.
        /// Credit calendar entries are passed only when the terms name a calendar; otherwise null
        /// goes to GetDueDate together with the days-to-pay and day-of-month settings.
        /// </summary>
        public sollevik.ShortDate GetDueDate(int PaymentTermsNid, sollevik.ShortDate DeliveryDate)
        {
            if (PaymentTermsNid == 0)
                return DeliveryDate;
            MobileDatabase.Download.PaymentTerms pt = mobileDownload.PaymentTerms(PaymentTermsNid);
            sollevik.CreditCalendarDueDateEntry[] dde = null;
            if (pt.CreditCalendarNid != 0)
                dde = mobileDownload.CreditCalendar(pt.CreditCalendarNid).DueDateEntries;
            return sollevik.CreditCalendarDueDateEntry.GetDueDate(pt.DaysToPay, pt.DayOfMonth, dde, DeliveryDate);
        }

        /// <summary>
        /// Returns the company nids on which sales are blocked for a pair of hold codes. A hold
        /// code blocks only when it is nonzero and its NoSellFlag is set. The three arrays are
        /// built on the first call and reused afterwards, and the UseReceivableGroups setting seen
        /// on that first call decides their contents. For example, with receivable groups in use,
        /// code 1 no-sell and code 2 equal to 0, the result is the companies in ReceivablesGroup1.
        /// </summary>
        public int[] GetNoSellCompanyNids(int holdCodeNid1, int holdCodeNid2)
        {
            bool blocked1 = (holdCodeNid1 != 0) && this.MobileDownload.HoldCode(holdCodeNid1).NoSellFlag;
            bool blocked2;
            // With receivable groups, the second hold code blocks the companies of group 2.
            // Without them, the first hold code blocks every company and the second is ignored.
            if (this.MobileDownload.HandheldRecord.UseReceivableGroups)
            {
                blocked2 = (holdCodeNid2 != 0) && this.MobileDownload.HoldCode(holdCodeNid2).NoSellFlag;

                if (_rgAllBlocked == null)
                {
                    // Groups company nids by receivables group. Indexing a lookup with a group
                    // that has no companies yields an empty sequence, so a group with no companies
                    // gets an empty array.
                    var y = this.MobileDownload.AllCompanies.Select(x => new { ReceivablesGroup = x.ReceivablesGroup, CompanyNid = x.RecNid }).ToLookup(x => x.ReceivablesGroup, x => x.CompanyNid);
                    _rgAllBlocked = this.MobileDownload.AllCompanies.Select(x => x.RecNid).ToArray();
                    _rgGroup1Blocked = y[sollevik.eReceivablesGroup.ReceivablesGroup1].ToArray();
                    _rgGroup2Blocked = y[sollevik.eReceivablesGroup.ReceivablesGroup2].ToArray();
                }
            }
            else
            {
                blocked2 = false;
                if (_rgAllBlocked == null)
                {
                    _rgAllBlocked = this.MobileDownload.AllCompanies.Select(x => x.RecNid).ToArray();
                    _rgGroup1Blocked = _rgAllBlocked;
                    _rgGroup2Blocked = _rgNoneBlocked;
                }
            }

            if (blocked1)
            {
                if (blocked2)
                    return _rgAllBlocked;
                else
                    return _rgGroup1Blocked;
            }
            else
            {
                if (blocked2)
                    return _rgGroup2Blocked;
                else
                    return _rgNoneBlocked;
            }
        }

        /// <summary>
        /// Returns true with the parsed date, or false when parsing fails or ends at
        /// DateTime.MinValue.
        /// </summary>
        public bool ConvertTextToDate(out DateTime? date, string input, int itemNid)
        {
            date = DateTime.MinValue;
            string l = input;
            // With the date-code plugin installed, the text is first read, in upper case, as a
            // label in the item's DateCodeLabelFormat. A MinValue result from that read falls
            // through to an ordinary DateTime.Parse of the original text.
            if (mobileDownload.HandheldRecord.IsDateCodePluginInstalled)
            {
                sollevik.eDateCodeLabelFormat format = (sollevik.eDateCodeLabelFormat)mobileDownload.ItemRecord(itemNid).DateCodeLabelFormat;
                date = sollevik.DateCodeLabels.LabelToDateTime(format, l.ToUpper());
                if (date != null && date.Value == DateTime.MinValue)
                {
                    try
                    {
                        date = DateTime.Parse(l);
                    }
                    catch
                    {
                        return false;
                    }
                }
            }
            else
            {
                try
                {
                    date = DateTime.Parse(l);
                }
                catch
                {
                    return false;
                }
            }
            // MinValue marks text that neither reader could turn into a real date, so the call
            // reports failure even when no exception was thrown.
            if (date != null && date.Value == DateTime.MinValue)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Deferred iterator, so the customer is not looked up until enumeration starts. A customer
        /// without the blacklist flag yields nothing, and items are otherwise taken from the
        /// customer's BlacklistedItems.
        /// </summary>
        public IEnumerable<int> GetBlacklistedAltPackFamilyNids(int cusNid)
        {
            var cus = this.MobileDownload.Customer(cusNid);
            if (!cus.IsBlackListFlagSet)
                yield break;

            foreach (int i in MobileDatabase.MobileCache.GetBlacklistedAltPackFamilyNids(cus.BlacklistedItems))
                yield return i;
        }

        #endregion PricingLogic.IDatabaseCache Members

        public bool NoRedBullSalesToOffPremiseAccounts => mobileDownload.HandheldRecord.NoRedBullSalesToOffPremiseAccounts;

        public int LiquorLicenseExpirationGracePeriod => mobileDownload.HandheldRecord.LiquorLicenseExpirationGracePeriod;

        public bool StrictLiquorLicenseEnforcement => mobileDownload.HandheldRecord.StrictLiquorLicenseEnforcement;

        public MobileFolders MobileFolders => _mobileFolders;

        public static bool UseFakeBackupCardForMobileTester { get; set; }

        /// <summary>
        /// MobileFolders.Singleton is replaced before any directory is created, and the temp folder
        /// is emptied on every call. Failures while creating the main folders propagate to the
        /// caller.
        /// </summary>
        public static void SetFolders(string NewDataFolder, string NewBackupDataFolder)
        {
            MobileFolders mf = new MobileFolders(NewDataFolder, NewBackupDataFolder);
            MobileFolders.Singleton = mf;
            CreateDirectoryIfNeeded(mf.DataFolder);
            CreateDirectoryIfNeeded(mf.PhotosFolder);
            CreateDirectoryIfNeeded(mf.DocsFolder);
            CreateDirectoryIfNeeded(mf.TempFolder);
            CreateDirectoryIfNeeded(mf.ReportsFolder);
            DeleteAllFilesInFolders(mf.TempFolder);

            // Problems with backup storage do not throw. Any exception here, including the
            // missing-parent check below, only sets IsFailedBackupStorage.
            if (mf.BackupDataFolder != null)
            {
                try
                {
                    // GetDirectoryName gives the parent of the backup data folder. That parent
                    // must already exist, because it is checked rather than created.
                    string bkdrive = System.IO.Path.GetDirectoryName(mf.BackupDataFolder);
                    if (!System.IO.Directory.Exists(bkdrive))
                        throw new Exception(String.Format("{0} does not exist", bkdrive));

                    CreateDirectoryIfNeeded(mf.BackupPhotosFolder);
                    CreateDirectoryIfNeeded(mf.BackupDocsFolder);
                }
                catch
                {
                    IsFailedBackupStorage = true;
                }
            }
        }

        public static string[] GetMobileUploadFileNames(string Folder)
        {
            return MobileFolders.GetMobileUploadFileNames(Folder);
        }

        /// <summary>
        /// Null or empty paths are ignored, so optional folders left unset by MobileFolders do not
        /// cause an error.
        /// </summary>
        public static void CreateDirectoryIfNeeded(string path)
        {
            if (String.IsNullOrEmpty(path))
                return;
            if (!System.IO.Directory.Exists(path))
                System.IO.Directory.CreateDirectory(path);
        }

        /// <summary>
        /// A truck takes precedence over a drop point, and a drop point takes precedence over the
        /// given warehouse. Zero means "not set" for the truck and the drop point.
        /// </summary>
        public int GetHostWhseNid(int WhseNid, int TrkNid, int DropPointNid)
        {
            if (TrkNid != 0)
                return GetTruckWhseNid(TrkNid);
            if (DropPointNid != 0)
                return GetDropPointWhseNid(DropPointNid);
            return WhseNid;
        }

        /// <summary>
        /// Built on first use from the handheld record's CompanyItemsBlob and then reused.
        /// GetCompanyItems itself builds a fresh instance on every call.
        /// </summary>
        private sollevik.PricingLogic.CompanyItems CompanyItems
        {
            get
            {
                if (_CompanyItems == null)
                    _CompanyItems = GetCompanyItems();
                return _CompanyItems;
            }
        }

        public r.CompanyItems GetCompanyItems()
        {
            return new r.CompanyItems(mobileDownload.HandheldRecord.CompanyItemsBlob);
        }

        /// <summary>
        /// Without the multi-company plugin every item belongs to company 1. With it, the company
        /// is resolved from the item's alt pack family within the host warehouse.
        /// </summary>
        public int GetItemCompanyNid(int HostWhseNid, int ItemNid)
        {
            if (IsMultiCompanyPluginInstalled == false)
                return 1;
            int apfnid = GetAltPackFamilyNid(ItemNid);
            int companynid = this.CompanyItems.GetCompanyNidForAltPackFamilyNid(this, HostWhseNid, apfnid);
            return companynid;
        }

        /// <summary>
        /// Passes 0 as the alt pack family, which asks CompanyItems for the warehouse-level
        /// company.
        /// </summary>
        public int GetWarehouseCompanyNid(int HostWhseNid)
        {
            if (IsMultiCompanyPluginInstalled == false)
                return 1;
            return this.CompanyItems.GetCompanyNidForAltPackFamilyNid(
                this,
                HostWhseNid,
                0);
        }

        public string GetCompanyRecName(int companyNid)
        {
            if (mobileDownload.HandheldRecord.IsMultiCompanyPluginInstalled)
                return mobileDownload.Company(companyNid).RecName;
            return "NA";
        }

        /// <summary>
        /// With the multi-company plugin, the company's own DEX communication ID is used when it is
        /// non-empty. Otherwise the handheld-wide DEXCommID is used.
        /// </summary>
        public string GetCompanyDEXCommID(int companyNid)
        {
            if (mobileDownload.HandheldRecord.IsMultiCompanyPluginInstalled)
            {
                string dexCommID = mobileDownload.Company(companyNid).DEXCommID;
                if (!String.IsNullOrEmpty(dexCommID))
                    return dexCommID;
                else
                    return mobileDownload.HandheldRecord.DEXCommID;
            }
            else
                return mobileDownload.HandheldRecord.DEXCommID;
        }

        /// <summary>
        /// Deferred query, so the item records are filtered each time the result is enumerated.
        /// </summary>
        public IEnumerable<int> GetAllNonSaleableEmpties()
        {
            return this.MobileDownload.AllItemRecords
                .Where(i => i.IsEmpty && i.CanSell == false)
                .Select(i => i.RecNid);
        }

        /// <summary>
        /// Deliveries are lines with positive QtyShipped and pickups are lines with negative
        /// QtyShipped, so a pickup total comes back negative. For example, pickup lines of -2 and
        /// -3 give -5, and zero-quantity lines never count. The result is null when the order was
        /// not downloaded or has no matching lines.
        /// </summary>
        public int? GetDownloadedQtyToDeliverOrPickup(int orderNumber, int itemNid, bool isPickup)
        {
            // The dictionary is shared with GetDownloadedVersionOfOrder and built once.
            // ToDictionary throws if two downloaded deliveries share an order number.
            if (_downloadedDeliveriesByOrderNumber == null)
                _downloadedDeliveriesByOrderNumber = DownloadedDeliveries.ToDictionary(x => x.OrderNumber);
            OrderBlob obj;
            if (!_downloadedDeliveriesByOrderNumber.TryGetValue(orderNumber, out obj))
                return null;
            OrderBlob.Line[] lines = obj.Lines.Where(x => x.ItemNid == itemNid && ((isPickup && x.QtyShipped < 0) || (!isPickup && x.QtyShipped > 0))).ToArray();
            if (lines.Any() == false)
                return null;
            int Qty = lines.Sum(x => x.QtyShipped);
            return Qty;
        }

        /// <summary>
        /// The checks run in order and the first match wins. A downloaded delivery is Delivery
        /// whatever its OrderType, in-market order type nids come next, and then a configured
        /// direct-swap type. Any order type not listed throws ArgumentException.
        /// </summary>
        public r.eOrderTypeOnMobileDevice GetOrderTypeOnMobileDevice(OrderBlob orderBlob)
        {
            if (DownloadedDeliveries.Any(x => x.OrderNumber == orderBlob.OrderNumber))
                return r.eOrderTypeOnMobileDevice.Delivery;
            if (this.MobileDownload.HandheldRecord.IsInMarketOrderType(orderBlob.OrderTypeNid))
                return r.eOrderTypeOnMobileDevice.InMarket;
            // The null check means that when no direct-swap type is configured, no order is
            // treated as a direct swap.
            if (orderBlob.OrderTypeNid == this.MobileDownload.HandheldRecord.DirectSwapOrderTypeNid && this.MobileDownload.HandheldRecord.DirectSwapOrderTypeNid != null)
                return r.eOrderTypeOnMobileDevice.DirectSwap;
            if (orderBlob.OrderType == r.eOrderType.OrderRequest)
            {
                if (orderBlob.IsHotShot)
                    return r.eOrderTypeOnMobileDevice.HotShotOrderRequest;
                else
                    return r.eOrderTypeOnMobileDevice.OrderRequest;
            }
            if (orderBlob.OrderType == r.eOrderType.FreshPresellOrder)
                return r.eOrderTypeOnMobileDevice.Presale;
            if (orderBlob.OrderType == r.eOrderType.FreshOfftruckOrder)
                return r.eOrderTypeOnMobileDevice.Offtruck;
            if (orderBlob.OrderType == r.eOrderType.OrderToPick || orderBlob.OrderType == r.eOrderType.OrderToPickAndDeliver)
                return r.eOrderTypeOnMobileDevice.Delivery;
            throw new ArgumentException(String.Format("Order #{0} OrderType={1}", orderBlob.OrderNumber, orderBlob.OrderType));
        }

        /// <summary>
        /// Same precedence as the OrderBlob overload, applied to a pricing-logic Order. The two
        /// overloads should be kept in step.
        /// </summary>
        public r.eOrderTypeOnMobileDevice GetOrderTypeOnMobileDevice(r.Order order)
        {
            if (DownloadedDeliveries.Any(x => x.OrderNumber == order.OrderNumber))
                return r.eOrderTypeOnMobileDevice.Delivery;
            if (this.MobileDownload.HandheldRecord.IsInMarketOrderType(order.OrderTypeNid))
                return r.eOrderTypeOnMobileDevice.InMarket;
            if (order.OrderTypeNid == this.MobileDownload.HandheldRecord.DirectSwapOrderTypeNid && this.MobileDownload.HandheldRecord.DirectSwapOrderTypeNid != null)
                return r.eOrderTypeOnMobileDevice.DirectSwap;
            if (order.OrderType == r.eOrderType.OrderRequest)
            {
                if (order.IsHotShot)
                    return r.eOrderTypeOnMobileDevice.HotShotOrderRequest;
                else
                    return r.eOrderTypeOnMobileDevice.OrderRequest;
            }
            if (order.OrderType == r.eOrderType.FreshPresellOrder)
                return r.eOrderTypeOnMobileDevice.Presale;
            if (order.OrderType == r.eOrderType.FreshOfftruckOrder)
                return r.eOrderTypeOnMobileDevice.Offtruck;
            if (order.OrderType == r.eOrderType.OrderToPick || order.OrderType == r.eOrderType.OrderToPickAndDeliver)
                return r.eOrderTypeOnMobileDevice.Delivery;
            throw new ArgumentException(String.Format("Order #{0} OrderType={1}", order.OrderNumber, order.OrderType));
        }

        public MobileDownload MobileDownload => mobileDownload;

        public r.OrderCalculatorCache OrderCalculatorCache => orderCalculatorCache;

        public int RouteEmpNid => mobileDownload.HandheldRecord.RouteEmpNid;

        public int HandheldEmpNid => mobileDownload.HandheldRecord.HandheldEmpNid;

        /// <summary>
        /// The server version must be at least 15.11.8.
        /// </summary>
        public bool UseDecimalsForWalkaroundParsAndRestocks => mobileDownload.HandheldRecord.EoNetServiceVersion >= new Version(15, 11, 8);

        /// <summary>
        /// The promo sections object is read from the old cache, null on the first call, and handed
        /// to the new one, so promo sections survive the rebuild. The new cache is constructed
        /// against this instance.
        /// </summary>
        public void InvalidateOrderCalculatorCache()
        {
            var promoSectionsObject = orderCalculatorCache?.GetPromoSectionsObject();
            orderCalculatorCache = null;
            orderCalculatorCache = new r.OrderCalculatorCache(this);
            orderCalculatorCache.SetPromoSectionsObject(promoSectionsObject);
        }

        public MobileUpload MobileUpload { get; private set; }

        public MobileUpload[] PriorMobileUploads
        {
            get { return priorMobileUploads; }
            private set { priorMobileUploads = value; }
        }
        public MobileEventSummary MobileEventSummary { get; private set; }

        /// <summary>
        /// Checks the whole order without a pending edit. Passing a null line means no line matches
        /// the proposed quantity.
        /// </summary>
        public bool NeedToPromptForLargeAdjustment(sollevik.PricingLogic.Order order, bool hasAuthorizedDeliveryAdjustments)
        {
            return NeedToPromptForLargeAdjustment(order, null, 0, hasAuthorizedDeliveryAdjustments);
        }

        /// <summary>
        /// Adds up only reductions below the originally shipped quantity on non-dunnage, non-empty
        /// lines with inventory impact that originally shipped more than 0. For lines that shipped
        /// 10 and 5 and are now at 7 and -2, the second is clamped to 0, giving 3 + 5 = 8. That
        /// exceeds a threshold of 6, so a prompt is needed. Increases never offset reductions.
        /// </summary>
        public bool NeedToPromptForLargeAdjustment(sollevik.PricingLogic.Order order, sollevik.PricingLogic.OrderLine orderLine, int proposedQtyShipped, bool hasAuthorizedDeliveryAdjustments)
        {
            if (hasAuthorizedDeliveryAdjustments)
                return false;
            if (!this.MobileDownload.HandheldRecord.RequireAuthorizationForDeliveryAdjustmentsAboveThreshold)
                return false;

            int pcsAdjustment = 0;

            foreach (sollevik.PricingLogic.OrderLine ol in order.OrderLines)
            {
                if (ol.HasInventoryImpact && !ol.IsDunnage && !ol.IsEmpty && ol.OriginalQtyShipped > 0)
                {
                    // For the line being edited, the proposed quantity is used in place of its
                    // stored QtyShipped, so the check can run before the edit is applied.
                    var newqty = (ol == orderLine) ? proposedQtyShipped : ol.QtyShipped;

                    if (newqty < 0)
                        newqty = 0;

                    if (newqty < ol.OriginalQtyShipped.Value)
                    {
                        int deltaPcs = ol.OriginalQtyShipped.Value - newqty;
                        pcsAdjustment += deltaPcs;
                    }
                }
            }

            if (pcsAdjustment > this.MobileDownload.HandheldRecord.DeliveryAdjustmentAuthorizationThreshold)
                return true;

            return false;
        }

        /// <summary>
        /// Starts from the order calculator cache's status and can relax two liquor-license results
        /// to OK.
        /// </summary>
        public r.AuthorizedItemStatus GetSellStatus(int cusNid, int itemNid, bool CheckLiquorLicenseAndPermitRestrictions)
        {
            r.AuthorizedItemStatus ret = orderCalculatorCache.GetSellStatus(itemNid, CheckLiquorLicenseAndPermitRestrictions);
            // A missing license is overridden when the updatable customer record holds a license
            // number other than the "Not on file" text.
            if (ret == r.AuthorizedItemStatus.MissingLiquorLicense)  // "Not authorized because license not available"
                if (UpdatableCustomerRecord.GetLiquorLicenseNumber(cusNid) != "Not on file")
                    ret = r.AuthorizedItemStatus.OK;

            // The grace period in days applies only to customers flagged with
            // HasExpirationGracePeriod. For example, with a 5-day grace, a license that expires 3
            // days before the ship date still counts as OK.
            int gp = this.MobileDownload.Customer(cusNid).HasExpirationGracePeriod ? this.MobileDownload.HandheldRecord.LiquorLicenseExpirationGracePeriod : 0;
            if (ret == r.AuthorizedItemStatus.ExpiredLiquorLicense)  // "Not authorized because COLOT in effect"
                if (UpdatableCustomerRecord.GetLiquorLicenseExpirationDate(cusNid).AddDays(gp) >= (DateTime) orderCalculatorCache.ShipDate) 
                    ret = r.AuthorizedItemStatus.OK;

            return ret;

        }

        /// <summary>
        /// The backup copy uses the primary file's name inside the backup data folder. No backup
        /// folder leaves the backup name null, and the status-setting code then skips the backup
        /// file.
        /// </summary>
        public void SetBackupMobileUploadFileName(MobileFolders mobileFolders, MobileUpload mobileUpload)
        {
            if (!String.IsNullOrEmpty(mobileFolders.BackupDataFolder))
                mobileUpload.BackupMobileUploadFileName = System.IO.Path.Combine(mobileFolders.BackupDataFolder, System.IO.Path.GetFileName(mobileUpload.PrimaryMobileUploadFileName));
            else
                mobileUpload.BackupMobileUploadFileName = null;
        }

        public MobileUpload[] AllMobileUploads { get; private set; }

        /// <summary>
        /// Only the current MobileUpload may be closed. Any other instance throws before any file
        /// is touched.
        /// </summary>
        public void CloseMobileUpload(MobileUpload mobileUpload)
        {
            if (mobileUpload != this.MobileUpload)
                throw new Exception("Closing the wrong MobileUpload");
            SetAndBackupUploadStatus(this, mobileUpload, eMobileUploadStatus.Closed);
        }

        public void FinalizeMobileUpload(MobileUpload MobileUpload)
        {
            SetAndBackupUploadStatus(this, MobileUpload, eMobileUploadStatus.Finalized);
        }

        /// <summary>
        /// The in-memory status is set first. The primary file is stamped next, and the backup file
        /// is stamped only when it has a name.
        /// </summary>
        private static void SetAndBackupUploadStatus(object sender, MobileUpload mobileUpload, eMobileUploadStatus UploadStatus)
        {
            mobileUpload.UploadStatus = UploadStatus;
            SetUploadStatus(sender, mobileUpload.PrimaryMobileUploadFileName, UploadStatus, false);
            if (!String.IsNullOrEmpty(mobileUpload.BackupMobileUploadFileName))
                SetUploadStatus(sender, mobileUpload.BackupMobileUploadFileName, UploadStatus, true);
        }

        private static void SetUploadStatus(object sender, string FileName, eMobileUploadStatus UploadStatus, bool IsBackup)
        {
            // The first two bytes of the text (after the UTF-8 byte-order mark the upload is
            // written with) are overwritten in place with "@O", "@C" or "@F" in UTF-8; the rest
            // of the file is left as is. FileMode.Open throws if the file is missing, and that
            // failure goes to ExecWithRetryEvent.
            ExecWithRetryEvent(sender, IsBackup, delegate()
            {
                using (System.IO.FileStream fs = new System.IO.FileStream(FileName, System.IO.FileMode.Open))
                {
                    byte[] bom = new byte[3];
                    // A file shorter than three bytes, or one that does not start with the UTF-8
                    // byte-order mark, is rewound so that the marker goes at offset 0.
                    if (fs.Read(bom, 0, 3) != 3 || bom[0] != 0xEF || bom[1] != 0xBB || bom[2] != 0xBF)
                        fs.Position = 0;
                    string s;
                    switch (UploadStatus)
                    {
                        case eMobileUploadStatus.Open:
                            s = "@O";
                            break;

                        case eMobileUploadStatus.Closed:
                            s = "@C";
                            break;

                        case eMobileUploadStatus.Finalized:
                            s = "@F";
                            break;

                        default:
                            // An unlisted status throws inside the delegate, before anything is
                            // written.
                            throw new ArgumentException();
                    }
                    byte[] b = System.Text.Encoding.UTF8.GetBytes(s);
                    fs.Write(b, 0, b.Length);
                }
                return;
            }
           );
        }

        public bool IsNewOrder(int orderNumber)
        {
            var order = GetDownloadedVersionOfOrder(orderNumber);
            return order == null;
        }

        // returns null if order doesn't exist on the handheld
        public OrderBlob GetDownloadedVersionOfOrder(int orderNumber)
        {
            if (_downloadedDeliveriesByOrderNumber == null)
                _downloadedDeliveriesByOrderNumber = DownloadedDeliveries.ToDictionary(x => x.OrderNumber);
            return sollevik.DictionaryExtensions.GetOrDefault(_downloadedDeliveriesByOrderNumber, orderNumber);
        }

        /// <summary>
        /// Built once from the downloaded delivery records, loading each order through the
        /// orderCalculatorCache current at that time. Deliveries are wrapped with a null blob,
        /// unlike the orders to pick.
        /// </summary>
        public OrderBlob[] DownloadedDeliveries
        {
            get
            {
                if (downloadedDeliveries == null)
                {
                    var tmp = new List<OrderBlob>();
                    foreach (MobileDatabase.Download.DownloadedDeliveryRecord ddr in mobileDownload.AllDownloadedDeliveryRecords)
                    {
                        sollevik.PricingLogic.Order o = ddr.LoadMobileOrder(this, orderCalculatorCache);
                        tmp.Add(new OrderBlob(this, o, null));
                    }
                    downloadedDeliveries = tmp.ToArray();
                }
                return downloadedDeliveries;
            }
        }

        public OrderBlob[] DownloadedOrdersToPick
        {
            get
            {
                if (downloadedOrdersToPick == null)
                {
                    var tmp = new List<OrderBlob>();
                    foreach (MobileDatabase.Download.DownloadedOrderToPick dotp in mobileDownload.AllDownloadedOrderToPicks)
                    {
                        sollevik.PricingLogic.Order o = dotp.LoadMobileOrder(this, orderCalculatorCache);
                        tmp.Add(new OrderBlob(this, o, dotp.Blob));
                    }
                    downloadedOrdersToPick = tmp.ToArray();
                }
                return downloadedOrdersToPick;
            }
        }

        /// <summary>
        /// Keeps only orders whose driver is a common carrier. Single throws when the driver nid
        /// matches no employee, or more than one. These orders are loaded separately from
        /// DownloadedOrdersToPick, so the two arrays hold different instances.
        /// </summary>
        public OrderBlob[] DownloadedOrdersThatCanBePickedAndShipped
        {
            get
            {
                if (downloadedOrdersThatCanBePickedAndShipped == null)
                {
                    var tmp = new List<OrderBlob>();
                    foreach (MobileDatabase.Download.DownloadedOrderToPick dotp in mobileDownload.AllDownloadedOrderToPicks)
                    {
                        sollevik.PricingLogic.Order o = dotp.LoadMobileOrder(this, orderCalculatorCache);
                        int ThisDrvEmpNid = o.DrvEmpNid;                    // Need to do this to enable query to execute on device
                        MobileDatabase.Download.Employee e = mobileDownload.AllEmployees.Single(ent => ent.RecNid == ThisDrvEmpNid);
                        if (e.CommonCarrierFlag)
                            tmp.Add(new OrderBlob(this, o, dotp.Blob));
                    }
                    downloadedOrdersThatCanBePickedAndShipped = tmp.ToArray();
                }
                return downloadedOrdersThatCanBePickedAndShipped;
            }
        }

        public UpdatableCustomerRecord UpdatableCustomerRecord
        {
            get
            {
                if (_UpdatableCustomerRecord == null)
                    _UpdatableCustomerRecord = new UpdatableCustomerRecord(this);
                return _UpdatableCustomerRecord;
            }
        }

        /// <summary>
        /// Later changes win. Prior uploads are scanned in array order and the current upload last,
        /// so a value changed in a prior upload and again in the current upload returns the current
        /// value. With no matching change, the downloaded value is returned.
        /// </summary>
        public string GetMobileChangeValue(MobileDatabase.Upload.MobileChange.eChange Change, int RecNid, string DownloadedValue)
        {
            string ret = DownloadedValue;

            foreach (MobileUpload pmu in PriorMobileUploads)
                foreach (MobileDatabase.Upload.MobileChange mc in pmu.MobileChanges)
                    if (mc.Change == Change)
                        if (mc.RecNid == RecNid)
                            ret = mc.Value;

            foreach (MobileDatabase.Upload.MobileChange mc in this.MobileUpload.MobileChanges)
                if (mc.Change == Change)
                    if (mc.RecNid == RecNid)
                        ret = mc.Value;

            return ret;
        }

        public UpdatableContactRecord[] GetUpdatableContactRecords(int CusNid)
        {
            var contacts = new List<UpdatableContactRecord>();
            foreach (MobileDatabase.Download.ContactRecord cr in mobileDownload.Customer(CusNid).Contacts)
                contacts.Add(new UpdatableContactRecord(this, cr));
            return contacts.ToArray();
        }

        /// <summary>
        /// Deferred iterator that yields only visible contacts. The employee is null when the
        /// contact's EmpNid is 0.
        /// </summary>
        public IEnumerable<MobileContact> GetMobileContacts(int cusNid, MobileDatabase.Download.Employee currentEmployee)
        {
            foreach (var cr in this.MobileDownload.Customer(cusNid).Contacts.Where(x => x.Visible))
            {
                MobileDatabase.Download.Employee emp = null;
                if (cr.EmpNid != 0)
                    emp = this.mobileDownload.Employee(cr.EmpNid);
                yield return new MobileContact(cr, emp);
            }
        }

        public string[] GetBarcodes(int ItemNid)
        {
            return mobileDownload.GetBarcodes(ItemNid);
        }

        public bool HasBarcode(int ItemNid)
        {
            return mobileDownload.HasBarcode(ItemNid);
        }

        public string GetBarcode(int ItemNid, string StringIfMissing)
        {
            return mobileDownload.GetBarcode(ItemNid, StringIfMissing);
        }

        /// <summary>
        /// The retail UPC is read from the item record of the item's alt pack family, not from the
        /// item itself. An ItemNid of 0 gives an empty string without a lookup, and a null UPC also
        /// gives an empty string.
        /// </summary>
        public string GetRetailUPC(int ItemNid)
        {
            if (ItemNid == 0)
                return string.Empty;
            int AltPackFamilyNid = this.MobileDownload.ItemRecord(ItemNid).AltPackFamilyNid;
            string upc = (string)this.MobileDownload.ItemRecord(AltPackFamilyNid).RetailUPC;
            return upc ?? "";
        }

        public int[] GetBarcodeItemNidsOrDefault(string barcode, bool searchSkinnyItems, int[] allAvailableItemNids)
        {
            return mobileDownload.GetBarcodeItemNids(barcode, searchSkinnyItems, allAvailableItemNids);
        }

        /// <summary>
        /// The shorter overloads pass false for searchSkinnyItems and, where not supplied, null for
        /// allAvailableItemNids.
        /// </summary>
        public int[] GetBarcodeItemNidsOrDefault(string barcode)
        {
            return GetBarcodeItemNidsOrDefault(barcode, false, null);
        }

        public int[] GetBarcodeItemNidsOrDefault(sollevik.UPC upc)
        {
            return GetBarcodeItemNidsOrDefault(upc, false, null);
        }

        public int[] GetBarcodeItemNidsOrDefault(sollevik.UPC upc, int[] allAvailableItemNids)
        {
            return GetBarcodeItemNidsOrDefault(upc, false, allAvailableItemNids);
        }
    }
}
