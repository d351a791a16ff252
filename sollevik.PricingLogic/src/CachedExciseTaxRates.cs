/*
 * Loads every excise tax rate from the database cache into a dictionary keyed by tax class.
 * Lookups of unknown classes fall back to a zero rate stored under key 0.
 */
using System.Collections.Generic;
using System.Linq;

namespace sollevik.PricingLogic
{
    class CachedExciseTaxRates
    {
        public ExciseTaxRate this[int xTaxClassNid]
        {
            get
            {
                return ExciseTaxRates.ContainsKey(xTaxClassNid) ? ExciseTaxRates[xTaxClassNid] : ExciseTaxRates[0];
            }
        }


        private Dictionary<int, ExciseTaxRate> ExciseTaxRates = new Dictionary<int, ExciseTaxRate>();

        public CachedExciseTaxRates(IDatabaseCache databaseCache)
        {
            // ToDictionary throws if two rates share the same XTaxClassNid.
            ExciseTaxRates = databaseCache.GetExciseTaxRates().ToDictionary(x => x.XTaxClassNid);
            // This overwrites any loaded entry for class 0, so the indexer's fallback always
            // returns the zero rate.
            ExciseTaxRates[0] = ExciseTaxRate.Zero;
        }
    }
}
