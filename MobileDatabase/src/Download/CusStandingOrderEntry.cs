/*
 * Immutable value for one standing-order item: an item nid, a quantity and three flags naming the
 * order kinds it is added to (presell and telsell, off-truck, delivery). The constructor sets all
 * five, and they are exposed read-only.
 */
using System;

namespace MobileDatabase.Download
{
	public struct CusStandingOrderEntry
	{
		int itemNid;
		int qty;

		bool addToPresellAndTelsell;
		bool addToOffTruck;
		bool addToDelivery;

		public bool AddToPresellAndTelsell { get { return addToPresellAndTelsell; } }
		public bool AddToOffTruck { get { return addToOffTruck; } }
		public bool AddToDelivery { get { return addToDelivery; } }
		public int ItemNid { get { return itemNid; } }
		public int Qty { get { return qty; } }

		public CusStandingOrderEntry(int itemNid, int qty, bool bAddToPresellAndTelsell, bool bAddToOffTruck, bool bAddToDelivery)
		{
			this.itemNid = itemNid;
			this.qty = qty;
			this.addToPresellAndTelsell = bAddToPresellAndTelsell;
			this.addToOffTruck = bAddToOffTruck;
			this.addToDelivery = bAddToDelivery;
		}

		/// <summary>
		/// Reports only item nid and quantity, e.g. "ItemNid=5 Qty=12"; the three flags are left
		/// out.
		/// </summary>
		public override string ToString()
		{
			return String.Format("ItemNid={0} Qty={1}", itemNid, qty);
		}
	}
}
