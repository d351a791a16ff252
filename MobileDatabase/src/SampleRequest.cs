/*
 * Holds one customer's sample request and converts it to and from a TokenBlob line. The first
 * constructor copies the given items into an array. The blob constructor reads the tokens in
 * order, setting the header fields and adding one SampleRequestNidQty for each item token. ToBlob
 * writes the header tokens and then a Qty and ItemNid pair for each item, so a blob it writes
 * reads back to the same items in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MobileDatabase.Upload;

namespace MobileDatabase
{
    /// <summary>
    /// The product samples a sales person asks to have left at one customer. An upload keeps at
    /// most one request a customer; uploaded as "@t" lines.
    /// </summary>
    public class SampleRequest
    {
        /// <summary>
        /// Qty comes before ItemNid: each item token closes a line with the last quantity read.
        /// </summary>
        private enum eToken
        {
            CusNid = 'a',
            RequestedByEmpNid = 'b',
            RequestTime = 'c',
            Note = 'd',
            Qty = 'A',
            ItemNid = 'B',
        }

        public int CusNid { get; private set; }
        public int RequestedByEmpNid { get; private set; }
        public DateTime RequestTime { get; private set; }
        public string Note { get; private set; }
        public SampleRequestNidQty[] Items { get; private set; }

        public SampleRequest(int cusNid, int requestedByEmpNid, DateTime requestTime, string note, IEnumerable<SampleRequestNidQty> items)
        {
            this.CusNid = cusNid;
            this.RequestedByEmpNid = requestedByEmpNid;
            this.RequestTime = requestTime;
            this.Note = note;
            // ToArray copies the sequence, so later changes to the caller's list do not change
            // Items.
            this.Items = items.ToArray();
        }

        public SampleRequest(string blob)
        {
            var items = new List<SampleRequestNidQty>();
            // A quantity stays in force until the next Qty token, so an item token with no Qty
            // before it gets 0, and two item tokens after a single Qty both get that quantity.
            int qty = 0;
            foreach (var field in TokenBlob.Tokens(blob))
            {
                // A tag that is not in eToken matches no case and is skipped.
                switch ((eToken)field.Token)
                {
                    case eToken.CusNid: this.CusNid = field.IntValue; break;
                    case eToken.RequestedByEmpNid: this.RequestedByEmpNid = field.IntValue; break;
                    case eToken.RequestTime: this.RequestTime = field.DateTimeValue; break;
                    case eToken.Note: this.Note = field.StringValue; break;
                    case eToken.Qty: qty = field.IntValue; break;
                    case eToken.ItemNid: items.Add(new SampleRequestNidQty(field.IntValue, qty)); break;
                }
            }
            // Items is never null after reading; a blob with no item tokens gives an empty array.
            this.Items = items.ToArray();
        }

        public string ToBlob()
        {
            var b = new TokenBlob();
            b.AddInt((char)eToken.CusNid, this.CusNid);
            b.AddInt((char)eToken.RequestedByEmpNid, this.RequestedByEmpNid);
            b.AddDateTime((char)eToken.RequestTime, this.RequestTime);
            b.AddString((char)eToken.Note, this.Note);
            foreach (var item in this.Items)
            {
                // For example, items (ItemNid 12, Qty 3) and (ItemNid 40, Qty 1) give Qty 3,
                // ItemNid 12, Qty 1, ItemNid 40, which the blob constructor reads back as the same
                // two lines.
                b.AddInt((char)eToken.Qty, item.Qty);
                b.AddInt((char)eToken.ItemNid, item.ItemNid);
            }
            return b.ToString();
        }
    }
}
