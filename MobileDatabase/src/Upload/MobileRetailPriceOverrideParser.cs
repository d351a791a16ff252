/*
 * Converts a RetailPriceOverride to and from a TokenBlob string holding three tokens: customer id,
 * item id and a retail price with two decimals. FromBlob starts from the default constructor, so
 * any token absent from the blob leaves that value at 0. Tokens it does not recognise match no
 * case and are ignored.
 */
using sollevik;
using sollevik.PricingLogic;

namespace MobileDatabase.Upload
{
    public static class MobileRetailPriceOverrideParser
    {
        enum eToken
        {
            CusNid = 'c',
            ItemNid = 'i',
            RetailPrice = 'p', // decimal2
        }

        /// <summary>
        /// Deserialize the retail price override
        /// </summary>
        /// <param name="blob"></param>
        /// <returns>The retail price ovrride</returns>
        public static RetailPriceOverride FromBlob(string blob)
        {
            RetailPriceOverride retailPriceOverride = new RetailPriceOverride();

            foreach (TokenBlob.Field field in TokenBlob.Tokens(blob))
            {
                eToken token = (eToken)field.Token;

                switch (token)
                {
                    case eToken.CusNid: retailPriceOverride.CusNid = field.GetRecNid(); break;
                    case eToken.ItemNid: retailPriceOverride.ItemNid = field.GetRecNid(); break;
                    case eToken.RetailPrice: retailPriceOverride.RetailPrice = field.Decimal2Value; break;
                }
            }

            return retailPriceOverride;
        }

        /// <summary>
        /// Serialize the retail price override
        /// </summary>
        /// <param name="retailPriceOverride">The retail price override to serialize</param>
        /// <returns>The blob</returns>
        public static string ToBlob(RetailPriceOverride retailPriceOverride)
        {
            TokenBlob tokenBlob = new TokenBlob();

            tokenBlob.AddInt((char)eToken.CusNid, retailPriceOverride.CusNid);
            tokenBlob.AddInt((char)eToken.ItemNid, retailPriceOverride.ItemNid);
            // Written with AddDecimal2 and read back with Decimal2Value; the two calls must stay
            // paired.
            tokenBlob.AddDecimal2((char)eToken.RetailPrice, retailPriceOverride.RetailPrice);

            return tokenBlob.ToString();
        }
    }
}
