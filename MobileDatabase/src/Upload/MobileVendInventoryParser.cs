/*
 * Converts a vend inventory (equipment nid, meter counts, columns, levels and meters) to and from
 * a blob of letter-tagged tokens. ToBlob writes each column, level and meter as its key token,
 * followed only by the fields that differ from the previous entry, starting from fixed defaults.
 * FromBlob replays the tokens with running values. It emits the pending entry whenever the next
 * key token of the same kind arrives, and once more at the end. The two methods must therefore
 * agree on the token letters, on the default values, and on writing each key before its fields.
 */
using System.Collections.Generic;
using sollevik;
using sollevik.VendLib;
using MobileDatabase.Upload;

namespace MobileDatabase.Upload
{
    public static class MobileVendInventoryParser
    {
        /// <summary>
        /// These letters are the token codes. ToBlob writes them as char literals, so a change here
        /// must also be made there.
        /// </summary>
        enum eToken // tokens for storing VendInventory info in a blob
        {
            EquipNid = 'a',
            ColColumnID = 'b',
            ColPar = 'c',
            ColVendPrice = 'd',
            LevelColumnID = 'e',
            LevelItemNid = 'f',
            LevelLevel = 'g',
            MeterSequence = 'l',
            MeterType = 'i',
            MeterPrice = 'j',
            MeterReading = 'k',
            NumberOfCashMeters = 'C',
            NumberOfUnitMeters = 'U',
        }

        public static VendInventory FromBlob(string Blob)
        {
            // Tokens are read from the decoded string; ToBlob ends with GetSafeMobileString, and
            // this decode step pairs with it.
            string blob = TokenBlob.DecodeSafeMobileString(Blob);

            // These running values start at the same defaults ToBlob assumes, so a field left out
            // because it equals its default still decodes correctly.
            int equipNid = 0;
            string columnID = null;
            int par = 0;
            Money2 vendPrice = Money2.Zero;
            int itemNid = 0;
            string levelColumnID = null;
            int level = 0;
            int? seq = null;
            eVendTicketMeterType type = eVendTicketMeterType.Cash;
            Money2? pr = Money2.Zero;
            int? read = null;
            int numMan = 0;
            int numUnit = 0;

            List<VendColumn> cols = new List<VendColumn>();
            List<VendLevel> levels = new List<VendLevel>();
            List<VendMeter> meters = new List<VendMeter>();

            foreach (var field in TokenBlob.Tokens(blob))
            {
                switch ((eToken)field.Token)
                {
                    case eToken.EquipNid: equipNid = field.IntValue; break;
                    case eToken.ColVendPrice: vendPrice = Money2.FromRawValue(field.IntValue); break;
                    case eToken.ColPar: par = field.IntValue; break;
                    // A new column id closes the previous column using the par and price current
                    // at that moment, then starts the next one. Example: b A, c 5, d 100, b B, d
                    // 120 gives A(5,100) and then B(5,120), because par carries over.
                    case eToken.ColColumnID:
                        if (columnID != null)
                        {
                            VendColumn col = new VendColumn(equipNid, columnID, par, vendPrice);
                            cols.Add(col);
                        }
                        columnID = field.StringValue;
                        break;

                    case eToken.LevelLevel: level = field.IntValue; break;
                    case eToken.LevelItemNid: itemNid = field.IntValue; break;
                    // Same flush pattern as for columns: item and level values persist until a
                    // token changes them.
                    case eToken.LevelColumnID:
                        if (levelColumnID != null)
                        {
                            VendLevel lev = new VendLevel(equipNid, levelColumnID, itemNid, level);
                            levels.Add(lev);
                        }
                        levelColumnID = field.StringValue;
                        break;

                    case eToken.MeterType: type = (eVendTicketMeterType)field.IntValue; break;
                    case eToken.MeterReading:
                        {
                            int iread = field.IntValue;
                            // int.MinValue is the sentinel ToBlob writes for a missing reading.
                            read = iread == int.MinValue ? null : (int?)iread;
                        }
                        break;
                    case eToken.MeterPrice:
                        {
                            Money2 ipr = Money2.FromRawValue(field.IntValue);
                            // Money2.MinValue is the sentinel ToBlob writes for a missing meter
                            // price.
                            pr = ipr == Money2.MinValue ? null : (Money2?)ipr;
                        }
                        break;
                    // The sequence token is the meter key; it closes the previous meter using the
                    // type, price and reading current at that moment.
                    case eToken.MeterSequence:
                        if (seq.HasValue)
                        {
                            VendMeter meter = new VendMeter(equipNid, type, seq.Value, pr, read);
                            meters.Add(meter);
                        }
                        seq = field.IntValue;
                        break;
                    case eToken.NumberOfCashMeters: numMan = field.IntValue; break;
                    case eToken.NumberOfUnitMeters: numUnit = field.IntValue; break;

                    // Unknown tokens are ignored.
                    default:
                        break;
                }
            }

            // Emits the last column, level and meter, since no later key token closed them.
            if (columnID != null)
            {
                VendColumn col2 = new VendColumn(equipNid, columnID, par, vendPrice);
                cols.Add(col2);
            }

            if (levelColumnID != null)
            {
                VendLevel lev2 = new VendLevel(equipNid, levelColumnID, itemNid, level);
                levels.Add(lev2);
            }

            if (seq.HasValue)
            {
                VendMeter meter2 = new VendMeter(equipNid, type, seq.Value, pr, read);
                meters.Add(meter2);
            }

            VendInventory i = new VendInventory();
            i.EquipNid = equipNid;
            i.VendColumns = cols;
            i.VendLevels = levels;
            i.Meters = meters;
            // Meter counts come from the C and U tokens, or 0 if those tokens are absent.
            i.ResetNumberOfMeters(numMan, numUnit);
            return i;
        }

