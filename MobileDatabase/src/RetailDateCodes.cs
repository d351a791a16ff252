/*
 * Gathers the retail date codes for one customer, keyed by item nid so each item holds at most one
 * entry. The constructor first seeds the map from the customer's downloaded date codes. It then
 * overlays codes recorded for that customer in every mobile upload, each replacing any earlier
 * entry for the same item. Entries are stored as a compact struct without customer or item nids.
 * RetailDateCode objects are rebuilt from the owning CusNid and the dictionary key whenever they
 * are read.
 */
using System.Collections.Generic;
using System.Linq;
using sollevik;
using sollevik.PricingLogic;
using MobileDatabase.Download;
using MobileDatabase.Upload;

namespace MobileDatabase
{
    public class RetailDateCode
    {
        public int CusNid { get; set; }
        public int ItemNid { get; set; }
        public ShortDate DateCode { get; set; }
        public int Qty { get; set; }

        public int EmpNid { get; set; }
        public System.DateTime RecordedDate { get; set; }

        public bool HasDateCode
        {
            // True unless DateCode equals the NO_RETAILDATECODE sentinel.
            get { return DateCode != ItemRetailDatecode.NO_RETAILDATECODE; }
        }

        public bool HasQty
        {
            // A quantity of -1 is the sentinel for no quantity; a quantity of 0 still counts as
            // one.
            get { return Qty != -1; }
        }

        public RetailDateCode()
        {
            CusNid = 0;
            ItemNid = 0;
            DateCode = ShortDate.MinValue;
            Qty = 0;
            EmpNid = 0;
            RecordedDate = System.DateTime.MinValue;
        }

        public RetailDateCode(int cusNid, int itemNid, ShortDate dateCode, int qty, int empNid, System.DateTime recordedDate)
        {
            CusNid = cusNid;
            ItemNid = itemNid;
            DateCode = dateCode;
            Qty = qty;
            EmpNid = empNid;
            RecordedDate = recordedDate;
        }
    }

    public class RetailDateCodes
    {
        /// <summary>
        /// Keyed by item nid, with the customer fixed by CusNid, so the stored values omit both
        /// ids.
        /// </summary>
        private readonly Dictionary<int, RetailDateCodeLite> _itemRetailDateCodes = new Dictionary<int, RetailDateCodeLite>();

        public int CusNid { get; private set; }

        public IEnumerable<RetailDateCode> GetAllRetailDateCodesForCustomer()
        { 
            // Select is deferred, so new RetailDateCode objects are built on each enumeration, and
            // changing the dictionary during an enumeration throws.
            return _itemRetailDateCodes.Select(pair => GetFullVersion(pair.Key, pair.Value));
        }

        public RetailDateCodes(MobileCache mobileCache, Customer customer)
        {
            CusNid = customer.RecNid;

            foreach (ItemRetailDatecode itemRetailDatecode in customer.GetCustomerSpecificRetailDatecodes())
            {
                RetailDateCodeLite retailDateCodeLite = new RetailDateCodeLite
                                                            {
                                                                DateCode = itemRetailDatecode.DateCode,
                                                                Qty = itemRetailDatecode.Qty,
                                                                RecordedDate = itemRetailDatecode.RecordedDate,
                                                                EmpNid = itemRetailDatecode.EmpNid
                                                            };
                _itemRetailDateCodes[itemRetailDatecode.ItemNid] = retailDateCodeLite;
            }

            // Uploads are applied after the downloaded codes, in the order AllMobileUploads yields
            // them, so the last upload that records an item wins.
            foreach (MobileUpload mobileUpload in mobileCache.AllMobileUploads)
            {
                foreach (RetailDateCode retailDateCode in mobileUpload.RecordedRetailDateCodes)
                {
                    if (retailDateCode.CusNid == CusNid)
                    {
                        AddOrReplace(retailDateCode);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for an item with no entry. Otherwise it returns a newly built object, so
        /// edits to it do not reach the store until passed to AddOrReplace.
        /// </summary>
        public RetailDateCode GetRetailDateCode(int itemNid)
        {
            bool contains = _itemRetailDateCodes.ContainsKey(itemNid);
            if (!contains)
            {
                return null;
            }
            var retailDateCodeLite = _itemRetailDateCodes[itemNid];
            RetailDateCode fullVersion = GetFullVersion(itemNid, retailDateCodeLite);
            return fullVersion;
        }
        
        public void AddOrReplace(RetailDateCode retailDateCode)
        {
            var lite = GetLiteVersion(retailDateCode);
            _itemRetailDateCodes[retailDateCode.ItemNid] = lite;
        }

        private RetailDateCodeLite GetLiteVersion(RetailDateCode full)
        {
            // Rejects another customer's code, because the stored value no longer carries a
            // customer nid to tell them apart.
            if (full.CusNid != CusNid)
            {
                throw new System.ArgumentException("Customers don't match", "retailDateCode");
            }
            RetailDateCodeLite retailDateCodeLite = new RetailDateCodeLite
            {
                DateCode = full.DateCode,
                RecordedDate = full.RecordedDate,
                EmpNid = full.EmpNid,
                Qty = full.Qty
            };
            return retailDateCodeLite;
        }

        private RetailDateCode GetFullVersion(int itemNid, RetailDateCodeLite lite)
        {
            RetailDateCode retailDateCode = new RetailDateCode(CusNid, itemNid, lite.DateCode, lite.Qty, lite.EmpNid, lite.RecordedDate);
            return retailDateCode;
        }

        private struct RetailDateCodeLite
        {
            public int Qty;
            public int EmpNid;
            public ShortDate DateCode;
            public System.DateTime RecordedDate;
        }
    }
}
