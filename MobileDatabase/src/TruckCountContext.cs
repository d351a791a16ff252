/*
 * Builds a stock count for one truck and employee from the truck's expected stock levels, turning
 * each level's alt-pack family quantity into quantities per component item. The constructor loads
 * the levels through TruckLevels, creates an empty TruckCount, works out item and quantity pairs
 * from the levels, can add those pairs as count lines, and then calls EndConstructor. The count is
 * written to an upload only if it has at least one line.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using sollevik;
using sollevik.PricingLogic;

namespace MobileDatabase
{
    public class TruckCountContext
    {
        /// <summary>
        /// Passes a filter that accepts every item transfer and sets ignoreLOT to false, so pushed
        /// LOT quantities are never added to the expected amounts.
        /// </summary>
        public TruckCountContext(
            MobileCache mobileCache, 
            OrderCalculatorCache orderCalculatorCache,
            int currentEmpNid, 
            int currentTruckNid,
            bool prePopulateTruckCountWithExpectedQtys) :
            this(mobileCache, orderCalculatorCache, currentEmpNid, currentTruckNid, prePopulateTruckCountWithExpectedQtys,
                    delegate(ItemTransfer x) { return true; }, false) // Don't filter anything
        {
        }

        public TruckCountContext(
            MobileCache mobileCache,
            OrderCalculatorCache orderCalculatorCache,
            int currentEmpNid,
            int currentTruckNid,
            bool prePopulateTruckCountWithExpectedQtys,
            Func<ItemTransfer,bool> itemTransferFilter,
            bool ignoreLOT)
        {
            TruckLevels = new TruckLevels(mobileCache, orderCalculatorCache, itemTransferFilter);

            TruckLevels.eFilter filter = TruckLevels.eFilter.AllWithExpectedLevels;
            // With ignoreLOT the level filter also takes in LOT levels, and
            // GetComponentQtysForTruckLevel then adds each level's Pushed_LOT to its expected
            // quantity.
            if (ignoreLOT) { filter = TruckLevels.eFilter.AllWithExpectedLevelsOrLOT; }
            Levels = TruckLevels.GetLevels(filter, TruckLevels.eSort.ItemRecName);

            TruckCount = new TruckCount(orderCalculatorCache)
            {
                EnteredByNid = currentEmpNid,
                EnteredDateTime = DateTime.Now,
                TrkNid = currentTruckNid
            };

            ItemsAndQuantities = GetItemAndQuantitiesFromLevels(mobileCache, Levels, ignoreLOT);

            if (prePopulateTruckCountWithExpectedQtys) 
            {
                // Each pre-filled line is built with 0 and the component's expected quantity, so
                // the count starts out matching what the truck should hold.
                var truckCountLines = ItemsAndQuantities.Select(iq => new TruckCountLine(mobileCache, iq.ItemNid, 0, iq.Qty));
                foreach (var tcl in truckCountLines)
                {
                    TruckCount.AddLine(tcl);
                }
            } 

            // Runs after any pre-filled lines are added, and runs whether or not pre-filling
            // happened.
            TruckCount.EndConstructor(true);
        }

        private static List<ItemNidQtyPair> GetItemAndQuantitiesFromLevels(MobileCache mobileCache, TruckLevels.Level[] levels, bool ignoreLOT)
        {
            var retList = new List<ItemNidQtyPair>();
            foreach(var level in levels)
            {
                var itemQtys = GetComponentQtysForTruckLevel(mobileCache, ignoreLOT, level);
                retList.AddRange(itemQtys);
            }
            return retList;
        }

        /// <summary>
        /// Maps every component of the level's alt-pack family to the size of one of its packs,
        /// expressed as a double case quantity, and keeps the map sorted by that size. The level's
        /// expected total is then split across those components. Components whose NbrPrimaryPacks
        /// is above 1 are skipped.
        /// </summary>
        public static List<ItemNidQtyPair> GetComponentQtysForTruckLevel(MobileCache mobileCache, bool ignoreLOT, TruckLevels.Level level)
        {
            // Loop through the level's AltPackFamilyItems, getting the components item records, 
            // inserting each into the <double, itemNid> sorted list as:
            // { (AltPackCasecount * 2^c.AltPackIsFractionOfPrimaryPack), c.ItemNid }
            var altPackFamilyComponents = new SortedList();
            foreach(int item in level.AltPackFamilyItems)
            {
                foreach(int componentNid in mobileCache.MobileDownload.GetAltPackNids(item))
                {
                    var componentItemRec = mobileCache.MobileDownload.ItemRecord(componentNid);
                    if(componentItemRec.NbrPrimaryPacks <= 1)
                    {
                        var caseCount = componentItemRec.AltPackCasecount;
                        var twoToTheCount = componentItemRec.AltPackIsFractionOfPrimaryPack;
                        var caseConv = new AltPackConversion(caseCount, twoToTheCount);
                        var caseQty = new CaseQty(1, caseConv);
                        // SortedList.Add throws on a key it already holds, so when two components
                        // have the same pack size, the first one found keeps the key and the
                        // others are dropped.
                        if(!altPackFamilyComponents.Contains(caseQty.Double))
                        {
                            altPackFamilyComponents.Add(caseQty.Double, componentNid);
                        }
                    }
                }
            }

            // Calculate the aggregate quantities required to fulfill parent AltPackFamily's quantities
            // NOTE: this can yield a different decomposition than the expected part and coll LOT numbers, 
            // but it gives correct total quantities for all items.
            CaseQty remainingItemsQty = level.Exp;
            // For example, an expected quantity of 3 cases plus 1 pushed LOT case is split as a
            // total of 4 cases.
            if (ignoreLOT) remainingItemsQty += level.Pushed_LOT;
            var itemQtyPairs = OneStopDelivery.CalculateComponentQuantities(altPackFamilyComponents, remainingItemsQty.Double);

            return itemQtyPairs;
        }

        public TruckCount TruckCount { get; private set; }
        public TruckLevels TruckLevels { get; private set; }
        public TruckLevels.Level[] Levels { get; private set; }
        public List<ItemNidQtyPair> ItemsAndQuantities { get; private set; }

        public void SaveTruckCountToUploadIfNotEmpty(MobileUpload upload)
        {
            // An empty count is never passed to AddOrReplaceTruckCount, so any count already in
            // the upload stays in place.
            if (TruckCount.Lines.Any())
            {
                upload.AddOrReplaceTruckCount(TruckCount);
            }
        }
    }
}
