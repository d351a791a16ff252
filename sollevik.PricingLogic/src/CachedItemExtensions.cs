using System;

namespace sollevik.PricingLogic
{
    public static class CachedItemExtensions
    {
        /// <summary>
        /// Converts a case quantity into whole units of this item's own pack, rounding by sign so
        /// negative return quantities mirror positive ones.
        /// </summary>
        public static int GetIntegralQty( this CachedItem item, CaseQty qty, bool roundAwayFromZero )
        {
            decimal resultQty;
            // An item that is its own alt-pack family needs no conversion.
            if( item.RecNid == item.AltPackFamilyNid )
            {
                resultQty = qty.Decimal;
            }
            else
            {
                AltPackConversion altPackConversion = new AltPackConversion( item.AltPackCasecount, item.AltPackIsFractionOfPrimaryPack );
                // Divides by the alt-pack conversion, as in 3 / 0.5 = 6.
                resultQty = qty.Decimal / ( decimal )altPackConversion;
            }

            // Now, the qtys may need to be rounded. This is required for returns when the standard pack divides
            // evenly into the case/ per qtys. Rounding awawy from 0 is needed to ensure to return full packages
            // even if there's a weight generate product. i.e. by-the-piece, most kegs, bags and boxes.
            // How-ever for returns, where we don't need to return full packages, nor whole product (i.e. dead_freight, stock_miss, and usually bad_locaiton)
            // we need to round toward 0. This doesn't happen too often, because the items that do get returned here 
            // are usually by-the-entire container and the return would return complete containers.
            if( roundAwayFromZero )
            {
                // Away from zero: -2.3 becomes -3 and 2.3 becomes 3.
                if( resultQty < 0 )
                    return ( int )Math.Floor( ( double )resultQty );
                return ( int )Math.Ceiling( ( double )resultQty );
            }
            else
            {
                // Toward zero: -2.7 becomes -2 and 2.7 becomes 2.
                if( resultQty < 0 )
                    return ( int )Math.Ceiling( ( double )resultQty );
                return ( int )Math.Floor( ( double )resultQty );
            }
        }

        public static bool IsProduct( this CachedItem item )
        {
            // An item is a product only when it has none of the listed non-product flags.
            return !item.IsBillingCode && !item.IsGas && !item.IsPOS && !item.IsPart && !item.IsRawGoods && !item.IsTapHandle;
        }
    }
}
