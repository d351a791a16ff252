/*
 * Holds small carrier types for cache data. A placement pairs location text with a list of
 * equipment records, and a fetch result reports a fault, a message or a completed download.
 * GoalInfo looks up an incentive program and a goal by nid from the cache's download once, in its
 * constructor. It then answers most of its properties from those two records, with customer,
 * quantity and status values stored beside them. An ad alert compliance entry keeps three flags
 * and packs them into one number written as text.
 */
using System;
using System.Collections.Generic;
using sollevik;
using sollevik.PricingLogic;
using Microsoft.VisualBasic;
using System.Globalization;


namespace MobileDatabase
{
    public class VendMachinePlacement
    {
        public string LocationText { get; private set; }
        public List<Download.Equipment> Equipment { get; private set; }

        /// <summary>
        /// The constructor stores the list reference it is given, so later changes to that list
        /// show through Equipment.
        /// </summary>
        public VendMachinePlacement(string LocationText, List<Download.Equipment> Equipment)
        {
            this.LocationText = LocationText;
            this.Equipment = Equipment;
        }
    }
    public class AsyncGoalsFetchResults
    {
        public enum Result
        {
            Fault,
            Message,
            Downloaded,
        }

        public Result FetchResult { get; set; }

        public string Message { get; set; }
    }

    public class GoalInfo
    {
        /// <summary>
        /// Set only by the constructor; every program and goal property below reads from these two
        /// records.
        /// </summary>
        private Download.MboIncentiveProgram IncentiveProgram;
        private Download.MboGoal Goal;

        public int IncentiveProgramNid
        {
            get { return IncentiveProgram.RecNid; }
        }

        public string IncentiveProgramName
        {
            get { return IncentiveProgram.RecName; }
        }

        public DateTime IncentiveProgramStartDate
        {
            get { return IncentiveProgram.FromDate; }
        }

        public DateTime IncentiveProgramEndDate
        {
            get { return IncentiveProgram.ThruDate; }
        }

        public string IncentiveProgramDateRangeDescription
        {
            get
            {
                // No culture is passed, so the '/' in the pattern becomes the current culture's
                // date separator. Each end is written as a two-digit month, day and year, and the
                // two are joined by " - ".
                return IncentiveProgramStartDate.ToString("MM/dd/yy") + " - " + IncentiveProgramEndDate.ToString("MM/dd/yy");
            }
        }

        public string IncentiveProgramDescription
        {
            get { return IncentiveProgram.Description; }
        }

        public string GoalDescription
        {
            get { return Goal.Description; }
        }

        public int GoalNid
        {
            get { return Goal.RecNid; }
        }

        public string GoalName
        {
            get { return Goal.RecName; }
        }

        public int EmpNid
        {
            get;
            private set;
        }

        public int CusNid
        {
            get;
            private set;
        }

        public int GoalQty
        {
            get;
            private set;
        }

        /// <summary>
        /// Unlike GoalQty, this can change after construction; OriginalActualQty keeps the
        /// constructed value so the two can be compared.
        /// </summary>
        public int ActualQty
        {
            get;
            set;
        }

        public bool IsCaseDisplay
        {
            get { return Goal.IsCaseDisplay; }
        }

        public bool IsAccomplishmentGoal
        {
            get { return Goal.IsAccomplishmentGoal; }
        }

        public bool IsDistributionGoal
        {
            get { return Goal.IsDistributionGoal; }
        }

        public bool IsSalesGoal
        {
            get { return Goal.IsSalesGoal; }
        }

        public bool IsBasedOnCE
        {
            get { return Goal.IsBasedOnCE; }
        }

        public int ItemNid
        {
            get { return Goal.ItemNid; }
        }

        public DateTime? EntryTime
        {
            get;
            set;
        }

        public string Status
        {
            get;
            set;
        }

        public int OriginalActualQty
        {
            get;
            private set;
        }

        public GoalInfo(MobileCache mobileCache, int incentiveProgramNid, int goalNid, int cusNid, int goalQty, int actualQty, DateTime? entryTime, string status)
        {
            this.IncentiveProgram = mobileCache.MobileDownload.MboIncentiveProgram(incentiveProgramNid);
            this.Goal = mobileCache.MobileDownload.MboGoal(goalNid);
            // The employee comes from the cache's route employee, not from a parameter.
            this.EmpNid = mobileCache.RouteEmpNid;
            this.CusNid = cusNid;
            this.GoalQty = goalQty;
            this.ActualQty = actualQty;
            // Snapshot of the starting actual quantity; later writes to ActualQty leave it
            // unchanged.
            this.OriginalActualQty = actualQty;
            this.EntryTime = entryTime;
            this.Status = status;
        }
    }

    public class AdAlertComplianceEntry
    {
        /// <summary>
        /// Each value is a distinct power of two, so any mix of flags sums to a unique number
        /// without overlap.
        /// </summary>
        public enum ComplianceType
        {
            IsDisplayCompliant = 1,
            IsPOSCompliant = 2,
            IsPriceCompliant = 4,
            /// <summary>
            /// GetComplianceEncoding never adds this value, so its result stays within 0 to 7.
            /// </summary>
            NoComplianceLogEntry = 8
        }

        private int cusNid;
        private bool isPriceCompliant;
        private bool isPOSCompliant;
        private bool isDisplayCompliant;

        public int CusNid
        {
            get { return cusNid; }
            set { cusNid = value; }
        }

        public bool IsPriceCompliant
        {
            get { return isPriceCompliant; }
            set { isPriceCompliant = value; }
        }

        public bool IsPOSCompliant
        {
            get { return isPOSCompliant; }
            set { isPOSCompliant = value; }
        }

        public bool IsDisplayCompliant
        {
            get { return isDisplayCompliant; }
            set { isDisplayCompliant = value; }
        }



        public AdAlertComplianceEntry(int cusNid, bool isPriceCompliant, bool isPOSCompliant, bool isDisplayCompliant)
        {
            this.cusNid = cusNid;
            this.isPriceCompliant = isPriceCompliant;
            this.isPOSCompliant = isPOSCompliant;
            this.isDisplayCompliant = isDisplayCompliant;
        }


        /// <summary>
        /// Adds the value of each set flag. For example, price and display compliant gives 4 + 1 =
        /// 5 and returns "5", and no flags set returns "0". Invariant culture keeps the digits
        /// fixed.
        /// </summary>
        public string GetComplianceEncoding()
        {
            // A byte is enough, since the largest sum, 4 + 2 + 1, is 7.
            byte encoding = 0;
            if (IsPriceCompliant)
            {
                encoding += (int)AdAlertComplianceEntry.ComplianceType.IsPriceCompliant;
            }

            if (IsPOSCompliant)
            {
                encoding += (int)AdAlertComplianceEntry.ComplianceType.IsPOSCompliant;
            }

            if (IsDisplayCompliant)
            {
                encoding += (int)AdAlertComplianceEntry.ComplianceType.IsDisplayCompliant;
            }
            return encoding.ToString(CultureInfo.InvariantCulture);
        }
    }
}
