/*
 * Memoizes payment term lookups by nid. The indexer asks the database cache only the first time a
 * nid is requested and returns the stored result after that.
 */
using System.Collections.Generic;

namespace sollevik.PricingLogic
{
    internal class CachedPaymentTerms
    {
        private IDatabaseCache _databaseCache { get; set; }
        public CachedPaymentTerms(IDatabaseCache databaseCache)
        {
            _databaseCache = databaseCache;
        }

        private Dictionary<int, CachedPaymentTerm> cachedPaymentTerms = new Dictionary<int, CachedPaymentTerm>();
        public CachedPaymentTerm this[int PaymentTermNid]
        {
            get
            {
                CachedPaymentTerm myValue;
                if (!cachedPaymentTerms.TryGetValue(PaymentTermNid, out myValue))
                {
                    // A null result is stored too, because TryGetValue finds the key, so a missing
                    // term is not fetched again.
                    cachedPaymentTerms[PaymentTermNid] = myValue = _databaseCache.GetPaymentTermsInfo(PaymentTermNid);
                }

                return myValue;
            }
        }
    }
}
