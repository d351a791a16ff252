/*
 * Holds one placement-and-pickup record as read-only values and turns it into a token blob string
 * and back. The value constructor sets every property. ToBlob writes each property under a
 * one-letter token taken from the private enum. The string constructor walks TokenBlob.Tokens and
 * copies each known token back into its property, so a blob made by ToBlob reads back into the
 * same field values.
 */
using System;
using MobileDatabase.Upload;

namespace MobileDatabase
{
    public class POSPlacementPickup
    {
        public int POSRequestNid { get; private set; }
        public int CusNid { get; private set; }
        public int EmpNid { get; private set; }
        public int ItemNid { get; private set; }
        public int Qty { get; private set; }
        public DateTime EntryTime { get; private set; }
        public DateTime PickupDate { get; private set; }
        public DateTime PlacedDate { get; private set; }
        public string PlacementNote { get; private set; }

        /// <summary>
        /// Writes all nine properties, each tagged with its enum letter. The reader matches fields
        /// by token rather than by position, so it does not rely on the order written here.
        /// </summary>
        public string ToBlob()
        {
            var blob = new TokenBlob();
            blob.AddInt((char)eToken.POSRequestNid, this.POSRequestNid);
            blob.AddInt((char)eToken.CusNid, this.CusNid);
            blob.AddInt((char)eToken.EmpNid, this.EmpNid);
            blob.AddInt((char)eToken.ItemNid, this.ItemNid);
            blob.AddInt((char)eToken.Qty, this.Qty);
            blob.AddDateTime((char)eToken.EntryTime, this.EntryTime);
            blob.AddDateTime((char)eToken.PickupDate, this.PickupDate);
            blob.AddDateTime((char)eToken.PlacedDate, this.PlacedDate);
            blob.AddString((char)eToken.PlacementNote, this.PlacementNote);

            return blob.ToString();
        }

        public POSPlacementPickup(int posRequestNid, int cusNid, int empNid, int itemNid, int qty, DateTime entryTime, DateTime pickupDate, DateTime placedDate, string placementNote)
        {
            this.POSRequestNid = posRequestNid;
            this.CusNid = cusNid;
            this.EmpNid = empNid;
            this.ItemNid = itemNid;
            this.Qty = qty;
            this.EntryTime = entryTime;
            this.PickupDate = pickupDate;
            this.PlacedDate = placedDate;
            this.PlacementNote = placementNote;
        }

        /// <summary>
        /// A property whose token never appears keeps its default: 0, default(DateTime), or a null
        /// note. Tokens missing from the enum match no case and are ignored. If a token repeats,
        /// the last value read wins.
        /// </summary>
        public POSPlacementPickup(string blob)
        {
            foreach (var posField in TokenBlob.Tokens(blob))
            {
                eToken token = (eToken)posField.Token;
                switch (token)
                {
                    case eToken.POSRequestNid: this.POSRequestNid = posField.IntValue; break;
                    case eToken.CusNid: this.CusNid = posField.IntValue; break;
                    case eToken.EmpNid: this.EmpNid = posField.IntValue; break;
                    case eToken.ItemNid: this.ItemNid = posField.IntValue; break;
                    case eToken.Qty: this.Qty = posField.IntValue; break;
                    case eToken.EntryTime: this.EntryTime = posField.DateTimeValue; break;
                    case eToken.PickupDate: this.PickupDate = posField.DateTimeValue; break;
                    case eToken.PlacedDate: this.PlacedDate = posField.DateTimeValue; break;
                    case eToken.PlacementNote: this.PlacementNote = posField.StringValue; break;
                }
            }
        }

        /// <summary>
        /// These letters are the keys stored in the blob. Changing one means blobs already written
        /// with the old letter no longer fill that property. The enum is private, so the same
        /// letter may stand for a different field in another record type.
        /// </summary>
        private enum eToken
        {
            POSRequestNid = 'p',
            CusNid = 'c',
            EmpNid = 'e',
            ItemNid = 'i',
            Qty = 'q',
            EntryTime = 't',
            PickupDate = 'x',
            PlacedDate = 'y',
            PlacementNote = 'n',
        }
    }
}
