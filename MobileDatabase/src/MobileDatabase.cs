/*
 * Holds several independent mobile-database pieces: a per-customer retail price table, raw-deflate
 * helpers for files and strings, and small record types that load or save their fields.
 * RetailPrices builds its maps once in the constructor by layering price-list prices, then
 * customer-specific prices, then overrides recorded in local uploads; GetRetailPrice then prefers
 * a computed Ohio minimum over the stored price. MobileZip pairs UTF-8, DeflateStream and base64
 * so that GetZippedBase64String and GetStringFromZippedBase64 reverse each other. The download
 * records read fields in a fixed order from a FieldScanner, while the entry and parser types write
 * and read TokenBlob strings keyed by single-character tokens.
 */
using CommonTypes;
using sollevik;
using sollevik.PricingLogic;
using MobileDatabase.Download;
using MobileDatabase.Upload;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace MobileDatabase
{
    /// <summary>
    /// Retail prices for one customer, built once in the constructor; later Set calls change only
    /// the in-memory maps, and HasRetailPrices is not recomputed after them.
    /// </summary>
    public class RetailPrices
    {
        private MobileCache _mobileCache;

        /// <summary>
        /// Used by GetRetailPrice to fetch this customer's sin-tax handling flag for the
        /// minimum-price calculation.
        /// </summary>
        private int CusNid;

        /// <summary>
        /// Returns the live ItemPrices dictionary rather than a copy, so later SetRetailPrice calls
        /// are visible through it.
        /// </summary>
        public Dictionary<int, Money2> GetAllRetailPricesForCustomer() { return ItemPrices; }

        public bool HasRetailPrices { get; private set; }

        // Map from item to it's unit retail price (for use by our customer)
        private Dictionary<int, Money2> ItemPrices = new Dictionary<int, Money2>();

        // Map from item to it's listed unit retail price (for use by our customer)
        private Dictionary<int, Money2> ListedPrices = new Dictionary<int, Money2>();

        // Manually-entered price overrides
        private Dictionary<int, Money2> Overrides = new Dictionary<int, Money2>();

        /// <summary>
        /// Later layers overwrite earlier ones for the same item, so the order of the three loops
        /// matters. For example, list price 1.99, then customer price 2.49, then upload override
        /// 2.29 gives ItemPrices 2.29, ListedPrices 1.99 and Overrides 2.29.
        /// </summary>
        public RetailPrices(MobileCache mobileCache, int CusNid)
        {
            _mobileCache = mobileCache;
            this.CusNid = CusNid;

            var customer = mobileCache.MobileDownload.Customer(CusNid);
            // A list id of zero or less means the customer has no price list, so ListedPrices
            // stays empty.
            if (customer.RetailPriceListNid > 0)
            {
                foreach (var itemPrice in mobileCache.MobileDownload.RetailPriceList(customer.RetailPriceListNid).GetItemPrices())
                {
                    // The list price seeds both maps; ListedPrices keeps it untouched while
                    // ItemPrices may be replaced by the later layers.
                    ItemPrices[itemPrice.ItemNid] = itemPrice.Price;
                    ListedPrices[itemPrice.ItemNid] = itemPrice.Price;
                }
            }

            // NJ order, suggested retail prices
            foreach (var curPrice in customer.GetCustomerSpecificRetailPrices())
            {
                // Customer-specific prices replace the list price and are also counted as
                // overrides, so IsOverride reports them.
                ItemPrices[curPrice.ItemNid] = curPrice.Price;
                Overrides[curPrice.ItemNid] = curPrice.Price;
            }

            // Now apply whatever local changes we've made, creating an override record as we go
            foreach (var mobileUpload in mobileCache.AllMobileUploads)
            {
                foreach (var curOverride in mobileUpload.RecordedRetailPriceOverrides)
                {
                    // Upload records can belong to other customers; only this customer's overrides
                    // are applied.
                    if (curOverride.CusNid == CusNid)
                    {
                        ItemPrices[curOverride.ItemNid] = curOverride.RetailPrice;
                        Overrides[curOverride.ItemNid] = curOverride.RetailPrice;
                    }
                }
            }

            HasRetailPrices = (ItemPrices.Count > 0) || (ListedPrices.Count > 0) || (Overrides.Count > 0);
        }

        /// <summary>
        /// A stored value of -1 is treated as no override. For example, Overrides[5] = -1 makes
        /// GetOverride(5) return -1 but IsOverride(5) return false.
        /// </summary>
        public bool IsOverride(int ItemNid)
        {
            var r = GetOverride(ItemNid);
            return r != null && r.Value != -1;
        }

        public Money2? GetListedPrice(int ItemNid)
        {
            // Returns null when the item was not on the customer's price list.
            return ListedPrices.ContainsKey(ItemNid) ? new Money2?(ListedPrices[ItemNid]) : null;
        }

        public Money2? GetOverride(int ItemNid)
        {
            return Overrides.ContainsKey(ItemNid) ? new Money2?(Overrides[ItemNid]) : null;
        }

        /// <summary>
        /// Adds or replaces only the Overrides entry; ItemPrices is untouched, so GetRetailPrice
        /// does not reflect this value unless SetRetailPrice is also called.
        /// </summary>
        public void SetOverride(int ItemNid, decimal newRetailPrice)
        {
            if (Overrides.ContainsKey(ItemNid))
            {
                Overrides[ItemNid] = newRetailPrice;
            }
            else
            {
                Overrides[ItemNid] = newRetailPrice;
            }
        }

        /// <summary>
        /// A non-null minimum from RetailPriceHelper takes precedence over the stored price, even
        /// when the stored price is higher. For example, stored 3.00 and minimum 2.50 returns 2.50;
        /// with no minimum it falls back to ItemPrices, or null if the item has no price.
        /// </summary>
        public Money2? GetRetailPrice(int itemNid, decimal? netPrice, decimal? splitCaseCharge)
        {
            decimal? minimumPrice = null;

            // Note: it is okay to call this ahead of "ItemNid.PricePack.RecordedQty != 0"
            var item = _mobileCache.GetItemInfo(itemNid);
            // The minimum is only computed when the item has a brand and a nonzero PacksPerCase;
            // otherwise the stored price is used directly.
            if (item.BrandNid != 0 && item.PacksPerCase != 0)
            {
                var brand = _mobileCache.MobileDownload.Brand(item.BrandNid);

                // Combines the handheld's plugin and special-handling flags, this customer's
                // sin-tax handling, the brand's beverage type and the caller's net price and
                // split-case charge; a null result means no minimum applies.
                minimumPrice =
                    RetailPriceHelper.GetOhioMinimumRetailPrice(
                        _mobileCache.MobileDownload.HandheldRecord.IsOhioTaxPluginInstalled,
                        _mobileCache.MobileDownload.HandheldRecord.DradavanSpecialHandling,
                        item, _mobileCache.MobileDownload.Customer(CusNid).SinTaxSpecialHandling,
                        brand.BrandBeverageType, netPrice, splitCaseCharge);
            }

            if (minimumPrice != null)
            {
                return (Money2)minimumPrice.Value;
            }

            return ItemPrices.ContainsKey(itemNid) ? new Money2?(ItemPrices[itemNid]) : null;
        }

        /// <summary>
        /// Only replaces prices that already exist; an item not already in ItemPrices is silently
        /// ignored, and Overrides is left unchanged.
        /// </summary>
        public void SetRetailPrice(int ItemNid, decimal newRetailPrice)
        {
            if (ItemPrices.ContainsKey(ItemNid))
            {
                ItemPrices[ItemNid] = newRetailPrice;
            }
        }
    }
    /// <summary>
    /// Uses DeflateStream, so output is raw deflate data with no archive headers or file entries;
    /// all readers here expect that same format.
    /// </summary>
    public static class MobileZip
    {
        /// <summary>
        /// Copies in 32 KB chunks until Read returns 0, then closes both streams even if the copy
        /// throws. Callers rely on this close: closing a compressing DeflateStream writes its final
        /// block.
        /// </summary>
        private static void StreamCopy(Stream sourceStream, Stream destStream) 
        {
            try
            {
                int bytesRead;
                byte[] buffer = new byte[32768];
                while ((bytesRead = sourceStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    destStream.Write(buffer, 0, bytesRead);
                }
            }
            finally
            {
                sourceStream.Close();
                // Closing a DeflateStream also closes the stream it wraps, so the outer using
                // blocks dispose streams that are already closed; repeated Dispose is allowed.
                destStream.Close();
            }
        }

        /// <summary>
        /// like the Linux/Mac command "zip -dc destinationFile sourceFile" which causes zip file contents to be created without file information like date/time, final directory name, etc.
        /// </summary>
        /// <param name="sourceFile">like, say, "Combined TI.txt"</param>
        /// <param name="destinationFile">like, say, "Combined TI.zip"</param>
        public static void ZipFileContentsToZipStreamFile(string sourceFile, string destinationFile)
        {
            // FileMode.CreateNew below throws if the destination exists, so it is removed first.
            FileSystem.Exec(() => File.Delete(destinationFile));
            // FileMode.Open throws if the source file does not exist.
            using (Stream source = new FileStream(sourceFile, FileMode.Open))
            using (FileStream destination = new FileStream(destinationFile, FileMode.CreateNew))
            using (DeflateStream zipStream = new DeflateStream(destination, CompressionMode.Compress))
            {
                // The destination receives the deflated bytes of the source only; no name or
                // timestamp is stored.
                StreamCopy(source, zipStream);
            }
        }

        public static string GetStringFromZippedBase64(string base64String)
        {
            // Convert.FromBase64String throws FormatException if the input is not valid base64.
            var zippedBytes = Convert.FromBase64String(base64String);
            return GetStringFromZippedBytes(zippedBytes);
        }

        /// <summary>
        /// Expects raw deflate bytes, such as those produced by GetZippedBase64String, and decodes
        /// the inflated bytes as UTF-8.
        /// </summary>
        public static string GetStringFromZippedBytes(byte[] zippedBytes)
        {
            using (var memoryStream = new MemoryStream(zippedBytes))
            using (var outputStream = new MemoryStream())
            using (DeflateStream zipStream = new DeflateStream(memoryStream, CompressionMode.Decompress))
            {
                StreamCopy(zipStream, outputStream);

                // MemoryStream.ToArray still works after StreamCopy has closed outputStream.
                var inflatedBytes = outputStream.ToArray();
                string inflatedString = Encoding.UTF8.GetString(inflatedBytes);

                return inflatedString;
            }
        }

        /// <summary>
        /// Reverses GetStringFromZippedBase64: UTF-8 encode, deflate, then base64, so a round trip
        /// returns the original text.
        /// </summary>
        public static string GetZippedBase64String(string text)
        {
            var bytesToZip = Encoding.UTF8.GetBytes(text);
            using (var memoryStream = new MemoryStream(bytesToZip))
            using (var outputStream = new MemoryStream())
            using (DeflateStream zipStream = new DeflateStream(outputStream, CompressionMode.Compress))
            {
                // StreamCopy closes zipStream, which flushes the last compressed block into
                // outputStream before ToArray; reading outputStream before that close would give
                // truncated data.
                StreamCopy(memoryStream, zipStream);

                var compressedBytes = outputStream.ToArray();
                var compressedBase64String = Convert.ToBase64String(compressedBytes);

                return compressedBase64String;
            }
        }
    }
}
namespace MobileDatabase.Download
{
    /// <summary>
    /// Can be built from explicit values or read from a FieldScanner; the two paths differ in how
    /// the discount percentage is scaled.
    /// </summary>
    public class PaymentTerms : PlusOptionRecord, CachedPaymentTerm
    {
        public PaymentTerms(int paymentTermNid, string recKey, string recName,
            int termDiscountDays,
            decimal termDiscountPct,
            bool isCharge,
            string paymentProcessing,
            int dayOfMonth,
            int daysToPay, 
            int creditCalendarNid,
            bool cashOnlyNoChecks)
            : base(recKey, recName)
        {
            RecNid = paymentTermNid;
            TermDiscountDays = termDiscountDays;
            TermDiscountPct = termDiscountPct;
            IsCharge = isCharge;
            // A null or empty value leaves PaymentProcessing at the enum's default. Enum.Parse is
            // case-sensitive here and throws ArgumentException for a name it does not know.
            if (!string.IsNullOrEmpty(paymentProcessing))
            {
                PaymentProcessing = (ePaymentProcessing)Enum.Parse(typeof(ePaymentProcessing), paymentProcessing);
            }
            DayOfMonth = dayOfMonth;
            DaysToPay = daysToPay;
            CreditCalendarNid = creditCalendarNid;
            CashOnlyNoChecks = cashOnlyNoChecks;
        }

        public PaymentTerms()
        {
        }

        /// <summary>
        /// Reads fields in a fixed order after the base record's fields; reordering these calls
        /// misaligns every later value.
        /// </summary>
        internal PaymentTerms(FieldScanner rr) : base(rr)
        {
            TermDiscountDays = rr.FetchInt();
            // The feed carries a whole number that is divided by 100, so 2 becomes 0.02. The
            // explicit constructor stores termDiscountPct as given, so callers must pass the
            // already scaled value.
            TermDiscountPct = (decimal)rr.FetchInt() / 100;
            IsCharge = rr.FetchBool();
            string paymentProcessing = rr.FetchField();
            if (!string.IsNullOrEmpty(paymentProcessing))
            {
                PaymentProcessing = (ePaymentProcessing)Enum.Parse(typeof(ePaymentProcessing), paymentProcessing);
            }
            DayOfMonth = rr.FetchInt();
            DaysToPay = rr.FetchInt();
            CreditCalendarNid = rr.FetchInt();
            CashOnlyNoChecks = rr.FetchBool();
        }

        /// <summary>
        /// Same value as the base record's RecNid, which the explicit constructor sets from
        /// paymentTermNid.
        /// </summary>
        public int PaymentTermNid { get { return RecNid; } }
        public int TermDiscountDays { get; private set; }
        public decimal TermDiscountPct { get; private set; }
        /// <summary>
        /// True only for the ACH and Nacha processing values listed; every other value, including
        /// the default, counts as not EFT.
        /// </summary>
        public bool IsEFT
        {
            get {
                return ((PaymentProcessing == ePaymentProcessing.EnhancedACHSTP) ||
                        (PaymentProcessing == ePaymentProcessing.Nacha) ||
                        (PaymentProcessing == ePaymentProcessing.NachaACH_CCD) ||
                        (PaymentProcessing == ePaymentProcessing.NachaACH_CTP) ||
                        (PaymentProcessing == ePaymentProcessing.NachaACH_PPD) ||
                        (PaymentProcessing == ePaymentProcessing.NachaACH_CCD_IAT) ||
                        (PaymentProcessing == ePaymentProcessing.NachaACH_CTP_IAT) ||
                        (PaymentProcessing == ePaymentProcessing.NachaACH_CCD_Plus) ||
                        (PaymentProcessing == ePaymentProcessing.NachaACH_CCD_Plus_IAT) ||
                        (PaymentProcessing == ePaymentProcessing.NachaACH_PPD_Plus) ||
                        (PaymentProcessing == ePaymentProcessing.EnhancedACHHSD) ||
                        (PaymentProcessing == ePaymentProcessing.Legacy_ACHSTP_HSD)); 
            }
        }
        public bool IsCharge { get; private set; }
        /// <summary>
        /// A term is treated as COD when it is neither a charge term nor an EFT term.
        /// </summary>
        public bool IsCOD { get { return (!IsCharge && !IsEFT); } }
        public ePaymentProcessing PaymentProcessing { get; private set; }
        public int DayOfMonth { get; private set; }
        public int DaysToPay { get; private set; }
        public int CreditCalendarNid { get; private set; }
        public bool CashOnlyNoChecks { get; private set; }
    }

    /// <summary>
    /// Adds no fields beyond those read by the base record.
    /// </summary>
    public class Supplier : PlusOptionRecord
    {
        public Supplier() {}
        internal Supplier(FieldScanner rr) : base(rr) {}
    }
}
namespace MobileDatabase
{
    public class EmptyCountEntry
    {
        /// <summary>
        /// Token letters follow one another from 'a' (ItemNid 'a' through CountedTime 'e'), so
        /// inserting or reordering members changes the letters of stored blobs.
        /// </summary>
        private enum eToken { ItemNid='a', CusNid, CountedQty, CountedByEmpNid, CountedTime }

        public int ItemNid { get; set; }

        public int CusNid { get; set; }

        public int CountedQty { get; set; }

        public int CountedByEmpNid { get; set; }

        public DateTime CountedTime { get; set; }

        /// <summary>
        /// Unknown tokens are ignored, and any token missing from the blob leaves its property at
        /// the default value.
        /// </summary>
        public EmptyCountEntry(string blob)
        {
            eToken token;
            foreach (var x in MobileDatabase.Upload.TokenBlob.Tokens(blob))
            {
                token = (eToken)x.Token;
                switch (token)
                {
                    case eToken.ItemNid: ItemNid = x.IntValue; break;
                    case eToken.CusNid: CusNid = x.IntValue; break;
                    case eToken.CountedQty: CountedQty = x.IntValue; break;
                    case eToken.CountedByEmpNid: CountedByEmpNid = x.IntValue; break;
                    case eToken.CountedTime: CountedTime = x.DateTimeValue; break;
                }
            }
        }

        public EmptyCountEntry() {}

        /// <summary>
        /// Always writes all five tokens, including zero values.
        /// </summary>
        public string ToBlob()
        {
            var tb = new MobileDatabase.Upload.TokenBlob();
            tb.AddInt((char)eToken.ItemNid, ItemNid);
            tb.AddInt((char)eToken.CusNid, CusNid);
            tb.AddInt((char)eToken.CountedQty, CountedQty);
            tb.AddInt((char)eToken.CountedByEmpNid, CountedByEmpNid);
            tb.AddDateTime((char)eToken.CountedTime, CountedTime);
            return tb.ToString();
        }
    }
}
namespace MobileDatabase.Download
{
    public class TICategory : PlusOptionRecord
    {
        private int sequence;

        public TICategory() { }
        public int Sequence { get { return sequence; } }

        internal TICategory(FieldScanner rr)
            : base(rr)
        {
            // Sequence is read after the base record's fields, matching the feed order.
            sequence = rr.FetchInt();
        }
    }

    /// <summary>
    /// Track line information for in-person order completion.
    /// Contains order number, pallet id, item nid, completion seq and qty.
    /// </summary>
    public class PalletLineInfoRecord
    {
        public int OrderNumber { get; private set; }
        public string PalletID {get; private set; }
        public int ItemNid {get; private set; }
        public int CompletionSeq {get; private set; }
        public int Qty {get; private set; }
        public string TrailerLocation {get; private set; }

        public PalletLineInfoRecord(int OrderNumber, string PalletID, int ItemNid, int CompletionSeq, int Qty, string TrailerLocation)
        {
            this.OrderNumber = OrderNumber;
            this.PalletID = PalletID;
            this.ItemNid = ItemNid;
            this.CompletionSeq = CompletionSeq;
            this.Qty = Qty;
            // A null or empty trailer location is stored as "Unknown bay", so TrailerLocation is
            // never empty after construction.
            this.TrailerLocation = string.IsNullOrEmpty(TrailerLocation) ? "Unknown bay" : TrailerLocation;
        }

        /// <summary>
        /// Copies every field from x but replaces the quantity.
        /// </summary>
        public PalletLineInfoRecord(PalletLineInfoRecord x, int qty)
        {
            this.OrderNumber = x.OrderNumber;
            this.PalletID = x.PalletID;
            this.ItemNid = x.ItemNid;
            this.CompletionSeq = x.CompletionSeq;
            this.Qty = qty;
            this.TrailerLocation = x.TrailerLocation;
        }
        
        /// <summary>
        /// Parses a tab-separated blob: order number, pallet id, item, completion sequence,
        /// quantity and optional trailer location. Fewer than five fields throws before the try
        /// block, so that exception is not wrapped; fields beyond the sixth are ignored.
        /// </summary>
        public static PalletLineInfoRecord FromBlob(string blob)
        {
            var parts = blob.Split('\t');
            if (parts.Length < 5)
            {
                throw new Exception("Pallet line info missing field(s). The blob was " + blob);
            }
            try
            {
                if (parts.Length == 5)
                {
                    // 8.18 and older had no TrailerLocation
                    return new PalletLineInfoRecord(int.Parse(parts[0]), parts[1],
                        int.Parse(parts[2]), int.Parse(parts[3]),
                        int.Parse(parts[4]), "");
                }
                return new PalletLineInfoRecord(int.Parse(parts[0]), parts[1],
                    int.Parse(parts[2]), int.Parse(parts[3]),
                    int.Parse(parts[4]), parts[5]);
            }
            catch (Exception e)
            {
                // Wraps int.Parse failures together with the blob text to help trace bad data.
                throw new Exception("Pallet line info failed to deblob. The blob was " + blob, e);
            }
        }
    }
}
namespace MobileDatabase
{
    /// <summary>
    /// This is how we hold the WBTG Survey info before it is serialized.
    /// </summary>
    public class WBTGSurveyEntry
    {
        /// <summary>
        /// Letters follow one another from 'a' through 'f' (ItemNid is 'f'), so member order fixes
        /// the blob format.
        /// </summary>
        private enum eToken { MenuNid = 'a', MenuDescription, CusNid, EmpNid, EntryTime, ItemNid, }

        public int? MenuNid { get; set; }
        public string MenuDescription { get; set; }
        public int CusNid { get; set; }
        public int EmpNid { get; set; }
        public DateTime EntryTime { get; set; }
        public int[] ItemNids { get; set; }

        /// <summary>
        /// MenuNid is omitted when null, and ItemNid is written once per item, in array order,
        /// under the same letter.
        /// </summary>
        public string ToBlob()
        {
            var tb = new MobileDatabase.Upload.TokenBlob();
            if (MenuNid != null) tb.AddInt((char)eToken.MenuNid, MenuNid.Value);
            tb.AddString((char)eToken.MenuDescription, MenuDescription);
            tb.AddInt((char)eToken.CusNid, CusNid);
            tb.AddInt((char)eToken.EmpNid, EmpNid);
            tb.AddDateTime((char)eToken.EntryTime, EntryTime);
            if (ItemNids != null)
            {
                foreach (var itemNid in ItemNids)
                {
                    tb.AddInt((char)eToken.ItemNid, itemNid);
                }
            }
            return tb.ToString();
        }

        public WBTGSurveyEntry(int menuNid, string menuDescription, int cusNid, int empNid, DateTime entryTime, int[] itemNids)
        {
            // A menu id of zero or less is stored as null, so ToBlob omits it and reading the blob
            // back leaves MenuNid null.
            MenuNid = menuNid > 0 ? (int?)menuNid : null;
            MenuDescription = menuDescription;
            CusNid = cusNid;
            EmpNid = empNid;
            EntryTime = entryTime;
            ItemNids = itemNids;
        }

        /// <summary>
        /// Repeated ItemNid tokens are gathered in order; ItemNids becomes an empty array rather
        /// than null when there are none.
        /// </summary>
        public WBTGSurveyEntry(string blob)
        {
            var itemNids = new List<int>();
            eToken token;
            foreach (var x in MobileDatabase.Upload.TokenBlob.Tokens(blob))
            {
                token = (eToken)x.Token;
                switch (token)
                {
                    case eToken.MenuNid:
                        MenuNid = x.IntValue;
                        break;
                    case eToken.MenuDescription:
                        MenuDescription = x.StringValue;
                        break;
                    case eToken.CusNid:
                        CusNid = x.IntValue;
                        break;
                    case eToken.EmpNid:
                        EmpNid = x.IntValue;
                        break;
                    case eToken.EntryTime:
                        EntryTime = x.DateTimeValue;
                        break;
                    case eToken.ItemNid:
                        itemNids.Add(x.IntValue);
                        break;
                }
            }
            ItemNids = itemNids.ToArray();
        }
    }
    public class MobileVisit
    {
        public int VisitNumber { get; set; }
        public int CusNid { get; set; }
        public int VisitEmpNid { get; set; }
        public DateTime EntryTime { get; set; }
        public string VisitDescription { get; set; }
        public int NonServiceReasonNid { get; set; }

        public MobileVisit()
        {
        }

        /// <summary>
        /// Depends only on NonServiceReasonNid being 0; the other fields are not checked.
        /// </summary>
        public bool IsEmpty { get { return NonServiceReasonNid == 0; } }
    }
}
namespace MobileDatabase.Upload
{
    static public class MobileRetailDateCodeParser
    {
        /// <summary>
        /// Letters are assigned explicitly rather than in sequence, so adding a member does not
        /// shift the existing ones.
        /// </summary>
        enum eToken { CusNid = 'c', ItemNid = 'i', DateCode = 'd', Qty = 'q', RecordedDate = 'r', EmpNid = 'e' }

        /// <summary>
        /// Unknown tokens are ignored, and missing ones leave RetailDateCode's defaults.
        /// </summary>
        static public RetailDateCode FromBlob(string blob)
        {
            RetailDateCode r = new RetailDateCode();
            eToken token;
            foreach (var x in TokenBlob.Tokens(blob))
            {
                token = (eToken)x.Token;
                switch (token)
                {
                    case eToken.CusNid: r.CusNid = x.GetRecNid(); break;
                    case eToken.ItemNid: r.ItemNid = x.GetRecNid(); break;
                    // Keeps only the date part of the stored value.
                    case eToken.DateCode: r.DateCode = new ShortDate(x.DateTimeValue.Date); break;
                    case eToken.Qty: r.Qty = x.IntValue; break;
                    case eToken.RecordedDate: r.RecordedDate = x.DateTimeValue; break;
                    case eToken.EmpNid: r.EmpNid = x.IntValue; break;
                }
            }
            return r;
        }

        /// <summary>
        /// Counterpart of FromBlob: the date code is written with AddDateOnly and the recorded date
        /// as a full DateTime, and CusNid and ItemNid are written as plain ints but read back
        /// through GetRecNid.
        /// </summary>
        static public string ToBlob(RetailDateCode retailDateCode)  // doesn't really belong here, but it is similar to MobileProspectBillParser
        {
            var tb = new TokenBlob();
            tb.AddInt((char)eToken.CusNid, retailDateCode.CusNid);
            tb.AddInt((char)eToken.ItemNid, retailDateCode.ItemNid);
            tb.AddDateOnly((char)eToken.DateCode, retailDateCode.DateCode);
            tb.AddInt((char)eToken.Qty, retailDateCode.Qty);
            tb.AddDateTime((char)eToken.RecordedDate, retailDateCode.RecordedDate);
            tb.AddInt((char)eToken.EmpNid, retailDateCode.EmpNid);

            return tb.ToString();
        }
    }
}
