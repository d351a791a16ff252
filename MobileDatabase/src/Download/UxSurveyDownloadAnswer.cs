/*
 * Reads one survey answer from the download stream and exposes it both as typed properties and as
 * a single Value chosen by the answer's field type. Decimal and image payloads are kept in their
 * raw forms and converted each time their property is read.
 */
using sollevik;
using System;
using System.Linq;

namespace MobileDatabase.Download
{
    public class UxSurveyDownloadAnswer : PlusOptionRecord
    {
        long decimal4ValueAsInt;
        FieldScanner.NullableByteArray base64Image;

        public UxSurveyDownloadAnswer() { }

        /// <summary>
        /// Returns the base record's RecNid.
        /// </summary>
        public int UxSurveyAnswerNid { get { return RecNid; } }

        public string RecordName { get; private set; }
        public int Score { get; private set; }

        public int UxSurveyNid { get; private set; }
        public int CusNid { get; private set; }
        public int UxFieldNid { get; private set; }
        public int UxSubFieldNid { get; private set; }
        public int MultiPart_index { get; private set; }
        public int Repeater_index { get; private set; }
        public eUxFieldType UxFieldType { get; private set; }

        public int IntValue { get; private set; }
        public int RecNidValue { get; private set; }

        /// <summary>
        /// The long holds the value times 10000, so 12345 reads as 1.2345.
        /// </summary>
        public decimal DecimalValue { get { return (decimal)decimal4ValueAsInt / 10000;} }

        public string TextValue { get; private set; }
        public bool BitValue { get; private set; }
        public DateTime DateTimeValue { get; private set; }

        public byte[] ImageValue
        {
            get
            {
                // Each read decodes the base64 bytes into a new array, and
                // Convert.FromBase64CharArray throws FormatException on invalid base64. A null or
                // empty payload gives null.
                if (base64Image != null && base64Image.Length > 0)
                {
                    char[] charValues = base64Image.Select(x => (char)x).ToArray();
                    byte[] data = Convert.FromBase64CharArray(charValues, 0, charValues.Length);
                    return data;
                }
                return null;
            }
        }

        public object Value
        {
            get
            {
                // Date, time and date-time types share DateTimeValue, and decimal, money and
                // percent share DecimalValue. Multi-part and signature fields give null, and any
                // type not listed throws.
                switch (UxFieldType)
                {
                    case eUxFieldType.IsYesNo:
                        return BitValue;
                    case eUxFieldType.IsInteger:
                        return IntValue;
                    case eUxFieldType.IsText:
                        return TextValue;
                    case eUxFieldType.IsDate:
                        return DateTimeValue;
                    case eUxFieldType.IsTime:
                        return DateTimeValue;
                    case eUxFieldType.IsDecimal:
                        return DecimalValue;
                    case eUxFieldType.IsMoney:
                        return DecimalValue;
                    case eUxFieldType.IsRecord:
                        return RecNidValue;
                    case eUxFieldType.IsImage:
                        return ImageValue;
                    case eUxFieldType.IsPercent:
                        return DecimalValue;
                    case eUxFieldType.IsChoice:
                        return TextValue;
                    case eUxFieldType.IsDateTime:
                        return DateTimeValue;
                    case eUxFieldType.IsMultiPartUxField:
                        return null;
                    case eUxFieldType.IsSignature:
                        return null;
                    default:
                        throw new Exception();
                }
            }
        }

        /// <summary>
        /// Fields are read in stream order, which puts Repeater_index before MultiPart_index.
        /// Reordering these reads would shift every later value.
        /// </summary>
        internal UxSurveyDownloadAnswer(FieldScanner rr) : base (rr)
        {
            UxSurveyNid = rr.FetchInt();
            CusNid = rr.FetchInt();
            UxFieldNid = rr.FetchInt();
            UxSubFieldNid = rr.FetchInt();
            Repeater_index = rr.FetchInt();
            MultiPart_index = rr.FetchInt();
            // The integer is cast to eUxFieldType without a range check, so an unknown code only
            // fails later, when Value is read.
            UxFieldType = (eUxFieldType)rr.FetchInt();
            IntValue = rr.FetchInt();
            RecNidValue = rr.FetchInt();
            decimal4ValueAsInt = rr.FetchLong();
            TextValue = rr.FetchNullableString();
            BitValue = rr.FetchBool();
            DateTimeValue = rr.FetchDateTime();
            base64Image = rr.FetchNullableByteArray();
            RecordName = rr.FetchNullableString();
            Score = rr.FetchInt();
        }
    }
}
