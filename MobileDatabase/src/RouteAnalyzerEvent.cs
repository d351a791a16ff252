/*
 * Holds one timed route event for an employee, optionally tied to a customer, and flags it when it
 * lacks an end time.
 */
using System;

namespace MobileDatabase
{
    public class RouteAnalyzerEvent
    {
        #region Public: Properties

        public int EmpNid { get; set; }
        public int? CusNid { get; set; }
        public string Description { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public string Details { get; set; }
        public string WarningFlag
        {
            get
            {
                // The warning appears whenever EndTime is unset; once an end time exists,
                // WarningFlag is null.
                if (!EndTime.HasValue)
                    return "No END Time";
                return null;
            }
        }

        #endregion Public: Properties

        #region Public: Methods

        public override string ToString()
        {
            return String.Format("{0}: {1}", StartTime, Description);
        }

        #endregion Public: Methods
    }
}
