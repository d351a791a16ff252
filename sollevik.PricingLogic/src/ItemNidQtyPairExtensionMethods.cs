using System;
using System.Collections.Generic;
using System.Linq;

namespace sollevik.PricingLogic
{
    public static class ItemNidQtyPairExtensionMethods
    {
        // This bit of logic converts the originally ordered CaseQty into components that are readily (though not necessarily) fulfillable by the input distribtuor.
        public static IEnumerable<ItemNidQtyPair> GetItemNidQtyPairs(this CaseQty originalCaseQty, IDatabaseCache databaseCache, int altPackFamilyNid, params int[] preferredItemNids)
        {

            // Work on the magnitude only and restore the sign on each yielded quantity.
            var positiveOrNegative = originalCaseQty.IsNegative ? -1 : 1;
            var caseQty = originalCaseQty.IsNegative ? -originalCaseQty : originalCaseQty;

            // A zero quantity yields no pairs.
            if (!originalCaseQty.IsZero)
            {
                // We have to consolidate this into one or more spot items -- at most 2 (2 would happen when somebody orders primary and alt entitled case quantities).
                for (var i = 0; i < 3; i++)
                {
                    // Establish items to check for various quantities sorted by alt pack.
                    CachedItem[] itemsToCheck;
                    // Pass 0 tries preferred items, or the family item itself when none are given;
                    // pass 1 tries active family members and pass 2 inactive ones.
                    if (i == 0)
                        if (!preferredItemNids.Any())
                            itemsToCheck = new[] {databaseCache.GetItemInfo(altPackFamilyNid)};
                        else
                            itemsToCheck = preferredItemNids.Select(x => databaseCache.GetItemInfo(x)).ToArray();
                    else
                    {
                        if (i == 1)
                            itemsToCheck = databaseCache.AllCachedItems.Where(x => x.AltPackFamilyNid == altPackFamilyNid && x.ActiveFlag).Select(x => databaseCache.GetItemInfo(x.ItemNid)).ToArray();
                        else
                            itemsToCheck = databaseCache.AllCachedItems.Where(x => x.AltPackFamilyNid == altPackFamilyNid && !x.ActiveFlag).Select(x => databaseCache.GetItemInfo(x.ItemNid)).ToArray();

                        // Largest packs first, so the remainder is filled with as few items as
                        // possible.
                        if (itemsToCheck.Length > 1)
                            itemsToCheck = itemsToCheck.OrderByDescending(x => x.GetCaseQty(1)).ToArray();
                    }

                    if (itemsToCheck.Any())
                        foreach (var item in itemsToCheck)
                        {
                            // Truncation toward zero keeps each pair at or under the remainder,
                            // e.g. 5 cases over a pack count of 2 gives 2, leaving 1 case for a
                            // later item.
                            var qty = 0;
                            if (item.AltPackIsFractionOfPrimaryPack)
                                qty = (int) (item.AltPackCasecount*(double)caseQty);
                            else
                                qty = (int) ((double)caseQty*1.0/item.AltPackCasecount);
                            if (qty > 0)
                            {
                                // The pair is yielded before the check below runs, so a caller may
                                // already hold a pair when the exception is thrown.
                                yield return new ItemNidQtyPair(item.ItemNid, positiveOrNegative*qty);
                                var itemCaseQty = item.GetCaseQty(qty);
                                // The subtraction below must not drive the remaining quantity
                                // negative; a larger case quantity means the pack conversion and
                                // GetCaseQty disagree.
                                if (itemCaseQty > caseQty) throw new Exception("Logic failure");
                                caseQty -= itemCaseQty;
                                if (caseQty == 0)
                                    yield break; // Got to zero.
                            }
                        }
                }
            }
        }

    }
}
