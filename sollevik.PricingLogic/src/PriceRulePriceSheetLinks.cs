/*
 * Loads the price-rule price sheet links for one pricing parent from a given earliest ship date.
 * It keeps the parent number and date so CustomerPrices can tell when they no longer match and
 * rebuild. A parent of zero gets an empty list without a database call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace sollevik.PricingLogic
{
    class PriceRulePriceSheetLinks
    {
        int cusNid;
        ShortDate earliestShipDate;
        List<PriceSheetLink> priceSheetLinks;
        public int CusNid { get { return cusNid; } }
        public ShortDate EarliestShipDate { get { return earliestShipDate; } }
        public List<PriceSheetLink> Links { get { return this.priceSheetLinks; } }
        public PriceRulePriceSheetLinks(int cusNid, ShortDate earliestShipDate, IDatabaseCache databaseCache)
        {
            this.cusNid = cusNid;
            this.earliestShipDate = earliestShipDate;
            if (cusNid == 0)
            {
                priceSheetLinks = new List<PriceSheetLink>();
                return;
            }
            priceSheetLinks = databaseCache.GetPriceRulePriceSheetLinks(cusNid, earliestShipDate);
        }
        public List<int> GetPriceSheetNids()
        {
            // The same PriceSheetNid may appear more than once!
            List<int> result = new List<int>(priceSheetLinks.Count);
            // One entry per link, in link order; CustomerPrices removes repeats by merging these
            // into a HashSet.
            foreach (var link in this.Links)
                result.Add(link.PriceSheetNid);
            return result;
        }
    }
}
