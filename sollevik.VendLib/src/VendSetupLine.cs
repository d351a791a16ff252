/*
 * Converts PMAX setup cells to and from a compact text blob. Within a cell, fields are joined by
 * "/"; cells are joined by "|". An empty list is written as "x". That marker, an empty string or
 * the blank cell "/0/0/0/0" all read back as no cells. The price is stored through its raw integer
 * value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace sollevik.VendLib
{
	/// <summary>
	/// A VendSetupLine describes a cell in a PMAX's VendSetup file.
	/// </summary>
	public class VendSetupLine
	{
		public readonly int EquipNid;
		public readonly String ColumnID;
		public readonly int ItemNid;
		public readonly int Par;
		public readonly int Qty;
		public readonly Money2 VendPrice;

		/// <summary>
		/// Field order is column, item, par, quantity, raw price; the parsing constructor reads the
		/// parts back by these same positions.
		/// </summary>
		private string GetBlob()
		{
			return string.Join("/", new[]
			{
				ColumnID,
				ItemNid.ToString(),
				Par.ToString(),
				Qty.ToString(),
				VendPrice.GetRawValue().ToString(),
			});
		}

		public VendSetupLine(
			int equipNid,
			string columnID,
			int itemNid,
			int? par,
			int qty,
			Money2? vendPrice)
		{
			EquipNid = equipNid;
			ColumnID = columnID;
			ItemNid = itemNid;
			Par = par ?? 0;
			// A cell with item 0 is empty, so its quantity is forced to 0; a missing par or price
			// becomes 0 or zero.
			Qty = itemNid == 0 ? 0 : qty;
			VendPrice = vendPrice ?? Money2.Zero;
		}

		private VendSetupLine(int equipNid, string VendSetupString)
		{
			string[] l = VendSetupString.Split(new char[] { '/' });
			EquipNid = equipNid;
			ColumnID = l[0];
			ItemNid = int.Parse(l[1]);
			Par = int.Parse(l[2]);

			// Quantity is parsed only for an occupied cell; for item 0 it stays at its default of
			// 0, matching the public constructor.
			if (ItemNid != 0)
			{
				Qty = int.Parse(l[3]);
			}

			VendPrice = Money2.FromRawValue(int.Parse(l[4]));
		}

		/// <summary>
		/// An empty input joins to an empty string, which is replaced by "x" so the stored blob is
		/// never empty.
		/// </summary>
		public static string GetBlob(IEnumerable<VendSetupLine> VendSetupLines)
		{
			var result = string.Join(
				"|",
				VendSetupLines.Select(x => x.GetBlob()).ToArray());

			if (string.IsNullOrEmpty(result))
				return "x";

			return result;
		}

		public static IEnumerable<VendSetupLine> FromBlob(int equipNid, string blob)
		{
			if (string.IsNullOrEmpty(blob) || blob == "/0/0/0/0" || blob == "x")
				return new VendSetupLine[0];

			// Parsing is deferred: each cell is built only when the result is enumerated, so a
			// malformed cell throws at that point and every enumeration parses again.
			return blob
				.Split(new[] { '|' })
				.Select(x => new VendSetupLine(equipNid, x));
		}
	}
}
