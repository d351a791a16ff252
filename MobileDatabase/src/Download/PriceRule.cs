/*
 * Reads a price rule after the base record fields: warehouse id, price book id, price level and
 * automatic-columns flag, in that stream order.
 */
namespace MobileDatabase.Download
{
	public class PriceRule : PlusOptionRecord
	{
		public PriceRule()
		{
		}

		public int ShipFromWhseNid { get; private set; }
		public int PriceBookNid { get; private set; }
		public int PriceLevel { get; private set; }
		public bool CanUseAutomaticColumns { get; private set; }

		internal PriceRule(FieldScanner rr)
			: base(rr)
		{
			ShipFromWhseNid = rr.FetchInt();
			PriceBookNid = rr.FetchInt();
			PriceLevel = rr.FetchInt();
			CanUseAutomaticColumns = rr.FetchBool();
		}
	}
}
