using System;
using System.Collections.Generic;
using System.Linq;

namespace sollevik.PricingLogic
{
    /// <summary>
    /// Splits an amount over weighted parts, rounding each share while keeping the total equal to
    /// the rounded amount.
    /// </summary>
    public static class Prorater
    {
        public static IEnumerable<DateAndQty> ProrateEvenlyOverWeekdays(double amountToProrate, ShortDateRange dateRange)
        {
            return ProrateEvenlyOverWeekdays(amountToProrate, dateRange, 0);
        }

        /// <summary>
        /// Spreads the amount equally over Monday-Friday in dateRange. A range of weekend days only
        /// puts it all on the first day. Days with a zero share are not returned.
        /// </summary>
        public static IEnumerable<DateAndQty> ProrateEvenlyOverWeekdays(double amountToProrate, ShortDateRange dateRange, int nDecimals)
        {
            double[] basis = new double[dateRange.NumberOfDays];

            bool existWeekDays = false;
            for (int i = 0; i < dateRange.NumberOfDays; i++)
            {
                ShortDate currDate = dateRange.FromDate;
                currDate = currDate.AddDays(i);
                var dayOfWeek = currDate.DayOfWeek;
                if (dayOfWeek == DayOfWeek.Sunday || dayOfWeek == DayOfWeek.Saturday)
                {
                    basis[i] = 0; // Throw away qty delivered on Saturday or Sunday
                }
                else
                {
                    basis[i] = 1;
                    existWeekDays = true;
                }
            }
            if (!existWeekDays)
            {
                // Keeps the basis from being all zero, which would otherwise spread the amount
                // over weekend days too.
                basis[0] = 1;
            }

            var allocations = Prorate(amountToProrate, basis, nDecimals);

            for (int i = 0; i < dateRange.NumberOfDays; i++)
            {
                if (allocations[i] != 0)
                {
                    ShortDate currDate = dateRange.FromDate;
                    yield return new DateAndQty(currDate.AddDays(i), allocations[i]);
                }
            }

        }
        
        public struct DateAndQty
        {
            public readonly ShortDate Date;
            public readonly double Qty;

            public DateAndQty(ShortDate date, double qty)
            {
                this.Date = date;
                this.Qty = qty;
            }
        }

        private class Prorata
        {
            public int Index;
            public double Base;
            public double ProratedAmount;
        }

        /// <summary>
        /// Returns shares in the same order as baseFigures. The sign of amountToProrate carries
        /// through to every share.
        /// </summary>
        public static double[] Prorate(double amountToProrate, double[] baseFigures, int nDecimals)
        {
            return Prorate(amountToProrate, baseFigures, nDecimals, false);
        }

        public static double[] Prorate(double amountToProrate, double[] baseFigures)
        {
            return Prorate( amountToProrate, baseFigures, false);
        }

        public static double[] Prorate(double amountToProrate, double[] baseFigures, bool allowProratingOnOnlyNegativeFigures)
        {
            return Prorate(amountToProrate, baseFigures, 0, allowProratingOnOnlyNegativeFigures);
        }

        /*
         * When we've allow prorating on only negative figures, then the base figures are either all
         * zero OR any combination of negative and zero.  Unlike prorating on positive amounts where
         * negative amounts are treated as zero, here we are going to prorate on the absolute amounts 
         * of the negative figures and zero figures are left as zero.  We are prorating "donated"BPGs 
         * to fill in the missing BPGs and negative values are used to provide the amount of the prorate -
         * therefore we cannot simply prorate on 0 and 1.0's - we have to prorate on the absolute values
         * of the negative figures and we assign zero to the zero figures.
         */
        public static double[] Prorate(double amountToProrate, double[] baseFigures, int nDecimals, bool allowProratingOnOnlyNegativeFigures)
        {
            int n = baseFigures.Length;

            // A zero amount or an empty basis returns zeros without prorating.
            if (amountToProrate == 0 || n == 0)
            {
                return new double[n];
            }

            bool sign;
            if (amountToProrate < 0)
            {
                sign = true;
                amountToProrate = -amountToProrate;
            }
            else
            {
                sign = false;
            }

            // When no figure is positive, every part weighs 1, so the amount spreads evenly.
            bool noBaseFigures = baseFigures.All(x => x <= 0);

            bool isNegativeAndZeroFiguresOnly = false;
            if (allowProratingOnOnlyNegativeFigures)
            {
                if (baseFigures.Any(x => x > 0) == false)
                {
                    // In negative-only mode, weights are the absolute values of negatives and
                    // zeros stay zero. Equal weighting applies only when all figures are zero.
                    noBaseFigures = baseFigures.All(x => x == 0);
                    isNegativeAndZeroFiguresOnly = true;
                }
            }

            var prorata = Enumerable.Range(0, n).Select
                (
                    i => new Prorata { Index = i, Base = noBaseFigures ? 1 : (!isNegativeAndZeroFiguresOnly ? Math.Max(0, baseFigures[i]) : Math.Max(0, Math.Abs(baseFigures[i]))) }
                )
                .OrderByDescending(x => x.Base).ToArray();

            double amountToProrateRounded = Numbers.Round(amountToProrate, nDecimals);
            // The part lost when rounding the total is also added to the largest share, then
            // rounded away.
            double roundingRemainder = amountToProrate - amountToProrateRounded;

            double totalProrata = prorata.Sum(x => x.Base);
            double f = amountToProrateRounded / totalProrata;

            for (int i = 0; i < n; i++)
            {
                // Example: 10 over weights 1,1,1 with 0 decimals gives 3,3,3, and the largest
                // share takes the missing 1, making 4,3,3.
                prorata[i].ProratedAmount = Numbers.Round(prorata[i].Base * f, nDecimals);
            }

            double totalProrated = prorata.Select(x => x.ProratedAmount).Sum();

            double pennyDifference = amountToProrateRounded - totalProrated;


            prorata[0].ProratedAmount = prorata[0].ProratedAmount + pennyDifference + roundingRemainder;

            prorata[0].ProratedAmount = Numbers.Round(prorata[0].ProratedAmount, nDecimals);
            double[] quantitiesInPriceOrder = prorata.OrderBy(x => x.Index).Select(x => x.ProratedAmount).ToArray();

            double totalQuantitiesInPriceOrder = Numbers.Round(quantitiesInPriceOrder.Sum(), nDecimals);
            // Guard that the rounded shares add up to the rounded total. It throws rather than
            // returning an inconsistent split.
            if (totalQuantitiesInPriceOrder != amountToProrateRounded)
            {
                throw new Exception(string.Format("Algorithm failure: totalProrated={0} qtyToProrate={1}", totalQuantitiesInPriceOrder, amountToProrateRounded));
            }

            if (sign)
            {
                return quantitiesInPriceOrder.Select(x => -x).ToArray();
            }
            else
            {
                return quantitiesInPriceOrder;
            }
        }

    }
}
