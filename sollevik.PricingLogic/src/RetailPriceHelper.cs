/*
 * Computes a per-pack minimum retail price from a case net price, only when the Ohio tax plugin is
 * installed.
 */
namespace sollevik.PricingLogic
{
    using System;


    public class RetailPriceHelper
    {
        /// <summary>
        /// Returns null when the plugin is off, the net price is missing or the beverage type has
        /// no case. The split case charge is removed first. Small volume fees are subtracted only
        /// for Cuyahoga handling with a state single distributor and a type other than Other. The
        /// rest is multiplied by the type's rate and divided by packs per case unless the alternate
        /// pack is a fraction of the primary pack; negatives become 0.
        /// </summary>
        public static decimal? GetOhioMinimumRetailPrice(bool IsTaxOHPluginInstalled, bool CuyahogaSpecialHandling, CachedItem item, eSinTaxSpecialHandling sinTaxSpecialHandling, eBrandBeverageType brandBevType, decimal? netPrice, decimal? splitCaseCharge)
        {
            if (IsTaxOHPluginInstalled && netPrice.HasValue)
            {
                bool allowSmallVolDiscount = CuyahogaSpecialHandling && ((sinTaxSpecialHandling == eSinTaxSpecialHandling.StateSingleDistributor) && (brandBevType != eBrandBeverageType.Other));
                var smallVolumeFees = 0m;
                decimal? taxRate = null;
                netPrice = netPrice - (splitCaseCharge ?? 0M);
                switch (brandBevType)
                {
                    case eBrandBeverageType.Beer:
                    case eBrandBeverageType.CiderPerry:
                    case eBrandBeverageType.Other:
                        smallVolumeFees = item.GallonsPerCase * .16M;
                        taxRate = 1.25M;
                        break;

                    case eBrandBeverageType.WineOver16Percent:
                        smallVolumeFees = item.GallonsPerCase * .24M;
                        taxRate = 1.25M;
                        break;

                    case eBrandBeverageType.WineUpTo16Percent:
                        smallVolumeFees = item.GallonsPerCase * .32M;
                        taxRate = 1.5M;
                        break;

                    default:
                        return null;
                }
                if (taxRate.HasValue)
                {
                    if (!allowSmallVolDiscount)
                    {
                        smallVolumeFees = 0M;
                    }
                    // Example: beer, net 20.00, split charge 2.00, 2.25 gallons per case, fees
                    // allowed: fees 0.36, (18.00 - 0.36) × 1.25 = 22.05, over 24 packs gives
                    // 0.91875.
                    decimal finalCostPerPrimaryPack = ((netPrice.Value - smallVolumeFees) * taxRate.Value) / ((item.AltPackIsFractionOfPrimaryPack) ? ((decimal)1) : ((decimal)item.PacksPerCase));
                    return new decimal?(Math.Max(finalCostPerPrimaryPack, 0M));
                }
            }
            return null;
        }
    }
}
