/*
 * A geographic area record with only the fields its base record reads.
 */
using sollevik;

namespace MobileDatabase.Download {
    public class GeographicArea : PlusOptionRecord {

        public GeographicArea() { }

        internal GeographicArea(FieldScanner rr)
             : base(rr) {
        }
    }
}
