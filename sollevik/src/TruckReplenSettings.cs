/*
 * Holds one warehouse's delivery scheduling settings: a minimum and maximum lead time, weekdays
 * excluded from delivery, per-weekday lead times, and an optional date range with its own
 * per-weekday lead times. Each weekday property reads or writes one slot of a seven-element array
 * indexed by DayOfWeek, where Sunday is 0 and Saturday is 6. GetLeadTime picks the lead time for a
 * date, GetAllowedDeliveryDates lists the non-excluded dates between MinLeadTime and MaxLeadTime
 * days ahead, and GetDefaultDeliveryDate combines the two. ToBlob and FromBlob turn the settings
 * into a 27-field pipe-separated string and back.
 */
using System;
using System.Collections.Generic;

namespace sollevik
{
	public class TruckReplenSettings
	{
		public int WhseNid { get; set; }
		public bool UseReplenishmentOrdering { get; set; }
		/// <summary>
		/// Day offsets from the given date that bound the window GetAllowedDeliveryDates walks, and
		/// MaxLeadTime also caps the search in GetDefaultDeliveryDate.
		/// </summary>
		public int MinLeadTime { get; set; }
		public int MaxLeadTime { get; set; }

		/// <summary>
		/// Exclude "d" days out of the allowed delivery dates
		/// </summary>
		private bool[] _exclude = new bool[7];
		/// <summary>
		/// The seven exclusion properties share _exclude, so setting ExcludeMonday is exactly what
		/// IsAllowedDeliveryDate later reads for any Monday.
		/// </summary>
		public bool ExcludeMonday { get { return _exclude[(int)DayOfWeek.Monday]; } set { _exclude[(int)DayOfWeek.Monday] = value; } }
		public bool ExcludeTuesday { get { return _exclude[(int)DayOfWeek.Tuesday]; } set { _exclude[(int)DayOfWeek.Tuesday] = value; } }
		public bool ExcludeWednesday { get { return _exclude[(int)DayOfWeek.Wednesday]; } set { _exclude[(int)DayOfWeek.Wednesday] = value; } }
		public bool ExcludeThursday { get { return _exclude[(int)DayOfWeek.Thursday]; } set { _exclude[(int)DayOfWeek.Thursday] = value; } }
		public bool ExcludeFriday { get { return _exclude[(int)DayOfWeek.Friday]; } set { _exclude[(int)DayOfWeek.Friday] = value; } }
		public bool ExcludeSaturday { get { return _exclude[(int)DayOfWeek.Saturday]; } set { _exclude[(int)DayOfWeek.Saturday] = value; } }
		public bool ExcludeSunday { get { return _exclude[(int)DayOfWeek.Sunday]; } set { _exclude[(int)DayOfWeek.Sunday] = value; } }

		/// <summary>
		/// Effectively a second, higher value min lead time
		/// Empty lead times can usually be treated as MinLeadTime
		/// </summary>
		private int?[] _leadTime = new int?[7];
		/// <summary>
		/// A null weekday lead time makes GetLeadTime fall back to MinLeadTime for that weekday.
		/// </summary>
		public int? LeadTimeMonday { get { return _leadTime[(int)DayOfWeek.Monday]; } set { _leadTime[(int)DayOfWeek.Monday] = value; } }
		public int? LeadTimeTuesday { get { return _leadTime[(int)DayOfWeek.Tuesday]; } set { _leadTime[(int)DayOfWeek.Tuesday] = value; } }
		public int? LeadTimeWednesday { get { return _leadTime[(int)DayOfWeek.Wednesday]; } set { _leadTime[(int)DayOfWeek.Wednesday] = value; } }
		public int? LeadTimeThursday { get { return _leadTime[(int)DayOfWeek.Thursday]; } set { _leadTime[(int)DayOfWeek.Thursday] = value; } }
		public int? LeadTimeFriday { get { return _leadTime[(int)DayOfWeek.Friday]; } set { _leadTime[(int)DayOfWeek.Friday] = value; } }
		public int? LeadTimeSaturday { get { return _leadTime[(int)DayOfWeek.Saturday]; } set { _leadTime[(int)DayOfWeek.Saturday] = value; } }
		public int? LeadTimeSunday { get { return _leadTime[(int)DayOfWeek.Sunday]; } set { _leadTime[(int)DayOfWeek.Sunday] = value; } }
		
