/*
 * Holds the settings and state of one scheduled task as plain settable properties, with no
 * validation or behavior of its own. Clone gives a shallow copy, so callers can change the copy
 * without touching the original. The static GetTaskRecName maps an eSolleVikSchedulerTaskID value
 * to fixed display text. Nothing in this class links that text to RecName or TaskID; any code that
 * creates a task must assign them itself.
 */
using System;
using System.Linq;

namespace sollevik
{
    public class SchedulerTask
    {
        public int TaskNid { get; set; }
        public bool ActiveFlag { get; set; }
        public bool IsTaskEnabled { get; set; }
        public string RecKey { get; set; }
        public string RecName { get; set; }
        /// <summary>
        /// Nullable, so code that reads LastRan must handle a task that carries no time value.
        /// </summary>
        public Nullable<DateTime> LastRan { get; set; }

        /// <summary>
        /// Setting TaskID does not change RecName; callers that want the display text must call
        /// GetTaskRecName and assign the result.
        /// </summary>
        public eSolleVikSchedulerTaskID TaskID { get; set; }
        public string Parameters { get; set; }
        public string Schedule { get; set; }
        public bool IsUndefined { get; set; }
        public bool IsUndefinedCokeMonthlyExport { get; set; }

        /// <summary>
        /// MemberwiseClone copies every property value. The only reference fields are strings,
        /// which are immutable, so later assignments on the clone never show up in the original.
        /// </summary>
        public SchedulerTask Clone()
        {
            return (SchedulerTask)this.MemberwiseClone();
        }

        /// <summary>
        /// Maps each listed task ID to a fixed label. The text does not always follow the enum
        /// member name, as WMIImport shows, so look the label up here instead of building it from
        /// the name.
        /// </summary>
        static public string GetTaskRecName(eSolleVikSchedulerTaskID taskID)
        {
            switch (taskID)
            {
                case eSolleVikSchedulerTaskID.TrimHHLogs:
                    return "Trim HH logs";
                case eSolleVikSchedulerTaskID.TrimSRSExportBlobs:
                    return "Trim SRS export blobs";
                case eSolleVikSchedulerTaskID.TrimPalletsTable:
                    return "Trim Pallets table";
                case eSolleVikSchedulerTaskID.TrimCokeMatrixExportBlobs:
                    return "Trim Coke Matrix export blobs";
                case eSolleVikSchedulerTaskID.TrimEDIExportBlobs:
                    return "Trim EDI export blobs";
                case eSolleVikSchedulerTaskID.SendSRSExports:
                    return "SRS export";
                case eSolleVikSchedulerTaskID.SendCokeMatrix:
                    return "Coke Matrix export";
                case eSolleVikSchedulerTaskID.ReceiveEdiDocuments:
                    return "Receive EDI 820/850/864";
                case eSolleVikSchedulerTaskID.FifoRecompute:
                    return "FIFO recompute";
                case eSolleVikSchedulerTaskID.MobilityDownloadToServer:
                    return "Mobility download to server";
                case eSolleVikSchedulerTaskID.MobilityUploadFromServer:
                    return "Mobility upload from server";
                case eSolleVikSchedulerTaskID.SendEDI810s:
                    return "EDI 810 export";
                case eSolleVikSchedulerTaskID.SendEDI894s:
                    return "EDI 894 export";
                case eSolleVikSchedulerTaskID.SendEDIASNs:
                    return "EDI ASN export";
                case eSolleVikSchedulerTaskID.SendEDIPricing:
                    return "EDI pricing export";
                case eSolleVikSchedulerTaskID.BudNetImport:
                    return "BudNET import";
                case eSolleVikSchedulerTaskID.CanBuyExtract:
                    return "Can buy extract";
                case eSolleVikSchedulerTaskID.SurveyLinkDisplayExport:
                    return "SurveyLink Display export";
                case eSolleVikSchedulerTaskID.SurveyLinkDraftExport:
                    return "SurveyLink Draft export";
                case eSolleVikSchedulerTaskID.ImportInboundAsns:
                    return "Import inbound ASNs";
                case eSolleVikSchedulerTaskID.ABBofAExport:
                    return "AB Bank of America export";
                case eSolleVikSchedulerTaskID.ABBofAImport:
                    return "AB Bank of America import";
                case eSolleVikSchedulerTaskID.iControlExport:
                    return "iControl export";
                case eSolleVikSchedulerTaskID.iControlImport:
                    return "iControl import";
                case eSolleVikSchedulerTaskID.WMIImport:
                    return "ALTALIX import";
                case eSolleVikSchedulerTaskID.SAPASNImport:
                    return "SAP ASN import";
                case eSolleVikSchedulerTaskID.RebateCalculator:
                    return "Rebate calculator";
                case eSolleVikSchedulerTaskID.RecomputeReplenForecast:
                    return "Recompute replenishment forecast";
                case eSolleVikSchedulerTaskID.LilypadExport:
                    return "Lilypad export";
                case eSolleVikSchedulerTaskID.FtniExport:
                    return "FTNI export";
                default:
                    // Any ID not listed above, including values added to the enum later, gets an
                    // empty string rather than an exception, so callers should treat "" as having
                    // no label.
                    return "";
            }
        }
    } // SchedulerTask
}
