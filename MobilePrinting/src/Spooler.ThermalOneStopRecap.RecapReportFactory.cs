using System;
using System.Linq;

using sollevik;
using sollevik.PricingLogic;

using MobileDatabase.Download;

namespace MobilePrinting
{
  public static partial class Spooler
  {
    static partial class ThermalOneStopRecap
    {
      partial class RecapReportFactory
      {
        /// <summary>
        /// Prints charges that belong to no order in orderNumbers. A charge with no order number
        /// always counts as outstanding. If no charge qualifies, the section is left out entirely.
        /// </summary>
        void GenerateOutstandingChargesSection(PrintReport report, Int32[] orderNumbers)
        {
          // gather all charges that aren't included in this order set
          var applicableCharges = (from ArInfoRecord charge in ProcessedData.Charges where charge.OrderNumber == null || !orderNumbers.Contains(charge.OrderNumber.Value) select charge).ToArray();

          // if we have no applicable charges, we don't want to print this summary line at all
          if (applicableCharges.Any() == false)
          {
            return;
          }

          // The header section gets an empty row first, which sets the outstanding charges block
          // apart from what was printed before it.
          var rHeaderLine = report.AddSection(FormatSettings.HeaderDefinition);
          rHeaderLine.Add(new String[0]);
          rHeaderLine.Add(new string[] { "Outstanding charges" });

          // Each row has two columns, the description and the amount. When prices are hidden, only
          // the first column is filled.
          var rDataLines = report.AddSection(new String[] {
            FormatSettings.LineDefinition, FormatSettings.PriceDefinition
          });

          // print list of outstanding charges
          foreach (var record in applicableCharges)
          {
            // The {1:d} format prints the receive date as a short date in the current culture.
            var line = String.Format("{0} on {1:d}", record.FullDescription, record.RecvDate);

            if (ShowPrices)
            {
              var price = record.TotalOwed.ToCurrency();
              rDataLines.Add(new String[] { line, price });
            }
            else
            {
              rDataLines.Add(new string[] { line });
            }
          }
        }

        /// <summary>
        /// Prints applied credits whose AR record belongs to no order in orderNumbers. Credits on
        /// printed orders are expected to show with those orders.
        /// </summary>
        void GenerateCreditsUsedSection(PrintReport report, Int32[] orderNumbers)
        {
          // gather credits that aren't included in this order set
          var applicableCredits = (
            from DataProcessor.AppliedCredit appliedCredit in ProcessedData.AppliedCredits
            let record = appliedCredit.ArInfo
            where record.OrderNumber == null || !orderNumbers.Contains(record.OrderNumber.Value)
            select appliedCredit).ToArray();

          // if we have no applicable credits, we don't want to print this summary line at all
          if (applicableCredits.Any() == false)
          {
            // Leaving out the header here keeps an empty "Credits used" heading off the statement.
            return;
          }

          var rHeaderLine = report.AddSection(FormatSettings.HeaderDefinition);
          rHeaderLine.Add(new string[0]);
          rHeaderLine.Add(new string[] { "Credits used" });

          var rDataLines = report.AddSection(new String[] {
            FormatSettings.LineDefinition, FormatSettings.PriceDefinition
          });

          // print list of credits used
          foreach (DataProcessor.AppliedCredit appliedCredit in this.ProcessedData.AppliedCredits)
          {
            var record = appliedCredit.ArInfo;

            // if this record is directly associated with a order that is being printed, it will already be printed.
            if (record.OrderNumber != null)
            {
              bool test = orderNumbers.Contains(record.OrderNumber.Value);

              if (test)
              {
                continue;
              }
            }

            var line = String.Format("{0} on {1:d}", record.FullDescription, record.RecvDate);

            if (ShowPrices)
            {
              // negate the total applied amount since we're outputting it as a current credit on the statement
              var price = (-1 * appliedCredit.TotalApplied).ToCurrency();
              rDataLines.Add(new String[] { line, price });
            }
            else
            {
              rDataLines.Add(new string[] { line });
            }
          }
        }

        /// <summary>
        /// A blank first row separates this block. The label and amount share one row across the
        /// header and price columns.
        /// </summary>
        void GenerateRemainingBalanceSection(PrintReport report)
        {
          var rDataLines = report.AddSection(new String[] {
            FormatSettings.HeaderDefinition, FormatSettings.PriceDefinition
          });

          rDataLines.Add(new String[0]);
          rDataLines.Add(new string[] { "Remaining balance", ProcessedData.RemainingBalance.ToCurrency() });
        }

        void GenerateTotalDeliveredSection(PrintReport report)
        {
          var rDataLines = report.AddSection(new String[] {
            FormatSettings.HeaderDefinition, FormatSettings.PriceDefinition
          });

          rDataLines.Add(new String[0]);

          // {0:C2} formats with the current culture's currency symbol and two decimals. This can
          // differ from what ToCurrency prints in the other sections.
          var totalDeliveredRecordCost = String.Format("{0:C2}", ProcessedData.TotalDelivered);

          rDataLines.Add(new String[] { "Total delivered orders amount: " });

          // The review banner goes between the label and the boxed amount, so a review copy cannot
          // be taken as a final invoice. The DO NOT PAY suffix is added only when
          // PrintDoNotPayOnReview is set.
          if (IsReview)
          {
            rDataLines.Add(new String[] { String.Format("---THIS IS NOT A FINAL INVOICE---REVIEW ONLY---{0}", (this.PrintDoNotPayOnReview ? "DO NOT PAY---" : "")) });
          }

          // The total delivered amount is drawn inside a box rather than as a text column.
          rDataLines.AddBox(3, 7, 1, 40, totalDeliveredRecordCost);
        }

        void GenerateTotalDueTodaySection(PrintReport report)
        {
          var rDataLines = report.AddSection(new String[] {
            FormatSettings.HeaderDefinition, FormatSettings.PriceDefinition
          });

          rDataLines.Add(new String[0]);
          rDataLines.Add(new string[] { "Total due today", ProcessedData.TotalDueToday.ToCurrency() });
        }
      }
    }
  }
}
