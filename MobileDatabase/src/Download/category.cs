/*
 * Category adds nothing to PlusOptionRecord; both constructors simply defer to the base.
 */
using MobileDatabase.Download;

namespace MobileDatabase.Download
{
    public class Category : PlusOptionRecord
    {
        public Category()
            : base()
        {
        }

        internal Category(FieldScanner rr) : base(rr)
        {
        }
    }
}
