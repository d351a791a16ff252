/*
 * Serializes one item's picking details, such as ids, pack, locations, aisle, sequences, check
 * digit and barcodes, into a single XML element made of attributes. The fixed integer fields are
 * written every time, so a 0 appears explicitly. Each optional string, the check digit and the
 * barcode list are written only when present.
 */
using System.Linq;
using System.Xml.Linq;

namespace MobileDatabase.Download
{
	public class TinyItemInfo
	{
		public int AltPackFamilyNid { get; set; }

		public int ItemNid { get; set; }

		public string PackName { get; set; }

		public string RecKey { get; set; }

		public string Description { get; set; }

		public int StockLocationID { get; set; }

		public string StockLocation { get; set; }

		public int BackstockLocationID { get; set; }

		public string BackstockLocation { get; set; }

		public int? CheckDigit { get; set; }

		public string AisleName { get; set; }

		public int AisleID { get; set; }

		public int AisleSequence { get; set; }

		public int PickSequence { get; set; }

		public int LayerPickSequence { get; set; }

		public string[] Barcodes { get; set; }

		public int CasesPerLayer { get; set; }

		public XElement ToXElement()
		{
			return ToXElement("TinyItemInfo");
		}

		public XElement ToXElement(string Name)
		{
			var Result = new XElement(Name,
				new XAttribute("AltPackFamilyNid", AltPackFamilyNid),
				new XAttribute("ItemNid", ItemNid),
				new XAttribute("RecKey", RecKey),
				new XAttribute("StockLocationID", StockLocationID),
				new XAttribute("BackstockLocationID", BackstockLocationID),
				new XAttribute("AisleID", AisleID),
				new XAttribute("AisleSequence", AisleSequence),
				new XAttribute("PickSequence", PickSequence),
				new XAttribute("LayerPickSequence", LayerPickSequence),
				new XAttribute("CasesPerLayer", CasesPerLayer));

			if (PackName != null)
				Result.Add(new XAttribute("PackName", PackName));

			if (Description != null)
				Result.Add(new XAttribute("Description", Description));

			if (StockLocation != null)
				Result.Add(new XAttribute("StockLocation", StockLocation));

			if (BackstockLocation != null)
				Result.Add(new XAttribute("BackstockLocation", BackstockLocation));

			// Uses .Value so the attribute holds the plain integer; a null check digit is left out
			// instead of being written as empty.
			if (CheckDigit != null)
				Result.Add(new XAttribute("CheckDigit", CheckDigit.Value));

			if (AisleName != null)
				Result.Add(new XAttribute("AisleName", AisleName));

			// Barcodes are flattened into one comma-separated attribute, so ["0123", "0456"]
			// becomes "0123,0456"; a null or empty array adds nothing.
			if ((Barcodes != null) && (Barcodes.Any()))
				Result.Add(new XAttribute("Barcodes", string.Join(",", Barcodes)));
			
			return Result;
		}
	}
}
