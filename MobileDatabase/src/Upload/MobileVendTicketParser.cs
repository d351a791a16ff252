/*
 * Converts a vend ticket to and from a compact token blob. Each token is a one-character code with
 * a value, and the codes are listed in eToken. ToBlob writes the header fields first, then one
 * group of tokens per meter, then one group per line. A meter or line field is written only when
 * its value differs from the one written before it. FromBlob reads the tokens in order and keeps
 * every meter and line field as running state, so a field left out carries over from the previous
 * record. Both methods start from the same default values, and that shared starting point is what
 * lets the omitted tokens read back correctly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using sollevik;
using sollevik.VendLib;

namespace MobileDatabase.Upload
{
    /// <summary>
    /// Stateless pair of conversions. FromBlob and ToBlob must keep the same token codes, the same
    /// default values and the same record-ending rules. A change to one of them needs the matching
    /// change in the other.
    /// </summary>
    static public class MobileVendTicketParser
    {
        /// <summary>
        /// Token codes. Each member's value is the character that marks its field in the blob.
        /// Lower-case letters and '1' carry header and meter fields, upper-case letters carry line
        /// fields, and ',' is a command. Changing a character breaks reading of blobs written with
        /// the old code.
        /// </summary>
        private enum eToken
        {
            TicketNumber = 'a',
            EnteredByEmpNid = 'b',
            EntryTime = 'c',
            EquipNid = 'd',
            CusNid = 'e',
            DriverNid = 'f',
            TimeOfService = 'g',
            BagNumber = 'h',
            TrkNid = 'i',
            Refunds = 'j',
            MeterType = 'k',
            CardTotal = 'l',
            MeterSequence = 'm',
            MeterStatus = 'n',
            OldPrice = 'o',
            NewPrice = 'p',
            OldReading = 'q',
            NewReading = 'r',
            TestVends = 's',
            IsLegacyTicket = 't',
            ChangeFundAmount = 'u',
            ItemWriteoffNid = 'v',
            Coin = 'w',
            Currency = 'x',
            CashCountedByEmpNid = 'y',
            CashCountedOnTicketNumber = 'z',
            /// <summary>
            /// The lower-case letters are all in use, so this header field takes the digit '1'.
            /// </summary>
            CashCountedTime = '1',

            /// <summary>
            /// Line-field tokens start here. Their values are held as running state until an
            /// EntrySequence token ends the line.
            /// </summary>
            EntrySequence = 'A',
            LineType = 'B',
            ColumnID = 'C',
            ItemNid = 'D',
            QtyFilled = 'E',
            QtyOverfilled = 'F',
            QtySold = 'G',
            QtyCounted = 'H',
            OldPar = 'I',
            NewPar = 'J',
            OldVendPrice = 'K',
            NewVendPrice = 'L',
            NewAfterColumnID = 'M',
            OldAfterColumnID = 'N',
            LegacyQty = 'O',
            QtyAddedToMatchLegacyQty = 'P',
            ObsoleteField_PreFillCount = 'Q',
            IsQtyVendedBasedOnFills = 'R',
            SwapWithColumnID = 'S',
            ReturnReasonNid = 'T',
            QtyRemoved = 'U',
            QtyDexed = 'V',
            /// <summary>
            /// Read and ignored by FromBlob. ToBlob never writes it.
            /// </summary>
            CommaCommand = ',',
        }

        /// <summary>
        /// Rebuilds a VendTicket from a blob made by ToBlob. Header tokens set plain locals. Meter
        /// tokens update pending values, and a MeterSequence token turns them into a
        /// VendTicketMeter. Line tokens update held values, and the next EntrySequence with a
        /// different number turns them into a line object. Unknown or unused token codes are
        /// skipped. A LegacySale line, or a line type not handled here, throws
        /// ApplicationException.
        /// </summary>
        public static VendTicket FromBlob(string Blob)
        {
            // These defaults match the values ToBlob leaves out (0, DateTime.MinValue,
            // Money2.Zero, null, false), so a missing header token reads back as the value that
            // caused it to be omitted. One exception: an empty BagNumber is not written and comes
            // back as null.
            int vendTicketNumber = 0;
            int enteredByEmpNid = 0;
            // No token sets this value, so the result's CompanyNid is always 0.
            int companyNid = 0;
            DateTime entryTime = DateTime.MinValue;
            int equipNid = 0;
            int cusNid = 0;
            int driverNid = 0;
            DateTime timeOfService = DateTime.MinValue;
            string bagNumber = null;
            Money2 refunds = Money2.Zero;
            Money2 cardTotal = Money2.Zero;
            int trkNid = 0;
            Money2? changeFund = null;
            Money2? coin = null;
            Money2? currency = null;
            int? cashCountedByEmpNid = null;
            int? cashCountedOnTicketNumber = null;
            DateTime? cashCountedTime = null;

            // Held state for the line being read. These fields survive across lines and are only
            // replaced when their token appears. This matches ToBlob, which writes a line field
            // only when it changed since the previous line.
            int legacyColumnSequence = 0;
            int legacyLineType = 0;
            string legacyColumnID = "";
            string legacySwapWithColumnID = null;
            int legacyItemNid = 0;
            int legacyQtyFilled = 0;
            int legacyQtyOverfilled = 0;
            int legacyQtySold = 0;
            int legacyQtyCounted = 0;
            int legacyQtyDexed = 0;
            Money2 legacyOldVendPrice = Money2.Zero;
            int legacyNewPar = 0;
            int legacyOldPar = 0;
            Money2 legacyNewVendPrice = Money2.Zero;
            int legacyLegacyQty = 0;
            int legacyQtyAddedToMatchLegacyQty = 0;
            // Nullable so that a fill with no write-off gets null. It is cleared after each Fill
            // or FillDEX line is built, so it never carries into the next line.
            int? legacyItemWriteoffNid = null;
            bool legacyIsQtyVendedBasedOnFills = false;

            // Set only by the IsLegacyTicket token, which ToBlob writes only when the flag is
            // true.
            bool legacyTicketFound = false;
            eVendTicketLineType lineType = 0;
            // Pending meter values. They stay in place after a meter is built, so the next meter
            // inherits any value whose token is absent.
            int lastMeterSequence = 0;
            eVendTicketMeterType newMeterType = 0;
            eVendTicketMeterStatus newMeterStatus = 0;
            Money2? newOldPrice = null;
            Money2? newNewPrice = null;
            int? newOldReading = null;
            int? newNewReading = null;
            int? newTestVends = null;

            // Lines and meters are added in the order their ending tokens appear, which keeps the
            // blob's order.
            List<VendTicketLine> newLines = new List<VendTicketLine>();
            List<VendTicketMeter> newMeters = new List<VendTicketMeter>();

            // Token order matters. The ticket number is copied into each meter when it is built,
            // so TicketNumber must come before the meter and line tokens, as ToBlob writes it.
            foreach(var field in TokenBlob.Tokens(Blob))
            {
                // The token character is cast straight to the enum. A character with no matching
                // member lands in the default case and is skipped.
                eToken curField = (eToken)field.Token;
                switch (curField)
                {
                    #region simple header fields
                    case eToken.TicketNumber:
                        vendTicketNumber = field.IntValue;
                        break;
                    case eToken.EnteredByEmpNid:
                        enteredByEmpNid = field.IntValue;
                        break;
                    case eToken.EntryTime:
                        entryTime = field.DateTimeValue;
                        break;
                    case eToken.EquipNid:
                        equipNid = field.IntValue;
                        break;
                    case eToken.CusNid:
                        cusNid = field.IntValue;
                        break;
                    case eToken.DriverNid:
                        driverNid = field.IntValue;
                        break;
                    case eToken.TimeOfService:
                        timeOfService = field.DateTimeValue;
                        break;
                    case eToken.BagNumber:
                        bagNumber = field.StringValue;
                        break;
                    case eToken.Refunds:
                        // Money travels as the raw integer from Money2.GetRawValue, and
                        // Money2.FromRawValue rebuilds it here.
                        refunds = Money2.FromRawValue(field.IntValue);
                        break;
                    case eToken.CardTotal:
                        cardTotal = Money2.FromRawValue(field.IntValue);
                        break;
                    case eToken.ChangeFundAmount:
                        changeFund = Money2.FromRawValue(field.IntValue);
                        break;
                    case eToken.TrkNid:
                        trkNid = field.IntValue;
                        break;
                    case eToken.Coin:
                        // Coin and Currency go through the Decimal4 form rather than the
                        // raw-integer form used by the other amounts. The cast to Money2 restores
                        // them.
                        coin = (Money2)field.Decimal4Value;
                        break;
                    case eToken.Currency:
                        currency = (Money2)field.Decimal4Value;
                        break;
                    case eToken.CashCountedByEmpNid:
                        cashCountedByEmpNid = field.IntValue;
                        break;
                    case eToken.CashCountedOnTicketNumber:
                        cashCountedOnTicketNumber = field.IntValue;
                        break;
                    case eToken.CashCountedTime:
                        cashCountedTime = field.DateTimeValue;
                        break;
                    // Absent unless the ticket is legacy, so a missing token leaves false.
                    case eToken.IsLegacyTicket:
                        legacyTicketFound = field.BoolValue;
                        break;
                    #endregion
                    #region Meters
                    // MeterSequence ends a meter record. The meter is built from whatever pending
                    // values are held now. Example: tokens MeterType, OldReading "100",
                    // MeterSequence 1, OldReading "200", MeterSequence 2 give two meters of the
                    // same type, with readings 100 and 200. The second meter inherits the type
                    // because its token was not repeated.
                    case eToken.MeterSequence:
                        lastMeterSequence = field.IntValue;
                        newMeters.Add(new VendTicketMeter()
                        {
                            TicketNumber = vendTicketNumber,
                            MeterType = newMeterType,
                            MeterSequence = lastMeterSequence,
                            MeterStatus = newMeterStatus,
                            OldPrice = newOldPrice,
                            NewPrice = newNewPrice,
                            OldReading = newOldReading,
                            NewReading = newNewReading,
                            TestVends = newTestVends,
                        });
                        break;
                    case eToken.MeterType:
                        // The integer is cast to the enum without a range check.
                        newMeterType = (eVendTicketMeterType)field.IntValue;
                        break;
                    case eToken.MeterStatus:
                        newMeterStatus = (eVendTicketMeterStatus)field.IntValue;
                        break;
                    case eToken.OldPrice:
                        // ToBlob writes a null price as an empty string. This branch turns a null
                        // field back into null instead of reading an integer.
                        newOldPrice = field.IsNull ? default(Money2?) : Money2.FromRawValue(field.IntValue);
                        break;
                    case eToken.NewPrice:
                        newNewPrice = field.IsNull ? default(Money2?) : Money2.FromRawValue(field.IntValue);
                        break;
                    case eToken.OldReading:
                        newOldReading = field.IsNull ? default(int?) : field.IntValue;
                        break;
                    case eToken.NewReading:
                        newNewReading = field.IsNull ? default(int?) : field.IntValue;
                        break;
                    case eToken.TestVends:
                        newTestVends = field.IsNull ? default(int?) : field.IntValue;
                        break;
                    #endregion
                    #region Line Fields
                    // EntrySequence ends the line held so far and starts the next one, because
                    // ToBlob writes each line's EntrySequence before that line's fields. Example:
                    // A=1, B=Fill, C="A1", D=7, E=4, A=2, C="A2", A=-1. The token A=2 builds a
                    // VendFill for sequence 1, column A1, item 7, qty 4. Then A=-1 builds the
                    // sequence-2 fill in column A2 with item 7 and qty 4 carried over.
                    case eToken.EntrySequence:
                        {
                            int newColumnSequence = field.IntValue;
                            // A flush happens only when the number changes. Two lines sharing an
                            // EntrySequence would merge into one, with the later fields winning.
                            if (legacyColumnSequence != newColumnSequence)
                            {
                                // The held line type, not the one in any later token, decides
                                // which class is built for the line being closed.
                                lineType = (eVendTicketLineType)legacyLineType;

                                switch (lineType)
                                {
                                    case eVendTicketLineType.AddColumn:
                                        newLines.Add(new VendAddColumn(vendTicketNumber, legacyColumnSequence, legacyColumnID, legacyNewPar, legacyNewVendPrice));
                                        break;
                                    case eVendTicketLineType.SwapColumn:
                                        newLines.Add(new VendSwapColumn(vendTicketNumber, legacyColumnSequence, legacyColumnID, legacySwapWithColumnID));
                                        break;
                                    case eVendTicketLineType.AddItemToColumn:
                                        newLines.Add(new VendAddItemToColumn(vendTicketNumber,
                                                                             legacyColumnSequence,
                                                                             legacyColumnID,
                                                                             legacyItemNid));
                                        break;
                                    case eVendTicketLineType.Count:
                                        newLines.Add(new VendCount(legacyIsQtyVendedBasedOnFills, vendTicketNumber, legacyColumnSequence, legacyColumnID, legacyItemNid,
                                                                   legacyQtyCounted,
                                                                   legacyQtySold,
                                                                   legacyQtyDexed,
                                                                   legacyOldVendPrice));
                                        break;
                                    case eVendTicketLineType.LegacyQty:
                                        newLines.Add(new VendLegacyQty(vendTicketNumber, legacyColumnSequence, legacyColumnID, legacyItemNid,legacyLegacyQty, legacyQtyAddedToMatchLegacyQty, legacyIsQtyVendedBasedOnFills));
                                        break;
                                    case eVendTicketLineType.DropColumn:
                                        newLines.Add(new VendDropColumn(vendTicketNumber,
                                                                        legacyColumnSequence,
                                                                        legacyColumnID,
                                                                        legacyOldPar,
                                                                        legacyOldVendPrice));
                                        break;
                                    // Both fill types build a VendFill. Its line type is therefore
                                    // fixed by VendFill itself, not carried from the blob.
                                    case eVendTicketLineType.Fill:
                                    case eVendTicketLineType.FillDEX:
                                        newLines.Add(new VendFill(legacyIsQtyVendedBasedOnFills, vendTicketNumber, legacyColumnSequence, legacyColumnID, legacyItemNid,
                                                                  legacyQtyFilled,
                                                                  legacyQtyOverfilled,
                                                                  legacyQtySold,
                                                                  legacyQtyDexed,
                                                                  legacyOldVendPrice, legacyItemWriteoffNid));
                                        // Cleared because ToBlob writes ItemWriteoffNid only for
                                        // fills that have one. A later fill without the token must
                                        // read as null.
                                        legacyItemWriteoffNid = null;
                                        break;
                                    case eVendTicketLineType.ParChange:
                                        newLines.Add(new VendParChange(vendTicketNumber, legacyColumnSequence, legacyColumnID, legacyOldPar, legacyNewPar));
                                        break;
                                    case eVendTicketLineType.PriceChange:
                                        newLines.Add(new VendPriceChange(vendTicketNumber, legacyColumnSequence, legacyColumnID, legacyOldVendPrice, legacyNewVendPrice));
                                        break;
                                    case eVendTicketLineType.RemoveItemFromColumn:
                                        newLines.Add(new VendRemoveItemFromColumn(vendTicketNumber, legacyColumnSequence, legacyColumnID, legacyItemNid));
                                        break;
                                    // Return lines produce no object, so they drop out of the
                                    // rebuilt ticket. Their QtyRemoved and ReturnReasonNid tokens
                                    // are also ignored below.
                                    case eVendTicketLineType.Return:
                                        break;
                                    // Throws instead of building a line. A blob with a LegacySale
                                    // line cannot be read back.
                                    case eVendTicketLineType.LegacySale:
                                        throw new ApplicationException("New legacy tickets cannot be created on mobile devices");
                                    // The message gives the raw type number, ticket, sequence and
                                    // column so the bad record can be found.
                                    default:
                                        throw new ApplicationException(string.Format("Unknown VendTicketLineType of value {0} for VendTicket {1}, EntrySequence={2}, ColumnID={3}", legacyLineType, vendTicketNumber, legacyColumnSequence, legacyColumnID));
                                }

                                // Takes the new number as the sequence of the line whose fields
                                // follow. The ToBlob end marker -1 lands here after the last line
                                // is built.
                                legacyColumnSequence = field.IntValue;
                            }
                        }
                        break;
                    case eToken.LineType:
                        legacyLineType = field.IntValue;
                        break;
                    case eToken.ColumnID:
                        legacyColumnID = field.StringValue;
                        break;
                    // Read for swap lines. ToBlob writes it on every swap line, so it never relies
                    // on carry-over.
                    case eToken.SwapWithColumnID:
                        legacySwapWithColumnID = field.StringValue;
                        break;
                    case eToken.ItemNid:
                        legacyItemNid = field.IntValue;
                        break;
                    case eToken.QtyFilled:
                        legacyQtyFilled = field.IntValue;
                        break;
                    case eToken.QtyOverfilled:
                        legacyQtyOverfilled = field.IntValue;
                        break;
                    case eToken.QtySold:
                        legacyQtySold = field.IntValue;
                        break;
                    case eToken.QtyCounted:
                        legacyQtyCounted = field.IntValue;
                        break;
                    case eToken.QtyDexed:
                        legacyQtyDexed = field.IntValue;
                        break;
                    case eToken.LegacyQty:
                        legacyLegacyQty = field.IntValue;
                        break;
                    case eToken.QtyAddedToMatchLegacyQty:
                        legacyQtyAddedToMatchLegacyQty = field.IntValue;
                        break;
                    case eToken.OldPar:
                        legacyOldPar = field.IntValue;
                        break;
                    case eToken.NewPar:
                        legacyNewPar = field.IntValue;
                        break;
                    case eToken.OldVendPrice:
                        legacyOldVendPrice = Money2.FromRawValue(field.IntValue);
                        break;
                    case eToken.NewVendPrice:
                        legacyNewVendPrice = Money2.FromRawValue(field.IntValue);
                        break;
                    case eToken.IsQtyVendedBasedOnFills:
                        legacyIsQtyVendedBasedOnFills = field.BoolValue;
                        break;
                    // Accepted but not stored. These tokens are not used to build any line.
                    case eToken.QtyRemoved:
                        break;
                    case eToken.ReturnReasonNid:
                        break;
                    case eToken.ItemWriteoffNid:
                        // Held only until the next Fill or FillDEX line is built, then cleared
                        // above.
                        legacyItemWriteoffNid = field.IntValue;
                        break;
                    #endregion
                    // Recognised but has no effect on the ticket.
                    case eToken.CommaCommand:
                        break;
                    // Skipping unknown codes lets the parser read blobs that contain tokens it
                    // does not handle, including the unused After-column and PreFillCount codes.
                    default:
                        break;
                }
            }

            {
                // Lines and meters are handed over as the lists built above. Fields with no token
                // keep their starting defaults.
                VendTicket result = new VendTicket()
                {
                    TicketNumber = vendTicketNumber,
                    CusNid = cusNid,
                    EnteredByEmpNid = enteredByEmpNid,
                    DriverNid = driverNid,
                    EntryTime = entryTime,
                    EquipNid = equipNid,
                    TimeOfService = timeOfService,
                    BagNumber = bagNumber,
                    Refunds = refunds,
                    CardTotal = cardTotal,
                    TrkNid = trkNid,
                    Lines = newLines,
                    Meters = newMeters,
                    IsLegacyTicket = legacyTicketFound,
                    ChangeFundAmount = changeFund,
                    CompanyNid = companyNid,
                    Coin = coin,
                    Currency = currency,
                    CashCountedByEmpNid = cashCountedByEmpNid,
                    CashCountedOnTicketNumber = cashCountedOnTicketNumber,
                    CashCountedTime = cashCountedTime,
                };


                return result;
            }
        }

        /// <summary>
        /// Writes a VendTicket as a token blob that FromBlob can read back. The header comes first,
        /// omitting default values. Meters and lines follow as groups that each end on or begin
        /// with their sequence token. Fields repeat only when they changed. A final EntrySequence
        /// of -1 makes the reader build the last line.
        /// </summary>
        public static string ToBlob(VendTicket VendTicket)
        {
            // Token order follows the order of the Add calls. FromBlob depends on that order for
            // sticky fields and record endings.
            TokenBlob tb = new TokenBlob();

            #region header
            {
                // Each header field is written only when it differs from the value FromBlob starts
                // with. Leaving out a default is lossless because the reader restores it.
                if (VendTicket.TicketNumber != 0)
                    tb.AddInt((char)(eToken.TicketNumber), VendTicket.TicketNumber);
                if (VendTicket.EnteredByEmpNid != 0)
                    tb.AddInt((char)(eToken.EnteredByEmpNid), VendTicket.EnteredByEmpNid);
                if (VendTicket.EntryTime != DateTime.MinValue)
                    tb.AddDateTime((char)(eToken.EntryTime), VendTicket.EntryTime);
                if (VendTicket.EquipNid != 0)
                    tb.AddInt((char)(eToken.EquipNid), VendTicket.EquipNid);
                if (VendTicket.CusNid != 0)
                    tb.AddInt((char)(eToken.CusNid), VendTicket.CusNid);
                if (VendTicket.DriverNid != 0)
                    tb.AddInt((char)(eToken.DriverNid), VendTicket.DriverNid);
                if (VendTicket.TimeOfService != DateTime.MinValue)
                    tb.AddDateTime((char)(eToken.TimeOfService), VendTicket.TimeOfService);
                // Both null and empty skip the token. Either way the reader gets null back.
                if (!string.IsNullOrEmpty(VendTicket.BagNumber))
                    tb.AddString((char)(eToken.BagNumber), VendTicket.BagNumber);
                if (VendTicket.Refunds != Money2.Zero)
                    tb.AddInt((char)(eToken.Refunds), VendTicket.Refunds.GetRawValue());
                if (VendTicket.CardTotal != Money2.Zero)
                    tb.AddInt((char)(eToken.CardTotal), VendTicket.CardTotal.GetRawValue());
                // Nullable amounts are written whenever they have a value, including zero, so a
                // zero change fund stays distinct from none.
                if (VendTicket.ChangeFundAmount != null)
                    tb.AddInt((char)(eToken.ChangeFundAmount), VendTicket.ChangeFundAmount.Value.GetRawValue());
                if (VendTicket.TrkNid != 0)
                    tb.AddInt((char)eToken.TrkNid, VendTicket.TrkNid);
                // Uses the Decimal4 form, which FromBlob reads back with Decimal4Value and a cast
                // to Money2.
                if (VendTicket.Coin != null)
                    tb.AddDecimal4((char)eToken.Coin, (decimal)VendTicket.Coin.Value);
                if (VendTicket.Currency != null)
                    tb.AddDecimal4((char)eToken.Currency, (decimal)VendTicket.Currency.Value);
                if (VendTicket.CashCountedByEmpNid != null)
                    tb.AddInt((char)eToken.CashCountedByEmpNid, VendTicket.CashCountedByEmpNid.Value);
                if (VendTicket.CashCountedOnTicketNumber != null)
                    tb.AddInt((char)eToken.CashCountedOnTicketNumber, VendTicket.CashCountedOnTicketNumber.Value);
                if (VendTicket.CashCountedTime != null)
                    tb.AddDateTime((char)eToken.CashCountedTime, VendTicket.CashCountedTime.Value);
                // Only a true flag is written. A false flag reads back from the reader's default.
                if (VendTicket.IsLegacyTicket)
                    tb.AddBool((char)(eToken.IsLegacyTicket), VendTicket.IsLegacyTicket);
            }
            #endregion

            #region meters
            {
                // Baseline that matches FromBlob's starting meter values. The first meter writes
                // only the fields that differ from these defaults.
                var emptyMeter = new VendTicketMeter()
                {
                    TicketNumber = 0,
                    MeterType = default(eVendTicketMeterType),
                    MeterSequence = 0,
                    MeterStatus = default(eVendTicketMeterStatus),
                    OldPrice = null,
                    NewPrice = null,
                    OldReading = null,
                    NewReading = null,
                    TestVends = null,
                };
                // Holds the previous meter so each field is compared against what the reader
                // currently has pending.
                var lastWritenMeter = emptyMeter;
                foreach (var curMeter in VendTicket.Meters)
                {
                    // Delta encoding: an unchanged field is left out because the reader still
                    // holds it from the previous meter.
                    if (curMeter.MeterType != lastWritenMeter.MeterType)
                        tb.AddInt((char)(eToken.MeterType), (int)curMeter.MeterType);
                    if (curMeter.MeterStatus != lastWritenMeter.MeterStatus)
                        tb.AddInt((char)(eToken.MeterStatus), (int)curMeter.MeterStatus);
                    // Nullable values are written as strings, with an empty string for null, so a
                    // change from a value back to null can still be sent.
                    if (curMeter.OldPrice != lastWritenMeter.OldPrice)
                        tb.AddString((char)(eToken.OldPrice), curMeter.OldPrice == null ? "" : curMeter.OldPrice.Value.GetRawValue().ToString(CultureInfo.InvariantCulture));
                    if (curMeter.NewPrice != lastWritenMeter.NewPrice)
                        tb.AddString((char)(eToken.NewPrice), curMeter.NewPrice == null ? "" : curMeter.NewPrice.Value.GetRawValue().ToString(CultureInfo.InvariantCulture));
                    {
                        if (curMeter.OldReading != lastWritenMeter.OldReading)
                            tb.AddString((char)(eToken.OldReading), curMeter.OldReading == null ? "" : ((int)curMeter.OldReading).ToString(CultureInfo.InvariantCulture));
                        if (curMeter.NewReading != lastWritenMeter.NewReading)
                            tb.AddString((char)(eToken.NewReading), curMeter.NewReading == null ? "" : ((int)curMeter.NewReading).ToString(CultureInfo.InvariantCulture));
                        if (curMeter.TestVends != lastWritenMeter.TestVends)
                            tb.AddString((char)(eToken.TestVends), curMeter.TestVends == null ? "" : ((int)curMeter.TestVends).ToString(CultureInfo.InvariantCulture));
                    }
                    // Written last, because FromBlob builds the meter when it reads this token,
                    // using the fields sent before it.
                    tb.AddInt((char)(eToken.MeterSequence), curMeter.MeterSequence);
                    // Becomes the baseline for the next meter's comparisons.
                    lastWritenMeter = curMeter;
                }
            }
            #endregion

            #region Lines
            {
                // These mirror FromBlob's held line state. Each one records what the reader will
                // hold after the tokens written so far.
                eVendTicketLineType legacyLineType = 0;
                // Starts as null, while FromBlob starts with "". A first line with a null ColumnID
                // writes no token and reads back as "".
                string legacyColumnID = null;
                int legacyItemNid = 0;
                int legacyQtyCounted = 0; Money2 legacyOldVendPrice = Money2.Zero;
                int legacyQtySold = 0;
                int legacyQtyDexed = 0;
                int legacyQtyFilled = 0;
                int legacyQtyOverfilled = 0;
                int legacyOldPar = 0;
                int legacyNewPar = 0;
                Money2 legacyNewVendPrice = Money2.Zero;
                int legacyLegacyQty = 0;
                int legacyQtyAddedToMatchLegacyQty = 0;
                bool legacyIsQtyVendedBasedOnFills = false;

                for (int lineIdx = 0; lineIdx < VendTicket.Lines.Count; lineIdx++)
                {
                    var curLine = VendTicket.Lines[lineIdx];

                    // Written before the line's fields. In FromBlob this token closes the previous
                    // line and opens this one.
                    tb.AddInt((char)(eToken.EntrySequence), curLine.EntrySequence);
                    eVendTicketLineType curLineType = curLine.LineType;
                    // Written only when it changes, so a run of lines of one type carries a single
                    // LineType token.
                    if (curLineType != legacyLineType)
                    {
                        legacyLineType = curLineType;
                        tb.AddInt((char)(eToken.LineType), (int)curLineType);
                    }
                    // Ordinal comparison treats case differences as a change. Null equals null, so
                    // a repeated null column writes nothing.
                    if (!StringComparer.Ordinal.Equals(legacyColumnID, curLine.ColumnID))
                    {
                        legacyColumnID = curLine.ColumnID;
                        tb.AddString((char)(eToken.ColumnID), legacyColumnID);
                    }
                    // Each cast depends on LineType agreeing with the line's runtime class. If it
                    // does not, the explicit cast throws InvalidCastException.
                    switch (curLine.LineType)
                    {
                        case eVendTicketLineType.AddItemToColumn:
                            {
                                var asAddItemColumn = (VendAddItemToColumn)curLine;
                                if (legacyItemNid != asAddItemColumn.ItemNid)
                                {
                                    legacyItemNid = asAddItemColumn.ItemNid;
                                    tb.AddInt((char)(eToken.ItemNid), legacyItemNid);
                                }
                            }
                            break;
                        case eVendTicketLineType.AddColumn:
                            {
                                var asAddColumn = (VendAddColumn)curLine;
                                if (legacyNewPar != asAddColumn.NewPar)
                                {
                                    legacyNewPar = asAddColumn.NewPar;
                                    tb.AddInt((char)eToken.NewPar, legacyNewPar);
                                }
                                if (legacyNewVendPrice != asAddColumn.NewVendPrice)
                                {
                                    legacyNewVendPrice = asAddColumn.NewVendPrice;
                                    tb.AddInt((char)eToken.NewVendPrice, legacyNewVendPrice.GetRawValue());
                                }
                            }
                            break;
                        // Always written, unlike the other line fields.
                        case eVendTicketLineType.SwapColumn:
                            {
                                var asSwap = (VendSwapColumn)curLine;
                                tb.AddString((char)eToken.SwapWithColumnID, asSwap.SwapWithColumnID);
                            }
                            break;
                        // Item, quantities and price are shared running values across all line
                        // types. A Count that matches values left by an earlier Fill writes only
                        // what differs.
                        case eVendTicketLineType.Count:
                            {
                                var asCount = (VendCount)curLine;
                                if (legacyItemNid != asCount.ItemNid)
                                {
                                    legacyItemNid = asCount.ItemNid;
                                    tb.AddInt((char)(eToken.ItemNid), legacyItemNid);
                                }
                                if (legacyQtyCounted != asCount.QtyCounted)
                                {
                                    legacyQtyCounted = asCount.QtyCounted;
                                    tb.AddInt((char)(eToken.QtyCounted), legacyQtyCounted);
                                }
                                if (legacyQtySold != asCount.QtySold)
                                {
                                    legacyQtySold = asCount.QtySold;
                                    tb.AddInt((char)(eToken.QtySold), legacyQtySold);
                                }
                                if (legacyQtyDexed != asCount.QtyDexed)
                                {
                                    legacyQtyDexed = asCount.QtyDexed;
                                    tb.AddInt((char)(eToken.QtyDexed), legacyQtyDexed);
                                }
                                // One OldVendPrice slot is shared by Count, Fill, DropColumn and
                                // PriceChange lines on both sides, so it carries across line
                                // types.
                                if (legacyOldVendPrice != asCount.OldVendPrice)
                                {
                                    legacyOldVendPrice = asCount.OldVendPrice;
                                    tb.AddInt((char)(eToken.OldVendPrice), legacyOldVendPrice.GetRawValue());
                                }
                                if (legacyIsQtyVendedBasedOnFills != asCount.IsQtyVendedBasedOnFills)
                                {
                                    legacyIsQtyVendedBasedOnFills = asCount.IsQtyVendedBasedOnFills;
                                    // Written only when the flag changes from the running value,
                                    // which starts at false on both sides.
                                    tb.AddInt((char)(eToken.IsQtyVendedBasedOnFills), legacyIsQtyVendedBasedOnFills ? '1' : '0');
                                }
                            }
                            break;
                        case eVendTicketLineType.LegacyQty:
                            {
                                var asLegacyQty = (VendLegacyQty)curLine;
                                if (legacyItemNid != asLegacyQty.ItemNid)
                                {
                                    legacyItemNid = asLegacyQty.ItemNid;
                                    tb.AddInt((char)(eToken.ItemNid), legacyItemNid);
                                }
                                if (legacyLegacyQty != asLegacyQty.LegacyQty)
                                {
                                    legacyLegacyQty = asLegacyQty.LegacyQty;
                                    tb.AddInt((char)(eToken.LegacyQty), legacyLegacyQty);
                                }
                                if (legacyQtyAddedToMatchLegacyQty != asLegacyQty.QtyAddedToMatchLegacyQty)
                                {
                                    legacyQtyAddedToMatchLegacyQty = asLegacyQty.QtyAddedToMatchLegacyQty;
                                    tb.AddInt((char)(eToken.QtyAddedToMatchLegacyQty), legacyQtyAddedToMatchLegacyQty);
                                }
                                if (legacyIsQtyVendedBasedOnFills != asLegacyQty.IsQtyVendedBasedOnFills)
                                {
                                    legacyIsQtyVendedBasedOnFills = asLegacyQty.IsQtyVendedBasedOnFills;
                                    tb.AddInt((char)(eToken.IsQtyVendedBasedOnFills), legacyIsQtyVendedBasedOnFills ? '1' : '0');
                                }
                            }
                            break;
                        case eVendTicketLineType.DropColumn:
                            {
                                var asDrop = (VendDropColumn)curLine;
                                if (legacyOldPar != asDrop.OldPar)
                                {
                                    legacyOldPar = asDrop.OldPar;
                                    tb.AddInt((char)(eToken.OldPar), legacyOldPar);
                                }
                                if (legacyOldVendPrice != asDrop.OldVendPrice)
                                {
                                    legacyOldVendPrice = asDrop.OldVendPrice;
                                    tb.AddInt((char)(eToken.OldVendPrice), legacyOldVendPrice.GetRawValue());
                                }
                            }
                            break;
                        // Fill and FillDEX share the VendFill encoding. The LineType token written
                        // above tells them apart.
                        case eVendTicketLineType.Fill:
                        case eVendTicketLineType.FillDEX:
                            {
                                var asFill = (VendFill)curLine;
                                if (legacyItemNid != asFill.ItemNid)
                                {
                                    legacyItemNid = asFill.ItemNid;
                                    tb.AddInt((char)(eToken.ItemNid), legacyItemNid);
                                }
                                if (legacyQtySold != asFill.QtySold)
                                {
                                    legacyQtySold = asFill.QtySold;
                                    tb.AddInt((char)(eToken.QtySold), legacyQtySold);
                                }
                                if (legacyQtyDexed != asFill.QtyDexed)
                                {
                                    legacyQtyDexed = asFill.QtyDexed;
                                    tb.AddInt((char)(eToken.QtyDexed), legacyQtyDexed);
                                }
                                if (legacyQtyFilled != asFill.QtyFilled)
                                {
                                    legacyQtyFilled = asFill.QtyFilled;
                                    tb.AddInt((char)(eToken.QtyFilled), legacyQtyFilled);
                                }
                                if (legacyQtyOverfilled != asFill.QtyOverfilled)
                                {
                                    legacyQtyOverfilled = asFill.QtyOverfilled;
                                    tb.AddInt((char)(eToken.QtyOverfilled), legacyQtyOverfilled);
                                }
                                if (legacyOldVendPrice != asFill.OldVendPrice)
                                {
                                    legacyOldVendPrice = asFill.OldVendPrice;
                                    tb.AddInt((char)(eToken.OldVendPrice), legacyOldVendPrice.GetRawValue());
                                }
                                if (legacyIsQtyVendedBasedOnFills != asFill.IsQtyVendedBasedOnFills)
                                {
                                    legacyIsQtyVendedBasedOnFills = asFill.IsQtyVendedBasedOnFills;
                                    tb.AddInt((char)(eToken.IsQtyVendedBasedOnFills), legacyIsQtyVendedBasedOnFills ? '1' : '0');
                                }
                                // Not delta-encoded. Every fill with a write-off carries its own
                                // token, because FromBlob clears the value after each fill.
                                if (asFill.ItemWriteoffNid != null)
                                    tb.AddInt((char)(eToken.ItemWriteoffNid), asFill.ItemWriteoffNid.Value);
                            }
                            break;
                        case eVendTicketLineType.ParChange:
                            {
                                var asParChange = (VendParChange)curLine;
                                if (legacyOldPar != asParChange.OldPar)
                                {
                                    legacyOldPar = asParChange.OldPar;
                                    tb.AddInt((char)(eToken.OldPar), legacyOldPar);
                                }
                                if (legacyNewPar != asParChange.NewPar)
                                {
                                    legacyNewPar = asParChange.NewPar;
                                    tb.AddInt((char)(eToken.NewPar), legacyNewPar);
                                }
                            }
                            break;
                        case eVendTicketLineType.PriceChange:
                            {
                                var asPriceChange = (VendPriceChange)curLine;
                                if (legacyOldVendPrice != asPriceChange.OldVendPrice)
                                {
                                    legacyOldVendPrice = asPriceChange.OldVendPrice;
                                    tb.AddInt((char)(eToken.OldVendPrice), legacyOldVendPrice.GetRawValue());
                                }
                                if (legacyNewVendPrice != asPriceChange.NewVendPrice)
                                {
                                    legacyNewVendPrice = asPriceChange.NewVendPrice;
                                    tb.AddInt((char)(eToken.NewVendPrice), legacyNewVendPrice.GetRawValue());
                                }
                            }
                            break;
                        case eVendTicketLineType.RemoveItemFromColumn:
                            {
                                var asRemoveItemColum = (VendRemoveItemFromColumn)curLine;
                                if (legacyItemNid != asRemoveItemColum.ItemNid)
                                {
                                    legacyItemNid = asRemoveItemColum.ItemNid;
                                    tb.AddInt((char)(eToken.ItemNid), legacyItemNid);
                                }
                            }
                            break;
                        // Lines of other types, such as Return, get only their EntrySequence,
                        // LineType and ColumnID tokens.
                        default:
                            break;
                    }


                }
                // Trailing sequence -1 makes FromBlob build the last line. Without it, the final
                // line would never be closed. No marker is added when there are no lines.
                if (VendTicket.Lines.Count > 0)
                    tb.AddInt((char)eToken.EntrySequence, -1);
            }
            #endregion

            // The blob's text form comes from TokenBlob.ToString, which FromBlob reads back
            // through TokenBlob.Tokens.
            return tb.ToString();
        }
    }
}
