using System.Linq;

namespace MobileDatabase
{
	/// <summary>
	/// Simple class for transferring data to the RPC that saves sample requests from the mobile sales person.
	/// </summary>
	public class SampleRequestNidQty
	{
		public int ItemNid { get; set; }
		public int Qty { get; set; }

		public SampleRequestNidQty(int itemNid, int qty)
		{
			ItemNid = itemNid;
			Qty = qty;
		}
	}
}
