/*
 * Holds the tax settings of one tax class across five levels (city, county, local, state,
 * wholesale), each with an effective and a superseding date, rate and tax schedule number. Three
 * parallel arrays store these at an even index for the effective slot and the next odd index for
 * the superseding slot, and GetPct and GetTaxScheduleNid pick the slot that applies on a ship
 * date. GetTaxPct adds the level rates, leaving out percentage levels that resolve to a nonzero
 * schedule. RateType maps the basis flags to and from fixed display strings, and
 * FixupSupercededDates promotes superseding values whose date has arrived.
 */
namespace sollevik.PricingLogic
{
    using System;

    public class TaxRate
    {
        private int taxClassNid = 0;

        public static string RatePerGallonStr { get { return "Per gallon basis"; } }
        public static string RatePerLiterStr { get { return "Per liter basis"; } }
        public static string RatePerCaseStr { get { return "Per case basis"; } }
        public static string PercentageStr { get { return "Percentage basis"; } }

        /// <summary>
        /// Index layout shared by all three arrays: 0/1 city, 2/3 county, 4/5 local, 6/7 state, 8/9
        /// wholesale, the even index being the effective value and the odd one the superseding
        /// value; GetPct and GetTaxScheduleNid depend on this pairing.
        /// </summary>
        private ShortDate?[] date = new ShortDate?[10];
        private decimal?[] pct = new decimal?[10];
        private int?[] schedule = new int?[10];

        public TaxRate(int taxClassNid)
        {
            this.taxClassNid = taxClassNid;
        }
        
        public int TaxClassNid
        {
            get { return taxClassNid; }
        }
        /// <summary>
        /// The three basis flags are independent; the RateType setter leaves at most one true, but
        /// direct assignment can set several, and the getter then reports the first in the order
        /// percent, gallon, liter.
        /// </summary>
        public bool IsPct { get; set; }
        public bool IsRatePerGallon { get; set; }
        public bool IsRatePerLiter { get; set; }
        public ShortDate? CityEffectiveDate { get { return date[0]; } set { date[0] = value; } }
        public ShortDate? CitySupercededDate { get { return date[1]; } set { date[1] = value; } }
        public ShortDate? CountyEffectiveDate { get { return date[2]; } set { date[2] = value; } }
        public ShortDate? CountySupercededDate { get { return date[3]; } set { date[3] = value; } }
        public ShortDate? LocalEffectiveDate { get { return date[4]; } set { date[4] = value; } }
        public ShortDate? LocalSupercededDate { get { return date[5]; } set { date[5] = value; } }
        public ShortDate? StateEffectiveDate { get { return date[6]; } set { date[6] = value; } }
        public ShortDate? StateSupercededDate { get { return date[7]; } set { date[7] = value; } }
        public ShortDate? WholesaleEffectiveDate { get { return date[8]; } set { date[8] = value; } }
        public ShortDate? WholesaleSupercededDate { get { return date[9]; } set { date[9] = value; } }

        public decimal? CityEffectivePct { get { return pct[0]; } set { pct[0] = value; } }
        public decimal? CitySupercededPct { get { return pct[1]; } set { pct[1] = value; } }
        public decimal? CountyEffectivePct { get { return pct[2]; } set { pct[2] = value; } }
        public decimal? CountySupercededPct { get { return pct[3]; } set { pct[3] = value; } }
        public decimal? LocalEffectivePct { get { return pct[4]; } set { pct[4] = value; } }
        public decimal? LocalSupercededPct { get { return pct[5]; } set { pct[5] = value; } }
        public decimal? StateEffectivePct { get { return pct[6]; } set { pct[6] = value; } }
        public decimal? StateSupercededPct { get { return pct[7]; } set { pct[7] = value; } }
        public decimal? WholesaleEffectivePct { get { return pct[8]; } set { pct[8] = value; } }
        public decimal? WholesaleSupercededPct { get { return pct[9]; } set { pct[9] = value; } }

