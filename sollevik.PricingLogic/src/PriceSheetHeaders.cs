/*
 * Caches price sheet headers by their nid, fetching in one batch only those not yet held. Callers
 * add nids with AddPriceSheetNids before reading them through the indexer or loading their items.
 * LoadNeededPriceSheetItems then has each cached header load its own items through the same
 * database cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace sollevik.PricingLogic
{
    public class PriceSheetHeaders
    {
        Dictionary<int, PriceSheetHeader> headers = new Dictionary<int,PriceSheetHeader>();

        public PriceSheetHeaders(IDatabaseCache databaseCache)
        {
            _databaseCache = databaseCache;
        }

        public PriceSheetHeader this[int priceSheetNid]
        {
            // Throws KeyNotFoundException for a nid that was never added, or that the database
            // cache did not return.
            get { return headers[priceSheetNid]; }
        }


        public void LoadNeededPriceSheetItems()
        {
            foreach (PriceSheetHeader psh in headers.Values)
                psh.LoadPriceSheetItems(_databaseCache);
        }

        IDatabaseCache _databaseCache { get; set; }

        /// <summary>
        /// Makes at most one GetPriceSheetHeaders call, and none when every nid is already cached.
        /// Headers returned are stored under their own PriceSheetNid, which overwrites any
        /// duplicate.
        /// </summary>
        public void AddPriceSheetNids(ICollection<int> priceSheetNids)
        {
            List<int> priceSheetNidsMissing = new List<int>(priceSheetNids.Count);
            foreach (int i in priceSheetNids)
            {
                if (!headers.ContainsKey(i))
                    priceSheetNidsMissing.Add(i);
            }
            if (priceSheetNidsMissing.Count > 0)
            {
                foreach (PriceSheetHeader header in _databaseCache.GetPriceSheetHeaders(priceSheetNidsMissing))
                    headers[header.PriceSheetNid] = header;
            }
        }

        internal IEnumerable<PriceSheetHeader> GetPriceSheetHeaders(List<int> priceSheetNids)
        {
            return headers.Values;
        }
    }
}
