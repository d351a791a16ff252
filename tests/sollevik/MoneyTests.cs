/*
 * Checks the fixed-scale money types, which the raw values show are stored as whole units of their
 * last place: hundredths for Money2 and Decimal2, ten-thousandths for Money4. It covers rounding
 * into each scale, conversions between them, out-of-range and overflow errors, parsing and
 * printing. MoneyX's scale follows the process-wide MoneyX.Decimals. Its tests share the
 * "MoneyX.Decimals" collection so that xUnit runs them one at a time with other tests in that
 * collection, and each one runs through Under so that the setting is put back afterwards.
 */
using System;
using System.Globalization;
using sollevik;
using Xunit;

namespace ralteVan.Tests
{
    /// <summary>Money2, Money4 and Decimal2: fixed scales, rounding half away from zero.</summary>
    public class MoneyTests
    {
        /// <summary>
        /// Worked row: 0.125 is 12.5 hundredths, which rounds away from zero to 13; -0.004 is -0.4
        /// hundredths, which gives 0 cents but exactly -40 in Money4.
        /// </summary>
        [Theory]
        [InlineData(0.125, 13, 1250)]
        [InlineData(-0.125, -13, -1250)]
        [InlineData(-0.004, 0, -40)]
        [InlineData(1.23455, 123, 12346)]
        [InlineData(-1.23455, -123, -12346)]
        public void RoundHalfAwayFromZeroAtTheirScale(double value, int centsRaw, int money4Raw)
        {
            Assert.Equal(centsRaw, new Money2((decimal)value).GetRawValue());
            Assert.Equal(centsRaw, new Decimal2((decimal)value).GetRawValue());
            Assert.Equal(money4Raw, new Money4((decimal)value).GetRawValue());
            // Narrowing Money4 to cents rounds the same way; widening cents is exact.
            Assert.Equal(centsRaw, ((Money2)Money4.FromRawValue(money4Raw)).GetRawValue());
            // Money2Long is expected to narrow from Money4 exactly as Money2 does.
            Assert.Equal(centsRaw, ((Money2Long)Money4.FromRawValue(money4Raw)).GetRawValue());
            // One cent is 100 ten-thousandths, so 13 cents must widen to 1300 raw.
            Assert.Equal(centsRaw * 100, ((Money4)Money2.FromRawValue(centsRaw)).GetRawValue());
        }

        [Fact]
        public void OutOfRangeAndOverflowThrowInsteadOfWrapping()
        {
            // An int raw value tops out at 2147483647, so Money2 reaches 21474836.47 and 21474837
            // is past it; Money4 bottoms out at -214748.3648, so -214749 is past that.
            Assert.Throws<ArgumentException>(() => new Money2(21474837m));
            Assert.Throws<ArgumentException>(() => new Money4(-214749m));
            Assert.Throws<ArgumentException>(() => new Decimal2(21474837m));
            // Adding one raw cent to MaxValue must throw instead of wrapping to a negative value.
            Assert.Throws<OverflowException>(() => Money2.MaxValue + Money2.FromRawValue(1));
            // 21474837 cents is 214748.37, which as ten-thousandths would be 2147483700, too large
            // for an int.
            Assert.Throws<OverflowException>(() => (Money4)Money2.FromRawValue(21474837));
            Assert.Throws<OverflowException>(() => Decimal2.MaxValue * 2);
            // The whole number 21474837 would need 2147483700 raw cents, so the explicit
            // conversion must overflow.
            Assert.Throws<OverflowException>(() => (Money2)21474837);
            // The test expects a comma to be rejected instead of being read as a decimal
            // separator.
            Assert.Throws<ArgumentException>(() => Decimal2.Parse("1,5"));
        }

        // 2718 / 12 = 226.5 -> 227; 2738 / 12 = 228.17 -> 228; the sign goes on the rounded magnitude.
        [Theory]
        [InlineData(2718, 12, 227)]
        [InlineData(2738, 12, 228)]
        [InlineData(-2718, 12, -227)]
        [InlineData(2718, -12, -227)]
        public void Money4DivisionRoundsHalfAwayFromZero(int raw, int divisor, int quotientRaw) =>
            Assert.Equal(quotientRaw, (Money4.FromRawValue(raw) / divisor).GetRawValue());

        // Digits past two places are cut, not rounded; a '-' makes the value negative.
        [Theory]
        [InlineData("12.5", 1250)]
        [InlineData("7", 700)]
        [InlineData("1.239", 123)]
        [InlineData("-12.345", -1234)]
        [InlineData("", 0)]
        public void Decimal2ParseScalesToCents(string text, int raw) =>
            Assert.Equal(raw, Decimal2.Parse(text).GetRawValue());

