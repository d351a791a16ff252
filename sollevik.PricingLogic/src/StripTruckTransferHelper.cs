using System;
using System.Collections.Generic;
using System.Linq;

namespace sollevik.PricingLogic
{
	public class StripTruckTransferHelper
	{
		public class StripTruckTransferLine
		{ 
			public int ItemNid { get; set; }
			public int Qty { get; set; }
			public ShortDate? DateCode { get; set; }
			public int ItemWriteoffNid { get; set; }
		}

		/// <summary>
		/// Splits each positive transfer line across the current returns for the same item, taking
		/// written-off, date-coded return quantities first; whatever is left becomes a line with no
		/// date code and no write-off.
		/// </summary>
		public static IEnumerable<StripTruckTransferLine> ComputeStripTruckTransferLinesFromOrders( ItemTransfer transfer, IEnumerable<Order> returnOrders  )
		{
			var stripItemNids = transfer.Lines.Select( x => x.ItemNid ).ToHashSet();

			// Only negative shipped quantities with inventory impact count as returns, and only
			// for items that appear on the transfer.
			var orderLines = returnOrders.SelectMany( x => x.OrderLines ).Where( x => x.QtyShipped < 0 && stripItemNids.Contains( x.ItemNid ) && x.HasInventoryImpact );
			var orderLinesByItemNid = orderLines.ToLookup( x => x.ItemNid );

			var returnTransferLinesByItemNid = 
				from line in transfer.Lines
				where line.QtyShipped > 0
				group line by line.ItemNid;

			foreach( var returnTransferLineGroup in returnTransferLinesByItemNid )
			{
				var returnOrderLines = orderLinesByItemNid[returnTransferLineGroup.Key];
				// Return quantities are summed per write-off and date code, then ordered so lines
				// with a write-off come first and, within those, lines with a date code come
				// first.
				var writteoffReturnQties =
				(
					from line in returnOrderLines
					group line by new { line.ItemWriteoffNid, line.DateCode } into g
					select new RunningReturnQty
					{
						ItemWriteoffNid = g.Key.ItemWriteoffNid,
						DateCode = g.Key.DateCode,
						ReturnQty = g.Sum( y => -y.QtyShipped )
					}
				).OrderByDescending( x => x.ItemWriteoffNid != 0 ).ThenByDescending( x => x.DateCode.HasValue ).ToList();

				foreach( var returnTransferLine in returnTransferLineGroup )
				{
					int remainingQty = returnTransferLine.QtyShipped;
					// Each running quantity is shared by all transfer lines in the group, so one
					// already used up by an earlier line is skipped here.
					foreach( var writtenoffReturnQty in writteoffReturnQties.Where(x=> x.ReturnQty != 0) )
					{
						// Example: 5 remaining against a return quantity of 3 applies 3, which
						// leaves 2 for the next return quantity.
						int appliedQty = Math.Min( remainingQty, writtenoffReturnQty.ReturnQty );
						// A zero or negative remaining quantity applies nothing, so the line
						// produces no split for this return quantity.
						if( appliedQty <= 0 )
						{
							continue;
						}

						writtenoffReturnQty.ReturnQty -= appliedQty;
						remainingQty -= appliedQty;

						yield return new StripTruckTransferLine
						{
							ItemNid = returnTransferLine.ItemNid,
							Qty = appliedQty,
							DateCode = writtenoffReturnQty.DateCode,
							ItemWriteoffNid = writtenoffReturnQty.ItemWriteoffNid,
						};
					}

					//since not every return line from a previous week can be stripped off to an outstanding line from the current slip, we
					// don't want to write off against a random return qty for the item from the prev week when there's no returns for it on
					// the current slip
					//
					//this means that we make two transfer lines out of this because the writeoff qty may be off
					//
					if( remainingQty > 0 )
					{
						yield return new StripTruckTransferLine
						{
							ItemNid = returnTransferLine.ItemNid,
							Qty = remainingQty,
							DateCode = null,
							ItemWriteoffNid = 0,
						};
					}
				}
			}
		}

		/// <summary>
		/// Mutable so that consumption carries over between transfer lines of the same item.
		/// </summary>
		private class RunningReturnQty
		{
			public int ItemWriteoffNid;
			public ShortDate? DateCode;
			public int ReturnQty;
		}
	}
}
