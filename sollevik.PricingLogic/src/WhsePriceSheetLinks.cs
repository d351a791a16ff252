/*
 * Holds one warehouse's price-sheet links as of an earliest ship date. They are loaded once from
 * the database cache when the object is built. GetPriceSheetNids projects them to price-sheet IDs.
 */
using System.Collections.Generic;

namespace sollevik.PricingLogic
{
    // WhsePriceSheetLinks class caches whsPriceSheetLinks record set
    internal class WhsePriceSheetLinks
    {
        public int WhseNid
        {
            get
            {
                return whseNid;
            }
        }
        public ShortDate EarliestShipDate
        {
            get
            {
                return earliestShipDate;
            }
        }

        // backing field for the Links (defined below)
        private List<PriceSheetLink> priceSheetLinks;

        /// <summary>
        /// Returns the stored list itself, so changes made through it alter what GetPriceSheetNids
        /// returns.
        /// </summary>
        public List<PriceSheetLink> Links
        {
            get 
            { 
                return priceSheetLinks;
            }
        }

        private int whseNid;
        private ShortDate earliestShipDate;
        

        public WhsePriceSheetLinks(int whseNid, ShortDate earliestShipDate, IDatabaseCache databaseCache)
        {
            this.whseNid = whseNid;
            this.earliestShipDate = earliestShipDate;
            // Loaded only here. Later changes in the database cache are not seen by this instance.
            priceSheetLinks = databaseCache.GetWarehousePriceSheetLinks(whseNid, earliestShipDate);
        }

        /// <summary>
        /// Keeps the links' order and any duplicate IDs. An empty link list gives an empty result.
        /// </summary>
        public List<int> GetPriceSheetNids()
        {
            var psNidList = new List<int>(priceSheetLinks.Count);
            foreach (PriceSheetLink link in Links)
            {
                psNidList.Add(link.PriceSheetNid);
            }

            return psNidList;
        }
    }
}
