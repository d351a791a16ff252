/*
 * Holds one line of a customer's item sale history (quantities, unit price, discount, deposit and
 * the On/Off allowance amounts) and builds it from a positional constructor, from a mobile
 * OrderBlob line, or from a compact text blob. GetBlob writes an array of lines as a delta-encoded
 * string, and FromBlob reads it back lazily. CusItemSaleEncoded holds the raw integer fields of
 * one record for both directions. GetCusItemSalesForOrder prefers the order's mobile blob from
 * MobileCache and falls back to the customer's downloaded history. Read-only properties derive net
 * prices, totals and cut or added quantities from the stored values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using sollevik;

namespace MobileDatabase.Download
{
    //Q: Why isn't this in PricingLogic.DAL.CusItemSale?!
    //(and anyway, this leaves out things like UnitDisc, because Mobile stuff is using OrderBlob instead)
    //A: This can't be in that, because there's stuff in here that depends on Mobile.


    public class CusItemSale
    {
        /// <summary>
        /// Packs two values into one int: the absolute value is the item id, and a negative sign
        /// means the additional-fee promo ignores history for returns. ItemNid and
        /// AdditionalFeePromo_IgnoreHistoryForReturns both read this field, so setting it directly
        /// also sets the flag. An id of 0 cannot carry the flag, because negating zero leaves zero.
        /// </summary>
        private int _itemNidAndAdditionalFeeIgnoreHistory;
        public decimal GetCasesInDecimal(MobileCache cache)
        {
            return GetCases(cache).Decimal;
        }
        /// <summary>
        /// Looks up the item record by ItemNid in the cache's download and uses that item's
        /// alt-pack case count and fraction setting to express QtyOrdered as a CaseQty. It uses the
        /// ordered quantity, not QtyShipped.
        /// </summary>
        public CaseQty GetCases(MobileCache cache)
        {
            var itemRecord = cache.MobileDownload.ItemRecord(this.ItemNid);
            var altPack = new AltPackConversion(itemRecord.AltPackCasecount, itemRecord.AltPackIsFractionOfPrimaryPack);
            var ret = new CaseQty(this.QtyOrdered, altPack);
            return ret;
        }

        #region Properties
        public int CusNid { get; set; }
        /// <summary>Always positive</summary>
        public int ItemNid { get { return Math.Abs(_itemNidAndAdditionalFeeIgnoreHistory); } }
        public int OrderNumber { get; private set; }
        public ShortDate OrderedDate { get; private set; }
        public ShortDate DeliveryDate { get; private set; }
        public bool IsDelivered { get; private set; }
        public int QtyOrdered { get; private set; }
        public int QtyShipped { get; private set; }
        public Money4Long UnitPrice { get; private set; }
        public Money4 UnitDisc { get; private set; }
        public Money4 UnitDeposit { get; private set; }
        public Money4 CMAOnAmt { get; private set; }
        public Money4 CTMOnAmt { get; private set; }
        public Money4 CCFOnAmt { get; private set; }

        /// <summary>
        /// Actually this'll almost always be 0, even in cases where the whole thing's FreeGoods, since they'd be a free-goods line with its own associated discount line
        /// in which case those'd properly be in the other props gear-> CTMOnAmt etc.
        /// </summary>
        public Money4 CMAOffAmt { get; private set; }
        public Money4 CTMOffAmt { get; private set; }
        public Money4 CCFOffAmt { get; private set; }

        /// <summary>
        /// Adds only the On amounts to UnitDisc; the three Off amounts are not part of any derived
        /// total. Example: UnitDisc 1.00 plus CMAOnAmt 0.50 with the rest zero gives 1.50.
        /// </summary>
        public Money4 UnitDiscPlusCMADotDotDot { get { return UnitDisc + CMAOnAmt + CTMOnAmt + CCFOnAmt; } }
        public bool IsDiscountOnly { get { return UnitPrice == Money4Long.Zero && UnitDisc != Money4.Zero; } }
        /// <summary>
        /// True when the per-unit discounts cancel the whole price, so a zero-price line with zero
        /// discounts also counts as free goods.
        /// </summary>
        public bool IsFreeGoods { get { return UnitPrice == (Money4Long)UnitDiscPlusCMADotDotDot; } }
        /// <summary>
        /// Example: UnitPrice 10.00 less 1.50 of combined discounts gives 8.50.
        /// </summary>
        public Money4Long UnitNetPrice { get { return UnitPrice - (Money4Long)UnitDiscPlusCMADotDotDot; } }
        private Money4Long TotalPrice { get { return QtyShipped * UnitPrice; } }
        /// <summary>
        /// Totals use QtyShipped, not QtyOrdered. With 4 shipped at 10.00 and 1.50 of discounts,
        /// TotalDiscount is 6.00 and TotalNet is 40.00 - 6.00 = 34.00.
        /// </summary>
        public Money4Long TotalDiscount { get { return QtyShipped * (Money4Long)UnitDiscPlusCMADotDotDot; } }
        public Money4Long TotalNet { get { return TotalPrice - TotalDiscount; } }
        /// <summary>
        /// Counts units shipped beyond the order. Ordered 5 and shipped 7 gives 2, and a negative
        /// QtyOrdered always gives 0.
        /// </summary>
        public int QtyAdded { get { if (QtyOrdered < 0 || QtyShipped <= QtyOrdered) return 0; return (QtyShipped - QtyOrdered); } }
        /// <summary>
        /// Counts units ordered but not shipped. Ordered 5 and shipped 3 gives 2, and any
        /// QtyOrdered of zero or less gives 0.
        /// </summary>
        public int QtyCut { get { if (QtyOrdered <= 0 || QtyShipped >= QtyOrdered) return 0; return (QtyOrdered - QtyShipped); } }
        /// <summary>
        /// Signed difference with no clamping: ordered 5 and shipped 7 gives -2, ordered 5 and
        /// shipped 3 gives 2.
        /// </summary>
        public int QtyCutOrAdded { get { return QtyOrdered - QtyShipped; } }

        /// <summary>
        /// Count and BuildTo start at zero in the constructors that set them, and the blob format
        /// does not carry them.
        /// </summary>
        public Decimal2 Count { get; set; }
        public Decimal2 BuildTo { get; set; }
        public int Seq { get; set; }
        public bool AutoFreeGoodsLine { get; set; }
        /// <summary>
        /// Reads the flag from the sign of the packed field.
        /// </summary>
        public bool AdditionalFeePromo_IgnoreHistoryForReturns { get { return _itemNidAndAdditionalFeeIgnoreHistory < 0; } }

        #endregion

        /// <summary>
        /// Used only by the object initializer in CreateMinimalCusItemSaleFromOrderBlobLine, which
        /// sets a subset of the properties.
        /// </summary>
        private CusItemSale()
        {
            
        }
        public CusItemSale(int ItemNid, ShortDate DeliveryDate, bool IsDelivered, int QtyShipped, int QtyOrdered, Money4Long UnitPrice, Money4 UnitDisc,
            Money4 UnitDeposit, int OrderNumber, ShortDate OrderedDate, Money4 CMAOnAmt, Money4 CTMOnAmt, Money4 CCFOnAmt, int Seq, bool AutoFreeGoodsLine,
            Money4 CMAOffAmt, Money4 CTMOffAmt, Money4 CCFOffAmt,
            bool AdditionalFeePromo_IgnoreHistoryForReturns)
        {
            this.CusNid = 0; //We don't actually need this, so Unknown, not going to bother looking it up.

            // Stores the id as given. The sign is flipped below when the flag is set, so a caller
            // passing a negative id with the flag false still gets the flag true.
            this._itemNidAndAdditionalFeeIgnoreHistory = ItemNid;
            this.OrderNumber = OrderNumber;
            this.OrderedDate = OrderedDate;
            this.DeliveryDate = DeliveryDate;
            this.IsDelivered = IsDelivered;
            this.QtyOrdered = QtyOrdered;
            this.QtyShipped = QtyShipped;
            this.UnitPrice = UnitPrice;
            this.UnitDisc = UnitDisc;
            this.UnitDeposit = UnitDeposit;
            this.CMAOnAmt = CMAOnAmt;
            this.CTMOnAmt = CTMOnAmt;
            this.CCFOnAmt = CCFOnAmt;
            this.CMAOffAmt = CMAOffAmt;
            this.CTMOffAmt = CTMOffAmt;
            this.CCFOffAmt = CCFOffAmt;
            this.Count = Decimal2.Zero;
            this.BuildTo = Decimal2.Zero;
            this.AutoFreeGoodsLine = AutoFreeGoodsLine;
            this.Seq = Seq;

            // Negates after the assignment above, so ItemNid still returns the positive id through
            // Math.Abs.
            if (AdditionalFeePromo_IgnoreHistoryForReturns)
            {
                _itemNidAndAdditionalFeeIgnoreHistory *= -1;
            }
        }

        /// <summary>
        /// Fills only the customer, item, dates, order number and the two quantities. Prices,
        /// discounts, deposit, Seq and the allowance amounts stay at their defaults, so the
        /// price-based properties say little for these objects. line.ItemNid goes straight into the
        /// packed field, so its sign sets the flag.
        /// </summary>
        public static CusItemSale CreateMinimalCusItemSaleFromOrderBlobLine(OrderBlob order, OrderBlob.Line line)
        {
            return new CusItemSale()
            {
                CusNid = order.ToCusNid,
                _itemNidAndAdditionalFeeIgnoreHistory = line.ItemNid,
                DeliveryDate = order.ShippedDate,
                OrderedDate = order.OrderedDate,
                OrderNumber = order.OrderNumber,
                QtyOrdered = line.QtyOrdered,
                QtyShipped = line.QtyShipped,
            };
        }

        /// <summary>
        /// Runs lazily as an iterator, so the cache is not read until the result is enumerated.
        /// </summary>
        public static IEnumerable<CusItemSale> GetCusItemSalesForOrder(MobileCache cache, int cusNid, int orderNumber)
        {
            //Could be in mobile order blob format, or normal Entity format.
            eOrderLocation loc;
            // A non-null blob means the order is stored in mobile format. Every one of its lines
            // is returned in the minimal form, and cusNid is not used.
            var order = cache.GetMobileOrderBlob(orderNumber, out loc);
            if (order != null)
            {
                foreach (var line in order.Lines)
                {
                    yield return CreateMinimalCusItemSaleFromOrderBlobLine(order, line);
                }
            }
            else
            {
                var cus = cache.MobileDownload.Customer(cusNid);
                // Otherwise filters the customer's history to this order number, keeping the
                // ordered-date sort of the source.
                foreach (var cds in cus.GetCusItemSalesSortedByOrderedDate().Where(x => x.OrderNumber == orderNumber))
                {
                    yield return cds;
                }
            }
        }

        /// <summary>
        /// Encodes the lines as text. Each field is written as its number followed by a one-letter
        /// tag, and only when it differs from the previous record's value. The first record is
        /// compared against a fresh CusItemSaleEncoded with zero and false values. The header
        /// records a reference date, and ordered dates are written as days before it.
        /// </summary>
        public static string GetBlob(CusItemSale[] CusItemSales)
        {
            //All this monkeying with dates reason: CusItemSales are transported to server repeatedly. The DaysAgo stuff allows
            //forcing them to update, since that information'll always be new.
            ShortDate MaxOrderedDate = CusItemSales.Max(x => x.OrderedDate);
            ShortDate MaxDate = CusItemSales.Max(x => x.DeliveryDate);
            // The reference date is today, moved forward to the latest ordered date if that is
            // later, and otherwise to the latest delivery date if that is later. So it is never
            // before any ordered date, and every OrderedDate_DaysAgo is zero or more.
            ShortDate Now = (ShortDate)DateTime.Now;
            if (MaxOrderedDate > Now) Now = MaxOrderedDate;
            else if (MaxDate > Now) Now = MaxDate;
            //DayOfWeek.Sunday == 0
            int DayOfWeekAsInt;
            // Maps the weekday to 1 through 7 starting at Sunday, because DayOfWeek itself starts
            // at 0.
            switch (Now.DayOfWeek)
            {
                case DayOfWeek.Sunday: DayOfWeekAsInt = 1; break;
                case DayOfWeek.Monday: DayOfWeekAsInt = 2; break;
                case DayOfWeek.Tuesday: DayOfWeekAsInt = 3; break;
                case DayOfWeek.Wednesday: DayOfWeekAsInt = 4; break;
                case DayOfWeek.Thursday: DayOfWeekAsInt = 5; break;
                case DayOfWeek.Friday: DayOfWeekAsInt = 6; break;
                case DayOfWeek.Saturday: DayOfWeekAsInt = 7; break;
                default: throw new Exception();
            }
            // The header is the reference date number followed by 'b', then the weekday number
            // followed by 'w'. FromBlob has no case for 'w', so the decoder reads back only the
            // 'b' date.
            StringBuilder sb = new StringBuilder(
                    Now.ToString("yyyyMMdd") + "b" + DayOfWeekAsInt + "w"
                );
            // Running copy of the previous record; it must be replaced after each record for the
            // delta comparisons to hold.
            CusItemSaleEncoded last = new CusItemSaleEncoded();
            foreach (CusItemSale cds in CusItemSales)
            {
                CusItemSaleEncoded n = new CusItemSaleEncoded()
                {
                    ItemNid = cds.ItemNid,
                    OrderNumber = cds.OrderNumber,
                    OrderedDate_DaysAgo = Now.Subtract(cds.OrderedDate),
                    DeliveryDate_yyyyMMdd = cds.DeliveryDate.yyyyMMdd,
                    IsDelivered = cds.IsDelivered,
                    QtyShipped = cds.QtyShipped,
                    QtyOrdered = cds.QtyOrdered,
                    UnitPriceRawValue = cds.UnitPrice.GetRawValue(),
                    UnitDiscRawValue = cds.UnitDisc.GetRawValue(),
                    UnitDepositRawValue = cds.UnitDeposit.GetRawValue(),
                    CMAOnAmtRawValue = cds.CMAOnAmt.GetRawValue(),
                    CTMOnAmtRawValue = cds.CTMOnAmt.GetRawValue(),
                    CCFOnAmtRawValue = cds.CCFOnAmt.GetRawValue(),
                    Seq = cds.Seq,
                    AutoFreeGoodsLine = cds.AutoFreeGoodsLine,
                    CMAOffAmtRawValue = cds.CMAOffAmt.GetRawValue(),
                    CTMOffAmtRawValue = cds.CTMOffAmt.GetRawValue(),
                    CCFOffAmtRawValue = cds.CCFOffAmt.GetRawValue(),
                    AdditionalFeePromo_IgnoreHistoryForReturns = cds.AdditionalFeePromo_IgnoreHistoryForReturns,
                };
                // Delta step example: two records that differ only in QtyShipped, 5 then 3, with
                // item ids 42 and 43, produce "...5q42i" and then only "3q43i".
                if (n.IsDelivered != last.IsDelivered)
                    sb.Append((n.IsDelivered ? "1" : "0") + "f");
                if (n.OrderedDate_DaysAgo != last.OrderedDate_DaysAgo)
                    sb.Append((n.OrderedDate_DaysAgo) + "s");
                if (n.DeliveryDate_yyyyMMdd != last.DeliveryDate_yyyyMMdd)
                    sb.Append((n.DeliveryDate_yyyyMMdd) + "y");
                if (n.QtyShipped != last.QtyShipped)
                    sb.Append((n.QtyShipped) + "q");
                if (n.QtyOrdered != last.QtyOrdered)
                    sb.Append((n.QtyOrdered) + "z");
                if (n.UnitPriceRawValue != last.UnitPriceRawValue)
                    sb.Append((n.UnitPriceRawValue) + "p");
                if (n.UnitDiscRawValue != last.UnitDiscRawValue)
                    sb.Append((n.UnitDiscRawValue) + "d");
                if (n.UnitDepositRawValue != last.UnitDepositRawValue)
                    sb.Append((n.UnitDepositRawValue) + "e");
                if (n.OrderNumber != last.OrderNumber)
                    sb.Append((n.OrderNumber) + "t");
                if (n.CMAOnAmtRawValue != last.CMAOnAmtRawValue)
                    sb.Append((n.CMAOnAmtRawValue) + "j");
                if (n.CTMOnAmtRawValue != last.CTMOnAmtRawValue)
                    sb.Append((n.CTMOnAmtRawValue) + "k");
                if (n.CCFOnAmtRawValue != last.CCFOnAmtRawValue)
                    sb.Append((n.CCFOnAmtRawValue) + "l");
                if (n.AutoFreeGoodsLine != last.AutoFreeGoodsLine)
                    sb.Append((n.AutoFreeGoodsLine ? "1" : "0") + "m");
                if (n.Seq != last.Seq)
                    sb.Append((n.Seq) + "n");
                if (n.CMAOffAmtRawValue != last.CMAOffAmtRawValue)
                    sb.Append((n.CMAOffAmtRawValue) + "c");
                if (n.CTMOffAmtRawValue != last.CTMOffAmtRawValue)
                    sb.Append((n.CTMOffAmtRawValue) + "g");
                if (n.CCFOffAmtRawValue != last.CCFOffAmtRawValue)
                    sb.Append((n.CCFOffAmtRawValue) + "h");
                // Unlike the other fields, the flag is written whenever it is true, with no delta.
                // FromBlob clears it after each record, so it has to be repeated for every record
                // that has it.
                if (n.AdditionalFeePromo_IgnoreHistoryForReturns)
                    sb.Append(n.AdditionalFeePromo_IgnoreHistoryForReturns ? "%" : "");
                // The 'i' tag ends a record; the decoder emits a record when it reaches it, so
                // every other field of that record must appear before it.
                sb.Append((n.ItemNid) + "i"); // Must come last
                last = n;
            }
            return sb.ToString();
        }
        /// <summary>
        /// Reads the string from GetBlob byte by byte, treating each byte as a character, and
        /// lazily yields one sale per 'i' tag. A null blob yields nothing.
        /// </summary>
        public static IEnumerable<CusItemSale> FromBlob(int CusNid, IEnumerable<byte> itemHistoryBlob)
        {
            if (itemHistoryBlob != null)
            {
                // One mutable record is kept across the whole blob. Fields with no tag in a record
                // keep the previous record's values, which undoes the delta encoding.
                CusItemSaleEncoded n = new CusItemSaleEncoded();
                bool IsNeg = false;
                long number = 0;
                ShortDate MaxDate = ShortDate.MinValue;
                foreach (char c in itemHistoryBlob)
                {
                    // A minus sign marks the number being read as negative. Digits build the
                    // number in decimal, for example '1','2' gives 12.
                    if (c == '-') IsNeg = true;
                    else if (c >= '0' && c <= '9')
                    {
                        number = ((number * 10) + (c - '0'));
                    }
                    else
                    {
                        // Any non-digit character ends the current number, applies its sign and
                        // then resets both, including tags the switch does not handle.
                        long realActualNumber = IsNeg ? -number : number;
                        // Every field except the unit price is cast to int, so they are read as
                        // 32-bit values.
                        int realActualNumberAsInt = (int)realActualNumber;
                        number = 0; IsNeg = false;
                        switch (c)
                        {
                            // The header number becomes the reference date that the ordered-date
                            // offsets count back from.
                            case 'b': MaxDate = new ShortDate(realActualNumberAsInt); break;
                            case 'c': n.CMAOffAmtRawValue = realActualNumberAsInt; break;
                            case 'd': n.UnitDiscRawValue = realActualNumberAsInt; break;
                            case 'e': n.UnitDepositRawValue = realActualNumberAsInt; break;
                            case 'f': n.IsDelivered = (realActualNumberAsInt != 0); break;
                            case 'g': n.CTMOffAmtRawValue = realActualNumberAsInt; break;
                            case 'h': n.CCFOffAmtRawValue = realActualNumberAsInt; break;
                            case 'i': 
                                n.ItemNid = realActualNumberAsInt;
                                // Yields a new CusItemSale built from the current record state.
                                // The record itself is reused for the next line.
                                yield return new CusItemSale(CusNid, MaxDate, n);
                                // Only the '%' flag is reset between records; all other fields
                                // carry over.
                                n.AdditionalFeePromo_IgnoreHistoryForReturns = false;
                                break;
                            case 'j': n.CMAOnAmtRawValue = realActualNumberAsInt; break;
                            case 'k': n.CTMOnAmtRawValue = realActualNumberAsInt; break;
                            case 'l': n.CCFOnAmtRawValue = realActualNumberAsInt; break;
                            case 'm': n.AutoFreeGoodsLine = (realActualNumberAsInt != 0); break;
                            case 'n': n.Seq = realActualNumberAsInt; break;
                            // The unit price keeps the full long value, matching the long
                            // UnitPriceRawValue field.
                            case 'p': n.UnitPriceRawValue = realActualNumber; break;                                
                            case 'q': n.QtyShipped = realActualNumberAsInt; break;                                
                            case 's': n.OrderedDate_DaysAgo = realActualNumberAsInt; break;                                
                            case 't': n.OrderNumber = realActualNumberAsInt; break;                                
                            case 'y': n.DeliveryDate_yyyyMMdd = realActualNumberAsInt; break;
                            case 'z': n.QtyOrdered = realActualNumberAsInt; break;
                            case '%': n.AdditionalFeePromo_IgnoreHistoryForReturns = true; break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Rebuilds a sale from the decoded fields. For example, a reference date and
        /// OrderedDate_DaysAgo of 3 give an OrderedDate three days before that date. Money values
        /// are restored from their raw integer values.
        /// </summary>
        private CusItemSale(int CusNid, ShortDate MaxDate, CusItemSaleEncoded n)
        {
            this.CusNid = CusNid;
            this._itemNidAndAdditionalFeeIgnoreHistory = n.ItemNid;
            this.OrderNumber = n.OrderNumber;
            this.OrderedDate = MaxDate.AddDays((-n.OrderedDate_DaysAgo));
            this.DeliveryDate = new ShortDate(n.DeliveryDate_yyyyMMdd);
            this.IsDelivered = n.IsDelivered;
            this.QtyOrdered = n.QtyOrdered;
            this.QtyShipped = n.QtyShipped;
            this.UnitPrice = Money4Long.FromRawValue(n.UnitPriceRawValue);
            this.UnitDisc = Money4.FromRawValue(n.UnitDiscRawValue);
            this.UnitDeposit = Money4.FromRawValue(n.UnitDepositRawValue);
            this.CMAOnAmt = Money4.FromRawValue(n.CMAOnAmtRawValue);
            this.CTMOnAmt = Money4.FromRawValue(n.CTMOnAmtRawValue);
            this.CCFOnAmt = Money4.FromRawValue(n.CCFOnAmtRawValue);
            this.AutoFreeGoodsLine = n.AutoFreeGoodsLine;
            this.Seq = n.Seq;
            this.CMAOffAmt = Money4.FromRawValue(n.CMAOffAmtRawValue);
            this.CTMOffAmt = Money4.FromRawValue(n.CTMOffAmtRawValue);
            this.CCFOffAmt = Money4.FromRawValue(n.CCFOffAmtRawValue);
            // Re-applies the flag as a negative sign on the packed id, in the same way as the
            // public constructor.
            if (n.AdditionalFeePromo_IgnoreHistoryForReturns)
            {
                _itemNidAndAdditionalFeeIgnoreHistory *= -1;
            }
        }


        /// <summary>
        /// Raw, integer-only form of one record, used as the running delta state in GetBlob and as
        /// the decoding state in FromBlob.
        /// </summary>
        private class CusItemSaleEncoded
        {
            public int ItemNid { get; set; }
            public int OrderNumber { get; set; }
            public int OrderedDate_DaysAgo { get; set; }
            public int DeliveryDate_yyyyMMdd { get; set; }
            public bool IsDelivered { get; set; }
            public int QtyOrdered { get; set; }
            public int QtyShipped { get; set; }
            /// <summary>Normally would be Int32, but we sometimes store extra bits here</summary>
            public long UnitPriceRawValue { get; set; }
            public int UnitDiscRawValue { get; set; }
            public int UnitDepositRawValue { get; set; }
            public int CMAOnAmtRawValue { get; set; }
            public int CTMOnAmtRawValue { get; set; }
            public int CCFOnAmtRawValue { get; set; }
            public int CMAOffAmtRawValue { get; set; }
            public int CTMOffAmtRawValue { get; set; }
            public int CCFOffAmtRawValue { get; set; }

            public bool AutoFreeGoodsLine { get; set; }
            public int Seq { get; set; }

            /// <summary>
            /// Kept as a separate bool here, while CusItemSale stores it as the sign of the packed
            /// id.
            /// </summary>
            public bool AdditionalFeePromo_IgnoreHistoryForReturns { get; set; }
        }

    }
}
