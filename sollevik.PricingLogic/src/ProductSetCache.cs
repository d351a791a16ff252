/*
 * Memoizes product-set alt-pack family sets by product-set ID. The first request for an ID loads
 * its set from the database cache, and later requests reuse that result. Membership checks go
 * through the same lookup.
 */
using System.Collections.Generic;

namespace sollevik.PricingLogic
{

    public class ProductSetCache
    {
        /// <summary>
        /// Keyed only by ProductSetNid.
        /// </summary>
        private IDictionary<int, RecNidSet> AltPackFamilyNidSets;

        public ProductSetCache()
        {
            AltPackFamilyNidSets = new Dictionary<int, RecNidSet>();
        }

        public RecNidSet GetProductSetAltPackFamilyNidSet(IDatabaseCache databaseCache, int ProductSetNid)
        {
            return GetCompanysProductSetAltPackFamilyNidSet(databaseCache, ProductSetNid, false);
        }

        /// <summary>
        /// IsLoadingCompanyItems affects only the first load for a given ID. Later calls return the
        /// cached set whatever flag they pass.
        /// </summary>
        public RecNidSet GetCompanysProductSetAltPackFamilyNidSet(IDatabaseCache databaseCache, int ProductSetNid, bool IsLoadingCompanyItems)
        {
            RecNidSet retval;

            if (!AltPackFamilyNidSets.TryGetValue(ProductSetNid, out retval))
            {
                AltPackFamilyNidSets[ProductSetNid] = retval = databaseCache.GetProductSetAltPackFamilyNidSet(ProductSetNid, IsLoadingCompanyItems);
            }

            return retval;
        }

        public bool ProductSetContainsAltPackFamilyNid(IDatabaseCache databaseCache, int ProductSetNid, int AltPackFamilyNid)
        {
            return ProductSetContainsAltPackFamilyNid(databaseCache, ProductSetNid, AltPackFamilyNid, false);
        }

        public bool ProductSetContainsAltPackFamilyNid(IDatabaseCache databaseCache, int ProductSetNid, int AltPackFamilyNid, bool IsLoadingCompanyItems)
        {
            return GetCompanysProductSetAltPackFamilyNidSet(databaseCache, ProductSetNid, IsLoadingCompanyItems).Contains(AltPackFamilyNid);
        }
    }
}
