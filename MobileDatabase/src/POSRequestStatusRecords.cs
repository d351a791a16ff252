/*
 * Parses a newline-separated, tab-delimited text block into read-only request status records.
 * GetAllPOSRequestStatus produces records lazily, one per line, mapping fixed column positions to
 * constructor arguments. Only the integer columns and the status column are converted. Every date
 * and name column stays as raw text. POSRequestStatusRecord stores the values as given and
 * rebuilds its status text from the status enum and the scheduled removal date each time
 * StatusString is read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace MobileDatabase
{
    public class POSRequestStatusRecords
    {
        /// <summary>
        /// Iterator method, so nothing is parsed until the caller enumerates the result, and a
        /// parse exception surfaces at the record that caused it. A null or empty blob yields an
        /// empty sequence.
        /// </summary>
        internal static IEnumerable<POSRequestStatusRecord> GetAllPOSRequestStatus(string blob)
        {
            if (String.IsNullOrEmpty(blob))
            {
                yield break;
            }

            foreach (var line in blob.Split('\n'))
            {
                // An empty line ends the whole sequence rather than being skipped, so lines after
                // it are never read. For example, "1\t…\n2\t…\n" splits into two data lines
                // followed by "", and that trailing "" stops iteration cleanly.
                if (String.IsNullOrEmpty(line))
                {
                    yield break;
                }

                // Each line must carry at least 26 tab-separated columns (indexes 0 to 25); a
                // shorter line throws IndexOutOfRangeException. Extra columns are ignored.
                var parts = line.Split('\t');

                // Columns 0 to 4 must be plain integers in the invariant culture, otherwise
                // Int32.Parse throws and enumeration stops at this line.
                int posRequestNid = Int32.Parse(parts[0], CultureInfo.InvariantCulture);
                int itemNid = Int32.Parse(parts[1], CultureInfo.InvariantCulture);
                int cusNid = Int32.Parse(parts[2], CultureInfo.InvariantCulture);
                int qtyRequested = Int32.Parse(parts[3], CultureInfo.InvariantCulture);
                int qtyApproved = Int32.Parse(parts[4], CultureInfo.InvariantCulture);
                // Dates are kept exactly as received, with no parsing or format check, so any
                // text, including empty, passes through.
                string requestDate = parts[5];
                string approvedDate = parts[6];
                string deniedDate = parts[7];
                string readiedForPickupDate = parts[8];
                string pickupDate = parts[9];
                string placementDate = parts[10];
                string requestedBy = parts[11];
                string approvedBy = parts[12];
                string deniedBy = parts[13];
                string readiedForPickupBy = parts[14];
                string pickupBy = parts[15];
                string placedBy = parts[16];
                string requestNote = parts[17];
                string posNote = parts[18];
                string denialNote = parts[19];
                string productionNote = parts[20];
                string pickupNote = parts[21];
                string placementNote = parts[22];
                string statusString = parts[23];
                string approvalNote = parts[24];
                string scheduledRemovalDate = parts[25];

                // Column 23 is the status description text, converted to the enum. Note that
                // columns 23 to 25 come after the note columns, not in line with the other status
                // fields.
                sollevik.ePOSRequestStatus status = sollevik.ePOSRequestStatusExtensions.FromDescriptionString(statusString);

                var record = new POSRequestStatusRecord(posRequestNid, itemNid, cusNid, qtyRequested, qtyApproved, requestDate, approvedDate, deniedDate, readiedForPickupDate, pickupDate, placementDate, requestedBy, approvedBy, deniedBy, readiedForPickupBy, pickupBy, placedBy, requestNote, posNote, denialNote, productionNote, pickupNote, placementNote, status, approvalNote, scheduledRemovalDate);
                yield return record;
            }
        }
    }

    /// <summary>
    /// Read-only snapshot of one status line. All setters are private and only the constructor
    /// assigns them.
    /// </summary>
    public class POSRequestStatusRecord
    {
        public int POSRequestNid { get; private set; }
        public int ItemNid { get; private set; }
        public int CusNid { get; private set; }
        public int QtyRequested { get; private set; }
        public int QtyApproved { get; private set; }
        public string RequestDate { get; private set; }
        public string ApprovedDate { get; private set; }
        public string DeniedDate { get; private set; }
        public string ReadiedForPickupDate { get; private set; }
        public string PickupDate { get; private set; }
        public string PlacementDate { get; private set; }
        public string RequestedBy { get; private set; }
        public string ApprovedBy { get; private set; }
        public string DeniedBy { get; private set; }
        public string ReadiedForPickupBy { get; private set; }
        public string PickupBy { get; private set; }
        public string PlacedBy { get; private set; }
        public string RequestNote { get; private set; }
        public string PosNote { get; private set; }
        public string DenialNote { get; private set; }
        public string ProductionNote { get; private set; }
        public string PickupNote { get; private set; }
        public string PlacementNote { get; private set; }

        public sollevik.ePOSRequestStatus StatusEnum { get; private set; }
        /// <summary>
        /// Not stored: it is computed on every read from StatusEnum and ScheduledRemovalDate, so it
        /// can differ from the status text that was parsed.
        /// </summary>
        public string StatusString { get { return sollevik.ePOSRequestStatusExtensions.GetDescriptionString(StatusEnum, ScheduledRemovalDate); } }
        public string ApprovalNote { get; private set; }
        public string ScheduledRemovalDate { get; private set; }

        public POSRequestStatusRecord(
            int posRequestNid
            , int itemNid
            , int cusNid
            , int qtyRequested
            , int qtyApproved
            , string requestDate
            , string approvedDate
            , string deniedDate
            , string readiedForPickupDate
            , string pickupDate
            , string placementDate
            , string requestedBy
            , string approvedBy
            , string deniedBy
            , string readiedForPickupBy
            , string pickupBy
            , string placedBy
            , string requestNote
            , string posNote
            , string denialNote
            , string productionNote
            , string pickupNote
            , string placementNote
            , sollevik.ePOSRequestStatus status
            , string approvalNote
            , string scheduledRemovalDate
            )
        {
            this.POSRequestNid = posRequestNid;
            this.ItemNid = itemNid;
            this.CusNid = cusNid;
            this.QtyRequested = qtyRequested;
            this.QtyApproved = qtyApproved;
            this.RequestDate = requestDate;
            this.ApprovedDate = approvedDate;
            this.DeniedDate = deniedDate;
            this.ReadiedForPickupDate = readiedForPickupDate;
            this.PickupDate = pickupDate;
            this.PlacementDate = placementDate;
            this.RequestedBy = requestedBy;
            this.ApprovedBy = approvedBy;
            this.DeniedBy = deniedBy;
            this.ReadiedForPickupBy = readiedForPickupBy;
            this.PickupBy = pickupBy;
            this.PlacedBy = placedBy;
            this.RequestNote = requestNote;
            this.PosNote = posNote;
            this.DenialNote = denialNote;
            this.ProductionNote = productionNote;
            this.PickupNote = pickupNote;
            this.PlacementNote = placementNote;
            this.StatusEnum = status;
            this.ApprovalNote = approvalNote;
            this.ScheduledRemovalDate = scheduledRemovalDate;
        }
    }
}
