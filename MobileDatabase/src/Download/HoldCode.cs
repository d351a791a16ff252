
/*
 * Reads a hold record from a FieldScanner: after the base fields, two integers are read in order
 * and each nonzero value becomes a true flag.
 */
namespace MobileDatabase.Download
    {
    public class HoldCode : PlusOptionRecord
        {
        private bool noSellFlag;
        public bool NoSellFlag { get { return noSellFlag; } }

        private bool mustPayFlag;
		public bool MustPayFlag	{ get { return mustPayFlag; } }

        public HoldCode()
            {
            }

        internal HoldCode(FieldScanner rr) : base(rr)
            {
            this.noSellFlag = !(rr.FetchInt() == 0);
            this.mustPayFlag = !(rr.FetchInt() == 0);
            }
        }
    }