		/// <summary>
		/// Date range for the Special settings
		/// NULL Start = before Epoch = all time
		/// NULL End = no end date
		/// </summary>
		public DateTime? SpecialScheduleStartDate { get; set; }
		/// <summary>
		/// Both bounds are compared as full DateTime values in ShouldUseSpecialConfig, time of day
		/// included.
		/// </summary>
		public DateTime? SpecialScheduleEndDate { get; set; }
		
		/// <summary>
		/// For the specified special date range (inc. start and end dates), use special lead times in place of the normal ones
		/// Any null values can fallback to normal LT, then min LT
		/// </summary>
		private int?[] _specialLeadTime = new int?[7];
		/// <summary>
		/// A null special lead time falls back to the normal weekday lead time, then to
		/// MinLeadTime.
		/// </summary>
		public int? SpecialLeadTimeMonday { get { return _specialLeadTime[(int)DayOfWeek.Monday]; } set { _specialLeadTime[(int)DayOfWeek.Monday] = value; } }
		public int? SpecialLeadTimeTuesday { get { return _specialLeadTime[(int)DayOfWeek.Tuesday]; } set { _specialLeadTime[(int)DayOfWeek.Tuesday] = value; } }
		public int? SpecialLeadTimeWednesday { get { return _specialLeadTime[(int)DayOfWeek.Wednesday]; } set { _specialLeadTime[(int)DayOfWeek.Wednesday] = value; } }
		public int? SpecialLeadTimeThursday { get { return _specialLeadTime[(int)DayOfWeek.Thursday]; } set { _specialLeadTime[(int)DayOfWeek.Thursday] = value; } }
		public int? SpecialLeadTimeFriday { get { return _specialLeadTime[(int)DayOfWeek.Friday]; } set { _specialLeadTime[(int)DayOfWeek.Friday] = value; } }
		public int? SpecialLeadTimeSaturday { get { return _specialLeadTime[(int)DayOfWeek.Saturday]; } set { _specialLeadTime[(int)DayOfWeek.Saturday] = value; } }
		public int? SpecialLeadTimeSunday { get { return _specialLeadTime[(int)DayOfWeek.Sunday]; } set { _specialLeadTime[(int)DayOfWeek.Sunday] = value; } }

		/// <summary>
		/// The constructor applies these defaults, and FromBlob uses DefaultMaxLeadTime when the
		/// max field is empty.
		/// </summary>
		public const int DefaultMinLeadTime = 0;
		public const int DefaultMaxLeadTime = 30;
		public TruckReplenSettings()
		{
			MinLeadTime = DefaultMinLeadTime;
			MaxLeadTime = DefaultMaxLeadTime;
		}

		/// <summary>
		/// Checks only the weekday exclusion flag; whether the date lies inside the lead time
		/// window is left to GetAllowedDeliveryDates.
		/// </summary>
		public bool IsAllowedDeliveryDate(DateTime date)
		{
			var dayOfWeek = date.DayOfWeek;
			var excluded = _exclude[(int)dayOfWeek];
			return !excluded;
		}

		/// <summary>
		/// Returns true when both bounds are null. With a start of March 1 and an end of March 10,
		/// a today of March 10 at midnight passes both checks and returns true, while March 11
		/// fails the end check.
		/// </summary>
		public bool ShouldUseSpecialConfig(DateTime today)
		{
			if (SpecialScheduleStartDate != null)
			{
				if(today < SpecialScheduleStartDate.Value)
				{
					return false;
				}
			}
			if (SpecialScheduleEndDate != null)
			{
				if (SpecialScheduleEndDate.Value < today)
				{
					return false;
				}
			}
			return true;
		}
		
		/// <summary>
		/// Resolution order is special lead time, then normal lead time, then MinLeadTime. For a
		/// Monday inside the special range with SpecialLeadTimeMonday null and LeadTimeMonday 3,
		/// the result is 3; if both are null it is MinLeadTime.
		/// </summary>
		public int GetLeadTime(DateTime today)
		{
			var dayOfWeek = today.DayOfWeek;
			var useSpecial = ShouldUseSpecialConfig(today);
			int? leadTime;
			
			if(useSpecial)
			{
				leadTime = _specialLeadTime[(int)dayOfWeek];
				if (leadTime == null)
				{
					leadTime = _leadTime[(int)dayOfWeek];
					return leadTime ?? MinLeadTime;
				}
				return leadTime.Value;
			}
			else
			{
				leadTime = _leadTime[(int)dayOfWeek];
				return leadTime ?? MinLeadTime;
			}
		}

