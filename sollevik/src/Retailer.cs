/*
 * Records one walkaround's per-item figures. Counts and needed quantities are keyed by list type
 * and item. Restocks are keyed by source list type, destination list type and item. Public getters
 * and setters build a key struct and look it up in one of two dictionaries, and entries are
 * created only through the private get-or-create helpers, which stamp each new entry with the
 * walkaround's current key. Count setters report whether anything changed and move EntryTime only
 * then, while the restock setter always writes. Zero needed or restocked quantities read back as
 * null, and Clone copies both dictionaries entry by entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace sollevik
{
	public class Walkaround
	{
		public int WalkaroundKey { get; set; }
		public int CusNid { get; set; }
		public int EmpNid { get; set; }
		public DateTime FromTime { get; set; }
		public DateTime ThruTime { get; set; }
		/// <summary>
		/// A walkaround whose FromTime still holds the DateTime default counts as new.
		/// </summary>
		public bool IsNew { get { return FromTime == DateTime.MinValue; } }
		public string Note { get; set; }

		/// <summary>
		/// Key is a struct without its own equality, so lookups compare its fields by value, giving
		/// at most one count per list type and item.
		/// </summary>
		Dictionary<RetailerCount.Key, RetailerCount> _counts = new Dictionary<RetailerCount.Key, RetailerCount>();
		public IEnumerable<RetailerCount> Counts { get { return _counts.Values; } }

		Dictionary<RetailerRestock.Key, RetailerRestock> _restocks = new Dictionary<RetailerRestock.Key, RetailerRestock>();
		public IEnumerable<RetailerRestock> Restocks { get { return _restocks.Values; } }

		/// <summary>
		/// A hole is a count in the given location's list type whose QtyCounted is exactly zero; an
		/// entry whose count is null is not a hole.
		/// </summary>
		public int GetNumberOfHoles(RetailerList location)
		{
			return _counts.Values
				.Where(x => x.RetailerListTypeNid == location.RetailerListTypeNid)
				.Count(x => x.QtyCounted == Decimal2.Zero);
		}

		/// <summary>
		/// Each count and restock is memberwise-copied, and their fields are all value types, so
		/// edits to the clone never reach this walkaround.
		/// </summary>
		public Walkaround Clone()
		{
			return new Walkaround
			{
				WalkaroundKey = WalkaroundKey,
				CusNid = CusNid,
				EmpNid = EmpNid,
				FromTime = FromTime,
				ThruTime = ThruTime,
				Note = Note,
				_counts = Counts.ToDictionary(x => x.Id, x => x.Clone()),
				_restocks = Restocks.ToDictionary(x => x.Id, x => x.Clone())
			};
		}

		public Decimal2? GetQtyCounted(RetailerListItem listItem)
		{
			return GetQtyCounted(listItem.RetailerListTypeNid, listItem.ItemNid);
		}

		public Decimal2? GetQtyCounted(int retailerListTypeNid, int itemNid)
		{
			var match = GetMatchingCountOrNull(retailerListTypeNid, itemNid);
			return match == null ? null : match.QtyCounted;
		}

		public bool SetQtyCounted(RetailerListItem listItem, Decimal2? qtyCounted, DateTime entryTime)
		{
			return SetQtyCounted(listItem.RetailerListTypeNid, listItem.ItemNid, qtyCounted, entryTime);
		}

		/// <summary>
		/// A null count never creates an entry, but on an existing entry it clears QtyCounted while
		/// the entry stays. Setting the same value again, e.g. 5 over 5, returns false and leaves
		/// EntryTime untouched.
		/// </summary>
		public bool SetQtyCounted(int retailerListTypeNid, int itemNid, Decimal2? qtyCounted, DateTime entryTime)
		{
			var createIfNeeded = qtyCounted.HasValue;
			var count = GetOrCreateMatchingCount(retailerListTypeNid, itemNid, createIfNeeded);
			if (count == null) return false;

			if (qtyCounted == count.QtyCounted)
				return false;

			count.QtyCounted = qtyCounted;
			count.EntryTime = entryTime;
			return true;
		}

		public Decimal2? GetQtyNeeded(RetailerListItem listItem)
		{
			return GetQtyNeeded(listItem.RetailerListTypeNid, listItem.ItemNid);
		}

		public Decimal2? GetQtyNeeded(int retailerListTypeNid, int itemNid)
		{
			var match = GetMatchingCountOrNull(retailerListTypeNid, itemNid);
			if (match == null) return null;
			// QtyNeeded cannot be null, so zero stands for no need and is reported as null.
			if ((decimal)match.QtyNeeded == 0m) return null;
			return match.QtyNeeded;
		}

		/// <summary>
		/// Sums QtyNeeded across every list type; a zero total, including an empty walkaround,
		/// gives null.
		/// </summary>
		public Decimal2? GetTotalQtyNeeded()
		{
			Decimal2 total = Decimal2.Zero;
			foreach (var item in _counts.Values)
			{
				total += item.QtyNeeded;
			}
			if ((decimal)total == 0m)
				return null;
			return total;
		}

		public bool SetQtyNeeded(RetailerListItem listItem, Decimal2? qtyNeeded, DateTime entryTime)
		{
			return SetQtyNeeded(listItem.RetailerListTypeNid, listItem.ItemNid, qtyNeeded, entryTime);
		}

		public bool SetQtyNeeded(int retailerListTypeNid, int itemNid, Decimal2? qtyNeeded, DateTime entryTime)
		{
			// Only a non-null, non-zero need may create an entry, so clearing an item that was
			// never entered adds nothing and returns false. Past this point null is treated as
			// zero.
			var createIfNeeded = qtyNeeded.HasValue && qtyNeeded != 0m;
			var count = GetOrCreateMatchingCount(retailerListTypeNid, itemNid, createIfNeeded);
			if (count == null) return false;

			qtyNeeded = qtyNeeded ?? Decimal2.Zero;

			if (qtyNeeded == count.QtyNeeded)
				return false;

			count.QtyNeeded = qtyNeeded ?? Decimal2.Zero;
			count.EntryTime = entryTime;
			return true;
		}

		/// <summary>
		/// Sums the quantity counted for the item in every other list type, skipping entries with
		/// no count. Example: counted 3 in type 1 and 4 in type 2, asking with type 1 gives 4 and
		/// asking with type 3 gives 7; no match gives null.
		/// </summary>
		public Decimal2? GetQtyThere(int retailerListTypeNid, int itemNid)
		{
			Decimal2? _tot = null;
			foreach (var count in Counts.Where(x => x.ItemNid == itemNid && x.RetailerListTypeNid != retailerListTypeNid && x.QtyCounted != null))
			{
				if (_tot == null)
					_tot = count.QtyCounted.Value;
				else
					_tot = _tot + count.QtyCounted.Value;
			}
			return _tot;
		}

		RetailerCount GetMatchingCountOrNull(int retailerListTypeNid, int itemNid)
		{
			var key = new RetailerCount.Key
			{
				RetailerListTypeNid = retailerListTypeNid,
				ItemNid = itemNid
			};
			var count = _counts.GetOrDefault(key);
			return count;
		}

		RetailerCount GetOrCreateMatchingCount(int retailerListTypeNid, int itemNid, bool createIfNeeded)
		{
			var key = new RetailerCount.Key
			{
				RetailerListTypeNid = retailerListTypeNid,
				ItemNid = itemNid
			};

			// Find existing
			RetailerCount count;
			if (_counts.TryGetValue(key, out count))
				return count;

			// Create if needed
			if (!createIfNeeded) return null;
			// The new count copies WalkaroundKey at creation, so later changes to the walkaround's
			// key do not reach it.
			count = new RetailerCount(key);
			count.WalkaroundKey = WalkaroundKey;
			_counts[key] = count;
			return count;
		}

		public Decimal2? GetQtyRestocked(int fromRetailerListTypeNid, int toRetailerListTypeNid, int itemNid)
		{
			var match = GetMatchingRestockOrNull(fromRetailerListTypeNid, toRetailerListTypeNid, itemNid);
			if (match == null) return null;
			if ((decimal)match.QtyRestocked == 0m) return null;
			return match.QtyRestocked;
		}

		/// <summary>
		/// Unlike the count setters, this always creates the entry, even for a null or zero
		/// quantity (stored as zero), and always updates EntryTime.
		/// </summary>
		public void SetQtyRestocked(int fromRetailerListTypeNid, int toRetailerListTypeNid, int itemNid, Decimal2? qtyRestocked, DateTime entryTime)
		{
			qtyRestocked = qtyRestocked ?? Decimal2.Zero;
			
			var restock = GetOrCreateMatchingRestock(fromRetailerListTypeNid, toRetailerListTypeNid, itemNid);

			restock.QtyRestocked = qtyRestocked.Value;
			restock.EntryTime = entryTime;
		}

		RetailerRestock GetMatchingRestockOrNull(int fromRetailerListTypeNid, int toRetailerListTypeNid, int itemNid)
		{
			var key = new RetailerRestock.Key
			{
				FromRetailerListTypeNid = fromRetailerListTypeNid,
				ToRetailerListTypeNid = toRetailerListTypeNid,
				ItemNid = itemNid
			};
			var restock = _restocks.GetOrDefault(key);
			return restock;
		}

		RetailerRestock GetOrCreateMatchingRestock(int fromRetailerListTypeNid, int toRetailerListTypeNid, int itemNid)
		{
			var id = new RetailerRestock.Key
			{
				FromRetailerListTypeNid = fromRetailerListTypeNid,
				ToRetailerListTypeNid = toRetailerListTypeNid,
				ItemNid = itemNid
			};

			var restock = _restocks.GetOrInitialize(id, () => new RetailerRestock(id)
			{
				WalkaroundKey = WalkaroundKey
			});

			return restock;
		}
	}

	public class RetailerCount
	{
		/// <summary>
		/// Identity properties read from the readonly Id, so a count cannot move to another list
		/// type or item after creation.
		/// </summary>
		public readonly Key Id;
		public int RetailerListTypeNid { get { return Id.RetailerListTypeNid; } }
		public int ItemNid { get { return Id.ItemNid; } }

		public int WalkaroundKey { get; set; }
		public DateTime EntryTime { get; set; }
		public Decimal2? QtyCounted { get; set; }
		public Decimal2 QtyNeeded { get; set; }

		public RetailerCount(Key id)
		{
			Id = id;
		}

		internal RetailerCount Clone()
		{
			return (RetailerCount)this.MemberwiseClone();
		}

		public struct Key
		{
			public int RetailerListTypeNid;
			public int ItemNid;
		}
	}

	public class RetailerRestock
	{
		public readonly Key Id;
		public int FromRetailerListTypeNid { get { return Id.FromRetailerListTypeNid; } }
		public int ToRetailerListTypeNid { get { return Id.ToRetailerListTypeNid; } }
		public int ItemNid { get { return Id.ItemNid; } }

		public int WalkaroundKey { get; set; }
		public DateTime EntryTime { get; set; }
		public Decimal2 QtyRestocked { get; set; }

		public RetailerRestock(Key id)
		{
			Id = id;
		}

		/// <summary>
		/// Writes one field per line in a fixed order; EntryTime is formatted with the current
		/// culture's default format.
		/// </summary>
		public string GetBlob()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine(WalkaroundKey.ToString());
			sb.AppendLine(FromRetailerListTypeNid.ToString());
			sb.AppendLine(ToRetailerListTypeNid.ToString());
			sb.AppendLine(ItemNid.ToString());
			sb.AppendLine(EntryTime.ToString());
			sb.AppendLine(QtyRestocked.ToString());
			return sb.ToString();
		}

		internal RetailerRestock Clone()
		{
			return (RetailerRestock)this.MemberwiseClone();
		}

		public struct Key
		{
			public int FromRetailerListTypeNid;
			public int ToRetailerListTypeNid;
			public int ItemNid;
		}
	}
}
