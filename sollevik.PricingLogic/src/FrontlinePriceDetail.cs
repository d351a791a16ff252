using System;
using System.Collections.Generic;
using System.Linq;

namespace sollevik.PricingLogic
{
	public class FrontlinePriceDetail
	{
		public readonly eFrontlinePriceType FrontlinePriceType;
		public readonly CachedItem ItemInfo;
		public readonly decimal? RawUnitPrice;// Before dynamic rounding.
		public readonly ShortDate FromDate;	// always has a value (never MinValue).
		public readonly ShortDate ThruDate;	// always has a value (never MaxValue).

		private ePriceStatus _priceStatus;
		public readonly ePriceSheetLevelType PriceSheetLevelType;
		/// <summary>
		/// The PriceSheetLink when the FrontlinePriceType is a price sheet link. The link includes the from/thru dates.
		/// </summary>
		public readonly PriceSheetLink PriceSheetLink;
		public readonly PriceSheetHeader PriceSheetHeader; // only set if FrontlinePriceType is a price sheet.
		public readonly int PriceLevel; // only relevant when link is a priceSheetLink.

		/// <summary>
		/// QtyInfo is used to calulcate the column the to use when the price level is set to automatic
		/// </summary>
		public readonly TriggerQtys TriggerQtys;

		/// <summary>
		/// When FrontlinePriceType is a price sheet link and PriceLevel is an automatic price level, IsFrontlinePriceLevelTriggered determines
		/// if the current QtyInfo has triggered that automatic price level.
		/// </summary>
		public readonly bool IsFrontlinePriceLevelTriggered;

		public readonly bool PriceLevelExists;

		public readonly SpecialPrice SpecialPrice;
		/// <summary>
		/// Gets the price after round rules applied
		/// </summary>
		public decimal? UnitPrice { get; private set; }

		public FrontlinePriceDetail SupercededBy { get; set; }

		public FrontlinePriceDetail[] Supercedes { get; set; }

		public string DateRangeDescription
		{
			get { 
				// MinValue and MaxValue stand for an open start or end, which is what the item
				// default constructor stores when given no date.
				if (this.FromDate != ShortDate.MinValue && this.ThruDate != ShortDate.MaxValue) 
					return eoLocale.Format( "from {0:d} thru {1:d}", FromDate, ThruDate);
				else if (this.FromDate == ShortDate.MinValue && this.ThruDate != ShortDate.MaxValue)
					return eoLocale.Format( "ending on {0:d}", ThruDate);
				else if (this.FromDate != ShortDate.MinValue && this.ThruDate == ShortDate.MaxValue)
					return eoLocale.Format( "starting on {0:d}", FromDate);
				else
					return eoLocale.GetText( "for any date" );
			}
		}

		public string ReasonForIgnoringThisPrice
		{
			get
			{
				// Gives a reason only for prices dropped by their own checks; usable and
				// superceded prices return null.
				switch (_priceStatus) {
					case ePriceStatus.PriceSheetIsForDifferentWarehouse:
					case ePriceStatus.PriceSheetHasNullPriceAtAssignedPriceLevel:
					case ePriceStatus.PriceSheetHasNoDataForAssignedPriceLevel:
					case ePriceStatus.NotActiveOnDate:
					case ePriceStatus.AutomaticPriceLevelIsNotTriggered:
						return _priceStatus.ToString();
					default:
						return null;
				}
			}
		}

		public ePriceStatus PriceStatus {
			get {
				// Only a price that was itself usable can report being superceded; ignored prices
				// keep their own reason.
				if (_priceStatus == ePriceStatus.UseThisPrice) {
					if (this.SupercededBy == null)
						return ePriceStatus.UseThisPrice;
					switch (SupercededBy.FrontlinePriceType)	{
						case eFrontlinePriceType.Special: return ePriceStatus.SupercededBySpecialPrice;
						case eFrontlinePriceType.CustomerBook: return ePriceStatus.SupercededByCustomerBookPrice;
						case eFrontlinePriceType.PriceRule: return ePriceStatus.SupercededByPriceRulePrice;
						case eFrontlinePriceType.WarehouseBook: return ePriceStatus.SupercededByWarehouseBookPrice;
						case eFrontlinePriceType.WholesalerPrice: return ePriceStatus.SupercededByWholesalerPrice;
						// ItemDefaultPrice is never a superceding type here, so a best price built
						// from item defaults throws if asked for through this path.
						default: throw new ArgumentException("SupercededBy.FrontlinePriceType");
					}
				}
				return _priceStatus;
			}
		}
		private PriceSheetHeader.PriceLevelInfo GetPriceSheetLevelOrNull()
		{
			// Column is indexed by price level, so any level above NumberOfAdditionalColumns has
			// no column.
			if (this.PriceSheetLink.PriceLevel > this.PriceSheetHeader.NumberOfAdditionalColumns)
				return null;
			return this.PriceSheetHeader.Column[this.PriceSheetLink.PriceLevel];
		}

