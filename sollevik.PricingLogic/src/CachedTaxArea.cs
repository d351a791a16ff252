/*
 * Caches the tax rates of one tax area, keyed by tax class. Rates are loaded once in the
 * constructor. A class-0 entry is always present. Any class not found is answered with a new
 * TaxRate, which is stored so the same instance is returned on later lookups.
 */
using System.Collections.Generic;

namespace sollevik.PricingLogic
{
  public class CachedTaxArea
  {
    private int taxAreaNid;
    public int TaxAreaNid
    {
      get
      {
        return this.taxAreaNid;
      }        
    }

    private Dictionary<int, TaxRate> taxRates = new Dictionary<int, TaxRate>();

    public CachedTaxArea(int taxAreaNid, IDatabaseCache databaseCache)
    {
      this.taxAreaNid = taxAreaNid;

      // Area 0 loads nothing. For a duplicate class, the later rate from the cache replaces the
      // earlier one.
      if (taxAreaNid != 0)
      {
        foreach (var taxRate in databaseCache.GetTaxRates(taxAreaNid))
        {
          this.taxRates[taxRate.TaxClassNid] = taxRate;
        }
      }

      // This is set after loading, so it replaces any class-0 rate the cache returned.
      this.taxRates[0] = new TaxRate(0);
    }

    public TaxRate this[int taxClassNid]
    {
      get
      {
        TaxRate rate;

        if (!this.taxRates.TryGetValue(taxClassNid, out rate))
        {
          this.taxRates[taxClassNid] = rate = new TaxRate(taxClassNid);
        }

        return this.taxRates[taxClassNid];
      }       
    }
  }
}
