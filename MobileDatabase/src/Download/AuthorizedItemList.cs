/*
 * Holds a downloaded record with a count and a byte blob of item nids, and turns that blob into
 * integers only when it is enumerated.
 */
using System;
using System.Collections.Generic;
using sollevik;

namespace MobileDatabase.Download
{
    public class AuthorizedItemList : PlusOptionRecord
    {
        int nItems;
        IEnumerable<byte> itemNidBlob;

        public AuthorizedItemList()
            : base()
        {
        }

        /// <summary>
        /// Parses ASCII digits separated by commas. A nid is yielded at each comma and at the end,
        /// and zero values are skipped, so "12,,0,7" yields 12 and then 7. A null blob yields
        /// nothing. Any other byte throws, but only when enumeration reaches it, after earlier nids
        /// have already been yielded.
        /// </summary>
        public IEnumerable<int> GetItemNids()
        {
            int ItemNid = 0;

            if (itemNidBlob != null)
            {
                foreach (byte b in itemNidBlob)
                {
                    if (b >= (byte)'0' && b <= (byte)'9')
                    {
                        ItemNid = (ItemNid * 10) + (b - (byte)'0');
                    }
                    else if (b == (byte)',')
                    {
                        if (ItemNid != 0)
                        {
                            yield return ItemNid;
                            ItemNid = 0;
                        }
                    }
                    else
                        throw new Exception("Bad ItemNidBlob");
                }

                if (ItemNid != 0)
                {
                    yield return ItemNid;
                    ItemNid = 0;
                }
            }
        }

        internal AuthorizedItemList(FieldScanner rr)
            : base(rr)
        {
            nItems = rr.FetchInt();
            itemNidBlob = rr.FetchNullableByteArray();
        }
    }
}
