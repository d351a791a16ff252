/*
 * Tracks quantities per date code, grouped by each item's alt-pack family, and hands them back
 * oldest-first or freshest-first. Add sends each quantity through the conversion lookup to a
 * per-family map of date code to ItemAltPackAccumulator. TakeDates then walks that family's date
 * codes in order, taking from each one until the request is met. The same lookup delegate goes to
 * every inner accumulator, so the family grouping here and the pack conversion inside them agree.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace sollevik {
	public class DateCodeAccumulator {
		public class DateCodeQty {
			public ShortDate? DateCode;
			public int Qty;
		}
		private readonly Func<int, ItemAltPackAccumulator.MyAltPackConversion> _getMyAltPackConversionForItemNid;
		private readonly Dictionary<int, Dictionary<ShortDate?, ItemAltPackAccumulator>> _dateCodesByAltPackFamilyNid = new Dictionary<int, Dictionary<ShortDate?, ItemAltPackAccumulator>>();
		public DateCodeAccumulator(Func<int, ItemAltPackAccumulator.MyAltPackConversion> getMyAltPackConversionForItemNid) {
			_getMyAltPackConversionForItemNid = getMyAltPackConversionForItemNid;
		}

		public void Add(int itemNid, int qty, ShortDate? dateCode) {
			_dateCodesByAltPackFamilyNid.GetOrInitialize(_getMyAltPackConversionForItemNid(itemNid).AltPackFamilyNid, () => new Dictionary<ShortDate?, ItemAltPackAccumulator>())
				.GetOrInitialize(dateCode, () => new ItemAltPackAccumulator(_getMyAltPackConversionForItemNid))
				.AddQty(itemNid, qty);
		}
		
		public IEnumerable<DateCodeQty> TakeOldestDates(int itemNid, int maxQty) {
			return TakeDates(itemNid, maxQty, true);
		}

		public IEnumerable<DateCodeQty> TakeFreshDates(int itemNid, int maxQty) {
			return TakeDates(itemNid, maxQty, false);
		}

		/// <summary>
		/// This runs lazily as an iterator, so quantities leave the accumulators only as the caller
		/// enumerates, and a result that is never enumerated takes nothing.
		/// </summary>
		private IEnumerable<DateCodeQty> TakeDates(int itemNid, int maxQty, bool oldestFirst) {
			var qtyToTake = maxQty;
			var dateCodeAccum = _dateCodesByAltPackFamilyNid.GetOrDefault(_getMyAltPackConversionForItemNid(itemNid).AltPackFamilyNid);
			if (dateCodeAccum == null) yield break;
			var dateCodesOfItem = dateCodeAccum.Where(x => x.Value.HasRemainingNonZeroItemQtys);
			// A null date code sorts before every date, so TakeOldestDates takes from it first and
			// TakeFreshDates takes from it last.
			var orderedDateCodes = oldestFirst ? dateCodesOfItem.OrderBy(x => x.Key) : dateCodesOfItem.OrderByDescending(x => x.Key);
			foreach (var dateCodeKV in orderedDateCodes) {
				var dateCodeQty = new DateCodeQty {
					DateCode = dateCodeKV.Key,
					Qty = dateCodeKV.Value.TakeQty(itemNid, qtyToTake)
				};
				if (dateCodeQty.Qty != 0) {
					qtyToTake -= dateCodeQty.Qty;
					yield return dateCodeQty;
				}
				// For a positive request each take is capped at what is still wanted, so asking 10
				// from date codes holding 4 and 8 of this item yields 4, then 6, and stops.
				if (qtyToTake == 0) break;
			}
		}
	}
}