		/// <summary>
		/// Starts at today plus the chosen lead time and steps one day at a time until it finds an
		/// allowed date or reaches today plus MaxLeadTime. For a Friday with lead time 1 and
		/// weekends excluded, Saturday and Sunday are skipped and Monday is returned. If nothing is
		/// found, the stopping date is returned even when it is excluded, and a lead time past
		/// MaxLeadTime returns the seed date unchanged.
		/// </summary>
		public DateTime GetDefaultDeliveryDate(DateTime today)
		{
			var minLeadTime = GetLeadTime(today);
			var seedDate = today.AddDays(minLeadTime);
			var endDate = today.AddDays(MaxLeadTime);
			// All dates come from AddDays on the same today, so they share its time of day and the
			// HashSet lookup matches them exactly.
			var allowedDays = new HashSet<DateTime>(GetAllowedDeliveryDates(today));
			var date = seedDate;
			for (; date < endDate && !allowedDays.Contains(date); date = date.AddDays(1)) { }
			return date;
		}

		/// <summary>
		/// Yields lazily, with both ends included, so each enumeration reads the current settings;
		/// if MinLeadTime exceeds MaxLeadTime nothing is yielded.
		/// </summary>
		public IEnumerable<DateTime> GetAllowedDeliveryDates(DateTime today)
		{
			var day = today.AddDays(MinLeadTime);
			var lastDay = today.AddDays(MaxLeadTime);
			while (day <= lastDay)
			{
				var isAllowed = IsAllowedDeliveryDate(day);
				if (isAllowed)
				{
					yield return day;
				}
				day = day.AddDays(1);
			}
		}

		#region Serialization

		/// <summary>
		/// Field order must match the indices FromBlob reads: flags are written as "1" or "0", null
		/// values as empty strings, and dates as MMddyyyy, which drops the time of day.
		/// </summary>
		public static string ToBlob(TruckReplenSettings settings)
		{
			var values = new string[]
			{
				settings.WhseNid.ToString(),
				settings.UseReplenishmentOrdering ? "1" : "0",
				settings.MinLeadTime.ToString(),
				settings.MaxLeadTime.ToString(),
				settings.ExcludeMonday ? "1" : "0",
				settings.ExcludeTuesday ? "1" : "0",
				settings.ExcludeWednesday ? "1" : "0",
				settings.ExcludeThursday ? "1" : "0",
				settings.ExcludeFriday ? "1" : "0",
				settings.ExcludeSaturday ? "1" : "0",
				settings.ExcludeSunday ? "1" : "0",
				settings.LeadTimeMonday == null ? "" : settings.LeadTimeMonday.Value.ToString(),
				settings.LeadTimeTuesday == null ? "" : settings.LeadTimeTuesday.Value.ToString(),
				settings.LeadTimeWednesday == null ? "" : settings.LeadTimeWednesday.Value.ToString(),
				settings.LeadTimeThursday == null ? "" : settings.LeadTimeThursday.Value.ToString(),
				settings.LeadTimeFriday == null ? "" : settings.LeadTimeFriday.Value.ToString(),
				settings.LeadTimeSaturday == null ? "" : settings.LeadTimeSaturday.Value.ToString(),
				settings.LeadTimeSunday == null ? "" : settings.LeadTimeSunday.Value.ToString(),
				settings.SpecialScheduleStartDate == null ? "" : settings.SpecialScheduleStartDate.Value.ToString("MMddyyyy"),
				settings.SpecialScheduleEndDate == null ? "" : settings.SpecialScheduleEndDate.Value.ToString("MMddyyyy"),
				settings.SpecialLeadTimeMonday == null ? "" : settings.SpecialLeadTimeMonday.Value.ToString(),
				settings.SpecialLeadTimeTuesday == null ? "" : settings.SpecialLeadTimeTuesday.Value.ToString(),
				settings.SpecialLeadTimeWednesday == null ? "" : settings.SpecialLeadTimeWednesday.Value.ToString(),
				settings.SpecialLeadTimeThursday == null ? "" : settings.SpecialLeadTimeThursday.Value.ToString(),
				settings.SpecialLeadTimeFriday == null ? "" : settings.SpecialLeadTimeFriday.Value.ToString(),
				settings.SpecialLeadTimeSaturday == null ? "" : settings.SpecialLeadTimeSaturday.Value.ToString(),
				settings.SpecialLeadTimeSunday == null ? "" : settings.SpecialLeadTimeSunday.Value.ToString()
			};

			// The pipe works as a separator because no field holds one: each is a number, a flag
			// or a digit-only date.
			return string.Join("|", values);
		}

