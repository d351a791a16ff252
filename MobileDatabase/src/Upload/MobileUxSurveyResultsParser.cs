/*
 * Converts a survey result, its single survey instance and its answers to and from a flat token
 * string built with TokenBlob, with each value tagged by a character from eToken. ToBlob writes
 * the result and instance fields once. It then writes, for each answer, its position fields, any
 * true flags, the value token chosen by the field type, LineIndex and finally UxFieldNid. FromBlob
 * reads tokens in order into local state and commits an answer only when it meets a UxFieldNid
 * token, so that token must close each answer. The two methods must stay in step, because a tag or
 * value format changed in one breaks blobs made by the other.
 */
using sollevik;
using MobileDatabase.Download;
using System.Collections.Generic;
using System.Linq;
using System;

namespace MobileDatabase.Upload
{
    public static class MobileUxSurveyResultsParser
    {
        /// <summary>
        /// Scans the tokens once. Result and instance tokens are stored directly and may appear
        /// anywhere; a repeated one overwrites the earlier value. Answer tokens only update locals,
        /// and the UxFieldNid token snapshots those locals into a new UxSurveyAnswer, so every
        /// token for an answer must come before its UxFieldNid. The starting values below are what
        /// an answer receives for any token that never appeared, such as a score of -9999 or a
        /// maxScore of -1.
        /// </summary>
        public static MobileUxSurveyResults FromBlob(string blob)
        {
            var mobileUxSurveyResults = new MobileUxSurveyResults();
            var ux = new UxSurveyInstance();
            var list = new List<UxSurveyAnswer>();
            int intValue = -1;
            int recNidValue = -1;
            decimal decimal4Value = -1;
            decimal decimal2Value = -1;
            string textValue = "";
            bool bitValue = true;
            // A blob with no DateTimeValue token gives date answers the local date at parse time,
            // at midnight.
            DateTime DateTimeValue = DateTime.Now.Date;
            byte[] imageValue = null;
            SignatureVector[] signatureValue = null;
            string recordName = "";
            int UxFieldNid = 0;
            int UxSubFieldNid = 0;
            // Answer-level locals other than the three flags and the image are never reset between
            // answers. An answer that omits a token inherits the previous answer's value for it.
            int MultiPart_index = -1;
            int Repeater_index = -1;
            eUxFieldType UxFieldType = eUxFieldType.IsInteger;
            int LineIndex = 0;
            int score = -9999;
            int maxScore = -1;
            // ToBlob writes these flags only when true, so they start false and are cleared after
            // each answer. Otherwise one answer's flag would carry into the next.
            bool questionWasJustAnswered = false;
            bool questionWasJustVerified = false;
            bool questionHasNullAnswer = false;

            foreach (var item in TokenBlob.Tokens(blob))
            {
                // The cast always succeeds; a character that matches no member reaches the default
                // case and is ignored.
                var token = (eToken)item.Token;
                switch (token)
                {
                    case eToken.QuestionWasJustAnswered:
                        questionWasJustAnswered = item.BoolValue;
                        break;
                    case eToken.QuestionWasJustVerified:
                        questionWasJustVerified = item.BoolValue;
                        break;
                    case eToken.QuestionHasNullAnswer:
                        questionHasNullAnswer = item.BoolValue;
                        break;
                    case eToken.TicketNumber:
                        mobileUxSurveyResults.TicketNumber = item.IntValue;
                        break;
                    case eToken.ResultsAsString:
                        mobileUxSurveyResults.ResultsAsString = item.StringValue;
                        break;
                    case eToken.ResultForCusNid:
                        mobileUxSurveyResults.CusNid = item.IntValue;
                        break;
                    case eToken.ResultUxSurveyNid:
                        mobileUxSurveyResults.UxSurveyNid = item.IntValue;
                        break;
                    case eToken.ResultScore:
                        mobileUxSurveyResults.Score = item.IntValue;
                        break;
                    case eToken.ResultMaxPossibleScore:
                        mobileUxSurveyResults.MaxPossibleScore = item.IntValue;
                        break;
                    case eToken.WasScored:
                        mobileUxSurveyResults.WasScored = item.BoolValue;
                        break;
                    case eToken.ScoreTime:
                        mobileUxSurveyResults.ScoreTime = item.DateTimeValue;
                        break;
                    case eToken.ScoredByEmpNid:
                        mobileUxSurveyResults.ScoredByEmpNid = item.IntValue;
                        break;
                    case eToken.UxSurveyNid:
                        ux.UxSurveyNid = item.IntValue;
                        break;
                    case eToken.EntryEmpNid:
                        ux.EntryEmpNid = item.IntValue;
                        break;
                    case eToken.EntryDate:
                        ux.EntryDate = item.DateTimeValue;
                        break;
                    case eToken.StartTime:
                        ux.StartTime = item.DateTimeValue;
                        break;
                    case eToken.StopTime:
                        ux.StopTime = item.DateTimeValue;
                        break;
                    case eToken.HostRecordName:
                        ux.HostRecordName = item.StringValue;
                        break;
                    case eToken.HostRecNid:
                        ux.HostRecNid = item.IntValue;
                        break;
                    case eToken.IntValue:
                        intValue = item.IntValue;
                        break;
                    case eToken.RecNidValue:
                        recNidValue = item.IntValue;
                        break;
                    case eToken.DecimalValue:
                        // The same tag is written with AddDecimal2 for money and AddDecimal4 for
                        // decimal and percent answers. Both readings are kept, and the field type
                        // picks one when the answer is committed.
                        decimal4Value = item.Decimal4Value;
                        decimal2Value = item.Decimal2Value;
                        break;
                    case eToken.TextValue:
                        textValue = item.StringValue;
                        break;
                    case eToken.BitValue:
                        bitValue = item.BoolValue;
                        break;
                    case eToken.DateTimeValue:
                        DateTimeValue = item.DateTimeValue;
                        break;
                    case eToken.ImageValue:
                        imageValue = GetImageBytesFromString(item.StringValue);
                        break;
                    case eToken.SignatureValue:
                        // ToArray materializes the deserialized vectors here, so the answer stores
                        // a fixed array.
                        signatureValue = SignatureVector.Deserialize(item.StringValue).ToArray();
                        break;
                    case eToken.RecordName:
                        recordName = item.StringValue;
                        break;
                    case eToken.UxSubFieldNid:
                        UxSubFieldNid = item.IntValue;
                        break;
                    case eToken.MultipartIndex:
                        MultiPart_index = item.IntValue;
                        break;
                    case eToken.RepeaterIndex:
                        Repeater_index = item.IntValue;
                        break;
                    case eToken.UxFieldType:
                        // Any integer is accepted. A value outside the listed field types commits
                        // an answer with none of its value properties assigned.
                        UxFieldType = (eUxFieldType)item.IntValue;
                        break;
                    case eToken.AnswerScore:
                        score = item.IntValue;
                        break;
                    case eToken.AnswerMaxScore:
                        maxScore = item.IntValue;
                        break;
                    case eToken.LineIndex:
                        LineIndex = item.IntValue;
                        break;
                    // This token closes an answer. The locals are copied into a new answer, the
                    // three flags are cleared, and only the value matching UxFieldType is copied.
                    // For example, an IsMoney answer takes decimal2Value, while IsDecimal and
                    // IsPercent take decimal4Value from the same token.
                    case eToken.UxFieldNid:
                        UxFieldNid = item.IntValue;
                        var uxSurveyAnswer = new UxSurveyAnswer();
                        uxSurveyAnswer.UxFieldNid = UxFieldNid;
                        uxSurveyAnswer.UxSubFieldNid = UxSubFieldNid;
                        uxSurveyAnswer.MultiPart_index = MultiPart_index;
                        uxSurveyAnswer.Repeater_index = Repeater_index;
                        uxSurveyAnswer.UxFieldType = UxFieldType;
                        uxSurveyAnswer.LineIndex = LineIndex;
                        uxSurveyAnswer.Score = score;
                        uxSurveyAnswer.MaxScore = maxScore;
                        uxSurveyAnswer.QuestionWasJustAnswered = questionWasJustAnswered;
                        uxSurveyAnswer.QuestionWasJustVerified = questionWasJustVerified;
                        uxSurveyAnswer.QuestionHasNullAnswer = questionHasNullAnswer;
                        questionWasJustAnswered = false;
                        questionWasJustVerified = false;
                        questionHasNullAnswer = false;
                        // IsDate, IsDateTime and IsTime all share DateTimeValue, and IsChoice
                        // shares TextValue with IsText.
                        switch (UxFieldType)
                        {
                            case eUxFieldType.IsYesNo: uxSurveyAnswer.BitValue = bitValue; break;
                            case eUxFieldType.IsInteger: uxSurveyAnswer.IntValue = intValue; break;
                            case eUxFieldType.IsText: uxSurveyAnswer.TextValue = textValue; break;
                            case eUxFieldType.IsDate: uxSurveyAnswer.DateTimeValue = DateTimeValue; break;
                            case eUxFieldType.IsDateTime: uxSurveyAnswer.DateTimeValue = DateTimeValue; break;
                            case eUxFieldType.IsDecimal: uxSurveyAnswer.DecimalValue = decimal4Value; break;
                            case eUxFieldType.IsPercent: uxSurveyAnswer.DecimalValue = decimal4Value; break;
                            case eUxFieldType.IsRecord: uxSurveyAnswer.RecNidValue = recNidValue; uxSurveyAnswer.RecordName = recordName; break;
                            case eUxFieldType.IsImage: uxSurveyAnswer.ImageValue = imageValue; break;
                            case eUxFieldType.IsMoney: uxSurveyAnswer.DecimalValue = decimal2Value; break;
                            case eUxFieldType.IsChoice: uxSurveyAnswer.TextValue = textValue; break;
                            case eUxFieldType.IsTime: uxSurveyAnswer.DateTimeValue = DateTimeValue; break;
                            case eUxFieldType.IsSignature: uxSurveyAnswer.SignatureValue = signatureValue; break;
                        }
                        list.Add(uxSurveyAnswer);
                        imageValue = null;
                        break;
                    default:
                        break;
                }
            }

            // The single instance and the collected answers are attached only after the whole blob
            // is read, and the answers keep their blob order.
            mobileUxSurveyResults.UxSurveyInstance = ux;
            mobileUxSurveyResults.UxSurveyAnswers = list.ToArray();
            return mobileUxSurveyResults;
        }

