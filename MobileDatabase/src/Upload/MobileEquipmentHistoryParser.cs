/*
 * Converts equipment transfer entries to and from a token blob. Each field is written as a
 * one-character token followed by its value. ToBlob writes a field only when it differs from the
 * previous entry, so FromBlob keeps running values across tokens. FromBlob emits an entry each
 * time the equipment or the date changes, and once more at the end. Zero nids in the blob map to
 * null nids in entries, and null nids are written as zero.
 */
using System;
using System.Collections.Generic;
using sollevik.VendLib;

namespace MobileDatabase.Upload
{
    public static class MobileEquipmentHistoryParser
    {
        /// <summary>
        /// Each enum value is the token character stored in the blob, so changing one makes
        /// existing blobs unreadable.
        /// </summary>
        private enum eToken
        {
            EquipNid = 'a',
            TransferDate = 'b',
            FromCusNid = 'c',
            FromWhseNid = 'd',
            ToCusNid = 'e',
            ToWhseNid = 'f',
            Placement = 'g',
        }

        public static IEnumerable<EquipmentTransferEntry> FromBlob(string Blob)
        {
            string decode = TokenBlob.DecodeSafeMobileString(Blob);
            int equipNid = 0;
            DateTime currentDate = DateTime.MinValue;
            int fromCusNid = 0;
            int fromWhseNid = 0;
            int toCusNid = 0;
            int toWhseNid = 0;
            string placement = null;
            // Set right after an entry is emitted for an equipment change, and cleared by the very
            // next token, so it covers only the token that immediately follows.
            bool equipJustYielded = false;
            foreach (var field in TokenBlob.Tokens(decode))
            {
                // The switch has no default, so any other token character is ignored.
                eToken eToken = (eToken)field.Token;
                // A date right after an equipment change is that equipment's own date.
                bool dateFollowsEquipChange = equipJustYielded;
                equipJustYielded = false;
                switch (eToken)
                {
                    case eToken.EquipNid:
                        // We have to play with the order a bit because the order of the codes may vary between SQL and Mobile.
                        // Normally we want it to be SQL FromDate or SQL ToDate, followed by Mobile EquipmentNid, followed by Mobile FromDate or Mobile ToDate.
                        // This algorithm will still work if it's Mobile FromDate, followed by SQL FromDate or ToDate, followed by Mobile EquipmentNid though.
                        if (equipNid != 0 && equipNid != field.IntValue)
                        {
                            yield return new EquipmentTransferEntry()
                            {
                                EquipNid = equipNid,
                                TransferDate = currentDate,
                                Placement = placement,
                                ToCusNid = toCusNid == 0 ? default(int?) : toCusNid,
                                ToWhseNid = toWhseNid == 0 ? default(int?) : toWhseNid,
                                FromCusNid = fromCusNid == 0 ? default(int?) : fromCusNid,
                                FromWhseNid = fromWhseNid == 0 ? default(int?) : fromWhseNid,
                            };
                            equipJustYielded = true;
                        }
                        equipNid = field.IntValue;
                        break;
                    case eToken.TransferDate:
                        // Trace a5, bD1, a7, bD2: at a7 the entry (5, D1) is emitted and the flag
                        // is set, so bD2 emits nothing and just sets the date; the end emits (7,
                        // D2). With a5, bD1, bD2 instead, bD2 emits (5, D1) and the end emits (5,
                        // D2).
                        if (currentDate != DateTime.MinValue && !dateFollowsEquipChange) // in case MobileFromDate or MobileToDate is placed ahead of EquipmentNid
                        {
                            yield return new EquipmentTransferEntry()
                            {
                                EquipNid = equipNid,
                                TransferDate = currentDate,
                                Placement = placement,
                                ToCusNid = toCusNid == 0 ? default(int?) : toCusNid,
                                ToWhseNid = toWhseNid == 0 ? default(int?) : toWhseNid,
                                FromCusNid = fromCusNid == 0 ? default(int?) : fromCusNid,
                                FromWhseNid = fromWhseNid == 0 ? default(int?) : fromWhseNid,
                            };
                        }
                        // Placement and the from/to nids are not reset here. They carry into later
                        // entries, which matches how ToBlob leaves unchanged fields out.
                        currentDate = field.DateTimeValue;
                        break;
                    case eToken.FromWhseNid:
                        fromWhseNid = field.IntValue;
                        break;
                    case eToken.FromCusNid:
                        fromCusNid = field.IntValue;
                        break;
                    case eToken.ToCusNid:
                        toCusNid = field.IntValue;
                        break;
                    case eToken.ToWhseNid:
                        toWhseNid = field.IntValue;
                        break;
                    case eToken.Placement:
                        placement = field.StringValue;
                        break;
                }
            }
            // Emits the last pending entry; a blob with no nonzero equipment token yields nothing.
            if (equipNid != 0)
            {
                yield return new EquipmentTransferEntry()
                {
                    EquipNid = equipNid,
                    TransferDate = currentDate,
                    Placement = placement,
                    ToCusNid = toCusNid == 0 ? default(int?) : toCusNid,
                    ToWhseNid = toWhseNid == 0 ? default(int?) : toWhseNid,
                    FromCusNid = fromCusNid == 0 ? default(int?) : fromCusNid,
                    FromWhseNid = fromWhseNid == 0 ? default(int?) : fromWhseNid,
                };
            }
        }

