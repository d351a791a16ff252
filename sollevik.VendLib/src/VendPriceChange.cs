/*
 * Builds a ticket line that changes a column's vend price from an old price to a new one. The line
 * expects no cash. The old price comes from inventory when the line is created, and can later be
 * re-chained from a preceding ticket line.
 */
using System;
using System.Collections.Generic;

namespace sollevik.VendLib
{
public class VendPriceChange : VendTicketLine
{
	public VendPriceChange
	(
		int TicketNumber,
		int EntrySequence,
		string ColumnID,
		Money2 OldVendPrice,
		Money2 NewVendPrice
	)
		: base (TicketNumber, EntrySequence, eVendTicketLineType.PriceChange, ColumnID)
	{
		this.OldVendPrice = OldVendPrice;
		this.NewVendPrice = NewVendPrice;
	}

	public Money2 OldVendPrice { get; private set; }
	public Money2 NewVendPrice { get; private set; }

	public override Money2 CashExpected => Money2.Zero;

	/// <summary>
	/// Scans the inventory columns in order and takes the first ID match. The old price comes from
	/// that column, and ticket number and sequence are both 0. If no column matches, it throws.
	/// </summary>
	public static VendPriceChange getVendPriceChange
	(
		VendInventory vi,
		string ColumnID,
		Money2 NewVendPrice
	)
	{
		foreach (var vc in vi.VendColumns)
		{
			if (vc.ColumnID == ColumnID)
			{
				return new VendPriceChange(0, 0, ColumnID, vc.VendPrice, NewVendPrice);
			}
		}

		throw new Exception("ColumnID not found");
	}

	/// <summary>
	/// Overwrites the old price with the preceding line's new price, so consecutive changes
	/// 1.00→1.25 and then →1.50 read as 1.25→1.50.
	/// </summary>
	public void FixOldValues(VendPriceChange PrecedingVendTicketLine)
	{
		this.OldVendPrice = PrecedingVendTicketLine.NewVendPrice;
	}

	public void FixOldValues(VendLegacySale PrecedingVendTicketLine)
	{
		this.OldVendPrice = PrecedingVendTicketLine.NewVendPrice;
	}

	protected override IEnumerable<string> GetDescriptionLines(PricingLogic.IDatabaseCache databaseCache)
	{
		yield return "Column="+ ColumnID;
		yield return "Changed price from " + OldVendPrice + " to " + NewVendPrice;
	}
}
}
