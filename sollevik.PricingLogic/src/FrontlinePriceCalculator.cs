/*
 * Works out a customer's frontline unit price for an item on a ship date. GetPrice tries
 * customer-specific pricing first: an active special price, then price sheets linked to the
 * customer, then to price rules, then to the warehouse. Without one it falls back to the item's
 * dated default price, scales by WeightOrMeasure when the item has a price basis, rounds through
 * CustomerPrices and caches the result per item. Two caches share state: cachedPrices, cleared
 * whenever the warehouse, customer or trigger quantities change, and the ok fields, which hold
 * links filtered for the last ship date, warehouse and customer.
 */
using System.Collections.Generic;
using System.Linq;

namespace sollevik.PricingLogic
{
    public class FrontlinePriceCalculator
    {
        private CustomerPrices customerPrices;
		private TriggerQtys triggerQtys;
        private int _ShipFromWhseNid = 0;
        private int _CusNid = 0;

        /// <summary>
        /// One cached price per item, stored together with the ship date it was computed for.
        /// </summary>
        private struct DatePrice
        {
            public ShortDate ShipDate { get; set; }
            public decimal? Price { get; set; }
        }
        private Dictionary<int, DatePrice> cachedPrices;

        internal FrontlinePriceCalculator(CustomerPrices customerPrices)
        {
            this.customerPrices = customerPrices;
			triggerQtys = new TriggerQtys(customerPrices.DatabaseCache);
            ResetCachedPrices();
        }

		/// <summary>
		/// Replacing the trigger quantities clears cached prices, because automatic price columns
		/// depend on them.
		/// </summary>
		internal void SetTriggerQtys(TriggerQtys value)
		{
			triggerQtys = value;
			ResetCachedPrices();
		}

        internal int ShipFromWhseNid
        {
            get { return _ShipFromWhseNid; }
            set { _ShipFromWhseNid = value; ResetCachedPrices(); }
        }

        /// <summary>
        /// Setting CusNid only clears cachedPrices; the ok link cache is keyed on
        /// customerPrices.CusNid, not on this property.
        /// </summary>
        internal int CusNid
        {
            get { return _CusNid; }
            set { _CusNid = value; ResetCachedPrices(); }
        }

        private void ResetCachedPrices()
        {
            cachedPrices = new Dictionary<int, DatePrice>();
        }

        public decimal? GetPrice(int itemNid, ShortDate shipDate)
        {
            DatePrice cachedPrice;
            // Only the last ship date is kept per item, so asking for the same item on alternating
            // dates recomputes the price each time.
            if (cachedPrices.TryGetValue(itemNid, out cachedPrice) && cachedPrice.ShipDate == shipDate)
            {
                return cachedPrice.Price;
            }
            decimal? price = GetCustomerSpecificUnitPrice(itemNid, shipDate);
            if (price == null)
            {
                CachedItem item = customerPrices.DatabaseCache.GetItemInfo(itemNid);
                price = GetDefaultPrice(item, shipDate);
            }
            if (price != null)
            {
                CachedItem item = customerPrices.DatabaseCache.GetItemInfo(itemNid);
                // With a nonzero PriceBasisNid the price is multiplied by the item's
                // WeightOrMeasure before rounding, e.g. 2.50 × 12 = 30.00; otherwise it is rounded
                // as it is.
                if (item.PriceBasisNid != 0)
                    price = customerPrices.RoundLineItemPrice(price.Value * item.WeightOrMeasure);
                else
                    price = customerPrices.RoundLineItemPrice(price.Value);
            }

            // Null results are cached too, so an unpriced item is not looked up again for the same
            // date.
            cachedPrices[itemNid] = new DatePrice { ShipDate = shipDate, Price = price };
            
            return price;
        }

        public decimal? GetCustomerSpecificUnitPrice(int itemNid, ShortDate shipDate)
        {
            return GetCustomerSpecificUnitPrice(itemNid, shipDate, false, true);
        }

        private static PriceSheetLink[] noPriceSheetLinks = new PriceSheetLink[0];

        /// <summary>
        /// Keeps links that are active on the ship date, of the requested deposit kind, and either
        /// not tied to a warehouse (ShipFromWhseNid 0) or tied to the given one.
        /// </summary>
        private PriceSheetLink[] GetFilteredPriceSheetLinks(List<PriceSheetLink> links, ShortDate shipDate, int shipFromWhseNid, bool deposits)
        {
            if (links.Count == 0)
                return noPriceSheetLinks;
            return links.Where(x => x.IsActive(shipDate) && x.IsDepositSchedule == deposits && (x.ShipFromWhseNid == 0 || x.ShipFromWhseNid == shipFromWhseNid)).ToArray();
        }

