/*
 * Records a change of a column's par level as a ticket line that expects no cash and describes
 * itself as the column plus an old-to-new par line.
 */
using System.Collections.Generic;
using sollevik.PricingLogic;

namespace sollevik.VendLib
{
    /// <summary>
    /// This class records a change of the par level of a column.
    /// </summary>
    public class VendParChange : VendTicketLine
    {
        public int OldPar { get; set; }
        public int NewPar { get; set; }

        public VendParChange(int TicketNumber, int EntrySequence, string ColumnID, int OldPar, int NewPar)
            : base(TicketNumber, EntrySequence, eVendTicketLineType.ParChange, ColumnID)
        {
            this.OldPar = OldPar;
            this.NewPar = NewPar;
        }

        #region VendTicketLine Members

        public override Money2 CashExpected
        {
            // A par change moves no money, so it adds nothing to expected cash.
            get { return Money2.Zero; }
        }

        protected override IEnumerable<string> GetDescriptionLines(IDatabaseCache databaseCache)
        {
            yield return string.Format("Column={0}", this.ColumnID);

            yield return string.Format("Changed par from {0} to {1}", this.OldPar, this.NewPar);
        }

        /// <summary>
        /// Sets OldPar from the preceding change's NewPar so consecutive changes chain: preceding
        /// 5→8 and this 6→10 becomes 8→10.
        /// </summary>
        public void FixOldValues(VendParChange PrecedingVendTicketLine)
        {
            this.OldPar = PrecedingVendTicketLine.NewPar;
        }

        #endregion
    }
}
