/*
 * Represents a quantity change to an item on a pallet of an order. Converts it to and from
 * '!'-separated five-field strings in two layouts. The plain layout stores quantity and reason
 * directly. The pallet-line-change layout stores two quantities whose difference is the
 * adjustment.
 */
using System;

namespace sollevik.PricingLogic
{
	public class DeliveryAdjustment
	{
		public int OrderNumber { get; private set; }
		public string PalletID { get; private set; }
		public int ItemNid { get; private set; }
		public int QtyAdjusted { get; set; }
		public int DeliveryAdjustmentReasonNid { get; private set; }

		public DeliveryAdjustment(int OrderNumber, string PalletID, int ItemNid, int QtyAdjusted, int DeliveryAdjustmentReasonNid)
		{
			this.OrderNumber = OrderNumber;
			this.PalletID = PalletID;
			this.ItemNid = ItemNid;
			this.QtyAdjusted = QtyAdjusted;
			this.DeliveryAdjustmentReasonNid = DeliveryAdjustmentReasonNid;
		}

		/// <summary>
		/// Fields are order, pallet ID, item, then two quantities. For example, "12!P1!7!5!8" gives
		/// QtyAdjusted 8−5 = 3, with reason 0.
		/// </summary>
		public static DeliveryAdjustment FromBlobForPalletLineChange(string blob)
		{
			string[] fields = blob.Split('!');
			// Fields beyond the fifth are ignored. A pallet ID containing '!' would shift the
			// later fields.
			if (fields.Length < 5)
				throw new Exception("Pallet line change missing field(s). The blob was " + blob);
			try
			{
				int qtyAdjusted = int.Parse(fields[4]) - int.Parse(fields[3]);
				return new DeliveryAdjustment(int.Parse(fields[0]), fields[1], int.Parse(fields[2]), qtyAdjusted, 0);
			}
			catch (Exception ex)
			{
				// Any parse failure is rethrown with the blob text and the original exception as
				// inner exception.
				throw new Exception("Pallet line change failed to deblob. The blob was " + blob, ex);
			}
		}

		public static string ToBlobForPalletLineChange(DeliveryAdjustment pal)
		{
			// Writing 0 as the first quantity makes FromBlobForPalletLineChange read back exactly
			// QtyAdjusted. The reason is not written and reads back as 0.
			return string.Format("{0}!{1}!{2}!{3}!{4}", pal.OrderNumber, pal.PalletID, pal.ItemNid, 0, pal.QtyAdjusted);
		}

		public static DeliveryAdjustment FromBlob(string blob)
		{
			string[] fields = blob.Split('!');
			if (fields.Length < 5)
				throw new Exception("Delivery adjustment missing field(s). The blob was " + blob);
			try
            {
                // Any extra fields after the reason are dropped.
                return new DeliveryAdjustment(int.Parse(fields[0]), fields[1], int.Parse(fields[2]), int.Parse(fields[3]), int.Parse(fields[4]));
            }
			catch (Exception ex)
			{
				throw new Exception("Delivery adjustment failed to deblob. The blob was " + blob, ex);
			}
		}

		public static string ToBlob(DeliveryAdjustment da)
		{
			return string.Format("{0}!{1}!{2}!{3}!{4}", da.OrderNumber, da.PalletID, da.ItemNid, da.QtyAdjusted, da.DeliveryAdjustmentReasonNid);
		}
	}
}
