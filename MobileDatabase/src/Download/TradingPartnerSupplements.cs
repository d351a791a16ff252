/*
 * Reads a trading partner's DEX settings from a FieldScanner in a fixed order: three flags, a
 * pack-size override list, a location override list, then two more flags. Each list is made of
 * semicolon-separated entries whose fields are separated by commas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sollevik;

namespace MobileDatabase.Download
{
	class TradingPartnerSupplements : PlusOptionRecord
	{
		public bool IsDEX4010 { get; set; }
		public bool SendTotalsInFinalDEXAck { get; set; }
		public bool NeverDEXSwapOrders { get; set; }
		public bool NeverDEXCreditInvoices { get; set; }
		public bool ConvertCasesToPacksForEADex { get; set; }
		public Dictionary<int, PackSizeOverride> PackSizeOverrides = new Dictionary<int,PackSizeOverride>();
		public List<DEXLocationOverride> DEXLocationOverrides = new List<DEXLocationOverride>();

		internal TradingPartnerSupplements(FieldScanner rr) : base(rr)
		{
			IsDEX4010 = rr.FetchBool();
			SendTotalsInFinalDEXAck = rr.FetchBool();
			NeverDEXSwapOrders = rr.FetchBool();
			
			// An entry like 12,4,6 gives key 12 with 4 packs per case and 6 units per pack. Blank
			// entries are skipped, a repeated key makes ToDictionary throw, and a count over 255
			// makes byte.Parse throw.
			var packSizeOverrides = rr.FetchField().Split(';');
			PackSizeOverrides = packSizeOverrides.Where(x => !string.IsNullOrEmpty(x.Trim())).ToDictionary(x => int.Parse(x.Split(',')[0]),
				x =>
				{
					var overrideSplits = x.Split(',');
					var packSizeOverride = new PackSizeOverride
					{
						PacksPerCase = byte.Parse(overrideSplits[1]),
						UnitsPerPack = byte.Parse(overrideSplits[2]),
					};
					return packSizeOverride;
				});

			// Each entry holds the company nid, the cat nid and then the location text; an entry
			// with fewer pieces throws IndexOutOfRangeException.
			var locationOverrides = rr.FetchField().Split(';');
			DEXLocationOverrides = locationOverrides.Where(x => !string.IsNullOrEmpty(x.Trim())).Select(x =>
				{
					var stringPieces = x.Split(',');
					return new DEXLocationOverride
					{
						CompanyNid = int.Parse(stringPieces[0]),
						CatNid = int.Parse(stringPieces[1]),
						LocationOverride = stringPieces[2],
					};
				}).ToList();

			// These two flags come after both lists in the record, so the reads must stay in this
			// order.
			NeverDEXCreditInvoices = rr.FetchBool();
			ConvertCasesToPacksForEADex = rr.FetchBool();
		}
	}

	public struct PackSizeOverride
	{
		public byte PacksPerCase { get; set; }
		public byte UnitsPerPack { get; set; }
	}

	public class DEXLocationOverride
	{
		public int CompanyNid { get; set; }
		public int CatNid { get; set; }
		public string LocationOverride { get; set; }
	}
}
