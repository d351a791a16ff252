/*
 * Base type for the lines of a vend ticket, plus two of its kinds. Each line is keyed by ticket
 * number, entry sequence, line type and column, and it builds a one-line description by joining
 * the parts its subclass yields. VendSwapColumn and VendDropColumn have factories that check the
 * column against a VendInventory. A drop line stores the column's par and price before the drop,
 * so that these can later be replaced with values from earlier lines of the same ticket.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace sollevik.VendLib
{
	public abstract class VendTicketLine
	{
		public int TicketNumber { get; set; }
        public int EntrySequence { get; set; }
		/// <summary>
		/// Line type and column are fixed at construction by the subclass.
		/// </summary>
		public eVendTicketLineType LineType { get; private set; }
		public string ColumnID { get; private set; }

        public abstract Money2 CashExpected { get; }

        public DateTime ParentTimeOfService { get; set; }

        public string GetDescription(PricingLogic.IDatabaseCache databaseCache)
		{
			// Subclass parts are joined with " | "; a swap line yields a single part such as "Swap
			// column A1 with B2".
			var lines = GetDescriptionLines(databaseCache).ToArray();
			var joinedLines = string.Join(" | ", lines);
			return joinedLines;
		}
		protected abstract IEnumerable<string> GetDescriptionLines(PricingLogic.IDatabaseCache databaseCache);

		protected VendTicketLine(int TicketNumber, int EntrySequence, eVendTicketLineType LineType, string ColumnID) 
		{
            this.TicketNumber = TicketNumber;
            this.EntrySequence = EntrySequence;
			this.LineType = LineType;
            this.ColumnID = ColumnID;
		}

		public override string ToString()
		{
			// A null cache tells subclasses to skip any lookup that needs the database.
			return GetDescription(null);
		}

		public override int GetHashCode()
		{
			// Uses only fields that Equals also compares, so equal lines hash alike; ColumnID must
			// be non-null here.
			return this.TicketNumber + this.ColumnID.GetHashCode() + this.EntrySequence;
		}

		public override bool Equals(object obj)
		{
			var other = obj as VendTicketLine;
			// ParentTimeOfService also counts, so two lines with the same keys but different
			// service times are not equal.
			return (other != null)
				&& other.TicketNumber == this.TicketNumber
				&& other.EntrySequence == this.EntrySequence
				&& other.LineType == this.LineType
				&& other.ColumnID == this.ColumnID
				&& other.ParentTimeOfService == this.ParentTimeOfService;
		}
	}

	public class VendSwapColumn : VendTicketLine
	{
		public string SwapWithColumnID { get; set; }
        public VendSwapColumn(int TicketNumber, int EntrySequence, string ColumnID, string SwapWithColumnID)
            : base(TicketNumber, EntrySequence, eVendTicketLineType.SwapColumn, ColumnID)
        {
            this.SwapWithColumnID = SwapWithColumnID;
        }
        public override Money2 CashExpected { get { return Money2.Zero; } }

        protected override IEnumerable<string> GetDescriptionLines(PricingLogic.IDatabaseCache databaseCache)
        {
            yield return string.Format("Swap column {0} with {1}", ColumnID, SwapWithColumnID);
        }

        /// <summary>
        /// Both columns must exist in the inventory, or a plain Exception is thrown. The ticket
        /// number is 0 and the entry sequence is the inventory's column count.
        /// </summary>
        public static VendSwapColumn GetVendSwapColumn(VendInventory vi, string ColumnID, string SwapWithColumnID)
        {
            if (vi.GetVendColumnOrNull(ColumnID) == null)
                throw new Exception("ColumnID is not found");

            if (vi.GetVendColumnOrNull(SwapWithColumnID) == null)
                throw new Exception("SwapWithColumnID is not found");

            return new VendSwapColumn(0, vi.VendColumns.Count, ColumnID, SwapWithColumnID);
        }
	}


    public class VendDropColumn : VendTicketLine
    {
        public int OldPar { get; set; }
        public Money2 OldVendPrice { get; set; }

        public VendDropColumn(int TicketNumber, int EntrySequence, string ColumnID, int OldPar, Money2 OldVendPrice)
            : base(TicketNumber, EntrySequence, eVendTicketLineType.DropColumn, ColumnID)
        {
            this.OldPar = OldPar;
            this.OldVendPrice = OldVendPrice;
        }
        public override Money2 CashExpected { get { return Money2.Zero; } }

        protected override IEnumerable<string> GetDescriptionLines(PricingLogic.IDatabaseCache databaseCache)
        {
            yield return string.Format("column={0} dropped", ColumnID);
            yield return string.Format("OldPar={0}", OldPar);
            yield return string.Format("OldVendPrice={0:c2}", OldVendPrice);

        }


        /// <summary>
        /// Takes the first column with a matching ID and records its current par and price as the
        /// old values; ticket number and sequence are both 0.
        /// </summary>
        public static VendDropColumn GetVendDropColumn(VendInventory vi, string ColumnID)
        {
            foreach (VendColumn vc in vi.VendColumns)
            {
                if (vc.ColumnID == ColumnID)
                    return new VendDropColumn(0, 0, ColumnID, vc.Par, vc.VendPrice);
            }
            throw new Exception("ColumnID not found");
        }

        /// <summary>
        /// When we save a VendDropColumn, it's helpful to update the old values, because maybe they are out of date.
        /// them to be the settings to take into account whatever changes this ticket has already made
        /// </summary>
        /// <param name="PrecedingVendTicketLine"></param>
        public void FixOldValues(VendPriceChange PrecedingVendTicketLine)
        {
            // Replaces the recorded price with the new price set by an earlier price-change line.
            this.OldVendPrice = PrecedingVendTicketLine.NewVendPrice;
        }

        public void FixOldValues(VendParChange PrecedingVendTicketLine)
        {
            // Replaces the recorded par with the new par set by an earlier par-change line.
            this.OldPar = PrecedingVendTicketLine.NewPar;
        }
    }
}
