/*
 * Holds one backorder record: a customer, an item and the quantity backordered, all read-only
 * after construction.
 */
using sollevik;
using MobileDatabase;

namespace MobileDatabase.Download
{
	public class BackorderRequest : PlusOptionRecord
	{
        private int cusNid;
        private int itemNid;
        private int qtyBackordered;

        public BackorderRequest()
            : base()
        { }

		public int CusNid 
		{ 
            get { return this.cusNid; }
		}
		
		public int ItemNid 
		{ 
            get { return this.itemNid; }
		}
		
		public int QtyBackordered 
		{ 
            get { return this.qtyBackordered; }
		}

        internal BackorderRequest(FieldScanner rr)
            : base(rr)
        {
            // The three ints are read in this order after the base record's fields; the
            // parameterless constructor leaves them at 0.
            this.cusNid = rr.FetchInt();
            this.itemNid = rr.FetchInt();
            this.qtyBackordered = rr.FetchInt();
        }


    }
}
