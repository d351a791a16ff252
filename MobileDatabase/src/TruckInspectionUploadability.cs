/*
 * Builds one uploadability entry for each recorded truck inspection in an upload and reports the
 * first rule the inspection breaks. The rules are checked in a fixed order: hold, then truck and
 * trailer numbers when the handheld requires them, then odometer, condition and signature. Only
 * one reason is ever returned, so fixing it can reveal the next one.
 */
using System.Collections.Generic;
using System.Linq;
using MobileDatabase.Upload;
using sollevik;

namespace MobileDatabase {
  internal class TruckInspectionUploadability : UploadabilityInfo.UnfinishedItem {
    public TruckInspection Inspection { get; set; }
    public bool IsWorkInProcess { get; set; }
    public string WorkInProcessReason { get; set; }

    public override string GetTitle(MobileCache cache) {
      return eoLocale.Translated("Truck inspection");
    }

    public override string GetSubtitle(MobileCache cache) {
      return WorkInProcessReason;
    }

    public static IEnumerable<TruckInspectionUploadability> GetUploadabilityEntries(MobileCache mobileCache, MobileUpload mobileUpload) {
      foreach (TruckInspection inspection in mobileUpload.RecordedTruckInspections) {
        // The work-in-process flag is derived from whether this reason is null.
        string problem = GetWorkInProcessReason(mobileCache, inspection);
        yield return new TruckInspectionUploadability {
          Inspection = inspection,
          IsWorkInProcess = problem != null,
          WorkInProcessReason = problem,
        };
      }
    }

    private static string GetWorkInProcessReason(MobileCache mobileCache, TruckInspection inspection) {
      // A held inspection reports the hold, even if other fields are also missing.
      if (inspection.IsHeld)
        return eoLocale.GetText("you have put a hold on the truck inspection");

      // Truck and trailer numbers are required only when the handheld record demands them; null
      // and empty strings both fail.
      if (mobileCache.MobileDownload.HandheldRecord.RequireTruckAndTrailerNumber && string.IsNullOrEmpty(inspection.TruckNumber))
        return eoLocale.GetText("the truck number is required");

      if (mobileCache.MobileDownload.HandheldRecord.RequireTruckAndTrailerNumber && string.IsNullOrEmpty(inspection.TrailerNumber))
        return eoLocale.GetText("the trailer number is required");

      // Zero and negative odometer readings are both rejected.
      if (inspection.OdometerReading <= 0)
        return eoLocale.GetText("a valid odometer reading is required");

      if (string.IsNullOrEmpty(inspection.TruckCondition))
        return eoLocale.GetText("the truck's condition is required");

      // At least one signature vector must be present.
      if (!inspection.SignatureVectors.Any())
        return eoLocale.GetText("a signature is required");

      return null;
    }
  }
}
