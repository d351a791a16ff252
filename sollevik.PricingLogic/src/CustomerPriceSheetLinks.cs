using System;
using System.Collections.Generic;

namespace sollevik.PricingLogic
{
	internal class CustomerPriceSheetLinks
	{
		/// <summary>
		/// Zero means no customer is set; in that case no links are loaded.
		/// </summary>
		private int cusNid; // Note: Has a zero value when priceSheetLinks is empty.
		private ShortDate earliestShipDate;
		private List<PriceSheetLink> priceSheetLinks; // Zero to many PriceSheetLinks.

		public int CusNid { get { return cusNid; } }
		public ShortDate EarliestShipDate { get { return earliestShipDate; } }
		public List<PriceSheetLink> Links { get { return priceSheetLinks; } } // Note: Never returns null.

		/// <summary>
		/// The links come from the cache keyed by customer and earliest ship date, so they are
		/// fixed when this object is built.
		/// </summary>
		public CustomerPriceSheetLinks(int cusNid, ShortDate earliestShipDate, IDatabaseCache databaseCache)
		{
			this.cusNid = cusNid;
			this.earliestShipDate = earliestShipDate;
			// Skipping the lookup for zero still leaves an empty list, so Links is never null.
			if (cusNid == 0) //customer may not be set for a short-time//to avoid looking it up and getting an empty result
				priceSheetLinks = new List<PriceSheetLink>();
			else
				priceSheetLinks = databaseCache.GetCustomerPriceSheetLinks(cusNid, earliestShipDate);
		}

		public List<int> GetPriceSheetNids()
		{
			// The list is sized to the link count and keeps the same order as Links.
			var pricesheetNids = new List<int>(priceSheetLinks.Count);
			foreach (var priceSheetLink in Links)
				pricesheetNids.Add(priceSheetLink.PriceSheetNid);
			return pricesheetNids;
		}
	}
}
