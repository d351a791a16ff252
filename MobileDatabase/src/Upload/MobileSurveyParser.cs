/*
 * Converts a MobileSurvey to and from a TokenBlob string, in which each field is tagged with one
 * letter from eToken. ToBlob writes the fields in a fixed order, but FromBlob matches tokens by
 * letter, so field order in the blob does not matter when reading. ResultsXML travels as Base64 of
 * its UTF-8 bytes.
 */
using System;
using System.Text;

namespace MobileDatabase.Upload
{
    public static class MobileSurveyParser
    {
        /// <summary>
        /// These letter values are the tags written into blobs. Changing one means blobs written
        /// earlier lose that field when read, because unmatched tokens are skipped.
        /// </summary>
        enum eToken : int
        {
            CusNid = 'a',
            SurveyNid = 'b',
            EmpNid = 'c',
            EntryTime = 'd',
            Status = 'e',
            ResultsXML = 'f',
            TicketNumber = 'g',
        }

        public static
        MobileSurvey FromBlob(String blob)
        {
            MobileSurvey ps = new MobileSurvey();

            foreach (TokenBlob.Field tf in TokenBlob.Tokens(blob, null))
            {
                // Tokens with no matching case are ignored. Any field whose token is absent keeps
                // the value a new MobileSurvey gives it.
                switch ((eToken)tf.Token)
                {
                    case eToken.CusNid: ps.CusNid = tf.GetRecNid(); break;
                    case eToken.EmpNid: ps.EmpNid = tf.GetRecNid(); break;
                    case eToken.EntryTime: ps.EntryTime = tf.DateTimeValue; break;
                    case eToken.ResultsXML:
                        {
                            // Reverses the encoding in ToBlob: Base64 back to bytes, then UTF-8
                            // back to text.
                            var ba = Convert.FromBase64String(tf.StringValue);
                            ps.ResultsXML = Encoding.UTF8.GetString(ba, 0, ba.Length);
                        }
                        break;
                    case eToken.Status: ps.Status = tf.StringValue; break;
                    case eToken.SurveyNid: ps.SurveyNid = tf.IntValue; break;
                    case eToken.TicketNumber: ps.TicketNumber = tf.IntValue; break;
                }
            }

            return ps;
        }

        public static
        string ToBlob(MobileSurvey pocketSurvey)
        {
            TokenBlob tb = new TokenBlob();

            tb.AddRecNid((char)eToken.CusNid, pocketSurvey.CusNid);
            tb.AddRecNid((char)eToken.EmpNid, pocketSurvey.EmpNid);
            tb.AddInt((char)eToken.SurveyNid, pocketSurvey.SurveyNid);
            tb.AddDateTime((char) eToken.EntryTime, pocketSurvey.EntryTime);
            tb.AddString((char)eToken.Status, pocketSurvey.Status);
            // A null or empty ResultsXML writes no token, so reading the blob back leaves
            // ResultsXML at the value of a new MobileSurvey.
            if (!String.IsNullOrEmpty(pocketSurvey.ResultsXML))
            {
                var ba = Encoding.UTF8.GetBytes(pocketSurvey.ResultsXML);
                tb.AddString((char)eToken.ResultsXML, Convert.ToBase64String(ba, 0, ba.Length));
            }
            tb.AddInt((char)eToken.TicketNumber, pocketSurvey.TicketNumber);
            return tb.ToString();
        }
    }
}
