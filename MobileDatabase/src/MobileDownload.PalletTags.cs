/*
 * Represents a pallet tag of item, quantity, date code and a six-character PID, and converts it to
 * and from a 24-digit string. Item details such as name, pack and item number are read from the
 * mobile cache's item record each time they are accessed. Setting ItemNid or DateCode regenerates
 * the PID from the current time of day, so a PID set explicitly must be assigned after those
 * properties.
 */
using System;
using System.Globalization;
using System.Linq;
using CommonTypes;
using MobileDatabase.Download;

namespace MobileDatabase
{
    #region PalletTag
    public class PalletTag
    {
        private MobileCache _mobileCache;

        private int itemNid;
        public int ItemNid 
        {
            get { return itemNid; }
            // The PID is replaced with the current HHmmss on every change, so two tags built in
            // the same second share a PID.
            set { itemNid = value; UpdatePID(); }
        }

        private DateTime dateCode;
        public DateTime DateCode
        {
            get { return dateCode; }
            set { dateCode = value; UpdatePID(); }
        }

        public bool IsSellByDate 
        { 
            get 
            {
                // Looked up through item on every read, so it reflects the record for the current
                // ItemNid.
                return item.DateCodeIsSellByDate;
            } 
        }

        public int Qty { get; set; }
        public string PID { get; set; }

        private Download.ItemRecord item 
        {
            get 
            {
                return _mobileCache.MobileDownload.ItemRecord(this.ItemNid);
            }
        }

        public string ItemName
        {
            get
            {
                return item.RecName;
            }
        }

        public string PackName 
        {
            get
            {
                return item.PackName;
            }
        }

        public string ItemNum 
        {
            get
            {
                return item.RecKey;
            }
        }

        public PalletTag(MobileCache mobileCache,int ItemNid, DateTime DateCode, int Qty, string PID)
        {
            _mobileCache = mobileCache;
            // An item id not found in the download leaves ItemNid at its default of 0 instead of
            // storing the unknown id.
            if (mobileCache.MobileDownload.ItemsByItemNid.Contains(ItemNid))
            {
                this.ItemNid = ItemNid;
            }
            this.DateCode = DateCode;
            this.Qty = Qty;
            // Assigned last because the ItemNid and DateCode setters above have already
            // overwritten PID; an empty PID falls back to the current HHmmss.
            this.PID = (!string.IsNullOrEmpty(PID)) ? PID : DateTime.Now.ToString("HHmmss");
        }

        public PalletTag(MobileCache mobileCache)
        {
            _mobileCache = mobileCache;
        }
                
        public void UpdatePID()
        {
            PID = DateTime.Now.ToString("HHmmss");
        }

        /// <summary>
        /// Decodes a serialized 24-character Pallet Tag string into a PalletTag object
        /// </summary>
        /// <param name="s">24-charcter string</param>
        /// <param name="mobileCache"></param>
        /// <returns>PalletTag object</returns>
        public static PalletTag DecodeFromString(string s, MobileCache mobileCache)
        {
            // Returns null for the wrong length or any non-digit; the layout is 6 item digits, 4
            // quantity digits, 8 date digits as yyyyMMdd, then 6 PID digits.
            if (s.Length != 24) return null;
            foreach (var c in s)
                if (!char.IsDigit(c)) return null;
            
            try 
            {
                int ItemNid = int.Parse(s.Substring(0, 6),CultureInfo.InvariantCulture);
                int Qty     = int.Parse(s.Substring(6, 4), CultureInfo.InvariantCulture);
                // A month or day out of range makes the DateTime constructor throw, which is
                // reported as "Could not read pallet tag" rather than returned as null.
                var DateCode = new DateTime(int.Parse(s.Substring(10, 4), CultureInfo.InvariantCulture), 
                                            int.Parse(s.Substring(14, 2), CultureInfo.InvariantCulture), 
                                            int.Parse(s.Substring(16, 2), CultureInfo.InvariantCulture));
                string PID   = s.Substring(18, 6);

                return new PalletTag (mobileCache, ItemNid, DateCode, Qty, PID);

            }
            catch
            {
                throw new Exception("Could not read pallet tag");
            }
        }

        /// <summary>
        /// Pads the number with zeroes up to the specified length
        /// </summary>
        /// <param name="num">number to be padded</param>
        /// <param name="pad">total amount of characters</param>
        /// <returns></returns>
        private string Pad(int num, int pad)
        {
            // Left-pads with zeros, so Pad(42, 6) gives "000042"; a number with more digits than
            // pad is returned unchanged.
            if (num.ToString(CultureInfo.InvariantCulture).Length == pad)
                return num.ToString(CultureInfo.InvariantCulture);

            string str = "";
            for (int i = pad - num.ToString(CultureInfo.InvariantCulture).Length; i > 0; i--)
                str += "0";
            
            return (str += num.ToString(CultureInfo.InvariantCulture));
        }


        /// <summary>
        /// Serializes the PalletTag object as a 24-charcter string
        /// </summary>
        /// <returns>24-charcter serialized string reprensentation</returns>
        public string TagString()
        {
            // Yields 24 characters only when ItemNid fits in 6 digits, Qty in 4 and PID is 6
            // characters, which DecodeFromString requires when reading it back.
            return Pad(ItemNid,6) + Pad(Qty,4) + DateCode.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + PID;
        }
    }

    #endregion
}
