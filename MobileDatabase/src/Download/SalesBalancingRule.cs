/*
 * Holds a sales balancing rule read from a download record. It carries quantity limits for
 * customers and employees, per-nid exceptions that override those limits, the customers and items
 * the rule covers, and a from/thru date window with a period type. The constructor reads its
 * fields in a fixed order from the scanner, parsing comma lists of nids and comma lists of nid:qty
 * pairs. Callers can ask whether a date or customer is covered, which limit applies to a customer
 * or employee, and which period range or description a date falls in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sollevik;



namespace MobileDatabase.Download
{
    public class SalesBalancingRule : PlusOptionRecord
    {
        private int? _cusQtyLimit;
        private int? _empQtyLimit;
        /// <summary>
        /// Null means the rule covers every customer, and IsForCustomer relies on this.
        /// </summary>
        private RecNidSet _cusNids;
        private Dictionary<int, int> _cusExceptions;
        private Dictionary<int, int> _empExceptions;

        public eSalesBalancingRulePeriod RulePeriod { get; private set; }
        public RecNidSet ItemNids { get; private set; }
        public DateTime FromDate { get; private set; }
        public DateTime ThruDate { get; private set; }
        public string Note { get; private set; }

        public SalesBalancingRule() { }

        internal SalesBalancingRule(FieldScanner rr) : base(rr)
        {
            _cusQtyLimit = rr.FetchNullableInt();
            _empQtyLimit = rr.FetchNullableInt();
            // Each Fetch call consumes the next field, so the order of these calls must follow the
            // record layout.
            RulePeriod = (eSalesBalancingRulePeriod)(byte)rr.FetchInt();
            FromDate = rr.FetchDate();
            ThruDate = rr.FetchDate();
            string customerNidsString = rr.FetchNullableString();
            if (!string.IsNullOrEmpty(customerNidsString))
                _cusNids = new RecNidSet((from x in customerNidsString.Split(',') select int.Parse(x)));
            string itemNidString = rr.FetchField();
            if (!string.IsNullOrEmpty(itemNidString))
                ItemNids = new RecNidSet((from x in itemNidString.Split(',') select int.Parse(x)));
            string cusExceptionString = rr.FetchField();
            string empExceptionString = rr.FetchField();
            _cusExceptions = ParseExceptions(cusExceptionString);
            _empExceptions = ParseExceptions(empExceptionString);
            Note = rr.FetchField();
        }

        /// <summary>
        /// Parses "12:3,40:0" into 12→3 and 40→0. A null or empty string gives an empty dictionary.
        /// A duplicate nid makes ToDictionary throw, and a malformed number makes int.Parse throw.
        /// </summary>
        private static Dictionary<int, int> ParseExceptions(string exceptionString)
        {
            if (string.IsNullOrEmpty(exceptionString)) return new Dictionary<int, int>();
            return (from chunk in exceptionString.Split(',')
                    select chunk.Split(':'))
                   .ToDictionary(stringPair => int.Parse(stringPair[0]),
                                 stringPair => int.Parse(stringPair[1]));
        }

        /// <summary>
        /// Builds the period that contains the date, then clamps it to the rule's FromDate–ThruDate
        /// window. PerDay, and any other period, falls through to the single day. Example: for
        /// PerWeek, a Wednesday the 10th, and a rule starting the 9th, Monday the 8th to Sunday the
        /// 14th becomes the 9th to the 14th.
        /// </summary>
        public ShortDateRange GetRulePeriodDateRangeForDate(DateTime date)
        {
            var fromDate = date;
            var thruDate = date;
            switch (RulePeriod)
            {
                case eSalesBalancingRulePeriod.PerWeek:
                    fromDate = date.GetMondayOfThisWeek();
                    thruDate = fromDate.AddDays(6);
                    break;
                case eSalesBalancingRulePeriod.PerMonth:
                    fromDate = new DateTime(date.Year, date.Month, 1);
                    thruDate = date.GetLastDayOfMonth();
                    break;
                case eSalesBalancingRulePeriod.EntirePeriod:
                    fromDate = FromDate;
                    thruDate = ThruDate;
                    break;
            }
            fromDate = fromDate > FromDate ? fromDate : FromDate;
            thruDate = thruDate < ThruDate ? thruDate : ThruDate;
            return new ShortDateRange(fromDate, thruDate);
        }

        public string GetPeriodDescription(DateTime date)
        {
            switch (RulePeriod)
            {
                case eSalesBalancingRulePeriod.PerDay:
                    return date.ToString("d");
                case eSalesBalancingRulePeriod.PerWeek:
                    return string.Format("the week of {0:d}", date.GetMondayOfThisWeek());
                case eSalesBalancingRulePeriod.PerMonth:
                    return string.Format("{0:MMMM}", date);
                case eSalesBalancingRulePeriod.EntirePeriod:
                    return string.Format("the rule period between {0:d} and {1:d}", FromDate, ThruDate);
                default:
                    throw new Exception("Unknown rule period");
            }
        }

        public bool DateIsInRange(DateTime date)
        {
            // Both ends are inclusive, and the comparison includes any time of day.
            return (FromDate <= date && date <= ThruDate);
        }

        public bool IsForCustomer(int cusNid)
        {
            if (_cusNids == null) return true;
            return _cusNids.Contains(cusNid);
        }

        /// <summary>
        /// An exception entry wins over the general limit, even when the general limit is null.
        /// With no entry, the general limit is returned, and it may itself be null.
        /// </summary>
        public int? GetCustomerQtyLimit(int cusNid)
        {
            if (_cusExceptions == null) return _cusQtyLimit;
            int cusQtyException;
            if (!_cusExceptions.TryGetValue(cusNid, out cusQtyException)) return _cusQtyLimit;
            return cusQtyException;
        }

        public int? GetEmployeeQtyLimit(int empNid)
        {
            if (_empExceptions == null) return _empQtyLimit;
            int empQtyException;
            if (!_empExceptions.TryGetValue(empNid, out empQtyException)) return _empQtyLimit;
            return empQtyException;
        }
    }
}
