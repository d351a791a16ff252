using System;
using System.Globalization;

namespace MobileDatabase.Upload
{
    public class MessageAck
    {
        public int EmpNid { get; set; }

        public int MessageNid { get; set; }

        public DateTime TimeStamp { get; set; }

        public bool Read { get; set; }

        /// <summary>
        /// we want as compact a representation as possible, because we can't tell how many messages there may be (2007May06).
        /// </summary>
        internal string ToBlob()
        {
            //SEE COMMANDACKSTORE::LoadFromBlob
            return String.Format(
                CultureInfo.InvariantCulture,
                "{0},{1},{2},{3}", 
                MessageNid, 
                EmpNid, 
                TimeStamp, 
                Read
                );
        }

        /// <summary>
        /// The field order must match ToBlob. A comma inside any field would shift the split words.
        /// </summary>
        internal static MessageAck FromBlob(string blob)
        {
            //SEE COMMANDACKSTORE::LoadFromBlob
            string[] words = blob.Split(',');
            // Throws on a missing or unparsable field, which happens when fewer than four words
            // are present.
            return new MessageAck()
            {

                MessageNid = Int32.Parse(words[0], CultureInfo.InvariantCulture),
               EmpNid = Int32.Parse(words[1], CultureInfo.InvariantCulture),
                TimeStamp = DateTime.Parse(words[2], CultureInfo.InvariantCulture),
                Read = Boolean.Parse(words[3])
            };
        }
    }
}
