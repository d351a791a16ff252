/*
 * Describes where an item sits on a customer's retailer list: its list type, section, display
 * order and an optional par. GetPrimaryKey and GetSectionKey build lookup keys from the current
 * property values. NeedsUpdate compares the placement fields that can differ between two items
 * with the same key.
 */
using System;

namespace sollevik
{
	public class RetailerListItem : IEquatable<RetailerListItem>
	{
		public int CusNid { get; set; }
		public int RetailerListTypeNid { get; set; }
		public int ItemNid { get; set; }
		public int SectionNumber { get; set; }
		public int DisplaySequence { get; set; }
		public Decimal2? LocationPar { get; set; }

		/// <summary>
		/// A class rather than a struct, so Equals guards against null. The hash is ItemNid alone,
		/// shared by keys that differ only in customer or list type.
		/// </summary>
		public class PrimaryKey : IEquatable<PrimaryKey>
		{
			public int CusNid { get; set; }
			public int RetailerListTypeNid { get; set; }
			public int ItemNid { get; set; }

			public override int GetHashCode()
			{
				return ItemNid;
			}

			public override bool Equals(object obj)
			{
				return Equals(obj as PrimaryKey);
			}

			public bool Equals(PrimaryKey other)
			{
				if (other == null) return false;
				if (CusNid != other.CusNid) return false;
				if (RetailerListTypeNid != other.RetailerListTypeNid) return false;
				if (ItemNid != other.ItemNid) return false;
				return true;
			}
		}

		public RetailerListItem()
		{
		}

		/// <summary>
		/// Customer, list type and section number come from the section; LocationPar starts unset.
		/// </summary>
		public RetailerListItem(RetailerListSection section, int itemNid, int displaySequence)
		{
			CusNid = section.CusNid;
			RetailerListTypeNid = section.RetailerListTypeNid;
			ItemNid = itemNid;
			SectionNumber = section.SectionNumber;
			DisplaySequence = displaySequence;
			LocationPar = null;
		}

		public RetailerListItem Clone()
		{
			return (RetailerListItem)this.MemberwiseClone();
		}

		public PrimaryKey GetPrimaryKey()
		{
			return new PrimaryKey
			{
				CusNid = CusNid,
				RetailerListTypeNid = RetailerListTypeNid,
				ItemNid = ItemNid
			};
		}

		public RetailerListSection.PrimaryKey GetSectionKey()
		{
			return new RetailerListSection.PrimaryKey
			{
				CusNid = CusNid,
				RetailerListTypeNid = RetailerListTypeNid,
				SectionNumber = SectionNumber
			};
		}

		public override bool Equals(object obj)
		{
			var y = obj as RetailerListItem;
			return Equals(y);
		}

		public bool Equals(RetailerListItem other)
		{
			return Equals(this, other);
		}

		/// <summary>
		/// Equality looks only at ItemNid and LocationPar; customer, list type, section and
		/// sequence are ignored. The == tests compare references, since no operator is overloaded.
		/// Hashing through the primary key stays consistent because equal items share ItemNid.
		/// </summary>
		public static bool Equals(RetailerListItem left, RetailerListItem right)
		{
			if (left == null && right == null) return true;
			if ((left == null) != (right == null)) return false;
			if (left.ItemNid != right.ItemNid) return false;
			if (left.LocationPar != right.LocationPar) return false; 

			return true;
		}

		public override int GetHashCode()
		{
			return GetPrimaryKey().GetHashCode();
		}

		/// <summary>
		/// y must not be null. Identity fields are not compared, only par, section and display
		/// order.
		/// </summary>
		public bool NeedsUpdate(RetailerListItem y)
		{
			if (LocationPar != y.LocationPar) return true;
			if (SectionNumber != y.SectionNumber) return true;
			if (DisplaySequence != y.DisplaySequence) return true;
			return false;
		}
	}
}
