/*
 * Loads all containers from IDatabaseCache on the first indexer access, keyed by RecNid, and
 * serves every later lookup from that never-refreshed dictionary.
 */
using System.Collections.Generic;
using System.Linq;

namespace sollevik.PricingLogic
{
	internal class CachedContainers
	{

		private IDatabaseCache _databaseCache { get; set; }
		private Dictionary<int, CachedContainer> cachedContainers;
		public CachedContainers(IDatabaseCache databaseCache)
		{
			_databaseCache = databaseCache;
		}

		public CachedContainer this[int containerNid]
		{
			get
			{
				if (cachedContainers == null)
				{
					cachedContainers = _databaseCache.GetContainers().ToDictionary(x => x.RecNid);
				}
				// An id absent from the loaded set throws KeyNotFoundException.
				return cachedContainers[containerNid];
			}
		}

	}
}
