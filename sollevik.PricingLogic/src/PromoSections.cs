/*
 * Selects the promo sections that apply to an order, in two ways. The static GetPromoSections
 * builds each section afresh from the cache and keeps only those whose items meet the cart: some
 * item present, some target present, and every needed explicit trigger group met. The instance
 * GetPromoSections keeps loaded sections in a dictionary, loading missing ones together with their
 * items and trigger items. It then filters them by activity on the ship date and by
 * qualified-promo coverage. Results follow the requested nid order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace sollevik.PricingLogic
{
    internal class PromoSections
    {
        private IDatabaseCache _databaseCache { get; set; }

        /// <summary>
        /// Memoizes loaded sections for the life of this object. The instance GetPromoSections
        /// fills the entries and never removes them, so later calls reuse the same PromoSection
        /// objects with their items already attached.
        /// </summary>
        private Dictionary<int, PromoSection> promoSections = new Dictionary<int, PromoSection>();		// PromoSectionNid->PromoSection

        public PromoSections(IDatabaseCache databaseCache)
        {
            this._databaseCache = databaseCache;
        }

        /// <summary>
        /// Lazy iterator: nothing is queried until enumeration starts. An empty nid list yields
        /// nothing without touching the cache.
        /// </summary>
        internal static IEnumerable<PromoSection> GetPromoSections(IDatabaseCache databaseCache, List<int> promoSectionNids, RecNidSet itemNidSet)
        {
            if (promoSectionNids.Any())
            {
                // Items for all requested sections come from one call, grouped by section. A
                // section with no items gets an empty group, which the All check below treats as
                // no intersection, so that section is skipped.
                var promoItemsLookup = databaseCache.GetPromoItems(promoSectionNids).ToLookup(x => x.PromoSectionNid);

                foreach (var promoSection in databaseCache.GetPromoSections(promoSectionNids))
                {
                    // If there is no intersection with PromoItems in the cart, move along to the next PromoSection !!!!
                    if (promoItemsLookup[promoSection.PromoSectionNid].All(x => !itemNidSet.Contains(x.ItemNid)))
                    {
                        continue;
                    }

                    // There are six slots, indexed by TriggerGroup, so a trigger group outside 0
                    // to 5 throws IndexOutOfRangeException.
                    bool[] targetGroupsNeeded = new bool[6];
                    bool[] targetGroupsMet = new bool[6];

                    // Only items present in the cart are added to the section. Every explicit
                    // trigger item marks its group as needed, whether or not it is in the cart.
                    foreach (PromoItem promoItem in promoItemsLookup[promoSection.PromoSectionNid])
                    {
                        if (promoItem.IsExplicitTriggerItem)
                        {
                            targetGroupsNeeded[promoItem.TriggerGroup] = true;
                        }

                        if (itemNidSet.Contains(promoItem.ItemNid))
                        {
                            if (promoItem.IsExplicitTriggerItem)
                            {
                                targetGroupsMet[promoItem.TriggerGroup] = true;
                            }
                            promoSection.Add(promoItem);
                        }
                    }
                    // If there is no target in the cart, move along to the next PromoSection !!!!
                    if (promoSection.TargetItemNids.Any() == false)
                        continue;

                    // A section is dropped if any needed group has none of its trigger items in
                    // the cart. For example, trigger items in groups 1 and 2 with only a group-1
                    // item in the cart leave group 2 unmet, so the section is skipped.
                    var missingTriggerGroup = false;
                    for (int i = 0; i < 6; i++)
                    {
                        if (targetGroupsNeeded[i] && !targetGroupsMet[i])
                        {
                            missingTriggerGroup = true;
                        }
                    }
                    if (missingTriggerGroup)
                        continue;

                    // Called only after the cart's matching items have been added to the section.
                    promoSection.SetTriggerItemsIfNeeded(databaseCache);

                    yield return promoSection;
                }
            }
        }

        public List<PromoSection> GetPromoSections
            (
                IDatabaseCache cache,
                List<int> promoSectionNids,
                ICollection<QualifiedPromo> qualifiedPromos,
                ShortDate shipDate,
                CachedCustomer CachedCustomer
            )
        {
            // Only nids not yet in the dictionary go to the database cache; sections already
            // loaded are reused as they are.
            List<int> promoSectionNidsNeeded = new List<int>(promoSectionNids.Count);
            foreach (int promoSectionNid in promoSectionNids)
            {
                if (!this.promoSections.ContainsKey(promoSectionNid))
                {
                    promoSectionNidsNeeded.Add(promoSectionNid);
                }
            }

            if (promoSectionNidsNeeded.Count > 0)
            {
                // Sections are stored before items are attached so that the item loop can find
                // each item's section by nid. An item whose section was not returned throws
                // KeyNotFoundException at the indexer.
                var PromoSectionsFromCache = this._databaseCache.GetPromoSections(promoSectionNidsNeeded);

                foreach (var pwp in PromoSectionsFromCache)
                {
                    this.promoSections[pwp.PromoSectionNid] = pwp;
                }

                foreach (var promoItem in this._databaseCache.GetPromoItems(promoSectionNidsNeeded))
                {
                    this.promoSections[promoItem.PromoSectionNid].Add(promoItem);
                }

                // Trigger items are set once per newly loaded section, after all of its items are
                // attached.
                foreach (var promoSection in PromoSectionsFromCache)
                {
                    promoSection.SetTriggerItemsIfNeeded(this._databaseCache);
                }
            }


            List<PromoSection> promoSectionAnswer = new List<PromoSection>();
            // The answer keeps the order of promoSectionNids. A section that is inactive on
            // shipDate is skipped.
            foreach (int promoSectionNid in promoSectionNids)
            {
                PromoSection promoSection = this.promoSections[promoSectionNid];
                if (promoSection.IsActive(shipDate))
                {
                    if (promoSection.IsQualifiedPromo)
                    {
                        int PromoCodeNid = this.promoSections[promoSectionNid].PromoCodeNid;
                        // A qualified promo is kept only if some QualifiedPromo with the same
                        // PromoCodeNid covers shipDate with both ends inclusive. FromDate and
                        // ThruDate both equal to shipDate still match.
                        bool Found = qualifiedPromos.Any(q => q.PromoCodeNid == PromoCodeNid
                                                            && q.FromDate <= shipDate && shipDate <= q.ThruDate);
                        if (!Found)
                            continue;
                    }
                    // The clone step uses the cache argument, not the _databaseCache given at
                    // construction.
                    promoSectionAnswer.Add(this.promoSections[promoSectionNid].GetCloneIfNeededForPromoDate(cache, shipDate));
                }
            }
            return promoSectionAnswer;
        }
    }
}
