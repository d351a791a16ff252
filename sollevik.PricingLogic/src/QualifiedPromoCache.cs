/*
 * Holds the qualified promos for one pricing parent, loaded once at construction, along with the
 * key they were loaded for.
 */
using System.Collections.Generic;

namespace sollevik.PricingLogic
{
  internal class QualifiedPromoCache
  {
    public int PricingParentNid { get; private set; }
    public ICollection<QualifiedPromo> QualifiedPromos { get; private set; }

    public QualifiedPromoCache(int pricingParentNid, IDatabaseCache databaseCache)
    {
      this.PricingParentNid = pricingParentNid;
      this.QualifiedPromos = databaseCache.GetQualifiedPromos(pricingParentNid);
    }
  }
}
