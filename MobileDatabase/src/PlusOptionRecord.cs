/*
 * Base class for downloaded option records, holding RecNid, RecKey and RecName. The stream
 * constructor reads these three fields in that order. It updates the static lastScanned values as
 * it goes, so after a failed read they show how far the last record got: -1 or "UNKNOWN" marks a
 * field not yet read.
 */
using System;
using MobileDatabase.Download;

namespace MobileDatabase {
    public class PlusOptionRecord : sollevik.IRecNid {
        public int RecNid { get; internal set; }
        public string RecKey { get; internal set; }
        public string RecName { get; internal set; }

        public static int lastScannedRecNid = -1;
        public static string lastScannedRecKey = "";
        public static string lastScannedRecName = "";

        public string LabelName {
            // Ampersands are doubled, so "Salt & Pepper" becomes "Salt && Pepper".
            get { return RecName.Replace("&", "&&"); }
        }

        public override string ToString() {
            return RecName;
        }

        static string priorRecName = "";

        internal PlusOptionRecord(FieldScanner rr) {
            lastScannedRecNid = -1;
            lastScannedRecKey = "UNKNOWN";
            lastScannedRecName = "UNKNOWN";
            RecNid = rr.FetchInt();
            lastScannedRecNid = RecNid;
            RecKey = rr.FetchField();
            lastScannedRecKey = RecKey;
            RecName = rr.FetchField();
            lastScannedRecName = RecName;

            // When a name equals the previous record's name, the earlier string instance is
            // reused, so consecutive equal names share one string.
            if (RecName == priorRecName) {
                RecName = priorRecName;
            } else {
                priorRecName = RecName;
            }
        }

        public PlusOptionRecord(string recKey, string recName) {
            this.RecKey = recKey;
            this.RecName = recName;
        }

        public PlusOptionRecord(int recNid, string recKey, string recName) {
            this.RecNid = recNid;
            this.RecKey = recKey;
            this.RecName = recName;
        }


        public PlusOptionRecord() {
            this.RecKey = "";
            this.RecName = "";
        }
    }
}
