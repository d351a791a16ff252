/*
 * A targeting rule that pairs customer nids with product nids over an optional date range. Its
 * fields are read after those of the base record.
 */
using System;
using System.Linq;
using MobileDatabase.Upload;
using sollevik;

namespace MobileDatabase.Download {
    public class CustomerProductTargetingRule : PlusOptionRecord {
        public string Description { get; private set; }

        public ShortDate? FromDate { get; private set; }

        public ShortDate? ThruDate { get; private set; }

        public int[] TargetCustomers { get; private set; }

        public int[] TargetProducts { get; private set; }

        public bool IgnoreDidBuy { get; private set; }

        public bool IgnorePresellProductSet { get; private set; }

        public CustomerProductTargetingRule() {
        }

        internal CustomerProductTargetingRule(FieldScanner rr) :
            base(rr) {
            // The fetch order must match the download layout; the item list comes before the
            // customer list.
            Description = rr.FetchNullableString();
            FromDate = rr.FetchNullableShortDate();
            ThruDate = rr.FetchNullableShortDate();
            var tpItemNids = rr.FetchNullableString();
            var tcCusNids = rr.FetchNullableString();
            // A null list gives an empty array. Otherwise the entries are comma-separated nids,
            // and int.Parse throws on any piece that is empty or not a number, such as the last
            // piece of "1,2,".
            if (tpItemNids == null)
                TargetProducts = new int[0];
            else {
                var itemNids = tpItemNids.Split(',');
                TargetProducts = (from x in itemNids select int.Parse(x)).ToArray();
            }
            if (tcCusNids == null)
                TargetCustomers = new int[0];
            else {
                var cusNids = tcCusNids.Split(',');
                TargetCustomers = (from x in cusNids select int.Parse(x)).ToArray();
            }
            IgnoreDidBuy = rr.FetchBool();
            IgnorePresellProductSet = rr.FetchBool();
        }
    }
}
