/*
 * Merges day ranges into the fewest non-overlapping ranges that cover the same days, yielded in
 * date order. Ranges with zero or negative days are dropped first. Each remaining range marks its
 * days in a bool array that spans from the earliest start to the latest end, and each run of
 * marked days then becomes one range.
 */
using System.Collections.Generic;
using System.Linq;

namespace sollevik {
	public static class ExtendsShortDateRange {
		public static IEnumerable<ShortDateRange> Collapse(this IEnumerable<ShortDateRange> allRanges) {
			ShortDateRange[] workArray = allRanges.Where(x => x.NumberOfDays > 0).ToArray();
			if (workArray.Length == 0) {
			} else if (workArray.Length == 1) {
				// A single range is returned as it is, without the array pass.
				yield return workArray.First();
			} else {
				ShortDate earliestDate = workArray.Min(x => x.FromDate);
				ShortDate latestDate = workArray.Max(x => x.ThruDate);

				int numberOfDays = latestDate.Subtract(earliestDate) + 1;
				bool[] masterArray = new bool[numberOfDays];

				foreach (ShortDateRange dateRange in workArray) {
					int startsAt = dateRange.FromDate.Subtract(earliestDate);
					for (int index = 0; index < dateRange.NumberOfDays; index++) {
						// Example: a range starting on Jan 1 for 3 days and one starting on Jan 3
						// for 2 days mark indexes 0 to 3, which gives one range from Jan 1 for 4
						// days; an unmarked day between them would split the result into two
						// ranges.
						masterArray[startsAt + index] = true;
					}
				}
				int latestRangeNumberOfDays = 0;
				ShortDate latestRangeFromDate = ShortDate.MinValue;
				for (int index = 0; index < numberOfDays; index++) {
					if (masterArray[index]) {
						if (latestRangeNumberOfDays == 0) {
							latestRangeNumberOfDays = 1;
							latestRangeFromDate = earliestDate.AddDays(index);
						} else {
							latestRangeNumberOfDays++;
						}
					} else {
						if (latestRangeNumberOfDays > 0) {
							yield return new ShortDateRange(latestRangeFromDate, latestRangeNumberOfDays);
							latestRangeNumberOfDays = 0;
						}
					}
				}
				if (latestRangeNumberOfDays > 0) {
					yield return new ShortDateRange(latestRangeFromDate, latestRangeNumberOfDays);
					latestRangeNumberOfDays = 0;
				}
			}
		}
	}
}
