/*
 * Holds one customer's special prices sorted by item, with the newest start date first, so the
 * first active match for an item is the most recent one. A SpecialPrice is active from StartDate
 * through EndDate, and stops on the day it is superseded.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace sollevik.PricingLogic
{
	class SpecialPrices
	{
		private int cusNid;
		public int CusNid
		{
			get { return cusNid; }
		}

		private ShortDate earliestShipDate;
		public ShortDate EarliestShipDate
		{
			get { return earliestShipDate; }
		}

		private List<SpecialPrice> specialPrices;

		public SpecialPrices(int cusNid, ShortDate earliestShipDate, List<SpecialPrice> specialPrices)
		{
			this.cusNid = cusNid;
			this.earliestShipDate = earliestShipDate;
			this.specialPrices = specialPrices;
			// The caller's list is sorted in place and kept by reference, not copied.
			this.specialPrices.Sort((x, y) =>
			{
				if (x.ItemNid != y.ItemNid)
					return x.ItemNid.CompareTo(y.ItemNid);
				else
					return -x.StartDate.CompareTo(y.StartDate);
			});
		}

		public IEnumerable<SpecialPrice> GetAllSpecialPricesMostRecentFirst(int itemNid)
		{
			return this.specialPrices.Where(x => x.ItemNid == itemNid);
		}

		/// <summary>
		/// Linear scan over all prices. E.g. if prices starting on the 1st and the 10th are both
		/// active on the 12th, the 10th wins because it sorts first.
		/// </summary>
		public decimal? GetSpecialPrice(int itemNid, ShortDate shipDate)
		{
			foreach (SpecialPrice specialPrice in specialPrices)
			{
				if (specialPrice.ItemNid == itemNid && specialPrice.IsPriceActive(shipDate))
					return specialPrice.Price;
			}
			return null;
		}
    }

	public class SpecialPrice
	{
		private ShortDate startDate;
		public ShortDate StartDate { get { return startDate; } set { startDate = value; } }

		private ShortDate endDate = ShortDate.MaxValue;
		public ShortDate EndDate { get { return endDate; } set { endDate = value; } }

		private ShortDate supercededDate = ShortDate.MaxValue;
		public ShortDate SupercededDate { get { return supercededDate; } set { supercededDate = value; } }

		private int itemNid;
		public int ItemNid { get { return itemNid; } set { itemNid = value; } }

		private MoneyXLong price { get; set; }

		public int ScaledIntPrice { set { price = MoneyXLong.FromRawValue(value); } }

		public decimal Price { get { return (decimal)price; } set { price = (MoneyXLong)value; } }

		/// <summary>
		/// EndDate is inclusive while SupercededDate is exclusive, so a price superseded on the
		/// 20th is last active on the 19th.
		/// </summary>
		public bool IsPriceActive(ShortDate date)
		{
			if (date < startDate)
				return false;
			if (date > endDate)
				return false;
			if (date >= supercededDate)
				return false;
			return true;
		}

		/// <summary>
		/// Last active day: EndDate when it is set, otherwise the day before SupercededDate.
		/// </summary>
		public ShortDate ThruDate
		{
			get
			{
				if (endDate != ShortDate.MaxValue)
					return endDate;

				return supercededDate.AddDays(-1);
			}
		}
	}
}
