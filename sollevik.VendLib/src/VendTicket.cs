/*
 * Models one service ticket for a piece of equipment: header IDs, deposit details for currency,
 * coin and card, and ordered ticket lines and meters. ComputeCashExpected sums each line's
 * expected cash plus the change fund. GetReversalTicket walks the lines newest first to build a
 * ticket that undoes their inventory effects. The static rename helpers express a column rename as
 * remove, drop, add and re-add lines. GetMeter finds or lazily creates meters, so repeated lookups
 * share one object.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace sollevik.VendLib
{
public class VendTicket
{
	public VendTicket()
	{
		Lines = new List<VendTicketLine>();
		Meters = new List<VendTicketMeter>();
	}

	/// <summary>
	/// Every ticket reports true; the property has no setter.
	/// </summary>
	public bool SendToDrCrTable => true;

	public int HostWhseNid { get; set; }

	public int? InventoryBatchNid { get; set; }
	public int? VendTaxBatchNid { get; set; }
	public int? LedgerBatchNid { get; set; }

	public int? ReconciliationNid { get; set; }
	public bool IsReconciled { get; set; }

	public bool IsLegacyTicket { get; set; }
	public int? LegacySourceNid { get; set; }
	public string LegacyTicketNumber { get; set; }

	public int TicketNumber { get; set; }
	public int EnteredByEmpNid { get; set; }
	public DateTime EntryTime { get; set; }
	public int TrkNid { get; set; }
	public int EquipNid { get; set; }
	public int CusNid { get; set; }
	public int DriverNid { get; set; }
	public DateTime TimeOfService { get; set; }
	public int? CommOverrideDriverNid { get; set; }
	/// <summary>
	/// The override driver wins when set; for example, DriverNid 7 with override 9 pays 9, and with
	/// a null override pays 7.
	/// </summary>
	public int CommissionPaidToEmpNid => CommOverrideDriverNid ?? DriverNid;
	public string BagNumber { get; set; }

	public Money2 Refunds { get; set; }

	public int? CashCountedOnTicketNumber { get; set; }
	public DateTime? CashCountedTime { get; set; }
	public int? CashCountedByEmpNid { get; set; }
	public Money2? Currency { get; set; }
	public string CurrencyBankDepositID { get; set; }
	public DateTime? CurrencyBankDepositDate { get; set; }
	public DateTime? CurrencyBankDepositEntryDate { get; set; }
	public int? CurrencyBankDepositEmpNid { get; set; }
	public Money2? Coin { get; set; }
	public string CoinBankDepositID { get; set; }
	public DateTime? CoinBankDepositDate { get; set; }
	public DateTime? CoinBankDepositEntryDate { get; set; }
	public int? CoinBankDepositEmpNid { get; set; }
	public Money2 CardTotal { get; set; }
	public string CardBankDepositID { get; set; }
	public DateTime? CardBankDepositDate { get; set; }
	public DateTime? CardBankDepositEntryDate { get; set; }
	public int? CardBankDepositEmpNid { get; set; }
	public Money2? ChangeFundAmount { get; set; }
	public Money2? ProratedRevenue { get; set; }
	public int? Dr_CashTotal { get; set; }
	public int? Cr_CashTotal { get; set; }
	public int? Dr_CardTotal { get; set; }
	public int? Cr_CardTotal { get; set; }
	public int? Dr_RefundsTotal { get; set; }
	public int? Cr_RefundsTotal { get; set; }
	public int CompanyNid { get; set; }

	public List<VendTicketLine> Lines { get; set; }
	public List<VendTicketMeter> Meters { get; set; }


	/// <summary>
	/// Tells whether or not there's any data that was entered on the
	/// handheld before loading data from the host. If there were no data
	/// entered on the handheld, then it means you probably don't need
	/// to save the ticket. 
	/// </summary>
	/// <returns>true if any data was entered on the handheld without loading data from the host.</returns>
	public bool HasDataEnteredByHandheld()
	{
		// Checks stop at the first sign of handheld input, and any ticket line at all counts.
		if (Lines.Any())
			return true;

		// A meter counts only with a new reading, a new price or a status other than None. Blank
		// meters that GetMeter created do not count.
		if (Meters.Any(x => (x.NewReading != null) || (x.NewPrice != null) || (x.MeterStatus != eVendTicketMeterStatus.None)))
			return true;

		if (!string.IsNullOrEmpty(BagNumber))
			return true;

		// Only a non-zero refund counts, but a change fund counts whenever it is set, even to
		// zero.
		if (Refunds != Money2.Zero)
			return true;

		if (ChangeFundAmount.HasValue)
			return true;

		return false;
	}

	public IEnumerable<VendFill> GetVendFills()
	{
		// The cast expects every Fill-typed line to be a VendFill; a line that is not would throw
		// while the result is enumerated.
		return Lines.Where(x => x.LineType == eVendTicketLineType.Fill).Cast<VendFill>();
	}

	public IEnumerable<VendFill> GetVendReturns()
	{
		// Returns are fill lines with a negative filled quantity, such as -3.
		return Lines
			.Where(x => x.LineType == eVendTicketLineType.Fill)
			.Cast<VendFill>()
			.Where(x => x.QtyFilled < 0);
	}

	public static IEnumerable<VendTicketLine> GetVendTicketLinesToRenameColumn
	(
		VendInventory vi,
		string oldColumnID,
		string newColumnID
	)
	{
		// A column or level missing from inventory falls back to par 0, zero price and item 0. The
		// rename then still drops and adds the column but moves no item.
		VendColumn vc = vi.GetVendColumnOrNull(oldColumnID);
		VendLevel vl = vi.GetVendLevelOrNull(oldColumnID);
		int oldPar = vc == null ? 0 : vc.Par;
		Money2 oldVendPrice = vc == null ? Money2.Zero : vc.VendPrice;
		int oldItemNid = vl == null ? 0 : vl.ItemNid;

		return GetVendTicketLinesToRenameColumn(oldColumnID, newColumnID, oldPar, oldVendPrice, oldItemNid);
	}

	/// <summary>
	/// Lazy iterator: no line is created until the result is enumerated, and each enumeration
	/// creates new line objects.
	/// </summary>
	public static IEnumerable<VendTicketLine> GetVendTicketLinesToRenameColumn
	(
		string oldColumnID,
		string newColumnID,
		int oldPar,
		Money2 oldVendPrice,
		int oldItemNid
	)
	{
		// The item leaves the old column before that column is dropped, and the new column exists
		// before the item is added to it. All four lines carry ticket number and sequence 0.
		if (oldItemNid != 0)
		{
			var dropItemFromColumn = new VendRemoveItemFromColumn(0, 0, oldColumnID, oldItemNid);
			yield return dropItemFromColumn;
		}

		var dropColumn = new VendDropColumn(0, 0, oldColumnID, oldPar, oldVendPrice);
		yield return dropColumn;

		var addColumn = new VendAddColumn(0, 0, newColumnID, oldPar, oldVendPrice);
		yield return addColumn;

		if (oldItemNid != 0)
		{
			var addItemToColumn = new VendAddItemToColumn(0, 0, newColumnID, oldItemNid);
			yield return addItemToColumn;
		}
	}

	/// <summary>
	/// A new ticket starts as ReadyToUpload.
	/// </summary>
	public eVendTicketStatus HandheldVendTicketStatus = eVendTicketStatus.ReadyToUpload;
	public enum eVendTicketStatus
	{
		ReadyToUpload = 0,
		Uploaded = 1
	}

	/// <summary>
	/// Gets a VendTicketMeter associated with this ticket.
	/// Creates one if there isn't already one to be found.
	/// </summary>
	public VendTicketMeter GetMeter(eVendTicketMeterType MeterType, int MeterSequence)
	{
		// Matches on both type and sequence and returns the first hit.
		foreach (var m in Meters)
		{
			if (m.MeterType == MeterType && m.MeterSequence == MeterSequence)
				return m;
		}

		// The new meter starts blank with status None. It is added to Meters so the next call with
		// the same key returns this same object.
		var tm = new VendTicketMeter
		{
			TicketNumber = this.TicketNumber,
			MeterType = MeterType,
			MeterSequence = MeterSequence,
			OldPrice = null,
			OldReading = null,
			NewPrice = null,
			NewReading = null,
			MeterStatus = eVendTicketMeterStatus.None,
			TestVends = null
		};

		Meters.Add(tm);
		return tm;
	}

	/// <summary>
	/// Produce a VendTicket that undoes the effects of "this" on the customer's inventory.
	/// </summary>
	/// <returns>The constructed VendTicket</returns>
	public VendTicket GetReversalTicket(int enteredByEmpNid)
	{
		// The reversal's TicketNumber is never assigned, so its lines carry the default 0. Cash,
		// deposit and meter details are not copied; TimeOfService is the current local time.
		var rt = new VendTicket
		{
			EquipNid = this.EquipNid,
			CusNid = this.CusNid,
			DriverNid = this.DriverNid,
			EnteredByEmpNid = enteredByEmpNid,
			TimeOfService = DateTime.Now,
			TrkNid = this.TrkNid
		};

		// Sequence numbers restart at 0 and rise in the reversed order.
		int l_EntrySequence = 0;

		// work backwards
		foreach (var line in Lines.OrderByDescending(x => x.EntrySequence))
		{
			switch (line.LineType)
			{
				case eVendTicketLineType.PriceChange:
				{
					var pc = (VendPriceChange)line;
					// Old and new prices swap places.
					rt.Lines.Add(new VendPriceChange(rt.TicketNumber, l_EntrySequence, line.ColumnID, pc.NewVendPrice, pc.OldVendPrice));
					break;
				}
				case eVendTicketLineType.ParChange:
				{
					var pc = (VendParChange)line;
					// Old and new par swap places.
					rt.Lines.Add(new VendParChange(rt.TicketNumber, l_EntrySequence, line.ColumnID, pc.NewPar, pc.OldPar));
					break;
				}
				case eVendTicketLineType.Fill:
				{
					var f = (VendFill)line;
					// Filled, sold and dexed quantities are negated, and the argument after the
					// filled quantity is passed as 0. The old price, the fills flag and the
					// write-off ID carry over unchanged.
					rt.Lines.Add(new VendFill(f.IsQtyVendedBasedOnFills, rt.TicketNumber, l_EntrySequence, f.ColumnID, f.ItemNid, -f.QtyFilled, 0, -f.QtySold, -f.QtyDexed, f.OldVendPrice, f.ItemWriteoffNid));
					break;
				}
				case eVendTicketLineType.AddColumn:
				{
					var ac = (VendAddColumn)line;
					// An added column is undone by dropping it with the par and price it was added
					// with.
					rt.Lines.Add(new VendDropColumn(rt.TicketNumber, l_EntrySequence, line.ColumnID, ac.NewPar, ac.NewVendPrice));
					break;
				}
				case eVendTicketLineType.DropColumn:
				{
					var dc = (VendDropColumn)line;
					// A dropped column is restored with its old par and price.
					rt.Lines.Add(new VendAddColumn(rt.TicketNumber, l_EntrySequence, dc.ColumnID, dc.OldPar, dc.OldVendPrice));
					break;
				}
				case eVendTicketLineType.AddItemToColumn:
				{
					var ac = (VendAddItemToColumn)line;
					rt.Lines.Add(new VendRemoveItemFromColumn(rt.TicketNumber, l_EntrySequence, ac.ColumnID, ac.ItemNid));
					break;
				}
				case eVendTicketLineType.RemoveItemFromColumn:
				{
					var rf = (VendRemoveItemFromColumn)line;
					rt.Lines.Add(new VendAddItemToColumn(rt.TicketNumber, l_EntrySequence, rf.ColumnID, rf.ItemNid));
					break;
				}
				case eVendTicketLineType.SaleAdjustment:
				{
					var sa = (VendSaleAdjustment)line;
					// Only the sold quantity is negated; the old price carries over.
					rt.Lines.Add(new VendSaleAdjustment(rt.TicketNumber, l_EntrySequence, sa.ColumnID, sa.ItemNid, -sa.QtySold, sa.OldVendPrice));
					break;
				}
				case eVendTicketLineType.SwapColumn:
				{
					var dc = (VendSwapColumn)line;
					// Swapping the two column IDs back restores the original layout.
					rt.Lines.Add(new VendSwapColumn(rt.TicketNumber, l_EntrySequence, dc.SwapWithColumnID, dc.ColumnID));
					break;
				}
				// These cases use continue, which skips the sequence increment, so move and legacy
				// lines leave no gap in the numbering and have no undo.
				case eVendTicketLineType.MoveColumn:
					continue;
				case eVendTicketLineType.LegacySale:
					continue;
				case eVendTicketLineType.LegacyQty:
					continue;
			}

			// Only lines that produced a reversal line advance the sequence.
			l_EntrySequence++;
		}

		return rt;
	}

	/// <summary>
	/// Determine how much cash "should" be turned in for this ticket.
	/// </summary>
	public Money2 ComputeCashExpected()
	{
		// Each line supplies its own CashExpected; add-column, legacy and price-change lines
		// contribute zero.
		Money2 result = Money2.Zero;
		foreach (var line in Lines)
		{
			result += line.CashExpected;
		}

		// A null change fund adds nothing; for example, lines totalling 20.00 with a 5.00 change
		// fund give 25.00.
		return result + (ChangeFundAmount ?? Money2.Zero);
	}
}
}
