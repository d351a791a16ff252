/*
 * Reads a price-sheet record from a FieldScanner and decodes its packed price data into per-item
 * price lines. The constructor reads fields strictly in sequence: header values and flags, a
 * column count followed by seven values per column, three byte blobs, then counts and two trailing
 * flags. Column data is exposed as parallel arrays indexed by column. GetPriceLines lazily walks
 * the prices blob as a character stream and builds one PriceSheetItem per 'I' marker, each with
 * eleven price slots and tagged with this record's RecNid.
 */
using sollevik;
using sollevik.PricingLogic;
using System;
using System.Collections.Generic;


namespace MobileDatabase.Download
    {
    public class PriceSheetRecord : PlusOptionRecord
        {
        private int priceBookNid;
        public int PriceBookNid { get { return priceBookNid; } }
        private ShortDate startDate;
        public ShortDate StartDate	{ get { return this.startDate; } }
        private ShortDate endDate;
        public ShortDate EndDate{ get{ return this.endDate; } }
        private bool perCategoryMinimums;
        public bool PerCategoryMinimums { get { return perCategoryMinimums; } }
        private bool perItemMinimums;
        public bool PerItemMinimums { get { return perItemMinimums; } }
        private bool perPriceSheetMinimums;
        public bool PerPriceSheetMinimums { get { return perPriceSheetMinimums; } }

        private int nColumns;
        public int NColumns { get { return nColumns; } }
        /// <summary>
        /// Starts as an empty array, so a default-constructed instance exposes no column notes
        /// instead of null; the other column arrays stay null until the scanner constructor runs.
        /// </summary>
        private string[] columnNotes = new string[0];
        public string[] ColumnNotes { get { return columnNotes; } }
        private bool[] isAutoColumn;
        public bool[] IsAutoColumn { get { return isAutoColumn; } }
        private int[] columnMinimum;
        public int[] ColumnMinimum { get { return columnMinimum; } }
        private bool[] isCaseMinimum;
        public bool[] IsCaseMinimum { get { return isCaseMinimum; } }
        private bool[] isMoneyMinimum;
        public bool[] IsMoneyMinimum { get { return isMoneyMinimum; } }
        private bool[] isWeightMinimum;
        public bool[] IsWeightMinimum { get { return isWeightMinimum; } }
        private int[] basisIndex;
		public int[] BasisIndex { get { return basisIndex; } }

        public IEnumerable<byte> WarehouseNidBlob { get; private set; }
        public IEnumerable<byte> CustomerNidBlob { get; private set; }
        private IEnumerable<byte> pricesBlob;

        private int nAutoColumns;
        private int nItemsInThisPriceSheet;
        private int nWarehouses;
        private int nCustomers;
        private int nBasisMinimums;
        private int nCatAccumulators;
        private bool endDateIsSupercededDate;

        public int NAutoColumns { get { return nAutoColumns; } }
        public int NItemsInThisPriceSheet { get { return nItemsInThisPriceSheet; } }
        public int NWarehouses { get { return nWarehouses; } }
        public int NCustomers { get { return nCustomers; } }
        public int NBasisMinimums { get { return nBasisMinimums; } }
        public int NCatAccumulators { get { return nCatAccumulators; } }
        public bool EndDateIsSupercededDate { get { return endDateIsSupercededDate; } }
        private bool isDepositSchedule = false;
        public bool IsDepositSchedule { get { return isDepositSchedule; } }

		public PriceSheetRecord()
            {
            }

        internal PriceSheetRecord(FieldScanner rr) : base(rr)
            {
            this.priceBookNid = rr.FetchInt();
            this.startDate = rr.FetchShortDate();
            this.endDate = rr.FetchShortDate();
            this.perCategoryMinimums = rr.FetchBool();
            this.perItemMinimums = rr.FetchBool();
            this.perPriceSheetMinimums = rr.FetchBool();

            // The column count sizes all seven parallel arrays, so index ccc refers to the same
            // column in each; a negative count makes the allocations throw.
            this.nColumns = rr.FetchInt();
			this.columnNotes = new string[nColumns];
			this.isAutoColumn = new bool[nColumns];
			this.columnMinimum = new int[nColumns];
			this.isCaseMinimum = new bool[nColumns];
            this.isMoneyMinimum = new bool[nColumns];
            this.isWeightMinimum = new bool[nColumns];
            this.basisIndex = new int[nColumns];
            // Values are read column by column, not array by array: each pass reads seven fields
            // in the order below.
            for (int ccc = 0; ccc < this.nColumns; ccc += 1)
                {
                this.columnNotes[ccc] = rr.FetchField();
                this.isAutoColumn[ccc] = rr.FetchBool();
                this.columnMinimum[ccc] = rr.FetchInt();
                this.isCaseMinimum[ccc] = rr.FetchBool();
                this.isMoneyMinimum[ccc] = rr.FetchBool();
                this.isWeightMinimum[ccc] = rr.FetchBool();
                this.basisIndex[ccc] = rr.FetchInt();
                }
            // The blobs and counts follow the column block; because the scanner is read in order,
            // moving any fetch shifts every field after it.
            WarehouseNidBlob = rr.FetchNullableByteArray();
            CustomerNidBlob = rr.FetchNullableByteArray();
            this.pricesBlob = rr.FetchNullableByteArray();
            this.nAutoColumns = rr.FetchInt();
            this.nItemsInThisPriceSheet = rr.FetchInt();
            this.nWarehouses = rr.FetchInt();
            this.nCustomers = rr.FetchInt();
            this.nBasisMinimums = rr.FetchInt();
            this.nCatAccumulators = rr.FetchInt();
            this.endDateIsSupercededDate = rr.FetchBool();
            this.isDepositSchedule = rr.FetchBool();
            }

        /// <summary>
        /// Nothing is parsed until the caller enumerates, and a null blob yields an empty sequence.
        /// </summary>
        public IEnumerable<PriceSheetItem> GetPriceLines()
            {
            if (this.pricesBlob != null)
                {
                // One accumulator serves both for price values and for the item number, and it is
                // reset to zero after each value is used.
                int? itemNid = 0;
                // Slots are never cleared between items, so a slot that is not restated keeps its
                // value from the previous line.
                int?[] prices = new int?[11];
                foreach (var ch in pricesBlob)
                    {
                    char ccc = (char)ch;
                    if (Char.IsDigit(ccc))
                        {
                        // Digits build a decimal number; once the accumulator is null, further
                        // digits leave it null through nullable arithmetic.
                        itemNid = itemNid * 10 + ccc - '0';
                        }
                    else if (ccc == '!')
                        {
                        itemNid = null;
                        }
                    else if (ccc == 'B')
                        {
                        // 'B' drops the accumulated number and starts a new one.
                        var tmp = itemNid.Value;
                        itemNid = 0;
                        }
                    else if (ccc >= 'a' && ccc <= 'k')
                        {
                        // Letters 'a' to 'k' map to slots 0 to 10; for example, "12a5b!c42I"
                        // stores 12 in slot 0, 5 in slot 1 and null in slot 2, then emits item 42.
                        prices[ccc - 'a'] = itemNid;
                        itemNid = 0;
                        }
                    else if (ccc == 'I')
                        {
                        PriceSheetItem dbRecord = new PriceSheetItem();
                        // The accumulator holds the item number here; if it was set to null, Value
                        // throws.
                        dbRecord.ItemNid = itemNid.Value;
                        dbRecord.PriceSheetNid = this.RecNid;
                        for (int rec = 0; rec < 11; rec += 1)
                            {
                            dbRecord.Prices[rec] = prices[rec];
                            }
                        yield return dbRecord;
                        itemNid = 0;
                        }
                    else
                        {
                        // Any other character stops the enumeration, but items already yielded
                        // stay with the caller; the message includes identifiers that locate the
                        // sheet.
                        throw new ApplicationException(String.Format("Unrecognized priceSheet data, chr='{0}', PriceSheetNid={1}, PriceBookNid={2}, ColumnNotes='{3}'"
                            , ccc
                            , RecNid
                            , priceBookNid
                            , String.Join(",",columnNotes)
                            ));
                        }
                    }
                }
            }
        }
    }
