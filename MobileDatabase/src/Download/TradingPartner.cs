/*
 * Adds trading-partner settings to the base record; when read from a FieldScanner, each field
 * still present after the base constructor runs is a category-to-vendor pair kept in
 * CategoryVendorIDs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using sollevik;

namespace MobileDatabase.Download
{
	public class TradingPartner : PlusOptionRecord
	{
		public bool IsDEX4010 { get; set; }
		public Dictionary<int, string> CategoryVendorIDs = new Dictionary<int, string>();
		public bool SendTotalsInFinalDEXAck { get; set; }
		public bool NeverDEXSwapOrders { get; set; }
		public Dictionary<int, PackSizeOverride> PackSizeOverrides = new Dictionary<int, PackSizeOverride>();
		public List<DEXLocationOverride> DEXLocationOverrides = new List<DEXLocationOverride>();
		public bool NeverDEXCreditInvoices { get; set; }
		public bool ConvertCasesToPacksForEADex { get; set; }

		public TradingPartner() { }

		internal TradingPartner(FieldScanner rr)
			: base(rr)
		{
			while (rr.HasField)
			{
				var str = rr.FetchField();
				int sep = str.IndexOf(':');
				// Text before the first colon is the category number and the rest, colons
				// included, is the vendor ID: "12:AB:C" maps 12 to "AB:C". A repeated category
				// overwrites the earlier entry.
				int catNid = int.Parse(str.Substring(0, sep), System.Globalization.CultureInfo.InvariantCulture);
				string vendID = str.Substring(sep + 1);
				this.CategoryVendorIDs[catNid] = vendID;
			}
		}
	}
}