        /// <summary>
        /// Writes tokens in the order FromBlob needs. The result fields and instance fields go
        /// first, once each. Each answer then writes all its position and score fields every time,
        /// so nothing carries over from the previous answer when read back. The flags are written
        /// only when true, since FromBlob treats a missing flag as false.
        /// </summary>
        public static string ToBlob(MobileUxSurveyResults mobileUxSurveyResults)
        {
            var tb = new TokenBlob();
            var ux = mobileUxSurveyResults.UxSurveyInstance;
            var uxSurveyAnswers = mobileUxSurveyResults.UxSurveyAnswers;

            // Result-level tokens come first. FromBlob accepts them anywhere, but writing them
            // first keeps them apart from the answer tokens.
            tb.AddInt((char)eToken.TicketNumber, mobileUxSurveyResults.TicketNumber);
            tb.AddString((char)eToken.ResultsAsString, mobileUxSurveyResults.ResultsAsString);

            tb.AddInt((char)eToken.ResultForCusNid, mobileUxSurveyResults.CusNid);
            tb.AddInt((char)eToken.ResultUxSurveyNid, mobileUxSurveyResults.UxSurveyNid);
            tb.AddInt((char)eToken.ResultScore, mobileUxSurveyResults.Score);
            tb.AddInt((char)eToken.ResultMaxPossibleScore, mobileUxSurveyResults.MaxPossibleScore);
            tb.AddBool((char)eToken.WasScored, mobileUxSurveyResults.WasScored);
            tb.AddInt((char)eToken.ScoredByEmpNid, mobileUxSurveyResults.ScoredByEmpNid);
            tb.AddDateTime((char)eToken.ScoreTime, mobileUxSurveyResults.ScoreTime);

            // Instance fields follow; FromBlob stores them on the one UxSurveyInstance it returns.
            tb.AddInt((char)eToken.UxSurveyNid, ux.UxSurveyNid);
            tb.AddInt((char)eToken.EntryEmpNid, ux.EntryEmpNid);
            tb.AddDateTime((char)eToken.EntryDate, ux.EntryDate);
            tb.AddDateTime((char)eToken.StartTime, ux.StartTime);
            tb.AddDateTime((char)eToken.StopTime, ux.StopTime);
            tb.AddString((char)eToken.HostRecordName, ux.HostRecordName);
            tb.AddInt((char)eToken.HostRecNid, ux.HostRecNid);

            // UxFieldNid must be the last token for each answer, because FromBlob builds the
            // answer the moment it reads that token. UxFieldType must come before it so the reader
            // knows which value to keep.
            foreach (var answer in uxSurveyAnswers)
            {
                tb.AddInt((char)eToken.UxSubFieldNid, answer.UxSubFieldNid);
                tb.AddInt((char)eToken.MultipartIndex, answer.MultiPart_index);
                tb.AddInt((char)eToken.RepeaterIndex, answer.Repeater_index);
                tb.AddInt((char)eToken.UxFieldType, (int)answer.UxFieldType);
                tb.AddInt((char)eToken.AnswerScore, answer.Score);
                tb.AddInt((char)eToken.AnswerMaxScore, answer.MaxScore);
                if (answer.QuestionWasJustAnswered)
                {
                    tb.AddBool((char)eToken.QuestionWasJustAnswered, true);
                }
                if (answer.QuestionWasJustVerified)
                {
                    tb.AddBool((char)eToken.QuestionWasJustVerified, true);
                }
                if (answer.QuestionHasNullAnswer)
                {
                    tb.AddBool((char)eToken.QuestionHasNullAnswer, true);
                }
                switch (answer.UxFieldType)
                {
                    // The value written must use the tag and precision that FromBlob takes for the
                    // same field type. IsDate uses AddDateOnly, while IsDateTime and IsTime use
                    // AddDateTime, all under the DateTimeValue tag.
                    case eUxFieldType.IsYesNo: tb.AddBool((char)eToken.BitValue, answer.BitValue); break;
                    case eUxFieldType.IsInteger: tb.AddInt((char)eToken.IntValue, answer.IntValue); break;
                    case eUxFieldType.IsText: tb.AddString((char)eToken.TextValue, answer.TextValue); break;
                    case eUxFieldType.IsDate: tb.AddDateOnly((char)eToken.DateTimeValue, answer.DateTimeValue); break;
                    case eUxFieldType.IsDateTime: tb.AddDateTime((char)eToken.DateTimeValue, answer.DateTimeValue); break;
                    case eUxFieldType.IsDecimal: tb.AddDecimal4((char)eToken.DecimalValue, answer.DecimalValue); break;
                    case eUxFieldType.IsPercent: tb.AddDecimal4((char)eToken.DecimalValue, answer.DecimalValue); break;
                    case eUxFieldType.IsRecord: tb.AddInt((char)eToken.RecNidValue, answer.RecNidValue); tb.AddString((char)eToken.RecordName, answer.RecordName); break;
                    // A null image writes no token. FromBlob clears the image after each answer, so
                    // it reads back as null.
                    case eUxFieldType.IsImage: if (answer.ImageValue != null) tb.AddString((char)eToken.ImageValue, GetImageBytesAsString(answer.ImageValue)); break;
                    // Money uses AddDecimal2 under the same DecimalValue tag used by decimal and
                    // percent answers, and FromBlob reads it back through Decimal2Value.
                    case eUxFieldType.IsMoney: tb.AddDecimal2((char)eToken.DecimalValue, answer.DecimalValue); break;
                    case eUxFieldType.IsChoice: tb.AddString((char)eToken.TextValue, answer.TextValue); break;
                    case eUxFieldType.IsTime: tb.AddDateTime((char)eToken.DateTimeValue, answer.DateTimeValue); break;
                    case eUxFieldType.IsSignature: tb.AddString((char)eToken.SignatureValue, SignatureVector.Serialize(answer.SignatureValue)); break;
                }
                // LineIndex is written after the value but still before UxFieldNid, so it belongs
                // to this answer.
                tb.AddInt((char)eToken.LineIndex, answer.LineIndex);
                tb.AddInt((char)eToken.UxFieldNid, answer.UxFieldNid);
            }
            return tb.ToString();
        }

