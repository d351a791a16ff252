/*
 * Computes the discounts that one promo section grants on an order. It wraps a PromoSection and
 * forwards most of its properties to it. ResetTriggerQtys loads trigger quantities into
 * per-trigger-item totals, which GetEarnedDiscounts, GetQtyOnOrder and GetPromoInfo then read, so
 * it must run before any of them. Standard promos go through ComputeDiscountsOnThisOrder, which
 * prices each earned discount against the order lines. Buy X Get Y promos go through
 * BuyXGetYCalculator, which repeatedly carves bundles of trigger units and free units out of
 * per-line Accumulator counters. Both paths return a PromoDiscounts of per-line PromoDiscount
 * entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace sollevik.PricingLogic {
    /// <summary>
    /// Keeps per-order state (TriggerQtys, qtyByItem, _qtyTotal) next to the wrapped section, so an
    /// instance reflects the trigger quantities of the last ResetTriggerQtys call.
    /// </summary>
    public class DiscountPromoSection {
        /// <summary>
        /// Each property down to TargetItemNids reads straight through to the wrapped section v;
        /// the plan flags compare PromoPlan, and IsTax reads the additional-fee tax flag.
        /// </summary>
        public bool IsStackedPromo { get { return v.PromoPlan == ePromoPlan.Stackable; } }
        public bool IsAdditionalFee { get { return v.PromoPlan == ePromoPlan.AdditionalFee; } }
        public int PromoCodeNid { get { return v.PromoCodeNid; } }
        public int PromoSectionNid { get { return v.PromoSectionNid; } }
        public string PromoDescription { get { return v.PromoDescription; } }
        public bool IsMixAndMatch { get { return v.IsMixAndMatch; } }
        public bool IsBuyXGetY { get { return v.IsBuyXGetY; } }
        public bool IsPercentOff { get { return v.IsPercentOff; } }
        public bool IsActualPrice { get { return v.IsActualPrice; } }
        public bool IsProratedAmount { get { return v.IsProratedAmount; } }
        public int QtyX { get { return v.QtyX; } }
        public int QtyY { get { return v.QtyY; } }
        public int CaseMinimumOrQtyX { get { return v.CaseMinimumOrQtyX; } }
        public ShortDate StartDate { get { return v.StartDate; } }
        public ShortDate? EndDate { get { return v.EndDate; } }
        public bool IsQualifiedPromo { get { return v.IsQualifiedPromo; } }
        public ePromoPlan PromoPlan { get { return v.PromoPlan; } }
        public bool IsContractPromo { get { return v.IsContractPromo; } }
        public bool IsTax { get { return v.AdditionalFeePromo_IsTax; } }
        public bool IsDayOfWeekPromo { get { return v.IsDayOfWeekPromo; } }
        public bool SundayPromo { get { return v.SundayPromo; } }
        public bool MondayPromo { get { return v.MondayPromo; } }
        public bool TuesdayPromo { get { return v.TuesdayPromo; } }
        public bool WednesdayPromo { get { return v.WednesdayPromo; } }
        public bool ThursdayPromo { get { return v.ThursdayPromo; } }
        public bool FridayPromo { get { return v.FridayPromo; } }
        public bool SaturdayPromo { get { return v.SaturdayPromo; } }

        public eTriggerBasis TriggerBasis { get { return v.TriggerBasis; } }
        public IEnumerable<int> TargetItemNids { get { return v.TargetItemNids; } }


        /// <summary>
        /// These per-item queries are passed to v unchanged.
        /// </summary>
        public int GetTriggerGroup(int ItemNid) { return v.GetTriggerGroup(ItemNid); }
        public bool HasDiscount(int ItemNid) { return v.HasDiscount(ItemNid); }
        public bool IsTriggerItemOrRelatedAltPack(int ItemNid) { return v.IsTriggerItemOrRelatedAltPack(ItemNid); }
        public decimal GetUnitRebate(int ItemNid) { return v.GetUnitRebate(ItemNid); }
        public OrderDiscount GetItemPromoForForcePromo1Nid(int itemNid, decimal unitPrice, int nbrPriceDecimals) { 
            return v.GetItemPromoForForcePromo1Nid(itemNid, unitPrice, nbrPriceDecimals); }
        public PromoSection.NonZeroDiscount GetNonZeroDiscount(int itemNid) { return v.GetNonZeroDiscount(itemNid); }
        /// <summary>
        /// KegConversions and KegSizesByItem are set once by the constructor; a null KegSizesByItem
        /// keeps GetQtyByItem out of its keg branch.
        /// </summary>
        public KegConversions KegConversions { get; private set; }
        public Dictionary<int, eKegSize> KegSizesByItem { get; private set; }
        private CustomerPrices customerPrices;
        private PromoSection v;


        /// <summary>
        /// Only stores references; TriggerQtys, qtyByItem and _qtyTotal stay unset until
        /// ResetTriggerQtys runs, so reading quantities before then fails on a null dictionary.
        /// </summary>
        internal DiscountPromoSection(CustomerPrices customerPrices, PromoSection v, KegConversions KegConversions, Dictionary<int, eKegSize> KegSizesByItem) {
            this.customerPrices = customerPrices;
            this.v = v;
            this.KegConversions = KegConversions;
            this.KegSizesByItem = KegSizesByItem;
        }
        public bool PromoIsAllowedOnThisDayOfTheWeek(DayOfWeek day) { return v.PromoIsAllowedOnThisDayOfTheWeek(day); }
        /// <summary>
        /// Valid only for Buy X Get Y sections, and any other plan throws; BuyXGetYCalculator does
        /// the work and changes the counters of the supplied accumulators.
        /// </summary>
        internal PromoDiscounts ComputeBuyXGetYDiscountsOnThisOrder(FreebieBundle.Accumulator[] orderLines, HashSet<int> itemNidsCoveredByContractPromos) {
            if (!IsBuyXGetY) { throw new Exception("Bug"); }
            return BuyXGetYCalculator.GetPromoDiscounts(v, orderLines, itemNidsCoveredByContractPromos);
        }
        /// <summary>
        /// Handles every section that is not Buy X Get Y, and throws for one that is.
        /// </summary>
        internal PromoDiscounts ComputeDiscountsOnThisOrder(ILookup<int, FreebieBundle.Accumulator> orderLinesByItemNid, int nbrPriceDecimals, HashSet<int> itemNidsCoveredByContractPromos) {
            if (IsBuyXGetY) { throw new Exception("Bug"); }

            // Earned discounts come from the quantities loaded by the last ResetTriggerQtys.
            var earnedDiscounts = GetEarnedDiscounts();
            var promoDiscounts = new List<PromoDiscount>();
            // A line is kept if it still has units for standard promos or ships nothing; a
            // zero-shipped line still gets an entry, with QtyDiscounted 0 because
            // QtyAvailableForStandardPromos floors at 0. ILookup yields an empty sequence for an
            // absent item, so missing targets add nothing.
            var targetOrderLines = TargetItemNids.SelectMany(x => orderLinesByItemNid[x]).Where(x=>x.QtyAvailableForStandardPromos>0 || x.QtyAvailableToDiscount==0);
            // Only prorated-amount promos pass the target quantity total to GetUnitDisc; other
            // plans pass 0, and the lazy query is never run.
            int qtyTotal = IsProratedAmount ? targetOrderLines.Sum(x => x.QtyAvailableForStandardPromos) : 0;
            foreach (var earnedDiscount in earnedDiscounts) {
                // An earned discount applies only if its item is on the order and no contract
                // promo claims that item, unless this section is itself a contract promo or an
                // additional fee.
                if (orderLinesByItemNid.Contains(earnedDiscount.ItemNid) && (IsContractPromo || IsAdditionalFee || !itemNidsCoveredByContractPromos.Contains(earnedDiscount.ItemNid))) {
                    foreach (var x in orderLinesByItemNid[earnedDiscount.ItemNid].Where(x=>x.QtyAvailableForStandardPromos>0 || x.QtyAvailableToDiscount==0)) {
                        decimal disc = earnedDiscount.GetUnitDisc(x.FrontlinePrice, qtyTotal, nbrPriceDecimals, IsPercentOff, IsActualPrice, x.OrderLine.UnitSplitCaseCharge);
                        // A fee is stored as a negative discount, so it lowers TotalDisc; e.g. a
                        // 0.50 fee on 4 units gives TotalDisc -2.00.
                        if (IsAdditionalFee) { disc = -disc; }
                        // Each qualifying line gets its own entry covering all of its units still
                        // open to standard promos.
                        promoDiscounts.Add( new PromoDiscount {
                            OrderLine = x.OrderLine,
                            RebateAmount = earnedDiscount.UnitRebate,
                            QtyDiscounted = x.QtyAvailableForStandardPromos,
                            UnitDisc = disc,
                            });
                    }
                }
            }

            // Sums QtyDiscounted times UnitDisc over every entry, with fees counting negative.
            decimal total = promoDiscounts.Sum(x => x.TotalDisc);
            // Standard promos produce no freebies: UnusedFreebies is empty and FreebieBundles is
            // null, so readers of FreebieBundles must allow for null.
            return new PromoDiscounts { PromoSection = v, TotalDisc = total, Discounts = promoDiscounts, UnusedFreebies = new UnusedFreebie[0], FreebieBundles = null };
        }


        /// <summary>
        /// Copy of the order's trigger quantities, replaced by each ResetTriggerQtys call.
        /// </summary>
        public TriggerQtys TriggerQtys { get; private set; }
        static PromoItem[] zeroDiscounts = new PromoItem[0];
        /// <summary>
        /// Trigger quantity per item and their sum, both rebuilt by ResetTriggerQtys; the
        /// case-rollup and keg branches key by original trigger item nid, the default branch by
        /// each item's own nid.
        /// </summary>
        Dictionary<int, double> qtyByItem;
        double _qtyTotal;

        /// <summary>
        /// Turns TriggerQtys into a quantity per trigger item, in one of three ways chosen by the
        /// section's settings.
        /// </summary>
        private Dictionary<int, double> GetQtyByItem() {
            var qtyByItem = new Dictionary<int, double>();
            // Case rollup: case quantities of a trigger item and its related alt packs are summed
            // under the original trigger item, then scaled by that item's alt pack conversion.
            if (v.IsCaseRollupPromo) {
                var triggerCaseOrders = 
                    from itemNid in TriggerQtys.ItemNids
                    where v.IsTriggerItemOrRelatedAltPack(itemNid)
                    select new { ItemNid = itemNid, CaseQty = TriggerQtys.GetCaseQtyOrderedOrShipped(itemNid) };
                foreach (var grp in triggerCaseOrders.GroupBy(x => v.GetOriginalTriggerItemNid(x.ItemNid))) {
                    double qty = 0;
                    foreach (var x in grp) {
                        qty += x.CaseQty;
                    }
                    int originalItemNid = grp.Key;
                    AltPackConversion altPackConversion = customerPrices.GetAltPackConversion(originalItemNid);
                    // A case count of 1 leaves the sum unchanged; otherwise a count of 4 turns 3
                    // cases into 12 when the alt pack is a fraction of the primary pack, and into
                    // 0.75 when it is not.
                    if (altPackConversion.AltPackCasecount != 1) {
                        if (altPackConversion.AltPackIsFractionOfPrimaryPack) { qty *= altPackConversion.AltPackCasecount; }
                        else { qty /= altPackConversion.AltPackCasecount; }
                    }
                    qtyByItem[originalItemNid] = qty;
                }
            } else if (v.TriggerBasis != eTriggerBasis.SimpleSums && KegSizesByItem != null) {
                var triggerCaseOrders = 
                    (from itemNid in TriggerQtys.ItemNids
                    where v.IsTriggerItemOrRelatedAltPack(itemNid)
                    select itemNid).ToDictionary(x => x, x => TriggerQtys.GetCaseQtyOrderedOrShipped(x));
                // Basis size as a fraction of a full unit: 0.5 for quarter barrels, one third for
                // sixth barrels, and 1 for anything else.
                double qtyMultiplier = 1;
                if (v.TriggerBasis == eTriggerBasis.QuarterBarrel) { qtyMultiplier = 0.5; }
                else if (v.TriggerBasis == eTriggerBasis.SixthBarrel) { qtyMultiplier = 0.33333333333333333333333333333333; }
                foreach (var grp in triggerCaseOrders.GroupBy(x => v.GetOriginalTriggerItemNid(x.Key))) {
                    // Indexes KegSizesByItem by original trigger item, so every such item needs an
                    // entry or a KeyNotFoundException is thrown.
                    eKegSize kegSize = KegSizesByItem[grp.Key];
                    double kegSizeFactor = 1;
                    if (kegSize == eKegSize.QuarterBarrel) { kegSizeFactor = 0.5; }
                    else if (kegSize == eKegSize.SixthBarrel) { kegSizeFactor = 0.33333333333333333333333333333333; }
                    // Ratio of keg size to basis size. Sixth-barrel kegs against a quarter-barrel
                    // basis give (1/3)/0.5 ≈ 0.667, so 6 kegs count as 4. Quarter-barrel kegs
                    // against a sixth-barrel basis give 1.5, so 4 count as 6.
                    double kegsMultiplier = kegSizeFactor / qtyMultiplier;
                    qtyByItem[grp.Key] = kegsMultiplier * grp.Sum(x => x.Value);
                }
            } else {
                // Default branch: uses plain ordered-or-shipped quantities instead of case
                // quantities, keyed by each item's own nid with no grouping; ToDictionary throws
                // if an item nid repeats.
                var triggerCaseOrders =
                    from itemNid in TriggerQtys.ItemNids
                    where v.IsTriggerItemOrRelatedAltPack(itemNid)
                    select new { ItemNid = itemNid, CaseQty = TriggerQtys.GetQtyOrderedOrShipped(itemNid) };
                qtyByItem = triggerCaseOrders.ToDictionary(x => x.ItemNid, x => (double)x.CaseQty);
            }
            return qtyByItem;
        }
        /// <summary>
        /// Must run before any quantity reader. The copy accounts for the given keg conversions
        /// over this section's trigger items, and both totals are recomputed from it. The
        /// KegConversions argument only shapes the copy; GetEarnedDiscounts keeps using the
        /// instance given to the constructor.
        /// </summary>
        internal void ResetTriggerQtys(TriggerQtys triggerQtys, KegConversions KegConversions) {
            this.TriggerQtys = TriggerQtys.GetCopyAccountingForKegConversions(triggerQtys, KegConversions, v.TriggerItemNids);

            qtyByItem = GetQtyByItem();
            _qtyTotal = qtyByItem.Values.Sum();
        }

        /// <summary>
        /// Rounds at 6 places before truncating to int, so a total built from thirds such as
        /// 2.9999999 counts as 3 rather than 2, while 2.5 still becomes 2.
        /// </summary>
        internal IEnumerable<EarnedDiscount> GetEarnedDiscounts() {
            int qtyTotal = (int)Numbers.Round(_qtyTotal, 6);
            return v.GetEarnedDiscounts(qtyByItem, qtyTotal, KegConversions);
        }
        /// <summary>
        /// Returns 0 for an item not in qtyByItem. This includes alt pack nids whose quantity was
        /// rolled into their original trigger item.
        /// </summary>
        public double GetQtyOnOrder(int ItemNid) {
            if (!qtyByItem.ContainsKey(ItemNid)) { return 0; }
            return qtyByItem[ItemNid];
        }
        /// <summary>
        /// Re-sums the same values as _qtyTotal, without the rounding that GetEarnedDiscounts
        /// applies.
        /// </summary>
        public double GetQtyOnOrder() {
            return qtyByItem.Values.Sum();
        }
        /// <summary>
        /// Describes progress toward this promo for one item. Returns null when the item neither
        /// gets a discount nor triggers, or when the minimum is already met and
        /// keepEvenIfAlreadyTriggered is false.
        /// </summary>
        public PromoInfo GetPromoInfo(int itemNid, bool keepEvenIfAlreadyTriggered) {
            if (!HasDiscount(itemNid) && !IsTriggerItemOrRelatedAltPack(itemNid)) { return null; }
            var x = GetEarnedDiscounts();
            int orignalTriggerItemNid = v.GetOriginalTriggerItemNid(itemNid);
            double qty;
            // Mix-and-match counts every trigger item toward the minimum; otherwise only the
            // item's original trigger item counts.
            if (IsMixAndMatch) {
                qty = _qtyTotal;
            } else {
                qty = qtyByItem.GetOrDefault(orignalTriggerItemNid, 0);
            }
            if (qty >= CaseMinimumOrQtyX && !keepEvenIfAlreadyTriggered) { return null; }
            double neededQty = CaseMinimumOrQtyX;
            // For an alt pack, the current and needed quantities are both restated in its own
            // units by the ratio of the two alt pack conversions, then truncated to int for
            // PromoInfo.
            if (orignalTriggerItemNid != itemNid) {
                var convTrig = customerPrices.GetAltPackConversion(orignalTriggerItemNid);
                var convDisc = customerPrices.GetAltPackConversion(itemNid);
                double multiplier = (double)convTrig / (double)convDisc;
                qty *= multiplier;
                neededQty *= multiplier;
            }
            var ret = new PromoInfo(this, PromoSectionNid, PromoDescription, (int)qty, (int)neededQty, 
                v.GetDiscountDescription(itemNid), StartDate, EndDate, PromoPlan);
            // Any trigger item can satisfy a mix-and-match promo, so all of them are listed as
            // alternates.
            if (IsMixAndMatch) {
                ret.AddAlternateItemNids(v.TriggerItemNids);
            }
            return ret;
        }

        #region Computes Buy X Get Y Discounts
        /// <summary>
        /// One application of a Buy X Get Y promo: which line units served as triggers, which were
        /// made free, and how many free units could not be placed; NbrTimes counts identical
        /// repeats.
        /// </summary>
        public class FreebieBundle {
            #region AccumulateLines Nested ClaCass
            /// <summary>
            /// Tracks one order line's quantities across Buy X Get Y passes; the readonly fields
            /// are copied from the line at construction, and the public counters change as bundles
            /// form.
            /// </summary>
            public class Accumulator {
                private readonly OrderLine _orderLine;
                private readonly int _itemNid;
                private readonly bool _isPreferredFreeGoodLine;
                private readonly decimal _frontlinePrice;
                private readonly int _originalQty;
                private readonly int _qtyAvailableToDiscount;
                private readonly int _seq;

                private Accumulator _clonedFromAccumulator;

                public OrderLine OrderLine { get { return _orderLine; } }
                public int ItemNid { get { return _itemNid; } }
                public bool IsPreferredFreeGoodLine { get { return _isPreferredFreeGoodLine; } }
                public decimal FrontlinePrice { get { return _frontlinePrice; } }
                public int OriginalQty { get { return _originalQty; } }
                public int QtyAvailableToDiscount { get { return _qtyAvailableToDiscount; } }
                internal int Seq { get { return _seq; } }
                
                /// <summary>
                /// Trigger units claimed for the bundle being built; once the bundle succeeds they
                /// move into one of the trigger counters.
                /// </summary>
                internal int QtyUsedThisPass { get; set; }

                public bool IsTriggerItem { get; private set; }
                public bool IsTargetItem { get; private set; }
                public int TriggerGroup { get; private set; }


                /// <summary>
                /// Trigger units that must stay at full price; QtyAvailableForStandardPromos
                /// subtracts these and QtyFree, but not the units in the other two trigger
                /// counters.
                /// </summary>
                public int QtyUsedAsTriggerThatMustBeFullPrice { get; set; }
                public int QtyUsedAsTriggerThatMayBeDiscounted { get; set; }
                public int QtyUsedAsTriggerWhenOnlyUnusedFreebiesWereEarned { get; set; }
                public int QtyFree { get; set; }

                /// <summary>
                /// Shallow copy that remembers its source, so UpdateOriginalFromThisClone can write
                /// back later.
                /// </summary>
                public Accumulator GetClone() { 
                    var ret = (Accumulator)MemberwiseClone();
                    ret._clonedFromAccumulator = this;
                    return ret;
                }
                /// <summary>
                /// Copies the four usage counters back to the source, but not QtyUsedThisPass; on
                /// an accumulator that is not a clone the source reference is null and this fails.
                /// </summary>
                public void UpdateOriginalFromThisClone() {
                    _clonedFromAccumulator.QtyUsedAsTriggerThatMustBeFullPrice = QtyUsedAsTriggerThatMustBeFullPrice;
                    _clonedFromAccumulator.QtyUsedAsTriggerThatMayBeDiscounted = QtyUsedAsTriggerThatMayBeDiscounted;
                    _clonedFromAccumulator.QtyUsedAsTriggerWhenOnlyUnusedFreebiesWereEarned = QtyUsedAsTriggerWhenOnlyUnusedFreebiesWereEarned;
                    _clonedFromAccumulator.QtyFree = QtyFree;
                }
                public Accumulator(OrderLine OrderLine, bool UseQtyOrderedForPricingAndPromos, bool DoNotUseQtyOrderedForBuyXGetY) {
                    this._orderLine = OrderLine; 
                    _itemNid = OrderLine.ItemNid;
                    _isPreferredFreeGoodLine = OrderLine.IsPreferredFreeGoodLine;
                    _frontlinePrice = OrderLine.UnitPrice;

                    // Triggers may count the ordered quantity when allowed, but only shipped units
                    // can be discounted. E.g. ordered 10 and shipped 6 with ordered-quantity
                    // pricing gives OriginalQty 10 and QtyAvailableToDiscount 6;
                    // DoNotUseQtyOrderedForBuyXGetY forces the shipped quantity.
                    _originalQty = !DoNotUseQtyOrderedForBuyXGetY && (UseQtyOrderedForPricingAndPromos || OrderLine.BasePricesAndPromosOnQtyOrdered)
                                    ? Math.Max(OrderLine.QtyOrdered, OrderLine.QtyShipped)
                                    : OrderLine.QtyShipped;
                    _qtyAvailableToDiscount = OrderLine.QtyShipped;
                    _seq = OrderLine.Seq;
                }
                /// <summary>
                /// Must be called with the section being evaluated before lines are split, since
                /// trigger and target status depend on it; non-trigger lines get group 0.
                /// </summary>
                public void SetTriggerStatus(PromoSection v) {
                    IsTriggerItem = v.IsTriggerItemOrRelatedAltPack(ItemNid);
                    IsTargetItem = v.HasDiscount(ItemNid);
                    TriggerGroup = IsTriggerItem ? v.GetTriggerGroup(ItemNid) : 0;
                }
                public bool IsTriggerAndTargetItem { get { return IsTriggerItem && IsTargetItem; } }
                /// <summary>
                /// Units not yet consumed in any role; e.g. OriginalQty 10 with 4 full-price
                /// triggers, 2 free and 1 claimed this pass leaves 3.
                /// </summary>
                internal int QtyUnusedInBuyXGetYPromos {
                    get {
                        return OriginalQty
                            - QtyUsedAsTriggerThatMustBeFullPrice
                            - QtyFree-QtyUsedAsTriggerThatMayBeDiscounted
                            - QtyUsedAsTriggerWhenOnlyUnusedFreebiesWereEarned
                            - QtyUsedThisPass;
                    }
                }
                /// <summary>
                /// Capped by shipped units not already free and by units unused in any role, and
                /// never below 0; e.g. shipped 6, original 10 and 6 used as triggers gives min(6,
                /// 4) = 4.
                /// </summary>
                public int QtyAvailableToBeFreeGoods { get { return Math.Max(Math.Min(QtyAvailableToDiscount - QtyFree, QtyUnusedInBuyXGetYPromos), 0); } }
                /// <summary>
                /// Shipped units less full-price triggers and free units, floored at 0; units in
                /// the other trigger counters stay open to standard promos.
                /// </summary>
                public int QtyAvailableForStandardPromos { get { return Math.Max(QtyAvailableToDiscount - QtyUsedAsTriggerThatMustBeFullPrice-QtyFree, 0); } }
            }
            #endregion

            #region FreebieTrigger & FreebieTarget Classes
            /// <summary>
            /// Trigger and target parts of a bundle; ToString renders quantity and item nid in the
            /// form 3*i42, which KeyString joins.
            /// </summary>
            public class FreebieTrigger {
                public Accumulator Item { get; set; }
                public int QtyUsedAsTrigger { get; set; }
                public override string ToString() {
                    return string.Format("{0}*i{1}", QtyUsedAsTrigger, Item.ItemNid);
                }
            }
            public class FreebieTarget {
                public Accumulator Item { get; set; }
                public int QtyFreeHere { get; set; }
                public override string ToString() {
                    return string.Format("{0}*i{1}", QtyFreeHere, Item.ItemNid);
                }
            }
            #endregion

            /// <summary>
            /// Wraps each order line in a new Accumulator; the query is lazy, so every enumeration
            /// builds fresh accumulators.
            /// </summary>
            public static IEnumerable<Accumulator> GetItemWithFrontlinePriceLines(IEnumerable<OrderLine> orderLines,
                bool UseQtyOrderedForPricingAndPromos, bool DoNotUseQtyOrderedForBuyXGetY) {
                return from x in orderLines
                       select new Accumulator(x, UseQtyOrderedForPricingAndPromos, DoNotUseQtyOrderedForBuyXGetY);
            }
            public FreebieTrigger[] FreebieTriggers { get; set; }
            public FreebieTarget[] FreebieTargets { get; set; }
            public int QtyFree { get; set; }
            public int UnusedFreeQty { get; set; }
            /// <summary>
            /// Identifies a bundle by its per-item trigger and target quantities plus its free and
            /// unused counts; GetHashCode uses it, and GetPromoDiscounts merges bundles whose
            /// KeyString matches.
            /// </summary>
            internal string KeyString { get {
                var triggerItems = string.Join(" ", FreebieTriggers.Select(x => x.ToString()).ToArray());
                var freeItems = string.Join(" ", FreebieTargets.Select(x => x.ToString()).ToArray());
                return string.Format("Used={0} Free={1} QtyFree={2} UnusedFreeQty={3}", triggerItems, freeItems, QtyFree, UnusedFreeQty);
            } }
            public int NbrTimes { get; set; }
            public override string ToString() {
                return string.Format("{0} times: {1}", NbrTimes, KeyString);
            }
            public override int GetHashCode() {
                return KeyString.GetHashCode();
            }
            /// <summary>
            /// Besides KeyString, requires the same order line Seq at each position. Equal
            /// KeyStrings imply equal array lengths, because no element string contains a space, so
            /// the indexed loops stay in range.
            /// </summary>
            public override bool Equals(object obj) {
                var o = obj as FreebieBundle;
                if (o == null) { return false; }
                if (!KeyString.Equals(o.KeyString)) { return false; }
                for (int i = 0; i < FreebieTriggers.Length; i++) { if (FreebieTriggers[i].Item.Seq != o.FreebieTriggers[i].Item.Seq) { return false; } }
                for (int i = 0; i < FreebieTargets.Length; i++) { if (FreebieTargets[i].Item.Seq != o.FreebieTargets[i].Item.Seq) { return false; } }
                return true;
            }
        }
        /// <summary>
        /// Splits lines into trigger and target lists and orders each one; a line that is both
        /// appears in both lists.
        /// </summary>
        class TriggersAndTargets {
            public FreebieBundle.Accumulator[] Triggers { get; set; }
            public FreebieBundle.Accumulator[] Targets { get; set; }
            public TriggersAndTargets(FreebieBundle.Accumulator[] orderLines) {
                var triggers = new List<FreebieBundle.Accumulator>();
                var targets = new List<FreebieBundle.Accumulator>();
                foreach (var x in orderLines) { 
                    if (x.IsTriggerItem) { triggers.Add(x); }
                    if (x.IsTargetItem) { targets.Add(x); }
                }
                // Targets order: preferred free-good lines first, then cheaper lines, then fewer
                // unused units, then lower Seq, so the cheapest units tend to be made free.
                targets.Sort((x, y) => {
                    if (x.IsPreferredFreeGoodLine != y.IsPreferredFreeGoodLine) {
		                    int xv = x.IsPreferredFreeGoodLine? 0 : 1;
		                    int yv = y.IsPreferredFreeGoodLine? 0 : 1;
		                    return xv.CompareTo(yv);
	                    }
	                    //Keep items that are both triggers and targets last, to keep UnusedFreebies low
	                    if (x.IsTriggerAndTargetItem != y.IsTriggerAndTargetItem) { return x.IsTriggerAndTargetItem.CompareTo(y.IsTriggerAndTargetItem); }
	                    if (x.FrontlinePrice != y.FrontlinePrice) { return x.FrontlinePrice.CompareTo(y.FrontlinePrice); }
                    if (x.QtyUnusedInBuyXGetYPromos != y.QtyUnusedInBuyXGetYPromos) { return x.QtyUnusedInBuyXGetYPromos.CompareTo(y.QtyUnusedInBuyXGetYPromos); }
                    return x.Seq.CompareTo(y.Seq);
                    });
                // Triggers mirror that order: preferred free-good lines go last, then more unused
                // units and higher Seq break ties. The sort keys are read once here, so later
                // counter changes do not reorder either array.
                triggers.Sort((x, y) => {
                    if (x.IsPreferredFreeGoodLine != y.IsPreferredFreeGoodLine) {
		                    int xv = x.IsPreferredFreeGoodLine? 0 : 1;
		                    int yv = y.IsPreferredFreeGoodLine? 0 : 1;
		                    return -xv.CompareTo(yv);
	                    }
	                    //Keep items that are both triggers and targets last, to keep UnusedFreebies low
	                    if (x.IsTriggerAndTargetItem != y.IsTriggerAndTargetItem) { return x.IsTriggerAndTargetItem.CompareTo(y.IsTriggerAndTargetItem); }
	                    //Trigger most expensive items first
	                    if (x.FrontlinePrice != y.FrontlinePrice) { return y.FrontlinePrice.CompareTo(x.FrontlinePrice); }
                    if (x.QtyUnusedInBuyXGetYPromos != y.QtyUnusedInBuyXGetYPromos) { return y.QtyUnusedInBuyXGetYPromos.CompareTo(x.QtyUnusedInBuyXGetYPromos); }
                    return y.Seq.CompareTo(x.Seq);
                    });

                this.Triggers = triggers.ToArray();
                this.Targets = targets.ToArray();
            }
        }
        /// <summary>
        /// Builds Buy X Get Y bundles by changing accumulator counters, then turns the bundles into
        /// free-goods discounts.
        /// </summary>
        private static class BuyXGetYCalculator {
            /// <summary>
            /// Lazy iterator that yields one bundle per pass until triggers run short. State
            /// changes happen as it is advanced, including the adjustment after each yield, so
            /// callers must enumerate it to the end.
            /// </summary>
            private static IEnumerable<FreebieBundle> GetFreebieBundles(PromoSection v, FreebieBundle.Accumulator[] triggers, FreebieBundle.Accumulator[] targets) {
                if (!triggers.Any()) { yield break; }
                
                ILookup<int, FreebieBundle.Accumulator> availableTriggersInEachGroup = null;
                ILookup<int, FreebieBundle.Accumulator> availableTrigersForEachItem = null;

                // Sections with no nonzero group minimums skip the group check entirely.
                bool triggerGroupsChecked = !v.TriggerGroupsWithNonZeroMinimums.Any();

                while (true) {
                    bool goodSoFar = true;
                    if (v.IsMixAndMatch) {
                        int qtyTriggers = v.QtyX;
                        // On the first pass only, each trigger group with a minimum must supply
                        // it, and those units count toward QtyX; one unmet group ends iteration
                        // with no bundle. If the minimums add up past QtyX, qtyTriggers ends at or
                        // below 0 and the bundle uses just the minimums.
                        if (!triggerGroupsChecked) { 
                            foreach (var grp in v.TriggerGroupsWithNonZeroMinimums) {
                                int triggerQty = v.GetTriggerGroupMinimum(grp);

                                if (availableTriggersInEachGroup == null) {
                                    availableTriggersInEachGroup = triggers.ToLookup(x => x.TriggerGroup);
                                }
                                foreach (var trigger in availableTriggersInEachGroup[grp]
                                    .Where(x => x.QtyUnusedInBuyXGetYPromos > 0)) {
                                    int qty = Math.Min(trigger.QtyUnusedInBuyXGetYPromos, triggerQty);
                                    if (qty > 0) {
                                        trigger.QtyUsedThisPass += qty;
                                        triggerQty -= qty;
                                        qtyTriggers -= qty;
                                        if (triggerQty == 0) { break; }
                                    }
                                }
                                if (triggerQty > 0) {
                                    goodSoFar = false;
                                    break;
                                }
                            }
                            triggerGroupsChecked = true; //group minimums only apply to the first bundle
                        }
                        // Fills the rest of QtyX from any trigger line, in sorted order.
                        if (goodSoFar && qtyTriggers > 0) {
	                        foreach(var trigger in triggers.Where(x=>x.QtyUnusedInBuyXGetYPromos>0)) { 
		                        int qty = Math.Min(trigger.QtyUnusedInBuyXGetYPromos, qtyTriggers);
		                        if (qty > 0) {
			                        trigger.QtyUsedThisPass += qty;
			                        qtyTriggers -= qty;
			                        if (qtyTriggers == 0) { break; }
		                        }
	                        }
	                        if (qtyTriggers > 0) { goodSoFar = false; }
                        }
                    } else {  //If Only one trigger item allowed ***************************************************************
                        // Each distinct trigger item must supply QtyX on its own;
                        // GetPromoDiscounts passes in one item's lines at a time.
                        if (availableTrigersForEachItem == null) {
                            availableTrigersForEachItem = triggers.ToLookup(x => x.ItemNid);
                        }
	                    foreach(var itemGrp in availableTrigersForEachItem) {
		                    int itemTriggersNeeded = v.QtyX;
		                    foreach(var trigger in itemGrp.Where(x=>x.QtyUnusedInBuyXGetYPromos>0)) {
			                    int qty = Math.Min(trigger.QtyUnusedInBuyXGetYPromos, itemTriggersNeeded);
			                    if (qty > 0) {
				                    trigger.QtyUsedThisPass += qty;
				                    itemTriggersNeeded -= qty;
				                    if (itemTriggersNeeded == 0) { break; };
			                    }
		                    }
		                    if (itemTriggersNeeded > 0) {
			                    goodSoFar = false;
			                    break;
		                    }
	                    }
                    }
                    if (!goodSoFar) { yield break; }

                    //found 1 freebie
                    var availableTriggers = triggers.Where(x => x.QtyUsedThisPass != 0)
                        .Select(x => new FreebieBundle.FreebieTrigger { Item = x, QtyUsedAsTrigger = x.QtyUsedThisPass }).ToArray();
                    // Quantities are saved before QtyUsedThisPass is zeroed below, for the
                    // reversal that follows the yield.
                    var qtyTriggersEarned = availableTriggers.Select(x => x.Item.QtyUsedThisPass).ToArray();
                    foreach (var item in availableTriggers) {
                        // The section's setting decides whether claimed units become full-price
                        // triggers or discount-eligible triggers.
                        if (v.IsFullPriceTriggers) {
                            item.Item.QtyUsedAsTriggerThatMustBeFullPrice += item.Item.QtyUsedThisPass;
                        } else {
                            item.Item.QtyUsedAsTriggerThatMayBeDiscounted += item.Item.QtyUsedThisPass;
                        }
                        item.Item.QtyUsedThisPass = 0;
                    }

                    // Hands out up to QtyY free units over targets in sorted order; a target that
                    // gets 0 before the quota is filled is still recorded.
                    int qtyFreeToGo = v.QtyY;
                    // Refers to the same array, so QtyFree updates reach the shared accumulators,
                    // and QtyAvailableToBeFreeGoods already sees the trigger use just recorded.
                    var copyOfTargets = targets;
                    var freeItems = new List<FreebieBundle.FreebieTarget>();
                    foreach (var x in copyOfTargets) {
                        if (qtyFreeToGo == 0) { break; }
                        int qty = Math.Min(qtyFreeToGo, x.QtyAvailableToBeFreeGoods);
                        qtyFreeToGo -= qty;
                        x.QtyFree += qty;
                        freeItems.Add(new FreebieBundle.FreebieTarget { Item = x, QtyFreeHere = qty});
                    }

                    // E.g. QtyY 2 with only 1 unit placeable gives QtyFree 1 and UnusedFreeQty 1.
                    int qtyFree = v.QtyY - qtyFreeToGo;
                    int unusedFreeQty = qtyFreeToGo;
                    var fb = new FreebieBundle {
                        FreebieTriggers = availableTriggers,
                        FreebieTargets = freeItems.ToArray(),
                        QtyFree = qtyFree,
                        UnusedFreeQty = unusedFreeQty,
                        NbrTimes = 1
                    };
                    yield return fb;

                    // Runs when the caller asks for the next bundle. If nothing was made free, the
                    // triggers stay consumed so the loop still advances, but they move to the
                    // counter that QtyAvailableForStandardPromos ignores, which leaves them open
                    // to standard promos.
                    if (qtyFree == 0) {
                        for (int i = 0; i < availableTriggers.Length; i++) {
                            var accumulator = availableTriggers[i].Item;
                            int qtyUsed = qtyTriggersEarned[i];
                            if (v.IsFullPriceTriggers) {
                                accumulator.QtyUsedAsTriggerThatMustBeFullPrice -= qtyUsed;
                            } else {
                                accumulator.QtyUsedAsTriggerThatMayBeDiscounted -= qtyUsed;
                            }
                            accumulator.QtyUsedAsTriggerWhenOnlyUnusedFreebiesWereEarned += qtyUsed;
                        }
                    }
                }
            }
            /// <summary>
            /// Entry point for Buy X Get Y: filters and classifies the lines, builds bundles, and
            /// prices each free unit at its full frontline price.
            /// </summary>
            public static PromoDiscounts GetPromoDiscounts(PromoSection v, FreebieBundle.Accumulator[] orderLines, HashSet<int> itemNidsCoveredByContractPromos) {
                // Unless this section is a contract promo, lines whose items are covered by
                // contract promos are removed.
                if (!v.IsContractPromo && itemNidsCoveredByContractPromos.Count>0) {
                    orderLines = orderLines.Where(x => !itemNidsCoveredByContractPromos.Contains(x.ItemNid)).ToArray();
                }

                // Clears claims left from earlier passes and recomputes each line's role for this
                // section.
                foreach (var x in orderLines) { x.QtyUsedThisPass = 0; x.SetTriggerStatus(v); }
                var split = new TriggersAndTargets(orderLines);

                // With no triggers nothing can be earned, so an empty result is returned with
                // every collection non-null.
                if (!split.Triggers.Any()) { return new PromoDiscounts { PromoSection = v, TotalDisc = 0m, Discounts = new List<PromoDiscount>(), 
                    UnusedFreebies = new List<UnusedFreebie>(), FreebieBundles = new List<FreebieBundle>() }; }
                var unusedFreebies = new List<UnusedFreebie>();
                var ret = new List<FreebieBundle>();
                // Mix-and-match runs all triggers and targets together, merges repeats by
                // KeyString, and totals unused free units into one entry with no item.
                if(v.IsMixAndMatch) {
                    foreach (var newFreebie in GetFreebieBundles(v, split.Triggers, split.Targets)) {
                        var freebie = ret.Where(x => x.KeyString == newFreebie.KeyString).SingleOrDefault();
                        if (freebie != null) { freebie.NbrTimes += 1; } else { ret.Add(newFreebie); }
                    }
                    int numBogus = ret.Sum(x => x.UnusedFreeQty * x.NbrTimes);
                    if (numBogus>0) { unusedFreebies.Add(new UnusedFreebie(v, numBogus, null)); }
                } else {
                    // Otherwise each trigger item is processed alone and can only make lines of
                    // its own item free; unused free units are reported per item.
                    int[] itemNids = orderLines.Where(x => x.IsTriggerItem).Select(x => x.ItemNid).Distinct().ToArray();
                    var availableTriggers = split.Triggers.ToLookup(x => x.ItemNid);
                    var availableTargets = split.Targets.ToLookup(x => x.ItemNid);
                    foreach (int itemNid in itemNids) {
                        int qtyUnusedFreebies = 0;
                        foreach (var newFreebie in GetFreebieBundles(v, availableTriggers[itemNid].ToArray(), availableTargets[itemNid].ToArray())) {
                            // Merging compares KeyString only, so a repeat adds to NbrTimes of the
                            // first bundle kept, and that bundle's target lines receive the
                            // discount.
                            var freebie = ret.Where(x => x.KeyString == newFreebie.KeyString).SingleOrDefault();
                            if (freebie != null) { freebie.NbrTimes += 1; } else { ret.Add(newFreebie); }
                            qtyUnusedFreebies += newFreebie.UnusedFreeQty;
                        }
                        if (qtyUnusedFreebies > 0) { unusedFreebies.Add(new UnusedFreebie(v, qtyUnusedFreebies, itemNid)); }
                    }

                }
                var discs = new List<PromoDiscount>();
                // Each free unit is discounted by its frontline price; e.g. a bundle repeated 3
                // times with 2 free units at 1.25 gives QtyDiscounted 6 and TotalDisc 7.50.
                foreach (var freebie in ret) {
                    foreach (var item in freebie.FreebieTargets.Where(x => x.QtyFreeHere > 0)) {
                        decimal rebate = v.GetUnitRebate(item.Item.ItemNid);
                        discs.Add( new PromoDiscount {
                            OrderLine = item.Item.OrderLine,
                            RebateAmount = rebate,
                            QtyDiscounted = freebie.NbrTimes * item.QtyFreeHere,
                            UnitDisc = item.Item.FrontlinePrice,
                            });
                    }
                }
                decimal total = discs.Sum(x => x.TotalDisc);
                var pDiscounts = new PromoDiscounts { PromoSection = v, TotalDisc = total, Discounts = discs, UnusedFreebies = unusedFreebies, FreebieBundles = ret };
                return pDiscounts;
            }
        }



        #endregion
        /// <summary>
        /// Discount for one line; TotalDisc is QtyDiscounted times UnitDisc, and is negative for
        /// fees.
        /// </summary>
        internal class PromoDiscount {
            public OrderLine OrderLine { get; set; }
            public int QtyDiscounted { get; set; }
            public decimal UnitDisc { get; set; }
            public decimal RebateAmount { get; set; }
            public decimal TotalDisc { get { return QtyDiscounted * UnitDisc; } }
        }

        /// <summary>
        /// Result for one section; NbrUnusedFreebies counts UnusedFreebie entries, not free units,
        /// and FreebieBundles is null for standard promos.
        /// </summary>
        internal class PromoDiscounts {
            public PromoSection PromoSection { get; set; }
            public decimal TotalDisc { get; set; }
            public int NbrUnusedFreebies { get { return UnusedFreebies.Count; } }
            public int TotalQtyDiscounted { get { return Discounts.Sum(x => x.QtyDiscounted); } }
            public ICollection<PromoDiscount> Discounts { get; set; }
            public ICollection<UnusedFreebie> UnusedFreebies { get; set; }
            public ICollection<FreebieBundle> FreebieBundles { get; set; }

        }
    }
}
