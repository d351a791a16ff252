/*
 * Decides whether price and discount entry is restricted for an in-market delivery of an alcohol
 * item. The answer depends on the state's settings and on how the item's date code falls relative
 * to the delivery date. The Customer overload finds the state from the ship state and treats an
 * unknown state as unrestricted. The State overload applies the checks in order.
 */
using System;
using sollevik;
using MobileDatabase.Download;

namespace MobileDatabase
{
    public class InMarketService
    {
        private readonly MobileCache _cache;

        /// <summary>
        /// Requires a cache, since both overloads depend on it; null throws at construction rather
        /// than at first use.
        /// </summary>
        public InMarketService(MobileCache cache)
        {
            if (cache == null)
            {
                throw new ArgumentNullException("cache");
            }

            _cache = cache;
        }

        public enum ePriceAndDiscountEntryStatus
        {
            NoRestriction = 0, DisableField = 1, EnterPriceOrDiscountButNotBoth = 2
        }

        public ePriceAndDiscountEntryStatus GetPriceAndDiscountFieldStatus(bool orderIsInMarket, bool isDelivering,
            Customer customer, ItemRecord item, ShortDate? dateCode, ShortDate deliveryDate)
        {
            var state = _cache.MobileDownload.State(customer.ShipState);
            if (state == null)
            {
                return ePriceAndDiscountEntryStatus.NoRestriction;
            }

            return GetPriceAndDiscountFieldStatus(orderIsInMarket, isDelivering, state, item, dateCode, deliveryDate);
        }

        public ePriceAndDiscountEntryStatus GetPriceAndDiscountFieldStatus(bool orderIsInMarket, bool isDelivering, State state,
            ItemRecord item, ShortDate? dateCode, ShortDate deliveryDate)
        {
            // Any one of these four gates being false means no restriction.
            if (!orderIsInMarket)
            {
                return ePriceAndDiscountEntryStatus.NoRestriction;
            }

            if (!isDelivering)
            {
                return ePriceAndDiscountEntryStatus.NoRestriction;
            }

            if (!state.RestrictDiscountBasedOnDeliveryDate)
            {
                return ePriceAndDiscountEntryStatus.NoRestriction;
            }

            if (!item.IsAlcohol)
            {
                return ePriceAndDiscountEntryStatus.NoRestriction;
            }

            // For an alcohol item in a restricting state, a missing date code disables the field.
            if (!dateCode.HasValue)
            {
                return ePriceAndDiscountEntryStatus.DisableField;
            }

            // Kegs and other beer use separate day limits from the state.
            var restrictDays = item.IsKeg
                ? state.RestrictKegBeerDiscountDays
                : state.RestrictOtherBeerDiscountDays;
            // Subtracts the delivery date from the date code. Example with a limit of 30: a
            // difference of 20 is below 30, so price or discount may be entered but not both; a
            // difference of 45 disables the field. A date code before delivery gives a negative
            // difference, which is also below the limit.
            var daysPast = dateCode.Value.Subtract(deliveryDate);

            var pastRestrictDays = daysPast < restrictDays;
            if (pastRestrictDays)
            {
                return ePriceAndDiscountEntryStatus.EnterPriceOrDiscountButNotBoth;
            }

            return ePriceAndDiscountEntryStatus.DisableField;

        }
    }



}
