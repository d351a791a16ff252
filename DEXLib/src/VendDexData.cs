/*
 * Parses one DEX audit text, whose records are separated by tildes or newlines and whose fields
 * are separated by asterisks, into machine totals and a list of per-column vend counts. The
 * constructor cleans the lines and asks VendDexParser for the machine name and for that machine's
 * field definitions. It then maps each record with a known type onto properties, collecting column
 * fields until one repeats. GetDexSales pairs the columns of two readings by Id to work out
 * quantities sold. GetVendDexDatasFromFile pulls every DEX block out of a timestamped log file,
 * and DEXException carries communication and setup flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using sollevik;

namespace DEXLib {
    /// <summary>
    /// Wrapper for DEX Data, including DEX fields from VendDexFields.  
    /// Makes DEX Data more accessible and searchable.
    /// </summary>
    public class VendDexData {
        #region CONSTRUCTORS
        /// <summary>
        /// Filled only through AddColumn, in the order columns are completed; Columns and
        /// NumberOfColumns read this list directly.
        /// </summary>
        List<Column> cols = new List<Column>();

        /// <summary>
        /// A null dexData is treated as empty text, which yields no lines and no columns; a null
        /// interfaceTime becomes the current local time.
        /// </summary>
        public VendDexData(string dexData, DateTime? interfaceTime) {
            if (dexData == null)
                dexData = "";
            this.InterfaceTime = interfaceTime ?? DateTime.Now;

            // Tildes and newlines both act as record separators, and Trim also strips a trailing
            // '\r', so "A*1~\r\nB*2" gives the two lines "A*1" and "B*2", with the blank line in
            // between dropped.
            var rawLines = 
                from x in dexData.Replace('~', '\n').Split('\n')
                select x.Trim() into x2
                where x2 != ""
                select x2;
            this._rawLines = rawLines.ToArray();
            var fieldValues =
                from x in _rawLines
                select x.Split('*');
            // Each line becomes its field array with the record type first, so "AB*1*2" becomes
            // ["AB","1","2"]; Split always returns at least one element, so x[0] below is always
            // present.
            string[][] fieldValuesArray = fieldValues.ToArray();

            VendMachineName = VendDexParser.GetVendMachineName(fieldValuesArray);

            // The field definitions depend on the detected machine name, so the same record type
            // can map differently for different machines.
            var dexFields = VendDexParser.GetDexFields(VendMachineName).ToArray();
            // Grouping by record type lets each line be matched only against the definitions for
            // its own type.
            var dexFieldsByDexRecordType =
                dexFields.GroupBy(x => x.DexRecordType)
                .ToDictionary(x => x.Key, x => x.ToArray());

            // This state builds the current column and survives across records, so column fields
            // spread over several records combine into one Column.
            string id = null;
            int? price = null;
            int? cumulativeVends = null;
            int? intervalVends = null;
            List<eVendDexFieldName> currentColumnFields = new List<eVendDexFieldName>();
            // Lines whose record type has no definition are skipped entirely.
            var datas =
                fieldValuesArray.Where(x => dexFieldsByDexRecordType.ContainsKey(x[0])).ToArray();
            foreach (var data in datas) {
                var dexRecordType = data[0];
                var fields = dexFieldsByDexRecordType[dexRecordType];
                foreach (var field in fields) {
                    var value = field.GetValue(data);
                    // Fields whose GetValue returns null are ignored and leave the property
                    // unchanged.
                    if (value != null) {
                        switch (field.MappedFieldName) {
                            case eVendDexFieldName.MACHINE_SERIAL_NBR:
                                // The first serial number seen is kept and any later one is
                                // ignored.
                                if (MachineSerialNumber == null)
                                    MachineSerialNumber = value;
                                break;
                            case eVendDexFieldName.CHANGER_SERIAL_NBR:
                                if (ChangerSerialNumber == null)
                                    ChangerSerialNumber = value;
                                break;
                            case eVendDexFieldName.CUM_VENDED_CASH:
                                // Later occurrences overwrite earlier ones, and a non-numeric
                                // value makes long.Parse throw a FormatException out of the
                                // constructor.
                                CumulativeVendedCash = long.Parse(value);
                                break;
                            case eVendDexFieldName.INT_VENDED_CASH:
                                IntervalVendedCash = long.Parse(value);
                                break;
                            case eVendDexFieldName.CUM_BOX_CASH:
                                CumulativeCashToCoinBox = long.Parse(value);
                                break;
                            case eVendDexFieldName.INT_BOX_CASH:
                                IntervalCashToCoinBox = long.Parse(value);
                                break;
                            case eVendDexFieldName.CUM_BILLS_TO_STACKER:
                                // Bill counts are scaled by the field's multiplier, so a value of
                                // "12" with a multiplier of 100 is stored as 1200.
                                CumulativeBillsToStacker = long.Parse(value) * field.CurrencyMultiplerToGetPennies;
                                break;
                            case eVendDexFieldName.INT_BILLS_TO_STACKER:
                                IntervalBillsToStacker = long.Parse(value) * field.CurrencyMultiplerToGetPennies;
                                break;
                            case eVendDexFieldName.CUM_PAYMENT_VALUE:
                                CumulativeDebitCardAmount = long.Parse(value);
                                break;
                            case eVendDexFieldName.INT_PAYMENT_VALUE:
                                IntervalDebitCardAmount = long.Parse(value);
                                break;
                            case eVendDexFieldName.COLUMN:
                            case eVendDexFieldName.CUMVENDS:
                            case eVendDexFieldName.INTERVALVENDS:
                            case eVendDexFieldName.PRICE:
                                // A repeated field name marks the start of a new column. For
                                // example, the sequence COLUMN "10", PRICE 125, CUMVENDS 40
                                // followed by COLUMN "11" saves the column (10, 125, 40, null) and
                                // resets the state before recording "11".
                                if (currentColumnFields.Contains(field.MappedFieldName)) {
                                    this.AddColumn(id, price, cumulativeVends, intervalVends); ;
                                    id = null;
                                    price = null;
                                    cumulativeVends = null;
                                    intervalVends = null;
                                    currentColumnFields.Clear();
                                }
                                currentColumnFields.Add(field.MappedFieldName);

                                switch (field.MappedFieldName) {
                                    case eVendDexFieldName.COLUMN:
                                        id = value;
                                        break;
                                    case eVendDexFieldName.PRICE:
                                        price = int.Parse(value);
                                        break;
                                    case eVendDexFieldName.CUMVENDS:
                                        cumulativeVends = int.Parse(value);
                                        break;
                                    case eVendDexFieldName.INTERVALVENDS:
                                        intervalVends = int.Parse(value);
                                        break;
                                }
                                break;
                        }
                    }
                }
            }
            //add the final entry here...
            if (currentColumnFields.Any()) {
                this.AddColumn(id, price, cumulativeVends, intervalVends); ;
            }
        }
        #endregion

        /// <summary>
        /// Holds only the trimmed, non-empty lines, so both Get methods return normalized text
        /// rather than the original input.
        /// </summary>
        private readonly string[] _rawLines;

        /// <summary>
        /// Converts the data delimiter from carriage return to tilde;
        /// </summary>
        public string GetDEXDataWithTildes() {
            // Produces no leading or trailing tilde, and returns an empty string when there are no
            // lines.
            return String.Join("~", _rawLines);
        }
        
        /// <summary>
        /// Converts the data delimiter from carriage return to newline characters.
        /// </summary>
        public string GetDEXDataWithNewlines() {
            return String.Join(Environment.NewLine, _rawLines);
        }

        public DateTime InterfaceTime { get; set; }

        public string VendMachineName { get; set; }

        public string MachineSerialNumber { get; set; }

        public string ChangerSerialNumber { get; set; }

        public long CumulativeVendedCash { get; set; }

        public long IntervalVendedCash { get; set; }

        public long CumulativeCashToCoinBox { get; set; }

        public long IntervalCashToCoinBox { get; set; }

        public long CumulativeBillsToStacker { get; set; }

        public long IntervalBillsToStacker { get; set; }

        public long CumulativeDebitCardAmount { get; set; }

        public long IntervalDebitCardAmount { get; set; }

        public int NumberOfColumns { get { return cols.Count; } }

        public IEnumerable<Column> Columns { get { return cols; } }

        /// <summary>
        /// GetDexSales keys columns by Id, so Ids must be non-null and unique, or ToDictionary
        /// throws there.
        /// </summary>
        public void AddColumn(string id, int? price, int? cumulativeVends, int? intervalVends) {
            var col = new Column(id, price, cumulativeVends, intervalVends);
            cols.Add(col);
        }

        public class Column {
            public readonly string Id;
            public readonly int? Price;
            public readonly int? CumulativeVends;
            public readonly int? IntervalVends;

            public bool HasData
            {
                get
                {
                    // True when at least one of the four values is set.
                    return !(
                        this.Id == null 
                        && this.Price==null
                        && this.CumulativeVends== null
                        && this.IntervalVends== null
                    );                        
                }
            }


            public Column(string id, int? price, int? cumulativeVends, int? intervalVends) {
                this.Id = id;
                this.Price = price;
                this.CumulativeVends = cumulativeVends;
                this.IntervalVends = intervalVends;
            }

            public override string ToString() {
                // Price is kept in hundredths, so 125 prints as "1.25"; a null value formats as
                // empty, and the number format follows the current culture.
                return String.Format("[Column: {0} Price={1:n2} CumulativeVends={2:n0} IntervalVends={3:n0}]",
                            Id, (decimal?)Price / 100, CumulativeVends, IntervalVends);
            }
        }
        /// <summary>
        /// A new vend machine layout or a single vend error can cause
        /// a column to exist in one DEX data but not the other 
        /// (thus making Prior.CumulativeVends or Current.CumulativeVends null)
        /// </summary>        
        public class DexSale {
            public readonly string ColumnID;
            public readonly Column Prior, Current;
            public readonly int? PriorQty;
            public readonly int? CurrentQty;
            public readonly int? QtyDexed;

            /// <summary>
            /// Either side may be null when a column appears in only one reading.
            /// </summary>
            public DexSale(string columnID, Column prior, Column current) {
                this.ColumnID = columnID;
                this.Prior = prior;
                this.Current = current;
                PriorQty = prior == null ? null : prior.CumulativeVends;
                CurrentQty = current == null ? null : current.CumulativeVends;
                // Lifted comparisons are false when either side is null, so QtyDexed is set only
                // when both counts are positive and current exceeds prior. For example, 40 then 52
                // gives 12, while a zero, a drop or a missing side leaves QtyDexed null.
                if (PriorQty > 0 && CurrentQty > 0 && CurrentQty > PriorQty) {
                    QtyDexed = CurrentQty.Value - PriorQty.Value;
                }
            }
        }
        
        /// <summary>
        /// Returns one DexSale per each column in Prior or Current, using CumulativeVends to calculate qty dexed
        /// </summary>
        public static IEnumerable<DexSale> GetDexSales(VendDexData prior, VendDexData current) {
            // A null reading is treated as having no columns, so every column of the other reading
            // still produces a sale with one null side.
            var priorCols = prior != null ? prior.Columns.ToDictionary(x => x.Id) : new Dictionary<string,Column>();
            var currentCols = current != null ? current.Columns.ToDictionary(x => x.Id) : new Dictionary<string,Column>();
            // Collects the union of Ids from both readings without duplicates, ordered through
            // Key99 wrappers of each Id.
            var columnIDs = priorCols.Keys.Concat(currentCols.Keys).Distinct().OrderBy(x => new Key99(x)).ToArray();
            foreach (var columnID in columnIDs) {
                Column currentCol;
                if (!currentCols.TryGetValue(columnID, out currentCol))
                    currentCol = null;
                Column priorCol;
                if (!priorCols.TryGetValue(columnID, out priorCol))
                    priorCol = null;
                var sale = new DexSale(columnID, priorCol, currentCol);
                // The method is an iterator, so nothing is computed until the caller enumerates
                // the results.
                yield return sale;
            }
        }

        public static IEnumerable<VendDexData> GetVendDexDatasFromFile(string fileName) {
            using (var reader = new StreamReader(File.OpenRead(fileName))) {
                // ToArray forces the lazy reader loop to finish while the stream is still open;
                // returning the bare sequence would read after disposal.
                return GetVendDexDatas(reader).ToArray();
            }
        }

        static IEnumerable<VendDexData> GetVendDexDatas(StreamReader reader) {            
            string line;
            DateTime? time = null;
            StringBuilder sb = null;
            // Works as a small state machine: sb is null outside a DEX block and collects lines
            // inside one.
            while ((line = reader.ReadLine()) != null) {
                // Everything after the 11-character prefix must match the pattern exactly, or
                // ParseExact throws. The time persists and applies to every following block until
                // another time line appears.
                if (line.StartsWith("---> Time: ")) {
                    string timeStr = line.Substring(11);
                    time = DateTime.ParseExact(timeStr, "yyyy:MM:dd HH:mm:ss", null);
                } else if (line.Equals("--> Received DEX data:")) {
                    sb = new StringBuilder();
                } else if (sb != null) {
                    // A blank line ends the block; if no time line has appeared, time is null and
                    // the constructor substitutes the current time. A block still open at end of
                    // file is never yielded.
                    if (line == "") {
                        var dexDataStr = sb.ToString();
                        VendDexData vendDexData = new VendDexData(dexDataStr, time);
                        yield return vendDexData;
                        sb = null;
                    } else {
                        // AppendLine adds newline separators, which the constructor splits and
                        // trims back into records.
                        sb.AppendLine(line);
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Represents a DEX Exception.
    /// </summary>
    public class DEXException : Exception {
        public DEXException(string message) : base(message) { }

        /// <summary>
        /// Only this constructor sets ErrorCode and marks the exception as a communication error.
        /// </summary>
        public DEXException(string message, RS232Error errorCode)
            : base(message) {
            ErrorCode = errorCode;
            IsCommError = true;
        }

        public DEXException(string message, Exception innerException) : base(message, innerException) { }
        
        /// <summary>
        /// The flags are set directly here, and ErrorCode stays null.
        /// </summary>
        public DEXException(string message, bool IsCommError, bool IsSetupError) : base(message) {
            this.IsCommError = IsCommError;
            this.IsSetupError = IsSetupError;
        }
        
        public DEXException(string message, bool IsCommError, bool IsSetupError, Exception innerException)
            : base(message, innerException) {
            this.IsCommError = IsCommError;
            this.IsSetupError = IsSetupError;
        }

        public bool IsCommError { get; set; }

        public bool IsSetupError { get; set; }
        /// <summary>
        /// Null unless the RS232Error constructor was used; it cannot be changed from outside the
        /// class.
        /// </summary>
        public RS232Error? ErrorCode { get; private set; }
    }
}
