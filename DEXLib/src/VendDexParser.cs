using System.Collections.Generic;
using System.Linq;

namespace DEXLib {
    /// <summary>
    /// Where each value sits in a vending machine's EVA-DTS audit: the record type, the element
    /// number (element 0 is the record type) and the field it fills.
    /// </summary>
    public class VendDexField {
        public readonly string DexRecordType;
        public readonly int ElementIndex;
        public readonly eVendDexFieldName MappedFieldName;
        public readonly long CurrencyMultiplerToGetPennies;

        public VendDexField(string dexRecordType, int elementIndex, eVendDexFieldName mappedFieldName, long currencyMultiplerToGetPennies) {
            this.DexRecordType = dexRecordType;
            this.ElementIndex = elementIndex;
            this.MappedFieldName = mappedFieldName;
            this.CurrencyMultiplerToGetPennies = currencyMultiplerToGetPennies;
        }

        /// <summary>
        /// The trimmed element, or null when the record is too short or the element is blank.
        /// </summary>
        public string GetValue(string[] record) {
            if (record.Length <= ElementIndex)
                return null;
            string value = record[ElementIndex].Trim();
            return value == "" ? null : value;
        }
    }

    /// <summary>
    /// The EVA-DTS field map. Money values are in the currency's minor unit (pennies), so every
    /// multiplier is 1.
    /// </summary>
    public static class VendDexParser {
        static readonly VendDexField[] evaDtsFields = new VendDexField[] {
            // ID1: machine serial number, model number, ...
            new VendDexField("ID1", 1, eVendDexFieldName.MACHINE_SERIAL_NBR, 1),
            // CA1: coin mechanism serial number, model number, ...
            new VendDexField("CA1", 1, eVendDexFieldName.CHANGER_SERIAL_NBR, 1),
            // CA2: cash sales value and vends since initialisation, then since the last reset
            new VendDexField("CA2", 1, eVendDexFieldName.CUM_VENDED_CASH, 1),
            new VendDexField("CA2", 3, eVendDexFieldName.INT_VENDED_CASH, 1),
            // CA3: since the last reset cash in, to cash box, to tubes, bills in; then the same since initialisation
            new VendDexField("CA3", 2, eVendDexFieldName.INT_BOX_CASH, 1),
            new VendDexField("CA3", 4, eVendDexFieldName.INT_BILLS_TO_STACKER, 1),
            new VendDexField("CA3", 6, eVendDexFieldName.CUM_BOX_CASH, 1),
            new VendDexField("CA3", 8, eVendDexFieldName.CUM_BILLS_TO_STACKER, 1),
            // DA2: cashless sales value and vends since initialisation, then since the last reset
            new VendDexField("DA2", 1, eVendDexFieldName.CUM_PAYMENT_VALUE, 1),
            new VendDexField("DA2", 3, eVendDexFieldName.INT_PAYMENT_VALUE, 1),
            // PA1: product (column) number, price, product id
            new VendDexField("PA1", 1, eVendDexFieldName.COLUMN, 1),
            new VendDexField("PA1", 2, eVendDexFieldName.PRICE, 1),
            // PA2: vends and their value since initialisation, then since the last reset
            new VendDexField("PA2", 1, eVendDexFieldName.CUMVENDS, 1),
            new VendDexField("PA2", 3, eVendDexFieldName.INTERVALVENDS, 1),
        };

        /// <summary>
        /// The machine's model number (ID102), or the sender's communication ID (DXS01) when the
        /// audit has no model number; null when it has neither.
        /// </summary>
        public static string GetVendMachineName(string[][] records) {
            return GetElement(records, "ID1", 2) ?? GetElement(records, "DXS", 1);
        }

        /// <summary>
        /// Every machine writes its audit in the EVA-DTS layout, so the map is the same whatever
        /// the machine.
        /// </summary>
        public static IEnumerable<VendDexField> GetDexFields(string machineName) {
            return evaDtsFields;
        }

        static string GetElement(string[][] records, string recordType, int elementIndex) {
            var record = records.FirstOrDefault(x => x[0] == recordType && x.Length > elementIndex && x[elementIndex].Trim() != "");
            return record == null ? null : record[elementIndex].Trim();
        }
    }
}
