/*
 * Loads a tax schedule's detail rows once, when the schedule is constructed: the constructor
 * copies every detail the IDatabaseCache returns for the schedule id into a new list, in the order
 * given. Each detail pairs an amount range, from FromAmount to ThruAmount, with a tax amount.
 */
using System.Collections.Generic;

namespace sollevik.PricingLogic
{
    public class CachedTaxSchedule
    {
        public int TaxScheduleNid { get; private set; }
	    public List<CachedTaxScheduleDetail> ScheduleDetails { get; private set; }

        public CachedTaxSchedule(int taxScheduleNid, IDatabaseCache databaseCache)
        {
            TaxScheduleNid = taxScheduleNid;
            ScheduleDetails = new List<CachedTaxScheduleDetail>();

            // ScheduleDetails is a new list that this schedule owns, not the enumerable the cache
            // returned.
            foreach (CachedTaxScheduleDetail schedule in databaseCache.GetTaxScheduleDetails(taxScheduleNid))
            {
                ScheduleDetails.Add(schedule);
            }
        }
    }

    public class CachedTaxScheduleDetail
    {
        public decimal FromAmount { get; private set; }
        public decimal ThruAmount { get; private set; }
        public decimal TaxAmount { get; private set; }

        public CachedTaxScheduleDetail(decimal fromAmount, decimal thruAmount, decimal taxAmount)
        {
            FromAmount = fromAmount;
            ThruAmount = thruAmount;
            TaxAmount = taxAmount;
        }
    }
}
