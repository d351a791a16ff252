/*
 * Holds a set of nonzero record ids in a sparse byte array, where 1 marks membership, and tracks
 * the highest id. Zero is never stored; adding it only sets AttemptedToAddZeroRecNid. The static
 * methods encode a set as a text blob made of a table name and id ranges, and decode it back, both
 * measured against a caller-supplied list of all possible ids.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace sollevik {
	public class RecNidSet : ICollection<int> {
		readonly SparseArray<byte> _data;
		public int MaxRecNid { get; private set; }
		public bool IsReadOnly { get { return true; } }
		public bool AttemptedToAddZeroRecNid { get; private set; }
		public RecNidSet() {
			_data = new SparseArray<byte>();
		}
		public RecNidSet(RecNidSet src) {
			// The new array is sized from the source's highest id before the source's members are
			// copied.
			_data = new SparseArray<byte>(src.MaxRecNid);
			foreach (int recNid in src) {
				Add(recNid);
			}
		}
		public RecNidSet(params System.Collections.Generic.IEnumerable<int>[] recNids) {
			_data = new SparseArray<byte>();
			foreach (System.Collections.Generic.IEnumerable<int> list in recNids) {
				foreach (int recNid in list) {
					Add(recNid);
				}
			}
		}
		public void Add(int RecNid) {
			if (RecNid == 0) {
				AttemptedToAddZeroRecNid = true;
				return;
			}
			// Adding an id twice just rewrites the same flag, so Add can be repeated safely.
			_data[RecNid] = 1;
			if (RecNid > MaxRecNid) {
				MaxRecNid = RecNid;
			}
		}
		public IEnumerable<int> Keys { get { return _data.Keys; } }
		public bool Contains(int RecNid) {
			return _data[RecNid] == 1;
		}
		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
		public IEnumerator<int> GetEnumerator() {
			return _data.Keys.GetEnumerator();
		}
		public int Count {
			get { return _data.Count; }
		}
		void ICollection<int>.Add(int RecNid) {
			Add(RecNid);
		}
		bool ICollection<int>.Remove(int RecNid) {
			return Remove(RecNid);
		}
		public bool Remove(int RecNid) {
			if (RecNid == 0) {
				AttemptedToAddZeroRecNid = false;
				return false;
			}
			if (!Contains(RecNid)) {
				return false;
			}

			// The flag is cleared to 0 rather than deleted, which is enough to make Contains
			// return false.
			_data[RecNid] = 0;
			if (RecNid == MaxRecNid) {
				// Walks down to the next member. Example: with {5, 9}, removing 9 checks 8, 7 and
				// 6, then stops at 5; if no member is left, the walk ends at 0.
				while (MaxRecNid > 0) {
					MaxRecNid--;
					if (Contains(MaxRecNid)) {
						break;
					}
				}
			}
			return true;
		}
		void ICollection<int>.Clear() {
			_data.Clear();
		}

		public void CopyTo(int[] array, int arrayIndex) {
			CopyTo((Array)array, arrayIndex);
		}
		public void CopyTo(Array array, int index) {
			foreach (var val in this) {
				// Stops silently once the array is full instead of throwing.
				if (index >= array.Length) {
					return;
				}
				array.SetValue(val, index++);
			}
		}

		// RecNidMapping support, this "hackishness" being to support crosstab SUM/COUNT(DISTINCT) using RecNidMapping so SQL doesn't have to.
		// Format of what is normally stored in the blob:
		//		'=' + "table-name,42,100-199,333";	Notice the equals sign at the beginning. This RecNidSet is for "table-name" and contains 42, recnid 100 through 199, and 333, in that order.
		public static string GetRecNidSetTableNameFromBlob(string Blob) {
			// Example: "=orders,42,100-199" gives "orders"; with no comma, everything after the
			// leading character is the name.
			int index = Blob.IndexOf(',');
			if (index < 0) {
				return Blob.Substring(1);
			} else {
				return Blob.Substring(1, index - 1);
			}
		}
		public static string GetRecNidSetBlob(string TableName, RecNidSet RecNidSet, IEnumerable<int> AllPotentialRecNids) {
			int previous = 0, current = 0;
			System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
			list.Add('=' + TableName);
			// Runs are contiguous in the sorted list of potential ids, not numerically: with
			// potentials 3 and 5, both members, the run is written as "3-5" even though 4 is not a
			// potential id.
			foreach (int recnid in AllPotentialRecNids.OrderBy(x => x)) {
				if (RecNidSet.Contains(recnid)) {
					if (previous == 0) {
						previous = current = recnid;
					} else {
						current = recnid;
					}
				} else {
					// A non-member closes any open run, and a run of one id is written as a single
					// number; a run still open after the last item is written below.
					if (previous > 0) {
						if (previous == current) {
							list.Add(previous.ToString());
						} else {
							list.Add(string.Format("{0}-{1}", previous, current));
						}
					}
					previous = current = 0;
				}
			}
			if (previous > 0) {
				if (previous == current) {
					list.Add(previous.ToString());
				} else {
					list.Add(string.Format("{0}-{1}", previous, current));
				}
			}
			return string.Join(",", list.ToArray());
		}
		public static IEnumerable<int> GetRecNidSetItemsFromBlob(string Blob, IEnumerable<int> AllPotentialRecNids) {
			RecNidSet temp = new RecNidSet();

			// The leading "=name" token is skipped; every other token is either a single id or a
			// "start-thru" range.
			foreach (string @string in Blob.Split(new char[] { ',' })) {
				if (@string[0] == '=') {
					@string.Substring(1);
				} else {
					string[] strings = @string.Split(new char[] { '-' });
					int start = int.Parse(strings[0]);
					int thru = strings.Length == 1 ? start : int.Parse(strings[1]);
					for (; start <= thru; ) {
						temp.Add(start++);
					}
				}
			}
			// Filtering by the same list of potential ids keeps ids such as the 4 inside "3-5" out
			// of the result, and the result follows that list's order.
			foreach (int recnid in AllPotentialRecNids) {
				if (temp.Contains(recnid)) {
					yield return recnid;
				}
			}
		}
	}
}
