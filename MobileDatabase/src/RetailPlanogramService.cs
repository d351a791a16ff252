/*
 * Applies a retail planogram to a customer's retailer lists and offers static queries that compare
 * planogram locations with those lists. Reset records who reset the planogram and when. Then, for
 * each location, it finds or creates the retailer list of the same type, adds missing items,
 * removes extra ones, copies display sequence and par, and sorts the sections. The customer
 * planogram and retailer info are written to the upload through the MobileCache given to the
 * constructor, and the retailer info is written once, after all locations are done.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using sollevik;
using MobileDatabase.Download;

namespace MobileDatabase {
    public class RetailPlanogramService {
        readonly MobileCache _cache;

        public RetailPlanogramService(MobileCache cache) {
            // Reset and its helpers reach both download and upload data through this cache.
            if (cache == null) throw new ArgumentNullException("cache");
            _cache = cache;
        }

        /// <summary>
        /// Resets the given RetailPlanogram, adding or removing items as necessary to conform to the planogram layout. Updates the given retailerInfo
        /// to reflect any changes made.
        /// </summary>
        public void Reset(RetailPlanogram planogram, CustomerRetailPlanogram customerPlanogram, RetailerInfo retailerInfo) {
            // The planogram record is stamped and saved before any list is changed.
            customerPlanogram.ResetByEmpNid = SharedCache.LoggedInEmpNid;
            customerPlanogram.ActualResetDate = ShortDate.Today;
            _cache.MobileUpload.AddOrReplaceCustomerRetailPlanogram(customerPlanogram);

            foreach (var planogramLocation in planogram.RetailPlanogramLocations) {
                UpdateRetailerList(planogramLocation, customerPlanogram, retailerInfo);
            }

            _cache.MobileUpload.AddOrReplaceRetailerInfo(retailerInfo);
        }

        private void UpdateRetailerList(RetailPlanogramLocation planogramLocation, CustomerRetailPlanogram customerPlanogram, RetailerInfo retailerInfo) {
            // Matches on list type nid only, taking the first list when several share that type.
            var retailerList = GetMatchingRetailerListOrNull(retailerInfo.ActiveRetailerLists, planogramLocation.RetailerListTypeNid);

            // Create a new retailer list to match the one required by the planogram location, if none yet exists
            if (retailerList == null) {
                var rlt = _cache.MobileDownload.RetailerListType(planogramLocation.RetailerListTypeNid);
                retailerList = new RetailerList {
                    CusNid = customerPlanogram.CusNid,
                    RetailerListTypeNid = planogramLocation.RetailerListTypeNid,
                    DisplaySequence = planogramLocation.DisplaySequence,
                    ItemSelection = eRetailerListItemSelection.Spotted,
                    SectionBy = eRetailerListSectionBy.GRavityFlow,
                    PlacementType = eRetailPlacementType.Cold,
                    AisleOrRegisterNumber = null,
                    IsAlphabetical = false,
                    IsAutomatic = false,
                    UsesRetailerPacks = false,
                    EraseWhenPostingToSQL = false,
                };
                // The description is built from the new list and the retailer list type's name, so
                // RetailerListType must return a record for this nid.
                retailerList.Description = RetailerList.GetLocationDescription(retailerList, rlt.RecName);

                retailerInfo.AddRetailerLists(retailerList);
            }

            // Add the new items from the planogram to the retailer list
            var addedItemRecords = GetAddedItems(planogramLocation, retailerList).Select(planogramItem => _cache.MobileDownload.ItemRecord(planogramItem.ItemNid)).ToArray();
            sollevik.RetailerListSection[] affectedSections;
            ListsAndLocationsService.AddItemsToRetailerList(_cache, retailerList, addedItemRecords, false, out affectedSections);

            // Remove deleted items from the retailer list
            var deletedItems = GetDeletedItems(planogramLocation, retailerList).ToArray();
            foreach (var item in deletedItems) {
                // Now remove the retailer list items from their retailer list
                ListsAndLocationsService.RemoveItemFromListOrLocation(retailerList, item.ItemNid);
            }

            // Reset the retailer list items to match the planogram item details
            UpdateRetailerListItems(retailerList, planogramLocation);

            // Reorder the items to be sorted by display sequence
            SortRetailerListItems(retailerList);
        }

        private void UpdateRetailerListItems(RetailerList retailerList, RetailPlanogramLocation planogramLocation) {
            // ToDictionary throws if two list items share an ItemNid. The indexer below throws for
            // any planogram item not in the list, so it relies on the add step in
            // UpdateRetailerList having run first.
            var retailerListItems = retailerList.AllItems.ToDictionary(item => item.ItemNid);

            foreach (var planogramItem in planogramLocation.RetailPlanogramItems) {
                var displaySequence = planogramItem.DisplaySequence;
                var retailerListItem = retailerListItems[planogramItem.ItemNid];
                retailerListItem.DisplaySequence = displaySequence;
                // A null planogram par clears the list item's par instead of leaving the old
                // value.
                retailerListItem.LocationPar = planogramItem.Par == null ? (Decimal2?)null : (Decimal2)planogramItem.Par;
            }
        }

        private void SortRetailerListItems(RetailerList retailerList) {
            // Each section is sorted by ascending DisplaySequence. List.Sort is not stable, so
            // items with equal sequences may change order.
            foreach (var section in retailerList.SectionsExcludingGravityPoint) {
                section.Items.Sort((left, right) => left.DisplaySequence.CompareTo(right.DisplaySequence));
            }
        }

        /// <summary>
        /// Lazily flattens the added items of every location; a location with no list of its type
        /// contributes all of its items.
        /// </summary>
        public static IEnumerable<RetailPlanogramItem> GetAddedItems(RetailPlanogram planogram, IEnumerable<RetailerList> retailerLists) {
            var addItems = from planogramLocation in planogram.RetailPlanogramLocations
                           let retailerList = GetMatchingRetailerListOrNull(retailerLists, planogramLocation.RetailerListTypeNid)
                           from planogramItem in GetAddedItems(planogramLocation, retailerList)
                           select planogramItem;

            return addItems;
        }

        public static IEnumerable<RetailPlanogramItem> GetAddedItems(RetailPlanogramLocation planogramLocation, RetailerList retailerList) {
            // With no matching list, every item in the location counts as added.
            if (retailerList == null)
                return planogramLocation.RetailPlanogramItems;

            // given the planogram location (the one we want to convert into), compare the items to the retailer list
            // items that got passed in and figure out which ones do not exist in the retailer list.

            sollevik.HashSet<int> existingItemNids = retailerList.AllItems.ToHashSet(listItem => listItem.ItemNid);
            // The set of existing nids is taken now, but the filter over planogram items runs only
            // when the result is enumerated.
            var addedItems = planogramLocation.RetailPlanogramItems.Where(item => !existingItemNids.Contains(item.ItemNid));

            return addedItems;
        }

        /// <summary>
        /// Lazily collects, across all locations, the list items whose nid is not among that
        /// location's planogram items.
        /// </summary>
        public static IEnumerable<RetailerListItem> GetDeletedItems(RetailPlanogram planogram, IEnumerable<RetailerList> retailerLists) {
            var deletedItems = from planogramLocation in planogram.RetailPlanogramLocations
                               let retailerList = GetMatchingRetailerListOrNull(retailerLists, planogramLocation.RetailerListTypeNid)
                               from deletedItem in GetDeletedItems(planogramLocation, retailerList)
                               select deletedItem;

            return deletedItems;
        }

        public static IEnumerable<RetailerListItem> GetDeletedItems(RetailPlanogramLocation planogramLocation, RetailerList retailerList) {
            if (planogramLocation == null) throw new ArgumentNullException("planogramLocation");
            // With no list there is nothing to delete, unlike GetAddedItems, which returns every
            // item in that case.
            if (retailerList == null) return Enumerable.Empty<RetailerListItem>();

            var planogramItemNids = planogramLocation.RetailPlanogramItems.ToHashSet(item => item.ItemNid);
            // Unlike the hash set above, this query reads retailerList.AllItems only when it is
            // enumerated.
            var deletedItems = from listItem in retailerList.AllItems
                               where !planogramItemNids.Contains(listItem.ItemNid)
                               select listItem;

            return deletedItems;
        }

        public static RetailPlanogramLocation GetMatchingPlanogramLocationOrNull(List<RetailPlanogramLocation> planogramLocations, RetailerList retailerList) {
            if (planogramLocations == null) throw new ArgumentNullException("planogramLocations");
            if (retailerList == null) throw new ArgumentNullException("retailerList");

            // Get the location that's relevant to the supplied list
            var planogramLocation = planogramLocations.FirstOrDefault(loc => loc.RetailerListTypeNid == retailerList.RetailerListTypeNid);
            
            return planogramLocation;
        }

        public static RetailerList GetMatchingRetailerListOrNull(IEnumerable<RetailerList> retailerLists, int retailerListTypeNid) {
            // Returns null when no list matches; a null retailerLists throws from FirstOrDefault.
            var retailerList = retailerLists.FirstOrDefault(x => x.RetailerListTypeNid == retailerListTypeNid);
            return retailerList;
        }
    }
}
