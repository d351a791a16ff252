/*
 * Builds a ticket line that records a legacy quantity for an item in a column. It also stores the
 * quantity added to reach that figure and whether vended quantity is based on fills. The line
 * expects no cash.
 */
using System.Collections.Generic;

namespace sollevik.VendLib
{
public class VendLegacyQty : VendTicketLine
{
	public VendLegacyQty(int TicketNumber, int EntrySequence, string ColumnID, int ItemNid, int LegacyQty, int QtyAddedToMatchLegacyQty, bool IsQtyVendedBasedOnFills)
		: base(TicketNumber, EntrySequence, eVendTicketLineType.LegacyQty, ColumnID)
	{
		this.ItemNid = ItemNid;
		this.LegacyQty = LegacyQty;
		this.QtyAddedToMatchLegacyQty = QtyAddedToMatchLegacyQty;
		this.IsQtyVendedBasedOnFills = IsQtyVendedBasedOnFills;
	}

	public int ItemNid { get; set; }
	public bool IsQtyVendedBasedOnFills { get; set; }
	public int LegacyQty { get; set; }
	public int QtyAddedToMatchLegacyQty { get; set; }

	public override Money2 CashExpected { get { return Money2.Zero; } }

	/// <summary>
	/// Yields the item, the legacy quantity and the added quantity. The item name line comes last
	/// and only when a database cache is supplied, so passing null still gives a three-line
	/// description.
	/// </summary>
	protected override IEnumerable<string> GetDescriptionLines(PricingLogic.IDatabaseCache databaseCache)
	{
		yield return "ItemNid=" + ItemNid;
		yield return "LegacyQty in column " + ColumnID + " is " + LegacyQty;
		yield return "QtyAddedToMatchLegacyQty=" + QtyAddedToMatchLegacyQty;

		if (databaseCache != null)
			yield return databaseCache.GetItemRecName(ItemNid);
	}
}
}
