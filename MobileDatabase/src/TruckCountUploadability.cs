/*
 * Builds at most one uploadability entry, for the upload's truck count. The count is work in
 * process until it is marked completed. The subtitle is the same fixed text whether or not a
 * reason was found.
 */
using System.Collections.Generic;
using sollevik;
using sollevik.PricingLogic;

namespace MobileDatabase {
  internal class TruckCountUploadability : UploadabilityInfo.UnfinishedItem {
    public TruckCount Count { get; set; }
    public bool IsWorkInProcess { get; set; }
    public string WorkInProcessReason { get; set; }

    public override string GetTitle(MobileCache cache) {
      return eoLocale.Translated("Truck count");
    }

    public override string GetSubtitle(MobileCache cache) {
      return eoLocale.Translated("Must be completed");
    }

    public static IEnumerable<TruckCountUploadability> GetUploadabilityEntries(MobileCache mobileCache, MobileUpload mobileUpload) {
      TruckCount count = mobileUpload.TruckCount;

      // With no truck count in the upload, the sequence is empty.
      if (count != null) {
        string problem = GetWorkInProcessReason(mobileCache, count);

        yield return new TruckCountUploadability {
          Count = count,
          IsWorkInProcess = problem != null,
          WorkInProcessReason = problem,
        };
      }
    }

    private static string GetWorkInProcessReason(MobileCache mobileCache, TruckCount count) {
      // Completion is the only condition checked for a truck count.
      if (!count.Completed)
        return eoLocale.GetText("you have not completed the truck count");

      return null;
    }
  }
}
