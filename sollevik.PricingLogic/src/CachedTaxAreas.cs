/*
 * Lazily builds and memoizes one CachedTaxArea per tax area number, handing each the shared
 * database cache, so the first index lookup for a number constructs it and later lookups return
 * that same instance.
 */
namespace sollevik.PricingLogic
{
	using System.Collections.Generic;
	
	internal class CachedTaxAreas
	{
		private IDatabaseCache _databaseCache { get; set; }

		public CachedTaxAreas(IDatabaseCache databaseCache)
		{
			_databaseCache = databaseCache;
		}

		private Dictionary<int, CachedTaxArea> taxAreas = new Dictionary<int, CachedTaxArea>();

        public CachedTaxArea this[int taxAreaNid]
        {
            get
            {
                CachedTaxArea taxArea;
                if (!taxAreas.TryGetValue(taxAreaNid, out taxArea))
                {
                    taxAreas[taxAreaNid] = taxArea = new CachedTaxArea(taxAreaNid, _databaseCache);
                }
                return taxArea;
            }

        }
    }
}
