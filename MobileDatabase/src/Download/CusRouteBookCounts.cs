/*
 * Parses a byte stream of ASCII digits and letter codes into RouteBookCount entries. Each entry
 * ties an item to a date, quantity ordered, build-to value, count and order number. Digits build
 * up a decimal number, and the next letter decides where that number goes. It either goes into one
 * of twelve slots chosen by a running slot index, or, for 'i', it becomes the item Nid that closes
 * an item group. One entry is produced per slot in the group that received a count.
 */
using System;
using System.Collections.Generic;

#region Disambiguations

using Decimal2 = sollevik.Decimal2;

#endregion

namespace MobileDatabase.Download
	{
	public class CusRouteBookCounts
		{
		public CusRouteBookCounts(IEnumerable<byte> routeBookCountsBlob)
			{
			// A null stream leaves Counts as the empty list created by the field initializer,
			// which runs before this body.
			if (routeBookCountsBlob == null) return;

			// -1 marks a slot whose count has not been given. Only the counts are reset after each
			// item, so build, order, date and order-number values carry over from the previous
			// item group into any slot the new group does not set again.
			int Item1 = -1;
			int Item2 = -1;
			int Item3 = -1;
			int Item4 = -1;
			int Item5 = -1;
			int Item6 = -1;
			int Item7 = -1;
			int Item8 = -1;
			int Item9 = -1;
			int Item10 = -1;
			int Item11 = -1;
			int Item12 = -1;

			int Build1 = 0;
			int Build2 = 0;
			int Build3 = 0;
			int Build4 = 0;
			int Build5 = 0;
			int Build6 = 0;
			int Build7 = 0;
			int Build8 = 0;
			int Build9 = 0;
			int Build10 = 0;
			int Build11 = 0;
			int Build12 = 0;

			int Order1 = 0;
			int Order2 = 0;
			int Order3 = 0;
			int Order4 = 0;
			int Order5 = 0;
			int Order6 = 0;
			int Order7 = 0;
			int Order8 = 0;
			int Order9 = 0;
			int Order10 = 0;
			int Order11 = 0;
			int Order12 = 0;

			int OrderNumber1 = 0;
			int OrderNumber2 = 0;
			int OrderNumber3 = 0;
			int OrderNumber4 = 0;
			int OrderNumber5 = 0;
			int OrderNumber6 = 0;
			int OrderNumber7 = 0;
			int OrderNumber8 = 0;
			int OrderNumber9 = 0;
			int OrderNumber10 = 0;
			int OrderNumber11 = 0;
			int OrderNumber12 = 0;

			// A slot whose date is never given keeps today's date.
			sollevik.ShortDate Date1 = (sollevik.ShortDate)DateTime.Now.Date;
			sollevik.ShortDate Date2 = Date1;
			sollevik.ShortDate Date3 = Date1;
			sollevik.ShortDate Date4 = Date1;
			sollevik.ShortDate Date5 = Date1;
			sollevik.ShortDate Date6 = Date1;
			sollevik.ShortDate Date7 = Date1;
			sollevik.ShortDate Date8 = Date1;
			sollevik.ShortDate Date9 = Date1;
			sollevik.ShortDate Date10 = Date1;
			sollevik.ShortDate Date11 = Date1;
			sollevik.ShortDate Date12 = Date1;

			// encodeState is the current slot index, from 0 to 11, and encodeValue is the number
			// accumulated from digits since the last letter.
			int encodeState = 0;
			int encodeValue = 0;
			foreach (byte fieldTypeByte in routeBookCountsBlob)
				{
				char fieldType = (char)fieldTypeByte;
				if (fieldType >= '0' && fieldType <= '9')		// Accumulate all decimal digits
					encodeValue = encodeValue * 10 + (int)(fieldType - '0');
				else
					{
					switch (fieldType)
						{
						case 'c':			// counts
							// Slot indexes above 11 match no case, so values for a thirteenth or
							// later slot are dropped silently.
							switch (encodeState)
								{
								case 0: Item1 = encodeValue; break;
								case 1: Item2 = encodeValue; break;
								case 2: Item3 = encodeValue; break;
								case 3: Item4 = encodeValue; break;
								case 4: Item5 = encodeValue; break;
								case 5: Item6 = encodeValue; break;
								case 6: Item7 = encodeValue; break;
								case 7: Item8 = encodeValue; break;
								case 8: Item9 = encodeValue; break;
								case 9: Item10 = encodeValue; break;
								case 10: Item11 = encodeValue; break;
								case 11: Item12 = encodeValue; break;
								}
							break;

						case 'b':			// buildtos
							switch (encodeState)
								{
								case 0: Build1 = encodeValue; break;
								case 1: Build2 = encodeValue; break;
								case 2: Build3 = encodeValue; break;
								case 3: Build4 = encodeValue; break;
								case 4: Build5 = encodeValue; break;
								case 5: Build6 = encodeValue; break;
								case 6: Build7 = encodeValue; break;
								case 7: Build8 = encodeValue; break;
								case 8: Build9 = encodeValue; break;
								case 9: Build10 = encodeValue; break;
								case 10: Build11 = encodeValue; break;
								case 11: Build12 = encodeValue; break;
								}
							break;

						case 'o':			// orders
							switch (encodeState)
								{
								case 0: Order1 = encodeValue; break;
								case 1: Order2 = encodeValue; break;
								case 2: Order3 = encodeValue; break;
								case 3: Order4 = encodeValue; break;
								case 4: Order5 = encodeValue; break;
								case 5: Order6 = encodeValue; break;
								case 6: Order7 = encodeValue; break;
								case 7: Order8 = encodeValue; break;
								case 8: Order9 = encodeValue; break;
								case 9: Order10 = encodeValue; break;
								case 10: Order11 = encodeValue; break;
								case 11: Order12 = encodeValue; break;
								}
							break;

						case 'd':			// dates
							// The number is read as MMddyy text. A month below 10 loses its
							// leading zero as an integer, so a five-digit value gets one back;
							// shorter values still fail in ParseExact with a FormatException.
							string v = encodeValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
							if (v.Length != 6)
								v = "0" + v;
							sollevik.ShortDate picked = (sollevik.ShortDate)DateTime.ParseExact(v, "MMddyy", null);
							switch (encodeState)
								{
								case 0: Date1 = picked; break;
								case 1: Date2 = picked; break;
								case 2: Date3 = picked; break;
								case 3: Date4 = picked; break;
								case 4: Date5 = picked; break;
								case 5: Date6 = picked; break;
								case 6: Date7 = picked; break;
								case 7: Date8 = picked; break;
								case 8: Date9 = picked; break;
								case 9: Date10 = picked; break;
								case 10: Date11 = picked; break;
								case 11: Date12 = picked; break;
								}
							break;

						case 't':		// Terminates a counts/buildtos entry
							// Stores the order number for the current slot and then moves to the
							// next slot, so 't' must close each slot's fields.
							switch (encodeState)
								{
								case 0: OrderNumber1 = encodeValue; break;
								case 1: OrderNumber2 = encodeValue; break;
								case 2: OrderNumber3 = encodeValue; break;
								case 3: OrderNumber4 = encodeValue; break;
								case 4: OrderNumber5 = encodeValue; break;
								case 5: OrderNumber6 = encodeValue; break;
								case 6: OrderNumber7 = encodeValue; break;
								case 7: OrderNumber8 = encodeValue; break;
								case 8: OrderNumber9 = encodeValue; break;
								case 9: OrderNumber10 = encodeValue; break;
								case 10: OrderNumber11 = encodeValue; break;
								case 11: OrderNumber12 = encodeValue; break;
								}
							encodeState++;
							break;

						case 'i':		// Terminates an items entry
							// Here encodeValue is the item Nid, and the Item variables hold raw
							// counts passed as CountRawValue. A count of 0 still makes an entry
							// because only -1 is skipped. For example, 12c34b5o3t101i yields one
							// entry with item 101, count raw 12, build-to raw 34, ordered 5 and
							// order number 3.
							if (Item1 != -1) counts.Add(new RouteBookCount(encodeValue, Date1, Order1, Build1, Item1, OrderNumber1));
							if (Item2 != -1) counts.Add(new RouteBookCount(encodeValue, Date2, Order2, Build2, Item2, OrderNumber2));
							if (Item3 != -1) counts.Add(new RouteBookCount(encodeValue, Date3, Order3, Build3, Item3, OrderNumber3));
							if (Item4 != -1) counts.Add(new RouteBookCount(encodeValue, Date4, Order4, Build4, Item4, OrderNumber4));
							if (Item5 != -1) counts.Add(new RouteBookCount(encodeValue, Date5, Order5, Build5, Item5, OrderNumber5));
							if (Item6 != -1) counts.Add(new RouteBookCount(encodeValue, Date6, Order6, Build6, Item6, OrderNumber6));
							if (Item7 != -1) counts.Add(new RouteBookCount(encodeValue, Date7, Order7, Build7, Item7, OrderNumber7));
							if (Item8 != -1) counts.Add(new RouteBookCount(encodeValue, Date8, Order8, Build8, Item8, OrderNumber8));
							if (Item9 != -1) counts.Add(new RouteBookCount(encodeValue, Date9, Order9, Build9, Item9, OrderNumber9));
							if (Item10 != -1) counts.Add(new RouteBookCount(encodeValue, Date10, Order10, Build10, Item10, OrderNumber10));
							if (Item11 != -1) counts.Add(new RouteBookCount(encodeValue, Date11, Order11, Build11, Item11, OrderNumber11));
							if (Item12 != -1) counts.Add(new RouteBookCount(encodeValue, Date12, Order12, Build12, Item12, OrderNumber12));

							// Starts the next item group at slot 0 with every count unset.
							encodeState = 0;
							Item1 = -1;
							Item2 = -1;
							Item3 = -1;
							Item4 = -1;
							Item5 = -1;
							Item6 = -1;
							Item7 = -1;
							Item8 = -1;
							Item9 = -1;
							Item10 = -1;
							Item11 = -1;
							Item12 = -1;
							break;

						default:
							// Any other byte throws, so the constructor fails for the whole
							// stream.
							throw new ApplicationException("Bad route book counts data");
						}
					// Every letter consumes the accumulated number, so a letter with no digits
					// before it receives 0.
					encodeValue = 0;
					}
				}
			}

		/// <summary>
		/// Returns the internal list itself, so callers can change its contents.
		/// </summary>
		public List<RouteBookCount> Counts { get { return counts; } }

		public override string ToString()
			{
			return string.Format("{0} counts", this.counts.Count);
			}
		List<RouteBookCount> counts = new List<RouteBookCount>();

		public class RouteBookCount
			{
			/// <summary>
			/// Count and build-to arrive as raw integers and are turned into Decimal2 values
			/// through FromRawValue.
			/// </summary>
			public RouteBookCount(int ItemNid, sollevik.ShortDate EnteredDate, int QtyOrdered, int BuildToRawValue, int CountRawValue, int OrderNumber)
				{
				this.ItemNid = ItemNid;
				this.EnteredDate = EnteredDate;
				this.QtyOrdered = QtyOrdered;
				this.BuildTo = Decimal2.FromRawValue(BuildToRawValue);
				this.Count = Decimal2.FromRawValue(CountRawValue);
				this.OrderNumber = OrderNumber;
				}
			public int ItemNid { get; private set; }
			public sollevik.ShortDate EnteredDate { get; private set; }
			public int OrderNumber { get; private set; }
			public Decimal2 BuildTo { get; private set; }
			public Decimal2 Count { get; private set; }
			public int QtyOrdered { get; private set; }
			public override string ToString()
				{
				return string.Format("{0:d} Order={1} ItemNid={2} BuildTo={3} Count={4} QtyOrdered={5}", EnteredDate, OrderNumber, ItemNid, BuildTo, Count, QtyOrdered);
				}
			}
		}
}
