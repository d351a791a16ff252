/*
 * Prints a truck inventory count in one of two layouts. A plain count lists counted quantity,
 * pack, item number and description with a single total. A check-out count lists expected, change
 * and actual quantities per item, wraps long descriptions onto extra rows, and totals all three
 * columns. It also adds a "Verified by" line when a supervisor is given.
 */
using System;

using sollevik.PricingLogic;

using MobileDatabase;
using MobileDatabase.Download;
using MobileDatabase.Upload;

using MobilePrinting.Common;

namespace MobilePrinting
{
  public static partial class Spooler
  {
    class ThermalTruckCount
    {
      const String ReportName = "Inventory Counts For Truck";

      internal ThermalTruckCount()
      {
      }

      /// <summary>
      /// The check-out flag picks the layout. supervisorEmpNid is only read on the check-out path.
      /// </summary>
      public PrintRequest Generate(PrintInfo pi, TruckCount count, int TrkNid, Boolean bIsCheckOutCount, int? supervisorEmpNid)
      {
        if (bIsCheckOutCount == false) 
        {
          PrintReport rReport = new PrintReport(PrintReportType.TruckCount);

          PrintReport.SectionLines rHeader = rReport.AddSection("L1", "R80");
          rHeader.Add(String.Format("Inventory Counts For Truck {0} ({1})", pi.GetTruckRecKey(TrkNid), pi.GetTruckRecName(TrkNid)));
          // "{0, -56}" left-aligns the driver name in a 56-character field, padding it with
          // spaces.
          rHeader.Add(String.Format("Driver: {0, -56}", pi.CurrentEmployeeRecName), String.Format("{0:MM/dd/yy hh:mmt}", count.EnteredDateTime));
          rHeader.Add();

          PrintReport.SectionLines rData = rReport.AddSection("R8", "L11", "L18", "L34");
          rData.Add();
          rData.Add("Qty", "Pack", "Item Number", "Item Description");
          rData.Add(EightyProportionalUnders);
          int nTotalQty = 0;

          foreach (TruckCountLine rLine in count.Lines)
          {
            rData.Add(rLine.QtyCounted.ToString(), rLine.ItemPackName, rLine.ItemRecKey, rLine.ItemRecName);
            // Sums only counted quantities. This layout has no expected or change totals.
            nTotalQty += rLine.QtyCounted;
          }

          rData.Add();
          // The dashes and the total are single-value rows, so they land in the first (Qty)
          // column.
          rData.Add("----------");
          rData.Add(nTotalQty.ToString());
          rData.Add();
          rData.Add();

          // Unlike the check-out path, no report name is passed here.
          return new PrintRequest(pi, rReport);
        }
        else
        {
          PrintReport rReport = new PrintReport(PrintReportType.TruckCount);

          PrintReport.SectionLines rHeader = rReport.AddSection("L1", "R80");
          rHeader.Add(String.Format("Check out for truck {0} ({1})", pi.GetTruckRecKey(TrkNid), pi.GetTruckRecName(TrkNid)));
          rHeader.Add(String.Format("Driver: {0, -56}", pi.CurrentEmployeeRecName), String.Format("{0:MM/dd/yy hh:mmt}", count.EnteredDateTime));
          // Printed only when a supervisor employee id is supplied.
          if (supervisorEmpNid.HasValue) rHeader.Add(String.Format("Verified by {0}", pi.GetEmpRecName(supervisorEmpNid.Value)));

          rHeader.Add();

          PrintReport.SectionLines rData = rReport.AddSection("L1", "L17", "R59", "R69", "R79");
          rData.PreventCollisionBetween(1, 2);
          rData.Add();
          rData.Add("Item number", "Description", "Expect", "Change", "Actual");
          rData.Add(EightyProportionalUnders);
          int nTotalQty = 0;
          int nTotalExp = 0;
          int nTotalOS = 0;

          foreach (TruckCountLine rLine in count.Lines)
          {
            // The "Change" column shows QtyOS.
            var exp = rLine.QtyExpected;
            var os = rLine.QtyOS;
            var act = rLine.QtyCounted;

            // A space is put in front of the name before it is split into up to three pieces.
            string sDesc = " " + rLine.ItemRecName;
            String sFirstHalf;
            String sSecondHalf;
            String sThirdHalf;

            // Print on three lines if the item description takes three lines
            Spooler.SplitRecName(sDesc, 30, out sFirstHalf, out sSecondHalf, out sThirdHalf);

            rData.Add(rLine.ItemRecKey,
            sFirstHalf,
            exp.ToString(),
            os.ToString(),
            act.ToString());

            // Continuation rows leave the item number column blank. A third piece prints only when
            // a second piece exists.
            if (!String.IsNullOrEmpty(sSecondHalf))
            {
              rData.Add(String.Empty, sSecondHalf);
              if (!String.IsNullOrEmpty(sThirdHalf))
                rData.Add(String.Empty, sThirdHalf);
            }


            // Running totals for the closing row. They are taken before any rounding or
            // formatting.
            nTotalQty += act;
            nTotalExp += exp;
            nTotalOS += os;
          }

          rData.Add();
          rData.Add(EightyProportionalUnders);
          // Single spaces fill the item and description columns so the three totals line up under
          // their headings.
          rData.Add(" ", " ", nTotalExp.ToString(), nTotalOS.ToString(), nTotalQty.ToString());

          return new PrintRequest(pi, rReport, ReportName);
        }
      }
    }
  }
}
