/*
 * Converts an ItemTransfer and its lines to and from a TokenBlob string made of single-character
 * tokens. ToBlob writes the header fields first, then for each line its quantity and detail tokens
 * followed by that line's ItemNid token. FromBlob reads tokens in order and holds line values in
 * locals; when it meets ItemNid, it builds an ItemTransferLine from them and resets them. So
 * ItemNid must stay last in every line group. GetItemTransferNumber and GetIsExistingTransferFlag
 * each pull one header value without building the whole transfer.
 */
using System;
using sollevik.PricingLogic;
using sollevik;
using System.Globalization;

namespace MobileDatabase.Upload
{
    public static class MobileItemTransferParser
    {
        /// <summary>
        /// Each member's char value is the token written into the blob, so changing one breaks
        /// reading of blobs already written. Two members with the same value would also make the
        /// FromBlob switch fail to compile, since its case labels must differ.
        /// </summary>
        public enum eToken
        {
            // duplicate tokens are not allowed

            ConfirmedDateTime = 'm',
            ConfirmedByNid = 'y',

            WaybilledByDateTime = 'B',
            WaybilledByNid = 'z',
            VerifiedDateTime = 'D',
            VerifiedByNid = 'x',

            // legacy tokens, read but not used
            LegacyWaitingForWaybill = 'w',
            LegacyWaitingForVerification = 'j',
            LegacyWaitingForConfirmation = 'i',

            /// <summary>
            /// Given as a number rather than a char literal, but it is still cast to char when
            /// written and read, like every other member.
            /// </summary>
            Status = 118,

            // transfer ticket header fields
            TicketNumber = 'a',
            EntryEmpNid = 'd',
            EntryTime = 'e',
            TransferTicketType = 'f',
            WriteoffNid = 'g',
            ExpectedTransferDate = 'h',

            IsModifiedByHandheld = 'k',
            IsExistingTransfer = 'l',

            LegacyStripTruckFlag = 'o', // makes the transfer type strip

            LegacyQty = 'C',

            tNote = 'n',

            EditableStatus = 'Y',
            IsBeingProcessedByWarehouseHH = 'Z',

            FromWhseNid = 'b',
            FromTrkNid = 'q',
            FromDropPointNid = 'r',
            ToWhseNid = 's',
            FromEmpNid = 't',
            ToDropPointNid = 'u',
            ToTrkNid = 'c',
            ToEmpNid = 'p',

            RouteTransactionPeriod = 'F',

            FromReplenishmentPurchaseNumber = 'O',

            // tokens per item line
            QtyShipped = 'S',
            QtyRepacked = 'P',
            QtyKitted = 'K',
            QtyWriteoff = 'W',
            LineItemWriteoffNid = 'X',
            /// <summary>
            /// Ends a line group: FromBlob creates the line when it reads this token, using the
            /// per-line values read since the previous ItemNid.
            /// </summary>
            ItemNid = 'A',
            DateCode = 'E',
            AutoPutaway = 'G',
            LineItemNid = 'Q',

            zzzQtyReceived = 'R',
        }

        /// <summary>
        /// Returns the IntValue of the first field the TicketNumber-filtered enumeration yields, or
        /// 0 when the blob has no such token. The loop body returns on its first pass.
        /// </summary>
        public static int GetItemTransferNumber(string blob)
        {
            foreach (TokenBlob.Field field in TokenBlob.Tokens(blob, (char)eToken.TicketNumber))
            {
                return field.IntValue;
            }

            return 0;
        }

        /// <summary>
        /// Returns the raw IsExistingTransfer flag, or false when it is absent. FromBlob stores the
        /// inverse of this flag in IsNewTicket.
        /// </summary>
        public static bool GetIsExistingTransferFlag(string blob)
        {
            foreach (TokenBlob.Field field in TokenBlob.Tokens(blob, (char)eToken.IsExistingTransfer))
            {
                return field.BoolValue;
            }

            return false;
        }