        public int? CityTaxScheduleNid { get { return schedule[0]; } set { schedule[0] = value; } }
        public int? CitySupercededTaxScheduleNid { get { return schedule[1]; } set { schedule[1] = value; } }
        public int? CountyTaxScheduleNid { get { return schedule[2]; } set { schedule[2] = value; } }
        public int? CountySupercededTaxScheduleNid { get { return schedule[3]; } set { schedule[3] = value; } }
        public int? LocalTaxScheduleNid { get { return schedule[4]; } set { schedule[4] = value; } }
        public int? LocalSupercededTaxScheduleNid { get { return schedule[5]; } set { schedule[5] = value; } }
        public int? StateTaxScheduleNid { get { return schedule[6]; } set { schedule[6] = value; } }
        public int? StateSupercededTaxScheduleNid { get { return schedule[7]; } set { schedule[7] = value; } }
        public int? WholesaleTaxScheduleNid { get { return schedule[8]; } set { schedule[8] = value; } }
        public int? WholesaleSupercededTaxScheduleNid { get { return schedule[9]; } set { schedule[9] = value; } }

        public string TaxClassKey { get; set; }
        public string TaxClassName { get; set; }

        /// <summary>
        /// True when any of the ten schedule slots holds a value, whatever the dates; a slot
        /// holding 0 still counts.
        /// </summary>
        public bool HasTaxScheduleOverride
        {
            get
            {
                return 
                    CityTaxScheduleNid != null ||
                    CitySupercededTaxScheduleNid != null ||
                    CountyTaxScheduleNid != null ||
                    CountySupercededTaxScheduleNid != null ||
                    LocalTaxScheduleNid != null ||
                    LocalSupercededTaxScheduleNid != null ||
                    StateTaxScheduleNid != null ||
                    StateSupercededTaxScheduleNid != null ||
                    WholesaleTaxScheduleNid != null ||
                    WholesaleSupercededTaxScheduleNid != null;
            }
        }

        /// <summary>
        /// Sums the effective rates with missing levels as 0, ignoring dates and the 0.01 scaling
        /// that GetPct applies; e.g. state 6 and city 1.5 give 7.5.
        /// </summary>
        public decimal TotalPct
        {
            get
            {
                return (StateEffectivePct ?? 0) + (CountyEffectivePct ?? 0)
                    + (CityEffectivePct ?? 0) + (LocalEffectivePct ?? 0) + (WholesaleEffectivePct ?? 0);
            }
        }

        /// <summary>
        /// Per level, takes the superseding rate if set, else the effective rate, else 0; e.g.
        /// state effective 6 and superseding 6.5 plus county effective 1 give 7.5.
        /// </summary>
        public decimal SupercededTotalPct
        {
            get
            {
                return (StateSupercededPct ?? StateEffectivePct ?? 0) + (CountySupercededPct ?? CountyEffectivePct ?? 0)
                    + (CitySupercededPct ?? CityEffectivePct ?? 0) + (LocalSupercededPct ?? LocalEffectivePct ?? 0) + (WholesaleSupercededPct ?? WholesaleEffectivePct ?? 0);
            }
        }

        /// <summary>
        /// With no flag set the basis is reported as per case.
        /// </summary>
        public string RateType
        {
            get
            {
                if (IsPct)
                {
                    return TaxRate.PercentageStr;
                }
                else if (IsRatePerGallon)
                {
                    return TaxRate.RatePerGallonStr;
                }
                else if (IsRatePerLiter)
                {
                    return TaxRate.RatePerLiterStr;
                }
                else
                {
                    return TaxRate.RatePerCaseStr;
                }

            }
            // Only an exact match to one of the four strings changes the flags; any other value,
            // including null, leaves them unchanged.
            set
            {
                if (value == TaxRate.PercentageStr)
                {
                    IsPct = true;
                    IsRatePerGallon = false;
                    IsRatePerLiter = false;
                }
                else if (value == TaxRate.RatePerGallonStr)
                {
                    IsPct = false;
                    IsRatePerGallon = true;
                    IsRatePerLiter = false;
                }
                else if (value == TaxRate.RatePerLiterStr)
                {
                    IsPct = false;
                    IsRatePerGallon = false;
                    IsRatePerLiter = true;
                }
                else if (value == TaxRate.RatePerCaseStr)
                {
                    IsPct = false;
                    IsRatePerGallon = false;
                    IsRatePerLiter = false;
                }
            }
        }

