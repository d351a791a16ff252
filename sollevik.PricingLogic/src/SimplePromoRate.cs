/*
 * Stores a promotional rate and a unit rebate as integers scaled by 10000, and turns them into a
 * per-unit discount in one of three modes. The caller's flags pick the mode: percent off is
 * checked first, then actual price, and anything else is treated as an amount off. Optional date
 * overrides are kept as plain ShortDate fields, with MinValue standing for none. EarnedDiscount
 * calls the six-argument GetUnitDisc; the four-argument form supplies a quantity of one and no
 * split case charge.
 */
using System;

namespace sollevik.PricingLogic {

    internal struct SimplePromoRate {

        ShortDate _startDate;
        ShortDate _endDate;

        /// <summary>
        /// MinValue doubles as the unset marker, so assigning MinValue itself reads back as null.
        /// </summary>
        public ShortDate? FromDateOverride { 
            get { 
                if( _startDate == ShortDate.MinValue ) {
                    return null;
                } else {
                    return _startDate;
                }
            }
            set { _startDate = value == null ? ShortDate.MinValue : (ShortDate) value; }
        }

        public ShortDate? ThruDateOverride {
            get { 
                if( _endDate == ShortDate.MinValue ) {
                    return null;
                } else {
                    return _endDate;
                }
            }
            set { _endDate = value == null ? ShortDate.MinValue : (ShortDate) value; }
        }

        /// <summary>
        /// Four implied decimal places: 12500 means 1.25, and 750000 means 75 percent.
        /// </summary>
        public int     PromoRateEncodedAsInteger { get; set; }
        public int     UnitRebateEncodedAsInteger { get; set; }

        /// <summary>
        /// Percent, amount and price all read the same stored integer; the flag passed to
        /// GetUnitDisc decides which meaning applies.
        /// </summary>
        public decimal PercentOff { get { return (decimal) this.PromoRateEncodedAsInteger / (decimal) 10000; } }
        public decimal    AmountOff        { get { return (decimal) this.PromoRateEncodedAsInteger / (decimal) 10000; } }
        public decimal    PromoPrice       { get { return (decimal) this.PromoRateEncodedAsInteger / (decimal) 10000; } }
        public decimal    UnitRebate       { get { return (decimal) this.UnitRebateEncodedAsInteger / (decimal) 10000; } }

        public decimal GetUnitDisc( decimal unitPrice, int nbrPriceDecimals, bool isPercentOff, bool isActualPrice ) {
            int defaultQtyOnOrderInTotal = 1 ;
            decimal defaultUnitSplitCaseCharge = 0.0m ;
            return this.GetUnitDisc( unitPrice, defaultQtyOnOrderInTotal, nbrPriceDecimals, isPercentOff, isActualPrice, defaultUnitSplitCaseCharge ) ;
        }

        /// <summary>
        /// Gets the unit disc.
        /// </summary>
        /// <param name="unitPrice">The unit price.</param>
        /// <param name="qtyOnOrderInTotal">The qty on order in total.</param>
        /// <param name="nbrPriceDecimals">The NBR price decimals.</param>
        /// <param name="isPercentOff">if set to <c>true</c> [is percent off].</param>
        /// <param name="isActualPrice">if set to <c>true</c> [is actual price].</param>
        /// <param name="unitSplitCaseCharge">The unit split case charge.</param>
        /// <returns></returns>
        public decimal GetUnitDisc( decimal unitPrice, int qtyOnOrderInTotal, int nbrPriceDecimals, 
            bool isPercentOff, bool isActualPrice, decimal unitSplitCaseCharge ) {
            
            if ( isPercentOff ) {
                if ( this.PromoRateEncodedAsInteger == 0 ) {
                    return 0.0m;
                } else {
                    // PercentOffs are encoded as 75.0000% or 75.0001%
                    if (PercentOff == 100)
                    {
                        // A full 100 percent discounts the whole unit price, split case charge
                        // included, so the discount is the rounded price.
                        return Numbers.Round(unitPrice * (this.PercentOff / 100), nbrPriceDecimals);
                    }

                    // Below 100 percent the charge is excluded first: with price 10.00, charge
                    // 0.50 and 75 percent, the result is 9.50 times 0.75, which is 7.125 before
                    // rounding to the price decimals.
                    var unitPriceAfterDeductingSplitCaseCharge = unitPrice - unitSplitCaseCharge;

                    return Numbers.Round(unitPriceAfterDeductingSplitCaseCharge * (this.PercentOff / 100), nbrPriceDecimals);

                }
            } else if ( isActualPrice ) {
                if ( this.PromoRateEncodedAsInteger == 0 ) {
                    // With no promo price set, the entire unit price is returned as the discount.
                    return unitPrice;
                } else {
                    decimal promoPrice = Numbers.Round( this.PromoPrice, nbrPriceDecimals );
                    // The discount is the gap between the price net of the charge and the rounded
                    // promo price, e.g. 10.00 - 0.50 - 7.99 = 1.51; a promo price at or above the
                    // net price gives zero rather than a negative.
                    return Math.Max( 0.0m, unitPrice - unitSplitCaseCharge - promoPrice );
                }
            } else {
                if ( this.PromoRateEncodedAsInteger == 0 ) {
                    return 0.0m;
                } else {
                    // A single unit, or a quantity of zero or below, takes the full amount
                    // unrounded.
                    if ( qtyOnOrderInTotal <= 1 ) {
                        return this.AmountOff;
                    } else {
                        // Larger orders spread the fixed amount over the units, e.g. 5.00 over 4
                        // units gives 1.25 each; because each share is rounded, uneven splits can
                        // sum to slightly more or less than the amount.
                        decimal averagingDownPerUnit = Numbers.Round( this.AmountOff / qtyOnOrderInTotal, nbrPriceDecimals );
                        return averagingDownPerUnit;
                    }
                }
            }
        }

    } //end class

} //end namespace
