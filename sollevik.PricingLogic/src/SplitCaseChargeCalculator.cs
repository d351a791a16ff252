/*
 * Finds the split-case charge per alternate pack for items whose alternate pack is a fraction of
 * the primary pack. Charges are read from the database cache on first use and then reused by the
 * instance. They are filtered by effective date, product set and price cutoff. Among matches, the
 * newest effective date wins, and ties go to the lowest computed amount. The static
 * GetSplitCaseCharge builds a fresh calculator each call, so nothing is reused across calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace sollevik.PricingLogic {
  public class SplitCaseChargeCalculator {
    private readonly ProductSetCache _productSetCache;
    private ICollection<CachedSplitCaseCharge> _splitCaseCharges;

    public SplitCaseChargeCalculator(ProductSetCache productSetCache) {
      this._productSetCache = productSetCache;
    }

    public decimal? GetApplicableSplitCaseCharge(IDatabaseCache databaseCache, int itemNid, decimal altPackUnitPrice, DateTime salesHistoryDate) {
      // A zero price, or a non-fractional alternate pack, gives null, meaning no charge.
      if (altPackUnitPrice == 0) {
        return null;
      }

      var itemInfo = databaseCache.GetItemInfo(itemNid);
      if (!itemInfo.AltPackIsFractionOfPrimaryPack) {
        return null;
      }

      var qualifyingCharges = GetQualifyingCharges(databaseCache, itemInfo, altPackUnitPrice, salesHistoryDate).ToArray();
      if (!qualifyingCharges.Any()) {
        return null;
      }

      // Amounts are computed before sorting, so ties compare final per-pack amounts. For example,
      // two charges with the same newest date that give 0.50 and 0.75 return 0.50.
      var applicableCharge =
          qualifyingCharges.Select(x => new {
                                       ChargeUsed = x,
                                       Amount = this.CalculateSplitCaseCharge(databaseCache, itemInfo.AltPackCasecount, x.Amount, x.IsPerAltPackCharge)
                                     })
                                   .OrderByDescending(n => n.ChargeUsed.EffectiveDate)
                                   .ThenBy(d => d.Amount)
                                   .ToArray();

      return applicableCharge.First().Amount;
    }

    private IEnumerable<CachedSplitCaseCharge> GetQualifyingCharges(IDatabaseCache databaseCache, CachedItem itemInfo, decimal altPackUnitPrice, DateTime salesHistoryDate) {
      // The charge list is loaded once, and later calls filter the same collection.
      if (this._splitCaseCharges == null) {
        this._splitCaseCharges = databaseCache.GetSplitCaseCharges();
      }

      // Dates are compared by day only. A null or zero CutoffPrice means no cutoff; otherwise the
      // price must be strictly below it.
      return this._splitCaseCharges.Where(
              x =>
                  x.EffectiveDate.Date <= salesHistoryDate.Date && this._productSetCache.ProductSetContainsAltPackFamilyNid(databaseCache, x.ProductSetNid, itemInfo.AltPackFamilyNid) &&
                  (!x.CutoffPrice.HasValue || (x.CutoffPrice == 0 || altPackUnitPrice < x.CutoffPrice.GetValueOrDefault())));
    }

    /// <summary>
    /// A per-case amount is spread over AltPackCasecount. For example, 3.00 over 12 gives 0.25.
    /// Per-pack amounts are only rounded, to the configured number of line-price decimals.
    /// </summary>
    private decimal CalculateSplitCaseCharge(IDatabaseCache databaseCache, int altPackCasecount, decimal amount, bool isPerAltPackCharge) {
      if (!isPerAltPackCharge) {
        return Numbers.Round(amount / altPackCasecount, databaseCache.NumberOfDecimalsInLineItemPrices);
      }

      return Numbers.Round(amount, databaseCache.NumberOfDecimalsInLineItemPrices);
    }

    public static decimal? GetSplitCaseCharge(IDatabaseCache databaseCache, int itemNid, decimal altPackUnitPrice, DateTime salesHistoryDate) {
      var calc = new SplitCaseChargeCalculator(new ProductSetCache());
      return calc.GetApplicableSplitCaseCharge(databaseCache, itemNid, altPackUnitPrice, salesHistoryDate);
    }
  }
}