		/// <summary>
		/// A null or empty blob gives default settings. Otherwise the split must produce at least
		/// 27 fields, or indexing throws, and a non-numeric or badly formatted field makes
		/// int.Parse or ParseExact throw.
		/// </summary>
		public static TruckReplenSettings FromBlob(string blob)
		{
			if (string.IsNullOrEmpty(blob))
			{
				return new TruckReplenSettings();
			}
			string[] values = blob.Split(new Char[] { '|' });
			// The initializer runs after the constructor, so parsed values replace the defaults;
			// an empty min field becomes 0 and an empty max field becomes DefaultMaxLeadTime.
			TruckReplenSettings settings = new TruckReplenSettings()
			{
				WhseNid = int.Parse(values[0]),
				UseReplenishmentOrdering = values[1] == "1",
				MinLeadTime = string.IsNullOrEmpty(values[2]) ? 0 : int.Parse(values[2]),
				MaxLeadTime = string.IsNullOrEmpty(values[3]) ? DefaultMaxLeadTime : int.Parse(values[3]),

				ExcludeMonday = values[4] == "1",
				ExcludeTuesday = values[5] == "1",
				ExcludeWednesday = values[6] == "1",
				ExcludeThursday = values[7] == "1",
				ExcludeFriday = values[8] == "1",
				ExcludeSaturday = values[9] == "1",
				ExcludeSunday = values[10] == "1",

				LeadTimeMonday = string.IsNullOrEmpty(values[11]) ? (int?)null : int.Parse(values[11]),
				LeadTimeTuesday = string.IsNullOrEmpty(values[12]) ? (int?)null : int.Parse(values[12]),
				LeadTimeWednesday = string.IsNullOrEmpty(values[13]) ? (int?)null : int.Parse(values[13]),
				LeadTimeThursday = string.IsNullOrEmpty(values[14]) ? (int?)null : int.Parse(values[14]),
				LeadTimeFriday = string.IsNullOrEmpty(values[15]) ? (int?)null : int.Parse(values[15]),
				LeadTimeSaturday = string.IsNullOrEmpty(values[16]) ? (int?)null : int.Parse(values[16]),
				LeadTimeSunday = string.IsNullOrEmpty(values[17]) ? (int?)null : int.Parse(values[17]),

				SpecialScheduleStartDate = string.IsNullOrEmpty(values[18]) ? (DateTime?)null : DateTime.ParseExact(values[18], "MMddyyyy", null),
				SpecialScheduleEndDate = string.IsNullOrEmpty(values[19]) ? (DateTime?)null : DateTime.ParseExact(values[19], "MMddyyyy", null),

				SpecialLeadTimeMonday = string.IsNullOrEmpty(values[20]) ? (int?)null : int.Parse(values[20]),
				SpecialLeadTimeTuesday = string.IsNullOrEmpty(values[21]) ? (int?)null : int.Parse(values[21]),
				SpecialLeadTimeWednesday = string.IsNullOrEmpty(values[22]) ? (int?)null : int.Parse(values[22]),
				SpecialLeadTimeThursday = string.IsNullOrEmpty(values[23]) ? (int?)null : int.Parse(values[23]),
				SpecialLeadTimeFriday = string.IsNullOrEmpty(values[24]) ? (int?)null : int.Parse(values[24]),
				SpecialLeadTimeSaturday = string.IsNullOrEmpty(values[25]) ? (int?)null : int.Parse(values[25]),
				SpecialLeadTimeSunday = string.IsNullOrEmpty(values[26]) ? (int?)null : int.Parse(values[26])
			};

			return settings;
		}
		#endregion
	}
}
