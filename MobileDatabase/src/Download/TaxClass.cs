/*
 * Tax class download record that carries only the shared base fields.
 */
using sollevik;

namespace MobileDatabase.Download {
  public class TaxClass : PlusOptionRecord {
    public TaxClass() {
    }

    internal TaxClass(FieldScanner rr)
      : base(rr) {
    }
  }
}
