/*
 * A complaint code record carrying only the fields that its PlusOptionRecord base reads.
 */
using sollevik;

namespace MobileDatabase.Download {
    public class ComplaintCode : PlusOptionRecord {
        internal ComplaintCode() {
        }

        internal ComplaintCode(FieldScanner rr) : base(rr) {
        }
    }
}
