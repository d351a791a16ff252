/*
 * Works out when a delivery is due from a credit calendar, and packs the calendar's entries into a
 * semicolon-separated text blob and back. GetDueDate tries explicit entries first, then a
 * day-of-month rule, then a plain day count. The two blob methods are inverses: each entry stores
 * its thru date as days after the previous thru date, its due date as days after the thru date,
 * and its delinquent date as days after the due date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;

namespace sollevik
{
	public class CreditCalendarDueDateEntry 
	{
		public ShortDate ThruDate { get; set; }
		public ShortDate DueDate { get; set; }
		public ShortDate DelinquentDate { get; set; }
		public int DueDateDelta { get { return DueDate.Subtract(ThruDate); } }
		public int DelinquentDateDelta { get { return DelinquentDate.Subtract(DueDate); } }

		public static ShortDate GetDueDate(
			int DaysToPay, 
			int DayOfMonth, 
			CreditCalendarDueDateEntry[] DueDateEntries, 
			ShortDate DeliveryDate)
		{
			
			if (DueDateEntries != null)
			{
				// Sorting makes the earliest thru date on or after the delivery date win. If no
				// entry covers the delivery date, the rules below apply.
				foreach (var dd in DueDateEntries.OrderBy(y => y.ThruDate))
				{
					if (DeliveryDate <= dd.ThruDate)
						return dd.DueDate;
				}
			}

			if (DayOfMonth >= 1)
			{
				DateTime t = (DateTime)DeliveryDate;
				// Example with DayOfMonth 15: a delivery on the 20th moves to the next month and
				// gets that month's last day, while a delivery on the 10th gets the last day of
				// its own month.
				if (t.Day > DayOfMonth)
				{
					t = t.AddMonths(1);
				}

				DateTime FinalDay = new DateTime(t.Year, t.Month, 1).AddMonths(1).AddDays(-1);
				return (ShortDate)FinalDay;
			}
			return DeliveryDate.AddDays(DaysToPay);
		}

		public static IEnumerable<CreditCalendarDueDateEntry> GetFromDueDateBlob(string DueDateBlob)
		{
			if (! string.IsNullOrEmpty(DueDateBlob))
			{
				var fs = ShortDate.MinValue;
				foreach (var i in DueDateBlob.Split(';'))
				{
					string s2 = i;
					string[] xxx = s2.Split(',');
					// A lone number is a yyyyMMdd base date, and the thru offsets after it add up
					// from there. For example, "20240101;0,30,10;31,30,10" yields thru Jan 1 due
					// Jan 31, then thru Feb 1 due Mar 2 delinquent Mar 12.
					if (xxx.Length == 1)
					{
						fs = new ShortDate(int.Parse(xxx[0], CultureInfo.InvariantCulture));
						continue;
					}

					int thru = int.Parse(xxx[0], CultureInfo.InvariantCulture);
					int duedate = int.Parse(xxx[1], CultureInfo.InvariantCulture);
					int deliqdate = int.Parse(xxx[2], CultureInfo.InvariantCulture);

					fs = fs.AddDays(thru);


					yield return new CreditCalendarDueDateEntry 
					{ 
						ThruDate = fs,
						DueDate = fs.AddDays(duedate),
						DelinquentDate = fs.AddDays(duedate).AddDays(deliqdate)
					};
				}
			}
		}

		public static string GetDueDateBlob(IEnumerable<CreditCalendarDueDateEntry> entries)
		{
			var x = entries
				.OrderBy(y => y.ThruDate)
				.ToArray();

			if (x.Length == 0)
				return "";

			var v = new StringBuilder();
			ShortDate ThruDate = x[0].ThruDate;
			v.AppendFormat(ThruDate.yyyyMMdd.ToString(CultureInfo.InvariantCulture));
			foreach (var i in x)
			{
				int dlt = i.ThruDate.Subtract(ThruDate);
				v.AppendFormat(";{0},{1},{2}",
					dlt.ToString(CultureInfo.InvariantCulture),
					i.DueDateDelta.ToString(CultureInfo.InvariantCulture),
					i.DelinquentDateDelta.ToString(CultureInfo.InvariantCulture));
				ThruDate = i.ThruDate;
			}

			return v.ToString();
		}
	}
}