        /// <summary>
        /// For each level whose superseding date is today or earlier, copies the superseding date,
        /// rate and schedule into the effective slot and clears the superseding date and rate. The
        /// superseding schedule becomes 0 rather than null, so HasTaxScheduleOverride and
        /// HasSchedules still count it afterwards. Levels with no superseding date or a future one
        /// are untouched.
        /// </summary>
        public void FixupSupercededDates()
        {
            if (StateSupercededDate != null && StateSupercededDate <= DateTime.Today)
            {
                StateEffectiveDate = StateSupercededDate;
                StateSupercededDate = null;
                StateEffectivePct = StateSupercededPct;
                StateSupercededPct = null;
                StateTaxScheduleNid = StateSupercededTaxScheduleNid;
                StateSupercededTaxScheduleNid = 0;
            }
            if (CountySupercededDate != null && CountySupercededDate <= DateTime.Today)
            {
                CountyEffectiveDate = CountySupercededDate;
                CountySupercededDate = null;
                CountyEffectivePct = CountySupercededPct;
                CountySupercededPct = null;
                CountyTaxScheduleNid = CountySupercededTaxScheduleNid;
                CountySupercededTaxScheduleNid = 0;
            }
            if (CitySupercededDate != null && CitySupercededDate <= DateTime.Today)
            {
                CityEffectiveDate = CitySupercededDate;
                CitySupercededDate = null;
                CityEffectivePct = CitySupercededPct;
                CitySupercededPct = null;
                CityTaxScheduleNid = CitySupercededTaxScheduleNid;
                CitySupercededTaxScheduleNid = 0;
            }
            if (LocalSupercededDate != null && LocalSupercededDate <= DateTime.Today)
            {
                LocalEffectiveDate = LocalSupercededDate;
                LocalSupercededDate = null;
                LocalEffectivePct = LocalSupercededPct;
                LocalSupercededPct = null;
                LocalTaxScheduleNid = LocalSupercededTaxScheduleNid;
                LocalSupercededTaxScheduleNid = 0;
            }
            if (WholesaleSupercededDate != null && WholesaleSupercededDate <= DateTime.Today)
            {
                WholesaleEffectiveDate = WholesaleSupercededDate;
                WholesaleSupercededDate = null;
                WholesaleEffectivePct = WholesaleSupercededPct;
                WholesaleSupercededPct = null;
                WholesaleTaxScheduleNid = WholesaleSupercededTaxScheduleNid;
                WholesaleSupercededTaxScheduleNid = 0;
            }
        }

        /// <summary>
        /// Resolves one level's rate on shipDate: the superseding slot i+1 wins once its date has
        /// arrived, else the effective slot i once its date has arrived, else 0. A chosen slot with
        /// a null rate yields 0 without falling back. Percentage rates are scaled by 0.01, so a
        /// stored 6.25 returns 0.0625; other bases return the stored value. i must be even and at
        /// most 8.
        /// </summary>
        private decimal GetPct(int i, ShortDate shipDate)
        {
            if ((date[i+1] != null) && (date[i+1].Value <= shipDate))
            {
                if (pct[i+1] == null)
                {
                    return 0;
                }
                if (IsPct)
                {
                    return .01M * pct[i + 1].Value;
                }
                else
                {
                    return pct[i + 1].Value;
                }
            }
            else if ((date[i] != null) && (date[i].Value <= shipDate))
            {
                if (pct[i] == null)
                {
                    return 0;
                }
                if (IsPct)
                {
                    return .01M * pct[i].Value;
                }
                else
                {
                    return pct[i].Value;
                }
            }
            else
            {
                // always zero
                return 0;
            }
        }

