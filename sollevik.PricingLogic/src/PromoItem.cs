/*
 * Holds one promotion line for an item as a compact struct, keeping its percent off, amount off or
 * promo price in a single integer scaled by 10,000 and turning it back into a decimal on read.
 * GetUnitDisc uses that rate to work out a per-unit discount under the interpretation the caller
 * chooses, and the date overrides treat ShortDate.MinValue as empty.
 */
namespace sollevik.PricingLogic
{
	public struct PromoItem : IRecNid
	{
		private int promoSectionNid;
		private int itemNid;
		private int unitRebate;
		private bool isExplicitTriggerItem;
		private byte triggerGroup;
		/// <summary>
		/// One field serves all three rate kinds and the struct does not record which kind it
		/// holds, so callers pass that choice to GetUnitDisc.
		/// </summary>
		private int promoRate;
		private ShortDate fromDateOverride;
		private ShortDate thruDateOverride;

		public int RecNid
		{
			get
			{
				return this.itemNid; 
			}
		}
        
		public int PromoRateEncodedAsInteger
		{
			get
			{
				return promoRate;
			}
		}

		public int UnitRebateEncodedAsInteger
		{
			get
			{
				return unitRebate;
			}
		}


		public bool Is100PercentOff
		{
			get
			{
				// 1000000 / 10000 = 100, so this matches PercentOff == 100 and IsFreebie.
				return promoRate == 1000000;
			}
		}
		/// <summary>
		/// used (only) for temporary joining to original data type
		/// </summary>
		public int PromoSectionNid
		{
			get { return promoSectionNid; }
		}
		public int ItemNid { get { return itemNid; } }
		/// <summary>
		/// PercentOff, AmountOff and PromoPrice all read the same field; which one is meaningful
		/// depends on how the item was built.
		/// </summary>
		public decimal PercentOff { get { return (decimal)promoRate / 10000M; } }
		public decimal AmountOff { get { return (decimal)promoRate / 10000M; } }
		public decimal PromoPrice { get { return (decimal)promoRate / 10000M; } }
		public decimal UnitRebate { get { return (decimal)unitRebate / 10000M; } }
		public bool IsExplicitTriggerItem { get { return isExplicitTriggerItem; } }
		public int TriggerGroup { get { return triggerGroup; } }
		public ShortDate? FromDateOverride
		{
			get
			{
				if (fromDateOverride == ShortDate.MinValue)
				{
					// ShortDate.MinValue means "has no value"
					return null;
				}
				else
				{
					return fromDateOverride;
				}
			}
		}
		public ShortDate? ThruDateOverride
		{
			get
			{
				if (thruDateOverride == ShortDate.MinValue)
				{
					return null;
				}
				else
				{
					return thruDateOverride;
				}
			}
		}
		public string PackName
		{
			get
			{
				return "";
			}
		}
		public string ItemName
		{
			get
			{
				return "";
			}
		}
		public string ItemNumber
		{
			get
			{
				return "";
			}
		}
		public bool IsFreebie
		{
			get
			{
				return this.PercentOff == 100;
			}
		}

		/// <summary>
		/// Keeps the first positive value of percentOff, amountOff and promoPrice, in that order,
		/// or 0 if none is positive; e.g. (0, 25000, 90000) stores 25000, read back as 2.5.
		/// </summary>
		public PromoItem(int promoSectionNid, int itemNid, int percentOff, int amountOff, int promoPrice, int unitRebate, bool isExplicitTriggerItem, int TriggerGroup, ShortDate fromDateOverride, ShortDate thruDateOverride)
		{
			this.promoSectionNid = promoSectionNid;
			this.itemNid = itemNid;
			if (percentOff > 0)
			{
				this.promoRate = percentOff;
			}
			else
			{
				if (amountOff > 0)
				{
					this.promoRate = amountOff;
				}
				else
				{
					if (promoPrice > 0)
					{
						this.promoRate = promoPrice;
					}
					else
					{
						this.promoRate = 0;
					}
				}
			}
			this.unitRebate = unitRebate;
			this.isExplicitTriggerItem = isExplicitTriggerItem;
			this.triggerGroup = (byte)TriggerGroup;
			this.fromDateOverride = fromDateOverride;
			this.thruDateOverride = thruDateOverride;
		}

		public PromoItem(int promoSectionNid, int itemNid, int promoRate, int unitRebate, bool isExplicitTriggerItem, int TriggerGroup, ShortDate fromDateOverride, ShortDate thruDateOverride)
		{
			this.promoSectionNid = promoSectionNid;
			this.itemNid = itemNid;
			this.promoRate = promoRate;
			this.unitRebate = unitRebate;
			this.isExplicitTriggerItem = isExplicitTriggerItem;
			this.triggerGroup = (byte)TriggerGroup;
			this.fromDateOverride = fromDateOverride;
			this.thruDateOverride = thruDateOverride;
		}

		public decimal GetUnitDisc(decimal unitPrice, int nbrPriceDecimals, bool isPercentOff, bool isActualPrice)
		{
			return GetUnitDisc(unitPrice, nbrPriceDecimals, isPercentOff, isActualPrice, 0.00M);
		}

		/// <summary>
		/// In percent mode a 100% promotion discounts the full unit price, otherwise the split-case
		/// charge is removed first; e.g. price 12.00, charge 2.00, rate 250000 (25) gives 2.50. In
		/// actual-price mode it returns the price minus the charge minus the rounded promo price,
		/// or the whole price when no rate is set. Otherwise it returns the amount off, unrounded.
		/// </summary>
		public decimal GetUnitDisc(decimal unitPrice, int nbrPriceDecimals, bool isPercentOff, bool isActualPrice, decimal unitSplitCaseCharge)
		{
			if (isPercentOff)
			{
				if (promoRate == 0)
				{
					return 0;
				}
				else
				{
					if (this.PercentOff == 100)
					{
						return Numbers.Round(unitPrice * (this.PercentOff * 0.01M), nbrPriceDecimals);
					}
					else
					{
						decimal data = unitPrice - unitSplitCaseCharge;
						return Numbers.Round(data * (this.PercentOff * 0.01M), nbrPriceDecimals);
					}
				}
			}
			else
			{
				if (isActualPrice)
				{
					if (promoRate == 0)
					{
						return unitPrice;
					}
					else
					{
						// Only the promo price is rounded to nbrPriceDecimals here; the unit price
						// and charge are used as given.
						decimal data = Numbers.Round(this.PromoPrice, nbrPriceDecimals);
						return unitPrice - unitSplitCaseCharge - data;
					}
				}
				else
				{
					if (promoRate == 0)
					{
						return 0;
					}
					else
					{
						return this.AmountOff;
					}
				}
			}
		}
	}
}
