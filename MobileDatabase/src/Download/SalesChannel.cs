/*
 * Reads a sales channel record from the scanner: the base record fields, then a nullable
 * blacklisted-items string.
 */
using sollevik;

namespace MobileDatabase.Download
{
    public
    class SalesChannel : PlusOptionRecord
    {
        public
        SalesChannel()
        {
        }

        public string BlacklistedItems { get; set; }

        internal
        SalesChannel(FieldScanner rr)
            : base(rr)
        {
            BlacklistedItems = rr.FetchNullableString();
        }
    }
}
