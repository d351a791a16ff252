/*
 * Read-only pair of an item nid and its Money2 retail price, set once by the constructor.
 */
using sollevik;
using sollevik.PricingLogic;

namespace MobileDatabase.Download
{
	public struct ItemRetailPrice
	{
		public ItemRetailPrice(int ItemNid, Money2 Price)
		{
			_ItemNid = ItemNid;
			_Price = Price;
		}

		private int _ItemNid;
		private Money2 _Price;

		public int ItemNid { get { return _ItemNid; } }
		public Money2 Price { get { return _Price; } }
	}
}
