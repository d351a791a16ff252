/*
 * Holds one promotion section: its settings, the rate rows for the items it discounts, its trigger
 * items and up to five trigger group minimums. Setup runs in order: the constructor stores the
 * settings, Add is called once per promo item, then SetTriggerItemsIfNeeded fixes TriggerItemNids
 * and, for case rollups, extends rates and trigger links to alternate packs. When rates vary by
 * date or an item has several rows, GetCloneIfNeededForPromoDate builds a copy whose
 * discountedItems holds the one rate valid on a given date. The query methods (GetDiscount,
 * GetEarnedDiscounts, descriptions, rebates) all read discountedItems, so they only see per-item
 * rates on a section that was not flagged for cloning, or on such a clone.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace sollevik.PricingLogic
{
	public class PromoSection
	{
		/// <summary>
		/// Trigger groups are numbered 1 to 5; the minimums array is sized 6 so index 0 is unused.
		/// </summary>
		const int maxTriggerGroup = 5;

		#region private fields

		/// <summary>
		/// Set when any added item has a date override or an item is added twice; Add then empties
		/// discountedItems, leaving the per-date clone to pick one rate per item.
		/// </summary>
		private bool _needsToBeCloned;

		#endregion

		#region public properties

		public bool IsCaseRollupPromo { get; private set; }
		public bool IsFullPriceTriggers { get; private set; }
		public int PromoCodeNid { get; private set; }
		public int PromoSectionNid { get; private set; }
		public string PromoDescription { get; private set; }
		public bool IsMixAndMatch { get; private set; }
		public bool IsBuyXGetY { get; private set; }
		public bool IsPercentOff { get; private set; }
		public bool IsActualPrice { get; private set; }
		public bool IsProratedAmount { get; private set; }
		public int QtyX { get; private set; }
		public int QtyY { get; private set; }
		public int CaseMinimum { get; private set; }
		/// <summary>
		/// QtyX for buy X get Y sections, otherwise CaseMinimum; this is the quantity threshold
		/// GetEarnedDiscounts tests and ItemPromoRate receives.
		/// </summary>
		public int CaseMinimumOrQtyX { get; private set; }
		public ShortDate StartDate { get; private set; }
		public ShortDate? EndDate { get; private set; }
		public int PrimaryPromoItemNid { get; set; }
		/// <summary>
		/// Null unless at least one of the five constructor minimums is positive; indexes 1 to 5
		/// hold the group minimums.
		/// </summary>
		private int[] triggerGroupMinimums;

		public bool IsQualifiedPromo { get; private set; }

		public ePromoPlan PromoPlan { get; private set; }

		public bool IsContractPromo { get; private set; }
		public bool IsDayOfWeekPromo { get; private set; }
		public bool SundayPromo { get; private set; }
		public bool MondayPromo { get; private set; }
		public bool TuesdayPromo { get; private set; }
		public bool WednesdayPromo { get; private set; }
		public bool ThursdayPromo { get; private set; }
		public bool FridayPromo { get; private set; }
		public bool SaturdayPromo { get; private set; }
		public bool AdditionalFeePromo_IgnoreHistoryForReturns { get; private set; }
		public bool AdditionalFeePromo_IsTax { get; private set; }
		public bool IncludeInCalculationsOfSalesTax { get; private set; }
		public eTriggerBasis TriggerBasis { get; private set; }

		/// <summary>
		/// Any section where some discounted item is not itself a trigger item counts as triggered;
		/// on a section flagged for cloning discountedItems is empty, so that last test yields
		/// false there.
		/// </summary>
		public bool IsTriggeredPromo
		{
			get
			{
				if (IsBuyXGetY)
					return true;

				if (CaseMinimum > 1)
					return true;

				if (IsCaseRollupPromo)
					return true;

				if (discountedItems.Keys.Any(discItem => !triggerGroupByTriggerItemNid.ContainsKey(discItem)))
					return true;

				return false;
			}
		}

		public bool IsOptionalPromo
		{
			get
			{
				return IsQualifiedPromo
				|| IsDayOfWeekPromo
				|| IsTriggeredPromo;
			}
		}

		/// <summary>
		/// Walks groups 1 to 5 and yields only those with a positive minimum; yields nothing when
		/// no group minimums were set.
		/// </summary>
		public IEnumerable<int> TriggerGroupsWithNonZeroMinimums
		{
			get
			{
				if (triggerGroupMinimums != null)
				{
					for (int triggerGroup = 1; triggerGroup <= maxTriggerGroup; triggerGroup++)
					{
						if (triggerGroupMinimums[triggerGroup] > 0)
						{
							yield return triggerGroup;
						}
					}
				}
			}
		}

		/// <summary>
		/// Expects a group number from 0 to 5; returns 0 for every group when no minimums were set.
		/// </summary>
		public int GetTriggerGroupMinimum(int TriggerGroup)
		{
			if (triggerGroupMinimums == null)
				return 0;

			return triggerGroupMinimums[TriggerGroup];
		}

		public bool HasTriggerGroups
		{
			get
			{
				return triggerGroupMinimums != null;
			}
		}

		/// <summary>
		/// This applies only to the AltItemPromoVariation case
		/// </summary>
		public int GetOriginalTriggerItemNid(int ItemNid)
		{
			int outItemNid;

			// Only case rollup setup fills this map, so for other sections the item is returned
			// unchanged.
			if (!originalTriggerItemNid.TryGetValue(ItemNid, out outItemNid))
				return ItemNid;

			return outItemNid;
		}

		public IEnumerable<int> TriggerItemNids { get; private set; }

		public IEnumerable<int> TargetItemNids
		{
			get
			{
				return discountedItems.Keys;
			}
		}

		/// <summary>
		/// Looks the item up directly, then through the alternate-pack map to its trigger item.
		/// Zero means no group, and group 0 never has a minimum, so such items never count toward
		/// any group total.
		/// </summary>
		internal int GetTriggerGroup(int ItemNid)
		{
			if (!HasTriggerGroups)
				return 0;

			int triggerGroup;

			if (triggerGroupByTriggerItemNid.TryGetValue(ItemNid, out triggerGroup))
				return triggerGroup;

			int originalItemNid;
			if (!originalTriggerItemNid.TryGetValue(ItemNid, out originalItemNid))
				return 0;

			if (!triggerGroupByTriggerItemNid.TryGetValue(originalItemNid, out triggerGroup))
				return 0;

			return triggerGroup;
		}

		internal bool IsTriggerItemOrRelatedAltPack(int itemNid)
		{
			if (triggerGroupByTriggerItemNid.ContainsKey(itemNid))
				return true;

			if (originalTriggerItemNid.ContainsKey(itemNid))
				return true;

			return false;
		}

		public bool HasExplicitTriggerItems { get; private set; }
		/// <summary>
		/// Every rate row per item, date overrides included; GetItemPromoRates and the per-date
		/// clone read this, not discountedItems.
		/// </summary>
		Dictionary<int, List<SimplePromoRate>> unfilteredDiscountItems = new Dictionary<int, List<SimplePromoRate>>();
		/// <summary>
		/// Date ranges of every added item, triggers and discounted items alike; the clone uses
		/// them to decide which items apply on its date.
		/// </summary>
		Dictionary<int, List<ShortDateRange>> triggerItemDateRanges = new Dictionary<int, List<ShortDateRange>>();
		/// <summary>
		/// One effective rate per item, the source for every discount query.
		/// </summary>
		Dictionary<int, SimplePromoRate> discountedItems = new Dictionary<int, SimplePromoRate>();
		/// <summary>
		/// Maps an alternate pack item to the trigger item it was derived from.
		/// </summary>
		Dictionary<int, int> originalTriggerItemNid = new Dictionary<int, int>();
		Dictionary<int, int> triggerGroupByTriggerItemNid = new Dictionary<int, int>();
		#endregion

		#region to set up the promo

		public PromoSection(int promoCodeNid, int promoSectionNid,
			string promoDescription,
			bool isMixAndMatch,
			bool isBuyXGetY,
			bool isPercentOff,
			bool isActualPrice,
			bool isProratedAmount,
			int qtyX,
			int qtyY,
			int caseMinimum,
			ShortDate startDate,
			ShortDate? endDate,
			bool IsQualifiedPromo,
			bool IsContractPromo,
			int TriggerGroup1Minimum,
			int TriggerGroup2Minimum,
			int TriggerGroup3Minimum,
			int TriggerGroup4Minimum,
			int TriggerGroup5Minimum,
			ePromoPlan PromoPlan,
			bool IsCaseRollupPromo,
			bool IsFullPriceTriggers,
			bool IsDayOfWeekPromo,
			bool SundayPromo,
			bool MondayPromo,
			bool TuesdayPromo,
			bool WednesdayPromo,
			bool ThursdayPromo,
			bool FridayPromo,
			bool SaturdayPromo,
			bool AdditionalFeePromo_IsTax,
			eTriggerBasis TriggerBasis
			)
		{
			this.IsCaseRollupPromo = IsCaseRollupPromo;
			this.IsFullPriceTriggers = IsFullPriceTriggers;

			PromoCodeNid = promoCodeNid;
			PromoSectionNid = promoSectionNid;
			PromoDescription = promoDescription;
			IsMixAndMatch = isMixAndMatch;
			IsBuyXGetY = isBuyXGetY;
			IsPercentOff = isPercentOff;
			IsActualPrice = isActualPrice;
			IsProratedAmount = isProratedAmount;

			StartDate = startDate;
			EndDate = endDate;
			this.IsDayOfWeekPromo = IsDayOfWeekPromo;
			this.SundayPromo = SundayPromo;
			this.MondayPromo = MondayPromo;
			this.TuesdayPromo = TuesdayPromo;
			this.WednesdayPromo = WednesdayPromo;
			this.ThursdayPromo = ThursdayPromo;
			this.FridayPromo = FridayPromo;
			this.SaturdayPromo = SaturdayPromo;

			this.TriggerBasis = TriggerBasis;

			this.AdditionalFeePromo_IsTax = AdditionalFeePromo_IsTax;

			// Only a positive minimum creates the array, so HasTriggerGroups implies at least one
			// group has a real minimum.
			if (TriggerGroup1Minimum > 0
				|| TriggerGroup2Minimum > 0
				|| TriggerGroup3Minimum > 0
				|| TriggerGroup4Minimum > 0
				|| TriggerGroup5Minimum > 0)
			{
				triggerGroupMinimums = new int[6];
				triggerGroupMinimums[1] = TriggerGroup1Minimum;
				triggerGroupMinimums[2] = TriggerGroup2Minimum;
				triggerGroupMinimums[3] = TriggerGroup3Minimum;
				triggerGroupMinimums[4] = TriggerGroup4Minimum;
				triggerGroupMinimums[5] = TriggerGroup5Minimum;
			}

			this.IsQualifiedPromo = IsQualifiedPromo;
			this.IsContractPromo = IsContractPromo;

			this.PromoPlan = PromoPlan;

			// Buy X get Y needs both quantities; CaseMinimum then stays 0, so IsTriggeredPromo
			// relies on IsBuyXGetY for these sections.
			if (isBuyXGetY)
			{
				if (qtyX == 0 || qtyY == 0)
					throw new Exception(string.Format("PromoCodeNid={0} PromoSectionNid={1}: IsBuyXGetY=true but either QtyX or QtyY is zero", promoCodeNid, promoSectionNid));

				QtyX = qtyX;
				QtyY = qtyY;
				CaseMinimumOrQtyX = qtyX;
			}
			else
			{
				CaseMinimum = caseMinimum;
				CaseMinimumOrQtyX = caseMinimum;
			}
		}

		/// <summary>
		/// The date range is recorded before any early return, so triggers that are not discounted
		/// still reach triggerItemDateRanges. The first explicit trigger replaces the trigger map,
		/// dropping items added earlier without the flag. Example: A (not explicit) then B
		/// (explicit, group 2) leaves the map as {B: 2}, and later non-explicit items are not added
		/// to it.
		/// </summary>
		internal void Add(PromoItem x)
		{
			List<ShortDateRange> dateRanges = null;

			if (!triggerItemDateRanges.TryGetValue(x.ItemNid, out dateRanges))
				triggerItemDateRanges[x.ItemNid] = dateRanges = new List<ShortDateRange>();

			dateRanges.Add(new ShortDateRange(x.FromDateOverride ?? ShortDate.MinValue, x.ThruDateOverride ?? ShortDate.MaxValue));
			_needsToBeCloned |= x.FromDateOverride.HasValue || x.ThruDateOverride.HasValue;

			if (x.IsExplicitTriggerItem)
			{
				if (!this.HasExplicitTriggerItems)
				{
					triggerGroupByTriggerItemNid = new Dictionary<int, int>();
					this.HasExplicitTriggerItems = true;
				}
				triggerGroupByTriggerItemNid[x.ItemNid] = x.TriggerGroup;

				// An explicit trigger becomes a discounted item too only when it is 100 percent
				// off; other explicit triggers stop here.
				if (!x.Is100PercentOff)
				{
					return;
				}
			}
			else if (!this.HasExplicitTriggerItems)
			{
				triggerGroupByTriggerItemNid[x.ItemNid] = x.TriggerGroup;
			}

			List<SimplePromoRate> list = null;

			// A second row for the same item means one rate must be chosen by date, so cloning is
			// required.
			if (!unfilteredDiscountItems.TryGetValue(x.ItemNid, out list))
				unfilteredDiscountItems[x.ItemNid] = list = new List<SimplePromoRate>();
			else
				_needsToBeCloned = true;

			_needsToBeCloned |= x.FromDateOverride.HasValue || x.ThruDateOverride.HasValue;

			var postCalAdj = new SimplePromoRate
			{
				PromoRateEncodedAsInteger = x.PromoRateEncodedAsInteger,
				UnitRebateEncodedAsInteger = x.UnitRebateEncodedAsInteger,
				FromDateOverride = x.FromDateOverride,
				ThruDateOverride = x.ThruDateOverride
			};

			list.Add(postCalAdj);

			// Once cloning is needed this clears entries from earlier items too, and every later
			// Add clears again, so discountedItems stays empty until a clone rebuilds it.
			if (_needsToBeCloned)
				discountedItems.Clear();
			else
				discountedItems[x.ItemNid] = postCalAdj;
		}

		/// <summary>
		/// Yields one rate per stored row, clipped to the window from earliestDate to
		/// maxFutureDate. Example: StartDate day 1, no EndDate, earliestDate day 10, maxFutureDate
		/// day 20 gives a range of day 10 to day 20. Nothing is yielded when the section starts
		/// after maxFutureDate.
		/// </summary>
		public IEnumerable<ItemPromoRate> GetItemPromoRates(ShortDate earliestDate, ShortDate maxFutureDate)
		{
			if (StartDate > maxFutureDate)
				yield break;

			ArrayAsKey triggerItemsForRatesByItemNid = default(ArrayAsKey);
			bool useTriggerItems;

			// Non mix-and-match rates are keyed by the full trigger item set, which
			// SetTriggerItemsIfNeeded must already have filled; mix-and-match rates are keyed by
			// the item alone.
			if (!IsMixAndMatch)
			{
				useTriggerItems = true;
				triggerItemsForRatesByItemNid = new ArrayAsKey(TriggerItemNids);
			}
			else
			{
				useTriggerItems = false;
			}

			foreach (var item in unfilteredDiscountItems)
			{
				var itemNid = item.Key;
				var postCalAdjList = item.Value;

				foreach (SimplePromoRate postCalAdj in postCalAdjList)
				{
					var promoRate = Money4.FromRawValue(postCalAdj.PromoRateEncodedAsInteger);
					var triggerItemsForRate = useTriggerItems ? triggerItemsForRatesByItemNid : new ArrayAsKey(new[] { itemNid });

					// Rows whose own start lies after maxFutureDate are skipped; a row without
					// overrides falls back to the section dates.
					if (postCalAdj.FromDateOverride != null && postCalAdj.FromDateOverride.Value > maxFutureDate)
						continue;

					var fromDate = postCalAdj.FromDateOverride ?? StartDate;
					var endDate = postCalAdj.ThruDateOverride ?? EndDate;
					var earliestPromoledgerShipDate = (fromDate < earliestDate) ? earliestDate : fromDate;
					var maxledgerShipDate = (endDate == null || endDate.Value > maxFutureDate) ? maxFutureDate : endDate.Value;

					// ActualPrice wins over PercentOff, and cents off is used when neither is set.
					var rateType = IsActualPrice ? ePromoRateType.ActualPrice : IsPercentOff ? ePromoRateType.PercentOff : ePromoRateType.CentsOff;

					var itemPromoRate = new ItemPromoRate(PromoSectionNid, itemNid, earliestPromoledgerShipDate, maxledgerShipDate, promoRate, rateType, triggerItemsForRate, CaseMinimumOrQtyX);

					yield return itemPromoRate;
				}
			}
		}

		/// <summary>
		/// Snapshots the trigger map keys as TriggerItemNids. For case rollups it then copies each
		/// discounted item's rate onto its alternate packs and links those packs to their trigger
		/// items.
		/// </summary>
		internal void SetTriggerItemsIfNeeded(IDatabaseCache databaseCache)
		{
			this.TriggerItemNids = triggerGroupByTriggerItemNid.Keys.ToArray();

			if (IsCaseRollupPromo)
			{
				// Keys are copied to an array because the loop adds entries to discountedItems.
				int[] thisDiscItemNids = this.discountedItems.Keys.ToArray();

				foreach (int itemNid in thisDiscItemNids)
				{
					CachedItem itemInfo = databaseCache.GetItemInfo(itemNid);
					SimplePromoRate srcItemPromoRate = this.discountedItems[itemNid];
					IEnumerable<int> altPackNids = databaseCache.GetAltPackNids(itemNid);

					foreach (int altPackNid in altPackNids)
					{
						if (altPackNid == itemNid)
							continue;

						if (this.discountedItems.ContainsKey(altPackNid))//primary case promo items MUST take precendence over autogenerated ones from case rollups
							continue;

						CachedItem altItemInfo = databaseCache.GetItemInfo(altPackNid);

						// used to calculate of priced per recipe pack amount from price of one retailpack
						float scaleForAltItem = itemInfo.AltPackIsFractionOfPrimaryPack ? 1f / itemInfo.AltPackCasecount : itemInfo.AltPackCasecount;
						float scaleForPrimaryItem = altItemInfo.AltPackIsFractionOfPrimaryPack ? 1f / altItemInfo.AltPackCasecount : altItemInfo.AltPackCasecount;
						// Example: primary item not fractional with case count 1 gives
						// scaleForAltItem 1; alt item fractional with case count 4 gives
						// scaleForPrimaryItem 0.25; the multiplier is 0.25, so a rate of 1000
						// becomes 250.
						float altItemScaleMultiplier = scaleForPrimaryItem / scaleForAltItem;

						int newPromoRate;
						if (IsPercentOff)
						{
							newPromoRate = srcItemPromoRate.PromoRateEncodedAsInteger;//percent is still percenttage off, just even if the price is different
						}
						else
						{
							// Adding or subtracting 0.5 before the int cast rounds half away from
							// zero, e.g. -1001 * 0.25 = -250.25 becomes -250.
							if (srcItemPromoRate.PromoRateEncodedAsInteger >= 0)
								newPromoRate = (int)(srcItemPromoRate.PromoRateEncodedAsInteger * altItemScaleMultiplier + 0.5f);
							else
								newPromoRate = (int)(srcItemPromoRate.PromoRateEncodedAsInteger * altItemScaleMultiplier - 0.5f);
						}

						int newUnitRebate = srcItemPromoRate.UnitRebateEncodedAsInteger == 0 ? 0 : (int)(srcItemPromoRate.UnitRebateEncodedAsInteger * altItemScaleMultiplier + 0.5f);

						// Generated rates carry no date overrides, so they apply whenever the
						// source rate does.
						this.discountedItems[altPackNid] = new SimplePromoRate
						{
							PromoRateEncodedAsInteger = newPromoRate,
							UnitRebateEncodedAsInteger = newUnitRebate,
						};
					}
				}

				// Each alternate pack of a trigger item is mapped back to it, so GetTriggerGroup
				// and IsTriggerItemOrRelatedAltPack recognise the pack; a pack shared by two
				// triggers keeps the later one.
				foreach (int triggerItemNid in this.TriggerItemNids)
				{
					IEnumerable<int> itemNids = databaseCache.GetAltPackNids(triggerItemNid);
					foreach (int newTriggerItemNid in itemNids)
					{
						if (newTriggerItemNid == triggerItemNid)
							continue;

						originalTriggerItemNid[newTriggerItemNid] = triggerItemNid;
					}
				}
			}

			// Resets PrimaryPromoItemNid when that item has no rate here, as can happen in a clone
			// for a date where its row does not apply.
			if (this.PrimaryPromoItemNid != 0)
			{
				if (!this.discountedItems.ContainsKey(PrimaryPromoItemNid))
					this.PrimaryPromoItemNid = 0;
			}
		}

		#endregion

		#region misc methods

		/// <summary>
		/// Sections without day-of-week limits are allowed every day.
		/// </summary>
		public bool PromoIsAllowedOnThisDayOfTheWeek(DayOfWeek day)
		{
			if (!IsDayOfWeekPromo)
				return true;

			switch (day)
			{
				case DayOfWeek.Sunday:
					return SundayPromo;

				case DayOfWeek.Monday:
					return MondayPromo;

				case DayOfWeek.Tuesday:
					return TuesdayPromo;

				case DayOfWeek.Wednesday:
					return WednesdayPromo;

				case DayOfWeek.Thursday:
					return ThursdayPromo;

				case DayOfWeek.Friday:
					return FridayPromo;

				case DayOfWeek.Saturday:
					return SaturdayPromo;

				default:
					throw new Exception();
			}
		}

		/// <summary>
		/// Both ends are inclusive; a missing EndDate leaves the section open-ended.
		/// </summary>
		internal bool IsActive(ShortDate shipDate)
		{
			return shipDate >= StartDate && ((EndDate ?? ShortDate.MaxValue) >= shipDate);
		}

		/// <summary>
		/// Items with no rate are shown as "trigger"; percent values are formatted with N and money
		/// with c.
		/// </summary>
		public string GetDiscountDescription(int itemNid)
		{
			if (!discountedItems.ContainsKey(itemNid))
				return "trigger";

			var rate = discountedItems[itemNid];

			if (IsBuyXGetY)
			{
				if (IsPercentOff)
				{
					if (rate.PercentOff == 100)
						return string.Format("Buy {0} get {1} free", QtyX, QtyY);
					else
						return string.Format("Buy {0} get {1} at {2:N}% off", QtyX, QtyY, rate.PercentOff);
				}
				else if (IsActualPrice)
				{
					return string.Format("Buy {0} get {1} for {2:c}", QtyX, QtyY, rate.PromoPrice);
				}
				else
				{
					return string.Format("Buy {0} get {1} at {2:c} off", QtyX, QtyY, rate.AmountOff);
				}

			}
			else //not buyXgetY
			{
				if (IsPercentOff)
				{
					return string.Format("{0:N}% off", rate.PercentOff);
				}
				else if (IsActualPrice)
				{
					return string.Format("{0:c}", rate.PromoPrice);
				}
				else
				{
					return string.Format("{0:c} off", rate.AmountOff);
				}
			}
		}

		/// <summary>
		/// Returns the stored figure in the section's own unit (percent, price or amount), not a
		/// computed discount.
		/// </summary>
		public decimal GetRawDiscountAmount(int itemNid)
		{
			if (!discountedItems.ContainsKey(itemNid))
				return 0;

			var rate = discountedItems[itemNid];

			if (IsPercentOff)
				return rate.PercentOff;
			if (IsActualPrice)
				return rate.PromoPrice;
			else
				return rate.AmountOff;
		}

		public bool HasDiscount(int itemNid)
		{
			return discountedItems.ContainsKey(itemNid);
		}

		/// <summary>
		/// Computes net price by rate type, then clamps the discount to between zero and the
		/// front-line price. Example: front 10, 25 percent off gives net 7.5 and discount 2.5; 12
		/// off gives discount 12, clamped to 10 with net 0; an actual price of 12 gives discount
		/// -2, clamped to 0 with net 10.
		/// </summary>
		public Discount GetDiscount(int itemNid, decimal frontLinePrice)
		{
			Discount discount = new Discount
			{
				PromoSection = this,
				ItemNid = itemNid,
				FrontLinePrice = frontLinePrice,
				UnitRebate = GetUnitRebate(itemNid)
			};

			SimplePromoRate discInfo;

			// Items without a rate get their front-line price and zero discount, though UnitRebate
			// was already filled (0 for them).
			if (!discountedItems.TryGetValue(itemNid, out discInfo))
			{
				discount.NetPrice = frontLinePrice;
				return discount;
			}

			if (IsActualPrice)
			{
				discount.PromoPrice = discInfo.PromoPrice;
				discount.NetPrice = discount.PromoPrice.Value;
			}
			else if (IsPercentOff)
			{
				discount.PercentOff = discInfo.PercentOff;
				discount.NetPrice = frontLinePrice - frontLinePrice * (discount.PercentOff.Value / 100);
			}
			else
			{
				discount.AmountOff = discInfo.AmountOff;
				discount.NetPrice = frontLinePrice - discount.AmountOff.Value;
			}

			discount.ActualDiscount = frontLinePrice - discount.NetPrice;

			if (discount.ActualDiscount > frontLinePrice)
			{
				discount.ActualDiscount = frontLinePrice;
				discount.NetPrice = 0;
			}
			else if (discount.ActualDiscount < 0)
			{
				discount.ActualDiscount = 0;
				discount.NetPrice = frontLinePrice;
			}

			return discount;
		}

		/// <summary>
		/// An actual price is returned even when it is zero, whereas a zero percent or zero amount
		/// gives null.
		/// </summary>
		public NonZeroDiscount GetNonZeroDiscount(int itemNid)
		{
			if (!discountedItems.ContainsKey(itemNid))
				return null;

			var rate = discountedItems[itemNid];

			if (IsActualPrice)
				return new NonZeroDiscount { PromoPrice = rate.PromoPrice };

			if (IsPercentOff)
			{
				if (rate.PercentOff == 0)
					return null;

				return new NonZeroDiscount { PercentOff = rate.PercentOff };
			}

			if (rate.AmountOff == 0)
				return null;

			return new NonZeroDiscount { AmountOff = rate.AmountOff };
		}

		/// <summary>
		/// Unlike the other lookups this throws for an item with no rate; the rounding is left to
		/// SimplePromoRate.GetUnitDisc.
		/// </summary>
		public OrderDiscount GetItemPromoForForcePromo1Nid(int itemNid, decimal unitPrice, int nbrPriceDecimals)
		{
			if (!discountedItems.ContainsKey(itemNid))
				throw new ApplicationException("Missing discount entry for ItemNid");

			decimal unitDisc;

			var rate = discountedItems[itemNid];

			unitDisc = rate.GetUnitDisc(unitPrice, nbrPriceDecimals, IsPercentOff, IsActualPrice);

			return new OrderDiscount(itemNid, this.PromoSectionNid, unitDisc, discountedItems[itemNid].UnitRebate);
		}

		public decimal GetUnitRebate(int ItemNid)
		{
			if (!discountedItems.ContainsKey(ItemNid))
				return 0;

			return discountedItems[ItemNid].UnitRebate;
		}


		#endregion

		/// <summary>
		/// Four paths. Explicit triggers with mix-and-match need the total to reach the threshold
		/// and every group minimum met once; explicit triggers otherwise need each trigger item to
		/// reach it alone, or nothing is yielded. Without explicit triggers, mix-and-match uses the
		/// total, and other sections yield per item and never reach the all-items or keg steps.
		/// </summary>
		public IEnumerable<EarnedDiscount> GetEarnedDiscounts(Dictionary<int, double> qtyByItem, int qtyTotal, KegConversions KegConversions)
		{
			bool earnsAllDiscounts = false;

			if (HasExplicitTriggerItems)
			{
				if (IsMixAndMatch)
				{
					if (qtyTotal >= CaseMinimumOrQtyX && (!HasTriggerGroups || NbrTimesMeetingAllTriggerGroupMinimums(qtyByItem) != 0))
					{
						earnsAllDiscounts = true;
					}
				}
				else
				{
					//need to meet minimum on each item nomatter what
					foreach (int itemNid in this.TriggerItemNids)
					{
						if (!qtyByItem.ContainsKey(itemNid) || qtyByItem[itemNid] < this.CaseMinimumOrQtyX)
						{
							yield break;
						}
					}

					earnsAllDiscounts = true;
				}
			}
			else //mix-n-match w/o trigger items
			{
				if (IsMixAndMatch)
				{
					// A zero total still earns everything when the threshold is 1 and the section
					// is not a case rollup.
					if (qtyTotal == 0 && CaseMinimumOrQtyX == 1 && !IsCaseRollupPromo)
					{
						earnsAllDiscounts = true;
					}
					else if (qtyTotal >= CaseMinimumOrQtyX && (!HasTriggerGroups || NbrTimesMeetingAllTriggerGroupMinimums(qtyByItem) != 0))
					{
						earnsAllDiscounts = true;//triggers met for mix-n-match
					}
				}
				else
				{
					foreach (var kv in qtyByItem)
					{
						// A zero quantity still qualifies when the threshold is 1, matching the
						// mix-and-match rule above.
						if (kv.Value >= this.CaseMinimumOrQtyX || (kv.Value == 0 && this.CaseMinimumOrQtyX == 1))
						{
							yield return new EarnedDiscount(kv.Key, discountedItems[kv.Key]);
						}
					}
				}
			}

			if (!earnsAllDiscounts)
				yield break;

			foreach (KeyValuePair<int, SimplePromoRate> kv in discountedItems)
			{
				yield return new EarnedDiscount(kv.Key, kv.Value);
			}

			// For each conversion ending in an item present in qtyByItem, the source item gets
			// that rate scaled by the multiplier and truncated toward zero. Example: multiplier
			// 0.5 turns a rate of 1001 into 500.
			if (KegConversions != null)
			{
				var kegConversions = KegConversions.GetKegConversions(discountedItems.Select(x => x.Key));

				foreach (var kv in qtyByItem)
				{
					var convs = kegConversions.Where(x => x.ToItemNid == kv.Key);

					foreach (KegConversion conv in convs)
					{
						var discInfo = discountedItems[conv.ToItemNid];
						var discIntVal = (int)(discInfo.PromoRateEncodedAsInteger * conv.Multiplier);
						var unitRebateIntVal = (int)(discInfo.UnitRebateEncodedAsInteger * conv.Multiplier);

						var newDiscInfo = new SimplePromoRate()
						{
							PromoRateEncodedAsInteger = discIntVal,
							UnitRebateEncodedAsInteger = unitRebateIntVal
						};

						yield return new EarnedDiscount(conv.FromItemNid, newDiscInfo);
					}
				}
			}
		}

		/// <summary>
		/// Returns how many whole times every group minimum is covered: the smallest of groupQty /
		/// min. Example: group 1 min 2 with qty 5 gives 2, group 2 min 3 with qty 3 gives 1, result
		/// 1. With no positive minimums the result is 0.
		/// </summary>
		private int NbrTimesMeetingAllTriggerGroupMinimums(Dictionary<int, double> qtyByItem)
		{
			int nbrTimes = int.MaxValue;

			foreach (int triggerGroup in this.TriggerGroupsWithNonZeroMinimums)
			{
				var min = GetTriggerGroupMinimum(triggerGroup);
				double triggerGroupQtyTotal = 0;

				foreach (var kv in qtyByItem)
				{
					if (GetTriggerGroup(kv.Key) == triggerGroup)
						triggerGroupQtyTotal += kv.Value;
				}

				var nbrTimesForGroup = (int)(triggerGroupQtyTotal / min);

				if (nbrTimesForGroup < nbrTimes)
					nbrTimes = nbrTimesForGroup;
			}

			if (nbrTimes == int.MaxValue)
				nbrTimes = 0;

			return nbrTimes;
		}

		/// <summary>
		/// MemberwiseClone is shallow, so the clone shares unfilteredDiscountItems,
		/// triggerItemDateRanges and the minimums array; the three per-date dictionaries are
		/// replaced with new ones.
		/// </summary>
		public PromoSection GetCloneIfNeededForPromoDate(IDatabaseCache cache, ShortDate promoDate)
		{
			if (!this._needsToBeCloned)
				return this;

			PromoSection clone = (PromoSection)this.MemberwiseClone();

			clone.discountedItems = new Dictionary<int, SimplePromoRate>();
			clone.originalTriggerItemNid = new Dictionary<int, int>();
			clone.triggerGroupByTriggerItemNid = new Dictionary<int, int>();

			SimplePromoRate? promoRateValue;

			foreach (KeyValuePair<int, List<SimplePromoRate>> kv in unfilteredDiscountItems)
			{
				promoRateValue = GetPromoRateForPromoDate(kv.Value, promoDate);

				if (promoRateValue == null)
					continue;

				clone.discountedItems[kv.Key] = promoRateValue.Value;
			}

			// Items whose recorded ranges contain the date; this includes discounted items, not
			// only triggers.
			var newTriggerItemNids = triggerItemDateRanges.Where(x => x.Value.Any(y => y.Contains(promoDate))).Select(x => x.Key).ToArray();

			clone.TriggerItemNids = newTriggerItemNids;

			foreach (int nid in newTriggerItemNids)
			{
				int originalItemNid = 0;
				int triggerGroup = 0;

				if (originalTriggerItemNid.TryGetValue(nid, out originalItemNid))
					clone.originalTriggerItemNid[nid] = originalItemNid;

				if (triggerGroupByTriggerItemNid.TryGetValue(nid, out triggerGroup))
					clone.triggerGroupByTriggerItemNid[nid] = triggerGroup;
			}

			// This re-runs rollup expansion on the clone's own rates and replaces TriggerItemNids
			// with the keys of the clone's trigger map, so only in-range items holding a trigger
			// group remain.
			clone.SetTriggerItemsIfNeeded(cache);

			return clone;
		}

		/// <summary>
		/// Picks the row with the latest start, breaking ties by earliest end; a missing start
		/// counts as the minimum date and a missing end as the maximum. Example: a plain row and
		/// one for day 5 to day 10: day 7 picks the dated row, day 12 the plain one. Null when no
		/// row covers the date.
		/// </summary>
		private static SimplePromoRate? GetPromoRateForPromoDate(IEnumerable<SimplePromoRate> promoRates, ShortDate promoDate)
		{
			var orderedRates = promoRates.OrderByDescending(x => x.FromDateOverride ?? ShortDate.MinValue).ThenBy(x => x.ThruDateOverride ?? ShortDate.MaxValue);

			foreach (var promoRate in orderedRates)
			{
				if ((promoRate.FromDateOverride ?? ShortDate.MinValue) <= promoDate
					&& (promoRate.ThruDateOverride ?? ShortDate.MaxValue) >= promoDate)
				{
					return promoRate;
				}
			}

			return null;
		}

		#region extra types

		/// <summary>
		/// GetDiscount sets at most one of PromoPrice, PercentOff and AmountOff, and PromoAmount
		/// returns whichever is set, or 0.
		/// </summary>
		public class Discount
		{
			public PromoSection PromoSection { get; set; }
			public int ItemNid { get; set; }
			public decimal FrontLinePrice { get; set; }
			public decimal ActualDiscount { get; set; }
			public decimal NetPrice { get; set; }
			public decimal UnitRebate { get; set; }

			public decimal? PromoPrice { get; set; }
			public decimal? PercentOff { get; set; }
			public decimal? AmountOff { get; set; }

			public decimal PromoAmount { get { return PromoPrice ?? PercentOff ?? AmountOff ?? 0; } }

			public bool IsActuallyDiscounted { get { return ActualDiscount > 0; } }
		}

		/// <summary>
		/// GetNonZeroDiscount sets exactly one of these three values.
		/// </summary>
		public class NonZeroDiscount
		{
			public decimal? PromoPrice { get; set; }
			public decimal? PercentOff { get; set; }
			public decimal? AmountOff { get; set; }
		}

		#endregion
	}
}
