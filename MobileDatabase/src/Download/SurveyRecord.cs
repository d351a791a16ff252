/*
 * Holds one downloaded survey definition read from a FieldScanner: its description, flags, active
 * date window, the customer numbers it targets and a compressed survey body. The constructor reads
 * fields in stream order. IsActive checks a date against the window, and GetXmlSurvey expands the
 * stored body into text on demand.
 */
using System;
using System.IO;
using System.Text;
using sollevik.PricingLogic;
using System.Collections.Generic;
using System.Linq;

namespace MobileDatabase.Download
{
    public class SurveyRecord : PlusOptionRecord
    {
        static void StreamCopy(Stream sourceStream, Stream destStream)
        {
            try {
                int bytesRead;
                byte[] readBuf = new byte[32768];
                while((bytesRead = sourceStream.Read(readBuf, 0, readBuf.Length)) > 0)
                   destStream.Write(readBuf, 0, bytesRead);
            }
            finally {
                sourceStream.Close();
                destStream.Close();
            }
        }

        #region Private and Public Fields
        string description = "";
        bool isMandatory;
        bool isForPresellersOnly;
        DateTime fromDate;
        DateTime thruDate;
        int[] cusNids;
        IEnumerable<byte> base64ZippedXmlSurvey;

        public string Description { get { return description; } }
        public bool IsMandatory { get { return isMandatory; } }
        public bool IsForPresellersOnly { get { return isForPresellersOnly; } }
        public DateTime FromDate { get { return fromDate; } }
        public DateTime ThruDate { get { return thruDate; } }
        public int[] CusNids { get { return cusNids; } }

        public SurveyRecord() { }
        #endregion Private and Public Fields

        /// <summary>
        /// Reverses the stored encoding in three steps. The stored bytes are ASCII Base64 text, the
        /// decoded bytes are a raw Deflate stream, and the decompressed bytes are read as UTF-8.
        /// Disposing the DeflateStream also closes the MemoryStream beneath it.
        /// </summary>
        public string GetXmlSurvey()
        {
            var base64ZippedXmlSurveyString = Encoding.ASCII.GetString(base64ZippedXmlSurvey.ToArray());
            var zipped = Convert.FromBase64String(base64ZippedXmlSurveyString);
            var inStream = new MemoryStream(zipped);
            using (var unzipStream = new System.IO.Compression.DeflateStream(inStream, System.IO.Compression.CompressionMode.Decompress))
            using (var outStream = new StreamReader(unzipStream, Encoding.UTF8))
            {
                var rawXmlSurvey = outStream.ReadToEnd();
                return rawXmlSurvey;
            }
        }

        #region Construction
        internal SurveyRecord(FieldScanner rr) : base(rr)
        {
            description = rr.FetchField();
            isMandatory = rr.FetchBool();
            fromDate = rr.FetchDate();
            thruDate = rr.FetchDate();
            // A minimum thru date is treated as open-ended, so IsActive has no upper bound for
            // that survey.
            if (thruDate == DateTime.MinValue) thruDate = DateTime.MaxValue;
            // Any comma-separated part that fails to parse is stored as 0, so the array has one
            // slot per part, in the same order.
            string[] cusNidsStrings = rr.FetchField().Split(',');
            cusNids = new int[cusNidsStrings.Length];
            for (int i = 0; i < cusNids.Length; ++i)
            {
                int n = 0;
                bool ok = Misc.IntTryParse(cusNidsStrings[i], out n);
                if (ok) cusNids[i] = n;
                else    cusNids[i] = 0;
            }
            base64ZippedXmlSurvey = rr.FetchNullableByteArray();
            isForPresellersOnly = rr.FetchBool();
        }
        #endregion Construction

        /// <summary>
        /// Compares only the calendar date of the argument and is inclusive at both ends. With a
        /// window from the 1st to the 10th, any time on the 10th counts as active.
        /// </summary>
        internal bool IsActive(DateTime date)
        {
            return date.Date >= fromDate && date.Date <= thruDate;
        }
    }
}
