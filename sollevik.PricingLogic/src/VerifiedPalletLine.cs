/*
 * Converts a verified pallet line (order number, pallet ID, item nid) to and from a text blob
 * whose fields are separated by '!'.
 */
using System;

namespace sollevik.PricingLogic
{
	public class VerifiedPalletLine
	{
		public int OrderNumber {
			get; private set;
		}

		public string PalletID {
			get; private set;
		}

		public int ItemNid {
			get; private set;
		}

		public VerifiedPalletLine(int OrderNumber, string PalletID, int ItemNid)
		{
			this.OrderNumber = OrderNumber;
			this.PalletID = PalletID;
			this.ItemNid = ItemNid;
		}

		/// <summary>
		/// For example, "12!P7!40" gives order 12, pallet P7 and item 40. Extra fields are ignored,
		/// and a non-numeric first or third field is rethrown with the blob attached.
		/// </summary>
		public static VerifiedPalletLine FromBlob(string blob)
		{
			string[] fields = blob.Split('!');
			if (fields.Length < 3) {
				throw new Exception("Verified pallet line missing field(s). The blob was " + blob);
			}
			try {
				return new VerifiedPalletLine(int.Parse(fields[0]), fields[1], int.Parse(fields[2]));
			} catch (Exception e) {
				throw new Exception("Verified pallet line failed to deblob. The blob was " + blob, e);
			}
		}

		public static string ToBlob(VerifiedPalletLine vpl)
		{
			// The pallet ID is written as is, so one containing '!' will not read back as the same
			// fields.
			return String.Format("{0}!{1}!{2}", vpl.OrderNumber, vpl.PalletID, vpl.ItemNid);
		}
	}
}
