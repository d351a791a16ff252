/*
 * Finds the item ids whose barcodes match a UPC, searching either the lightweight skinny items or
 * the full item records, optionally limited to a given list of item ids. Results are produced
 * lazily, so the search runs only as the caller enumerates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MobileDatabase.Download;
using CommonTypes;
using sollevik;

namespace MobileDatabase
{
    public partial class MobileDownload
    {
        /// <summary>
        /// Skinny items are matched on retail or case UPC only; full records also check extra
        /// barcodes. The else-if chain yields each item at most once, though different items can
        /// yield the same id.
        /// </summary>
        public IEnumerable<int> AllItemNidsForUpc(UPC upc, bool searchSkinnyItems = false, int[] allAvailableItemNids = null)
        {
            if (searchSkinnyItems)
            {
                IEnumerable<Download.SkinnyItem> allSkinnyItems;
                if (allAvailableItemNids == null) 
                    allSkinnyItems = AllSkinnyItems;
                else
                    allSkinnyItems = allAvailableItemNids.Select(i => SkinnyItem(i)).ToArray();
                foreach (Download.SkinnyItem item in allSkinnyItems)
                {
                    if (upc.Equals(item.RetailUPC) || upc.Equals(item.CaseUPC))
                    {
                        yield return item.RecNid;
                    }
                }
            }
            else
            {
                IEnumerable<Download.ItemRecord> allItemRecords;
                if (allAvailableItemNids == null)
                    allItemRecords = AllItemRecords;
                else
                    allItemRecords = allAvailableItemNids.Select(i => ItemRecord(i)).ToArray();
                foreach (Download.ItemRecord item in allItemRecords)
                {
                    if (upc.Equals(new UPC(item.RetailUPC.Value)))
                    {
                        // When the handheld flag is set, a retail match on a wine item yields the
                        // smallest pack in its alternate pack family instead of the item itself.
                        if (item.IsWine && HandheldRecord.WineBottleRetailUPC)
                        {
                            var itemNid = GetSmallestAltPack(item.AltPackFamilyNid).ItemNid;
                            yield return itemNid;
                        }
                        else
                        {
                            yield return item.RecNid;
                        }
                    }
                    else if (upc.Equals(new UPC(item.CaseUPC.Value)))
                    {
                        yield return item.RecNid;
                    }
                    else if (item.Barcodes != null && item.Barcodes.Any(bc => upc.Equals(new UPC(bc))))
                    {
                        yield return item.RecNid;
                    }
                }
            }
        }
    }
}