		#region Constructors

		private FrontlinePriceDetail(CachedItem itemInfo, ShortDate shipDate, ShortDate? fromDate, ShortDate? thruDate, decimal? itemDefaultPrice)
		{
			this.FrontlinePriceType = eFrontlinePriceType.Default;
			this.ItemInfo = itemInfo;
			this.FromDate = fromDate ?? ShortDate.MinValue;
			this.ThruDate = thruDate ?? ShortDate.MaxValue;
			RawUnitPrice = itemDefaultPrice;
			if (shipDate >= this.FromDate && shipDate <= this.ThruDate)
				_priceStatus = ePriceStatus.UseThisPrice;
			else
				_priceStatus = ePriceStatus.NotActiveOnDate;
		}
		private FrontlinePriceDetail(CachedItem itemInfo, ShortDate shipDate, SpecialPrice specialPrice)
		{
			this.FrontlinePriceType = eFrontlinePriceType.Special;
			this.ItemInfo = itemInfo;
			this.FromDate = specialPrice.StartDate;
			this.ThruDate = specialPrice.ThruDate;
			this.SpecialPrice = specialPrice;
			RawUnitPrice = specialPrice.Price;
			if (specialPrice.IsPriceActive(shipDate)) // specialPrice does not have the same property as PriceSheetLink and PriceSheetHeader.
				_priceStatus = ePriceStatus.UseThisPrice;
			else
				_priceStatus = ePriceStatus.NotActiveOnDate;
		}

		private FrontlinePriceDetail(eFrontlinePriceType frontlinePriceType, PriceSheetLink link, PriceSheetHeader header, int priceLevel,
			int shipFromWhseNid, ShortDate shipDate, CachedItem itemInfo, TriggerQtys triggerQtys) // triggerQtys = null when link.PriceLevel <= NPriceLev; it is non-null when link.PriceLevel is automatic.
		{
			this.FrontlinePriceType = frontlinePriceType;
			this.ItemInfo = itemInfo;
			this.FromDate = link.FromDate;
			this.ThruDate = link.ThruDate;
			this.PriceSheetLink = link;
			this.PriceSheetHeader = header;
			this.PriceLevel = priceLevel;
			// Checked before the warehouse, null-price and date tests, so a missing column is
			// always the reason reported.
			PriceLevelExists = priceLevel <= header.NumberOfAdditionalColumns;
			RawUnitPrice = header.GetPrice( itemInfo.RecNid, priceLevel );

			if( triggerQtys == null )
				PriceSheetLevelType = ePriceSheetLevelType.AssignedViaLink;
			else {
				PriceSheetLevelType = ePriceSheetLevelType.AutomaticPriceLevel;
				this.TriggerQtys = triggerQtys;
				// The trigger check reads header.Column[priceLevel], so it runs only when that
				// column exists; otherwise IsFrontlinePriceLevelTriggered stays false.
				if (PriceLevelExists) {
					this.IsFrontlinePriceLevelTriggered =
						triggerQtys.IsFrontlinePriceLevelTriggered(header, header.Column[priceLevel], itemInfo.RecNid); }
			}

			// Validate that this row should be used.
			if (!PriceLevelExists) 	// If the link is a price level from the price sheet, then that price needs to exist.
				_priceStatus = ePriceStatus.PriceSheetHasNoDataForAssignedPriceLevel;
			else if (link.ShipFromWhseNid != 0 && link.ShipFromWhseNid != shipFromWhseNid)
				_priceStatus = ePriceStatus.PriceSheetIsForDifferentWarehouse; // Only for warehouse-specific distributors.
			else if (!RawUnitPrice.HasValue)
				_priceStatus = ePriceStatus.PriceSheetHasNullPriceAtAssignedPriceLevel;
			else if (!link.IsActive(shipDate))
				_priceStatus = ePriceStatus.NotActiveOnDate;// For example, if NovemberSale price sheet only applies to November ship dates, then January and December will be ignored.
			else if (triggerQtys != null && !IsFrontlinePriceLevelTriggered)
				_priceStatus = ePriceStatus.AutomaticPriceLevelIsNotTriggered;
			else
				_priceStatus = ePriceStatus.UseThisPrice;
		}

		#endregion