        /// <summary>
        /// Starts from the same initial values FromBlob uses, so unchanged-from-default fields,
        /// such as a null FromCusNid on the first entry, are never written. The equipment token is
        /// written before the date, so a date following an equipment change sits right after it,
        /// which is the order FromBlob relies on.
        /// </summary>
        public static string ToBlob(EquipmentTransferEntry[] Entries)
        {
            int equipNid = 0;
            DateTime currentDate = DateTime.MinValue;
            int fromCusNid = 0;
            int fromWhseNid = 0;
            int toCusNid = 0;
            int toWhseNid = 0;
            string placement = null;
            TokenBlob blob = new TokenBlob();
            foreach (var entry in Entries)
            {
                if (equipNid != entry.EquipNid)
                {
                    equipNid = entry.EquipNid;
                    blob.AddInt((char)eToken.EquipNid, equipNid);
                }
                if (currentDate != entry.TransferDate)
                {
                    currentDate = entry.TransferDate;
                    blob.AddDateTime((char)eToken.TransferDate, currentDate);
                }
                if (!string.Equals(placement, entry.Placement))
                {
                    placement = entry.Placement;
                    blob.AddString((char)eToken.Placement, placement);
                }
                // Nullable nids are compared and written as zero when null, since FromBlob turns
                // zero back into null.
                if (fromCusNid != (entry.FromCusNid ?? 0))
                {
                    fromCusNid = entry.FromCusNid ?? 0;
                    blob.AddInt((char)eToken.FromCusNid, fromCusNid);
                }
                if (fromWhseNid != (entry.FromWhseNid ?? 0))
                {
                    fromWhseNid = entry.FromWhseNid ?? 0;
                    blob.AddInt((char)eToken.FromWhseNid, fromWhseNid);
                }
                if (toCusNid != (entry.ToCusNid ?? 0))
                {
                    toCusNid = entry.ToCusNid ?? 0;
                    blob.AddInt((char)eToken.ToCusNid, toCusNid);
                }
                if (toWhseNid != (entry.ToWhseNid ?? 0))
                {
                    toWhseNid = entry.ToWhseNid ?? 0;
                    blob.AddInt((char)eToken.ToWhseNid, toWhseNid);
                }
            }
            string blobString = blob.ToString();
            // FromBlob passes its input through DecodeSafeMobileString before reading tokens, so
            // both sides must use the matching pair.
            string encodedBlob = TokenBlob.GetSafeMobileString(' ', blobString);
            return encodedBlob;
        }
    }
}
