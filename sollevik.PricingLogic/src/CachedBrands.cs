/*
 * Caches brand records by nid for the lifetime of the instance, asking the database cache only on
 * the first lookup of each nid. Brand 0 gets a locally built record instead of a database lookup.
 */
namespace sollevik.PricingLogic
{
    internal class CachedBrands
    {
        private IDatabaseCache _databaseCache { get; set; }


        public CachedBrands( IDatabaseCache databaseCache )
        {
            _databaseCache = databaseCache;
        }

        private RecNidArray<CachedBrand> cachedBrands = new RecNidArray<CachedBrand>();
        public CachedBrand this[int brandNid]
        {
            get
            {
                CachedBrand brandInfo;
                if( !cachedBrands.TryGetValue( brandNid, out brandInfo ) )
                {
                    // 0 is used for fake-family items and won't be found in the database.
                    if( brandNid == 0 )
                    {
                        cachedBrands[brandNid] = brandInfo = new CachedBrand( 0 );
                    }
                    else
                    {
                        // The fetched record is stored under its nid, so a later lookup of the
                        // same nid can be answered from cachedBrands.
                        cachedBrands[brandNid] = brandInfo = _databaseCache.GetBrandInfo( brandNid );
                    }
                }

                return brandInfo;
            }
        }
    }
}
