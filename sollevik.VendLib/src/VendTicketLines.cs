/*
 * Defines vend ticket line types and replays them against a vending inventory. VendCalculator
 * builds a new VendInventory from the one it is given and applies meter changes first. It then
 * applies ticket lines in EntrySequence order, each sent by its LineType to a paired apply or undo
 * helper. Finally it drops levels that have no column and no positive quantity. Undo runs the same
 * steps with each helper's inverse and takes lines in descending sequence. VendSetupVerification
 * turns a setup check into a '!'-separated string and back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sollevik.PricingLogic;

namespace sollevik.VendLib
{
	/// <summary>
	/// A count line for one item in one column, holding counted, sold and QtyDexed quantities and
	/// the price that was in force before the ticket.
	/// </summary>
	public class VendCount : VendTicketLine
	{
		public bool IsQtyVendedBasedOnFills { get; set; }
		/// <summary>
		/// Has no setter of its own and reads QtySold, so the two can never differ.
		/// </summary>
		public int QtyVended { get { return this.QtySold; } }

		public int ItemNid { get; set; }
		public int QtyCounted { get; set; }
		public int QtySold { get; set; }
		public int QtyDexed { get; set; }
		public Money2 OldVendPrice { get; set; }

		/// <summary>
		/// The constructor does not set these four cost and revenue fields or UnitCost, so they
		/// hold their defaults until assigned.
		/// </summary>
		public int Dr_Cost { get; set; }
		public int Cr_Cost { get; set; }
		public int Dr_Revenue { get; set; }
		public int Cr_Revenue { get; set; }
		public decimal UnitCost { get; set; }

		/// <summary>
		/// Passing eVendTicketLineType.Count to the base is what routes this line to ApplyCount and
		/// UndoCount and lets GetVendCounts cast it.
		/// </summary>
		public VendCount(bool IsQtyVendedBasedOnFills, int TicketNumber, int EntrySequence, string ColumnID, int ItemNid, int QtyCounted, int QtySold, int QtyDexed, Money2 OldVendPrice)
			: base(TicketNumber, EntrySequence, eVendTicketLineType.Count, ColumnID)
		{
			this.ItemNid = ItemNid;
			this.QtyCounted = QtyCounted;
			this.QtySold = QtySold;
			this.QtyDexed = QtyDexed;
			this.OldVendPrice = OldVendPrice;
			this.IsQtyVendedBasedOnFills = IsQtyVendedBasedOnFills;
		}

		/// <summary>
		/// Sold quantity times the old price; for example, 3 sold at 1.25 gives 3.75.
		/// </summary>
		public override Money2 CashExpected => this.QtyVended * this.OldVendPrice;

		/// <summary>
		/// The item name line is added only when a cache is supplied, so a null cache yields four
		/// lines instead of five.
		/// </summary>
		protected override IEnumerable<string> GetDescriptionLines(IDatabaseCache databaseCache)
		{
			yield return string.Format("ItemNid={0}", ItemNid);
			yield return string.Format("ColumnID={0}", ColumnID);
			yield return string.Format("QtyCounted={0}", QtyCounted);
			yield return string.Format("QtySold={0} @ {1:c2} = {2:c2}", QtySold, OldVendPrice, CashExpected);
			if (databaseCache != null)
				yield return databaseCache.GetItemRecName(ItemNid);
		}
	}

	public static class VendCalculator
	{
		/// <summary>
		/// Works on a new VendInventory built from vi and returns it; unlike ApplyVendTicketCore it
		/// replays no lines and does no level pruning.
		/// </summary>
		public static VendInventory ApplyVendTicketMeters(VendInventory vi, IEnumerable<VendTicketMeter> meters)
		{
			var viX = new VendInventory(vi);
			foreach (var x in meters)
			{
				ApplyVendTicketMeter(viX, x);
			}
			return viX;
		}
		/// <summary>
		/// Meters are undone in the order given, not reversed, and levels are not pruned
		/// afterwards.
		/// </summary>
		public static VendInventory UndoVendTicketMeters(VendInventory vi, IEnumerable<VendTicketMeter> meters)
		{
			var viX = new VendInventory(vi);
			foreach (var x in meters)
			{
				UndoVendTicketMeter(viX, x);
			}
			return viX;
		}
		public static VendInventory ApplyVendTicket(VendInventory vi, VendTicket tkt)
		{
			return ApplyVendTicketCore(vi, tkt.Lines, tkt.Meters);
		}
		public static VendInventory UndoVendTicket(VendInventory vi, VendTicket tkt)
		{
			return UndoVendTicketCore(vi, tkt.Lines, tkt.Meters);
		}
		/// <summary>
		/// Passes an empty meter array, so only the lines are replayed before the pruning step.
		/// </summary>
		public static VendInventory ApplyVendTicket(VendInventory vi, IEnumerable<VendTicketLine> vtLines)
		{
			return ApplyVendTicketCore(vi, vtLines, new VendTicketMeter[0]);
		}

		/// <summary>
		/// A Pull removes every meter matching the type and sequence, whatever its EquipNid. Any
		/// other status updates the meter and falls back to the old value where a new one is null;
		/// for example, NewReading null and OldReading 500 leaves the reading at 500.
		/// </summary>
		private static void ApplyVendTicketMeter(VendInventory vi, VendTicketMeter t)
		{
			if (t.MeterStatus == eVendTicketMeterStatus.Pull)
			{
				vi.Meters = vi.Meters.Where(x => x.MeterType != t.MeterType || x.MeterSequence != t.MeterSequence).ToList();
				return;
			}
			var m = vi.GetMeter(t.MeterType, t.MeterSequence);
			m.MeterReading = t.NewReading ?? t.OldReading;
			m.MeterPrice = t.NewPrice ?? t.OldPrice;
		}
		private static void UndoVendTicketMeter(VendInventory vi, VendTicketMeter t)
		{
			if (t.MeterStatus == eVendTicketMeterStatus.Pull)
			{
				// Undoing a pull rebuilds the meter from the ticket's old values, and replaces
				// any meter already present with the same equipment, type and sequence instead
				// of adding a duplicate.
				var tmp = new VendMeter(vi.EquipNid, t.MeterType, t.MeterSequence, t.OldPrice, t.OldReading);
				var note = vi.Meters.FirstOrDefault(x => x.EquipNid == tmp.EquipNid && x.MeterType == tmp.MeterType && x.MeterSequence == tmp.MeterSequence);
				if (note != null)
					vi.Meters[vi.Meters.IndexOf(note)] = tmp;
				else
					vi.Meters.Add(tmp);
				return;
			}
			// Unlike apply, the old reading and price are written back even where the ticket
			// carried no new value.
			var m = vi.GetMeter(t.MeterType, t.MeterSequence);
			m.MeterReading = t.OldReading;
			m.MeterPrice = t.OldPrice;
		}

		/// <summary>
		/// Filters lazily, so tkt.Lines is read when the result is enumerated. The cast requires
		/// every Count line to be a VendCount instance.
		/// </summary>
		public static IEnumerable<VendCount> GetVendCounts(VendTicket tkt)
		{
			return tkt.Lines.Where(x => x.LineType == eVendTicketLineType.Count).Select(x => (VendCount)x);
		}
		public static IEnumerable<VendFill> GetVendFills(VendTicket tkt)
		{
			return tkt.Lines.Where(x => x.LineType == eVendTicketLineType.Fill).Select(x => (VendFill)x);
		}

		/// <summary>
		/// SaleAdjustment, SwapColumn and any unlisted type leave the inventory unchanged. A wrong
		/// concrete type for a LineType fails the cast and is reported through the catch below.
		/// </summary>
		public static void ApplyVendTicketLine(VendInventory vi, VendTicketLine x)
		{
			try
			{
				switch (x.LineType)
				{
					case eVendTicketLineType.AddColumn:
						ApplyAddColumn(vi, (VendAddColumn)x);
						break;
					case eVendTicketLineType.AddItemToColumn:
						ApplyAddItemToColumn(vi, (VendAddItemToColumn)x);
						break;
					case eVendTicketLineType.RemoveItemFromColumn:
						ApplyRemoveItemFromColumn(vi, (VendRemoveItemFromColumn)x);
						break;
					case eVendTicketLineType.DropColumn:
						ApplyDropColumn(vi, (VendDropColumn)x);
						break;
					case eVendTicketLineType.Fill:
						ApplyFill(vi, (VendFill)x);
						break;
					case eVendTicketLineType.Count:
						ApplyCount(vi, (VendCount)x);
						break;
					case eVendTicketLineType.LegacyQty:
						ApplyLegacyQty(vi, (VendLegacyQty)x);
						break;
					case eVendTicketLineType.ParChange:
						ApplyParChange(vi, (VendParChange)x);
						break;
					case eVendTicketLineType.PriceChange:
						ApplyPriceChange(vi, (VendPriceChange)x);
						break;
					case eVendTicketLineType.SaleAdjustment:
						break;
					case eVendTicketLineType.SwapColumn:
						break;
					default:
						break;
				}
			}
			catch (Exception ex)
			{
				// The new exception keeps only the original message, prefixed with the line's
				// text, so the failing line can be identified.
				throw new Exception(string.Format("{0}: {1}", x, ex.Message));
			}
		}
		/// <summary>
		/// Mirrors ApplyVendTicketLine case for case, calling the inverse helper for each line
		/// type.
		/// </summary>
		public static void UndoVendTicketLine(VendInventory vi, VendTicketLine x)
		{
			try
			{
				switch (x.LineType)
				{
					case eVendTicketLineType.AddColumn:
						UndoAddColumn(vi, (VendAddColumn)x);
						break;
					case eVendTicketLineType.AddItemToColumn:
						UndoAddItemToColumn(vi, (VendAddItemToColumn)x);
						break;
					case eVendTicketLineType.RemoveItemFromColumn:
						UndoRemoveItemFromColumn(vi, (VendRemoveItemFromColumn)x);
						break;
					case eVendTicketLineType.DropColumn:
						UndoDropColumn(vi, (VendDropColumn)x);
						break;
					case eVendTicketLineType.Fill:
						UndoFill(vi, (VendFill)x);
						break;
					case eVendTicketLineType.Count:
						UndoCount(vi, (VendCount)x);
						break;
					case eVendTicketLineType.LegacyQty:
						UndoLegacyQty(vi, (VendLegacyQty)x);
						break;
					case eVendTicketLineType.ParChange:
						UndoParChange(vi, (VendParChange)x);
						break;
					case eVendTicketLineType.PriceChange:
						UndoPriceChange(vi, (VendPriceChange)x);
						break;
					case eVendTicketLineType.SaleAdjustment:
						break;
					case eVendTicketLineType.SwapColumn:
						break;
					default:
						break;
				}
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("{0}: {1}", x, ex.Message));
			}
		}


		/// <summary>
		/// Meters go first and lines follow sorted by EntrySequence, so each line sees the effects
		/// of every line with a lower sequence. OrderBy is stable, so lines with equal sequences
		/// keep their input order.
		/// </summary>
		private static VendInventory ApplyVendTicketCore(VendInventory vi, IEnumerable<VendTicketLine> vtLines, IEnumerable<VendTicketMeter> meters)
		{
			var viX = new VendInventory(vi);
			foreach (var x in meters)
			{
				ApplyVendTicketMeter(viX, x);
			}
			foreach (var x in vtLines.OrderBy(l => l.EntrySequence))
			{
				ApplyVendTicketLine(viX, x);
			}
			HooverItemsWithZeroLevelsAndNoColumns(viX);
			return viX;
		}
		private static VendInventory UndoVendTicketCore(VendInventory vi, IEnumerable<VendTicketLine> vtLines, IEnumerable<VendTicketMeter> meters)
		{
			var viX = new VendInventory(vi);
			foreach (var x in meters)
			{
				UndoVendTicketMeter(viX, x);
			}
			// Reversed order undoes each line against the state it produced. For AddColumn at 1
			// and AddItemToColumn at 2, the item is removed before the column is dropped.
			foreach (var x in vtLines.OrderByDescending(l => l.EntrySequence))
			{
				UndoVendTicketLine(viX, x);
			}
			HooverItemsWithZeroLevelsAndNoColumns(viX);
			return viX;
		}

		/// <summary>
		/// Net effect of the two filters: every level with no ColumnID and a level of zero or below
		/// is removed. Levels with a column stay whatever their quantity.
		/// </summary>
		private static void HooverItemsWithZeroLevelsAndNoColumns(VendInventory vi)
		{
			if (vi.VendLevels.Any(x => x.Level <= 0 && string.IsNullOrEmpty(x.ColumnID)))
			{
				// Items with a zero level and no column are kept here, since only negative levels
				// without a column are dropped; the next filter then removes columnless levels
				// that are zero.
				vi.VendLevels = vi.VendLevels.Where(x => x.Level >= 0 || !string.IsNullOrEmpty(x.ColumnID)).ToList();
			}
			// After this step every remaining level without a column holds positive stock, so
			// that stock is kept for a later undo.
			vi.VendLevels = vi.VendLevels.Where(x => x.Level > 0 || !string.IsNullOrEmpty(x.ColumnID)).ToList();
		}

		/// <summary>
		/// Add passes both par and price; its undo drops the whole column rather than restoring
		/// earlier values.
		/// </summary>
		private static void ApplyAddColumn(VendInventory vi, VendAddColumn vx)
		{
			vi.GetOrAddVendColumn(vx.ColumnID, new int?(vx.NewPar), new Money2?(vx.NewVendPrice));
		}
		private static void UndoAddColumn(VendInventory vi, VendAddColumn vx)
		{
			vi.DropColumn(vx.ColumnID);
		}

		private static void ApplyDropColumn(VendInventory vi, VendDropColumn vx)
		{
			vi.DropColumn(vx.ColumnID);
		}
		/// <summary>
		/// Recreates the column from the par and price recorded on the drop line.
		/// </summary>
		private static void UndoDropColumn(VendInventory vi, VendDropColumn vx)
		{
			vi.GetOrAddVendColumn(vx.ColumnID, new int?(vx.OldPar), new Money2?(vx.OldVendPrice));
		}

		/// <summary>
		/// Only the price is passed; the par argument is null here, and the price argument is null
		/// in the par-change pair below.
		/// </summary>
		private static void ApplyPriceChange(VendInventory vi, VendPriceChange vx)
		{
			vi.GetOrAddVendColumn(vx.ColumnID, null, new Money2?(vx.NewVendPrice));
		}
		private static void UndoPriceChange(VendInventory vi, VendPriceChange vx)
		{
			vi.GetOrAddVendColumn(vx.ColumnID, null, new Money2?(vx.OldVendPrice));
		}

		private static void ApplyParChange(VendInventory vi, VendParChange vx)
		{
			vi.GetOrAddVendColumn(vx.ColumnID, new int?(vx.NewPar), null);
		}
		private static void UndoParChange(VendInventory vi, VendParChange vx)
		{
			vi.GetOrAddVendColumn(vx.ColumnID, new int?(vx.OldPar), null);
		}

		private static void ApplyAddItemToColumn(VendInventory vi, VendAddItemToColumn vx)
		{
			vi.AddItemToColumn(vx.ColumnID, vx.ItemNid);
		}
		private static void UndoAddItemToColumn(VendInventory vi, VendAddItemToColumn vx)
		{
			vi.RemoveItemFromColumn(vx.ColumnID, vx.ItemNid);
		}

		private static void ApplyRemoveItemFromColumn(VendInventory vi, VendRemoveItemFromColumn vx)
		{
			vi.RemoveItemFromColumn(vx.ColumnID, vx.ItemNid);
		}
		private static void UndoRemoveItemFromColumn(VendInventory vi, VendRemoveItemFromColumn vx)
		{
			vi.AddItemToColumn(vx.ColumnID, vx.ItemNid);
		}

		/// <summary>
		/// Net stock change is filled minus sold; filling 10 with 4 sold adds 6, and UndoFill
		/// subtracts the same 6.
		/// </summary>
		private static void ApplyFill(VendInventory vi, VendFill vx)
		{
			vi.AddToItemLevel(vx.ItemNid, vx.QtyFilled - vx.QtySold);
		}
		private static void UndoFill(VendInventory vi, VendFill vx)
		{
			vi.AddToItemLevel(vx.ItemNid, -(vx.QtyFilled - vx.QtySold));
		}

		/// <summary>
		/// Uses the same IsQtyVendedBasedOnFills gate as count lines, so both are ignored together
		/// when the flag is set.
		/// </summary>
		private static void ApplyLegacyQty(VendInventory vi, VendLegacyQty vx)
		{
			if (!vx.IsQtyVendedBasedOnFills)
			{
				vi.AddToItemLevel(vx.ItemNid, vx.QtyAddedToMatchLegacyQty);
			}
		}
		private static void UndoLegacyQty(VendInventory vi, VendLegacyQty vx)
		{
			if (!vx.IsQtyVendedBasedOnFills)
			{
				vi.AddToItemLevel(vx.ItemNid, -vx.QtyAddedToMatchLegacyQty);
			}
		}

		/// <summary>
		/// Subtracts QtySold only when the flag is clear; 3 sold lowers the level by 3. When the
		/// flag is set, the count leaves levels alone, and sales reach the levels only through fill
		/// lines' QtyFilled − QtySold.
		/// </summary>
		private static void ApplyCount(VendInventory vi, VendCount vx)
		{
			if (!vx.IsQtyVendedBasedOnFills)
			{
				vi.AddToItemLevel(vx.ItemNid, -vx.QtySold);
			}
		}
		private static void UndoCount(VendInventory vi, VendCount vx)
		{
			if (!vx.IsQtyVendedBasedOnFills)
			{
				vi.AddToItemLevel(vx.ItemNid, vx.QtySold);
			}
		}
	}

	/// <summary>
	/// One verification of an equipment's setup lines by a given person at a given time, storable
	/// as a single string.
	/// </summary>
	public class VendSetupVerification
	{
		public int EquipNid { get; set; }
		public int VerifiedByNid { get; set; }
		public DateTime VerifiedTime { get; set; }
		public VendSetupLine[] VendSetupLines { get; set; }

		public VendSetupVerification(int EquipNid, int VerifiedByNid, DateTime VerifiedTime, VendSetupLine[] VendSetupLines)
		{
			this.EquipNid = EquipNid;
			this.VerifiedByNid = VerifiedByNid;
			this.VerifiedTime = VerifiedTime;
			this.VendSetupLines = VendSetupLines;
		}
		/// <summary>
		/// Expects at least four '!'-separated fields: EquipNid, VerifiedByNid, a time in
		/// yyyyMMdd:HHmmss form and the setup lines blob. Fewer fields throw
		/// IndexOutOfRangeException, and bad numbers or times throw FormatException. Only f[3] is
		/// passed on, so any text after a fourth '!' is ignored.
		/// </summary>
		public VendSetupVerification(string blob)
		{
			var f = blob.Split('!');
			this.EquipNid = int.Parse(f[0], System.Globalization.CultureInfo.InvariantCulture);
			this.VerifiedByNid = int.Parse(f[1], System.Globalization.CultureInfo.InvariantCulture);
			this.VerifiedTime = DateTime.ParseExact(f[2], "yyyyMMdd:HHmmss", null);
			// Parsed lines are sorted by Key99 of their ColumnID, so instances built from a string
			// hold lines in that order.
			this.VendSetupLines = VendSetupLine.FromBlob(this.EquipNid, f[3]).OrderBy(x => new Key99(x.ColumnID)).ToArray();
		}

		/// <summary>
		/// Writes fields in the order the string constructor reads them; the lines go out in their
		/// current array order, unsorted.
		/// </summary>
		public string ToBlob()
		{
			return string.Format("{0}!{1}!{2}!{3}", this.EquipNid, this.VerifiedByNid, this.VerifiedTime.ToString("yyyyMMdd:HHmmss"), VendSetupLine.GetBlob(this.VendSetupLines));
		}
	}

	/// <summary>
	/// Assigns an item to a column; it moves no stock, so it expects no cash.
	/// </summary>
	public class VendAddItemToColumn : VendTicketLine
	{
		public int ItemNid { get; set; }

		public VendAddItemToColumn(int TicketNumber, int EntrySequence, string ColumnID, int ItemNid)
			: base(TicketNumber, EntrySequence, eVendTicketLineType.AddItemToColumn, ColumnID)
		{
			this.ItemNid = ItemNid;
		}

		public override Money2 CashExpected => Money2.Zero;

		protected override IEnumerable<string> GetDescriptionLines(IDatabaseCache databaseCache)
		{
			yield return string.Format("ItemNid={0}", ItemNid);
			yield return string.Format("assigned to column {0}", ColumnID);
			if (databaseCache != null)
				yield return databaseCache.GetItemRecName(ItemNid);
		}
	}

	/// <summary>
	/// Built through the VendFill constructor with only a sold quantity and old price, and
	/// described with a "VendSaleAdjustment" label line.
	/// </summary>
	public class VendSaleAdjustment : VendFill
	{
		public VendSaleAdjustment(int TicketNumber, int EntrySequence, string ColumnID, int ItemNid, int QtySold, Money2 OldVendPrice)
			: base(TicketNumber, EntrySequence, ColumnID, ItemNid, QtySold, OldVendPrice)
		{
		}

		protected override IEnumerable<string> GetDescriptionLines(IDatabaseCache databaseCache)
		{
			yield return string.Format("ItemNid={0}", ItemNid);
			yield return "VendSaleAdjustment";
			yield return string.Format("QtySold={0} @ {1:c2} = {2:c2}", QtySold, OldVendPrice, CashExpected);
			yield return string.Format("ColumnID={0}", ColumnID);
			if (databaseCache != null)
				yield return databaseCache.GetItemRecName(ItemNid);
		}
	}
}
