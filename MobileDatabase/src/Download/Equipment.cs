/*
 * Reads an equipment record from the download and unpacks its vend inventory blob into setup
 * lines, service skip dates, brand, change fund and lock key. The constructor fetches fields in
 * the download's fixed order. It decodes the blob last, because deciding whether vend setup is
 * needed depends on the customer nid.
 */
using System;

using sollevik;
using sollevik.VendLib;
using System.Linq;


namespace MobileDatabase.Download {
    public class Equipment : PlusOptionRecord {
        private readonly byte[] _dexData;

        public Equipment() {
        }

        public int ManfNid { get; private set; }
        public int EquipModelNid { get; private set; }
        public int EquipTypeNid { get; private set; }
        public string MiscInfo { get; private set; }
        public string VendInventoryBlob { get; private set; }
        public int VendPlanogramNid { get; private set; }
        public ShortDate PlanogramFromDate { get; private set; }
        public ShortDate PlanogramThruDate { get; private set; }
        public bool IsVendingMachine { get; private set; }
        public Money2 ChangeFund { get; private set; }
        public string LockKeyNumber { get; private set; }
        public int EquipNid { get { return base.RecNid; } }

        public int CusNid { get; private set; }
        public string Placement { get; private set; }
        public bool IsLegacyPlacement { get; private set; }
        public VendSetupLine[] VendSetupLines { get; private set; }
        public VendSetupLine[] VendSetupLinesWithNoColumnIds { get; private set; }
        public bool NeedsVendSetup { get; private set; }
        public ShortDate[] VendServiceSkipDates { get; private set; }
        public ShortDate LastFillDate { get; private set; }
        public int FillFrequency { get; private set; }
        /// <summary>
        /// Null when no DEX bytes are held; otherwise FieldScanner turns the bytes into a string.
        /// </summary>
        public string DEXData { get { return (_dexData == null) ? null : FieldScanner.GetStringFromNullableUtf8Bytes(_dexData); } }
        public bool IsUnderReview { get; private set; }
        public int? BrandNid { get; private set; }

        internal Equipment(FieldScanner rr)
            : base(rr) {
            ManfNid = rr.FetchInt();
            EquipModelNid = rr.FetchInt();
            EquipTypeNid = rr.FetchInt();
            Placement = rr.FetchField();
            MiscInfo = rr.FetchField();
            VendInventoryBlob = rr.FetchBigString();
            VendPlanogramNid = rr.FetchInt();
            PlanogramFromDate = rr.FetchShortDate();
            PlanogramThruDate = rr.FetchShortDate();

            // The stored value is in seconds and is converted to a date by
            // Misc.ConvertDtSecsToShortDate.
            LastFillDate = Misc.ConvertDtSecsToShortDate(rr.FetchInt());
            FillFrequency = rr.FetchInt();
            IsUnderReview = rr.FetchBool();
            // CusNid must stay the last field read, because DecodeVendInventoryBlob uses it.
            IsVendingMachine = rr.FetchBool();
            CusNid = rr.FetchInt();

            // Grab what we need from the Vend Inventory Blob, once CusNid is read
            DecodeVendInventoryBlob();
        }

        private void DecodeVendInventoryBlob() {
            var vsmInventory = sollevik.VendLib.VSMInventory.FromBlob(VendInventoryBlob);
            // When FromBlob returns null, each derived property gets an empty or neutral value, so
            // the three arrays are never null.
            if (vsmInventory == null) {
                VendSetupLines = new sollevik.VendLib.VendSetupLine[0];
                VendSetupLinesWithNoColumnIds = new sollevik.VendLib.VendSetupLine[0];
                VendServiceSkipDates = new ShortDate[0];
                NeedsVendSetup = false;
                BrandNid = null;
                ChangeFund = Money2.Zero;
                LockKeyNumber = "";
                return;
            }

            // column records needing vend setup
            VendSetupLines = vsmInventory.VendSetupLines;

            // Lines without a column id go here only if they name an item. Lines with neither a
            // column id nor an item end up in neither array.
            VendSetupLinesWithNoColumnIds = vsmInventory.VendSetupLines.Where(x => string.IsNullOrEmpty(x.ColumnID) && x.ItemNid != 0).ToArray();

            // From here on, VendSetupLines holds only lines that have a column id.
            VendSetupLines = VendSetupLines.Where(x => !string.IsNullOrEmpty(x.ColumnID)).ToArray();

            // Only transfers flagged to skip the next service are used, each reduced to its date
            // part.
            DateTime[] skipDates = (from x in vsmInventory.EquipmentTransferEntries where x.SkipServiceNext select x.TransferDate).ToArray();
            VendServiceSkipDates = skipDates.Select(x => (ShortDate)x.Date).ToArray();

            // has column records needing vend setup
            NeedsVendSetup = (VendSetupLines.Length > 0 && Misc.IsCustomerNidInString(VendInventoryBlob, CusNid));

            // A BrandNid of -1 in the inventory means no brand and becomes null.
            BrandNid = vsmInventory.BrandNid == -1 ? (int?)null : vsmInventory.BrandNid;
            ChangeFund = vsmInventory.ChangeFund;
            LockKeyNumber = vsmInventory.LockKeyNumber;

           
        }

    }
}