        /// <summary>
        /// Encodes image bytes as Base64 text so they fit in a string token.
        /// </summary>
        static string GetImageBytesAsString(byte[] imageData)
        {
            return Convert.ToBase64String(imageData);
        }
        /// <summary>
        /// Decodes the Base64 text produced by GetImageBytesAsString; text that is not valid Base64
        /// throws FormatException.
        /// </summary>
        static byte[] GetImageBytesFromString(string hexString)
        {
            return Convert.FromBase64String(hexString);
        }

        /// <summary>
        /// Each member's character value is the tag stored in the blob. Blobs already written
        /// depend on these letters, so a member's letter must not change or be reused. A new token
        /// needs an unused letter and handling in both FromBlob and ToBlob.
        /// </summary>
        enum eToken
        {
            UxSurveyNid = 'A',
            EntryEmpNid = 'B',
            EntryDate = 'C',
            StartTime = 'D',
            StopTime = 'E',
            HostRecordName = 'F',
            HostRecNid = 'G',
            ResultsAsString = 'H',
            TicketNumber = 'I',
            ResultForCusNid = 'J',
            ResultUxSurveyNid = 'K',

            UxFieldNid = 'a',
            UxSubFieldNid = 'b',
            MultipartIndex = 'c',
            RepeaterIndex = 'd',
            IntValue = 'e',
            RecNidValue = 'f',
            DecimalValue = 'g',
            TextValue = 'h',
            BitValue = 'i',
            DateTimeValue = 'j',
            ImageValue = 'k',
            SignatureValue = 'l',
            RecordName = 'm',
            UxFieldType = 'n',
            LineIndex = 'o',
            AnswerScore = 'p',
            ResultScore = 'q',
            ResultMaxPossibleScore = 'r',
            WasScored = 's',
            AnswerMaxScore = 't',
            ScoredByEmpNid = 'u',
            ScoreTime = 'v',

            QuestionWasJustVerified = 'w',
            QuestionWasJustAnswered = 'x',
            QuestionHasNullAnswer = 'y',
        }

    }
}
