/*
 * Builds a ticket line that adds a new column with a starting par and vend price. The line expects
 * no cash. It describes itself as three text lines: the column, the par and the price in currency
 * format.
 */
using System;
using System.Collections.Generic;

namespace sollevik.VendLib
{
public class VendAddColumn : VendTicketLine
{
	public VendAddColumn
	(
		int TicketNumber,
		int EntrySequence,
		string ColumnID,
		int NewPar,
		Money2 NewVendPrice
	)
		: base (TicketNumber, EntrySequence, eVendTicketLineType.AddColumn, ColumnID)
	{
		this.NewPar = NewPar;
		this.NewVendPrice = NewVendPrice;
	}

	public int NewPar { get; set; }
	public Money2 NewVendPrice { get; set; }

	public override Money2 CashExpected => Money2.Zero;

	/// <summary>
	/// Looks the column up in the inventory first and throws if the ID is already present, so a
	/// duplicate column is never produced.
	/// </summary>
	public static VendAddColumn GetVendAddColumn
	(
		VendInventory vi,
		string ColumnID,
		int NewPar,
		Money2 NewVendPrice
	)
	{
		VendColumn vendColumnOrDefault = vi.GetVendColumnOrNull(ColumnID);
		if (vendColumnOrDefault != null)
			throw new Exception("ColumnID already listed");

		// Ticket number is left at 0 and the entry sequence is the current column count; for
		// example, 5 existing columns give sequence 5.
		return new VendAddColumn(0, vi.VendColumns.Count, ColumnID, NewPar, NewVendPrice);
	}

	protected override IEnumerable<string> GetDescriptionLines(PricingLogic.IDatabaseCache databaseCache)
	{
		yield return "column=" + ColumnID + " added";
		yield return "NewPar=" + NewPar;
		yield return string.Format("NewVendPrice={0:c2}", NewVendPrice);
	}
}
}
