/*
 * Immutable tax schedule detail row linking to its schedule by TaxScheduleNid and holding
 * FromAmount, ThruAmount and TaxAmount exactly as passed, with no range check.
 */
using MobileDatabase.Download;

namespace MobileDatabase.Download
	{
	public class TaxScheduleDetailRecord
		{
		public TaxScheduleDetailRecord(
			int taxScheduleDetailNid,
			int taxScheduleNid,
			decimal fromAmount,
			decimal taxAmount,
			decimal thruAmount)
			{
			TaxScheduleDetailNid = taxScheduleDetailNid;
			TaxScheduleNid = taxScheduleNid;
			FromAmount = fromAmount;
			TaxAmount = taxAmount;
			ThruAmount = thruAmount;
			}
		public int TaxScheduleDetailNid { get; private set; }
		public int TaxScheduleNid { get; private set; }
		public decimal FromAmount { get; private set; }
		public decimal TaxAmount { get; private set; }
		public decimal ThruAmount { get; private set; }
		}
	}
