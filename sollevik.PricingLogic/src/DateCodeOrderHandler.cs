/*
 * Splits order lines by date code. GetPickAndShipDateCodeInformation reads each line's
 * comma-separated PickAndShipDateCodes into records that carry the line index.
 * ModifyOrderForDateCodes then replaces every referenced line with one copy per record. The
 * records must come from the same, unchanged order, because they point at lines by index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace sollevik.PricingLogic
{
	public static class DateCodeOrderHandler
	{
		public class DateCodeInformation
		{
			public int OrderLineIndex { get; set; }
			public int ItemNid { get; set; }
			public int Qty { get; set; }
			public ShortDate DateCode { get; set; }
		}

		public static DateCodeInformation[] GetPickAndShipDateCodeInformation( Order Order )
		{
			var info = new List<DateCodeInformation>();
			for( int i = 0; i < Order.OrderLines.Count; ++i )
			{
				var line = Order.OrderLines[i];
				if( !string.IsNullOrEmpty( line.PickAndShipDateCodes ) )
				{
					// An entry with exactly two space-separated parts is read as a date followed
					// by a qty, so "D 6" gives qty 6. Any other entry is parsed whole as a date
					// and takes the line's full QtyShipped. A text that does not parse throws.
					string[] wholesalerStatus = line.PickAndShipDateCodes.Split( ',' );
					foreach( string status in wholesalerStatus )
					{
						string[] values = status.Split( ' ' );
						int qty = 0;
						DateTime dateCode = DateTime.Now;

						if( values.Length != 2 )
						{
							qty = line.QtyShipped;
							dateCode = DateTime.Parse( status, CultureInfo.InvariantCulture );
						}
						else
						{
							qty = Int32.Parse( values[1], CultureInfo.InvariantCulture );
							dateCode = DateTime.Parse( values[0], CultureInfo.InvariantCulture );
						}
						ShortDate shortDate = new ShortDate( dateCode );

						info.Add( new DateCodeInformation()
						{
							OrderLineIndex = i,
							Qty = qty,
							DateCode = shortDate,
							ItemNid = line.ItemNid
						} );
					}
				}
			}

			return info.ToArray();
		}

		public static void ModifyOrderForDateCodes( Order Order, DateCodeInformation[] DateCodeInfos )
		{
			if( DateCodeInfos == null || Order == null || DateCodeInfos.Length == 0 )
			{
				return;
			}

			Order.BeginLoad();

			var groupedByIndex = DateCodeInfos.GroupBy( entry => entry.OrderLineIndex ).ToArray();
			var origLines = new List<OrderLine>();

			// Lines are looked up by their original indices, so the originals are only collected
			// here and are removed after the loop.
			for( int i = groupedByIndex.Count() - 1; i >= 0; --i )
			{
				var entry = groupedByIndex[i];
				OrderLine line = Order.OrderLines[entry.Key];
				foreach( var subEntry in entry )
				{
					// Each copy starts from the original line. It then gets the record's qty as
					// both ordered and shipped, the record's date code, and a PickAndShipDateCodes
					// holding just its own single entry.
					var newLine = new OrderLine( line );
					newLine.QtyShipped = subEntry.Qty;
					newLine.QtyOrdered = subEntry.Qty;
					newLine.DateCode = subEntry.DateCode;
					newLine.PickAndShipDateCodes = EncodePickAndShipDatecodeEntry( ( DateTime )subEntry.DateCode, subEntry.Qty );
					Order.AddOrderLineCore( newLine, line );
				}
				origLines.Add( line );
			}

			Order.EndLoad();
			// Removal happens after EndLoad, once every copy has been added.
			Order.RemoveOrderLines( origLines.ToArray() );
		}

		public static string EncodePickAndShipDatecodeEntry( DateTime DateCode, int Qty )
		{
			// Writes the two-part "date qty" form that GetPickAndShipDateCodeInformation reads
			// back. For example, qty 12 gives the date as MM/dd/yy followed by " 12".
			string newDateCodeLine = DateCode.ToString( "MM/dd/yy", CultureInfo.InvariantCulture ) + " " + Qty.ToString();
			return newDateCodeLine;
		}
	}
}
