/*
 * Parses a line-based tax-rate blob into TaxRateRecord objects and groups them by tax area nid for
 * lookup through the indexer. Each line is read field by field in a fixed order, and all lines are
 * parsed once in the constructor. For each percentage, a second value read with FetchDecimal4
 * overrides a first one read with FetchDecimal3 unless the second is zero.
 */
using System.Collections.Generic;
using sollevik;

namespace MobileDatabase.Download
{
    public class TaxRates
    {
        /// <summary>
        /// Records keep blob order within each area, and one area can hold several records, for
        /// example one per tax class.
        /// </summary>
        Dictionary<int, List<TaxRateRecord>> taxRatesByTaxAreaNid = new Dictionary<int, List<TaxRateRecord>>();

        public TaxRates(string taxRatesBlob)
        {
            FieldScanner rr = new FieldScanner(taxRatesBlob);
            // Each pass consumes exactly one line and builds one record.
            while (rr.HasField)
            {
                TaxRateRecord rec = new TaxRateRecord();

                rec.TaxAreaNid = rr.FetchInt();

                rec.TaxClassNid = rr.FetchInt();

                rec.StateEffectiveDate = rr.FetchShortDate();
                rec.CountyEffectiveDate = rr.FetchShortDate();
                rec.CityEffectiveDate = rr.FetchShortDate();
                rec.LocalEffectiveDate = rr.FetchShortDate();

                rec.StateSupercededDate = rr.FetchNullableShortDate();
                rec.CountySupercededDate = rr.FetchNullableShortDate();
                rec.CitySupercededDate = rr.FetchNullableShortDate();
                rec.LocalSupercededDate = rr.FetchNullableShortDate();

                decimal stateEffectivePct = rr.FetchDecimal3();
                decimal countyEffectivePct = rr.FetchDecimal3();
                decimal cityEffectivePct = rr.FetchDecimal3();
                decimal localEffectivePct = rr.FetchDecimal3();
				decimal stateSupercededPct = rr.FetchDecimal3();
				decimal countySupercededPct = rr.FetchDecimal3();
				decimal citySupercededPct = rr.FetchDecimal3();
				decimal localSupercededPct = rr.FetchDecimal3();

				decimal stateEffectivePct2 = rr.FetchDecimal4();
                decimal countyEffectivePct2 = rr.FetchDecimal4();
                decimal cityEffectivePct2 = rr.FetchDecimal4();
                decimal localEffectivePct2 = rr.FetchDecimal4();
				decimal stateSupercededPct2 = rr.FetchDecimal4();
				decimal countySupercededPct2 = rr.FetchDecimal4();
				decimal citySupercededPct2 = rr.FetchDecimal4();
				decimal localSupercededPct2 = rr.FetchDecimal4();

				// The second value wins unless it is zero. Example: a first state value of 6 and a
				// second of 6.25 give 6.25; a second value of 0 keeps 6. A real zero in the second
				// field cannot override a nonzero first value.
				rec.StateEffectivePct = stateEffectivePct2 == 0 ? stateEffectivePct : stateEffectivePct2;
				rec.CountyEffectivePct = countyEffectivePct2 == 0 ? countyEffectivePct : countyEffectivePct2;
				rec.CityEffectivePct = cityEffectivePct2 == 0 ? cityEffectivePct : cityEffectivePct2;
				rec.LocalEffectivePct = localEffectivePct2 == 0 ? localEffectivePct : localEffectivePct2;
                rec.StateSupercededPct = stateSupercededPct2 == 0 ? stateSupercededPct : stateSupercededPct2;
                rec.CountySupercededPct = countySupercededPct2 == 0 ? countySupercededPct : countySupercededPct2;
                rec.CitySupercededPct = citySupercededPct2 == 0 ? citySupercededPct : citySupercededPct2;
                rec.LocalSupercededPct = localSupercededPct2 == 0 ? localSupercededPct : localSupercededPct2;

                rec.IsPct = rr.FetchBool();

                rec.IsRatePerGallon = rr.FetchBool();

				rec.StateTaxScheduleNid = rr.FetchInt();
				rec.CountyTaxScheduleNid = rr.FetchInt();
				rec.CityTaxScheduleNid = rr.FetchInt();
				rec.LocalTaxScheduleNid = rr.FetchInt();

				rec.StateSupercededTaxScheduleNid = rr.FetchInt();
				rec.CountySupercededTaxScheduleNid = rr.FetchInt();
				rec.CitySupercededTaxScheduleNid = rr.FetchInt();
				rec.LocalSupercededTaxScheduleNid = rr.FetchInt();

                rec.WholesaleEffectiveDate = rr.FetchShortDate();
                rec.WholesaleSupercededDate = rr.FetchNullableShortDate();
                rec.WholesaleEffectivePct = rr.FetchDecimal4();
                rec.WholesaleSupercededPct = rr.FetchDecimal4();
				rec.WholesaleTaxScheduleNid = rr.FetchInt();
				rec.WholesaleSupercededTaxScheduleNid = rr.FetchInt();
                rec.IsRatePerLiter = rr.FetchBool();

                // Skips any fields left on the line, so the next pass starts at the next record's
                // TaxAreaNid.
                rr.BumpToNextLine();

                List<TaxRateRecord> list;
                // Creates the area's list the first time that area appears.
                if (!taxRatesByTaxAreaNid.TryGetValue(rec.TaxAreaNid, out list))
                {
                    taxRatesByTaxAreaNid[rec.TaxAreaNid] = list = new List<TaxRateRecord>();
                }
                list.Add(rec);
            }
        }


        /// <summary>
        /// A known area returns the stored list itself, so changes a caller makes to it affect
        /// later lookups. An unknown area returns a new empty list that is not stored.
        /// </summary>
        public List<TaxRateRecord> this[int taxAreaNid]
        {
            get
            {
                List<TaxRateRecord> list;
                if (!taxRatesByTaxAreaNid.TryGetValue(taxAreaNid, out list))
                {
                    return new List<TaxRateRecord>();
                }
                return list;
            }
        }
    }
}
