using sollevik;
using sollevik.PricingLogic;
using sollevik.VendLib;
using MobileDatabase.Download;
using MobileDatabase.Upload;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MobileDatabase {
    public partial class MobileCache: IDatabaseCache {
        /// <summary>
        /// Stays 0 until SetLoggedInEmpNid is called.
        /// </summary>
        private int _loggedInEmpNid = 0;

        public static MobileCache Singleton { get; private set; }
        public static void SetSingleton( MobileCache mobileCache ) {
            Singleton = mobileCache;
        }

        public eoTouchApp App { get; set; }

        public bool IsScratchpadActive { get; set; }

        public int LoggedInEmpNid { get { return _loggedInEmpNid; } }
        /// <summary>
        /// The event summary is updated here too, so setting the field alone would leave
        /// MobileEventSummary tagging events with the previous employee.
        /// </summary>
        public void SetLoggedInEmpNid(int loggedInEmpNid) {
            _loggedInEmpNid = loggedInEmpNid;
            MobileEventSummary.SetLoggedInEmpNid(_loggedInEmpNid);
        }

        public String RutherfordDatabaseNumber { get { return mobileDownload.HandheldRecord.RutherfordDatabaseNumber; } }

        public static event EventHandler<MobileCacheErrorEventArgs> ErrorHandler;

        public static Exception FailedPrimaryStorageException { get; private set; }
        /// <summary>
        /// Primary storage counts as failed only while an exception is recorded in
        /// FailedPrimaryStorageException.
        /// </summary>
        public static Boolean IsFailedPrimaryStorage { get { return FailedPrimaryStorageException != null; } }
        public static Boolean IsFailedBackupStorage { get; set; }

        public bool IsQtyVendedBasedOnFills { get { return mobileDownload.HandheldRecord.IsQtyVendedBasedOnFills; } }

        /// <summary>
        /// Zero means not yet computed, so the year is read from the sync timestamp once and later
        /// changes to the handheld record are not reflected.
        /// </summary>
        public int ThisYear {
            get {
                if (_thisYear == 0) {
                    _thisYear = mobileDownload.HandheldRecord.SyncTimestamp.Year;
                }
                return _thisYear;
            }
        }

        public int ThisMonth {
            get {
                if (_thisMonth == 0) {
                    _thisMonth = mobileDownload.HandheldRecord.SyncTimestamp.Month;
                }
                return _thisMonth;
            }
        }

        int _thisYear;
        int _thisMonth;

        TodoEntries __todoEntriesForDate;
        ShortDate __todoEntryDate;
        TodoEntries _todoEntriesForDate {
            get {
                if (__todoEntryDate == ShortDate.MinValue) {
                    __todoEntryDate = SyncDate;
                }
                if (__todoEntriesForDate == null || __todoEntryDate != __todoEntriesForDate.Date) {
                    __todoEntriesForDate = new TodoEntries(this, __todoEntryDate);
                }
                return __todoEntriesForDate;
            }
        }

        public ShortDate SyncDate {
            get {
                return (ShortDate)mobileDownload.HandheldRecord.SyncTimestamp;
            }
        }

        UploadabilityInfo _uploadabilityInfo;
        /// <summary>
        /// The merchandiser and delivery flags are fixed from App at first read. If App changes
        /// afterwards, InvalidateUploadabilityInfo must be called, or the old flags stay in effect.
        /// </summary>
        public UploadabilityInfo UploadabilityInfo {
            get {
                if ( _uploadabilityInfo == null) {
                    _uploadabilityInfo = new UploadabilityInfo( this, App == eoTouchApp.Merchandiser, App == eoTouchApp.Delivery );
                }
                return _uploadabilityInfo;
            }
        }

        public void InvalidateUploadabilityInfo() {
            _uploadabilityInfo = null;
        }

        /// <summary>
        /// Each list is mapped through Disambiguate into a new array before upload; the parameter
        /// is reassigned, not the caller's array.
        /// </summary>
        public void AddOrReplaceRetailerLists( params sollevik.RetailerList[] retailLists ) {
            retailLists = ( retailLists.Select( list => Disambiguate( list ) ).ToArray() );
            MobileUpload.AddOrReplaceRetailerLists( retailLists );
        }

        /// <summary>
        /// The list type is looked up by its nid so its category can decide whether the list counts
        /// as a countable office list.
        /// </summary>
        public bool RetailerListIsCountableOfficeList( sollevik.RetailerList list ) {
            var type = MobileDownload.RetailerListType( list.RetailerListTypeNid );
            var isCcount = list.IsCountableOfficeList( type.RetailerListCategory );
            return isCcount;
        }

        public string ClockIn() {
            // True marks the record as a clock-in; the string returned is whatever
            // SaveNewClockInRecord returns.
            return ClockInRecord.SaveNewClockInRecord( new ClockInRecord( this, true ) );
        }
        public bool IsClockedIn() {
            // A last record from another database number or employee makes this false, and
            // IsClockedOut is false as well, so both checks can be false at once.
            var record = ClockInRecord.GetLastClockInRecord();
            return record != null && 
                record.MiretoDatabaseNumber == mobileDownload.HandheldRecord.RutherfordDatabaseNumber &&
                record.HandheldEmpNid == mobileDownload.HandheldRecord.HandheldEmpNid &&
                record.IsClockIn;
        }

        public bool IsClockedOut() {
            var record = ClockInRecord.GetLastClockInRecord();
            return record != null &&
                record.MiretoDatabaseNumber == mobileDownload.HandheldRecord.RutherfordDatabaseNumber &&
                record.HandheldEmpNid == mobileDownload.HandheldRecord.HandheldEmpNid &&
                !record.IsClockIn;
        }

        public string ClockOut() {
            return ClockInRecord.SaveNewClockInRecord( new ClockInRecord( this, false ) );
        }

        readonly MobileFolders _mobileFolders;

        sollevik.PricingLogic.CompanyItems _CompanyItems;
        readonly MobileDownload mobileDownload;
        sollevik.PricingLogic.OrderCalculatorCache orderCalculatorCache;

        OrderBlob[] downloadedDeliveries;
        Dictionary<int, OrderBlob> _downloadedDeliveriesByOrderNumber;
        OrderBlob[] downloadedOrdersToPick;
        OrderBlob[] downloadedOrdersThatCanBePickedAndShipped;
        UpdatableCustomerRecord _UpdatableCustomerRecord;
        public static bool HHSim = false;

        /// <summary>
        /// A preorder loaded from the driver preorders file takes priority; when that is null, the
        /// handheld record's value is used.
        /// </summary>
        public string DriverPreorder { get { return _driverPreorderFromDriverPreordersFile ?? MobileDownload.HandheldRecord.DriverPreorder; } }

        GoalProgress _cachedGoalProgress;

        ILookup<int, Equipment> _CachedVendingMachinesByCusNid;

        string _ErrorMessage;

        string _driverPreorderFromDriverPreordersFile;

        bool? _uploadAfterDelivery;
        bool? _uploadPresellAfterSave;
        int[] _rgAllBlocked;
        int[] _rgGroup1Blocked;
        int[] _rgGroup2Blocked;

        public void UpdateSellableInventory( string sellableInventoryBlob ) {
            // Inventory is keyed by WhseNid, and ToDictionary throws if two entries share a
            // warehouse.
            _sellableInventoryByWarehouse = MobileSellableInventory.LoadFromService( this, sellableInventoryBlob ).ToDictionary( x => x.WhseNid );
        }

        public DateTime TimeOfLastInventoryRefresh {
            get {
                // The inventory file's write time marks the last refresh; with no file, the sync
                // timestamp stands in.
                if ( File.Exists( _mobileFolders.SellableInventoryFileName ) ) {
                    return File.GetLastWriteTime( _mobileFolders.SellableInventoryFileName );
                }
                return mobileDownload.HandheldRecord.SyncTimestamp;
            }
        }

        public static MobileDevice MobileDevice {
            get {
                return _mobileDevice;
            }
            set {
                _mobileDevice = value;
            }
        }
    }
}
