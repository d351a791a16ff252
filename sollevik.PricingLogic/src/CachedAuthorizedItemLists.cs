/*
 * Keeps a growing cache of item-id sets keyed by list id. Each call asks IDatabaseCache only for
 * the ids not yet cached, stores those as HashSets, then answers every requested id from the
 * cache. Entries are never evicted or refreshed while the instance lives.
 */
using System.Collections.Generic;
using System.Linq;

namespace sollevik.PricingLogic
{
	internal class CachedAuthorizedItemLists
	{
		private IDatabaseCache _databaseCache { get; set; }

		private Dictionary<int, HashSet<int>> cachedAuthorizedItemLists = new Dictionary<int, HashSet<int>>();

		public CachedAuthorizedItemLists(IDatabaseCache databaseCache)
		{
			_databaseCache = databaseCache;
		}

		public IDictionary<int, HashSet<int>> GetAuthorizedItemLists(ICollection<int> AuthorizedItemListNids)
		{
			// Only missing ids go to the database, so a repeat request for the same lists costs no
			// database call.
			var NonCachedIds = AuthorizedItemListNids.Where(n => !cachedAuthorizedItemLists.ContainsKey(n)).ToArray();
			if (NonCachedIds.Any())
			{
				var authorizedItemListsToCache = _databaseCache.GetAuthorizedItemNids(NonCachedIds);
				foreach (var n in NonCachedIds)
				{
					// The database result must contain an entry for every missing id, since it is
					// indexed directly here.
					cachedAuthorizedItemLists[n] = new HashSet<int>(authorizedItemListsToCache[n]);
				}
			}
			// ToDictionary throws if the requested ids contain duplicates, and an empty request
			// returns an empty dictionary.
			return AuthorizedItemListNids.ToDictionary(n => n, n => cachedAuthorizedItemLists[n]);
		}
	}
}