        /// <summary>
        /// Cache key for the filtered arrays below; the -1 starting ids make the first call refresh
        /// when the ids are non-negative.
        /// </summary>
        private ShortDate okShipDate;
        private int okShipFromWhseNid = -1;
        private int okCusNid = -1;
        private PriceSheetLink[] okCustomerPriceSheetLinks;
        private PriceSheetLink[] okPriceRulePriceSheetLinks;
        private PriceSheetLink[] okWhsePriceSheetLinks;
        private PriceSheetLink[] okCustomerPriceSheetLinksForDeposits;
        private PriceSheetLink[] okPriceRulePriceSheetLinksForDeposits;
        private PriceSheetLink[] okWhsePriceSheetLinksForDeposits;

        /// <summary>
        /// Filters all three link sources for both deposit and non-deposit use in one pass, so
        /// later calls with the same key only pick an array.
        /// </summary>
        private void okRefresh(ShortDate shipDate)
        {
            okShipDate = shipDate;
            okShipFromWhseNid = ShipFromWhseNid;
            okCusNid = customerPrices.CusNid;
            okCustomerPriceSheetLinks = GetFilteredPriceSheetLinks(customerPrices.CustomerPriceSheetLinks.Links, shipDate, ShipFromWhseNid, false);
            okPriceRulePriceSheetLinks = GetFilteredPriceSheetLinks(customerPrices.PriceRulePriceSheetLinks.Links, shipDate, ShipFromWhseNid, false);
            okWhsePriceSheetLinks = GetFilteredPriceSheetLinks(customerPrices.WhsePriceSheetLinks.Links, shipDate, ShipFromWhseNid, false);
            okCustomerPriceSheetLinksForDeposits = GetFilteredPriceSheetLinks(customerPrices.CustomerPriceSheetLinks.Links, shipDate, ShipFromWhseNid, true);
            okPriceRulePriceSheetLinksForDeposits = GetFilteredPriceSheetLinks(customerPrices.PriceRulePriceSheetLinks.Links, shipDate, ShipFromWhseNid, true);
            okWhsePriceSheetLinksForDeposits = GetFilteredPriceSheetLinks(customerPrices.WhsePriceSheetLinks.Links, shipDate, ShipFromWhseNid, true);
        }

        /// <summary>
        /// An active special price wins when includeSpecialPricing is set. After that come customer
        /// links, then price rule links, then warehouse links; the first source with a non-null
        /// price wins, and the warehouse result is returned even when it is null.
        /// </summary>
        public decimal? GetCustomerSpecificUnitPrice(int itemNid, ShortDate shipDate, bool deposits, bool includeSpecialPricing)
        {
            if (includeSpecialPricing)
            {
                decimal? specialPrice = customerPrices.GetSpecialPrice(itemNid, shipDate);
                if (specialPrice != null)
                    return specialPrice;
            }

            // The filtered arrays are reused only while ship date, warehouse and customer all
            // match the last refresh.
            if (shipDate != okShipDate || ShipFromWhseNid != okShipFromWhseNid || customerPrices.CusNid != okCusNid)
                okRefresh(shipDate);

            PriceSheetLink[] customerPriceSheetLinks;
            PriceSheetLink[] priceRulePriceSheetLinks;
            PriceSheetLink[] whsePriceSheetLinks;
            if (deposits)
            {
                customerPriceSheetLinks = okCustomerPriceSheetLinksForDeposits;
                priceRulePriceSheetLinks = okPriceRulePriceSheetLinksForDeposits;
                whsePriceSheetLinks = okWhsePriceSheetLinksForDeposits;
            }
            else
            {
                customerPriceSheetLinks = okCustomerPriceSheetLinks;
                priceRulePriceSheetLinks = okPriceRulePriceSheetLinks;
                whsePriceSheetLinks = okWhsePriceSheetLinks;
            }
            var priceSheetHeaders = customerPrices.AllPriceSheetHeaders;

            if (customerPriceSheetLinks.Length > 0)
            {
                decimal? price = GetPriceSheetPrice(customerPriceSheetLinks, priceSheetHeaders, triggerQtys, itemNid);
                if (price != null)
                    return price;
            }
            if (priceRulePriceSheetLinks.Length > 0)
            {
                decimal? price = GetPriceSheetPrice(priceRulePriceSheetLinks, priceSheetHeaders, triggerQtys, itemNid);
                if (price != null)
                    return price;
            }
            if (whsePriceSheetLinks.Length > 0)
            {
                decimal? price = GetPriceSheetPrice(whsePriceSheetLinks, priceSheetHeaders, triggerQtys, itemNid);
                return price;
            }

            return null;
        }

