/*
 * Converts ad alert compliance log entries to and from a token blob, tagging each field with the
 * one-character code in eToken. ToBlob writes all eight fields. FromBlob starts from a new entry
 * and fills fields by token, so unknown tokens are skipped and fields missing from the blob keep
 * their defaults.
 */
using System;

namespace MobileDatabase.Upload {
    public static class MobileAdAlertComplianceLogParser {
        public enum eToken {
            AdAlertNid = 'A',
            CusNid = 'C',
            EmpNid = 'E',
            ItemNid = 'I',
            EntryTime = 'T',
            IsPriceCompliant = 'P',
            IsPOSCompliant = 'S',
            IsDisplayCompliant = 'D',
        }
        public static string ToBlob(AdAlertComplianceLogEntry entry) {
            TokenBlob _blob = new TokenBlob();
            // The write order does not matter to FromBlob, which dispatches on each field's token
            // rather than its position.
            _blob.AddInt((Char)eToken.CusNid, entry.CusNid);
            _blob.AddInt((Char)eToken.EmpNid, entry.EmpNid);
            _blob.AddInt((Char)eToken.ItemNid, entry.ItemNid);
            _blob.AddDateTime((Char)eToken.EntryTime, entry.EntryTime);
            _blob.AddBool((Char)eToken.IsPriceCompliant, entry.IsPriceCompliant);
            _blob.AddBool((Char)eToken.IsPOSCompliant, entry.IsPOSCompliant);
            _blob.AddBool((Char)eToken.IsDisplayCompliant, entry.IsDisplayCompliant);
            _blob.AddInt((Char)eToken.AdAlertNid, entry.AdAlertNid);
            return _blob.ToString();
        }

        public static AdAlertComplianceLogEntry FromBlob(string blob) {
            AdAlertComplianceLogEntry entry = new AdAlertComplianceLogEntry();

            foreach (TokenBlob.Field f in TokenBlob.Tokens(blob)) {
                eToken token = (eToken)f.Token;
                switch (token) {
                case eToken.AdAlertNid: entry.AdAlertNid = f.IntValue; break;
                case eToken.CusNid: entry.CusNid = f.IntValue; break;
                case eToken.EmpNid: entry.EmpNid = f.IntValue; break;
                case eToken.ItemNid: entry.ItemNid = f.IntValue; break;
                case eToken.EntryTime: entry.EntryTime = f.DateTimeValue; break;
                case eToken.IsPriceCompliant: entry.IsPriceCompliant = f.BoolValue; break;
                case eToken.IsPOSCompliant: entry.IsPOSCompliant = f.BoolValue; break;
                case eToken.IsDisplayCompliant: entry.IsDisplayCompliant = f.BoolValue; break;
                }
            }

            return entry;
        }
    }
}
