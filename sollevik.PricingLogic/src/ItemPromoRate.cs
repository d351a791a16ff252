/*
 * Holds one immutable promotional rate for an item over a date range, and chooses between two
 * competing rates for the same item. GetOneToKeep compares a prior and a new rate through a fixed
 * series of tie-breaks: smaller case minimum, then lower rate-type value, then the better promo
 * rate, then fewer trigger items. The new rate wins a full tie. The constructor raises case
 * minimums below one to one and rejects a start date after the end date, and GetShortDescription
 * formats the fields for display.
 */
using System;

namespace sollevik.PricingLogic {

    public class ItemPromoRate {

        public readonly int ItemNid            ;
        public readonly ShortDate FromDate     ;
        public readonly ShortDate ThruDate     ;
        public readonly Money4 PromoRate       ;
        public readonly ePromoRateType PromoRateType ;
        public readonly ArrayAsKey TriggerItems           ;
        public readonly int CaseMinimum        ;
        public readonly int PromoSectionNid    ; // MDSECT.RECN for item

        /// <summary>
        /// Each step decides only when the two rates differ on that field; equal values fall
        /// through to the next step, so later criteria act purely as tie-breaks.
        /// </summary>
        public static ItemPromoRate GetOneToKeep( ItemPromoRate prior, ItemPromoRate rate ) {

            // Minimum Quantity
            if ( prior.CaseMinimum != rate.CaseMinimum ) {
                if ( prior.CaseMinimum < rate.CaseMinimum ) {
                    return prior;
                } else {
                    return rate;
                }
            }

            // Promotion Type
            if ( prior.PromoRateType != rate.PromoRateType ) {
                // Compares the enum's underlying values, so the type declared with the smaller
                // value wins; past this block both rates share one type.
                if ( prior.PromoRateType < rate.PromoRateType ) {
                    return prior;
                } else {
                    return rate;
                }
            }

            // Lowest Promotional Price
            if ( prior.PromoRate != rate.PromoRate ) {
                // QUIRK: ActualPrice of $.49 < $.98 less than other Amounts-as-Money 
                if ( prior.PromoRateType == ePromoRateType.ActualPrice ) {
                    // Both rates have the same type here, so checking prior's type covers both:
                    // for actual prices the lower price is kept, e.g. 0.49 over 0.98.
                    if ( prior.PromoRate < rate.PromoRate ) {
                        return prior;
                    } else {
                        return rate;
                    }
                } else {
                    // For the other rate types a larger rate means a bigger discount, so the
                    // higher value is kept.
                    if ( prior.PromoRate > rate.PromoRate ) {
                        return prior;
                    } else {
                        return rate;
                    }
                }
            }

            // Least Qualifying Trigger Items
            if ( prior.TriggerItems.RecNids.Length < rate.TriggerItems.RecNids.Length ) {
                return prior;
            } else {
                // Equal counts, including both empty, keep the new rate, so a complete tie favours
                // rate over prior.
                return rate;
            }

        }

        public string GetShortDescription() {
            // The item count is appended only when the rate has trigger items.
            if( this.NbrTriggerItems == 0 ) {
                return string.Format( "{0:d}-{1:d} {2} {3}", this.FromDate, this.ThruDate, this.PromoRateType, this.PromoRate );
            } else {
                return string.Format( "{0:d}-{1:d} {2} {3} Items={4}", this.FromDate, this.ThruDate, this.PromoRateType, this.PromoRate, NbrTriggerItems );
            }
        }

        int NbrTriggerItems { get { return TriggerItems.RecNids.Length; } }

        public ItemPromoRate(
                int promoSectionNid
            ,   int            itemNid
            ,   ShortDate      fromDate
            ,   ShortDate      thruDate
            ,   Money4         promoRate
            ,   ePromoRateType promoRateType
            ,   ArrayAsKey     triggerItems
            ,   int            caseMinimum    
        ) {
            PromoSectionNid = promoSectionNid;
            ItemNid         = itemNid        ; 
            FromDate        = fromDate       ;
            ThruDate        = thruDate       ;
            PromoRate       = promoRate      ;
            PromoRateType   = promoRateType  ;
            TriggerItems    = triggerItems   ;
            // Zero or negative minimums become one, so the minimum-quantity comparison in
            // GetOneToKeep always sees at least one.
            CaseMinimum     = (caseMinimum < 1) ? 1 : caseMinimum ;
            // Equal dates, a single-day range, are accepted; only a start after the end throws,
            // naming section, item and both dates.
            if ( FromDate > ThruDate ) {
                throw new ArgumentException( string.Format( "PromoSectionNid={0} ItemNid={1} FromDate={2:d} ThruDate={3:d}", PromoSectionNid, ItemNid, FromDate, ThruDate ) );
            }
        }


    } //end class


} //end namespace