        /// <summary>
        /// With allowFraction false, -2.75 prints as "-2", so the fraction is dropped and not
        /// rounded to -3.
        /// </summary>
        [Theory]
        [InlineData(220, true, "2.2")]
        [InlineData(200, true, "2")]
        [InlineData(-275, false, "-2")]
        public void Decimal2PrintsWithoutTrailingZeros(int raw, bool allowFraction, string text)
        {
            // The invariant culture fixes '.' as the decimal separator, so the expected text does
            // not depend on the machine the test runs on.
            CultureInfo old = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                Decimal2 d = Decimal2.FromRawValue(raw);
                Assert.Equal(text, d.ToStringWithNoTrailingZeros(allowFraction));
                // The overload with no argument must print the same as passing true.
                if (allowFraction) Assert.Equal(text, d.ToStringWithNoTrailingZeros());
            }
            finally { CultureInfo.CurrentCulture = old; }
        }
    }

    /// <summary>MoneyX follows the process-wide MoneyX.Decimals; every test here sets it and puts it back.</summary>
    [Collection("MoneyX.Decimals")]
    public class MoneyXTests
    {
        /// <summary>
        /// The finally block restores the scale even when an assert inside test throws, so one
        /// failing row cannot change the scale for the next test.
        /// </summary>
        static void Under(MoneyX.eDecimals decimals, Action test)
        {
            MoneyX.eDecimals old = MoneyX.Decimals;
            MoneyX.Decimals = decimals;
            try { test(); }
            finally { MoneyX.Decimals = old; }
        }

        /// <summary>
        /// Under two, 1.235 is 123.5 hundredths, which rounds to 124; under four, 1.23455 is
        /// 12345.5, which rounds to 12346.
        /// </summary>
        [Theory]
        [InlineData(MoneyX.eDecimals.two, 1.235, 124)]
        [InlineData(MoneyX.eDecimals.two, -1.235, -124)]
        [InlineData(MoneyX.eDecimals.four, 1.23455, 12346)]
        [InlineData(MoneyX.eDecimals.four, -1.23455, -12346)]
        public void RoundsHalfAwayFromZeroAtTheCurrentScale(MoneyX.eDecimals decimals, double value, int raw) =>
            Under(decimals, () => Assert.Equal(raw, new MoneyX((decimal)value).GetRawValue()));

        // Under two MoneyX has Money2's scale, under four Money4's; narrowing rounds half away from zero.
        [Theory]
        [InlineData(MoneyX.eDecimals.two, 12345, "123.45", 12345, 1234500)]
        [InlineData(MoneyX.eDecimals.four, 12350, "1.235", 124, 12350)]
        [InlineData(MoneyX.eDecimals.four, -12350, "-1.235", -124, -12350)]
        [InlineData(MoneyX.eDecimals.four, 12349, "1.2349", 123, 12349)]
        public void ConvertsOutByTheCurrentScale(MoneyX.eDecimals decimals, int raw, string value, int money2Raw, int money4Raw)
        {
            Under(decimals, () =>
            {
                // Under four, raw 12350 is 1.2350, which narrows to Money2 as 123.5 hundredths and
                // rounds to 124; raw 12349 is 123.49 hundredths and gives 123.
                MoneyX x = MoneyX.FromRawValue(raw);
                Assert.Equal(decimal.Parse(value, CultureInfo.InvariantCulture), (decimal)x);
                Assert.Equal(money2Raw, ((Money2)x).GetRawValue());
                Assert.Equal(money2Raw, ((Money2Long)x).GetRawValue());
                Assert.Equal(money4Raw, ((Money4)x).GetRawValue());
            });
        }

        /// <summary>
        /// Under two, Money4 raw 12350 (1.235) must come in rounded to 124 cents; under four,
        /// Money2 raw 124 must widen exactly to 12400.
        /// </summary>
        [Theory]
        [InlineData(MoneyX.eDecimals.two, 124, 124, 12350, 124)]
        [InlineData(MoneyX.eDecimals.two, -124, -124, -12350, -124)]
        [InlineData(MoneyX.eDecimals.four, 124, 12400, 12349, 12349)]
        public void ConvertsInByTheCurrentScale(MoneyX.eDecimals decimals, int money2Raw, int fromMoney2, int money4Raw, int fromMoney4)
        {
            Under(decimals, () =>
            {
                Assert.Equal(fromMoney2, ((MoneyX)Money2.FromRawValue(money2Raw)).GetRawValue());
                Assert.Equal(fromMoney4, ((MoneyX)Money4.FromRawValue(money4Raw)).GetRawValue());
            });
        }

        // Up adds just under one unit of the last place before cutting, down only cuts; both act on the magnitude.
        [Theory]
        [InlineData(MoneyX.eDecimals.two, 1.231, 124, 123)]
        [InlineData(MoneyX.eDecimals.two, 1.23, 123, 123)]
        [InlineData(MoneyX.eDecimals.two, -1.239, -124, -123)]
        [InlineData(MoneyX.eDecimals.four, 1.23451, 12346, 12345)]
        public void ForceRoundUpAndDown(MoneyX.eDecimals decimals, double value, int upRaw, int downRaw)
        {
            // Worked row: 1.231 plus just under 0.01 is about 1.2409, which is cut to 124; 1.23
            // only reaches about 1.2399 and stays 123; -1.239 is treated through its magnitude and
            // gives -124.
            Under(decimals, () =>
            {
                Assert.Equal(upRaw, MoneyX.ForceRoundUp((decimal)value).GetRawValue());
                Assert.Equal(downRaw, MoneyX.ForceRoundDown((decimal)value).GetRawValue());
            });
        }
    }
}
