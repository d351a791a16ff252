/*
 * Checks two value types through their public operations. CaseQty stores a quantity as a count of
 * 1/fraction case packs; the tests cover its text and round-trip forms, sums across different pack
 * sizes, comparisons by amount, and alternate pack conversions. ShortDate stores a whole-day count
 * and clamps at its limits; the tests cover day counting, ISO week numbering, whole-period date
 * ranges and date-code labels that hold no date.
 */
using System;
using System.Linq;
using sollevik;
using Xunit;

namespace ralteVan.Tests
{
    public class CaseQtyTests
    {
        // Qty counts packs of 1/fraction case; text is "cases/loose", the round trip adds "x<fraction>".
        [Theory]
        [InlineData(7, 4, "1/3", "1/3x4")]
        [InlineData(8, 4, "2", "2")]
        [InlineData(-7, 4, "-1/3", "-1/3x4")]
        [InlineData(-3, 4, "-0/3", "-0/3x4")]
        [InlineData(-12, 1, "-12", "-12")]
        public void PrintsAndRoundTripsCasesAndLoosePacks(int qty, int fraction, string text, string roundTrip)
        {
            // Worked row: 7 packs of a quarter case make 1 whole case and 3 loose packs, so the
            // text is "1/3".
            CaseQty q = new CaseQty(qty, fraction);
            Assert.Equal(text, q.ToString());
            // With qty -3 and fraction 4 the text is "-0/3", which shows the sign is kept even
            // when there are no whole cases.
            Assert.Equal(roundTrip, CaseQty.GetRoundTripString(q));
            Assert.Equal(q, CaseQty.FromRoundTripString(roundTrip));
        }

        // Sums are kept in the finer of the two measures; unrelated fractions use their product and are marked mixed.
        [Theory]
        [InlineData(3, 4, 2, 4, 5, 4, false)]
        [InlineData(1, 1, 3, 4, 7, 4, false)]
        [InlineData(3, 4, 2, 1, 11, 4, false)]
        [InlineData(1, 12, 1, 4, 4, 12, false)]
        [InlineData(1, 4, 1, 12, 4, 12, false)]
        [InlineData(1, 2, 1, 3, 5, 6, true)]
        [InlineData(0, 4, 3, 1, 3, 1, false)]
        public void AddsAcrossMeasuresAndSubtractsBack(int aQty, int aFraction, int bQty, int bFraction, int qty, int fraction, bool mixed)
        {
            CaseQty a = new CaseQty(aQty, aFraction), b = new CaseQty(bQty, bFraction);
            // Worked rows: 1 twelfth plus 1 quarter (3 twelfths) is 4 of 1/12. A half plus a third
            // share no finer measure, so the sum uses sixths, 3 + 2 = 5, and is marked mixed.
            CaseQty sum = a + b;
            Assert.Equal(new object[] { (long)qty, fraction, mixed }, new object[] { sum.Qty, sum.Fraction, sum.IsMixed });
            // Values are compared as decimals because the difference can come back in a different
            // measure from a.
            Assert.Equal((decimal)a, (decimal)(sum - b));
        }

        [Fact]
        public void ComparesByAmountAcrossMeasures()
        {
            Assert.True(new CaseQty(2, 4) == new CaseQty(1, 2));
            Assert.True((CaseQty)1 == new CaseQty(4, 4));
            Assert.True(new CaseQty(3, 4) < 1);
            Assert.True(CaseQty.Zero == new CaseQty(0, 6));
            // 7 quarters is 1.75 cases, and the int conversion gives 1, so whole cases are cut and
            // not rounded.
            Assert.Equal(1, (int)new CaseQty(7, 4));
            Assert.Equal(1.75m, (decimal)new CaseQty(7, 4));
            // Distinct keeping only one value means equality and hashing agree for the same amount
            // held in different measures.
            Assert.Single(new[] { new CaseQty(1, 2), new CaseQty(2, 4) }.Distinct());
        }

        [Fact]
        public void MixedAndTooFineQuantities()
        {
            CaseQty fiveSixths = new CaseQty(1, 2) + new CaseQty(1, 3);
            // A mixed quantity prints as a decimal to four places instead of "cases/loose" text.
            Assert.Equal("0.8333", fiveSixths.ToString());
            Assert.Equal("q5f6", CaseQty.GetRoundTripString(fiveSixths));
            Assert.Equal(fiveSixths.RawValue, CaseQty.FromRoundTripString("q5f6").RawValue);

            // 5 of 1/4320 = 2.5 of 1/2160, cut to 2 and marked mixed.
            CaseQty fine = new CaseQty(5, 4320);
            Assert.Equal(new object[] { 2L, 2160, true }, new object[] { fine.Qty, fine.Fraction, fine.IsMixed });
            // A fraction of zero cannot form a pack size and must throw.
            Assert.Throws<ArgumentException>(() => new CaseQty(1, 0));
        }

        [Fact]
        public void AltPacksConvertToThePrimaryPack()
        {
            // The expected values show the conversions. "1/4" makes each alternate pack a quarter
            // case, so 3 is 3/4. AltPackConversion(4, true) makes 3 packs 3/4 case, held as 9 of
            // 1/12. AltPackConversion(6, false) makes 3 packs 18 whole cases.
            Assert.Equal(new CaseQty(3, 4).RawValue, new CaseQty(3, new AltPackConversion("1/4")).RawValue);
            Assert.Equal(new CaseQty(9, 12).RawValue, new CaseQty(3, 12, new AltPackConversion(4, true)).RawValue);
            Assert.Equal(new CaseQty(18, 1).RawValue, new CaseQty(3, new AltPackConversion(6, false)).RawValue);
        }
    }

