/*
 * Turns an item's sale lines into one readable price summary. GetComboPrices walks the lines in
 * Seq order: all free-goods lines merge into one entry, each priced line starts a new entry, and
 * discount-only lines add to the latest priced entry or stand alone if none exists yet.
 * GetFullDescription prints each entry with ToString, joins them with commas and moves standalone
 * discounts into a trailing additional-discount phrase.
 */
using System.Collections.Generic;
using System.Linq;
using sollevik;
namespace MobileDatabase.Download {
	public class ComboPrice {
		public bool IsDelivered { get; set; }
		public int QtyOrdered { get; set; }
		public int QtyCut { get; set; }
		public int QtyShipped { get; set; }
		public Money4Long UnitPrice { get; set; }
		public Money4 UnitDiscPlusCMADotDotDot { get; set; }
		public bool IsDiscountOnly {
			get {
				// A zero unit price with a nonzero discount prints as a discount amount on a
				// quantity.
				return UnitPrice == Money4Long.Zero && UnitDiscPlusCMADotDotDot != Money4.Zero;
			}
		}
		public bool IsFreeGoods {
			get {
				return UnitPrice == (Money4Long) UnitDiscPlusCMADotDotDot;
			}
		}
		public override string ToString() {
			if( IsFreeGoods ) {
				// A negative free quantity prints as the bare number, with no free or cut wording.
				if( QtyShipped < 0 ) {
					return eoLocale.Format("{0}", QtyShipped);
				} else if( QtyCut != 0 ) {
					return eoLocale.Format("{0} free ({1} cut)", QtyShipped, QtyCut);
				} else {
					return eoLocale.Format("{0} free", QtyShipped);
				}
			} else if( IsDiscountOnly ) {
				return eoLocale.Format("{0:c} on {1}", UnitDiscPlusCMADotDotDot, QtyShipped);
			} else {
				string format = null;
				if( QtyCut > 0 ) {
					// The format arguments are {1} QtyCut, {2} QtyShipped and {3} the price text
					// built below.
					format = eoLocale.GetText("{2} (after cutting {1}) at {3}");
				} else if( IsDelivered ) {
					format = eoLocale.GetText("{2} at {3}");
				} else {
					format = eoLocale.GetText("{2} at {3}");
				}
				string pricechunk;
				// With a discount, the net price comes first and then its breakdown: a unit price
				// of 5.00 and a discount of 1.00 give 4.00 (5.00 - 1.00) in currency format.
				if( (decimal) UnitDiscPlusCMADotDotDot == 0 ) {
					pricechunk = "{0:c}";
				} else {
					pricechunk = "{0:c} ({1:c} - {2:c})";
				}
				var unitpricechunk =
					string.Format(pricechunk, UnitPrice - (Money4Long) UnitDiscPlusCMADotDotDot, UnitPrice, UnitDiscPlusCMADotDotDot);
				return string.Format
					(format, QtyOrdered, QtyCut, QtyShipped, unitpricechunk);
			}
		}
		public static string GetFullDescription(CusItemSale[] CusItemSales){
			var cip = GetComboPrices(CusItemSales).ToArray();
			// Discount-only entries are taken out of the main list so they are printed once, at
			// the end.
			var discountsOnly = cip.Where(x => x.IsDiscountOnly).ToList();
			if( discountsOnly.Any() ) {
				cip = cip.Where(x => !x.IsDiscountOnly).ToArray();
			}
			var list = new List<string>();
			list.AddRange(cip.Select(x => x.ToString()));
			if( discountsOnly.Count == 1 ) {
				list.Add(string.Format(eoLocale.GetText("additional discount: {0}"), discountsOnly[0]));
			} else if( discountsOnly.Count > 1 ) {
				list.Add(string.Format(eoLocale.GetText("additional discounts: {0}"), string.Join(", ", discountsOnly.Select(x => x.ToString()).ToArray())));
			}
			var text = string.Join(", ", list.ToArray());
			return text;
		}
		public static IEnumerable<ComboPrice> GetComboPrices(IEnumerable<CusItemSale> CusItemSales) {
			ComboPrice cpNormal = null;
			ComboPrice cpFreeGoods = null;
			var cpDiscount = new List<ComboPrice>();
			// Seq order matters because a discount-only line attaches to the priced line seen most
			// recently.
			foreach( var cis in CusItemSales.OrderBy(x => x.Seq) ) {
				if( cis.IsFreeGoods ) {
					if( cpFreeGoods == null ) {
						cpFreeGoods = new ComboPrice {
							IsDelivered = cis.IsDelivered,
							QtyOrdered = cis.QtyOrdered,
							QtyShipped = cis.QtyShipped,
							QtyCut = cis.QtyCut,
						};
					} else {
						cpFreeGoods.QtyOrdered += cis.QtyOrdered;
						cpFreeGoods.QtyCut += cis.QtyCut;
						cpFreeGoods.QtyShipped += cis.QtyShipped;
					}
				} else if( cis.IsDiscountOnly ) {
					if( cpNormal == null ) {
						cpDiscount.Add(new ComboPrice {
							IsDelivered = cis.IsDelivered,
							QtyOrdered = cis.QtyShipped,
							QtyShipped = cis.QtyShipped,
							UnitDiscPlusCMADotDotDot = cis.UnitDiscPlusCMADotDotDot,
						});
					} else {
						cpNormal.UnitDiscPlusCMADotDotDot += cis.UnitDiscPlusCMADotDotDot;
					}
				} else {
					if( cpNormal != null ) {
						// Each priced entry is yielded only when the next priced line arrives,
						// after the discounts that follow it have been added.
						yield return cpNormal;
					}
					cpNormal = new ComboPrice {
						IsDelivered = cis.IsDelivered,
						QtyOrdered = cis.QtyOrdered,
						QtyShipped = cis.QtyShipped,
						QtyCut = cis.QtyCut,
						UnitPrice = cis.UnitPrice,
						UnitDiscPlusCMADotDotDot = cis.UnitDiscPlusCMADotDotDot,
					};
				}
			}
			// Free goods and the last priced entry come out after all lines are read, followed by
			// any discounts that came before the first priced line.
			if( cpFreeGoods != null ) {
				yield return cpFreeGoods;
			}
			if( cpNormal != null ) {
				yield return cpNormal;
			}
			foreach( var item in cpDiscount ) {
				yield return item;
			}
		}
	}
}
