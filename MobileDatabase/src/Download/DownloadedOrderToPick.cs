/*
 * Wraps a downloaded record whose extra field is an encoded order blob; the scanner constructor
 * decodes that blob, and LoadMobileOrder turns RecKey and the blob into an Order through
 * MobileOrderParser.
 */
using CommonTypes;
using sollevik.PricingLogic;

namespace MobileDatabase.Download
{
	public class DownloadedOrderToPick : PlusOptionRecord {
		public string Blob { get; private set; }

		public DownloadedOrderToPick() {}

		public override string ToString() {
			return string.Format("Order #{0}", RecKey);
		}

		internal DownloadedOrderToPick(FieldScanner rr) : base(rr) {
			Blob = Upload.TokenBlob.DecodeSafeMobileString(rr.FetchField());
		}

		public Order LoadMobileOrder(IDatabaseCache databaseCache, OrderCalculatorCache orderCalculatorCache) {
			// RecKey must be an invariant-culture integer such as "1042"; otherwise int.Parse
			// throws.
			int orderNumber = int.Parse(this.RecKey, System.Globalization.CultureInfo.InvariantCulture);
			var order = Upload.MobileOrderParser.FromBlob(databaseCache, orderCalculatorCache, orderNumber, this.Blob);
			return order;
		}
	}
}
