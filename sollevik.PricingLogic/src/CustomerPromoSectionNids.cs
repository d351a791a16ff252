/*
 * Loads the promo section ids for one pricing parent and earliest ship date once, at construction.
 * Both keys are kept beside the list so a caller can check whether the cached result matches a
 * request.
 */
using System.Collections.Generic;

namespace sollevik.PricingLogic
{
  internal class CustomerPromoSectionNids
  {
    private int pricingParentNid;
    public int PricingParentNid
    {
      get { return this.pricingParentNid; }
    }

    private ShortDate earliestShipDate;
    public ShortDate EarliestShipDate
    {
      get { return this.earliestShipDate; }
    }

    private List<int> promoSectionNids;
    public List<int> PromoSectionNids
    {
      get { return this.promoSectionNids; }
    }

    public CustomerPromoSectionNids(int pricingParentNid, ShortDate earliestShipDate, IDatabaseCache databaseCache)
    {
      this.pricingParentNid = pricingParentNid;
      this.earliestShipDate = earliestShipDate;
      // The list from the cache is exposed directly, so callers share and can change it.
      this.promoSectionNids = databaseCache.GetPromoSectionNids(pricingParentNid, earliestShipDate);
    }
  }
}
