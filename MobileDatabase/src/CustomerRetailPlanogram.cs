using sollevik;
using MobileDatabase.Upload;
using System;
using System.Linq;

namespace MobileDatabase
{
    /// <summary>
    /// A retail planogram reset record for one customer, kept on the handheld.
    /// </summary>
    public class CustomerRetailPlanogram
    {
        public int RetailPlanogramNid { get; set; }
        public int CusNid { get; set; }

        public sollevik.ShortDate NotifyPresellerDate { get; set; }
        public sollevik.ShortDate EffectiveDate { get; set; }

        /// <summary>
        /// The date the customer was actually reset.
        /// </summary>
        public sollevik.ShortDate? ActualResetDate { get; set; }

        public int? ResetByEmpNid { get; set; }

        /// <summary>
        /// True when the store was reset, that is when an actual reset date is set.
        /// </summary>
        public bool ResetComplete { get { return ActualResetDate.HasValue; } }


        /// <summary>
        /// The pair of planogram and customer identifies one record; neither alone is unique.
        /// </summary>
        public struct IdentifyingKey
        {
            public int RetailPlanogramNid { get; set; }
            public int CusNid { get; set; }
        }

        /// <summary>
        /// Builds a fresh key on each read, so changing the record afterwards does not alter a key
        /// already taken.
        /// </summary>
        public IdentifyingKey IdenfifyingKey
        {
            get
            {
                return new IdentifyingKey { RetailPlanogramNid = RetailPlanogramNid, CusNid = CusNid };
            }
        }

        #region Serialization...
        /// <summary>
        /// this is the tokens that can be in the blob
        /// </summary>
        enum eTokens
        {
            /// <summary>
            /// Token characters are case-sensitive: 'E' is the effective date and 'e' the resetting
            /// employee. A new token must not reuse a character already listed here.
            /// </summary>
            RetailPlanogramNid = 'P',
            CusNid = 'C',
            NotifyPresellerDate = 'N', // from shortdate
            EffectiveDate = 'E', // from shortdate
            ActualResetDate = 'A', // from shortdate, nullable
            ResetByEmpNid = 'e', // from int
        }

        /// <summary>
        /// call this to serialize the object
        /// </summary>
        /// <returns></returns>
        public string ToBlob()
        {
            // The order of the Add calls does not matter to FromBlob, which reads tokens in any
            // order.
            TokenBlob tokenBlob = new TokenBlob();
            tokenBlob.AddInt((char)eTokens.RetailPlanogramNid, RetailPlanogramNid);
            tokenBlob.AddInt((char)eTokens.CusNid, CusNid);

            tokenBlob.AddDateTime((char)eTokens.NotifyPresellerDate, (DateTime)NotifyPresellerDate);
            tokenBlob.AddDateTime((char)eTokens.EffectiveDate, (DateTime)EffectiveDate);

            // An absent reset date writes no token, so FromBlob leaves the property null and
            // ResetComplete reads false.
            if (ActualResetDate != null)
            {
                tokenBlob.AddDateTime((char)eTokens.ActualResetDate, (DateTime)ActualResetDate.Value);
            }

            if (ResetByEmpNid != null)
                tokenBlob.AddInt((char)eTokens.ResetByEmpNid, ResetByEmpNid.Value);

            return tokenBlob.ToString();
        }

        /// <summary>
        /// call this to deserialize the object from the uplaod blob
        /// </summary>
        /// <remarks>
        /// by adding additional fields in the future we don't break
        /// old versions of the product; unknown fields are ignored
        /// </remarks>
        /// <param name="blob">The row to construct</param>
        /// <returns></returns>
        public static CustomerRetailPlanogram FromBlob(string blob)
        {
            // Fields whose token is missing keep their defaults: zero for the ids and null for the
            // nullable date and employee.
            CustomerRetailPlanogram retVal = new CustomerRetailPlanogram();

            foreach (TokenBlob.Field field in TokenBlob.Tokens(blob))
            {
                // A token not listed in eTokens matches no case and is skipped.
                eTokens token = (eTokens)field.Token;

                switch (token)
                {
                    case eTokens.RetailPlanogramNid: retVal.RetailPlanogramNid = field.IntValue; break;
                    case eTokens.CusNid: retVal.CusNid = field.IntValue; break;

                    case eTokens.NotifyPresellerDate: retVal.NotifyPresellerDate = (ShortDate)field.DateTimeValue; break;
                    case eTokens.EffectiveDate: retVal.EffectiveDate = (ShortDate)field.DateTimeValue; break;

                    case eTokens.ActualResetDate: retVal.ActualResetDate = (ShortDate)field.DateTimeValue;  break;
                    case eTokens.ResetByEmpNid: retVal.ResetByEmpNid = field.IntValue;  break;
                }
            }

            return retVal;
        }
        #endregion Serialization...
    }
}
