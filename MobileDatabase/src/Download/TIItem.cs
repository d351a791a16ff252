/*
 * TI item record holding a sequence number and the nid of the TI category it belongs to.
 */
using sollevik;
using MobileDatabase;

namespace MobileDatabase.Download
{
	public class TIItem : PlusOptionRecord
	{
        private int sequence;
        private int tiCategoryNid;

        public TIItem()
            : base()
        { }

        public int Sequence
        {
            get { return this.sequence; }
        }

        /// <summary>
        /// Associates a TI item with a TI category. See MobileDatabase.Download.TICategory
        /// </summary>
        public int TICategoryNid
        {
            get { return this.tiCategoryNid; }
        }

        internal TIItem(FieldScanner rr)
            : base(rr)
        {
            // Sequence is read before the category nid; the parameterless constructor leaves both
            // at 0.
            this.sequence = rr.FetchInt();
            this.tiCategoryNid = rr.FetchInt();
        }
	}
}