		internal static FrontlinePriceDetail GetFrontlinePriceDetail(CustomerPrices customerPrices, TriggerQtys triggerQtys, int shipFromWhseNid, int itemNid, ShortDate shipDate)
		{
			var itemInfo = customerPrices.DatabaseCache.GetItemInfo(itemNid);
			var detail = GetFrontlinePriceDetail(customerPrices, triggerQtys, shipFromWhseNid, itemInfo, shipDate, deposits: false, includeSpecialPricing: true, includeItemDefaultPrices: true);
			return detail;
		}

		/// <summary>
		/// Deposit schedule links are kept apart from ordinary ones, and only links whose
		/// IsDepositSchedule flag matches deposits are used.
		/// </summary>
		private static FrontlinePriceDetail GetFrontlinePriceDetail(CustomerPrices customerPrices, TriggerQtys triggerQtys, int shipFromWhseNid, CachedItem itemInfo, ShortDate shipDate, 
			bool deposits, bool includeSpecialPricing, bool includeItemDefaultPrices)
		{
			var prices = new List<FrontlinePriceDetail>();

			if (includeSpecialPricing) {
				var specialPricesWithItem = from specialPrice in customerPrices.GetSpecialPrices().GetAllSpecialPricesMostRecentFirst(itemInfo.ItemNid)
				 							select new FrontlinePriceDetail(itemInfo, shipDate, specialPrice);

				prices.AddRange(specialPricesWithItem);
			}

			if (customerPrices.CustomerPriceSheetLinks.Links.Any())
				prices.AddRange(GetPriceSheetPrices(customerPrices, triggerQtys, eFrontlinePriceType.CustomerBook, 
					customerPrices.CustomerPriceSheetLinks.Links, shipFromWhseNid, itemInfo, shipDate, deposits ) );

			if (customerPrices.PriceRulePriceSheetLinks.Links.Any())
				prices.AddRange(GetPriceSheetPrices(customerPrices, triggerQtys, eFrontlinePriceType.PriceRule, 
					customerPrices.PriceRulePriceSheetLinks.Links, shipFromWhseNid, itemInfo, shipDate, deposits ) );

			if (customerPrices.WhsePriceSheetLinks.Links.Any())
				prices.AddRange(GetPriceSheetPrices(customerPrices, triggerQtys, eFrontlinePriceType.WarehouseBook, 
					customerPrices.WhsePriceSheetLinks.Links, shipFromWhseNid, itemInfo, shipDate, deposits ) );

			if (includeItemDefaultPrices)
				prices.AddRange(GetItemDefaultPrices(itemInfo, shipDate));

			// Find the "best price".
			var bestPrice = GetPriceToUse(prices);
			if (bestPrice == null) // Shouldn't be, because item default price is NOT null when BookControl = 'L'!
				bestPrice = new FrontlinePriceDetail(itemInfo, shipDate, default(ShortDate?), default(ShortDate?), default(decimal?));

			// Compute rounded prices.
			foreach (var price in prices)
				price.ComputePriceRounded(customerPrices, itemInfo);

			// Runs after GetPriceToUse, so PriceStatus still reads the raw status here; once
			// SupercededBy is set, these entries report a Superceded status instead of
			// UseThisPrice.
			foreach (var price in prices.Where(x => x != bestPrice && x.PriceStatus == ePriceStatus.UseThisPrice))
				price.SupercededBy = bestPrice;

			// Tell the best price what other prices it superceded.
			bestPrice.Supercedes = prices.Where(x => x != bestPrice).ToArray();

			return bestPrice;
		}

		/// <summary>
		/// When PriceBasisNid is set, the raw price is multiplied by WeightOrMeasure before
		/// rounding, e.g. 2.50 per unit times 4 gives 10.00.
		/// </summary>
		private void ComputePriceRounded(CustomerPrices customerPrices, CachedItem itemInfo)
		{
			if (!this.RawUnitPrice.HasValue) 
				this.UnitPrice = null;
			else if (itemInfo.PriceBasisNid != 0)
				this.UnitPrice = customerPrices.RoundLineItemPrice(this.RawUnitPrice.Value * itemInfo.WeightOrMeasure); // Per gallon
			else
				this.UnitPrice = customerPrices.RoundLineItemPrice(this.RawUnitPrice.Value);
		}

		/// <summary>
		/// Relies on the order the prices were added: special prices, customer book, price rule,
		/// warehouse book, then item defaults. The first type that has a usable price wins
		/// outright.
		/// </summary>
		private static FrontlinePriceDetail GetPriceToUse(IEnumerable<FrontlinePriceDetail> prices)
		{
			FrontlinePriceDetail bestPrice = null;
			foreach (var price in prices.Where(x => x.PriceStatus == ePriceStatus.UseThisPrice))
				if (bestPrice == null)
					bestPrice = price;
				else if (bestPrice.FrontlinePriceType != price.FrontlinePriceType)
					break; // because each 'group' of prices is ordered by their frontline price type.
				else if (bestPrice.FrontlinePriceType == eFrontlinePriceType.Special || bestPrice.FrontlinePriceType == eFrontlinePriceType.Default) { // Effective date groups.
					// Among dated prices the latest start date wins, e.g. a price from March 1
					// beats one from January 1 when both cover the ship date.
					if (price.FromDate > bestPrice.FromDate)
						bestPrice = price; }
				else if (price.RawUnitPrice < bestPrice.RawUnitPrice && price.RawUnitPrice != null && bestPrice.RawUnitPrice != null) // These are pricesheet price groups
					bestPrice = price;
			return bestPrice;
		}

