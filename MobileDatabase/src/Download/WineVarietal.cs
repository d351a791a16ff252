/*
 * A wine varietal record with only the fields its base record reads.
 */
using sollevik;

namespace MobileDatabase.Download {
    public class WineVarietal : PlusOptionRecord {
        public WineVarietal() {
        }

        internal WineVarietal(FieldScanner rr)
            : base(rr) {
        }
    }
}
