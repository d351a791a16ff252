/*
 * Holds one tap-location survey record: location, customer and employee ids, entry time and two
 * lists of handle-item ids. It converts the record to and from a compact text blob through
 * TokenBlob. ToBlob writes each value under a one-letter token from eToken and repeats a token
 * once per list element. The string constructor walks the tokens back in the same way, so both
 * sides must agree on the same letters.
 */
using System;
using System.Collections.Generic;
using MobileDatabase.Upload;

namespace MobileDatabase
{
    public class TapLocSurveyEntry
    {
        // no database entity -- it's just a source of properties

        public int? TapLocationNid { get; set; }
        public string TapLocationDescription { get; set; }
        public int CusNid { get; set; }
        public int EmpNid { get; set; }
        public DateTime EntryTime { get; set; }

        /// <summary>
        /// Neither id array is ever null, because the setters replace null with an empty array;
        /// ToBlob can therefore loop over them without checks.
        /// </summary>
        private int[] _tapHandleItemNids = new int[0];
        public int[] TapHandleItemNids        
        {
            get { return _tapHandleItemNids; }
            set { _tapHandleItemNids = value ?? new int[0]; }
        }
        private int[] _permanentTapHandleItemNids = new int[0];
        public int[] PermanentTapHandleItemNids { 
            get 
            {
                return _permanentTapHandleItemNids;
            }
            set 
            {
                _permanentTapHandleItemNids = value ?? new int[0];
            }
        }

        // ctor
        public TapLocSurveyEntry (
            int tapLocationNid,
            string tapLocationDescription,
            int cusNid,
            int empNid,
            DateTime entryTime,
            int[] tapHandleItemNids,
            int[] permanentTapHandleItemNids
            )
        {
            // Ids of zero or below mean no location and are stored as null. For example, 0 gives
            // null and 17 gives 17, and a null location is later left out of the blob.
            TapLocationNid = (tapLocationNid > 0) ? new int?(tapLocationNid) : default(int?);
            TapLocationDescription = tapLocationDescription;
            CusNid = cusNid;
            EmpNid = empNid;
            EntryTime = entryTime;
            TapHandleItemNids = tapHandleItemNids;
            PermanentTapHandleItemNids = permanentTapHandleItemNids;
        }
        
        // blob Tokens enum
        enum eToken
        {
            /// <summary>
            /// These character codes are the tokens written into the blob. If a letter changes,
            /// blobs written with the old letter read back with that value missing.
            /// </summary>
            TapLocationNid              = 'a',
            TapLocationDescription      = 'b',
            CusNid                      = 'c',
            EmpNid                      = 'd',
            EntryTime                   = 'e',
            TapHandleItemNid            = 'f',
            PermanentTapHandleItemNid   = 'g' ,
        }

        // to Blob
        // (This creates a serialized string form of this object)
        public string ToBlob()
        {
            TokenBlob tb = new TokenBlob();

            // The location token is written only when the location is set, so a blob without an
            // 'a' token reads back with a null TapLocationNid.
            if (TapLocationNid != null) tb.AddInt((char)eToken.TapLocationNid, TapLocationNid.Value);
            tb.AddString((char)eToken.TapLocationDescription, TapLocationDescription);
            tb.AddInt((char)eToken.CusNid, CusNid);
            tb.AddInt((char)eToken.EmpNid, EmpNid);
            tb.AddDateTime((char)eToken.EntryTime, EntryTime);                        
            // Each list element is written as its own token. For example, ids [3, 8] become two
            // 'f' entries in that order, and the reading constructor gathers them back into a
            // list.
            foreach (int id in TapHandleItemNids)
            {
                tb.AddInt((char)eToken.TapHandleItemNid, id);
            }
            foreach (int id in PermanentTapHandleItemNids)
            {
                tb.AddInt((char)eToken.PermanentTapHandleItemNid, id);
            }
            
            //     return the string
            return tb.ToString();
        }

        // from Blob
        public TapLocSurveyEntry(string blob)
        {
            // Repeating tokens are collected here first because their count is unknown until the
            // whole blob has been read.
            List<int> tapHandleItemNids = new List<int>();
            List<int> permanentTapHandleItemNids = new List<int>();

            // Tokens are applied in blob order, so when a single-value token repeats, the last one
            // wins. Characters that match no eToken case are skipped.
            foreach (TokenBlob.Field tbf in TokenBlob.Tokens(blob))
            {
                eToken t = (eToken)tbf.Token;

                switch (t)
                {
                    // NIDs
                    case eToken.TapLocationNid:
                        TapLocationNid = tbf.IntValue;
                        break;
                    case eToken.TapLocationDescription:
                        TapLocationDescription = tbf.StringValue;
                        break;
                    case eToken.CusNid:
                        CusNid = tbf.IntValue;
                        break;
                    case eToken.EmpNid:
                        EmpNid = tbf.IntValue;
                        break;
                    case eToken.EntryTime:
                        EntryTime = tbf.DateTimeValue;
                        break;
                    case eToken.TapHandleItemNid:
                        tapHandleItemNids.Add(tbf.IntValue);
                        break;
                    case eToken.PermanentTapHandleItemNid:
                        permanentTapHandleItemNids.Add(tbf.IntValue);
                        break;
                }
            }

            // Set the list data members out of the loop (in case the blob has no f or g tokens).
            _tapHandleItemNids = tapHandleItemNids.ToArray();
            // Both arrays are assigned even when no matching tokens were found, leaving them empty
            // rather than null.
            _permanentTapHandleItemNids = permanentTapHandleItemNids.ToArray();
        }

    } // class
     
} // namespace
