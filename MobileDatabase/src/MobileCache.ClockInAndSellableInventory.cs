/*
 * Provides sales-history date limits, a can-sell filter over a customer's item sales, a
 * comma-separated clock-in or clock-out record kept in a static field, and per-warehouse sellable
 * inventory. Inventory travels as a compact text blob that Triple.GetTriplesWithTrailingSentinel
 * turns into (warehouse, item, quantity) triples ending in an all-zero sentinel. LoadFromDisk and
 * the web-service path group consecutive triples by warehouse into MobileSellableInventory
 * objects, and Serialize writes item and quantity pairs back in the same notation. The loaders are
 * lazy iterators, so files are read and parse errors surface only while the caller enumerates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using sollevik;
using sollevik.PricingLogic;

namespace MobileDatabase
{
	public partial class MobileCache : IDatabaseCache
	{
		private static MobileDevice _mobileDevice = new MobileDevice();

		/// <summary>
		/// Falls back only when the customer is null or has no value. A customer value of 0 is
		/// returned as is, while a handheld value of 0 becomes 180 days.
		/// </summary>
		public int GetNumberOfSalesHistoryDays(Download.Customer customer)
		{
			var result = customer?.NumberOfSalesHistoryDays;
			if (result == null)
			{
				result = MobileDownload.HandheldRecord.NumberOfSalesHistoryDays;
				if (result == 0)
				{
					result = 180;
				}
			}

			return result.Value;
		}

		/// <summary>
		/// Counts back whole days from midnight today, so 180 days gives today's date minus 180
		/// days with no time of day.
		/// </summary>
		public ShortDate GetEarliestDateForSalesHistory(Download.Customer customer)
		{
			return (ShortDate)DateTime.Today.AddDays(-GetNumberOfSalesHistoryDays(customer));
		}

		public IEnumerable<Download.CusItemSale> GetCusItemSalesSortedByOrderedDateCanSellOnly(Download.Customer customer, ShortDate earliestDate, eOrderTypeOnMobileDevice orderTypeOnMobileDevice)
		{
			// The filter is deferred: EmployeeCanSell runs for each sale only when the result is
			// enumerated, and the ordering by ordered date is kept.
			var cusItemSales = customer.GetCusItemSalesSortedByOrderedDate(earliestDate).Where(cusItemSale =>
			{
				var itemRecord = MobileDownload.ItemRecord(cusItemSale.ItemNid);
				var canSell = EmployeeCanSell(customer, itemRecord, orderTypeOnMobileDevice);
				return canSell;
			});
			return cusItemSales;
		}

		private RetailerList Disambiguate(RetailerList x)
		{
			return x.GetCloneWithoutDuplicatedItems(GetAltPackFamilyNid);
		}

		public static string NoOrderNumbersMessage = "No more order numbers available";

		private static readonly int[] _rgNoneBlocked = new int[0];

		/// <summary>
		/// Holds one clock event. Its text form is "ClockIn" or "ClockOut", the time, the employee
		/// nid and the database number, joined by commas, and GetClockInRecord reads that form
		/// back.
		/// </summary>
		public class ClockInRecord
		{
			public readonly string MiretoDatabaseNumber;
			public readonly int HandheldEmpNid;
			public readonly DateTime ClockInTime;
			public readonly bool IsClockIn;

			/// <summary>
			/// Shared by every instance and held only in memory, so the last saved record does not
			/// outlive the process.
			/// </summary>
			private static string lastClockInRecord;

			public ClockInRecord(MobileCache mobileCache, bool isClockIn)
			{
				MiretoDatabaseNumber = mobileCache.mobileDownload.HandheldRecord.RutherfordDatabaseNumber;
				HandheldEmpNid = mobileCache.mobileDownload.HandheldRecord.HandheldEmpNid;
				// Stamped with local time at construction, not at save time.
				ClockInTime = DateTime.Now;
				IsClockIn = isClockIn;
			}

			private ClockInRecord(string miretoDatabaseNumber, int handheldEmpNid, DateTime clockInTime, bool isClockIn)
			{
				MiretoDatabaseNumber = miretoDatabaseNumber;
				HandheldEmpNid = handheldEmpNid;
				ClockInTime = clockInTime;
				IsClockIn = isClockIn;
			}

			public override string ToString()
			{
				// The time uses the current culture's default format, which DateTime.Parse reads
				// back under the same culture; fractional seconds are not written.
				return string.Format("{0},{1},{2},{3}", IsClockIn ? "ClockIn" : "ClockOut",
					ClockInTime, HandheldEmpNid, MiretoDatabaseNumber);
			}

			public static ClockInRecord GetLastClockInRecord()
			{
				return GetClockInRecord(lastClockInRecord);
			}

			public static string SaveNewClockInRecord(ClockInRecord clockInRecord)
			{
				lastClockInRecord = clockInRecord.ToString();

				return lastClockInRecord;
			}

			public static ClockInRecord GetClockInRecord(string x)
			{
				// Returns null for null or empty text and for text that cannot be split into four
				// fields or parsed, since every exception is caught. Any first field other than
				// "ClockIn" is read as a clock-out.
				if (string.IsNullOrEmpty(x))
				{
					return null;
				}

				try
				{
					var values = x.Split(',');
					var isClockIn = values[0] == "ClockIn";
					var clockInTime = DateTime.Parse(values[1]);
					var handheldEmpNid = int.Parse(values[2]);
					var miretoDatabaseNumber = values[3];

					return new ClockInRecord(miretoDatabaseNumber, handheldEmpNid, clockInTime, isClockIn);
				}
				catch
				{
					return null;
				}
			}
		}

		public partial class MobileSellableInventory
		{
			public readonly int WhseNid;
			/// <summary>
			/// Equality compares all three fields, while the hash leaves out Qty, which still gives
			/// equal triples equal hashes. A default Triple has WhseNid 0 and so counts as the
			/// sentinel.
			/// </summary>
			public struct Triple : IEquatable<Triple>
			{
				public readonly int WhseNid, ItemNid, Qty;
				public bool IsSentinel => WhseNid == 0;
				public bool Equals(Triple other)
				{
                    return WhseNid == other.WhseNid && ItemNid == other.ItemNid && Qty == other.Qty;
				}

				public override bool Equals(object obj)
				{
					return obj is Triple && Equals((Triple) obj);
				}

				public override int GetHashCode()
				{
					return WhseNid + 10 * ItemNid;
				}

				public static bool operator ==(Triple left, Triple right)
				{
					return left.Equals(right);
				}

				public static bool operator !=(Triple left, Triple right)
				{
					return !left.Equals(right);
				}

				public Triple(int whseNid, int itemNid, int qty)
				{
					WhseNid = whseNid;
					ItemNid = itemNid;
					Qty = qty;
				}

				/// <summary>
				/// Example: "5w10i3q2Q2x" yields (5,10,3), (5,11,-2), (5,12,-2), (5,13,-2) and then
				/// the sentinel. A null or empty blob yields nothing, not even the sentinel.
				/// </summary>
				public static IEnumerable<Triple> GetTriplesWithTrailingSentinel(string sellableInventoryBlob)
				{
					if (!String.IsNullOrEmpty(sellableInventoryBlob))
					{
						var value = 0;
						var qty = 0;
						int itemNid = 1, whseNid = 0;

						for (var ix = 0; ix < sellableInventoryBlob.Length; ix++)
						{
							var ch = sellableInventoryBlob[ix];
							if (Char.IsDigit(ch))
							{
								// Digits build a decimal number that the next letter consumes. The
								// number is reset after every letter, and digits at the end with
								// no letter after them are ignored.
								value = (10 * value) + (ch - '0');
								continue;
							}

							switch (ch)
							{
								case 'i':
									itemNid = value;
									break;
								case 'w':
									whseNid = value;
									break;
								case 'q':
									// itemNid advances after each emitted triple, so consecutive
									// items need no 'i' field.
									yield return new Triple(whseNid, itemNid++, qty = value);
									break;
								case 'Q':
									yield return new Triple(whseNid, itemNid++, qty = -value);
									break;
								case 'x' :
									{
										// Repeats the last q or Q quantity (0 if there was none
										// yet) for the next value items.
										var multiplicity = value;
										while (multiplicity > 0)
										{
											yield return new Triple(whseNid, itemNid++, qty);
											multiplicity--;
										}
									}
									break;
								default:
									// Any other character, including whitespace, throws when the
									// enumerator reaches it rather than when the method is called.
									throw new System.Runtime.Serialization.SerializationException("Unrecognized field");
							}
							value = 0;
						}

						// TRAILING SENTINEL
						         yield return new Triple();
					}
				}
			}

			private MobileSellableInventory(int whseNid)
			{
				WhseNid = whseNid;
			}

			#region First Overload

			private readonly Dictionary<int, int> _inventory = new Dictionary<int, int>();

			/// <summary>
			/// Null means this warehouse has no entry for the item.
			/// </summary>
			internal int? Get(int itemNid)
			{
				int result;
				return _inventory.TryGetValue(itemNid, out result) ? result : (int?) null;
			}

			/// <summary>
			/// whseNid starts at -1, so the first triple always opens a block. Each change of
			/// warehouse yields the finished block, and the sentinel yields the last one and stops.
			/// A warehouse appearing in two separate runs gives two objects, and a repeated item
			/// keeps its last quantity. A missing or empty file yields nothing, as does a blob
			/// whose first triple has warehouse 0.
			/// </summary>
			internal static IEnumerable<MobileSellableInventory> LoadFromDisk(string sellableInventoryFileName)
			{
				if (File.Exists(sellableInventoryFileName))
				{
					var whseNid = -1;
					MobileSellableInventory msi = null;
					using (var sr = File.OpenText(sellableInventoryFileName))
					{
						var indexableInventoryAsString = sr.ReadToEnd();
						using (var triple = Triple.GetTriplesWithTrailingSentinel(indexableInventoryAsString).GetEnumerator())
						{
							while (triple.MoveNext())
							{
								var currentTriple = triple.Current;
								if (currentTriple.WhseNid != whseNid)
								{
									if (msi != null)
									{
										yield return msi;
									}

									if (currentTriple.IsSentinel)
									{
										yield break;
									}

									whseNid = currentTriple.WhseNid;
									msi = new MobileSellableInventory(whseNid);
								}
								msi._inventory[currentTriple.ItemNid] = currentTriple.Qty;
							}
						}
					}
				}
			}
			#endregion First Overload

			#region Second Overload
			/// <summary>
			/// Unlike LoadFromDisk, repeated items within a block add their quantities. When a
			/// block closes, nonzero lines of presell orders for that warehouse across all mobile
			/// uploads are added back. Only items whose total then differs from the downloaded
			/// sellable inventory are kept. Example: the download says 10, the blob gives 4 and a
			/// presell line ordered 3, so the total is 7 and 7 is stored. A warehouse with no
			/// differences yields nothing.
			/// </summary>
			private static IEnumerable<MobileSellableInventory> GetMobileSellableInventoriesFromWebServiceBlob(MobileCache mobileCache, string sellableInventoryBlob)
			{
				// Starts at 0, the sentinel's warehouse, so the first triple of a nonzero
				// warehouse opens the first block.
				var whseNidForCurrentPreliminaryTriple = 0;

				OrderBlob.Line[] orderLines = null;
				sollevik.SparseArray<int> inventory = null;

				using (var triple = Triple.GetTriplesWithTrailingSentinel(sellableInventoryBlob).GetEnumerator())
				{
					while (triple.MoveNext())
					{
						var currentTriple = triple.Current;
						if (currentTriple.WhseNid != whseNidForCurrentPreliminaryTriple)
						{	// When we get here, we're at the beginning of a new block of triples, for a different warehouse,
							// or the trailing sentinel.
							if (inventory != null)
							{
								orderLines = (from o in mobileCache.AllMobileUploads.SelectMany(x => x.Orders)
											  where o.HostWhseNid == whseNidForCurrentPreliminaryTriple && o.IsPresell
											  from orderLine in o.Lines 
											  where orderLine.QtyOrdered != 0 
											  select orderLine).ToArray();
								foreach (var orderLine in orderLines)
								{
									inventory[orderLine.ItemNid] += orderLine.QtyOrdered;
								}
								var msi = new MobileSellableInventory(whseNidForCurrentPreliminaryTriple);
								// Update msi._inventory
								foreach (var itemRecord in mobileCache.MobileDownload.AllItemRecords)
								{
									var qty = mobileCache.mobileDownload.GetSellableInventory(whseNidForCurrentPreliminaryTriple, itemRecord.RecNid);
									if (qty != inventory[itemRecord.RecNid])
									{
										msi._inventory[itemRecord.RecNid] = inventory[itemRecord.RecNid];
									}
								}

								if (msi._inventory.Count > 0)
								{
									yield return msi;
								}
							}

							if (currentTriple.IsSentinel)
							{
								yield break;
							}

							inventory = new sollevik.SparseArray<int>();
							whseNidForCurrentPreliminaryTriple = triple.Current.WhseNid;
						}

						inventory[triple.Current.ItemNid] += triple.Current.Qty;
					}
				}
			}

			internal static IEnumerable<MobileSellableInventory> LoadFromService(MobileCache mobileCache, string sellableInventoryBlob)
			{
				return GetAndSaveMobileSellableInventoriesFromWebServiceBlob(mobileCache, sellableInventoryBlob);
			}
			#endregion Second Overload

			internal IEnumerable<Triple> GetTriples()
			{
				// Emits entries in ascending item order, the order Serialize also writes.
				return _inventory.OrderBy(x => x.Key).Select(x => new Triple(WhseNid, x.Key, x.Value));
			}

			/// <summary>
			/// Writes no warehouse field and no 'x' runs. Example: items 1→5, 2→-3, 7→0 give
			/// "5q3Q7i0q", which parses back to the same items and quantities.
			/// </summary>
			public static string Serialize(IEnumerable<ItemNidQtyPair> levels)
			{
				var result = new StringBuilder();
				var previousItemNid = 0;
				foreach (var level in levels.OrderBy(x => x.ItemNid))
				{
					// previousItemNid starts at 0, matching the parser's initial item 1. An 'i'
					// field is written only when an item does not directly follow the previous
					// one, and a repeated ItemNid gets one too.
					if (previousItemNid != (level.ItemNid - 1))
					{
						result.Append(level.ItemNid).Append('i');
					}
					if (level.Qty < 0)
					{
						result.AppendFormat("{0}Q", -level.Qty);
					}
					else
					{
						result.AppendFormat("{0}q", level.Qty);
					}

					previousItemNid = level.ItemNid;
				}
				return result.ToString();
			}
		}
	}
}