        public static string ToBlob(VendInventory VendInventory)
        {
            TokenBlob blob = new TokenBlob();

            // An equipment nid of 0 is left out because FromBlob already defaults it to 0.
            if (VendInventory.EquipNid != 0)
            {
                blob.AddInt('a', VendInventory.EquipNid);
            }

            // Previous-entry values used for delta encoding; they must equal FromBlob's initial
            // values, or omitted fields would decode wrong.
            int par = 0;
            Money2 pri = Money2.Zero;
            int itemNid = 0;
            int level = 0;
            eVendTicketMeterType type = eVendTicketMeterType.Cash;
            Money2? pric = Money2.Zero;
            int? read = null;

            // Counts are written before the lists, and FromBlob applies them only after it has
            // read all tokens.
            blob.AddInt('C', VendInventory.NumberOfCashMeters);
            blob.AddInt('U', VendInventory.NumberOfUnitMeters);

            // loop cols
            foreach (VendColumn col in VendInventory.VendColumns)
            {
                // The column id always comes first, because FromBlob uses it to close the prior
                // column.
                blob.AddString('b', col.ColumnID);

                if (par != col.Par)
                {
                    par = col.Par;
                    blob.AddInt('c', par);
                }

                if (pri != col.VendPrice) // if it changed..
                {
                    pri = col.VendPrice;
                    blob.AddInt('d', pri.GetRawValue());
                }
            }

            // loop levels
            foreach (VendLevel lev in VendInventory.VendLevels)
            {
                blob.AddString('e', lev.ColumnID);

                if (itemNid != lev.ItemNid)
                {
                    itemNid = lev.ItemNid;
                    blob.AddInt('f', itemNid);
                }

                if (level != lev.Level)
                {
                    level = lev.Level;
                    blob.AddInt('g', level);
                }
            }

            foreach(VendMeter meter in VendInventory.Meters)
            {
                // The sequence is the meter key and must come before that meter's changed fields.
                blob.AddInt('l', meter.MeterSequence);
                
                if (type != meter.MeterType)
                {
                    type = meter.MeterType;
                    blob.AddInt('i', (int)type);
                }

                if (pric != meter.MeterPrice)
                {
                    pric = meter.MeterPrice;
                    // A null price is written as Money2.MinValue's raw value, which FromBlob maps
                    // back to null.
                    blob.AddInt('j', pric.HasValue ? pric.Value.GetRawValue() : Money2.MinValue.GetRawValue());
                }

                if (read != meter.MeterReading)
                {
                    read = meter.MeterReading;
                    // A null reading is written as int.MinValue. The nullable comparison above
                    // treats null followed by null as unchanged.
                    blob.AddInt('k', read.HasValue ? read.Value : int.MinValue);
                }
            }

            string s = blob.ToString();

            string s3 = TokenBlob.GetSafeMobileString(' ', s);

            return s3;
        }

    }

}