		/// <summary>
		/// Static form of the same customer, price rule and warehouse order, for callers that hold
		/// their own link collections. It filters on every call instead of caching, and never
		/// checks special prices.
		/// </summary>
		public static decimal? GetCustomerSpecificUnitPriceFromPriceSheets(
				int itemNid,
				int shipFromWhseNid,
				ShortDate shipDate,
				bool deposits,
				ICollection<PriceSheetLink> customerPriceSheetLinks,
				ICollection<PriceSheetLink> priceRulePriceSheetLinks,
				ICollection<PriceSheetLink> whsePriceSheetLinks,
				PriceSheetHeaders priceSheetHeaders,
				TriggerQtys triggerQtys)
		{
            if (customerPriceSheetLinks.Count > 0)
            {
				var fineredCustomerPriceSheetLinks = customerPriceSheetLinks.Where(x => x.IsActive(shipDate) && x.IsDepositSchedule == deposits && (x.ShipFromWhseNid == 0 || x.ShipFromWhseNid == shipFromWhseNid)).ToArray();
                decimal? price = GetPriceSheetPrice(fineredCustomerPriceSheetLinks, priceSheetHeaders, triggerQtys, itemNid);
                if (price != null)
                    return price;
            }
            if (priceRulePriceSheetLinks.Count > 0)
            {
				var filteredPriceRulePriceSheetLinks = priceRulePriceSheetLinks.Where(x => x.IsActive(shipDate) && x.IsDepositSchedule == deposits && (x.ShipFromWhseNid == 0 || x.ShipFromWhseNid == shipFromWhseNid)).ToArray();
                decimal? price = GetPriceSheetPrice(filteredPriceRulePriceSheetLinks, priceSheetHeaders, triggerQtys, itemNid);
                if (price != null)
                    return price;
            }
            if (whsePriceSheetLinks.Count > 0)
			{
				var filteredWhsePriceSheetLinks = whsePriceSheetLinks.Where(x => x.IsActive(shipDate) && x.IsDepositSchedule == deposits && (x.ShipFromWhseNid == 0 || x.ShipFromWhseNid == shipFromWhseNid)).ToArray();
				decimal? price = GetPriceSheetPrice(filteredWhsePriceSheetLinks, priceSheetHeaders, triggerQtys, itemNid);
                return price;
			}

			return null;
		}
		
		/// <summary>
		/// DefaultPrice2 applies once its effective date is reached, otherwise DefaultPrice once
		/// its date is reached, otherwise DefaultPricePrior, falling back to DefaultPrice when that
		/// is null. E.g. with DefaultPrice dated the 1st and DefaultPrice2 dated the 15th, a ship
		/// date on the 10th gets DefaultPrice.
		/// </summary>
		private static decimal? GetDefaultPrice(CachedItem Item, ShortDate shipDate)
        {
			if (Item.DefaultPrice2EffectiveDate != null && shipDate >= Item.DefaultPrice2EffectiveDate)
			{
				return Item.DefaultPrice2;
			}
			if (Item.DefaultPriceEffectiveDate != null && shipDate >= Item.DefaultPriceEffectiveDate)
			{
				return Item.DefaultPrice;
			}
			return Item.DefaultPricePrior ?? Item.DefaultPrice;
        }

        /// <summary>
        /// Returns the lowest price across all links that price the item. Any automatic column at
        /// another level can lower a link's price when its trigger is met, or always when
        /// triggerQtys is null. E.g. a link level of 10.00 with a triggered auto column of 9.50,
        /// plus a second link at 9.75, gives 9.50.
        /// </summary>
        private static decimal? GetPriceSheetPrice(ICollection<PriceSheetLink> priceSheetLinks, PriceSheetHeaders priceSheetHeaders, TriggerQtys triggerQtys, int itemNid)
        {
            decimal? result = null;
            foreach (var priceSheetLink in priceSheetLinks)
            {
                var sheet = priceSheetHeaders[priceSheetLink.PriceSheetNid];
                decimal? linkPrice = sheet.GetPrice(itemNid, priceSheetLink.PriceLevel);
                // A link whose sheet has no price at the link's own level is skipped entirely,
                // even if an automatic column would price the item.
                if (linkPrice != null)
                {
                    if (priceSheetLink.CanUseAutomaticColumns)
                    {
                        foreach (var column in sheet.Column)
                        {
                            if (column.IsAutoColumn && column.PriceLevel != priceSheetLink.PriceLevel)
                            {
                                if (triggerQtys == null || triggerQtys.IsFrontlinePriceLevelTriggered(sheet, column, itemNid))
                                {
                                    var price = sheet.GetPrice(itemNid, column.PriceLevel);
                                    if (price != null && price < linkPrice.Value)
                                        linkPrice = price;
                                }
                            }
                        }
                    }
                    if (result == null || linkPrice < result)
                    {
                        result = linkPrice;
                    }
                }
            }
            return result;
        }

    }
}
