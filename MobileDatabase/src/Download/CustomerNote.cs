/*
 * Represents a customer note and converts it to and from a TokenBlob string keyed by the letters a
 * to g. ParseSectionBlob splits a newline-separated section into one blob per note and builds each
 * note through the blob constructor, which rejects unknown tokens. ToBlob writes all seven tokens,
 * so its output feeds back into that constructor. SetTempRecNid lets a note created without a
 * RecNid take a negative temporary one, once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MobileDatabase.Upload;

namespace MobileDatabase.Download
{
    public class CustomerNote
    {
        /// <summary>
        /// Each letter is a token key in stored blobs and must stay unchanged for existing blobs to
        /// decode.
        /// </summary>
        private enum eToken : int
        {
            RecNid = (int)'a',
            Cusnid = (int)'b',
            EntryTime = (int)'c',
            EntryEmpNid = (int)'d',
            IsCollectionsNote = (int)'e',
            IsServiceCallNote = (int)'f',
            Note = (int)'g'
        }

        public CustomerNote(int recNid, int cusNid, DateTime entryTime, int entryEmpNid, bool isCollectionsNote, bool isServiceCallNote, string note)
        {
            this.RecNid = recNid;
            this.CusNid = cusNid;
            this.EntryTime = entryTime;
            this.EntryEmpNid = entryEmpNid;
            this.IsCollectionsNote = isCollectionsNote;
            this.IsServiceCallNote = isServiceCallNote;
            this.Note = note;
        }

        /// <summary>
        /// A token missing from the blob leaves its property at the default, such as RecNid 0,
        /// while any unrecognised token letter throws ArgumentOutOfRangeException instead of being
        /// skipped.
        /// </summary>
        internal CustomerNote(string blob)
        {
            var tokens = TokenBlob.Tokens(blob);

            foreach (var t in tokens)
            {
                switch ((eToken)t.Token)
                {
                    case eToken.RecNid: this.RecNid = t.IntValue; break;
                    case eToken.Cusnid: this.CusNid = t.IntValue; break;
                    case eToken.EntryTime: this.EntryTime = t.DateTimeValue; break;
                    case eToken.EntryEmpNid: this.EntryEmpNid = t.IntValue; break;
                    case eToken.IsCollectionsNote: this.IsCollectionsNote = t.BoolValue; break;
                    case eToken.IsServiceCallNote: this.IsServiceCallNote = t.BoolValue; break;
                    case eToken.Note: this.Note = t.StringValue; break;
                    default: throw new ArgumentOutOfRangeException("blob"); 
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the CustomerNote class for testing
        /// </summary>
        /// <param name="cusNid">Nid of customer in download</param>
        /// <param name="entryTime">Date and time note was created</param>
        /// <param name="entryEmpNid">Nid of employee who took note</param>
        /// <param name="isCollectionsNote">Flags this note as involving collections</param>
        /// <param name="isServiceCallNote">Flags this note as involving a service call</param>
        /// <param name="note">Notes content</param>
        public CustomerNote(int cusNid, DateTime entryTime, int entryEmpNid,
            bool isCollectionsNote, bool isServiceCallNote, string note)
        {
            // RecNid is not set and stays 0, which is the state SetTempRecNid requires.
            this.CusNid = cusNid;
            this.EntryTime = entryTime;
            this.EntryEmpNid = entryEmpNid;
            this.IsCollectionsNote = isCollectionsNote;
            this.IsServiceCallNote = isServiceCallNote;
            this.Note = note;
        }

        /// <summary>
        /// No-argument version of the constructor exists to accommodate unit testing
        /// </summary>
        public CustomerNote() { }

        /// <summary>
        /// Empty lines are skipped, so a trailing newline adds no note: "x\ny\n" splits into three
        /// parts and yields two notes. Parsing is deferred until the result is enumerated, so a bad
        /// blob throws at that point rather than here.
        /// </summary>
        public static IEnumerable<CustomerNote> ParseSectionBlob(string sectionBlob)
        {
            var lines = sectionBlob.Split('\n');
            return lines.Where(x => !string.IsNullOrEmpty(x)).Select(x => new CustomerNote(x));
        }

        public int RecNid { get; private set; }
        public int CusNid { get; private set; }
        public DateTime EntryTime { get; private set; }
        public int EntryEmpNid { get; private set; }
        public bool IsCollectionsNote { get; private set; }
        public bool IsServiceCallNote { get; private set; }
        public String Note { get; private set; }

        /// <summary>
        /// Every property is written, including a RecNid of 0 or a temporary negative one, so the
        /// blob constructor restores all seven.
        /// </summary>
        public string ToBlob()
        {
            var b = new TokenBlob();
            b.AddInt((char)eToken.RecNid, this.RecNid);
            b.AddInt((char)eToken.Cusnid, this.CusNid);
            b.AddDateTime((char)eToken.EntryTime, this.EntryTime);
            b.AddInt((char)eToken.EntryEmpNid, this.EntryEmpNid);
            b.AddBool((char)eToken.IsCollectionsNote, this.IsCollectionsNote);
            b.AddBool((char)eToken.IsServiceCallNote, this.IsServiceCallNote);
            b.AddString((char)eToken.Note, this.Note);
            return b.ToString();
        }

        public void SetTempRecNid(int tempRecNid)
        {
            // Works only once and only with a negative id. With RecNid 0 and tempRecNid -3 the
            // note takes -3, and a later call then throws because RecNid is no longer 0. A
            // tempRecNid of 0 or above always throws.
            if (this.RecNid != 0 || tempRecNid >= 0)
                throw new CustomerNoteTempRecNidException(tempRecNid, this.RecNid);
            this.RecNid = tempRecNid;
        }

        /// <summary>
        /// Derives from InvalidOperationException, so callers can catch it by that public base type
        /// even though this class is private.
        /// </summary>
        private class CustomerNoteTempRecNidException : InvalidOperationException
        {
            public CustomerNoteTempRecNidException(int tempRecNid, int currentRecNid)
                : base(GetMessage(tempRecNid, currentRecNid))
            {

            }

            static string GetMessage(int tempRecNid, int currentRecNid)
            {
                return string.Format("An attempt to set a tempRecNid on a CustomerNote encountered an invalid state. Either the tempRecNid was not negative, or the current RecNid of this Customer Note was the default of zero. The tempRecNid was: {0}, and the current RecNid was: {1}", tempRecNid, currentRecNid);
            }
        }
    }
}
