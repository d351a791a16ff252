/*
 * Groups tax schedule detail rows from a text blob by tax schedule nid and serves each group
 * through an indexer.
 */
using System.Collections.Generic;

using sollevik;

namespace MobileDatabase.Download {
    public class TaxScheduleDetails {
        // We use a dictionary into lists because we expect the number of tax schedules to be small, e.g., on the order of 10.
        public List<TaxScheduleDetailRecord> this[int taxScheduleNid] {
            // An unknown nid returns a new empty list that is not stored, so anything added to it
            // does not persist.
            get {
                List<TaxScheduleDetailRecord> taxScheduleDetails;
                if (!_scheduleDetailsByTaxScheduleNid.TryGetValue(taxScheduleNid, out taxScheduleDetails))
                    return new List<TaxScheduleDetailRecord>();
                return taxScheduleDetails;
            }
        }

        Dictionary<int, List<TaxScheduleDetailRecord>> _scheduleDetailsByTaxScheduleNid = new Dictionary<int, List<TaxScheduleDetailRecord>>();

        public TaxScheduleDetails(string taxScheduleDetailsBlob) {
            var sb = new FieldScanner(taxScheduleDetailsBlob);
            while (sb.HasField) {
                // Each line holds five integers. The three percentages arrive in hundredths, so
                // 825 becomes 8.25, and then BumpToNextLine moves on to the next row.
                int nid = sb.FetchInt();
                int taxScheduleNid = sb.FetchInt();
                decimal pct1 = (decimal)sb.FetchInt() / 100;
                decimal pct2 = (decimal)sb.FetchInt() / 100;
                decimal pct3 = (decimal)sb.FetchInt() / 100;
                sb.BumpToNextLine();

                List<TaxScheduleDetailRecord> taxScheduleDetails;
                // The first row for a schedule creates its list; rows keep their blob order within
                // each list.
                if (!_scheduleDetailsByTaxScheduleNid.TryGetValue(taxScheduleNid, out taxScheduleDetails))
                    _scheduleDetailsByTaxScheduleNid[taxScheduleNid] = taxScheduleDetails = new List<TaxScheduleDetailRecord>();
                taxScheduleDetails.Add(new TaxScheduleDetailRecord(nid, taxScheduleNid, pct1, pct2, pct3));
            }
        }
    }
}