        /// <summary>
        /// Each level getter passes the even index of its pair.
        /// </summary>
        public decimal GetCityPct(ShortDate shipDate)
        {
            return GetPct(0, shipDate);
        }
        public decimal GetCountyPct(ShortDate shipDate)
        {
            return GetPct(2, shipDate);
        }
        public decimal GetLocalPct(ShortDate shipDate)
        {
            return GetPct(4, shipDate);
        }

        public decimal GetStatePct(ShortDate shipDate)
        {
            return GetPct(6, shipDate);
        }
        
        public decimal GetWholesalePct(ShortDate shipDate)
        {
            return GetPct(8, shipDate);
        }

        /// <summary>
        /// True if any schedule slot has a value, including 0; it ignores dates.
        /// </summary>
        private bool HasSchedules()
        {
            foreach (var n in schedule)
            {
                if (n.HasValue)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// With no schedules at all, the five level rates are summed. Otherwise a percentage-based
        /// level whose schedule on shipDate is nonzero contributes 0, while per-unit bases are
        /// always summed. E.g. IsPct, city 1 with schedule 7, state 6 with no schedule: 0 + 0.06 =
        /// 0.06.
        /// </summary>
        public decimal GetTaxPct(ShortDate shipDate)
        {
            if (!HasSchedules())
            {
                return GetCityPct(shipDate) + GetCountyPct(shipDate) + GetLocalPct(shipDate) + GetStatePct(shipDate) + GetWholesalePct(shipDate);
            }
            decimal taxPct = 0;
            taxPct += ((IsPct && GetTaxScheduleNid(0, shipDate) != 0) ? 0 :GetCityPct(shipDate));
            taxPct += ((IsPct && GetTaxScheduleNid(2, shipDate) != 0) ? 0 : GetCountyPct(shipDate));
            taxPct += ((IsPct && GetTaxScheduleNid(4, shipDate) != 0) ? 0 : GetLocalPct(shipDate));
            taxPct += ((IsPct && GetTaxScheduleNid(6, shipDate) != 0) ? 0 : GetStatePct(shipDate));
            taxPct += ((IsPct && GetTaxScheduleNid(8, shipDate) != 0) ? 0 : GetWholesalePct(shipDate));
            return taxPct;
        }

        /// <summary>
        /// Uses the same slot choice as GetPct but returns the schedule number; 0 means no
        /// schedule, whether the chosen slot is empty or neither date has arrived.
        /// </summary>
        private int GetTaxScheduleNid(int i, ShortDate shipDate)
        {
            if ((date[i + 1] != null) && (date[i + 1].Value <= shipDate))
            {
                if (schedule[i + 1] == null)
                {
                    return 0;
                }
                else
                {
                    return schedule[i + 1].Value;
                }
            }
            else if ((date[i] != null) && (date[i].Value <= shipDate))
            {
                if (schedule[i] == null)
                {
                    return 0;
                }
                else
                {
                    return schedule[i].Value;
                }
            }
            else
            {
                // always zero
                return 0;
            }
        }

        /// <summary>
        /// Each level getter maps to the even index of its pair, as the rate getters do.
        /// </summary>
        public int GetCityTaxScheduleNid(ShortDate shipDate)
        {
            return GetTaxScheduleNid(0, shipDate);
        }
        public int GetCountyTaxScheduleNid(ShortDate shipDate)
        {
            return GetTaxScheduleNid(2, shipDate);
        }
        public int GetLocalTaxScheduleNid(ShortDate shipDate)
        {
            return GetTaxScheduleNid(4, shipDate);
        }

        public int GetStateTaxScheduleNid(ShortDate shipDate)
        {
            return GetTaxScheduleNid(6, shipDate);
        }

        public int GetWholesaleTaxScheduleNid(ShortDate shipDate)
        {
            return GetTaxScheduleNid(8, shipDate);
        }
    }
}