    public class DateTests
    {
        [Fact]
        public void ShortDateCountsWholeDaysFrom1900AndClamps()
        {
            // Day 0 is 1 January 1900, and an earlier date clamps to MinValue instead of throwing.
            Assert.Equal(0, new ShortDate(new DateTime(1900, 1, 1)).DayOffset);
            ShortDate d = new ShortDate(20240305);
            Assert.Equal(new DateTime(2024, 3, 5), (DateTime)d);
            Assert.Equal(20240305, d.yyyyMMdd);
            // The time of day is dropped, so 23:59:59 on 5 March gives the same ShortDate.
            Assert.Equal(d, new ShortDate(new DateTime(2024, 3, 5, 23, 59, 59)));
            Assert.Equal(ShortDate.MinValue, new ShortDate(new DateTime(1899, 12, 31)));
            Assert.Equal(ShortDate.MinValue, ShortDate.MinValue.AddDays(-1));
            Assert.Equal(ShortDate.MaxValue, ShortDate.MaxValue.AddDays(1));
            // 2024 is a leap year, so 28 February to 1 March is 2 days.
            Assert.Equal(2, new ShortDate(20240301).Subtract(new ShortDate(20240228)));
            // 31 January plus one month lands on the last day of February, 29 February in 2024.
            Assert.Equal(new ShortDate(20240229), new ShortDate(20240131).AddMonths(1));
        }

        // 1 Jan 2024 is a Monday. Weeks run Monday to Sunday; Friday to Sunday advance to Monday.
        [Theory]
        [InlineData(20240101, 20240101, 20240102)]
        [InlineData(20240103, 20240101, 20240104)]
        [InlineData(20240105, 20240101, 20240108)]
        [InlineData(20240106, 20240101, 20240108)]
        [InlineData(20240107, 20240101, 20240108)]
        public void ShortDateWeekRules(int date, int monday, int nextWeekday) =>
            Assert.Equal(new[] { monday, nextWeekday }, new[] { new ShortDate(date).GetMonday().yyyyMMdd, ShortDate.GetNextWeekday(new ShortDate(date)).yyyyMMdd });

        // ISO 8601: week 1 holds 4 January, weeks start on Monday, days are numbered Monday 1 to Sunday 7.
        [Theory]
        [InlineData(20051018, 2005, 42, 2, 20051017)]
        [InlineData(20050101, 2004, 53, 6, 20041227)]
        [InlineData(20081229, 2009, 1, 1, 20081229)]
        [InlineData(20100103, 2009, 53, 7, 20091228)]
        [InlineData(20201231, 2020, 53, 4, 20201228)]
        [InlineData(20370101, 2037, 1, 4, 20361229)]
        public void IsoWeekOfADateAndBack(int date, int year, int week, int day, int monday)
        {
            // Worked row: Saturday 1 January 2005 falls before the week that holds 4 January, so
            // it is day 6 of 2004-W53, which starts on Monday 27 December 2004.
            IsoWeek w = new IsoWeek(new ShortDate(date));
            Assert.Equal(new[] { year, week, day, monday }, new[] { w.Year, w.Week, w.Day, w.Date.yyyyMMdd });
            // Building from the year and week must give that week's Monday back.
            Assert.Equal(monday, new IsoWeek(year, week).Date.yyyyMMdd);
            Assert.Equal(new ShortDate(monday).AddDays(6), w.EndDate);
        }

        // 2004 has 53 ISO weeks: 20 Dec 2004 to 10 Jan 2005 spans W52, W53, 2005-W01 and W02.
        [Fact]
        public void IsoWeeksSpanningA53WeekYear() =>
            Assert.Equal(new[] { 20041220, 20041227, 20050103, 20050110 },
                IsoWeek.GetIsoWeeksSpanningRangeInclusive(new DateTime(2004, 12, 20), new DateTime(2005, 1, 10)).Select(w => w.Date.yyyyMMdd).ToArray());

        // A whole month or quarter shifts to the whole next one, whatever its length.
        [Theory]
        [InlineData(20160201, 20160229, 20160301, 20160331)]
        [InlineData(20160701, 20160930, 20161001, 20161231)]
        public void ShortDateRangeShiftsByWholePeriods(int from, int thru, int nextFrom, int nextThru)
        {
            // February 2016 (29 days) must shift to all of March, and the July to September
            // quarter must shift to October to December, so the shift is by whole periods and not
            // by day count.
            ShortDateRange next = new ShortDateRange(new ShortDate(from), new ShortDate(thru)).AddPeriods(1);
            Assert.Equal(new[] { nextFrom, nextThru }, new[] { next.FromDate.yyyyMMdd, next.ThruDate.yyyyMMdd });
        }

        // Mon 29 Dec 2014 starts 2015-W01; 'm' and 'd' are the month and day numbers.
        [Theory]
        [InlineData(20141229, 20150104, "p#", "w1")]
        [InlineData(20160201, 20160229, "m/d", "2/1-29")]
        public void ShortDateRangeFormatTokens(int from, int thru, string format, string text) =>
            Assert.Equal(text, new ShortDateRange(new ShortDate(from), new ShortDate(thru)).ToString(format, null));

        // Anchor labels are digit year, month letter, day; a wrong length or an impossible date is no date.
        [Theory]
        [InlineData(eDateCodeLabelFormat.Anchor, "6F0")]
        [InlineData(eDateCodeLabelFormat.Anchor, "6F")]
        [InlineData(eDateCodeLabelFormat.yddd_Letter_Year_Skip_J, "")]
        public void DateLabelsThatHoldNoDate(eDateCodeLabelFormat format, string label) =>
            Assert.Null(DateCodeLabels.LabelToDateTimeOrNull(format, label));
    }
}
