/*
 * Models one retailer list or location: its settings plus sections holding items. Sections and
 * each section's items may hold null entries; the ExcludingGravityPoint views, AllItems, GetItem
 * and ResequenceSections skip them, and RemoveGravityPoint strips them. Every section edit ends in
 * ResequenceSections, which renumbers sections and their items. Equality is by value over settings
 * and sections, while GetHashCode and the nested PrimaryKey use only CusNid and
 * RetailerListTypeNid. Static helpers decide whether settings make a countable office list and
 * build a lower-case location description.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

namespace sollevik
{
    public class RetailerList : IEquatable<RetailerList>
    {
        #region Properties

        private List<RetailerListSection> _sections;
        /// <summary>
        /// The getter never returns null: a null backing field, including one set through the
        /// setter, becomes a new empty list on first read.
        /// </summary>
        public List<RetailerListSection> Sections
        {
            get
            {
                return this._sections ?? (this._sections = new List<RetailerListSection>());
            }
            set
            {
                this._sections = value;
            }
        }

        public int CusNid
        {
            get;
            set;
        }
        public int RetailerListTypeNid
        {
            get;
            set;
        }
        /// <summary>
        /// When an t occurs where a list is changed to an RetailerOptions, then the list should be removed from the record.
        /// </summary>
        public bool EraseWhenPostingToSQL
        {
            get;
            set;
        }
        public int DisplaySequence
        {
            get;
            set;
        }
        public bool IsAlphabetical
        {
            get;
            set;
        }
        public bool IsAutomatic
        {
            get;
            set;
        }
        public bool UsesRetailerPacks
        {
            get;
            set;
        }
        public string Description
        {
            get;
            set;
        }
        public eRetailerListSectionBy SectionBy
        {
            get;
            set;
        }
        public eRetailerListItemSelection ItemSelection
        {
            get;
            set;
        }
        public eRetailPlacementType PlacementType
        {
            get;
            set;
        }
        public int? AisleOrRegisterNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Yields non-null sections in list order, lazily, on each enumeration.
        /// </summary>
        public IEnumerable<RetailerListSection> SectionsExcludingGravityPoint
        {
            get 
            {
                return Sections.Where(section => section != null);
            }
        }

        /// <summary>
        /// Returns null when no non-null section reports the item.
        /// </summary>
        public RetailerListSection GetSectionContainingItem(int itemNid)
        {
            return Sections.FirstOrDefault(x => x != null && x.ContainsItem(itemNid));
        }

        public RetailerListItem GetItem(int itemNid)
        {
            // Like AllItems, this skips null entries, and it returns only the first match.
            return SectionsExcludingGravityPoint.SelectMany(x => x.ItemsExcludingGravityPoint).FirstOrDefault(x => x.ItemNid == itemNid);
        }

        public IEnumerable<RetailerListItem> AllItems
        {
            get
            {
                var allItems = SectionsExcludingGravityPoint.SelectMany((section) => section.ItemsExcludingGravityPoint);

                return allItems;
            }
        }
       
        #endregion

        #region Constructor

        public RetailerList()
        {
            Sections = new List<RetailerListSection>();
        }

        #endregion

        #region Methods

        /// <summary>
        /// The section takes the list's CusNid, type nid and SectionBy; the resequence gives it its
        /// SectionNumber, so the returned section already carries one.
        /// </summary>
        public RetailerListSection AddSectionAndResequence(int sectionRecNid)
        {
            var section = new RetailerListSection
            {
                CusNid = this.CusNid,
                RetailerListTypeNid = this.RetailerListTypeNid,
                SectionBy = this.SectionBy,
                SectionRecNid = sectionRecNid
            };

            AddSectionAndResequence(section);
            return section;
        }

        public void AddSectionAndResequence(RetailerListSection sectionToAdd)
        {
            Sections.Add(sectionToAdd);
            ResequenceSections();
        }

        /// <summary>
        /// Null entries in sectionsToAdd are stored, then skipped by the renumbering.
        /// </summary>
        public void AddSectionsAndResequence(IEnumerable<RetailerListSection> sectionsToAdd)
        {
            Sections.AddRange(sectionsToAdd);
            ResequenceSections();
        }

        /// <summary>
        /// Removes the first entry equal to sectionToDelete, if any; the resequence runs even when
        /// nothing was removed.
        /// </summary>
        public void DeleteSectionAndResequence(RetailerListSection sectionToDelete)
        {
            Sections.Remove(sectionToDelete);
            ResequenceSections();
        }

        /// <summary>
        /// The index counts null entries, unlike SectionNumber: in [null, S1, S2], S1 has index 1
        /// but number 0.
        /// </summary>
        public void DeleteSectionAndResequence(int indexToDelete)
        {
            Sections.RemoveAt(indexToDelete);
            ResequenceSections();
        }

        /// <summary>
        /// Raw indexes again; the destination applies after removal, so moving 0 to 2 in [A, B, C]
        /// gives [B, C, A].
        /// </summary>
        public void MoveSectionAndResequence(int sourceIndex, int destinationIndex)
        {
            RetailerListSection movingObject = Sections[sourceIndex];
            Sections.RemoveAt(sourceIndex);
            Sections.Insert(destinationIndex, movingObject);
            ResequenceSections();
        }

        /// <summary>
        /// Numbers non-null sections from 0 in list order and copies the list's keys into each,
        /// then lets each section renumber its own items. Example: [S, null, T] gives S 0 and T 1.
        /// </summary>
        public void ResequenceSections()
        {
            int sectionNumber = 0;
            foreach (var section in SectionsExcludingGravityPoint)
            {
                section.SectionNumber = sectionNumber;
                section.CusNid = CusNid;
                section.RetailerListTypeNid = RetailerListTypeNid;

                section.ResequenceItems();
                sectionNumber++;
            }
        }

        /// <summary>
        /// Does nothing unless IsAlphabetical; each non-null section then sorts itself with the
        /// given name lookup, without any resequence.
        /// </summary>
        public void EnforceAlphabeticOrder(Func<int, string> getItemName)
        {
            if (!IsAlphabetical)
            {
                return;
            }

            foreach (var section in SectionsExcludingGravityPoint)
            {
                section.EnforceAlphabeticOrder(getItemName);
            }
        }

        /// <summary>
        /// Makes a deep copy of this list, while removing duplicated items (items in the same Alt Package family).
        /// </summary>
        public RetailerList GetCloneWithoutDuplicatedItems(Func<int, int> getAltPackFamilyNid)
        {
            // MemberwiseClone copies the settings; Sections is replaced at once so the clone never
            // shares this list's sections.
            var ret = (RetailerList) this.MemberwiseClone();
            ret.Sections = new List<RetailerListSection>();
            // One family set spans all sections, so the first item of a family, in section then
            // item order, is kept and later ones are dropped even in other sections. Example:
            // items 10 and 11 in family 1, 12 in family 2; sections [10, 12] and [11] give [10,
            // 12] numbered 0 and 1, plus an empty second section that is still kept.
            var altPackFamilies = new RecNidSet();
            int sectionNumber = 0;
            foreach (var section in this.Sections)
            {
                if (section == null)
                {
                    continue;
                }

                var newRLS = section.Clone();
                // A null entry is not copied and takes no number, so section numbers
                // match ResequenceSections.
                newRLS.SectionNumber = sectionNumber++;
                // New items carry only ItemNid, a fresh item number and LocationPar.
                newRLS.Items = new List<RetailerListItem>();

                ret.Sections.Add(newRLS);
                // Item numbers restart at 0 in each section and stay contiguous over the kept
                // items.
                int itemNumber = 0;
                foreach (var item in section.Items)
                {
                    if (item == null)
                    {
                        continue;
                    }

                    int familyNid = getAltPackFamilyNid(item.ItemNid);
                    if (altPackFamilies.Contains(familyNid))
                    {
                        continue;
                    }

                    altPackFamilies.Add(familyNid);
                    var newItem = new RetailerListItem(newRLS, item.ItemNid, itemNumber++);
                    newItem.LocationPar = item.LocationPar;
                    newRLS.Items.Add(newItem);
                }
            }

            return ret;
        }

        /// <summary>
        /// List.Remove(null) takes out only the first null entry in Sections and in each section's
        /// items; an empty Sections returns early.
        /// </summary>
        public void RemoveGravityPoint()
        {
            if (!Sections.Any())
            {
                return;
            }

            this.Sections.Remove(null);

            foreach (var section in this.Sections)
            {
                section.Items.Remove(null);
            }
        }

        /// <summary>
        /// Compares settings only: unlike Equals it ignores CusNid, RetailerListTypeNid,
        /// UsesRetailerPacks and Sections. y must not be null.
        /// </summary>
        public bool NeedsUpdate(RetailerList y)
        {
            if (EraseWhenPostingToSQL != y.EraseWhenPostingToSQL)
            {
                return true;
            }

            if (DisplaySequence != y.DisplaySequence)
            {
                return true;
            }

            if (IsAlphabetical != y.IsAlphabetical)
            {
                return true;
            }

            if (IsAutomatic != y.IsAutomatic)
            {
                return true;
            }

            if (Description != y.Description)
            {
                return true;
            }

            if (SectionBy != y.SectionBy)
            {
                return true;
            }

            if (ItemSelection != y.ItemSelection)
            {
                return true;
            }

            if (PlacementType != y.PlacementType)
            {
                return true;
            }

            // Checking HasValue as well makes null differ from 0: GetValueOrDefault gives 0 for
            // both, but HasValue is false and true.
            if (AisleOrRegisterNumber.GetValueOrDefault() != y.AisleOrRegisterNumber.GetValueOrDefault() || AisleOrRegisterNumber.HasValue != y.AisleOrRegisterNumber.HasValue)
            {
                return true;
            }

            return false;
        }
       
        /// <summary>
        /// Returns true if the list settings are set for this to be a location. 
        /// All locations should be alphabetical, automatic, and with no sections. We can't have these 
        /// settings for a list.
        /// </summary>
        public bool IsCountableOfficeList(eRetailerListCategory retailerListCategory)
        {
            return IsCountableOfficeList(
                IsAlphabetical,
                IsAutomatic,
                SectionBy,
                ItemSelection,
                retailerListCategory);
        }
        public static bool IsCountableOfficeList(
            bool isAlphabetical,
            bool isAutomatic,
            eRetailerListSectionBy sectionBy,
            eRetailerListItemSelection itemSelection,
            eRetailerListCategory retailerListCategory)
        {
            if (!isAlphabetical)
            {
                return false;
            }

            if (!isAutomatic)
            {
                return false;
            }

            if (eRetailerListSectionBy.NoSections != sectionBy)
            {
                return false;
            }

            if (default(eRetailerListItemSelection) != itemSelection)
            {
                return false;
            }

            bool isLocation = RetailerInfo.IsLocation(retailerListCategory);
            if (!isLocation)
            {
                return false;
            }

            if (retailerListCategory == eRetailerListCategory.IsBackstock)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uses only the key fields, which Equals also compares, so equal lists hash equally; (0,
        /// 128) and (1, 0) both give 128. A list held in a hash set must keep its keys unchanged
        /// while stored.
        /// </summary>
        public override int GetHashCode()
        {
            return CusNid * 128 + RetailerListTypeNid;
        }
        
        public override bool Equals(object obj)
        {
            // Anything that is not a RetailerList becomes null and compares unequal to this
            // instance.
            var right = obj as RetailerList;
            return this.Equals(right);
        }

        public bool Equals(RetailerList other)
        {
            return Equals(this, other);
        }

        /// <summary>
        /// Two nulls are equal and one null is not; otherwise every setting is compared, then
        /// sections pairwise in order with RetailerListSection.Equals, null entries included.
        /// </summary>
        public static bool Equals(RetailerList left, RetailerList right)
        {
            if (left == null && right == null)
            {
                return true;
            }

            // True when exactly one side is null.
            if (left == null ^ right == null)
            {
                return false;
            }

            if (left.CusNid != right.CusNid)
            {
                return false;
            }

            if (left.RetailerListTypeNid != right.RetailerListTypeNid)
            {
                return false;
            }

            if (left.EraseWhenPostingToSQL != right.EraseWhenPostingToSQL)
            {
                return false;
            }

            if (left.DisplaySequence != right.DisplaySequence)
            {
                return false;
            }

            if (left.IsAlphabetical != right.IsAlphabetical)
            {
                return false;
            }

            if (left.IsAutomatic != right.IsAutomatic)
            {
                return false;
            }

            if (left.UsesRetailerPacks!= right.UsesRetailerPacks)
            {
                return false;
            }

            if (left.Description != right.Description)
            {
                return false;
            }

            if (left.SectionBy != right.SectionBy)
            {
                return false;
            }

            if (left.ItemSelection != right.ItemSelection)
            {
                return false;
            }

            if (left.PlacementType != right.PlacementType)
            {
                return false;
            }

            if (left.AisleOrRegisterNumber.GetValueOrDefault() != right.AisleOrRegisterNumber.GetValueOrDefault() || left.AisleOrRegisterNumber.HasValue != right.AisleOrRegisterNumber.HasValue)
            {
                return false;
            }

            // The count includes null entries, so the same sections with a different number of
            // nulls are unequal.
            if (left.Sections.Count != right.Sections.Count)
            {
                return false;
            }

            for(int i = 0; i < left.Sections.Count; ++i)
            {
                var leftSection = left.Sections[i];
                var rightSection = right.Sections[i];
                bool sectionsEqual = RetailerListSection.Equals(leftSection, rightSection);
                if (!sectionsEqual)
                {
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Builds a new key from the current values; later changes to this list don't alter it.
        /// </summary>
        public PrimaryKey GetPrimaryKey()
        {
            return new PrimaryKey
            {
                CusNid = this.CusNid, 
                RetailerListTypeNid = this.RetailerListTypeNid
            };
        }

        /// <summary>
        /// Identifies a list by customer and list type; two keys are equal when both numbers match.
        /// </summary>
        public class PrimaryKey : IEquatable<PrimaryKey>
        {
            public int CusNid
            {
                get;
                set;
            }
            public int RetailerListTypeNid
            {
                get;
                set;
            }

            /// <summary>
            /// Hashing on the type nid alone stays consistent with Equals; keys differing only in
            /// CusNid share a hash.
            /// </summary>
            public override int GetHashCode()
            {
                return RetailerListTypeNid;
            }

            public override bool Equals(object obj)
            {
                var right = obj as PrimaryKey;
                return Equals(right);
            }

            public bool Equals(PrimaryKey other)
            {
                if (other == null)
                {
                    return false;
                }

                if (CusNid != other.CusNid)
                {
                    return false;
                }

                if (RetailerListTypeNid != other.RetailerListTypeNid)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Gives text for Beer, NonAlcoholic and Wine and null for any other selection, which
        /// GetLocationDescription treats as no selection text.
        /// </summary>
        private static string GetItemSelectionDescription(eRetailerListItemSelection itemSelection)
        {
            switch (itemSelection)
            {
                case eRetailerListItemSelection.Beer:
                    return eoLocale.GetText("beer");
                case eRetailerListItemSelection.NonAlcoholic:
                    return eoLocale.GetText("non-alc", "Non alcoholic items");
                case eRetailerListItemSelection.Wine:
                    return eoLocale.GetText("wine");
                default:
                    return null;
            }
        }

        /// <summary>
        /// First joins selection text and locationType: without selection text it is locationType,
        /// or eoLocale's text for "items" when that is null too; with both it is "{0} {1}"; with
        /// only the selection it is that text. Aisle and register placements then wrap it with
        /// their number, other placements use it as is, and ToLower lower-cases the whole with the
        /// current culture.
        /// </summary>
        public static string GetLocationDescription(RetailerList retailerList, string locationType)
        {
            if (retailerList == null)
            {
                throw new ArgumentNullException("retailerList");
            }

            string itemSelectionDescription = GetItemSelectionDescription(retailerList.ItemSelection);

            string itemSelectionAndLocationType = itemSelectionDescription == null
                ? (locationType ?? eoLocale.GetText("items"))
                : (locationType == null ? itemSelectionDescription : eoLocale.Format("{0} {1}", itemSelectionDescription, locationType));

            string placementDescription;

            switch (retailerList.PlacementType)
            {
                case eRetailPlacementType.IsAisle:
                    placementDescription = eoLocale.Format("{0} on aisle {1}", itemSelectionAndLocationType, retailerList.AisleOrRegisterNumber);
                    break;

                case eRetailPlacementType.IsRegister:
                    placementDescription = eoLocale.Format("{0} at register {1}", itemSelectionAndLocationType, retailerList.AisleOrRegisterNumber);
                    break;
                
                default:
                    placementDescription = itemSelectionAndLocationType;
                    break;
            }

            return placementDescription.ToLower();
        }

        #endregion
    }
}
