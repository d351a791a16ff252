/*
 * Keeps running totals per alt-pack family, converting each item's quantity into a CaseQty with
 * that item's pack conversion so that different packs of one family add together. Conversions are
 * fetched once per item through the supplied delegate and cached in AllMyAltPackConversions, which
 * the remaining-quantity breakdown later reads to find the packs seen in a family. TakeQty turns a
 * family total back into whole packs of the asked item and subtracts what it takes. TakeExactQty
 * and TakeRemainingNonZeroItemQtys are built on TakeQty and AddQty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace sollevik {
	public class ItemAltPackAccumulator {
		public class MyAltPackConversion {
			public int ItemNid { get; set; }
			public int AltPackFamilyNid { get; set; }
			public AltPackConversion AltPackConversion { get; set; }

			public MyAltPackConversion(int altPackFamilyNid, int itemNid, AltPackConversion altPackConversion) {
				AltPackFamilyNid = altPackFamilyNid;
				ItemNid = itemNid;
				AltPackConversion = altPackConversion;
			}
		}

		private readonly Func<int, MyAltPackConversion> _getMyAltPackConversionForItemNid;
		private readonly Dictionary<int, CaseQty> _totals = new Dictionary<int, CaseQty>();
		/// <summary>
		/// This cache is filled lazily by GetMyAltPackConversion, and TakeRemainingNonZeroItemQtys
		/// reads it as the list of packs known for each family.
		/// </summary>
		public Dictionary<int, MyAltPackConversion> AllMyAltPackConversions = new Dictionary<int, MyAltPackConversion>();
		public ItemAltPackAccumulator(Func<int, MyAltPackConversion> getMyAltPackConversionForItemNid) {
			_getMyAltPackConversionForItemNid = getMyAltPackConversionForItemNid;
		}

		private MyAltPackConversion GetMyAltPackConversion(int ItemNid) {
			if (!AllMyAltPackConversions.ContainsKey(ItemNid)) {
				AllMyAltPackConversions[ItemNid] = _getMyAltPackConversionForItemNid(ItemNid);
			}
			return AllMyAltPackConversions[ItemNid];
		}


		public class ItemQty {
			public int ItemNid { get; set; }
			public int Qty { get; set; }
			public ItemQty(int itemNid, int qty) {
				ItemNid = itemNid;
				Qty = qty;
			}
		}

		public void AddAltPackConfiguration(int itemNid) {   //We set the primary pack item's dated allocations all to zero.
			// Adding zero caches the item's conversion and creates a zero total for its family if
			// none exists, so the pack becomes visible to TakeRemainingNonZeroItemQtys without
			// changing any quantity.
			AddQty(itemNid, 0);
		}

		public void AddQty(int ItemNid, int Qty) {
			var myAltPackConversion = GetMyAltPackConversion(ItemNid);
			var caseQty = new CaseQty(Qty, myAltPackConversion.AltPackConversion);
			var altPackFamilyNid = myAltPackConversion.AltPackFamilyNid;
			if (_totals.ContainsKey(altPackFamilyNid)) {
				_totals[altPackFamilyNid] = _totals[altPackFamilyNid] + caseQty;
			} else {
				_totals[altPackFamilyNid] = caseQty;
			}
		}

		private CaseQty GetAltPackFamilyNidQty(int AltPackFamilyNid) {
			return _totals.ContainsKey(AltPackFamilyNid) ? _totals[AltPackFamilyNid] : CaseQty.Zero;
		}

		public int TakeQty(int itemNid, int maxQty) {
			if (maxQty < 0)
				return TakeNegativeQty(itemNid, maxQty);
			var myAltPackConversion = GetMyAltPackConversion(itemNid);
			var altPackFamilyNid = myAltPackConversion.AltPackFamilyNid;
			// Converts the family total into whole packs of this item: if the total casts to 2.5
			// and one pack of this item casts to 1.0, the quotient truncates toward zero to 2, and
			// -2.5 would become -2.
			double altPackFamilyQty = (double)GetAltPackFamilyNidQty(altPackFamilyNid);
			double thisItemAltPackFractionOfFamily = (double)new CaseQty(1, myAltPackConversion.AltPackConversion);
			var qtyPerThisItemPack = (int)Decimal.Truncate((decimal)(altPackFamilyQty / thisItemAltPackFractionOfFamily));
			// The smaller of the available packs and the request is taken and subtracted, so with
			// 2 available and maxQty 5 it takes 2.
			int qtyToTake = qtyPerThisItemPack < maxQty ? qtyPerThisItemPack : maxQty;
			AddQty(itemNid, -qtyToTake);
			return qtyToTake;
		}

		private int TakeNegativeQty(int ItemNid, int MinQty) {
			var myAltPackConversion = GetMyAltPackConversion(ItemNid);
			var altPackFamilyNid = myAltPackConversion.AltPackFamilyNid;
			double altPackFamilyQty = (double)GetAltPackFamilyNidQty(altPackFamilyNid);
			double thisItemAltPackFractionOfFamily = (double)new CaseQty(1, myAltPackConversion.AltPackConversion);
			var qtyPerThisItemPack = (int)Decimal.Truncate((decimal)(altPackFamilyQty / thisItemAltPackFractionOfFamily));
			// This mirrors TakeQty for negative requests by keeping the larger value, so with -2
			// available and MinQty -5 it takes -2, and subtracting that adds 2 back to the family
			// total.
			int qtyToTake = MinQty < qtyPerThisItemPack ? qtyPerThisItemPack : MinQty;
			AddQty(ItemNid, -qtyToTake);
			return qtyToTake;
		}

		/// <summary>
		/// Qty is always reported: when TakeQty falls short, the shortfall is subtracted anyway, so
		/// taking 5 when only 2 are available removes 5 in all and can leave the family total
		/// negative.
		/// </summary>
		public int TakeExactQty(int ItemNid, int Qty) {
			if (Qty < 0)
				return TakeExactNegativeQty(ItemNid, Qty);
			var qtyTaken = TakeQty(ItemNid, Qty);
			if (qtyTaken == Qty)
				return Qty;
			var remainder = qtyTaken - Qty;
			AddQty(ItemNid, remainder);
			return Qty;
		}

		private int TakeExactNegativeQty(int ItemNid, int Qty) {
			// A negative Qty makes TakeQty route to TakeNegativeQty, and then the same difference
			// adjustment is made.
			var qtyTaken = TakeQty(ItemNid, Qty);
			if (qtyTaken == Qty)
				return Qty;
			var remainder = qtyTaken - Qty;
			AddQty(ItemNid, remainder);
			return Qty;
		}

		public bool HasRemainingNonZeroItemQtys {
			// This counts negative totals as remaining too; DateCodeAccumulator uses it to skip
			// date codes that are used up.
			get { return _totals.Any(x => !x.Value.IsZero); }
		}

		public IEnumerable<ItemQty> TakeRemainingNonZeroItemQtys() {
			return TakeRemainingNonZeroItemQtys(true, false, false);
		}

		//returnInPrimaryPacksIfNoLooseRemainder:
		//EXAMPLE.  On a no lot item with altPackConversions of {normal pack: 1, primary pack: 12, and pallet: 10000} and 12 loose EA, TakeRemainingNonZeroItemQtys("normal") would return {normal pack (eg, each): 0, primary pack: 1;}
		//That's probably an unexpected result.  Passing returnInPrimaryPacksIfNoLooseRemainder = true will yield the expected value of 1 primary pack and no loose.
		//The chance of any quantity system contaminant should be prevented in a TakeReamainingMethod so passing returnInPrimaryPacksIfNoLooseRemainder defaults to true 
		//for the TakeRemainingNonZeroItemQtys(bool returnInPrimaryPacksIfNoLooseRemainder = true, bool returnPalletsInPrimaryPacks = false, bool returnLooseInPrimaryPacks = false) method.
		public IEnumerable<ItemQty> TakeRemainingNonZeroItemQtys(bool returnInPrimaryPacksIfNoLooseRemainder, bool returnPalletsInPrimaryPacks = false, bool returnLooseInPrimaryPacks = false) {
			// The totals are copied with ToArray before the loop because TakeQty and AddQty write
			// to _totals while it runs, and each CaseQty here keeps the starting value of its
			// family.
			var AltPackFamNidQtys = _totals.Select(x => new { AltPackFamilyNid = x.Key, CaseQty = x.Value }).Where(x => !x.CaseQty.IsZero).ToArray();
			foreach (var AltPackFamNidQty in AltPackFamNidQtys) {
				var altPackFamilyNid = AltPackFamNidQty.AltPackFamilyNid;
				var caseQty = AltPackFamNidQty.CaseQty;
				// With no remainder, the whole total is returned as one ItemQty keyed by the
				// family nid, and its count is taken from the Decimal value; AddQty then looks up
				// and caches a conversion under that family nid.
				var hasRemainder = !((caseQty.Qty % caseQty.Fraction) == 0);
				if(returnInPrimaryPacksIfNoLooseRemainder && !hasRemainder) {
					var primaryPackQty = (int)caseQty.Decimal;
					AddQty(altPackFamilyNid, -primaryPackQty);
					yield return new ItemQty(altPackFamilyNid, primaryPackQty);
					continue;
				}
				var myAltPackConversions = AllMyAltPackConversions.Values.Where(x => x.AltPackFamilyNid == altPackFamilyNid).ToList();
				// Conversions above 1 are dropped, and when no case-count-one pack is left, the
				// conversion fetched for the family nid is added as the pack that takes the rest.
				if (returnPalletsInPrimaryPacks) myAltPackConversions.RemoveAll(x => (double)x.AltPackConversion > 1);
				if (returnPalletsInPrimaryPacks || returnLooseInPrimaryPacks) {
					if (!myAltPackConversions.Any(x => x.AltPackConversion.IsCasecountOne))
						myAltPackConversions.Add(GetMyAltPackConversion(altPackFamilyNid));
				}
				// The largest conversion goes first, so bigger packs take as much as they can
				// before smaller ones take what is left.
				foreach (var conversion in myAltPackConversions.OrderByDescending(x => (double)x.AltPackConversion)) {
					// The limit is picked by the sign of the total so that the min or max in
					// TakeQty always selects the pack count itself: each conversion takes every
					// whole pack of the current total, keeping its sign.
					if (AltPackFamNidQty.CaseQty.IsNegative) {
						var qtyTaken = TakeQty(conversion.ItemNid, int.MaxValue);
						if (qtyTaken == 0) continue; //so we don't yield.
						yield return new ItemQty(conversion.ItemNid, qtyTaken);
					} else {
						var qtyTaken = TakeQty(conversion.ItemNid, int.MinValue);
						if (qtyTaken == 0) continue;	//so we don't yield.
						yield return new ItemQty(conversion.ItemNid, qtyTaken);
					}
				}
			}
		}
	}
}
