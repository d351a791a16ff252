using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace sollevik
{
    /// <summary>
    /// A warehouse's days without selling or delivering (holidays...), downloaded as one string:
    /// dates as yyyyMMdd separated by commas, e.g. "20241225,20250101". Empty means none.
    /// </summary>
    public static class NoSellDaysBlob
    {
        public static IEnumerable<DateTime> GetNoSellDays(string blob)
        {
            if (string.IsNullOrEmpty(blob))
                return Enumerable.Empty<DateTime>();
            return blob.Split(',').Where(x => x.Trim().Length > 0)
                .Select(x => DateTime.ParseExact(x.Trim(), "yyyyMMdd", CultureInfo.InvariantCulture)).ToArray();
        }

        /// <summary>
        /// The first day from fromDate on that is not a no-sell day.
        /// </summary>
        public static DateTime GetNextSellingDay(string blob, DateTime fromDate)
        {
            var noSellDays = new HashSet<DateTime>(GetNoSellDays(blob));
            var day = fromDate.Date;
            while (noSellDays.Contains(day))
                day = day.AddDays(1);
            return day;
        }

        /// <summary>
        /// When the warehouse has a default off-day delivery driver, an off-schedule delivery goes
        /// on the next selling day after today; null when it has none.
        /// </summary>
        public static DateTime? GetDefaultWarehouseOffScheduleNextDelivery(string blob, int? defaultOffDayDeliveryDriverNid)
        {
            if (defaultOffDayDeliveryDriverNid == null || defaultOffDayDeliveryDriverNid == 0)
                return null;
            return GetNextSellingDay(blob, DateTime.Today.AddDays(1));
        }
    }
}
