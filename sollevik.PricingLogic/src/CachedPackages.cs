/*
 * Lazy per-instance cache of package records: the indexer asks the IDatabaseCache only the first
 * time a PackageNid is requested, and later requests return the stored value.
 */
using System.Collections.Generic;

namespace sollevik.PricingLogic
{
    internal class CachedPackages
    {
        private IDatabaseCache _databaseCache { get; set; }
        private Dictionary<int, CachedPackage> cachedPackages = new Dictionary<int, CachedPackage>();

        public CachedPackages(IDatabaseCache databaseCache)
        {
            this._databaseCache = databaseCache;
        }
        public CachedPackage this[int PackageNid]
        {
            get
            {
                CachedPackage package;
                if (!cachedPackages.TryGetValue(PackageNid, out package))
                {
                    // Whatever the database cache returns is stored, so each PackageNid is fetched
                    // at most once per instance.
                    cachedPackages[PackageNid] = package = _databaseCache.GetPackageInfo(PackageNid);
                }
                return package;
            }
        }
    }
}
