/*
 * Sums order line quantities per item nid and answers the quantity questions that pricing and
 * promotions ask: raw and case quantities, weight-based price level tests, and auto bump
 * quantities. Variants are built as new instances rather than by changing one: a copy without
 * contract items, a copy with keg conversions folded into target items, and a combined copy across
 * the orders of one stop. The nested static OneStopTriggers holds process-wide state.
 * SetOneStopOrders builds each order's quantities, and GetTotalTriggerQtys then replaces one
 * order's entry and merges every non-excluded order. ClearOneStopOrders, or a set of one order or
 * fewer, turns merging off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace sollevik.PricingLogic
{
    public class TriggerQtys
    {
        private readonly IDatabaseCache _databaseCache;

        /// <summary>
        /// These are the live keys of _qtys, not a snapshot.
        /// </summary>
        public IEnumerable<int> ItemNids
        {
            get { return _qtys.Keys; }
        }

        /// <summary>
        /// On a stored one-stop entry this flag keeps that order out of the merge. On the instance
        /// passed to GetTotalTriggerQtys it makes that call return the instance unmerged.
        /// </summary>
        public bool ExcludeFromOneStopDiscounting { get; set; }

        public override string ToString()
        {
            // Sorting by item nid makes equal contents print the same text, for example "#5=2
            // #12=10".
            var text = string.Join(" ",
                _qtys
                    .OrderBy(x => x.Key)
                    .Select(kv => string.Format("#{0}={1}", kv.Key, kv.Value)).ToArray()
                    );
            return text;
        }

        public string ToDebugString()
        {
            var text = ToString();

            if (ExcludeFromOneStopDiscounting)
            {
                text = "ExcludedFromOneStop!" + text;
            }

            return text;
        }

        /// <summary>
        /// Maps item nid to summed quantity. The private constructor and the null branch of the
        /// one-stop constructor reuse another dictionary instance instead of copying it.
        /// </summary>
        private readonly Dictionary<int, int> _qtys = new Dictionary<int, int>();

        internal TriggerQtys(IDatabaseCache databaseCache)
        {
            _databaseCache = databaseCache;
        }

        /// <summary>
        /// Takes the given dictionary as is; GetCopyAccountingForKegConversions uses it to wrap its
        /// freshly built result.
        /// </summary>
        private TriggerQtys(IDatabaseCache databaseCache, Dictionary<int, int> qtys)
        {
            _databaseCache = databaseCache;
            _qtys = qtys;
        }

        /// <summary>
        /// Takes order lines and makes a simple structure of item nids and their order qtys.
        /// </summary>
        internal TriggerQtys(IDatabaseCache databaseCache, IEnumerable<OrderLine> orderLines)
        {
            _databaseCache = databaseCache;

            // A null line list gives an empty instance, which HasSameItemsAndQuantities treats as
            // equal to null.
            if (orderLines == null)
            {
                // empty list of qtys
                _qtys = new Dictionary<int, int>();
                return;
            }

            foreach (var ol in orderLines)
            {
                // Discount-only lines and lines with preserved pricing add nothing toward
                // triggers.
                if (ol.IsDiscountOnlyLine || ol.PreservePricing) continue;

                var itemNid = ol.ItemNid;
                var qtyOrdered = ol.QtyOrdered;
                var qtyShipped = ol.QtyShipped;

                // Negative quantities are clamped to zero, so returns never lower an item's total.
                if (qtyOrdered < 0) qtyOrdered = 0;
                if (qtyShipped < 0) qtyShipped = 0;

                // Lines with item nid 0 are skipped entirely.
                if (itemNid != 0)
                {
                    // In ordered-qty mode the larger of the two counts is used: ordered 10 and
                    // shipped 8 gives 10, ordered 5 and shipped 7 gives 7. Otherwise only the
                    // shipped count is used, 8 in the first case.
                    var thisQty = (_databaseCache.UseQtyOrderedForPricingAndPromos || ol.BasePricesAndPromosOnQtyOrdered) ? Math.Max(qtyOrdered, qtyShipped) : qtyShipped;
                    int existingQty;
                    if (!_qtys.TryGetValue(itemNid, out existingQty))
                    {
                        existingQty = 0;
                    }

                    // Several lines for the same item add up: lines of 3 and 4 give 7.
                    _qtys[itemNid] = thisQty + existingQty;
                }
            }
        }

        /// <summary>
        /// Assemble a new TriggerQtys object from the passed one, but including more qtys from all the OneStop orders in hand
        /// </summary>
        /// <param name="triggerQtys"></param>
        /// <param name="oneStopTriggerQtys"></param>
        internal TriggerQtys(TriggerQtys triggerQtys, int orderNumber, Dictionary<int, TriggerQtys> oneStopTriggerQtys)
        {
            // Without one-stop data this instance shares the source's dictionary.
            if (oneStopTriggerQtys == null)
            {
                _databaseCache = triggerQtys._databaseCache;
                _qtys = triggerQtys._qtys;
                return;
            }

            var combinedQtys = new Dictionary<int, int>();

            foreach (var oneStopTQs in oneStopTriggerQtys)
            {
                // Orders flagged as excluded contribute nothing to the combined totals.
                if (oneStopTQs.Value.ExcludeFromOneStopDiscounting) continue;
                // For the current order the passed-in quantities are used instead of the stored
                // entry. Example: item 5 is 2 here and 3 on another order of the stop, so the
                // combined total is 5.
                var currentOrderQtys = oneStopTQs.Key == orderNumber ? triggerQtys._qtys : oneStopTQs.Value._qtys;
                foreach (var oneStopTQ in currentOrderQtys)
                {
                    int existing;
                    if (!combinedQtys.TryGetValue(oneStopTQ.Key, out existing))
                        combinedQtys[oneStopTQ.Key] = oneStopTQ.Value;
                    else
                        combinedQtys[oneStopTQ.Key] += oneStopTQ.Value;
                }
            }

            _databaseCache = triggerQtys._databaseCache;
            _qtys = combinedQtys;
        }

        /// <summary>
        /// Assemble a new TriggerQtys of a specified object with all the items removed that are specified with qtys in the second collection ... so this is
        /// a "contract item order counter".  Tell it about the contract items and we'll make a TQ for all the items heading into the OrderCalculator cache that
        /// aren't the contract items.
        /// </summary>
        /// <param name="triggerQtys"></param>
        private TriggerQtys(TriggerQtys triggerQtys, HashSet<int> itemsOnContractPromos)
        {
            // Copies every item not in the contract set; the source is left unchanged.
            var remainingQtys = new Dictionary<int, int>();
            foreach (var keyAndValue in triggerQtys._qtys)
            {
                if (!itemsOnContractPromos.Contains(keyAndValue.Key))
                {
                    remainingQtys[keyAndValue.Key] = keyAndValue.Value;
                }
            }

            _databaseCache = triggerQtys._databaseCache;
            _qtys = remainingQtys;
        }

        public TriggerQtys GetNonContractTriggerQtys(HashSet<int> itemsOnContractPromos)
        {
            return new TriggerQtys(this, itemsOnContractPromos);
        }

        /// <summary>
        /// Only item quantities are compared; ExcludeFromOneStopDiscounting and keg mappings are
        /// ignored.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Must call the public static version of this method when doing a complete equal.
            var other = obj as TriggerQtys;
            if (other == null)
            {
                return false; // cannot be equal
            }

            if (!HasSameItemsAndQuantities(this, other))
            {
                return false;
            }

            return true;
        }

        public static bool HasSameItemsAndQuantities(TriggerQtys x, TriggerQtys y)
        {
            // Null and empty count as the same, so null compared with an empty instance gives
            // true.
            var xIsMissingOrEmpty = x == null || x._qtys.Count == 0;
            var yIsMissingOrEmpty = y == null || y._qtys.Count == 0;

            if (xIsMissingOrEmpty != yIsMissingOrEmpty)
            {
                // One side is empty but not the other
                return false;
            }

            if (xIsMissingOrEmpty)
            {
                // both sides are empty
                return true;
            }


            // Equal key counts followed by matching every key of x in y is enough to show the key
            // sets are the same.
            if (x.ItemNids.Count() != y.ItemNids.Count())
            {
                return false;
            }

            foreach (var kv in x._qtys)
            {
                if (!y._qtys.ContainsKey(kv.Key))
                {
                    return false;
                }

                if (kv.Value != y.GetQtyOrderedOrShipped(kv.Key))
                {
                    return false;
                }
            }

            foreach (var kv in y._qtys)
            {
                if (!x._qtys.ContainsKey(kv.Key))
                {
                    return false;
                }

                if (kv.Value != x.GetQtyOrderedOrShipped(kv.Key))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Equal instances always have the same item count, so this hash stays consistent with
        /// Equals, although many unequal instances share a value.
        /// </summary>
        public override int GetHashCode()
        {
            return _qtys.Count;
        }

        /// <summary>
        /// An item absent from the totals reads as 0.
        /// </summary>
        public int GetQtyOrderedOrShipped(int itemNid)
        {
            int qty;
            if (!_qtys.TryGetValue(itemNid, out qty))
            {
                return 0;
            }

            return qty;
        }

        /// <summary>
        /// Converts units to cases through the item's alternate pack count. With a count of 12, a
        /// fractional alt pack turns 24 into 2.0, a non-fractional one turns 3 into 36, and a count
        /// of 1 leaves the quantity unchanged.
        /// </summary>
        public double GetCaseQtyOrderedOrShipped(int itemNid)
        {
            var qty = GetQtyOrderedOrShipped(itemNid);
            if (qty == 0) return 0.0;

            var ci = _databaseCache.GetItemInfo(itemNid);

            if (ci.AltPackCasecount == 1)
                return qty;

            if (ci.AltPackIsFractionOfPrimaryPack)
            {
                return (double)qty / ci.AltPackCasecount;
            }

            return qty * ci.AltPackCasecount;
        }

        /// <summary>
        /// Weight is quantity times the item's unit weight; absent items weigh 0 without a lookup.
        /// </summary>
        private decimal GetTotalItemWeight(int itemNid)
	    {
            var qty = GetQtyOrderedOrShipped(itemNid);
            if (qty == 0) return 0;

            var itemInfo = _databaseCache.GetItemInfo(itemNid);
            return qty * itemInfo.ItemWeight;
	    }

        /// <summary>
        /// Returns true if this trigger Qtys includes qualification by weight(for mass qty) or qty alone.
        /// This method takes the itemNid in order to use that as the temple to estimate weight when needed.
        /// </summary>
        public bool IsFrontlinePriceLevelTriggered(PriceSheetHeader priceSheetHeader, PriceSheetHeader.PriceLevelInfo level, int itemNid)
        {
            // The level minimum is compared with either a count or a weight. For mix-and-match
            // sheets it sums every trigger item held here: with trigger items at 4 and 3 and a
            // minimum of 6 the level is triggered, though neither item reaches 6 alone.
            if (!level.IsMinimumBasedOnWeight)
            {
                int qty;
                if (!priceSheetHeader.IsMixAndMatch)
                {
                    qty = GetQtyOrderedOrShipped(itemNid);
                }
                else
                {
                    qty = _qtys.Keys.Where(x => priceSheetHeader.IsTriggerItem(x)).Select(x => GetQtyOrderedOrShipped(x)).Sum();
                }

                return qty >= level.Minimum;
            }
            else
            {
                decimal weight;
                if (!priceSheetHeader.IsMixAndMatch)
                {
                    weight = GetTotalItemWeight(itemNid);
                }
                else
                {
                    weight = _qtys.Keys.Where(x => priceSheetHeader.IsTriggerItem(x)).Select(x => GetTotalItemWeight(x)).Sum();
                }

                return weight >= level.Minimum;
            }
        }

		/// <summary>
		/// For mix-and-match sections the quantities of trigger items and their related alt packs
		/// are summed; otherwise only the given item counts.
		/// </summary>
		public int GetQtyForAutoBumpRule(PromoSection promoSection, int itemNid)
		{
			if (!promoSection.IsMixAndMatch)
			{
				return GetQtyOrderedOrShipped(itemNid);
			}

			return _qtys.Keys.Where(x => promoSection.IsTriggerItemOrRelatedAltPack(x)).Select(x => GetQtyOrderedOrShipped(x)).Sum();
		}

        /// <summary>
        /// Callers get an empty array instead of null when no mappings were recorded.
        /// </summary>
        public IEnumerable<KegMapping> GetAllKegMappings()
        {
            if (AllKegMappings == null)
            {
                return new KegMapping[0];
            }

            return AllKegMappings;
        }

        /// <summary>
        /// Set only by GetCopyAccountingForKegConversions.
        /// </summary>
        KegMapping[] AllKegMappings;

        public class KegMapping
        {
            public KegConversion KegConversion { get; set; }
            public int FromQty { get; set; }
            public double ToQty { get; set; }
        }

        /// <summary>
        /// Returns src itself, not a copy, when there are no conversions, no promo trigger items,
        /// no conversion into those items, or no conversion from any item held here.
        /// </summary>
        public static TriggerQtys GetCopyAccountingForKegConversions(TriggerQtys src, KegConversions Conversions,
            IEnumerable<int> _PromoTriggerItemNids)
        {
            if (Conversions == null)
            {
                return src;
            }

            var promoTriggerItemNids = _PromoTriggerItemNids.ToArray();
            if (!promoTriggerItemNids.Any())
            {
                return src;
            }

            if (!Conversions.HasConversionsToAnyOfTheseItemNids(promoTriggerItemNids))
            {
                return src;
            }

            if (!Conversions.HasConversionsFromAnyOfTheseItemNids(src._qtys.Keys))
            {
                return src;
            }

            var conversionsByFromItemNid = Conversions.GetKegConversions(promoTriggerItemNids).ToLookup(x => x.FromItemNid);

            var newQtys = new Dictionary<int, double>();
            var kegMappings = new List<KegMapping>();
            foreach (var kv in src._qtys)
            {
                var itemNid = kv.Key;
                double qty = kv.Value;

                // Only the first conversion listed for a source item is applied.
                var conversion = conversionsByFromItemNid[itemNid].FirstOrDefault();
                if (conversion != null)
                {
                    itemNid = conversion.ToItemNid;
                    // Example: 3 of the source item with multiplier 0.5 becomes 1.5 of the target
                    // item. Items without a conversion are recorded with a multiplier of 1.0.
                    qty *= conversion.Multiplier;
                    kegMappings.Add(new KegMapping { KegConversion = conversion, FromQty = kv.Value, ToQty = qty });
                }
                else
                {
                    kegMappings.Add(new KegMapping { KegConversion = new KegConversion { FromItemNid = itemNid, ToItemNid = itemNid, Multiplier = 1.0 }, FromQty = kv.Value, ToQty = kv.Value });
                }

                // A converted quantity adds to any quantity already held for the target item: 2
                // ordered plus 1.5 converted gives 3.5.
                if (newQtys.ContainsKey(itemNid))
                {
                    newQtys[itemNid] += qty;
                }
                else
                {
                    newQtys[itemNid] = qty;
                }
            }

            // Totals are truncated to int only after summing, so 3.5 becomes 3.
            var newQtysAsInt = newQtys.Select(x => new { ItemNid = x.Key, Qty = (int)x.Value }).ToDictionary(x => x.ItemNid, x => x.Qty);
            var results = new TriggerQtys(src._databaseCache, newQtysAsInt);
            // Every source item adds one mapping, so mappings exist whenever src held any item.
            if (kegMappings.Any()) results.AllKegMappings = kegMappings.ToArray();
            return results;
        }

        public static class OneStopTriggers
        {
            /// <summary>
            /// This state is static, so it is shared by every caller in the process until it is set
            /// again or cleared.
            /// </summary>
            static Dictionary<int, TriggerQtys> _oneStopTriggerQtys;

            public static void SetOneStopOrders(IDatabaseCache databaseCache, Order[] oneStopOrders)
            {
                // If we aren't doing OneStops for anything, clear out the old content of this Dictionary and set the ref to null
                // If we were given any orders to store, rebuild this dictionary from scratch

                if (oneStopOrders.Length <= 1)
                {
                    _oneStopTriggerQtys = null;
                    return;
                }

                // The dictionary is rebuilt from scratch on every call with two or more orders.
                _oneStopTriggerQtys = new Dictionary<int, TriggerQtys>();

                foreach (var o in oneStopOrders)
                {
                    // Automatic free goods lines are left out, so they never count toward
                    // triggers.
                    var tq = new TriggerQtys(databaseCache, o.OrderLines.Where(x => !x.AutoFreeGoodsLine));
                    tq.ExcludeFromOneStopDiscounting = databaseCache.OrderTypeIsExcludedFromOneStopDiscounting(o.OrderTypeNid);
                    _oneStopTriggerQtys[o.OrderNumber] = tq;
                }
            }

            public static void ClearOneStopOrders()
            {
                _oneStopTriggerQtys = null;
            }

            internal static TriggerQtys GetTotalTriggerQtys(int orderNumber, TriggerQtys triggerQtys)
            {
                if (triggerQtys == null)
                {
                    return null;
                }

                // The quantities are returned unmerged when no one-stop state exists, the order is
                // not part of the stop, or the order is excluded.
                if (_oneStopTriggerQtys == null || !_oneStopTriggerQtys.ContainsKey(orderNumber) || triggerQtys.ExcludeFromOneStopDiscounting)
                {
                    return triggerQtys;
                }

                // Stores this order's latest quantities so that later calls for other orders of
                // the stop merge them.
                _oneStopTriggerQtys[orderNumber] = triggerQtys;

                var combinedTriggerQtys = new TriggerQtys(triggerQtys, orderNumber, _oneStopTriggerQtys);
                return combinedTriggerQtys;
            }

            /// <summary>
            /// Lists each stored order number with its quantities and exclusion marker.
            /// </summary>
            internal static string GetDebugString()
            {
                if (_oneStopTriggerQtys == null)
                {
                    return "NULL one stop trigger qtys";
                }

                var sb = new StringBuilder();
                foreach (var tque in _oneStopTriggerQtys)
                {
                    sb.AppendLine(string.Format("{0}::{1}", tque.Key, tque.Value.ToDebugString()));
                }

                return sb.ToString();
            }
        }
	}
}
