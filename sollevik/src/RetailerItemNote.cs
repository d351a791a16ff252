/*
 * Holds one numeric note per customer and item, plus a collection that keeps at most one note per
 * customer/item pair. Removing a note does not delete it: the collection keeps a note flagged for
 * erasure that records who erased it and when, so the erasure still appears in AllNotes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace sollevik
{
	public class RetailerItemNote
	{
		public int CusNid { get; set; }
		public int ItemNid { get; set; }
		public bool EraseWhenPostingToSQL { get; set; }
		public int NumericNote { get; set; }
		public int EmpNid { get; set; }
		public ShortDate NoteEntryDate { get; set; }

		public struct PrimaryKey : IEquatable<PrimaryKey>
		{
			public readonly int CusNid;
			public readonly int ItemNid;
			public PrimaryKey(int cusNid, int itemNid)
			{
				this.CusNid = cusNid;
				this.ItemNid = itemNid;
			}
			/// <summary>
			/// The hash uses only ItemNid, so notes for the same item under different customers
			/// share a bucket, but Equals still tells them apart.
			/// </summary>
			public override int GetHashCode() { return ItemNid; }
			public override bool Equals(object obj)
			{
				var other = obj as PrimaryKey?;
				if (!other.HasValue) return false;
				return Equals(other.Value);
			}
			public bool Equals(PrimaryKey other)
			{
				if (CusNid != other.CusNid) return false;
				if (ItemNid != other.ItemNid) return false;
				return true;
			}
		}

		public PrimaryKey GetPrimaryKey()
		{
			return new PrimaryKey(CusNid, ItemNid);
		}
	}

	public class RetailerItemNoteCollection
	{
		public IEnumerable<RetailerItemNote> AllNotes
		{
			get { return _notes.Values; }
		}

		readonly Dictionary<RetailerItemNote.PrimaryKey, RetailerItemNote> _notes = new Dictionary<RetailerItemNote.PrimaryKey, RetailerItemNote>();

		/// <summary>
		/// A null array, from an explicit null argument, yields an empty collection; when keys
		/// repeat, the last note wins.
		/// </summary>
		public RetailerItemNoteCollection(params RetailerItemNote[] initialNotes)
		{
			if (initialNotes == null) return;
			foreach (var note in initialNotes) AddOrReplaceNote(note);
		}

		public void AddOrReplaceNote(RetailerItemNote note)
		{
			var key = note.GetPrimaryKey();
			_notes[key] = note;
		}

		/// <summary>
		/// If no note exists, a placeholder with NumericNote 0 is stored so the erasure is still
		/// recorded.
		/// </summary>
		public void RemoveNote(RetailerItemNote.PrimaryKey key, int empNid, ShortDate erasureDate)
		{
			var rin = _notes.GetOrDefault(key);
			if (rin == null)
			{
				rin = new RetailerItemNote
				{
					CusNid = key.CusNid,
					ItemNid = key.ItemNid,
					EmpNid = empNid,
					NoteEntryDate = erasureDate,
					EraseWhenPostingToSQL = true,
					NumericNote = 0
				};
				_notes[key] = rin;
				return;
			}

			rin.EmpNid = empNid;
			rin.NoteEntryDate = erasureDate;
			rin.EraseWhenPostingToSQL = true;
		}

		public RetailerItemNote GetNoteOrNull(RetailerItemNote.PrimaryKey key)
		{
			return _notes.GetOrDefault(key);
		}

		/// <summary>
		/// Notes are snapshotted before Clear because changing CusNid changes each note's key.
		/// Notes that then share an item collapse to the last one enumerated.
		/// </summary>
		public void SetCustomer(int cusNid)
		{
			var toReplace = AllNotes.ToArray();
			_notes.Clear();
			foreach (var note in toReplace)
			{
				note.CusNid = cusNid;
				AddOrReplaceNote(note);
			}
		}
	}
}
