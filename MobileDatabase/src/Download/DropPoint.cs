/*
 * A drop point record that adds a warehouse nid, read after the fields of its base record.
 */
using sollevik;

namespace MobileDatabase.Download {
    public class DropPoint : PlusOptionRecord {
        public DropPoint() {
        }

        public int WhseNid { get; private set; }

        internal DropPoint(FieldScanner rr)
           : base(rr) {
            WhseNid = rr.FetchInt();
        }
    }
}
