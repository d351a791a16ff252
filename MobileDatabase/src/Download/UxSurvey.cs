/*
 * A survey record giving a description, a date range, target customer nids, a scoring flag and
 * mandatory rules, read in a fixed field order after the base record. The Mandatory properties
 * combine isMandatory with the frequency flags, so each one returns false when the survey is not
 * mandatory.
 */
using System;

using MobileDatabase.Upload;
using sollevik;

namespace MobileDatabase.Download {
    public class UxSurvey : PlusOptionRecord {
        public UxSurvey() {
        }

        public int UxSurveyNid { get { return RecNid; } }
        public string Description { get { return description; } }
        public bool IsMandatory { get { return isMandatory; } }
        /// <summary>
        /// True only for a mandatory survey with none of the one-time, weekly, bi-weekly or monthly
        /// flags set.
        /// </summary>
        public bool MandatoryAlways { get { return isMandatory && (!isMandatoryOneTime) && (!isMandatoryWeekly) && (!isMandatoryBiWeekly) && (!isMandatoryMonthly); } }
        public bool MandatoryOneTime { get { return isMandatory && isMandatoryOneTime; } }
        public bool MandatoryWeekly { get { return isMandatory && isMandatoryWeekly; } }
        public bool MandatoryBiWeekly { get { return isMandatory && isMandatoryBiWeekly; } }
        public bool MandatoryMonthly { get { return isMandatory && isMandatoryMonthly; } }
        public int MandatoryThresholdInDays { get { return mandatoryThresholdInDays; } }
        public bool IsScoreable { get { return isScoreable; } }
        public DateTime FromDate { get { return fromDate; } }
        public DateTime ThruDate { get { return thruDate; } }
        public int[] CusNids { get { return cusNids; } }


        bool isMandatory = false;
        bool isMandatoryOneTime = false;
        bool isMandatoryWeekly = false;
        bool isMandatoryBiWeekly = false;
        bool isMandatoryMonthly = false;
        int mandatoryThresholdInDays = 0;
        bool isScoreable = false;
        DateTime fromDate;
        DateTime thruDate;
        int[] cusNids;
        string description = "";

        internal UxSurvey(FieldScanner rr)
            : base(rr) {
            description = rr.FetchField();
            isMandatory = rr.FetchBool();
            fromDate = rr.FetchDate();
            thruDate = rr.FetchDate();
            // A thru date read as DateTime.MinValue is treated as having no end. This keeps
            // IsActive true for every date on or after fromDate.
            if (thruDate == DateTime.MinValue)
                thruDate = DateTime.MaxValue;
            // There is one slot per comma-separated piece. Pieces that Misc.IntTryParse rejects
            // become 0, so "12,x" yields 12 and 0.
            string[] custs = rr.FetchField().Split(',');
            cusNids = new int[custs.Length];
            for (int i = 0; i < cusNids.Length; ++i) {
                int nid = 0;
                bool ok = Misc.IntTryParse(custs[i], out nid);
                if (ok)
                    cusNids[i] = nid;
                else
                    cusNids[i] = 0;
            }
            // The remaining flags follow the customer list in this order in the record.
            isScoreable = rr.FetchBool();
            isMandatoryOneTime = rr.FetchBool();
            mandatoryThresholdInDays = rr.FetchInt();
            isMandatoryWeekly = rr.FetchBool();
            isMandatoryBiWeekly = rr.FetchBool();
            isMandatoryMonthly = rr.FetchBool();
        }

        internal bool IsActive(DateTime date) {
            // Compares only the date part of the argument, and both ends of the range are
            // inclusive.
            return (date.Date >= fromDate && date.Date <= thruDate);
        }
    }
}