		private static IEnumerable<FrontlinePriceDetail> GetItemDefaultPrices(CachedItem itemInfo, ShortDate shipDate)
		{
			// Same item could be within effective date groups for the item's default prices (i.e.: future1, future2, & prior)

			ShortDate? thruDate = null;
			// The dated default prices are walked from the latest start back, and each one's start
			// minus a day becomes the end of the next one. For example, DefaultPrice2 from June 1
			// makes DefaultPrice run until May 31.
			if (itemInfo.DefaultPrice2EffectiveDate != null) {
				yield return new FrontlinePriceDetail(itemInfo, shipDate, itemInfo.DefaultPrice2EffectiveDate, thruDate, itemInfo.DefaultPrice2);
				thruDate = itemInfo.DefaultPrice2EffectiveDate.Value.AddDays(-1);
			}
			if (itemInfo.DefaultPriceEffectiveDate != null) {
				yield return new FrontlinePriceDetail(itemInfo, shipDate, itemInfo.DefaultPriceEffectiveDate, thruDate, itemInfo.DefaultPrice);
				thruDate = itemInfo.DefaultPriceEffectiveDate.Value.AddDays(-1);
			}
			// With no prior price, the current default price also covers the open-ended earlier
			// range.
			var defaultPricePrior = itemInfo.DefaultPricePrior ?? itemInfo.DefaultPrice;
			if( defaultPricePrior != null) {
				yield return new FrontlinePriceDetail(itemInfo, shipDate, null, thruDate, defaultPricePrior);
			}
		}

		private static IEnumerable<FrontlinePriceDetail> GetPriceSheetPrices(CustomerPrices customerPrices, TriggerQtys triggerQtys, eFrontlinePriceType frontlinePriceType, List<PriceSheetLink> priceSheetLinks, 
			int shipFromWhseNid, CachedItem itemInfo, ShortDate shipDate, bool isDepositSchedule)
		{
			foreach (var link in priceSheetLinks) {
				if (isDepositSchedule != link.IsDepositSchedule)
					continue;
				var priceSheetHeader = customerPrices.AllPriceSheetHeaders[link.PriceSheetNid];
				var priceDetail = new FrontlinePriceDetail( frontlinePriceType, link, priceSheetHeader, link.PriceLevel, shipFromWhseNid, shipDate, itemInfo, null );
				yield return priceDetail;
				// Automatic columns are only tried for a link whose own assigned level is usable,
				// so a link for another warehouse or date adds no automatic prices.
				if (priceDetail.PriceStatus != ePriceStatus.UseThisPrice)
					continue;
	#region Automatic columns - if price sheet header uses automatic price levels.
				if (link.CanUseAutomaticColumns)
					foreach (var column in priceSheetHeader.Column) {
						// I do not want to process automatic columns that shadow link.PriceLevel, because that was processed above.
						if (column.PriceLevel == link.PriceLevel || !column.IsAutoColumn)
							continue;
						yield return new FrontlinePriceDetail( frontlinePriceType, link, priceSheetHeader, column.PriceLevel, shipFromWhseNid, shipDate, itemInfo, triggerQtys );
					}
	#endregion Automatic columns - if price sheet header uses automatic price levels.
			}
		}

		public enum ePriceSheetLevelType
		{
			AssignedViaLink = 0,
			AutomaticPriceLevel = 1,
		}

		public enum ePriceStatus
		{
			UseThisPrice = 0,
			PriceSheetIsForDifferentWarehouse = 1,
			PriceSheetHasNullPriceAtAssignedPriceLevel = 2,
			PriceSheetHasNoDataForAssignedPriceLevel = 3,
			NotActiveOnDate = 4,
			AutomaticPriceLevelIsNotTriggered = 5,
			NoPrice = 6,
			SupercededBySpecialPrice = 7,
			SupercededByCustomerBookPrice = 8,
			SupercededByPriceRulePrice = 9,
			SupercededByWarehouseBookPrice = 10,
			SupercededByWholesalerPrice = 11,
		}
	} // FrontlinePriceDetail
} // PricingLogic
