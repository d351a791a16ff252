/*
 * Holds quantities and dollar amounts sold and returned for one recap entry, each readable and
 * writable through a property over its own field.
 */
namespace MobileDatabase
{
	/// <summary>
	/// Used to update the undoRecap data structures
	/// </summary>
	public class RecapItem
	{
		private int qtySold;

		public int QtySold
		{
			get { return qtySold; }
			set { qtySold = value; }
		}

		private int qtyReturned;

		public int QtyReturned
		{
			get { return qtyReturned; }
			set { qtyReturned = value; }
		}

		private decimal dollarsSold;

		public decimal DollarsSold
		{
			get { return dollarsSold; }
			set { dollarsSold = value; }
		}

		private decimal dollarsReturned;

		public decimal DollarsReturned
		{
			get { return dollarsReturned; }
			set { dollarsReturned = value; }
		}

		/// <summary>
		/// All four values are set at once with no checks, so zero or negative amounts are kept as
		/// given.
		/// </summary>
		public RecapItem(int _qtySold, int _qtyReturned, decimal _dollarsSold, decimal _dollarsReturned)
		{
			this.qtySold = _qtySold;
			this.qtyReturned = _qtyReturned;
			this.dollarsSold = _dollarsSold;
			this.dollarsReturned = _dollarsReturned;
		}
	}
}
