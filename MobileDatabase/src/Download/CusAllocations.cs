using System.Collections.Generic;
using System.Linq;
using sollevik;
using sollevik.PricingLogic;

namespace MobileDatabase.Download
{
	/// <summary>
	/// Parses a customer allocations blob once and keeps both the flat list and a lookup by
	/// customer nid.
	/// </summary>
	public class CusAllocations
	{
		private Dictionary<int, ItemAllocation[]> _allocationsByCusNid;
		private readonly ItemAllocation[] _allocations;

		public ItemAllocation[] AllCustomerAllocations { get { return _allocations; } }

		public CusAllocations(string cusAllocationsBlob)
		{
			var fs = new Download.FieldScanner(cusAllocationsBlob);
			var allocations = new List<ItemAllocation>();
			// Each record is one line of eight fields read in fixed order, followed by a bump to
			// the next line.
			while (fs.HasField)
			{
				//Nid of ItemAllocation doesn't end up going to comtouch, a whole new record set is sent down every time.
				//However, the qty changes, so we want to use it to force screens to bind again when Nids change.
				int nid = 0;
				int qty = fs.FetchInt();
				int committedQty = fs.FetchInt();
				//Allocation start date
				ShortDate sd = (ShortDate)fs.FetchDate();
				//Allocation end date
				ShortDate ed = (ShortDate)fs.FetchDate();
				int itemNid = fs.FetchInt();
				int custCost = fs.FetchInt();
				//CusNid
				int cusNid = fs.FetchInt();
				//Display layer because the Area desktop code needs something to return (UI_CusAllocations.cs line 177)
				string layer = fs.FetchField();
				fs.BumpToNextLine();

				// Nid is always 0 and the fifth argument always 0 for these allocations.
				ItemAllocation allocRes = new ItemAllocation(nid, cusNid, qty, committedQty, 0, layer, sd, ed, itemNid, custCost);
				
				allocations.Add(allocRes);
			}

			_allocations = allocations.ToArray();

			// Grouping keeps the blob's order within each customer.
			_allocationsByCusNid = allocations.GroupBy(x => x.CusNid)
									.Select(x => new { CusNid = x.Key, Allocations = x.ToArray() })
									.ToDictionary(x => x.CusNid, x => x.Allocations);
		}

		/// <summary>
		/// Shared empty result so unknown customers get no allocations instead of null or an
		/// exception.
		/// </summary>
		static ItemAllocation[] _zeroItemAllocations = new ItemAllocation[0];
		public ItemAllocation[] this[int cusNid]
		{
			get
			{
				ItemAllocation[] allocations;
				if (_allocationsByCusNid.TryGetValue(cusNid, out allocations) == false)
					return _zeroItemAllocations;

				return allocations;
			}
		}
	}
}
