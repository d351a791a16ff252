/*
 * Prints a truck preorder request. A header shows the truck, driver, entry time and requested
 * receipt date. The item body comes from WriteItemTransferBodyByCategory, either grouped by
 * category through an ItemCategorizer or as a flat list. Both bodies drop zero-quantity lines and
 * use the "Total Requested" label, and a short closing section with an underline and blank lines
 * follows.
 */
using System;

using sollevik.PricingLogic;

using MobileDatabase;
using MobileDatabase.Download;

using MobilePrinting.Common;

namespace MobilePrinting
{
  public static partial class Spooler
  {
    class ThermalTruckPreorder
    {
      internal ThermalTruckPreorder()
      {
      }

      public PrintRequest Generate(
        MobileCache mobileCache, PrintInfo pi, ItemTransfer t, int TrkNid, eMobileInventoryOperation operation,
        TruckPreorderPrintPreference PrintPreference
        )
      {
        PrintReport rReport = new PrintReport(PrintReportType.TruckPreorder);

        PrintReport.SectionLines rLines = rReport.AddSection("L1", "R80");
        rLines.Add();
        rLines.Add();
        rLines.Add(String.Format("Preordering Inventory For Truck {0} ({1})", mobileCache.GetTruckRecKey(TrkNid), mobileCache.GetTruckRecName(TrkNid)), String.Empty);
        rLines.Add(String.Format("DRIVER: {0}", pi.CurrentEmployeeRecName), String.Format("{0:MM/dd/yy hh:mmt}", t.EnteredDate));
        rLines.Add(String.Format("Load requested for receipt on {0:MM/dd/yy}", t.ExpectedTransferDate), String.Empty);

        // Any preference other than PrintSortedByCategory falls through to the flat listing.
        if (PrintPreference == TruckPreorderPrintPreference.PrintSortedByCategory)
        {
          // AccumulateCategories must run on the transfer before WriteCategorized reads the
          // categorizer.
          var catger = new ItemCategorizer();
          catger.AccumulateCategories(pi, t);
          WriteItemTransferBodyByCategory.WriteCategorized(mobileCache, pi, rReport, catger, "Total Requested", operation, stripZeroQtyLines: true);
        }
        else
        {
          WriteItemTransferBodyByCategory.WriteFlat(mobileCache, pi, rReport, t, "Total Requested", operation, stripZeroQtyLines: true);
        }

        // Added after the body so it prints below the item totals.
        var rSigLines = rReport.AddSection("C40");
        rSigLines.Add(EightyProportionalUnders);
        rSigLines.Add();
        rSigLines.Add();

        return new PrintRequest(pi, rReport);
      }
    }
  }
}
