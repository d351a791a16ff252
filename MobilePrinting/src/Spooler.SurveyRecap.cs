/*
 * Prints a recap of every recorded survey across the prior uploads held in the cache. A header
 * shows the report name, handheld key, current time and driver. For each upload a status tag is
 * chosen once and repeated on every survey from that upload. Each survey takes four rows: customer
 * and survey names, customer number with entry time and status, an address line, and a blank
 * separator.
 */
using System;
using System.Drawing.Printing;

namespace MobilePrinting
{
    public static partial class Spooler
    {
        class ThermalSurveyRecap
        {
            const string ReportName = "Recorded Surveys Recap";

            internal ThermalSurveyRecap() { }

            public PrintRequest Generate(
                MobileDatabase.MobileCache mobileCache, PrintInfo pi)
            {
                var report = new PrintReport(PrintReportType.SurveyRecap);

                // The header timestamp is the moment of printing, not any survey's entry time.
                var now = DateTime.Now;

                var left = report.AddSection(
                    new[] { "L1", "R38", "L39", "R80" }); // Widths
                left.Add(new[] {
                    ReportName,
                    "Handheld:",
                    ((MobileDatabase.PlusOptionRecord)mobileCache.MobileDownload.HandheldRecord).RecKey,
                    string.Format("{0:MM/dd/yy hh:mmt}", now) });
                left.Add(new[] {
                    string.Empty,
                    "Driver:",
                    pi.CurrentEmployeeRecName,
                    string.Empty });
                left.Add();

                // This second section carries the column captions and one block of rows per
                // survey.
                var right = report.AddSection(
                    new[] { "L1", "L40", "R78" }); // Widths
                
                right.Add();
                right.Add();
                // Two blank rows push the captions down before the heading and underline rows.
                right.Add("Customer", "Survey Information");
                right.Add("------------", "----------------------------------------------");

                foreach (var mobileUpload in mobileCache.PriorMobileUploads)
                {
                    var status = "";

                    // Finalized uploads show "(uploaded)", Closed ones "(upload pending)", and any
                    // other status leaves the tag empty.
                    if (mobileUpload.UploadStatus == MobileDatabase.eMobileUploadStatus.Finalized)
                    {
                        status = "(uploaded)";
                    }
                    else
                    {
                        if (mobileUpload.UploadStatus == MobileDatabase.eMobileUploadStatus.Closed)
                        {
                            status = "(upload pending)";
                        }
                    }
                        
                    // An upload with no recorded surveys adds no rows, so the recap can end right
                    // after the column headings.
                    foreach (var mobileSurvey in mobileUpload.RecordedSurveys)
                    {
                        right.Add(
                            mobileCache.GetCusRecName(mobileSurvey.CusNid),
                            ((MobileDatabase.PlusOptionRecord)mobileCache.MobileDownload.SurveyRecord(mobileSurvey.SurveyNid)).RecName);
                        right.Add(
                            "Customer #" + mobileCache.GetCusRecKey(mobileSurvey.CusNid),
                            mobileSurvey.EntryTime.ToString("MM/dd/yy hh:mmt"),
                            status);
                        right.Add(mobileCache.GetCusShipAdr2(mobileSurvey.CusNid));
                        right.Add();
                    }
                }

                return new PrintRequest(pi, report, ReportName);
            }
        }
    }
}
