/*
 * Models one numbered section of a list as an ordered collection of items that may hold null
 * entries. Each add, delete, move and sort method edits Items and then calls ResequenceItems,
 * which renumbers the non-null items from zero and stamps them with the section's key fields, so
 * callers never set DisplaySequence themselves. The nested PrimaryKey identifies a section by
 * customer, list type and section number. Section equality instead compares settings, record id
 * and items position by position, and NeedsUpdate compares only settings and section number.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace sollevik
{
    public class RetailerListSection : System.IEquatable<RetailerListSection>
    {
        public int CusNid { get; set; }
        public int RetailerListTypeNid { get; set; }
        public int SectionNumber { get; set; }
        public eRetailerListSectionBy SectionBy { get; set; }
        public int SectionRecNid { get; set; }
        public string ManualSectionName { get; set; }
        public List<RetailerListItem>	Items { get; set; }
        /// <summary>
        /// Skips null entries, and yields an empty sequence rather than throwing when Items itself
        /// is null.
        /// </summary>
        public IEnumerable<RetailerListItem> ItemsExcludingGravityPoint { get { return Items == null ? Enumerable.Empty<RetailerListItem>() : Items.Where(item => item != null); } }

        public bool ContainsItem(int itemNid)
        {
            // Unlike ItemsExcludingGravityPoint, this throws if Items is null; null entries are
            // skipped.
            return Items.Any(x => x != null && x.ItemNid == itemNid);
        }

        public RetailerListSection()
        {
            Items = new List<RetailerListItem>();
        }

        /// <summary>
        /// Searches from the end, so the new item lands right after the last matching item: items
        /// [5,7,9] with follow set {5,7} puts it at index 2, ahead of 9. With no match it is
        /// appended. The zero sequence is overwritten by ResequenceItems.
        /// </summary>
        public RetailerListItem AddAndResequence(HashSet<int> followTheseItemNids, int itemNid)
        {
            RetailerListItem toAdd = new RetailerListItem(this, itemNid, displaySequence: 0);

            for (int i = Items.Count - 1; i >= 0; i--)
            {
                if (Items[i] != null && followTheseItemNids.Contains(Items[i].ItemNid))
                {
                    Items.Insert(i + 1, toAdd);
                    ResequenceItems();
                    return toAdd;
                }
            }

            Items.Add(toAdd);

            ResequenceItems();

            return toAdd;
        }

        /// <summary>
        /// insertIndex must lie in 0..Items.Count or InsertRange throws, leaving the list
        /// unchanged.
        /// </summary>
        public void AddAndResequence(int insertIndex, params RetailerListItem[] itemsToAdd)
        {
            Items.InsertRange(insertIndex, itemsToAdd);

            ResequenceItems();
        }

        public bool DeleteAndResequence(RetailerListItem itemToDelete)
        {
            // Resequencing runs even when nothing matched; the result only reports whether an item
            // was removed.
            bool result = Items.Remove(itemToDelete);

            ResequenceItems();

            return result;
        }

        public void DeleteAndResequence(int indexToDelete)
        {
            Items.RemoveAt(indexToDelete);

            ResequenceItems();
        }

        public void MoveItemAndResequence(int sourceIndex, int destinationIndex)
        {
            // destinationIndex counts positions after the removal: moving index 0 to 2 in
            // [A,B,C,D] gives [B,C,A,D].
            var item = Items[sourceIndex];

            Items.RemoveAt(sourceIndex);
            Items.Insert(destinationIndex, item);

            ResequenceItems();
        }

        /// <summary>
        /// Nulls keep their list position but consume no number, so [A,null,B] gives A=0 and B=1.
        /// Copying the key fields keeps items in step after the section's own keys change.
        /// </summary>
        public void ResequenceItems()
        {
            int displaySequence = 0;

            foreach (RetailerListItem item in ItemsExcludingGravityPoint)
            {
                item.DisplaySequence = displaySequence;
                item.CusNid = CusNid;
                item.RetailerListTypeNid = RetailerListTypeNid;
                item.SectionNumber = SectionNumber;

                displaySequence++;
            }
        }

        public void EnforceAlphabeticOrder(Func<int, string> getItemName)
        {
            // OrderBy is stable and computes each key once; null entries get the empty string and
            // so sort first. Items becomes a new list instance.
            this.Items = this.Items.OrderBy(item => item == null ? string.Empty : getItemName(item.ItemNid)).ToList();
            ResequenceItems();
        }

        internal RetailerListSection Clone()
        {
            // The copy is shallow, so the clone shares the same Items list and resequencing either
            // one changes both.
            return (RetailerListSection)this.MemberwiseClone();
        }


        #region Primary Key

        public class PrimaryKey : System.IEquatable<PrimaryKey>
        {
            public int    CusNid                { get; set; }
            public int    RetailerListTypeNid   { get; set; }
            public int    SectionNumber         { get; set; }

            /// <summary>
            /// Only RetailerListTypeNid feeds the hash, so keys that differ only in customer or
            /// section number share a bucket.
            /// </summary>
            public override int GetHashCode()
            {
              return (this.RetailerListTypeNid);
            }

            public override bool Equals(object obj)
            {
                PrimaryKey key = obj as PrimaryKey;
                return this.Equals(key);
            }

            public bool Equals(PrimaryKey other)
            {
                // this works for nulls
				if (other == null)
                {
					return false;
				}

                if (this.CusNid != other.CusNid)
                {
                    return false;
                }
                if (this.RetailerListTypeNid != other.RetailerListTypeNid)
                {
                    return false;
                }
                if (this.SectionNumber != other.SectionNumber)
                {
                    return false;
                }
                return true;
            }

        }

        #endregion


        /// <summary>
        /// Identifies the parent list, which shares customer and list type but has no section
        /// number.
        /// </summary>
        public RetailerList.PrimaryKey GetRetailerListKey()
        {
            return new RetailerList.PrimaryKey()
            {
                CusNid              = this.CusNid,
                RetailerListTypeNid = this.RetailerListTypeNid,
            };
        }

        public RetailerListSection.PrimaryKey GetPrimaryKey()
        {
            return new PrimaryKey()
            {
                CusNid              = this.CusNid,
                RetailerListTypeNid = this.RetailerListTypeNid,
                SectionNumber       = this.SectionNumber,
             };
        }


        /// <summary>
        /// Items and the customer, list type and record ids are not compared; y must not be null.
        /// </summary>
        public bool NeedsUpdate(RetailerListSection y)
        {
            if (this.SectionBy != y.SectionBy)
            {
                return true;
            }
            if (this.SectionNumber != y.SectionNumber)
            {
                return true;
            }
            if (this.ManualSectionName != y.ManualSectionName)
            {
                return true;
            }

            return false;
        }



        #region IEquatable
        public override bool Equals(object obj)
        {
            RetailerListSection retailerListSection = obj as RetailerListSection;
            return this.Equals(retailerListSection);
        }

        public bool Equals(RetailerListSection other)
        {
            // Inside the class this call binds to the static two-argument overload below, not to
            // object.Equals.
            return Equals(this, other);
        }

        public override int  GetHashCode()
        {
            unchecked
            {
                // Unchecked lets the multiply-and-add chain wrap on overflow instead of throwing.
                int hashCode = 1011475274;
                hashCode = hashCode * -1521134295 + CusNid.GetHashCode();
                hashCode = hashCode * -1521134295 + RetailerListTypeNid.GetHashCode();
                hashCode = hashCode * -1521134295 + SectionRecNid.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// The key fields CusNid, RetailerListTypeNid and SectionNumber are not compared. Items
        /// must be non-null on both sides, and the same items in a different order are unequal.
        /// </summary>
        public static bool Equals(RetailerListSection left, RetailerListSection right)
        {
            if (left == null && right == null)
            {
                return true;
            }

            // exclusive or
            if ((left == null) != (right == null))
            {
                return false;
            }

            if (left.SectionBy != right.SectionBy)
            {
                return false;
            }
            if (left.ManualSectionName != right.ManualSectionName)
            {
                return false;
            }

            if (left.SectionRecNid != right.SectionRecNid)
            {
                return false;
            }

            if (left.Items.Count != right.Items.Count)
            {
                return false;
            }

            for (int i = 0; i < left.Items.Count; i++)
            {
                RetailerListItem leftItem  = left.Items [i];
                RetailerListItem rightItem = right.Items[i];

                bool itemsAreTheSame = RetailerListItem.Equals( leftItem, rightItem);
                if (!itemsAreTheSame)
                {
                    return false;
                }
            }

            return true;
        }
        #endregion
    }
}
