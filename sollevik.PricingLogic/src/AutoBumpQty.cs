/*
 * Immutable value holding two item ids and a quantity, with equality defined over all three
 * fields.
 */
using System;


namespace sollevik.PricingLogic {
	public struct AutoBumpQty : IEquatable<AutoBumpQty> {
		public int ItemNid { get; private set; }
		public int ItemNid2 { get; private set; }
		public int Qty { get; private set; }
		/// <summary>
		/// Chaining to this() zero-initialises the struct so the auto-property setters may run in
		/// the constructor.
		/// </summary>
		public AutoBumpQty(int itemNid, int itemNid2, int qty) : this() {
			ItemNid = itemNid;
			ItemNid2 = itemNid2;
			Qty = qty;
		}
		public bool Equals(AutoBumpQty other) {
			return ItemNid == other.ItemNid && ItemNid2 == other.ItemNid2 && Qty == other.Qty;
		}
		public override bool Equals(object obj) {
			// Null or any other type gives false.
			return (obj is AutoBumpQty) && Equals((AutoBumpQty) obj);
		}
		public override int GetHashCode() {
			// Only ItemNid is hashed. Equal values share it, so hashes agree, while values
			// differing only in ItemNid2 or Qty land on the same hash.
			return ItemNid;
		}
		public static bool operator ==(AutoBumpQty left, AutoBumpQty right) {
			return left.Equals(right);
		}
		public static bool operator !=(AutoBumpQty left, AutoBumpQty right) {
			return !left.Equals(right);
		}
	}
}