        /// <summary>
        /// call the fromblob method to instantiate an ItemTransfer object
        /// </summary>
        /// <param name="blob"></param>
        /// <remarks>
        /// by adding additional fields in the future we don't break
        /// old versions of the product; unknown fields are ignored
        /// </remarks>
        public static ItemTransfer FromBlob(IDatabaseCache databaseCache, OrderCalculatorCache orderCalculatorCache, string blob)
        {
            // Header properties start at whatever this constructor gives them; a token missing
            // from the blob leaves that value untouched.
            ItemTransfer retVal = new ItemTransfer(orderCalculatorCache, 0, false);

            // Line values arrive before their ItemNid token, so they are held here until ItemNid
            // closes the line. They are reset after each line, so one line's values never carry
            // into the next.
            int qtyShipped = 0;
            int qtyKitted = 0;
            int qtyRepacked = 0;
            int qtyWriteoff = 0;
            int writeoffNid = 0;
            long lineItemNid = 0;
            ShortDate? dateCode = null;
            // NoAuto also serves as the not-set marker. ToBlob omits the AutoPutaway token for
            // NoAuto lines, so reading them back leaves the line's default.
            eAutoPutaway autoPutaway = eAutoPutaway.NoAuto;

            foreach (TokenBlob.Field field in TokenBlob.Tokens(blob))
            {
                // Casting an unrecognised char to eToken does not fail; it simply matches no case,
                // which is how newer tokens are skipped.
                eToken eToken = (eToken)field.Token;

                switch (eToken)
                {
                    case eToken.EditableStatus:
                        retVal.EditableStatus = field.StringValue;
                        break;

                    case eToken.IsBeingProcessedByWarehouseHH:
                        retVal.IsBeingProcessedByWarehouseHH = field.BoolValue;
                        break;

                    case eToken.tNote: retVal.Note = field.StringValue; break;

                    case eToken.TicketNumber: retVal.TicketNumber = field.IntValue; break;

                    case eToken.FromWhseNid: retVal.FromWhseNid = field.GetRecNid(); break;
                    case eToken.FromTrkNid: retVal.FromTrkNid = field.GetRecNid(); break;
                    case eToken.FromDropPointNid: retVal.FromDropPointNid = field.GetRecNid(); break;

                    case eToken.ToWhseNid: retVal.ToWhseNid = field.GetRecNid(); break;
                    case eToken.ToTrkNid: retVal.ToTrkNid = field.GetRecNid(); break;
                    case eToken.ToDropPointNid: retVal.ToDropPointNid = field.GetRecNid(); break;
                    case eToken.ToEmpNid: retVal.ToEmpNid = field.GetRecNid(); break;
                    case eToken.FromEmpNid: retVal.FromEmpNid = field.GetRecNid(); break;

                    case eToken.EntryEmpNid: retVal.EnteredByNid = field.GetRecNid(); break;
                    case eToken.EntryTime: retVal.EnteredDate = field.DateTimeValue; break;
                    // Both this token and LegacyStripTruckFlag set TransferTicketType, and the
                    // switch applies them in blob order. A true legacy flag read after this token
                    // turns the type into StripTruck; a false flag changes nothing.
                    case eToken.TransferTicketType: retVal.TransferTicketType = (ItemTransfer.eTransferTicketType)field.IntValue; break;
                    case eToken.WriteoffNid: retVal.ItemWriteoffNid = field.GetRecNid(); break;
                    case eToken.ExpectedTransferDate: retVal.ExpectedTransferDate = field.DateOnlyValue; break;

                    // legacy tokens, not used
                    case eToken.LegacyWaitingForWaybill: break;
                    case eToken.LegacyWaitingForVerification: break;
                    case eToken.LegacyWaitingForConfirmation: break;

                    case eToken.IsModifiedByHandheld: retVal.ModifiedByHandheld = field.BoolValue; break;
                    // The blob stores whether the ticket already exists, while the object stores
                    // whether it is new, so the value is inverted here and again in ToBlob. For
                    // example, true in the blob gives IsNewTicket false.
                    case eToken.IsExistingTransfer: retVal.IsNewTicket = field.BoolValue == false; break;
                    case eToken.LegacyStripTruckFlag:
                        if (field.BoolValue)
                            retVal.TransferTicketType = ItemTransfer.eTransferTicketType.StripTruck;
                        break;

                    case eToken.WaybilledByDateTime: retVal.WaybilledDate = field.DateTimeValue; break;
                    case eToken.WaybilledByNid: retVal.WaybilledByNid = field.GetRecNid(); break;

                    case eToken.ConfirmedDateTime: retVal.ConfirmedDate = field.DateTimeValue; break;
                    case eToken.ConfirmedByNid: retVal.ConfirmedByNid = field.GetRecNid(); break;

                    case eToken.VerifiedDateTime: retVal.VerifiedDate = field.DateTimeValue; break;
                    case eToken.VerifiedByNid: retVal.VerifiedByNid = field.GetRecNid(); break;

                    case eToken.Status: retVal.Status = (ItemTransfer.eStatus)field.IntValue; break;

                    case eToken.DateCode:
                        // Parsed with the same yyyyMMdd pattern that ToBlob writes. A string in
                        // any other form makes ParseExact throw FormatException, which aborts the
                        // whole read.
                        dateCode = (ShortDate)DateTime.ParseExact(field.StringValue, "yyyyMMdd", null);
                        break;

                    case eToken.AutoPutaway: autoPutaway = (eAutoPutaway)((byte)field.IntValue); break;

                    // line items
                    case eToken.ItemNid:
                        // ItemNid closes a line: the held quantities, write-off id and line item
                        // id are copied onto a new line, which is then added to the transfer.
                        int itemNid = field.GetRecNid();
                        ItemTransferLine itemTransferLine = new ItemTransferLine(databaseCache);
                        itemTransferLine.ItemNid = itemNid;
                        itemTransferLine.QtyShipped = qtyShipped;
                        itemTransferLine.QtyKitted = qtyKitted;
                        itemTransferLine.QtyRepacked = qtyRepacked;
                        itemTransferLine.QtyWriteoff = qtyWriteoff;
                        itemTransferLine.ItemWriteoffNid = writeoffNid;
                        itemTransferLine.LineItemNid = lineItemNid;

                        // DateCode and AutoPutaway are copied only when they were set, then
                        // cleared, so a line without them keeps the line's own defaults.
                        if (dateCode != null)
                        {
                            itemTransferLine.DateCode = dateCode;
                            dateCode = null;
                        }

                        if (autoPutaway != eAutoPutaway.NoAuto)
                        {
                            itemTransferLine.AutoPutaway = autoPutaway;
                            autoPutaway = eAutoPutaway.NoAuto;
                        }

                        // Seq takes the number of lines already in retVal.Lines, read before
                        // AddLine is called, so lines are numbered in the order their ItemNid
                        // tokens appear.
                        itemTransferLine.Seq = retVal.Lines.Count;
                        retVal.AddLine(itemTransferLine);

                        qtyShipped = 0;
                        qtyKitted = 0;
                        qtyRepacked = 0;
                        qtyWriteoff = 0;
                        writeoffNid = 0;
                        lineItemNid = 0;
                        break;

                    // LegacyQty is recognised, but its value is dropped.
                    case eToken.LegacyQty: break;
                    case eToken.QtyShipped: qtyShipped = field.IntValue; break;
                    case eToken.QtyWriteoff: qtyWriteoff = field.IntValue; break;
                    case eToken.QtyRepacked: qtyRepacked = field.IntValue; break;
                    case eToken.QtyKitted: qtyKitted = field.IntValue; break;

                    case eToken.LineItemWriteoffNid: writeoffNid = field.IntValue; break;
                    // The line item id is a long, matching the AddLong calls in ToBlob.
                    case eToken.LineItemNid: lineItemNid = field.LongValue; break;

                    case eToken.RouteTransactionPeriod:
                        retVal.RouteTransactionPeriod = (eRouteTransactionPeriod)field.IntValue;
                        break;

                    case eToken.FromReplenishmentPurchaseNumber:
                        retVal.FromReplenishmentPurchaseNumber = field.IntValue;
                        break;
                }
            }

            // Called only after every token has been applied, so it sees the full header and all
            // lines.
            retVal.EndConstructor(false);
            return retVal;
        }

