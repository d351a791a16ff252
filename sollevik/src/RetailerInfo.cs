/*
 * Holds one customer's retailer lists and item notes, plus static tests on list categories and
 * sections. All lists live in one ordered store where lists flagged EraseWhenPostingToSQL follow
 * the active ones; ActiveRetailerLists and ErasedRetailerLists are filtered views, and row indexes
 * passed in count active lists only. Each add, erase and move ends in ResequenceLists, which sets
 * DisplaySequence to each list's position and reports the lists it changed, so the caller learns
 * what must be saved. ModifyWith merges another instance in by RetailerListTypeNid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Collections;

namespace sollevik
{
    public class RetailerInfo
    {
        public static bool IsSectionFilteringItems(RetailerListSection section)
        {
            if (section == null)
            {
                return false;
            }

            if (section.SectionBy == default(eRetailerListSectionBy) || section.SectionBy == eRetailerListSectionBy.NoSections)
            {
                return false;
            }

            return true;
        }

        public static bool IsList(eRetailerListCategory RetailerListCategory)
        {
            return RetailerListCategory == eRetailerListCategory.IsList;
        }

        /// <summary>
        /// Backstock therefore counts as a location here; IsCountableOfficeList rejects it with a
        /// separate test.
        /// </summary>
        public static bool IsLocation(eRetailerListCategory RetailerListCategory)
        {
            //Currently, all locations are either Aisle or Register locations.
            //So, for now, isLocation will just return the opposite of isList.
            return !IsList(RetailerListCategory);
        }

        public static bool IsBackstock(eRetailerListCategory RetailerListCategory)
        {
            return RetailerListCategory == eRetailerListCategory.IsBackstock;
        }

        /// <summary>
        /// Finds the stored list, active or erased, with the same type nid and compares it by
        /// value, settings and sections included. No match gives null, which never equals a
        /// non-null list, so a new type counts as added. Two stored lists with one type nid make
        /// SingleOrDefault throw InvalidOperationException.
        /// </summary>
        public static bool IsRetailerListChangedOrAdded(RetailerInfo RetailerInfo, RetailerList newRetailerList)
        {
            RetailerList existingRetailerList = RetailerInfo.ActiveAndErasedRetailerLists
                .SingleOrDefault(x => x.RetailerListTypeNid == newRetailerList.RetailerListTypeNid);

            bool changedOrAdded = !RetailerList.Equals(existingRetailerList, newRetailerList);

            return changedOrAdded;
        }

        public IEnumerable<RetailerList> GetCountableOfficeLists(Func<RetailerList, eRetailerListCategory> getListCategory)
        {
            return ActiveAndErasedRetailerLists
                .Where(listOrLocation =>
                    {
                        var retailerListCategory = getListCategory(listOrLocation);
                        return listOrLocation.IsCountableOfficeList(retailerListCategory);
                    });
        }

        #region Properties

        /// <summary>
        /// Erased lists count too, so an instance whose lists are all flagged for erasure still
        /// reports true.
        /// </summary>
        public bool HasRetailerInfo
        {
            get
            {
                return RetailerItemNotes.AllNotes.Any() || allRetailerLists.Count > 0;
            }
        }

        public int CusNid
        {
            get;
            set;
        }

        private List<RetailerList> allRetailerLists;
        public IEnumerable<RetailerList> ActiveAndErasedRetailerLists 
        {
            get
            {
                return allRetailerLists;
            }
            // Copies the incoming sequence, so later changes to the caller's collection don't
            // reach this store; the order is kept as given, not resequenced, and a null value
            // throws ArgumentNullException.
            set
            {
                allRetailerLists = value.ToList(); 
            }
        }

        public IEnumerable<RetailerList> ActiveRetailerLists
        {
            get
            {
                return allRetailerLists.Where(x => !x.EraseWhenPostingToSQL);
            }
        }

        public IEnumerable<RetailerList> ErasedRetailerLists
        {
            get
            {
                return allRetailerLists.Where(x => x.EraseWhenPostingToSQL);
            }
        }

        public RetailerList GetActiveRetailerList(int i)
        {
            return ActiveRetailerLists.ElementAt(i);
        }

        public RetailerItemNoteCollection RetailerItemNotes
        {
            get;
            private set;
        }

        #endregion

        #region Constructor

        public RetailerInfo(
            int CusNid,
            IEnumerable<RetailerList> RetailerLists,
            IEnumerable<RetailerItemNote> RetailerItemNotes)
        {
            this.CusNid = CusNid;
            this.allRetailerLists = RetailerLists.ToList();
            this.RetailerItemNotes = new RetailerItemNoteCollection(RetailerItemNotes.ToArray());
        }

        public RetailerInfo(int CusNid)
        {
            this.CusNid = CusNid;
            this.allRetailerLists = new List<RetailerList>();
            this.RetailerItemNotes = new RetailerItemNoteCollection(new RetailerItemNote[] { });
        }
        
        #endregion

        #region Methods

        /// <summary>
        /// Replaces lists by type nid and returns what needs saving: every list whose display
        /// sequence changed plus each surviving new list once. Example: stored [A(0), B(1)]; adding
        /// B2 with B's type nid and DisplaySequence 1 removes B and appends B2, resequencing
        /// changes nothing, and the result is [B2].
        /// </summary>
        public IEnumerable<RetailerList> AddRetailerLists(params RetailerList[] newLists)
        {
            if (newLists == null)
            {
                throw new ArgumentNullException("newLists");
            }
            else if (newLists.Any(list => list == null))
            {
                throw new ArgumentException("Cannot add/replace null lists", "newLists");
            }

            foreach (var newList in newLists)
            {
                // Removing first keeps at most one list per type nid; a replacing list goes to the
                // end of the order and gets that position when resequenced.
                allRetailerLists.RemoveAll(existingList => existingList.RetailerListTypeNid == newList.RetailerListTypeNid);
                allRetailerLists.Add(newList);
            }

            // update display sequences
            List<RetailerList> changedLists = ResequenceLists().ToList();

            // later RetailerLists overwrite existing RetailerLists with the same RetailerListTypeNid
            var retailerListsWithChangedDisplaySequence = changedLists.ToHashSet(list => list.RetailerListTypeNid);
            // ToList above has already run the lazy ResequenceLists, so the numbers are final
            // before these checks.
            foreach (RetailerList newList in newLists)
            {
                // Contains compares by value, so a newLists entry superseded by a later one of the
                // same type nid is normally no longer found; the set keeps any type nid from being
                // reported twice.
                bool added = allRetailerLists.Contains(newList) && retailerListsWithChangedDisplaySequence.Add(newList.RetailerListTypeNid);
                if (added)
                {
                    changedLists.Add(newList);
                }
            } 

            return changedLists;
        }

        /// <summary>
        /// The index counts active lists only; the flagged list moves behind the active ones once
        /// ResequenceLists runs.
        /// </summary>
        public IEnumerable<RetailerList> EraseFromActiveRetailerLists(int indexPathRow)
        {
            var list = ActiveRetailerLists.ElementAt(indexPathRow);
            list.EraseWhenPostingToSQL = true;
            var changedLists = ResequenceLists().ToList();

            // make sure to send the list that was just erased, because it may not have had its display sequence changed.
            if (!changedLists.Contains(list))
            {
                changedLists.Add(list);
            }

            return changedLists;
        }

        /// <summary>
        /// Both rows count active lists only, and the destination applies after removal: active [A,
        /// B, C], moving 0 to 2, gives [B, C, A]. Erased lists are appended after the new active
        /// order.
        /// </summary>
        public IEnumerable<RetailerList> MoveRowInActiveRetailerLists(int sourceIndexPathRow, int destinationIndexPathRow)
        {
            var activeRetailerListsList = ActiveRetailerLists.ToList();

            RetailerList movingObject = activeRetailerListsList[sourceIndexPathRow];
            activeRetailerListsList.RemoveAt(sourceIndexPathRow);
            activeRetailerListsList.Insert(destinationIndexPathRow, movingObject);
            allRetailerLists = activeRetailerListsList.Concat(ErasedRetailerLists).ToList();
            // The iterator is returned unrun, so DisplaySequence values change only when the
            // caller enumerates the result.
            return ResequenceLists();
        }

        /// <summary>
        /// Reorders RetailerLists, puting erasedLists after activeLists.
        /// Also enforces DisplayOrder is 0-based.
        /// 
        /// Returns a containing all lists which have had their display sequence changed.
        /// </summary>
        /// <returns>an enumeration containing every list whose display sequence was changed.</returns>
        public IEnumerable<RetailerList> ResequenceLists()
        {
            // As an iterator, the reorder and renumbering happen only during enumeration, and
            // stopping early leaves later lists unnumbered. Example: active [A(0), B(2)], erased
            // [C(1)] become [A, B, C], yielding B (now 1) and C (now 2).
            var activeLists = ActiveRetailerLists.ToArray();
            var erasedLists = ErasedRetailerLists.ToArray();
            
            allRetailerLists = activeLists.Concat(erasedLists).ToList();

            for (int i = 0; i < allRetailerLists.Count; i++)
            {
                var list = allRetailerLists[i];

                if (list.DisplaySequence != i)
                {
                    list.DisplaySequence = i;
                    yield return list;
                }
            }
        }

        /// <summary>
        /// mod's lists replace stored lists of the same type nid, stored lists absent from mod
        /// remain, and mod's notes go through AddOrReplaceNote. mod must not be null; the merged
        /// lists are mod's own objects, not copies.
        /// </summary>
        public void ModifyWith(RetailerInfo mod)
        {
            if (ReferenceEquals(this, mod))
            {
                return;
            }

            // handle RetailerLists
            if (mod.allRetailerLists.Any())
            {
                // Reached only when mod has lists, so an empty mod leaves the store untouched and
                // a merge never removes lists.
                var existingListsInDictionary = new Dictionary<int, RetailerList>();
                foreach (var list in this.allRetailerLists)
                {
                    existingListsInDictionary[list.RetailerListTypeNid] = list;
                }

                var orderedModLists = mod.allRetailerLists.ToList();
                // reverse it to ensure lesser displaySequence is processed last for identical lists (identical lists will override each other).
                orderedModLists.Reverse();

                foreach (var list in orderedModLists)
                {
                    existingListsInDictionary[list.RetailerListTypeNid] = list;
                }

                // No resequence follows, so gaps or repeated DisplaySequence values from the two
                // sources remain.
                this.allRetailerLists = existingListsInDictionary.Values.OrderBy(x => x.DisplaySequence).ToList();
            }

            // handle RetailerItemNotes
            foreach (var note in mod.RetailerItemNotes.AllNotes)
            {
                RetailerItemNotes.AddOrReplaceNote(note);
            }
        }
        #endregion
    }
}
