/*
 * Bar code download record: the base fields read by PlusOptionRecord, followed by the ItemNid it
 * belongs to.
 */
namespace MobileDatabase.Download {
    class BarCodeRecord : PlusOptionRecord {
        public BarCodeRecord() {
        }
        int itemNid;
        public int ItemNid {
            get { return itemNid; }
        }

        internal BarCodeRecord(FieldScanner rr)
            : base(rr) {
            this.itemNid = rr.FetchInt();
        }
    }
}
