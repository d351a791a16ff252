/*
 * Defines survey, removal and request records as upload payloads, each paired with a small item
 * class holding an item id and quantity. Each record serialises to a token blob through ToBlob and
 * can be rebuilt from that blob by its string constructor. Scalar fields are stored as typed
 * tokens. The item list is flattened into one string token: one line per item, with fields
 * separated by tabs. The list constructors copy every incoming item into new objects, so later
 * changes to the caller's list or items do not reach the record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MobileDatabase.Upload;
using System.Globalization;
using sollevik;

namespace MobileDatabase
{
    /// <summary>
    /// Item id with a quantity. Qty stays settable after construction, so a record's own item
    /// copies can still be adjusted.
    /// </summary>
    public class POSSurveyNidQty
    {
        public int ItemNid { get; private set; }
        public int Qty { get; set; }

        public POSSurveyNidQty(int itemNid, int qty)
        {
            this.ItemNid = itemNid;
            this.Qty = qty;
        }
    }

    /// <summary>
    /// Survey of item quantities for one customer and employee at one entry time. The item list is
    /// exposed directly, so callers can add to or change it before ToBlob.
    /// </summary>
    public class POSSurvey
    {
        private readonly List<POSSurveyNidQty> _surveyedItems = new List<POSSurveyNidQty>();

        public int CusNid { get; private set; }
        public int EmpNid { get; private set; }
        public DateTime EntryTime { get; private set; }
        public List<POSSurveyNidQty> SurveyedItems { get { return _surveyedItems; } }

        /// <summary>
        /// The Items token is written only when at least one item exists. Reading back an item-less
        /// blob therefore leaves SurveyedItems empty. Example: items (101, 3) and (205, 1) give the
        /// block "101\t3\n205\t1\n".
        /// </summary>
        public string ToBlob()
        {
            var blob = new TokenBlob();
            blob.AddInt((char)eToken.CusNid, this.CusNid);
            blob.AddInt((char)eToken.EmpNid, this.EmpNid);
            blob.AddDateTime((char)eToken.EntryTime, this.EntryTime);

            string itemBlock = "";
            if (this.SurveyedItems.Count > 0)
            {
                foreach (var item in this.SurveyedItems)
                {
                    itemBlock += item.ItemNid + "\t" + item.Qty + "\n";
                }
                blob.AddString((char)eToken.Items, itemBlock);
            }
            
            return blob.ToString();
        }

        /// <summary>
        /// Copies each item rather than keeping the caller's list. A null list throws when the
        /// foreach starts.
        /// </summary>
        public POSSurvey(int cusNid, int empNid, DateTime entryTime, List<POSSurveyNidQty> surveyedItems)
        {
            this.CusNid = cusNid;
            this.EmpNid = empNid;
            this.EntryTime = entryTime;

            foreach (POSSurveyNidQty item in surveyedItems)
            {
                this.SurveyedItems.Add(new POSSurveyNidQty(item.ItemNid, item.Qty));
            }
        }

        public POSSurvey(string blob)
        {
            foreach (var surveyField in TokenBlob.Tokens(blob))
            {
                eToken token = (eToken)surveyField.Token;
                switch (token)
                {
                    case eToken.CusNid: this.CusNid = surveyField.IntValue; break;
                    case eToken.EmpNid: this.EmpNid = surveyField.IntValue; break;
                    case eToken.EntryTime: this.EntryTime = surveyField.DateTimeValue; break;
                    case eToken.Items:
                        {
                            string itemBlock = surveyField.StringValue;
                            // Splitting "101\t3\n205\t1\n" on '\n' yields a trailing empty entry.
                            // The blank check skips it, and any whitespace-only line as well.
                            string[] lines = itemBlock.Split('\n');
                            foreach (string line in lines)
                            {
                                if (line.Trim() != "")
                                {
                                    string[] items = line.Split('\t');
                                    // A line needs at least two tab fields. A missing quantity
                                    // throws IndexOutOfRangeException, and non-numeric text throws
                                    // FormatException.
                                    int itemNid = Int32.Parse(items[0], CultureInfo.InvariantCulture);
                                    int qty = Int32.Parse(items[1], CultureInfo.InvariantCulture);

                                    this.SurveyedItems.Add(new POSSurveyNidQty(itemNid, qty));
                                }
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Token letters local to this class. Here 'e' is the entry time, whereas the placement
        /// pickup record uses 'e' for the employee, so blobs are only readable by the class that
        /// wrote them.
        /// </summary>
        private enum eToken
        {
            CusNid = 'c',
            EmpNid = 'd',
            EntryTime = 'e',
            Items = 'i',
        }
    }

    public class POSRemovalNidQty
    {
        public int ItemNid { get; private set; }
        public int Qty { get; set; }
        public POSRemovalNidQty(int itemNid, int qty)
        {
            this.ItemNid = itemNid;
            this.Qty = qty;
        }
    }

    /// <summary>
    /// Removal of items tied to a ScheduledRemovalID. The blob layout matches the survey's, plus
    /// one extra integer token.
    /// </summary>
    public class POSRemoval
    {
        private List<POSRemovalNidQty> _removedItems = new List<POSRemovalNidQty>();

        public int CusNid { get; private set; }
        public int EmpNid { get; private set; }
        public DateTime EntryTime { get; private set; }
        public int ScheduledRemovalID { get; private set; }
        public List<POSRemovalNidQty> RemovedItems { get { return _removedItems; } }

        /// <summary>
        /// The Items token is added only when the list holds at least one item, so a removal with
        /// no items still carries its id, customer, employee and time.
        /// </summary>
        public string ToBlob()
        {
            var blob = new TokenBlob();
            blob.AddInt((char)eToken.CusNid, this.CusNid);
            blob.AddInt((char)eToken.EmpNid, this.EmpNid);
            blob.AddDateTime((char)eToken.EntryTime, this.EntryTime);
            blob.AddInt((char)eToken.ScheduledRemovalID, this.ScheduledRemovalID);

            string itemBlock = "";
            if (this.RemovedItems != null && this.RemovedItems.Count > 0)
            {
                foreach(var item in this.RemovedItems)
                {
                    itemBlock += item.ItemNid + "\t" + item.Qty + "\n";
                }
                blob.AddString((char)eToken.Items, itemBlock);
            }
            
            return blob.ToString();
        }

        public POSRemoval(int cusNid, int empNid, DateTime entryTime, int scheduledRemovalID, List<POSRemovalNidQty> removedItems)
        {
            this.CusNid = cusNid;
            this.EmpNid = empNid;
            this.EntryTime = entryTime;
            this.ScheduledRemovalID = scheduledRemovalID;

            foreach (POSRemovalNidQty item in removedItems)
            {
                this.RemovedItems.Add(new POSRemovalNidQty(item.ItemNid, item.Qty));
            }
        }

        /// <summary>
        /// A missing 'p' token leaves ScheduledRemovalID at 0. Item lines are parsed exactly as in
        /// the survey reader.
        /// </summary>
        public POSRemoval(string blob)
        {
            foreach (var scheduledField in TokenBlob.Tokens(blob))
            {
                eToken token = (eToken)scheduledField.Token;
                switch (token)
                {
                    case eToken.CusNid: this.CusNid = scheduledField.IntValue; break;
                    case eToken.EmpNid: this.EmpNid = scheduledField.IntValue; break;
                    case eToken.EntryTime: this.EntryTime = scheduledField.DateTimeValue; break;
                    case eToken.ScheduledRemovalID: this.ScheduledRemovalID = scheduledField.IntValue; break;
                    case eToken.Items:
                        {
                            string itemBlock = scheduledField.StringValue;
                            string[] lines = itemBlock.Split('\n');
                            foreach (string line in lines)
                            {
                                if (line.Trim() != "")
                                {
                                    string[] items = line.Split('\t');
                                    int itemNid = Int32.Parse(items[0], CultureInfo.InvariantCulture);
                                    int qty = Int32.Parse(items[1], CultureInfo.InvariantCulture);

                                    this.RemovedItems.Add(new POSRemovalNidQty(itemNid, qty));
                                }
                            }
                        }
                        break;
                }
            }
        }

        private enum eToken
        {
            CusNid = 'c',
            EmpNid = 'd',
            EntryTime = 'e',
            ScheduledRemovalID = 'p',
            Items = 'i',
        }
    }

    /// <summary>
    /// Requested item. POSNote is free text and BrandNid is optional. When BrandNid is null, ToBlob
    /// writes it as 0.
    /// </summary>
    public class POSRequestNidQty
    {
        public int ItemNid { get; private set; }
        public int Qty { get; set; }
        public string POSNote { get; set; }
        public int? BrandNid { get; private set; }
        public POSRequestNidQty(int itemNid, int qty, string posNote, int? brandNid)
        {
            this.ItemNid = itemNid;
            this.Qty = qty;
            this.POSNote = posNote;
            this.BrandNid = brandNid;
        }
    }

    /// <summary>
    /// Request for items with a place-by date and order type. RequestedItems has a public setter
    /// and may be replaced or set to null, which ToBlob tolerates.
    /// </summary>
    public class POSRequest
    {
        public int CusNid { get; private set; }
        public int EmpNid { get; private set; }
        public DateTime EntryTime { get; private set; }
        public DateTime PlaceByDate { get; set; }
        public int OrderTypeNid { get; set; }
        public string Note { get; set; }
        public List<POSRequestNidQty> RequestedItems { get; set; }
        
        public string ToBlob()
        {
            var blob = new TokenBlob();
            blob.AddInt((char)eToken.CusNid, this.CusNid);
            blob.AddInt((char)eToken.EmpNid, this.EmpNid);
            blob.AddDateTime((char)eToken.EntryTime, this.EntryTime);
            blob.AddDateTime((char)eToken.PlaceByDate, this.PlaceByDate);
            blob.AddInt((char)eToken.OrderTypeNid, this.OrderTypeNid);
            // The note is written even when null or empty, unlike the item block, which is omitted
            // when there are no items.
            blob.AddString((char)eToken.Note, this.Note);

            string itemBlock = "";
            if (this.RequestedItems != null && this.RequestedItems.Count > 0)
            {
                foreach (var item in this.RequestedItems)
                {
                    // Each line holds four tab fields: item, quantity, note and brand. The note
                    // passes through StringHelper.CleanWhiteSpaceAndTruncate with a limit of 500,
                    // and a null brand is written as 0. Example: item 101, quantity 3, note
                    // "left", brand null gives "101\t3\tleft\t0\n".
                    itemBlock += item.ItemNid + "\t" + item.Qty + "\t" + StringHelper.CleanWhiteSpaceAndTruncate(item.POSNote, 500) + "\t" + (item.BrandNid??0) + "\n";
                }
                blob.AddString((char)eToken.Items, itemBlock);
            }
            
            return blob.ToString();
        }

        public POSRequest(int cusNid, int empNid, DateTime entryTime, DateTime placeByDate, int orderTypeNid, string note, List<POSRequestNidQty> requestedItems)
        {
            this.CusNid = cusNid;
            this.EmpNid = empNid;
            this.EntryTime = entryTime;
            this.PlaceByDate = placeByDate;
            this.OrderTypeNid = orderTypeNid;
            this.Note = note;
            // A fresh list is built so the caller's list and items stay independent of this
            // request. A null requestedItems throws in the foreach.
            this.RequestedItems = new List<POSRequestNidQty>();
            
            foreach (POSRequestNidQty item in requestedItems)
            {
                this.RequestedItems.Add(new POSRequestNidQty(item.ItemNid, item.Qty, item.POSNote, item.BrandNid));
            }
        }

        public POSRequest(string blob)
        {
            // Initialised before parsing so a blob without an Items token still yields an empty
            // list, never null.
            RequestedItems = new List<POSRequestNidQty>();
            
            foreach (var scheduledField in TokenBlob.Tokens(blob))
            {
                eToken token = (eToken)scheduledField.Token;
                switch (token)
                {
                    case eToken.CusNid: this.CusNid = scheduledField.IntValue; break;
                    case eToken.EmpNid: this.EmpNid = scheduledField.IntValue; break;
                    case eToken.EntryTime: this.EntryTime = scheduledField.DateTimeValue; break;
                    case eToken.PlaceByDate: this.PlaceByDate = scheduledField.DateTimeValue; break;
                    case eToken.OrderTypeNid: this.OrderTypeNid = scheduledField.IntValue; break;
                    case eToken.Note: this.Note = scheduledField.StringValue; break;
                    case eToken.Items:
                        {
                            string itemBlock = scheduledField.StringValue;
                            string[] lines = itemBlock.Split('\n');
                            foreach (string line in lines)
                            {
                                if (line.Trim() != "")
                                {
                                    string[] items = line.Split('\t');
                                    int itemNid = Int32.Parse(items[0], CultureInfo.InvariantCulture);
                                    int qty = Int32.Parse(items[1], CultureInfo.InvariantCulture);
                                    System.Text.StringBuilder posNote = new System.Text.StringBuilder();
                                    // Everything between the quantity and the last field is taken
                                    // as the note, joined with single spaces. So
                                    // ["101","3","a","b","7"] gives the note "a b" and brand 7,
                                    // and ["101","3","","0"] gives an empty note.
                                    for (int i = 2; i + 1 < items.Length; ++i)
                                    {
                                        if (posNote.Length > 0)
                                        {
                                            posNote.Append(" ");
                                        }
                                        posNote.Append(items[i]);
                                    }
                                    string notestring = posNote.ToString();
                                    // The brand is always read from the last field, so a line with
                                    // only two fields would reread the quantity as the brand.
                                    int? brandNid = Int32.Parse(items[items.Length - 1], CultureInfo.InvariantCulture);
                                    // Turns the 0 that ToBlob writes for a missing brand back into
                                    // null, so a null brand survives a write and read unchanged.
                                    if ((brandNid.Value == 0) && (brandNid != null)) { brandNid = null; }

                                    this.RequestedItems.Add(new POSRequestNidQty(itemNid, qty, notestring, brandNid));
                                }
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Token letters for request blobs. Changing one makes blobs already written with the old
        /// letter lose that field on reading.
        /// </summary>
        private enum eToken
        {
            CusNid = 'c',
            EmpNid = 'd',
            EntryTime = 'e',
            PlaceByDate = 'y',
            OrderTypeNid = 'z',
            Note = 'n',
            Items = 'i',
        }
    }
}
