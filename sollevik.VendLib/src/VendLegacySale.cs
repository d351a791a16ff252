/*
 * Builds a ticket line that records a legacy sale for an item in a column: quantities filled and
 * sold, old and new vend price, and unit cost. It expects no cash. Its old price can be re-chained
 * from the line that precedes it.
 */
using System.Collections.Generic;

namespace sollevik.VendLib
{
public class VendLegacySale : VendTicketLine
{
	public int ItemNid { get; set; }
	public int QtyFilled { get; set; }
	public int QtySold { get; set; }
	public Money2 OldVendPrice { get; set; }
	public Money2 NewVendPrice { get; set; }
	public decimal UnitCost { get; set; }

	public override Money2 CashExpected { get { return Money2.Zero; } }
	
	public VendLegacySale(int TicketNumber, int EntrySequence, string ColumnID, int ItemNid, int QtyFilled, int QtySold, Money2 OldVendPrice, Money2 NewVendPrice, decimal UnitCost)
		: base(TicketNumber, EntrySequence, eVendTicketLineType.LegacySale, ColumnID)
	{
		this.ItemNid = ItemNid;
		this.QtyFilled = QtyFilled;
		this.QtySold = QtySold;
		this.OldVendPrice = OldVendPrice;
		this.NewVendPrice = NewVendPrice;
		this.UnitCost = UnitCost;
	}
	
	/// <summary>
	/// UnitCost is carried on the line but does not appear in the description.
	/// </summary>
	protected override IEnumerable<string> GetDescriptionLines(PricingLogic.IDatabaseCache databaseCache)
	{
		yield return "ItemNid=" + ItemNid + " legacy sale";
		yield return "QtyFilled=" + QtyFilled;
		yield return "QtySold=" + QtySold;
		yield return "OldVendPrice=" + OldVendPrice;
		yield return "NewVendPrice=" + NewVendPrice;


		if (databaseCache != null)
			yield return databaseCache.GetItemRecName(ItemNid);
	}

	/// <summary>
	/// Chains price history: this line's old price becomes the preceding line's new price. For
	/// example, a price change to 1.25 followed by this line makes OldVendPrice 1.25.
	/// </summary>
	public void FixOldValues(VendPriceChange PrecedingVendTicketLine)
	{
		this.OldVendPrice = PrecedingVendTicketLine.NewVendPrice;
	}

	/// <summary>
	/// Same chaining when the preceding line is another legacy sale.
	/// </summary>
	public void FixOldValues(VendLegacySale PrecedingVendTicketLine)
	{
		this.OldVendPrice = PrecedingVendTicketLine.NewVendPrice;
	}
}
}