        /// <summary>
        /// call this to serialize the object
        /// </summary>
        /// <remarks>
        /// this mechanism is robust for additional fields in the future.  old
        /// versions will simply not deserialize newer fields that are not known.
        /// </remarks>
        public static string ToBlob(ItemTransfer itemTransfer, string editableStatusErrorMessage)
        {
            // Header tokens go out first and line tokens after them. Within each line group, the
            // ItemNid token must come last, because FromBlob builds the line when it reads
            // ItemNid.
            TokenBlob tokenBlob = new TokenBlob();

            tokenBlob.AddInt((char)eToken.TicketNumber, itemTransfer.TicketNumber);
            // The EditableStatus token carries the editableStatusErrorMessage argument, not
            // itemTransfer.EditableStatus. FromBlob still reads it back into EditableStatus.
            tokenBlob.AddString((char)eToken.EditableStatus, editableStatusErrorMessage);

            // Location and employee ids equal to 0 are left out, so FromBlob leaves those
            // properties at their constructor values.
            if (itemTransfer.FromWhseNid != 0)
                tokenBlob.AddRecNid((char)eToken.FromWhseNid, itemTransfer.FromWhseNid);

            if (itemTransfer.FromTrkNid != 0)
                tokenBlob.AddRecNid((char)eToken.FromTrkNid, itemTransfer.FromTrkNid);

            if (itemTransfer.FromDropPointNid != 0)
                tokenBlob.AddRecNid((char)eToken.FromDropPointNid, itemTransfer.FromDropPointNid);

            if (itemTransfer.ToWhseNid != 0)
                tokenBlob.AddRecNid((char)eToken.ToWhseNid, itemTransfer.ToWhseNid);

            if (itemTransfer.ToTrkNid != 0)
                tokenBlob.AddRecNid((char)eToken.ToTrkNid, itemTransfer.ToTrkNid);

            if (itemTransfer.ToDropPointNid != 0)
                tokenBlob.AddRecNid((char)eToken.ToDropPointNid, itemTransfer.ToDropPointNid);

            if (itemTransfer.ToEmpNid != 0)
                tokenBlob.AddRecNid((char)eToken.ToEmpNid, itemTransfer.ToEmpNid);

            if (itemTransfer.FromEmpNid != 0)
                tokenBlob.AddRecNid((char)eToken.FromEmpNid, itemTransfer.FromEmpNid);

            tokenBlob.AddString((char)eToken.tNote, itemTransfer.Note);

            // The date is written only together with a nonzero person id, so a waybilled date
            // whose WaybilledByNid is 0 is not kept. The verified and confirmed pairs below follow
            // the same rule.
            if (itemTransfer.WaybilledByNid != 0)
            {
                tokenBlob.AddRecNid((char)eToken.WaybilledByNid, itemTransfer.WaybilledByNid);
                tokenBlob.AddDateTime((char)eToken.WaybilledByDateTime, itemTransfer.WaybilledDate);
            }

            if (itemTransfer.VerifiedByNid != 0)
            {
                tokenBlob.AddRecNid((char)eToken.VerifiedByNid, itemTransfer.VerifiedByNid);
                tokenBlob.AddDateTime((char)eToken.VerifiedDateTime, itemTransfer.VerifiedDate);
            }

            if (itemTransfer.ConfirmedByNid != 0)
            {
                tokenBlob.AddRecNid((char)eToken.ConfirmedByNid, itemTransfer.ConfirmedByNid);
                tokenBlob.AddDateTime((char)eToken.ConfirmedDateTime, itemTransfer.ConfirmedDate);
            }

            if (itemTransfer.ItemWriteoffNid != 0)
                tokenBlob.AddRecNid((char)eToken.WriteoffNid, itemTransfer.ItemWriteoffNid);

            // These header fields are written unconditionally, even when they are zero or default.
            tokenBlob.AddRecNid((char)eToken.EntryEmpNid, itemTransfer.EnteredByNid);
            tokenBlob.AddDateTime((char)eToken.EntryTime, itemTransfer.EnteredDate);
            tokenBlob.AddInt((char)eToken.TransferTicketType, (int)itemTransfer.TransferTicketType);
            tokenBlob.AddDateOnly((char)eToken.ExpectedTransferDate, itemTransfer.ExpectedTransferDate);
            tokenBlob.AddInt((char)eToken.Status, (int)itemTransfer.Status);

            // Written as exists rather than new; FromBlob inverts it back.
            tokenBlob.AddBool((char)eToken.IsExistingTransfer, itemTransfer.IsNewTicket == false);
            tokenBlob.AddBool((char)eToken.IsBeingProcessedByWarehouseHH, itemTransfer.IsBeingProcessedByWarehouseHH);

            tokenBlob.AddInt((char)eToken.RouteTransactionPeriod, (int)itemTransfer.RouteTransactionPeriod);

            // Written only when it has a value, so a blob without it leaves the property as the
            // ItemTransfer constructor set it.
            if (itemTransfer.FromReplenishmentPurchaseNumber != null)
                tokenBlob.AddInt((char)eToken.FromReplenishmentPurchaseNumber, itemTransfer.FromReplenishmentPurchaseNumber.Value);

            // line items
            foreach (ItemTransferLine itemTransferLine in itemTransfer.Lines)
            {
                // There are three line layouts. On a warehouse handheld, every quantity and the
                // line item id are written for every line, even all-zero ones. For a strip truck,
                // only QtyShipped plus the date code and auto putaway are written. Otherwise a
                // line is written only when some quantity is nonzero, and only the nonzero
                // quantities go out.
                if (itemTransfer.IsBeingProcessedByWarehouseHH)
                {
                    tokenBlob.AddLong((char)eToken.LineItemNid, itemTransferLine.LineItemNid);
                    tokenBlob.AddInt((char)eToken.QtyShipped, itemTransferLine.QtyShipped);
                    tokenBlob.AddInt((char)eToken.QtyRepacked, itemTransferLine.QtyRepacked);
                    tokenBlob.AddInt((char)eToken.QtyKitted, itemTransferLine.QtyKitted);
                    tokenBlob.AddInt((char)eToken.QtyWriteoff, itemTransferLine.QtyWriteoff);
                    tokenBlob.AddInt((char)eToken.LineItemWriteoffNid, itemTransferLine.ItemWriteoffNid);

                    if (itemTransferLine.DateCode != null)
                    {
                        tokenBlob.AddString((char)eToken.DateCode, itemTransferLine.DateCode.Value.yyyyMMdd.ToString(CultureInfo.InvariantCulture));
                    }

                    if (itemTransferLine.AutoPutaway != eAutoPutaway.NoAuto)
                    {
                        tokenBlob.AddInt((char)eToken.AutoPutaway, (int)itemTransferLine.AutoPutaway);
                    }

                    tokenBlob.AddRecNid((char)eToken.ItemNid, itemTransferLine.ItemNid);
                }
                else if (itemTransfer.TransferTicketType == ItemTransfer.eTransferTicketType.StripTruck)
                {
                    tokenBlob.AddInt((char)eToken.QtyShipped, itemTransferLine.QtyShipped);

                    if (itemTransferLine.DateCode != null)
                    {
                        tokenBlob.AddString((char)eToken.DateCode, itemTransferLine.DateCode.Value.yyyyMMdd.ToString(CultureInfo.InvariantCulture));
                    }

                    if (itemTransferLine.AutoPutaway != eAutoPutaway.NoAuto)
                    {
                        tokenBlob.AddInt((char)eToken.AutoPutaway, (int)itemTransferLine.AutoPutaway);
                    }

                    tokenBlob.AddRecNid((char)eToken.ItemNid, itemTransferLine.ItemNid);
                }
                else // by qty
                {
                    // A line whose four quantities are all 0 is dropped entirely and does not come
                    // back from FromBlob. For example, shipped 5 with the other quantities 0
                    // writes the QtyShipped token with 5, then the line item id, any date code or
                    // auto putaway, and finally ItemNid.
                    if (itemTransferLine.QtyShipped != 0 || itemTransferLine.QtyRepacked != 0 || itemTransferLine.QtyKitted != 0 || itemTransferLine.QtyWriteoff != 0)
                    {
                        if (itemTransferLine.QtyShipped != 0)
                        {
                            tokenBlob.AddInt((char)eToken.QtyShipped, itemTransferLine.QtyShipped);
                        }

                        if (itemTransferLine.QtyRepacked != 0)
                        {
                            tokenBlob.AddInt((char)eToken.QtyRepacked, itemTransferLine.QtyRepacked);
                        }

                        if (itemTransferLine.QtyKitted != 0)
                        {
                            tokenBlob.AddInt((char)eToken.QtyKitted, itemTransferLine.QtyKitted);
                        }

                        if (itemTransferLine.QtyWriteoff != 0)
                        {
                            tokenBlob.AddInt((char)eToken.QtyWriteoff, itemTransferLine.QtyWriteoff);
                            // The line's write-off id is written only with a nonzero write-off
                            // quantity; otherwise FromBlob reads it as 0.
                            tokenBlob.AddInt((char)eToken.LineItemWriteoffNid, itemTransferLine.ItemWriteoffNid);
                        }

                        tokenBlob.AddLong((char)eToken.LineItemNid, itemTransferLine.LineItemNid);

                        if (itemTransferLine.DateCode != null)
                        {
                            tokenBlob.AddString((char)eToken.DateCode, itemTransferLine.DateCode.Value.yyyyMMdd.ToString(CultureInfo.InvariantCulture));
                        }

                        if (itemTransferLine.AutoPutaway != eAutoPutaway.NoAuto)
                        {
                            tokenBlob.AddInt((char)eToken.AutoPutaway, (int)itemTransferLine.AutoPutaway);
                        }

                        // Written last in this branch as in the other two, because FromBlob builds
                        // the line when it reads ItemNid.
                        tokenBlob.AddRecNid((char)eToken.ItemNid, itemTransferLine.ItemNid);
                    }
                }
            }

            return tokenBlob.ToString();
        }
    }
}
