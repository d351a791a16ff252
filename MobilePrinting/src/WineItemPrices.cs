/*
 * Maps an integer id to a decimal price. Add overwrites any earlier price for the same id, and the
 * indexer throws for an id never added, so call ContainsKey first.
 */
using System.Collections.Generic;
using System.Linq;

namespace MobilePrinting
{
	public class WineItemPrices
	{
		private Dictionary<int, decimal> _prices = new Dictionary<int, decimal>();

		public bool HasPrices
		{
			get { return _prices.Any(); }
		}

		public void Add(int altPackFamilyNid, decimal unitPriceLessDisc)
		{
			_prices[altPackFamilyNid] = unitPriceLessDisc;
		}

		public bool ContainsKey(int itemNid)
		{
			return _prices.ContainsKey(itemNid);
		}

		public decimal this[int altPackFamilyNid]
		{
			get {
				return _prices[altPackFamilyNid];
			}
		}
	}
}
