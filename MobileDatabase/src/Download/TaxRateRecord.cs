/*
 * Plain record of tax rates for one tax area and tax class, with five levels: state, county, city,
 * local and wholesale. Each level holds a current effective date, percentage and tax schedule nid,
 * plus a superseded date, percentage and schedule nid. It has no logic of its own, so whatever
 * code fills it sets each property directly.
 */
using sollevik;

namespace MobileDatabase.Download
{
    public class TaxRateRecord
    {
        public TaxRateRecord()
        {

        }

        public int TaxAreaNid { get; set; }
        public int TaxClassNid { get; set; }
        public ShortDate StateEffectiveDate { get; set; }
        public ShortDate CountyEffectiveDate { get; set; }
        public ShortDate CityEffectiveDate { get; set; }
        public ShortDate LocalEffectiveDate { get; set; }
        public ShortDate WholesaleEffectiveDate { get; set; }
        /// <summary>
        /// Only the superseded dates are nullable. The effective dates always hold a value, and the
        /// percentages and schedule nids default to 0 when never set.
        /// </summary>
        public ShortDate? StateSupercededDate { get; set; }
        public ShortDate? CountySupercededDate { get; set; }
        public ShortDate? CitySupercededDate { get; set; }
        public ShortDate? LocalSupercededDate { get; set; }
        public ShortDate? WholesaleSupercededDate { get; set; }
        public decimal StateEffectivePct { get; set; }
        public decimal CountyEffectivePct { get; set; }
        public decimal CityEffectivePct { get; set; }
        public decimal LocalEffectivePct { get; set; }
        public decimal WholesaleEffectivePct { get; set; }
        public decimal StateSupercededPct { get; set; }
        public decimal CountySupercededPct { get; set; }
        public decimal CitySupercededPct { get; set; }
        public decimal LocalSupercededPct { get; set; }
        public decimal WholesaleSupercededPct { get; set; }
        public int StateTaxScheduleNid { get; set; }
        public int CountyTaxScheduleNid { get; set; }
        public int CityTaxScheduleNid { get; set; }
        public int LocalTaxScheduleNid { get; set; }
        public int WholesaleTaxScheduleNid { get; set; }
        public int StateSupercededTaxScheduleNid { get; set; }
        public int CountySupercededTaxScheduleNid { get; set; }
        public int CitySupercededTaxScheduleNid { get; set; }
        public int LocalSupercededTaxScheduleNid { get; set; }
        public int WholesaleSupercededTaxScheduleNid { get; set; }
        /// <summary>
        /// These are three independent flags. Nothing in the record keeps them mutually exclusive
        /// or ties them to the percentage fields.
        /// </summary>
        public bool IsPct { get; set; }
        public bool IsRatePerGallon { get; set; }
        public bool IsRatePerLiter { get; set; }
    }
}
