/*
 * Builds one uploadability entry for each purchase in an upload. A purchase counts as work in
 * process only when its handheld status is OnHold. The title names the supplier, and the subtitle
 * repeats the hold reason.
 */
using System.Collections.Generic;
using sollevik;
using sollevik.PricingLogic;

namespace MobileDatabase {
  internal class PurchaseUploadability : UploadabilityInfo.UnfinishedItem {
    public Purchase Purchase { get; set; }
    public bool IsWorkInProcess { get; set; }
    public string WorkInProcessReason { get; set; }

    public override string GetTitle(MobileCache cache) {
      return eoLocale.Translated(string.Format("Purchase from {0}", cache.GetSupRecName(Purchase.FromSupNid)));
    }

    public override string GetSubtitle(MobileCache cache) {
      return WorkInProcessReason;
    }

    public static IEnumerable<PurchaseUploadability> GetUploadabilityEntries(MobileUpload mobileUpload) {
      foreach (Purchase purchase in mobileUpload.Purchases) {
        // The reason is computed once per purchase, and the work-in-process flag is derived from
        // whether it is null.
        string problem = GetWorkInProcessReason(purchase);
        yield return new PurchaseUploadability {
          Purchase = purchase,
          IsWorkInProcess = problem != null,
          WorkInProcessReason = problem,
        };
      }
    }

    private static string GetWorkInProcessReason(Purchase purchase) {
      // OnHold is the only status checked; every other status gives a null reason.
      if (purchase.HandheldPurchaseStatus == Purchase.ePurchaseStatus.OnHold)
        return eoLocale.GetText("you have put a hold on the purchase");

      return null;
    }
  }
}
