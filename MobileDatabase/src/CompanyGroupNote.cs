using System.Collections.Generic;
using System.Linq;
using MobileDatabase.Upload;

namespace MobileDatabase
{
    /// <summary>
    /// Which customer note a company-group note stands in for. Delivery instructions default to the
    /// customer's CusDeliveryInstruction; every other type defaults to the customer's order note.
    /// </summary>
    public enum CompanyGroupNoteType
    {
        OrderNote = 0,
        DeliveryInstruction = 1,
    }

    /// <summary>
    /// A customer note kept per company group, so each company of a multi-company distributor can
    /// hold its own text. CompanyGroupNid 0 is the customer's default note. Downloaded in one
    /// section (one blob a line) and uploaded as "@@u" lines, in the same token format.
    /// </summary>
    public class CompanyGroupNote
    {
        private enum eToken
        {
            CusNid = 'a',
            CompanyGroupNid = 'b',
            NoteType = 'c',
            NoteText = 'd',
        }

        public int CusNid { get; private set; }
        public int CompanyGroupNid { get; private set; }
        public CompanyGroupNoteType NoteType { get; private set; }
        public string NoteText { get; set; }

        public CompanyGroupNote(int cusNid, string noteText, int companyGroupNid, CompanyGroupNoteType noteType)
        {
            this.CusNid = cusNid;
            this.NoteText = noteText;
            this.CompanyGroupNid = companyGroupNid;
            this.NoteType = noteType;
        }

        /// <summary>
        /// Reads one record line; a token this class does not know is ignored.
        /// </summary>
        public CompanyGroupNote(string blob)
        {
            foreach (var t in TokenBlob.Tokens(blob))
            {
                switch ((eToken)t.Token)
                {
                    case eToken.CusNid: this.CusNid = t.IntValue; break;
                    case eToken.CompanyGroupNid: this.CompanyGroupNid = t.IntValue; break;
                    case eToken.NoteType: this.NoteType = (CompanyGroupNoteType)t.IntValue; break;
                    case eToken.NoteText: this.NoteText = t.StringValue; break;
                }
            }
        }

        /// <summary>
        /// The customer's own note, shown as the note of company group 0.
        /// </summary>
        public static CompanyGroupNote GetCompanyGroupNoteForDefaultNote(int cusNid, CompanyGroupNoteType noteType, string defaultNote)
        {
            return new CompanyGroupNote(cusNid, defaultNote, 0, noteType);
        }

        /// <summary>
        /// One note a line; empty lines are skipped.
        /// </summary>
        public static IEnumerable<CompanyGroupNote> ParseSectionBlob(string sectionBlob)
        {
            return sectionBlob.Split('\n').Where(x => !string.IsNullOrEmpty(x)).Select(x => new CompanyGroupNote(x));
        }

        public string ToBlob()
        {
            var b = new TokenBlob();
            b.AddInt((char)eToken.CusNid, this.CusNid);
            b.AddInt((char)eToken.CompanyGroupNid, this.CompanyGroupNid);
            b.AddInt((char)eToken.NoteType, (int)this.NoteType);
            b.AddString((char)eToken.NoteText, this.NoteText);
            return b.ToString();
        }
    }
}
