/*
 * Works out promotional discounts, buy-X-get-Y freebies, stacked promos, additional fees and tax
 * discounts for a customer's order lines, and answers item-level questions about which promos
 * apply. The active promo sections for the current customer and promo date are loaded lazily and
 * wrapped as DiscountPromoSection objects. Per-item lookups of those sections are cached and are
 * thrown away on each reload. ComputeDiscounts runs one pass per active promo plan: it gathers
 * candidate PromoTuple pairs, keeps the best buy-X-get-Y set and the best standard promo per line,
 * and writes the results onto each OrderLine between BeginLoad and EndLoad. Changing CusNid or
 * PromoDate only raises a flag, so the reload happens on the next access that needs the sections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

namespace sollevik.PricingLogic
{
    /// <summary>
    /// Holds per-customer promo state; the customer number and the promo date together decide which
    /// promo sections are active, and a change to either invalidates all cached lookups.
    /// </summary>
    internal class DiscountCalculator
    {
        #region Members and Properties

        /// <summary>
        /// Optional static sink for diagnostics when a line carrying a promo number gets no
        /// standard promo in the Default pass; it receives the order number and a multi-line
        /// report, and when it is null that check is skipped entirely.
        /// </summary>
        public static Action<int, string> LogDiscountLoss { get; set; }

        /// <summary>
        /// Every read goes through RescanPromoSectionsIfNeeded, so a pending customer or date
        /// change is applied before the list is returned.
        /// </summary>
        private List<DiscountPromoSection> ActivePromoSections
        {
            get
            {
                RescanPromoSectionsIfNeeded();
                return _activePromoSections;
            }
        }

        /// <summary>
        /// Returns the live internal list rather than a copy, after any pending reload.
        /// </summary>
        public IEnumerable<DiscountPromoSection> GetAllActiveDiscountPromoSections()
        {
            return ActivePromoSections;
        }

        /// <summary>
        /// Reloads when the rescan flag is set or nothing has been loaded yet;
        /// FindActivePromoSectionsOnPromoDateForCustomer clears the flag.
        /// </summary>
        private void RescanPromoSectionsIfNeeded()
        {
            if (rescanPromoSections || _activePromoSections == null)
            {
                FindActivePromoSectionsOnPromoDateForCustomer();
            }
        }

        public KegConversions KegConversions { get; set; }

        /// <summary>
        /// Handed to each DiscountPromoSection when the sections are rebuilt in
        /// ResetActivePromoSections.
        /// </summary>
        public Dictionary<int, eKegSize> KegSizesByItemNid { get; set; }

        private CustomerPrices customerPrices;
        /// <summary>
        /// Kept separately from customerPrices.CusNid because customerPrices is set back to this
        /// value before each promo lookup.
        /// </summary>
        private int cusNid;
        private TriggerQtys triggerQtys;
        /// <summary>
        /// Set by the constructor and by the CusNid and PromoDate setters when the value actually
        /// changes; cleared at the start of each reload.
        /// </summary>
        private bool rescanPromoSections;
        private List<DiscountPromoSection> _activePromoSections;
        /// <summary>
        /// Replaced with a new list at the start of every ComputeDiscountsCore pass and filled
        /// while that pass enumerates its buy-X-get-Y promos.
        /// </summary>
        private List<UnusedFreebie> unusedFreebies = new List<UnusedFreebie>();

        private ShortDate _PromoDate;

        /// <summary>
        /// Target item numbers of every active contract promo; rebuilt on each reload and used to
        /// split trigger quantities between contract and non-contract sections.
        /// </summary>
        private HashSet<int> itemNidsCoveredByContractPromos = new HashSet<int>();

        /// <summary>
        /// Per-item caches keyed by item number, filled on first request for an item and replaced
        /// with empty dictionaries by ResetActivePromoSections.
        /// </summary>
        private Dictionary<int, DiscountPromoSection[]> _DiscountPromoSectionsForItem = new Dictionary<int, DiscountPromoSection[]>();
        private Dictionary<int, DiscountPromoSection[]> _TriggerPromoSectionsForItem = new Dictionary<int, DiscountPromoSection[]>();

        #endregion

        #region Constructors

        /// <summary>
        /// customerPrices must be non-null, since its customer number and database cache are read
        /// here.
        /// </summary>
        public DiscountCalculator(CustomerPrices customerPrices, KegConversions KegConversions)
        {
            this.customerPrices = customerPrices;
            this.KegConversions = KegConversions;
            cusNid = customerPrices.CusNid;
            // Defaults the promo date to today; callers of the query methods overwrite it with
            // their own promo or ship date.
            PromoDate = (ShortDate)DateTime.Today;

            triggerQtys = new TriggerQtys(customerPrices.DatabaseCache);
            // Forces a load on first access even though the PromoDate setter may already have
            // raised the flag.
            rescanPromoSections = true;
        }
        #endregion Constructors

        #region Internal Methods

        /// <summary>
        /// Replaces the trigger quantities and pushes them into every active section: contract
        /// sections get the full set, others get the set filtered by the contract-covered items.
        /// </summary>
        internal void SetTriggerQtys(TriggerQtys TriggerQtys)
        {
            this.triggerQtys = TriggerQtys;
            // Runs any pending reload first so that itemNidsCoveredByContractPromos matches the
            // current customer and date before the filtered quantities are built.
            RescanPromoSectionsIfNeeded();
            var nonContractTriggerQtys = triggerQtys.GetNonContractTriggerQtys(itemNidsCoveredByContractPromos);
            ActivePromoSections.ForEach(x => x.ResetTriggerQtys(x.IsContractPromo ? triggerQtys : nonContractTriggerQtys, KegConversions));
        }

        /// <summary>
        /// Yields each section that discounts or is triggered by any of the items, once per
        /// PromoSectionNid, in first-seen order (discount sections before trigger sections for each
        /// item).
        /// </summary>
        private IEnumerable<DiscountPromoSection> GetAllPromoSectionsWithDiscountsForTheseItems(IEnumerable<int> ItemNids)
        {
            var PromoSectionNids = new HashSet<int>();

            foreach (var ItemNid in ItemNids)
            {
                foreach (var s in GetDiscountPromoSectionsForItem(ItemNid).Concat(GetTriggerPromoSectionsForItem(ItemNid)))
                {
                    if (!PromoSectionNids.Contains(s.PromoSectionNid))
                    {
                        PromoSectionNids.Add(s.PromoSectionNid);
                        yield return s;
                    }
                }
            }
        }

        /// <summary>
        /// Applies discounts for every active plan, then zeroes or clears every plan in the
        /// priority list that is not active, leaving manual-discount lines untouched in that
        /// clearing.
        /// </summary>
        internal void ComputeDiscounts(OrderLine[] orderLines, int nbrPriceDecimals, List<FreebieNeedingNewOrderLine> freebiesNeedingNewOrderLines)
        {
            // With the Coke plugin the six Coke plans are listed ahead of Default; without it,
            // only Default is handled.
            var promoPlanPriority = customerPrices.IsCokePluginInstalled ?
                new List<ePromoPlan>() { ePromoPlan.CMAOnInvoice, ePromoPlan.CTMOnInvoice, ePromoPlan.CCFOnInvoice, ePromoPlan.CMAOffInvoice, ePromoPlan.CTMOffInvoice, ePromoPlan.CCFOffInvoice, ePromoPlan.Default } :
                new List<ePromoPlan>() { ePromoPlan.Default };

            // activePromoPlans is only set by ResetActivePromoSections; while it is null, no
            // discounts are computed and every plan in the priority list is cleared.
            if (activePromoPlans != null)
            {
                foreach (var promoPlan in activePromoPlans)
                    ComputeDiscountsCore(orderLines, nbrPriceDecimals, freebiesNeedingNewOrderLines, promoPlan);

                // Stale values from plans that are no longer active are removed: Default clears
                // all promo data on the line, while other plans get their amount and promo number
                // set to zero.
                foreach (var promoPlan in promoPlanPriority.Where(x => !activePromoPlans.Contains(x)))
                {
                    foreach (var ol in orderLines.Where(x => !x.IsManualDiscount))
                    {
                        if (promoPlan == ePromoPlan.Default)
                            ol.ClearPromoData();
                        else
                            ol.SetPromoPlanData(promoPlan, 0, 0);
                    }
                }
            }
            else
            {
                foreach (var promoPlan in promoPlanPriority)
                {
                    foreach (var ol in orderLines.Where(x => !x.IsManualDiscount))
                    {
                        if (promoPlan == ePromoPlan.Default)
                            ol.ClearPromoData();
                        else
                            ol.SetPromoPlanData(promoPlan, 0, 0);
                    }
                }
            }

        }
        /// <summary>
        /// True for the three on-invoice and the three off-invoice Coke plans; all other plans,
        /// including Default, return false.
        /// </summary>
        private bool IsCokePromo(ePromoPlan promoPlan)
        {
            return promoPlan == ePromoPlan.CCFOffInvoice
                || promoPlan == ePromoPlan.CCFOnInvoice
                || promoPlan == ePromoPlan.CMAOffInvoice
                || promoPlan == ePromoPlan.CMAOnInvoice
                || promoPlan == ePromoPlan.CTMOffInvoice
                || promoPlan == ePromoPlan.CTMOnInvoice;
        }

        /// <summary>
        /// Exposes the list from the most recent ComputeDiscountsCore pass; since each pass
        /// replaces the list, after a multi-plan run it holds the last plan's results.
        /// </summary>
        public ICollection<UnusedFreebie> UnusedFreebies
        {
            get
            {
                return unusedFreebies;
            }
        }
        /// <summary>
        /// Pairs an item number with a list of promo sections; RecNid is the item number, as
        /// IRecNid requires.
        /// </summary>
        private class FoundPromoSections : IRecNid
        {
            public int RecNid { get { return ItemNid; } }
            public int ItemNid { get; set; }
            public List<DiscountPromoSection> PromoSections { get; private set; }
            public FoundPromoSections(int ItemNid)
            {
                this.ItemNid = ItemNid;
                PromoSections = new List<DiscountPromoSection>();
            }
        }
        /// <summary>
        /// Builds the candidate discounts for one plan: buy-X-get-Y tuples first, then one tuple
        /// per discount from every other matching section. Results are lazy, and unused freebies
        /// are only recorded as the sequence is enumerated.
        /// </summary>
        private IEnumerable<PromoTuple> GetPromoTuplesThatProvideDiscountsOrFreeGoodsAndAccumulateUnusedFreebies(OrderLine[] OrderLines, int nbrPriceDecimals, ePromoPlan promoPlan, DayOfWeek deliveryDayOfWeek, bool processingTaxes)
        {
            // ResetActivePromoSections maps these two plans to Default, so they are never expected
            // here.
            if (promoPlan == ePromoPlan.ICPPromotion || promoPlan == ePromoPlan.ICTPromotion)
            {
                throw new Exception("Logic error");
            }
            // Wraps each line in an accumulator that tracks the quantities still available for
            // freebies, using the customer's settings for ordered quantity versus shipped
            // quantity.
            var OrderLinesAccumulators = OrderLines.Select(x => new DiscountPromoSection.FreebieBundle.Accumulator(x, customerPrices.UseQtyOrderedForPricingAndPromos, customerPrices.DoNotUseQtyOrderedForBuyXGetY)).ToArray();
            var OrderLinesByItemNid = OrderLinesAccumulators.ToLookup(x => x.ItemNid);
            var itemNidsOnOrdersGroupedIfNeeded = OrderLinesByItemNid.Select(x => x.Key);
            // Keg conversions widen the item set to both ends of each conversion, so promos on a
            // related keg size are also considered.
            if (KegConversions != null)
            {
                var kegConversions = KegConversions.GetKegConversions(itemNidsOnOrdersGroupedIfNeeded);
                itemNidsOnOrdersGroupedIfNeeded = itemNidsOnOrdersGroupedIfNeeded.Union(kegConversions.Select(x => x.FromItemNid)).Union(kegConversions.Select(x => x.ToItemNid));
            }

            // Keeps sections allowed on the delivery weekday whose tax flag matches. The Default
            // plan also picks up stacked promos and additional fees from any plan; other plans
            // take only their own sections.
            var promoSections = GetAllPromoSectionsWithDiscountsForTheseItems(itemNidsOnOrdersGroupedIfNeeded)
                .Where(x => x.PromoIsAllowedOnThisDayOfTheWeek(deliveryDayOfWeek))
                .Where(x => x.IsTax == processingTaxes && (x.PromoPlan == promoPlan || (promoPlan == ePromoPlan.Default && (x.IsStackedPromo || x.IsAdditionalFee))))
                .ToArray();

            var ApplicableBuyXGetYPromos = promoSections.Where(x => x.IsBuyXGetY).ToArray();

            // The shared accumulators are updated by the chosen buy-X-get-Y promos, so quantities
            // used as freebies are not offered again to later promos in that selection.
            foreach (var tuple in GetBuyXGetYPromos(ApplicableBuyXGetYPromos, OrderLinesAccumulators, itemNidsCoveredByContractPromos, unusedFreebies))
            {
                yield return tuple;
            }

            var ApplicableNonBuyXGetYPromos = promoSections.Where(x => !x.IsBuyXGetY);

            foreach (var promoSection in ApplicableNonBuyXGetYPromos)
            {
                // Each non-buy-X-get-Y section is evaluated independently against the grouped
                // lines; choosing among overlapping results is done later per line.
                var _discountsOnThisInvoice = promoSection.ComputeDiscountsOnThisOrder(OrderLinesByItemNid, nbrPriceDecimals, itemNidsCoveredByContractPromos);
                foreach (var promoDiscount in _discountsOnThisInvoice.Discounts)
                {
                    yield return new PromoTuple { DiscountPromoSection = promoSection, PromoDiscount = promoDiscount };
                }
            }
        }
        /// <summary>
        /// Greedy selection: each round tries every remaining promo on cloned accumulators, commits
        /// only the best one, and repeats. A round removes at least the winner, so there are at
        /// most as many rounds as promos.
        /// </summary>
        private static IEnumerable<PromoTuple> GetBuyXGetYPromos(DiscountPromoSection[] allBuyXGetYPromos, DiscountPromoSection.FreebieBundle.Accumulator[] orderLines, HashSet<int> itemNidsCoveredByContractPromos, List<UnusedFreebie> unusedFreebies)
        {
            if (!allBuyXGetYPromos.Any())
                yield break;

            var sortedBuyXGetYPromos = allBuyXGetYPromos.ToList();

            while (sortedBuyXGetYPromos.Any())
            {
                DiscountPromoSection.FreebieBundle.Accumulator[] orderLinesForBest = null;
                DiscountPromoSection.PromoDiscounts best = null;
                DiscountPromoSection bestDiscountPromoSection = null;
                var unusedFreebiesForBest = new List<UnusedFreebie>();
                var discountPromoSectionsThatExceedOrderLines = new List<DiscountPromoSection>();
                foreach (var buyXGetYPromo in sortedBuyXGetYPromos)
                {
                    // Clones keep a trial from consuming quantities; only the winner's clones are
                    // copied back.
                    var clonedOrderLines = orderLines.Select(x => x.GetClone()).ToArray();
                    var buyXGetYDiscounts = buyXGetYPromo.ComputeBuyXGetYDiscountsOnThisOrder(clonedOrderLines, itemNidsCoveredByContractPromos);
                    // A promo that yields neither discounts nor unused freebies is dropped after
                    // this round and not retried.
                    if (!buyXGetYDiscounts.UnusedFreebies.Any() && !buyXGetYDiscounts.Discounts.Any())
                    {
                        discountPromoSectionsThatExceedOrderLines.Add(buyXGetYPromo);
                        continue;
                    }

                    // Unused freebies are collected from every candidate, but they are kept only
                    // when no candidate wins a round; otherwise only the winner's are kept.
                    if (buyXGetYDiscounts.UnusedFreebies.Any())
                    {
                        unusedFreebiesForBest.AddRange(buyXGetYDiscounts.UnusedFreebies);
                    }

                    if (buyXGetYDiscounts.Discounts.Any())
                    {
                        // Highest TotalDisc wins, and a tie goes to the larger TotalQtyDiscounted.
                        // Example: A totals 5 on 2 units and B totals 5 on 3 units, so B wins; on
                        // a full tie the earlier promo in the list stays best.
                        bool isBetter = false;
                        if (best == null)
                        {
                            isBetter = true;
                        }
                        else if (buyXGetYDiscounts.TotalDisc > best.TotalDisc)
                        {
                            isBetter = true;
                        }
                        else if (buyXGetYDiscounts.TotalDisc == best.TotalDisc && buyXGetYDiscounts.TotalQtyDiscounted > best.TotalQtyDiscounted)
                        {
                            isBetter = true;
                        }

                        if (isBetter)
                        {
                            orderLinesForBest = clonedOrderLines;
                            best = buyXGetYDiscounts;
                            bestDiscountPromoSection = buyXGetYPromo;
                        }
                    }
                }

                // No candidate produced discounts, so the collected unused freebies are recorded
                // and selection ends.
                if (bestDiscountPromoSection == null)
                {
                    unusedFreebies.AddRange(unusedFreebiesForBest);
                    yield break;
                }

                // Commits the winner's consumed quantities to the real accumulators, so later
                // rounds see only what is left.
                foreach (var x in orderLinesForBest)
                {
                    x.UpdateOriginalFromThisClone();
                }

                unusedFreebies.AddRange(best.UnusedFreebies);
                var discountGroups = best.Discounts.GroupBy(y => y.OrderLine);
                foreach (var orderLineGroup in discountGroups)
                {
                    // Merges the winner's discounts per line and per distinct unit discount and
                    // rebate pair, summing quantities; two entries of 1 unit at 0.50 off become
                    // one tuple of 2 units.
                    var discountPromoSubGroups = orderLineGroup.GroupBy(y => new { disc = y.UnitDisc, rebate = y.RebateAmount });
                    foreach (var discountPromoSubGroup in discountPromoSubGroups)
                    {
                        var promoTuple = new PromoTuple();
                        promoTuple.DiscountPromoSection = bestDiscountPromoSection;
                        promoTuple.PromoDiscount = new DiscountPromoSection.PromoDiscount { OrderLine = orderLineGroup.Key, QtyDiscounted = discountPromoSubGroup.Sum(y => y.QtyDiscounted), RebateAmount = discountPromoSubGroup.Key.rebate, UnitDisc = discountPromoSubGroup.Key.disc };
                        yield return promoTuple;
                    }
                }

                // The winner and the promos with no effect leave the pool; promos that only
                // produced unused freebies stay for the next round.
                sortedBuyXGetYPromos.Remove(bestDiscountPromoSection);
                foreach (var x in discountPromoSectionsThatExceedOrderLines)
                {
                    sortedBuyXGetYPromos.Remove(x);
                }
            }
        }

        /// <summary>
        /// One candidate: the section that produced it and the discount it gives a single order
        /// line.
        /// </summary>
        private class PromoTuple
        {
            public DiscountPromoSection DiscountPromoSection { get; set; }
            public DiscountPromoSection.PromoDiscount PromoDiscount { get; set; }
        }

        /// <summary>
        /// For each order line (by Seq), a single candidate passes through as is. With several
        /// candidates, it keeps the best ordinary promo, then every stacked promo, then every
        /// additional fee.
        /// </summary>
        private IEnumerable<PromoTuple> GetBestStdPromoAndAllStackablePromosAndAdditionalFeesForEachOrderLine(IEnumerable<PromoTuple> stdPromoTuples)
        {
            foreach (var stdPromoTupleGroup in stdPromoTuples.GroupBy(x => x.PromoDiscount.OrderLine.Seq))
            {
                var unsortedDiscounts = stdPromoTupleGroup.ToArray();
                if (unsortedDiscounts.Length == 1)
                {
                    yield return unsortedDiscounts[0];
                }
                else
                {
                    // Largest unit discount first, then the newest start date, then the lowest
                    // section number, which makes the choice repeatable.
                    var sortedDiscounts = unsortedDiscounts.OrderByDescending(x => x.PromoDiscount.UnitDisc).ThenByDescending(x => x.DiscountPromoSection.StartDate).ThenBy(x => x.DiscountPromoSection.PromoSectionNid).ToArray();
                    // May be absent when every candidate is stacked or a fee; only those are then
                    // yielded.
                    var bestNonStackedPromo = sortedDiscounts.Where(x => !x.DiscountPromoSection.IsStackedPromo && !x.DiscountPromoSection.IsAdditionalFee).FirstOrDefault();
                    if (bestNonStackedPromo != null)
                    {
                        yield return bestNonStackedPromo;
                    }
                    // Stacked promos and fees keep the descending order, which
                    // ComputeDiscountsCore relies on when it walks them backwards.
                    foreach (var x in sortedDiscounts.Where(x => x.DiscountPromoSection.IsStackedPromo))
                    {
                        yield return x;
                    }

                    foreach (var x in sortedDiscounts.Where(x => x.DiscountPromoSection.IsAdditionalFee))
                    {
                        yield return x;
                    }
                }
            }
        }

        /// <summary>
        /// One plan's pass: gathers candidates, optionally logs lost promos, then writes the plan's
        /// amounts onto the affected lines. Order lines are assumed to share one parent order.
        /// </summary>
        private void ComputeDiscountsCore(OrderLine[] OrderLines, int nbrPriceDecimals, List<FreebieNeedingNewOrderLine> freebiesNeedingNewOrderLines, ePromoPlan promoPlan)
        {
            if (!OrderLines.Any())
            {
                return;
            }
            // Coke plans are computed for every line, manual or not; the other plans skip lines
            // with a manual discount.
            var cokePromoOrderLines = (IsCokePromo(promoPlan) ? OrderLines : OrderLines.Where(x => !x.IsManualDiscount).ToArray());

            // Safe because of the empty check above; the weekday comes from the parent order's
            // sales history date.
            var deliveryDayOfWeek = OrderLines[0].Parent.SalesHistoryDate.DayOfWeek;
            // Resets the unused freebies so that only this pass's results are kept.
            unusedFreebies = new List<UnusedFreebie>();

            var promoTuples = GetPromoTuplesThatProvideDiscountsOrFreeGoodsAndAccumulateUnusedFreebies(cokePromoOrderLines, nbrPriceDecimals, promoPlan, deliveryDayOfWeek, false).ToArray();

            var taxUnitDiscounts = new PromoTuple[] { };
            // Tax sections are evaluated only in the Default pass and over all lines,
            // manual-discount lines included.
            if (promoPlan == ePromoPlan.Default)
            {
                taxUnitDiscounts = GetPromoTuplesThatProvideDiscountsOrFreeGoodsAndAccumulateUnusedFreebies(OrderLines, nbrPriceDecimals, ePromoPlan.Default, deliveryDayOfWeek, true).ToArray();
            }

            // Buy-X-get-Y tuples per line, largest QtyX first, so the first entry for a line comes
            // from the promo with the biggest buy quantity.
            var buyXGetYPromos = promoTuples.Where(x => x.DiscountPromoSection.IsBuyXGetY).OrderByDescending(x => x.DiscountPromoSection.QtyX).ToLookup(x => x.PromoDiscount.OrderLine.Seq);
            // Tax tuples join the standard candidates before the per-line reduction, so they
            // compete with and stack like other non-buy-X-get-Y promos.
            var nonBuyXGetYPromos = GetBestStdPromoAndAllStackablePromosAndAdditionalFeesForEachOrderLine(promoTuples.Where(x => !x.DiscountPromoSection.IsBuyXGetY).Concat(taxUnitDiscounts)).ToLookup(x => x.PromoDiscount.OrderLine.Seq);

            // A line needs updating if it already has an amount for this plan, carries a promo
            // number, or has any new candidate; an existing discount can then be cleared.
            var applicableLines = OrderLines.Where(x => GetUnitDiscount(promoPlan, x) != 0 || x.Promo1Nid != 0 || buyXGetYPromos.Contains(x.Seq) || nonBuyXGetYPromos.Contains(x.Seq)).ToArray();

            bool checkForPossibleLostPromos = LogDiscountLoss != null && promoPlan == ePromoPlan.Default;
            if (checkForPossibleLostPromos)
            {
                // Runs only when every line's shipped quantity matches its quantity when opened
                // and that value is known.
                var _onlyOrdered0AndSeenOnce = OrderLines.All(x => x.QtyShippedWhenOpened == x.QtyShipped && x.QtyShippedWhenOpened != null);
                if (_onlyOrdered0AndSeenOnce)
                {
                    var _promoLines = OrderLines.Where(x => x.Promo1Nid != 0);
                    // Lines whose promo number is set but that received no standard, stacked, fee
                    // or tax tuple in this pass.
                    var _otherLines = OrderLines.Where(x => nonBuyXGetYPromos[x.Seq].Count() == 0);
                    var _conflict = _promoLines.Intersect(_otherLines);
                    if (_conflict.Any())
                    {

                        var _triggerQtys = this.triggerQtys.ToString();
                        var _oneStopTriggers = TriggerQtys.OneStopTriggers.GetDebugString();

                        var order = OrderLines.First().Parent;
                        var _toLookupPromos = _conflict.Select(x => x.Promo1Nid).Distinct().Select(x => x.ToString()).ToArray();
                        var _toLookupPromosTxt = string.Join(",", _toLookupPromos);
                        // Lists each cached item with its discount section numbers, as
                        // item:nid,nid, for the report.
                        var _promoDiscounts = string.Join(",", _DiscountPromoSectionsForItem.Select(x => string.Format("{0}:{1}", x.Key, string.Join(",", x.Value.Select(y => y.PromoSectionNid.ToString()).ToArray()))).ToArray());
                        var _stack = "";
                        // Throwing and catching fills StackTrace, so the report shows the call
                        // path that reached this point.
                        try
                        {
                            throw new Exception();
                        }
                        catch (Exception ex)
                        {
                            _stack = ex.StackTrace;
                        }

                        LogDiscountLoss(order.OrderNumber, string.Format("Order {0}, CusNid {1}, PromoDate {2}, ShipDate {3}{4}Lost promo section nids:{4}{5}{4}TriggerQtys:{4}{6}{4}One stop TriggerQtys:{4}{7}{4}Promo nids considered:{4}{8}{4}Stack:{4}{9}", order.OrderNumber, CusNid, PromoDate, order.ShippedDate, Environment.NewLine, _toLookupPromosTxt, _triggerQtys, _oneStopTriggers, _promoDiscounts, _stack));
                    }
                }
            }

            // Nothing to write, so BeginLoad and EndLoad are skipped.
            if (!applicableLines.Any())
            {
                return;
            }

            try
            {
                // BeginLoad and EndLoad bracket the updates; finally makes sure EndLoad runs even
                // if an update throws.
                applicableLines[0].Parent.BeginLoad();

                //Our program won't compute total line amounts properly if only one of the amounts is set, so we compute disc and rebate and set them together on the orderline:
                switch (promoPlan)
                {
                    // Coke plans set only their own amount and promo number; buy-X-get-Y
                    // candidates are not used for them.
                    case ePromoPlan.CMAOnInvoice:
                    case ePromoPlan.CTMOnInvoice:
                    case ePromoPlan.CCFOnInvoice:
                    case ePromoPlan.CMAOffInvoice:
                    case ePromoPlan.CTMOffInvoice:
                    case ePromoPlan.CCFOffInvoice:
                        foreach (var x in applicableLines)
                        {
                            // Expects at most one standard tuple per line for a Coke plan; with
                            // none, the plan's amount and promo number are zeroed.
                            var promoTuple = nonBuyXGetYPromos[x.Seq].SingleOrDefault();
                            if (promoTuple == null)
                            {
                                x.SetPromoPlanData(promoPlan, 0, 0);
                                continue;
                            }
                            x.SetPromoPlanData(promoPlan, promoTuple.PromoDiscount.UnitDisc, promoTuple.DiscountPromoSection.PromoSectionNid);
                        }
                        break;
                    // ICPPromotion and ICTPromotion share this branch with Default.
                    case ePromoPlan.Default:
                    case ePromoPlan.ICPPromotion:
                    case ePromoPlan.ICTPromotion:
                        foreach (var x in applicableLines)
                        {
                            // Buy-X-get-Y tuples (largest QtyX first) come before the reduced
                            // standard, stacked, fee and tax tuples.
                            var lineTuples = buyXGetYPromos[x.Seq].Concat(nonBuyXGetYPromos[x.Seq]).ToArray();
                            if (lineTuples.Length == 0)
                            {
                                if (!x.IsManualDiscount)
                                {
                                    x.ClearPromoData();
                                }
                                continue;
                            }

                            // i marks where the secondary tuples start: after the first tuple when
                            // it became the line's main promo, otherwise at the first tuple.
                            var i = 0;
                            if (!lineTuples[0].DiscountPromoSection.IsAdditionalFee)
                            {
                                var promoTuple = lineTuples[0];
                                var _disc = promoTuple.PromoDiscount.UnitDisc;

                                // Caps the main discount so that it plus the Coke promo total
                                // never exceeds the unit price; for example, price 10 with Coke
                                // total 3 caps a discount of 9 at 7.
                                _disc = Math.Min(_disc, x.UnitPrice - x.GetCokePromoTotal());
                                x.SetPromoData(promoTuple.DiscountPromoSection.PromoSectionNid, promoTuple.PromoDiscount.QtyDiscounted, _disc, promoTuple.PromoDiscount.RebateAmount, false);

                                // With a single tuple the main promo is all there is, so nothing
                                // goes to freebiesNeedingNewOrderLines.
                                if (lineTuples.Length == 1)
                                {
                                    continue;
                                }
                                i = 1;
                            }
                            else if (!x.IsManualDiscount)
                            {
                                x.ClearPromoData();
                            }

                            // Capacity is the price left for further discounts. For example,
                            // UnitPrice 10, Coke total 0 and UnitDisc 6 leaves 4; UnitDisc is not
                            // subtracted when the first tuple is buy-X-get-Y.
                            var capacity = x.UnitPrice - x.GetCokePromoTotal();
                            if (!lineTuples[0].DiscountPromoSection.IsBuyXGetY)
                            {
                                capacity -= x.UnitDisc;
                            }

                            // Walks backwards, so fees come first and then stacked promos from the
                            // smallest unit discount up. With capacity 4 and stacked discounts 3
                            // and 2, the 2 is taken first and the 3 is cut to 2.
                            for (int j = lineTuples.Length - 1; j >= i; j--)
                            {
                                var promoTuple = lineTuples[j];
                                var _disc = promoTuple.PromoDiscount.UnitDisc;

                                // Only positive non-buy-X-get-Y discounts use up capacity; fees or
                                // other negative amounts pass through uncapped.
                                if (_disc > 0 && !promoTuple.DiscountPromoSection.IsBuyXGetY)
                                {
                                    if (_disc > capacity)
                                    {
                                        _disc = capacity;
                                    }
                                    if (_disc == 0)
                                        continue;

                                    capacity -= _disc;
                                }

                                // Negative amounts, such as fees, are skipped on lines with
                                // nothing shipped.
                                if (x.QtyShipped == 0 && _disc < 0)
                                {
                                    continue;
                                }

                                // Each secondary tuple with a discount or rebate is handed back to
                                // the caller through freebiesNeedingNewOrderLines, with its capped
                                // unit discount.
                                if ((_disc != 0 || promoTuple.PromoDiscount.RebateAmount != 0))
                                {
                                    freebiesNeedingNewOrderLines.Add(new FreebieNeedingNewOrderLine { OrderLine = x, PromoSectionNid = promoTuple.DiscountPromoSection.PromoSectionNid, QtyDiscounted = promoTuple.PromoDiscount.QtyDiscounted, RebateAmount = promoTuple.PromoDiscount.RebateAmount, UnitDisc = _disc });
                                }
                            }
                        }
                        break;
                    default:
                        // Any other plan value is unsupported and throws.
                        throw new Exception("Logic error");
                }
            }
            finally
            {
                applicableLines[0].Parent.EndLoad();
            }

        }

        /// <summary>
        /// Loads the sections for the current customer and promo date; when a test section is set,
        /// it is placed first in the list.
        /// </summary>
        private void FindActivePromoSectionsOnPromoDateForCustomer()
        {
            // Cleared first, so calls back into RescanPromoSectionsIfNeeded during the reload (via
            // GetItemNidsCoveredByContractPromos) do not start another reload.
            rescanPromoSections = false;
            if (TestPromoSection != null)
            {
                var toAdd = new List<PromoSection>();
                toAdd.Add(TestPromoSection);
                // Without a customer number only the test section is loaded.
                if (cusNid != 0)
                {
                    //we want contract promos to override any test promos that are standard promos:
                    customerPrices.CusNid = cusNid;
                    toAdd.AddRange(customerPrices.GetPromoSections(PromoDate));
                }

                ResetActivePromoSections(toAdd);
            }
            else
            {
                // customerPrices is shared, so its customer number is set back to this
                // calculator's before the lookup.
                customerPrices.CusNid = cusNid;
                ResetActivePromoSections(customerPrices.GetPromoSections(PromoDate));
            }
        }

        /// <summary>
        /// Returns the line's current amount for a plan, with a null Coke amount read as 0; Default
        /// and any other plan use UnitDisc.
        /// </summary>
        private decimal GetUnitDiscount(ePromoPlan PromoPlan, OrderLine orderLine)
        {
            switch (PromoPlan)
            {
                case ePromoPlan.Default:
                    return orderLine.UnitDisc;
                case ePromoPlan.CMAOnInvoice:
                    return orderLine.CMAOnAmt == null ? 0 : (decimal)orderLine.CMAOnAmt;
                case ePromoPlan.CTMOnInvoice:
                    return orderLine.CTMOnAmt == null ? 0 : (decimal)orderLine.CTMOnAmt;
                case ePromoPlan.CCFOnInvoice:
                    return orderLine.CCFOnAmt == null ? 0 : (decimal)orderLine.CCFOnAmt;
                case ePromoPlan.CMAOffInvoice:
                    return orderLine.CMAOffAmt == null ? 0 : (decimal)orderLine.CMAOffAmt;
                case ePromoPlan.CTMOffInvoice:
                    return orderLine.CTMOffAmt == null ? 0 : (decimal)orderLine.CTMOffAmt;
                case ePromoPlan.CCFOffInvoice:
                    return orderLine.CCFOffAmt == null ? 0 : (decimal)orderLine.CCFOffAmt;
                default:
                    return orderLine.UnitDisc;
            }
        }

        /// <summary>
        /// When set, a reload puts this section in front of the customer's own sections.
        /// </summary>
        internal PromoSection TestPromoSection { get; set; }

        private bool IsDiscountPromoSectionsForItemLoaded(int ItemNid)
        {
            return _DiscountPromoSectionsForItem.ContainsKey(ItemNid);
        }
        private IEnumerable<int> ItemNidsWithLoadedDiscountPromoSections()
        {
            return _DiscountPromoSectionsForItem.Keys;
        }

        /// <summary>
        /// Cached lookup of the active sections that discount the item, after contract filtering;
        /// the reload check runs first, so a pending change empties the cache before it is read.
        /// </summary>
        private DiscountPromoSection[] GetDiscountPromoSectionsForItem(int ItemNid)
        {
            RescanPromoSectionsIfNeeded();
            DiscountPromoSection[] ret;
            if (!_DiscountPromoSectionsForItem.TryGetValue(ItemNid, out ret))
            {
                _DiscountPromoSectionsForItem[ItemNid] = ret = GetPromoSectionsAfterAccountingForContractPromos(ActivePromoSections.Where(x => x.HasDiscount(ItemNid)));
            }
            return ret;
        }

        /// <summary>
        /// Same caching as GetDiscountPromoSectionsForItem, but for sections in which the item, or
        /// a related alternate pack, is a trigger.
        /// </summary>
        private DiscountPromoSection[] GetTriggerPromoSectionsForItem(int ItemNid)
        {
            RescanPromoSectionsIfNeeded();
            DiscountPromoSection[] ret;
            if (!_TriggerPromoSectionsForItem.TryGetValue(ItemNid, out ret))
            {
                _TriggerPromoSectionsForItem[ItemNid] = ret = GetPromoSectionsAfterAccountingForContractPromos(ActivePromoSections.Where(x => x.IsTriggerItemOrRelatedAltPack(ItemNid)));
            }
            return ret;
        }

        /// <summary>
        /// Filters one item's sections in their given order. Whether a standard promo is added
        /// depends on whether the first kept entry is a contract promo, and additional fees are
        /// always kept.
        /// </summary>
        private static DiscountPromoSection[] GetPromoSectionsAfterAccountingForContractPromos(IEnumerable<DiscountPromoSection> _itemPromoSections)
        {
            //We want contract promos to override standard promos or any promo section other items lines are also on:
            var itemPromoSections = _itemPromoSections.ToArray();
            // With no contract promo, every section is returned unchanged.
            if (!itemPromoSections.Any(x => x.IsContractPromo))
            {
                return itemPromoSections;
            }
            else
            {
                var filteredPromoSections = new List<DiscountPromoSection>();
                foreach (var x in itemPromoSections)
                {
                    if (x.IsContractPromo)
                    {
                        // Example: [standard S, contract C, standard S2]. S is added, C removes S
                        // and is added, and S2 is skipped because the first kept entry is C, so
                        // the result is [C].
                        if (filteredPromoSections.Count > 0 && !filteredPromoSections[0].IsContractPromo)
                        {
                            //non contract promo dropped.  Drop any that are not addtl fees.
                            filteredPromoSections.RemoveAll(y => !y.IsAdditionalFee && !y.IsContractPromo);
                        }
                        filteredPromoSections.Add(x);
                    }
                    else
                    {
                        //only add non addl fee promo if no contract promo.
                        var _eitherContractPromoOrNoPromos = filteredPromoSections.Count > 0 && filteredPromoSections[0].IsContractPromo;
                        var _isAdditionalFee = x.IsAdditionalFee;
                        // A non-contract section is added when the list is empty, starts with a
                        // non-contract entry, or the section is an additional fee.
                        if (!_eitherContractPromoOrNoPromos || _isAdditionalFee)
                        {
                            filteredPromoSections.Add(x);
                        }
                    }
                }
                return filteredPromoSections.ToArray();
            }
        }

        /// <summary>
        /// Yields every target item of every contract section; duplicates are possible, and the
        /// caller collapses them into a HashSet.
        /// </summary>
        private IEnumerable<int> GetItemNidsCoveredByContractPromos()
        {
            RescanPromoSectionsIfNeeded();
            foreach (var promoSection in ActivePromoSections.Where(x => x.IsContractPromo))
            {
                foreach (var itemNid in promoSection.TargetItemNids)
                {
                    yield return itemNid;
                }
            }
        }

        /// <summary>
        /// Sets the promo date (falling back to the ship date), which may trigger a reload, then
        /// returns all target items; an item can appear more than once.
        /// </summary>
        public IEnumerable<int> GetItemNidsWithDiscounts(ShortDate? PromoDate, ShortDate shipDate)
        {
            this.PromoDate = PromoDate ?? shipDate;
            return ActivePromoSections.SelectMany(x => x.TargetItemNids);
        }

        /// <summary>
        /// Distinct plans of the active sections, with Default placed last; null until the first
        /// reload.
        /// </summary>
        public ePromoPlan[] activePromoPlans { get; private set; }

        /// <summary>
        /// Rebuilds everything derived from the section list: the wrappers, the active plans, the
        /// contract-covered items, the trigger quantities and the emptied per-item caches.
        /// </summary>
        private void ResetActivePromoSections(List<PromoSection> newActivePromoSections)
        {
            _activePromoSections = new List<DiscountPromoSection>(newActivePromoSections.Count);
            foreach (var x in newActivePromoSections)
            {
                _activePromoSections.Add(new DiscountPromoSection(customerPrices, x, KegConversions, KegSizesByItemNid));
            }

            // ICP and ICT sections count as Default. Values are deduplicated and sorted by enum
            // value.
            activePromoPlans = newActivePromoSections.Select(x => (x.PromoPlan == ePromoPlan.ICPPromotion || x.PromoPlan == ePromoPlan.ICTPromotion) ? ePromoPlan.Default : x.PromoPlan).Distinct().OrderBy(x => x).ToArray();
            // With several plans, Default is moved to the end so its pass, which caps against
            // GetCokePromoTotal, runs after the other plans.
            if (activePromoPlans.Length > 1)
            {
                activePromoPlans = activePromoPlans.Where(x => x != ePromoPlan.Default).Concat(activePromoPlans.Where(x => x == ePromoPlan.Default)).ToArray();
            }


            // Must be built before the non-contract trigger quantities below, since they are
            // filtered by these items.
            itemNidsCoveredByContractPromos = new HashSet<int>(GetItemNidsCoveredByContractPromos());
            var nonContractTriggerQtys = triggerQtys.GetNonContractTriggerQtys(itemNidsCoveredByContractPromos);
            var contractTriggerQtys = triggerQtys;
            foreach (var x in _activePromoSections)
            {
                x.ResetTriggerQtys(x.IsContractPromo ? contractTriggerQtys : nonContractTriggerQtys, KegConversions);
            }

            // Cached per-item results refer to the old sections, so both caches start empty.
            _DiscountPromoSectionsForItem = new Dictionary<int, DiscountPromoSection[]>();
            _TriggerPromoSectionsForItem = new Dictionary<int, DiscountPromoSection[]>();
        }

        #endregion Internal Methods

        #region Public methods


        /// <summary>
        /// Setting the same value does nothing; a different value marks the sections for reload on
        /// the next access.
        /// </summary>
        internal int CusNid
        {
            get { return cusNid; }
            set
            {
                if (cusNid != value)
                {
                    cusNid = value;
                    rescanPromoSections = true;
                }
            }
        }

        /// <summary>
        /// Compared by value; only an actual change sets the rescan flag.
        /// </summary>
        internal ShortDate PromoDate
        {
            get { return _PromoDate; }
            set
            {
                if (value != _PromoDate)
                {
                    _PromoDate = value;
                    rescanPromoSections = true;
                }
            }
        }

        /// <summary>
        /// Like the other query methods, this first sets PromoDate to the given date or the ship
        /// date, so alternating dates cause repeated reloads. Only Default-plan sections count
        /// here.
        /// </summary>
        public bool HasPossibleDiscountOrIsTriggerItem(int itemNid, ShortDate? PromoDate, ShortDate shipDate)
        {
            this.PromoDate = PromoDate ?? shipDate;

            return GetDiscountPromoSectionsForItem(itemNid).Where(x => x.PromoPlan == ePromoPlan.Default).Any()
                || GetTriggerPromoSectionsForItem(itemNid).Where(x => x.PromoPlan == ePromoPlan.Default).Any()
                ;
        }

        public bool HasPossibleDiscount(int itemNid, ShortDate? PromoDate, ShortDate shipDate)
        {
            this.PromoDate = PromoDate ?? shipDate;
            return GetDiscountPromoSectionsForItem(itemNid).Where(x => x.PromoPlan == ePromoPlan.Default).Any();
        }

        public bool IsTriggerItem(int itemNid, ShortDate? PromoDate, ShortDate shipDate)
        {
            this.PromoDate = PromoDate ?? shipDate;
            return GetTriggerPromoSectionsForItem(itemNid).Where(x => x.PromoPlan == ePromoPlan.Default).Any();
        }


        /// <summary>
        /// Collects promo descriptions for an item from its trigger and discount sections, one per
        /// section. They are sorted by minimum quantity and then description, and lower tiers are
        /// dropped once a higher one is met.
        /// </summary>
        public PromoInfo[] GetPromoInfo(int itemNid, int protectedPromoSectionNid, ShortDate? PromoDate, ShortDate shipDate)
        {
            this.PromoDate = PromoDate ?? shipDate;
            var ret = new List<PromoInfo>();
            var promoSections = GetTriggerPromoSectionsForItem(itemNid).Concat(GetDiscountPromoSectionsForItem(itemNid));
            var includedPromoSectionNids = new HashSet<int>();
            foreach (var promoSection in promoSections)
            {
                // HashSet.Add returns false for a section already seen among the trigger sections.
                if (includedPromoSectionNids.Add(promoSection.PromoSectionNid))
                {
                    // A protected number of 0 marks every section as protected when its info is
                    // requested.
                    var isProtectedPromoSection = promoSection.PromoSectionNid == protectedPromoSectionNid || protectedPromoSectionNid == 0;
                    var promoInfo = promoSection.GetPromoInfo(itemNid, isProtectedPromoSection);
                    if (promoInfo != null)
                    {
                        ret.Add(promoInfo);
                    }
                }
            }

            // Sorts by MinQty ascending and breaks ties by description.
            Comparison<PromoInfo> promoSorter = delegate (PromoInfo x, PromoInfo y)
            {
                if (x.MinQty != y.MinQty)
                    return x.MinQty.CompareTo(y.MinQty);

                return x.PromoDescription.CompareTo(y.PromoDescription);
            };

            ret.Sort(promoSorter);

            var filteredRet = new List<PromoInfo>();
            // ICP promos and all others are filtered separately, so a met tier in one group does
            // not hide tiers in the other; the merged list is sorted again.
            var withGreatestX_1st = ret.Where(x => x.PromoPlan == ePromoPlan.ICPPromotion).ToArray();
            var rest_2nd = ret.Where(x => x.PromoPlan != ePromoPlan.ICPPromotion).ToArray();

            filteredRet.AddRange(FilterPromos(rest_2nd, protectedPromoSectionNid));
            filteredRet.AddRange(FilterPromos(withGreatestX_1st, protectedPromoSectionNid));
            filteredRet.Sort(promoSorter);
            return filteredRet.ToArray();
        }

        /// <summary>
        /// Keeps an entry if it is protected, is last, or the next entry's minimum is not met.
        /// Example: tiers 5, 10 and 20 with met flags true, true and false keep 10 and 20 and drop
        /// 5.
        /// </summary>
        private IEnumerable<PromoInfo> FilterPromos(PromoInfo[] promos, int protectedPromoSectionNid)
        {
            for (int i = 0; i < promos.Length; i++)
            {
                promos[i].IsProtected = promos[i].PromoSectionNid == protectedPromoSectionNid;
                // IsProtected is set again here by exact section number, so a protected number of
                // 0 matches only a section numbered 0.
                if (promos[i].IsProtected || i + 1 >= promos.Length || !promos[i + 1].MinQtyIsMet)
                {
                    yield return promos[i];
                }
            }
        }

        internal DiscountPromoSection[] GetItemPromoSections(int itemNid, ShortDate? PromoDate, ShortDate shipDate)
        {
            this.PromoDate = PromoDate ?? shipDate;
            return GetDiscountPromoSectionsForItem(itemNid);
        }

        /// <summary>
        /// Finds the first section of the given plan whose recomputed unit discount for this price
        /// exactly equals unitDisc, and returns its section number and rebate; on no match, both
        /// outputs are 0.
        /// </summary>
        internal bool FindPromoInfoForProductReturn(ePromoPlan promoPlan, int itemNid, decimal unitPrice, decimal unitDisc, int nbrPriceDecimals, out int promoNid, out decimal rebateAmount)
        {
            promoNid = 0;
            rebateAmount = 0;
            foreach (var x in GetDiscountPromoSectionsForItem(itemNid))
            {
                if (x.PromoPlan == promoPlan)
                {

                    var newDiscountInfo = x.GetItemPromoForForcePromo1Nid(itemNid, unitPrice, nbrPriceDecimals);

                    // Exact decimal equality, so a discount that was rounded differently does not
                    // match.
                    if (newDiscountInfo.UnitDisc == unitDisc)
                    {

                        promoNid = newDiscountInfo.PromoSectionNid;
                        rebateAmount = newDiscountInfo.UnitRebate;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns 0 for a zero item or section number, or when no active section with that number
        /// discounts the item.
        /// </summary>
        internal decimal GetUnitRebate(int ItemNid, int PromoSectionNid)
        {
            if (ItemNid == 0 || PromoSectionNid == 0)
            {
                return 0;
            }
            // Searches the active sections directly, without the per-item cache or contract
            // filtering.
            var promoSection = ActivePromoSections.Where(x => x.PromoSectionNid == PromoSectionNid && x.HasDiscount(ItemNid)).FirstOrDefault();
            if (promoSection != null)
            {
                return promoSection.GetUnitRebate(ItemNid);
            }
            return 0;
        }

        #endregion Public Methods
    }
}
