/*
 * A web link record tying a URL to an item, brand, customer or chain. It also holds an audience,
 * an optional date range, and customer and item rule blobs, all read after the base record's
 * fields.
 */
using System;

using sollevik;

namespace MobileDatabase.Download {
    public class WebLink : PlusOptionRecord {
        public int WebLinkNid { get { return RecNid; } }
        public string Description { get { return RecName; } }

        public eWebLinkRecordType WebLinkRecordType {
            get {
                // Checks the nids in a fixed priority: item, brand, customer, chain. A link with
                // both an item nid and a chain nid therefore reports Item, and the getter throws
                // when none is positive.
                if (ItemNid > 0)
                    return eWebLinkRecordType.Item;
                if (BrandNid > 0)
                    return eWebLinkRecordType.Brand;
                if (CustomerNid > 0)
                    return eWebLinkRecordType.Customer;
                if (ChainNid > 0)
                    return eWebLinkRecordType.Chain;
                throw new ArgumentNullException("One of the record nids must have a value");
            }
        }

        public int ItemNid { get; private set; }
        public int BrandNid { get; private set; }
        public int CustomerNid { get; private set; }
        public int ChainNid { get; private set; }
        public string WebURL { get; private set; }

        public int WebLinkAudienceNid { get; private set; }

        public DateTime? FromDate { get; private set; }
        public DateTime? ThruDate { get; private set; }

        /// <summary>
        /// Unlike the other properties, these two can be reassigned after construction.
        /// </summary>
        public string CustomerRuleNidBlob { get; set; }
        public string ItemRuleNidBlob { get; set; }

        public WebLink() {
        }

        internal WebLink(FieldScanner rr)
            : base(rr) {
            // Fields are fetched in the download's fixed order.
            ItemNid = rr.FetchInt();
            BrandNid = rr.FetchInt();
            CustomerNid = rr.FetchInt();
            ChainNid = rr.FetchInt();
            WebURL = rr.FetchField();
            WebLinkAudienceNid = rr.FetchInt();
            FromDate = rr.FetchNullableDateTime();
            ThruDate = rr.FetchNullableDateTime();
            CustomerRuleNidBlob = rr.FetchBigString();
            ItemRuleNidBlob = rr.FetchBigString();
        }

    }
}
