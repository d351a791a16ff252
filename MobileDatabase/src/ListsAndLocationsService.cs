/*
 * Builds and maintains a customer's retailer lists and locations from the downloaded data plus any
 * uploaded changes, and decides which items may go on them. GetRetailerInfoCore merges the
 * download with upload deltas, and the public GetRetailerInfo overload then refreshes automatic
 * lists from office items. The add methods group candidate items into sections by the list's
 * SectionBy key and skip alt-pack families already on the list. The validity checks layer on each
 * other: item, then customer warehouse set, then item selection, then sell status for list types,
 * then section key. Several paths set cache.OrderCalculatorCache.CusNid before calling
 * Order.GetSellStatus or IsCanSellItem, which read that shared state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MobileDatabase.Download;
using sollevik;
using sollevik.PricingLogic;

namespace MobileDatabase
{
	public static class ListsAndLocationsService
	{
		public static IEnumerable<RetailerListType> GetRetailerListTypes(MobileCache cache)
		{
			// Sorted by DisplaySequence, so callers that take the first match get the lowest
			// sequence.
			return from x in cache.MobileDownload.AllRetailerListTypes orderby x.DisplaySequence select x;
		}

		public static IEnumerable<RetailerListType> GetUnusedTypesForCustomer(MobileCache cache, RetailerInfo customerInfo, bool includeInactiveListsOrLocations)
		{
			if (customerInfo == null)
			{
				throw new ArgumentNullException("customerInfo");
			}
			IEnumerable<RetailerListType> retailerListTypes = ListsAndLocationsService.GetRetailerListTypes(cache);
			// By default the types of erased lists also count as used; passing true counts only
			// active lists, so an erased list's type becomes available again.
			IEnumerable<RetailerList> second = customerInfo.ActiveAndErasedRetailerLists;
			if (includeInactiveListsOrLocations)
			{
				second = customerInfo.ActiveRetailerLists;
			}
			// Collects the type nids already taken; any type whose RecNid is in this set is left
			// out of the result.
			sollevik.HashSet<int> usedRetailerListTypeNids = second.ToHashSet((RetailerList list) => list.RetailerListTypeNid);
			return from listType in retailerListTypes
			where !usedRetailerListTypeNids.Contains(listType.RecNid)
			select listType;
		}

		public static RetailerInfo GetRetailerInfo(MobileCache cache, int cusNid)
		{
			bool flag;
			return ListsAndLocationsService.GetRetailerInfoCore(cache, cusNid, out flag);
		}

		public static RetailerInfo GetRetailerInfo(MobileCache cache, int cusNid, ItemRecord[] officeListItems)
		{
			bool flag;
			RetailerInfo retailerInfoCore = ListsAndLocationsService.GetRetailerInfoCore(cache, cusNid, out flag);
			// Automatic lists are refreshed only when no upload delta was applied, so lists
			// changed on the device are left as uploaded. removeOtherItems is true here, so items
			// no longer among the valid office items are pruned.
			if (!flag)
			{
				foreach (RetailerList automaticList in from listOrLocation in retailerInfoCore.ActiveAndErasedRetailerLists
				where listOrLocation.IsAutomatic
				select listOrLocation)
				{
					bool removeOtherItems = true;
					ListsAndLocationsService.AutomateRetailerListIfNeeded(cache, automaticList, officeListItems, removeOtherItems);
				}
			}
			return retailerInfoCore;
		}

		public static RetailerInfo GetRetailerInfoCore(MobileCache cache, int cusNid, out bool appliedAnyDeltaFromUploads)
		{
			appliedAnyDeltaFromUploads = false;
			RetailerInfo retailerInfo = cache.MobileDownload.Customer(cusNid).GetRetailerInfo();
			// Every upload record for this customer is applied in the order AllMobileUploads
			// yields them, so later uploads are applied on top of earlier ones.
			foreach (RetailerInfo item in from mobileUpload in cache.AllMobileUploads
			from x in mobileUpload.RetailerInfos
			where x.CusNid == cusNid
			select x)
			{
				retailerInfo.ModifyWith(item);
				appliedAnyDeltaFromUploads = true;
			}
			// Replaces each list with a clone from GetCloneWithoutDuplicatedItems, given the
			// cache's alt-pack family lookup, so later family checks see one entry per family.
			retailerInfo.ActiveAndErasedRetailerLists = (from x in retailerInfo.ActiveAndErasedRetailerLists
			select x.GetCloneWithoutDuplicatedItems(cache.GetAltPackFamilyNid)).ToArray<RetailerList>();
			return retailerInfo;
		}

		public static RetailerList CreateCountableOfficeListLocation(MobileCache cache, RetailerInfo retailerInfo, ItemRecord[] officeListItems, bool useErasedLocationTypes)
		{
			// Only non-backstock location types that this customer is not already using qualify.
			// Order from GetRetailerListTypes is kept, so array[0] is the one with the lowest
			// DisplaySequence. With no such type, null is returned and nothing is added.
			RetailerListType[] array = (from locationType in ListsAndLocationsService.GetUnusedTypesForCustomer(cache, retailerInfo, useErasedLocationTypes)
			where !locationType.IsBackstock && locationType.IsLocation
			select locationType).ToArray<RetailerListType>();
			if (!array.Any<RetailerListType>())
			{
				return null;
			}
			RetailerListType retailerListType = array[0];
			RetailerList retailerList = new RetailerList
			{
				CusNid = retailerInfo.CusNid,
				Description = eoLocale.GetText("Office List"),
				PlacementType = eRetailPlacementType.IsRegister,
				AisleOrRegisterNumber = null,
				RetailerListTypeNid = retailerListType.RecNid,
				EraseWhenPostingToSQL = false,
				DisplaySequence = retailerInfo.ActiveAndErasedRetailerLists.Count<RetailerList>(),
				IsAlphabetical = true,
				IsAutomatic = true,
				ItemSelection = eRetailerListItemSelection.AllItems,
				SectionBy = eRetailerListSectionBy.NoSections
			};
			// The new list starts with no items, so there is nothing to prune.
			bool removeOtherItems = false;
			ListsAndLocationsService.AutomateRetailerListIfNeeded(cache, retailerList, officeListItems, removeOtherItems);
			retailerInfo.AddRetailerLists(new RetailerList[]
			{
				retailerList
			});
			return retailerList;
		}

		public static void AutomateRetailerListIfNeeded(MobileCache cache, RetailerList retailerList, IEnumerable<ItemRecord> officeListItems, bool removeOtherItems)
		{
			// Only lists flagged IsAutomatic are filled from the office items; others are left
			// untouched.
			if (!retailerList.IsAutomatic)
			{
				return;
			}
			ItemRecord[] array = (from item in officeListItems
			where ListsAndLocationsService.IsValidItemForRetailerList(cache, retailerList, item)
			select item).ToArray<ItemRecord>();
			RetailerListSection[] array2;
			// AddItemsToRetailerList skips families already on the list, so repeated calls do not
			// duplicate items.
			ListsAndLocationsService.AddItemsToRetailerList(cache, retailerList, array, false, out array2);
			if (removeOtherItems)
			{
				// Pruning is keyed on ItemNid, not family, so a list item whose exact ItemNid is
				// not among the filtered office items is removed even if another pack of its
				// family is.
				sollevik.HashSet<int> itemNidsThatLegitimatelyCanBeOnList = array.ToHashSet((ItemRecord item) => item.ItemNid);
				// Both loops run backwards so that DeleteAndResequence and
				// DeleteSectionAndResequence only shift entries that have already been visited.
				for (int k = retailerList.Sections.Count - 1; k >= 0; k--)
				{
					RetailerListSection retailerListSection = retailerList.Sections[k];
					for (int j = retailerListSection.Items.Count - 1; j >= 0; j--)
					{
						RetailerListItem retailerListItem = retailerListSection.Items[j];
						if (!itemNidsThatLegitimatelyCanBeOnList.Contains(retailerListItem.ItemNid))
						{
							retailerListSection.DeleteAndResequence(j);
						}
					}
					// A section left with no items is dropped, including one that was already
					// empty.
					if (!retailerListSection.Items.Any<RetailerListItem>())
					{
						retailerList.DeleteSectionAndResequence(k);
					}
				}
			}
		}

		public static void AddPurchasedItemsToRetailerList(MobileCache cache, RetailerList retailerList)
		{
			// Items are added in RecName order. When the list is alphabetical,
			// AddItemsToRetailerListSection re-sorts them anyway.
			IOrderedEnumerable<ItemRecord> orderedEnumerable = from x in ListsAndLocationsService.GetPurchasedItemRecordsOnePerAltPack(cache, retailerList)
			orderby x.RecName
			select x;
			RetailerListSection[] array;
			ListsAndLocationsService.AddItemsToRetailerList(cache, retailerList, orderedEnumerable, false, out array);
		}

		private static IEnumerable<ItemRecord> GetPurchasedItemRecordsOnePerAltPack(MobileCache cache, RetailerList retailerList)
		{
			Customer customer = cache.MobileDownload.Customer(retailerList.CusNid);
			ShortDate earliestDateForSalesHistory = cache.GetEarliestDateForSalesHistory(customer);
			IEnumerable<CusItemSale> orderedBy = cache.GetCusItemSalesSortedByOrderedDateCanSellOnly(customer, earliestDateForSalesHistory, eOrderTypeOnMobileDevice.Order);
			// Keeps only sales with a positive ordered or shipped quantity and a positive unit
			// price, so zero-priced lines do not count as purchases.
			IEnumerable<CusItemSale> wasSoldRecently = from cusItemSale in orderedBy
			where cusItemSale.QtyOrdered > 0 || cusItemSale.QtyShipped > 0
			where cusItemSale.UnitPrice > 0m
			select cusItemSale;
			// IsCanSellItem below takes OrderCalculatorCache, so its CusNid is set to the list's
			// customer first. The queries are deferred and only run when the caller enumerates the
			// result.
			cache.OrderCalculatorCache.CusNid = retailerList.CusNid;
			IEnumerable<ItemRecord> itemRecords = from cusItemSale in wasSoldRecently
			select cache.MobileDownload.ItemRecord(cusItemSale.ItemNid) into item
			where item.IsCanSellItem(cache.OrderCalculatorCache, eOrderTypeOnMobileDevice.Order, false)
			select item;
			// Passing a null section accepts any section. Repeated sales of the same item collapse
			// to one result, because GetCandidateItemsToAddToRetailerList returns at most one item
			// per alt-pack family.
			IEnumerable<ItemRecord> candidates = ListsAndLocationsService.GetCandidateItemsToAddToRetailerList(cache, retailerList, null, itemRecords);
			return candidates;
		}

		public static RetailerListItem[] AddItemsToRetailerList(MobileCache cache, RetailerList retailerList, IEnumerable<ItemRecord> products, bool addToTop, out RetailerListSection[] newlyAddedSections)
		{
			// Built once from the items already on the list and not updated in this method, so it
			// only excludes families that were there before the call.
			sollevik.HashSet<int> altPackFamilyNidsAlreadyInList = retailerList.AllItems.ToHashSet((RetailerListItem item) => cache.GetAltPackFamilyNid(item.ItemNid));
			products = (from product in products
			where ListsAndLocationsService.IsValidItemForRetailerList(cache, retailerList, product)
			where !altPackFamilyNidsAlreadyInList.Contains(product.AltPackFamilyNid)
			select product).Distinct<ItemRecord>();
			Func<ItemRecord, int> sectionRecNidFunc = ListsAndLocationsService.GetSectionRecNidFunc(retailerList.SectionBy);
			// Groups by the section key. For example, on a Brand list with a brand-5 section,
			// products of brands 5, 5 and 7 form two groups: group 5 joins the existing section,
			// and group 7 gets a new section that is reported through newlyAddedSections.
			IEnumerable<IGrouping<int, ItemRecord>> enumerable = from x in products
			group x by sectionRecNidFunc(x);
			List<RetailerListSection> list = new List<RetailerListSection>();
			List<RetailerListItem> list2 = new List<RetailerListItem>();
			foreach (IGrouping<int, ItemRecord> grouping in enumerable)
			{
				int key = grouping.Key;
				RetailerListSection retailerListSection = ListsAndLocationsService.GetSectionThatCanContainItem(retailerList, null, key);
				if (retailerListSection == null)
				{
					retailerListSection = retailerList.AddSectionAndResequence(key);
					list.Add(retailerListSection);
				}
				IEnumerable<int> itemNidsToAdd = from itemRecord in grouping
				select itemRecord.ItemNid;
				RetailerListItem[] collection = ListsAndLocationsService.AddItemsToRetailerListSection(cache, retailerList, retailerListSection, itemNidsToAdd, addToTop);
				list2.AddRange(collection);
			}
			newlyAddedSections = list.ToArray();
			return list2.ToArray();
		}

		public static RetailerListItem[] AddItemsToRetailerListSection(MobileCache cache, RetailerList list, RetailerListSection section, IEnumerable<int> itemNidsToAdd, bool addToTop)
		{
			// New items go at index 0 or after the last item. On an alphabetical list
			// EnforceAlphabeticOrder then sets the final order, whatever the index.
			int insertAtIndex = addToTop ? 0 : section.Items.Count;
			RetailerListItem[] newItems = (from itemNid in itemNidsToAdd
			select new RetailerListItem
			{
				ItemNid = itemNid
			}).ToArray<RetailerListItem>();
			section.AddAndResequence(insertAtIndex, newItems);
			if (list.IsAlphabetical)
			{
				section.EnforceAlphabeticOrder(new Func<int, string>(cache.GetItemRecName));
			}
			return newItems;
		}

		public static IEnumerable<RetailerListItem> AddOrderedItemsToRetailerList(MobileCache cache, int? itemNidToAddAfter, RetailerList retailerList, RetailerListSection defaultSection, params int[] itemNidsToAdd)
		{
			// As in AddItemsToRetailerList, this set reflects only the items on the list before
			// the call; items added by this call are not added to it.
			sollevik.HashSet<int> altPackFamilyNidsAlreadyInList = retailerList.AllItems.ToHashSet((RetailerListItem item) => cache.GetAltPackFamilyNid(item.ItemNid));
			sollevik.HashSet<int> itemNidsToAddAfter = new sollevik.HashSet<int>();
			if (itemNidToAddAfter.HasValue)
			{
				itemNidsToAddAfter.Add(itemNidToAddAfter.Value);
			}
			Func<ItemRecord, int> sectionRecNidFunc = ListsAndLocationsService.GetSectionRecNidFunc(retailerList.SectionBy);
			// This is an iterator, so nothing is added until the result is enumerated.
			// AddOrReplaceRetailerLists runs only once enumeration reaches the end, so a caller
			// that stops early never stores the list in the cache.
			foreach (int itemNid in itemNidsToAdd)
			{
				ItemRecord itemRecord = cache.MobileDownload.ItemRecord(itemNid);
				bool alreadyInList = altPackFamilyNidsAlreadyInList.Contains(itemRecord.AltPackFamilyNid);
				if (!alreadyInList)
				{
					int sectionRecNid = sectionRecNidFunc(itemRecord);
					RetailerListSection retailerListSection = ListsAndLocationsService.GetSectionThatCanContainItem(retailerList, defaultSection, sectionRecNid);
					if (retailerListSection == null)
					{
						retailerListSection = retailerList.AddSectionAndResequence(sectionRecNid);
					}
					// Each added item nid joins itemNidsToAddAfter, so later calls receive the
					// anchor item and every item added so far.
					RetailerListItem newItem = retailerListSection.AddAndResequence(itemNidsToAddAfter, itemNid);
					itemNidsToAddAfter.Add(itemNid);
					yield return newItem;
				}
			}
			cache.AddOrReplaceRetailerLists(new RetailerList[]
			{
				retailerList
			});
		}

		private static RetailerListSection GetSectionThatCanContainItem(RetailerList retailerList, RetailerListSection defaultSection, int sectionRecNid)
		{
			// The caller's defaultSection wins when its key matches. Otherwise the first section
			// with that key is used, or null when there is none, which the callers handle by
			// adding a new section.
			if (defaultSection != null && defaultSection.SectionRecNid == sectionRecNid)
			{
				return defaultSection;
			}
			return retailerList.Sections.FirstOrDefault((RetailerListSection x) => x.SectionRecNid == sectionRecNid);
		}

		private static Func<ItemRecord, int> GetSectionRecNidFunc(eRetailerListSectionBy sectionBy)
		{
			switch (sectionBy)
			{
			case eRetailerListSectionBy.Manual:
				return (ItemRecord item) => 0;
			case eRetailerListSectionBy.Brand:
				return (ItemRecord item) => item.BrandNid;
			case eRetailerListSectionBy.Country:
				return (ItemRecord item) => item.CountryNid;
			case eRetailerListSectionBy.Package:
				return (ItemRecord item) => item.PackageNid;
			case eRetailerListSectionBy.Category:
				return (ItemRecord item) => item.CategoryNid;
			case eRetailerListSectionBy.NoSections:
				return (ItemRecord item) => 0;
			default:
				return (ItemRecord item) => 0;
			}
		}

		public static IEnumerable<ItemRecord> GetCandidateItemsForCustomer(MobileCache cache, int cusNid)
		{
			sollevik.HashSet<int> handledAltPackFamilyNids = new sollevik.HashSet<int>();
			foreach (ItemRecord item in cache.MobileDownload.AllItemRecords)
			{
				// The family is marked only after an item passes IsValidItemForCustomer, so a
				// failing pack does not block a later pack of the same family; only the first
				// passing pack of each family is returned.
				bool alreadyHaveThisAltPackFamily = handledAltPackFamilyNids.Contains(item.AltPackFamilyNid);
				if (!alreadyHaveThisAltPackFamily)
				{
					bool isOkForSomeRetailerList = ListsAndLocationsService.IsValidItemForCustomer(cache, cusNid, item);
					if (isOkForSomeRetailerList)
					{
						handledAltPackFamilyNids.Add(item.AltPackFamilyNid);
						yield return item;
					}
				}
			}
		}

		public static IEnumerable<ItemRecord> GetCandidateItemsToAddToRetailerList(MobileCache cache, RetailerList retailerList, RetailerListSection section, IEnumerable<ItemRecord> itemsToConsider)
		{
			// Seeded with the families already on the list, so those families are never offered
			// again.
			sollevik.HashSet<int> handledAltPackFamilyNids = retailerList.AllItems.ToHashSet((RetailerListItem listItem) => cache.GetAltPackFamilyNid(listItem.ItemNid));
			// Set when enumeration starts, because GetSellStatus and IsValidItemForRetailerList
			// read the customer from this shared OrderCalculatorCache.
			cache.OrderCalculatorCache.CusNid = retailerList.CusNid;
			Customer customer = cache.MobileDownload.Customer(retailerList.CusNid);
			// A null itemsToConsider means every downloaded item is considered.
			itemsToConsider = itemsToConsider ?? cache.MobileDownload.AllItemRecords;
			foreach (ItemRecord item in itemsToConsider)
			{
				bool alreadyHaveThisAltPackFamily = handledAltPackFamilyNids.Contains(item.AltPackFamilyNid);
				if (alreadyHaveThisAltPackFamily || !ListsAndLocationsService.IsValidItemForRetailerListSection(cache, retailerList, section, item))
				{
					continue;
				}
				AuthorizedItemStatus sellStatus = Order.GetSellStatus(cache.OrderCalculatorCache, item.ItemNid, true);
				if (sellStatus != AuthorizedItemStatus.OK)
				{
					continue;
				}
				bool employeeCanSell = cache.EmployeeCanSell(customer, item, eOrderTypeOnMobileDevice.Order);
				if (!employeeCanSell)
				{
					continue;
				}
				bool employeeShouldSell = cache.EmployeeShouldSell(customer, item);
				if (!employeeShouldSell)
				{
					continue;
				}
				// The family is recorded only after every check has passed, so one rejected pack
				// does not hide a later valid pack of the same family.
				handledAltPackFamilyNids.Add(item.AltPackFamilyNid);
				yield return item;
			}
		}

		public static bool IsValidItem(ItemRecord item)
		{
			return item.IsNormalSellableItem;
		}

		public static bool IsValidItemForCustomer(MobileCache cache, int cusNid, ItemRecord item)
		{
			return ListsAndLocationsService.IsValidItem(item) && ListsAndLocationsService.PassesWarehouseSellableSetFilter(cache, cusNid, item);
		}

		private static bool PassesWarehouseSellableSetFilter(MobileCache cache, int cusNid, ItemRecord item)
		{
			Customer customer = cache.MobileDownload.Customer(cusNid);
			Warehouse warehouse = cache.MobileDownload.Warehouse(customer.WhseNid);
			// A warehouse with no product set, or with set nid 0, places no restriction. Otherwise
			// the item's alt-pack family must be in that set.
			int? sellableItemsProductSetNid = warehouse.SellableItemsProductSetNid;
			if (!sellableItemsProductSetNid.HasValue)
			{
				return true;
			}
			sellableItemsProductSetNid = warehouse.SellableItemsProductSetNid;
			if (sellableItemsProductSetNid.Value == 0)
			{
				return true;
			}
			ProductSet productSet = cache.MobileDownload.ProductSet(warehouse.SellableItemsProductSetNid.Value);
			return productSet.AltPackFamilyNidSet.Contains(item.AltPackFamilyNid);
		}

		public static bool IsValidItemForRetailerList(MobileCache cache, RetailerList retailerList, ItemRecord item)
		{
			if (!ListsAndLocationsService.IsValidItemForCustomer(cache, retailerList.CusNid, item))
			{
				return false;
			}
			if (!ListsAndLocationsService.IsValidItemForItemSelection(cache, retailerList, item))
			{
				return false;
			}
			RetailerListType retailerListType = cache.MobileDownload.RetailerListType(retailerList.RetailerListTypeNid);
			// The sell-status check applies only to types flagged IsList; locations accept items
			// without it. CusNid is set first because GetSellStatus reads it from the shared
			// cache.
			if (retailerListType.IsList)
			{
				cache.OrderCalculatorCache.CusNid = retailerList.CusNid;
				AuthorizedItemStatus sellStatus = Order.GetSellStatus(cache.OrderCalculatorCache, item.ItemNid, true);
				if (sellStatus != AuthorizedItemStatus.OK)
				{
					return false;
				}
			}
			return true;
		}

		private static bool IsValidItemForItemSelection(MobileCache cache, RetailerList retailerList, ItemRecord item)
		{
			// An ItemSelection value not listed here throws ArgumentException rather than being
			// treated as all items.
			switch (retailerList.ItemSelection)
			{
			case eRetailerListItemSelection.AllItems:
				return true;
			case eRetailerListItemSelection.NonAlcoholic:
				return item.SellCategory == ItemRecord.eSellCategory.IsNonAlcoholic;
			case eRetailerListItemSelection.Beer:
				return item.IsBeerOrCraftBeer;
			case eRetailerListItemSelection.Wine:
				return item.SellCategory == ItemRecord.eSellCategory.IsWine;
			default:
				throw new ArgumentException(retailerList.ItemSelection.ToString());
			}
		}

		public static bool IsValidItemForRetailerListSection(MobileCache cache, RetailerList retailerList, RetailerListSection section, ItemRecord item)
		{
			if (!ListsAndLocationsService.IsValidItemForRetailerList(cache, retailerList, item))
			{
				return false;
			}
			switch (retailerList.SectionBy)
			{
			case eRetailerListSectionBy.Brand:
				return ListsAndLocationsService.ProductIsOkForSection(section, item.BrandNid);
			case eRetailerListSectionBy.Country:
				return ListsAndLocationsService.ProductIsOkForSection(section, item.CountryNid);
			case eRetailerListSectionBy.Package:
				return ListsAndLocationsService.ProductIsOkForSection(section, item.PackageNid);
			case eRetailerListSectionBy.Category:
				return ListsAndLocationsService.ProductIsOkForSection(section, item.CategoryNid);
			case eRetailerListSectionBy.Manual:
			case eRetailerListSectionBy.NoSections:
				return true;
			default:
				throw new ArgumentException(retailerList.SectionBy.ToString());
			}
		}

		private static bool ProductIsOkForSection(RetailerListSection section, int sectionRecNidFromProduct)
		{
			// Key 0 is always rejected. A null section accepts any nonzero key. For example, on a
			// Brand list an item with BrandNid 0 fails, and BrandNid 12 passes for a null section
			// or a section with SectionRecNid 12.
			return sectionRecNidFromProduct != 0 && (section == null || sectionRecNidFromProduct == section.SectionRecNid);
		}

		public static bool RemoveItemFromListOrLocation(RetailerList listOrLocation, int itemNid)
		{
			// Sections are searched in the order SectionsExcludingGravityPoint yields them, and
			// only the first matching item is removed. The result is whatever DeleteAndResequence
			// returns, or false when no section holds the item.
			using (IEnumerator<RetailerListSection> enumerator = listOrLocation.SectionsExcludingGravityPoint.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					RetailerListSection current = enumerator.Current;
					RetailerListItem retailerListItem = current.Items.FirstOrDefault((RetailerListItem listItem) => listItem.ItemNid == itemNid);
					if (retailerListItem != null)
					{
						return current.DeleteAndResequence(retailerListItem);
					}
				}
			}
			return false;
		}
	}
}
