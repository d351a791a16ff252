/*
 * Holds one answer to a survey field, together with its position (field, sub-field, multi-part and
 * repeater indexes), its scoring and its answer flags. The answer is kept in one of several typed
 * slots chosen by UxFieldType. The constructor unboxes the incoming object into that slot and
 * Value boxes it back out, so both switches must agree whenever a field type is added.
 */
using System;
using sollevik;

namespace MobileDatabase {
    public class UxSurveyAnswer {
        public int LineIndex { get; set; }
        public string RecordName { get; set; }
        public int Score { get; set; }
        public int MaxScore { get; set; }
        public bool QuestionHasNullAnswer { get; set; }
        public bool QuestionWasJustAnswered { get; set; }
        public bool QuestionWasJustVerified { get; set; }

        public int UxFieldNid { get; set; }
        public int UxSubFieldNid { get; set; }
        public int MultiPart_index { get; set; }
        public int Repeater_index { get; set; }

        public eUxFieldType UxFieldType { get; set; }

        public int IntValue { get; set; }
        public int RecNidValue { get; set; }
        public decimal DecimalValue { get; set; }
        public string TextValue { get; set; }
        public bool BitValue { get; set; }
        public DateTime DateTimeValue { get; set; }
        public byte[] ImageValue { get; set; }
        public SignatureVector[] SignatureValue { get; set; }

        /// <summary>
        /// The copy is shallow: the ImageValue and SignatureValue arrays are shared with the
        /// original.
        /// </summary>
        public UxSurveyAnswer Clone() {
            return new UxSurveyAnswer()
            {
                LineIndex = LineIndex,
                RecordName = RecordName,
                Score = Score,
                MaxScore = MaxScore,
                QuestionHasNullAnswer = QuestionHasNullAnswer,
                QuestionWasJustAnswered = QuestionWasJustAnswered,
                QuestionWasJustVerified = QuestionWasJustVerified,
                UxFieldNid = UxFieldNid,
                UxSubFieldNid = UxSubFieldNid,
                MultiPart_index = MultiPart_index,
                Repeater_index = Repeater_index,
                UxFieldType = UxFieldType,

                IntValue = IntValue,
                RecNidValue = RecNidValue,
                DecimalValue = DecimalValue,
                TextValue = TextValue,
                BitValue = BitValue,
                DateTimeValue = DateTimeValue,
                ImageValue = ImageValue,
                SignatureValue = SignatureValue,
            };
        }

        /// <summary>
        /// Date, time and date-time share DateTimeValue, and decimal, money and percent share
        /// DecimalValue. A choice returns its text, a multi-part field returns null, and any
        /// unlisted type throws. QuestionHasNullAnswer is not checked, so a null answer reads back
        /// as the slot's default, such as false or 0.
        /// </summary>
        public object Value {
            get {
                switch (UxFieldType) {
                    case eUxFieldType.IsYesNo:
                        return BitValue;
                    case eUxFieldType.IsInteger:
                        return IntValue;
                    case eUxFieldType.IsText:
                        return TextValue;
                    case eUxFieldType.IsDate:
                    case eUxFieldType.IsTime:
                        return DateTimeValue;
                    case eUxFieldType.IsDecimal:
                    case eUxFieldType.IsMoney:
                    case eUxFieldType.IsPercent:
                        return DecimalValue;
                    case eUxFieldType.IsRecord:
                        return RecNidValue;
                    case eUxFieldType.IsImage:
                        return ImageValue;
                    case eUxFieldType.IsChoice:
                        return TextValue;
                    case eUxFieldType.IsDateTime:
                        return DateTimeValue;
                    case eUxFieldType.IsMultiPartUxField:
                        return null;
                    case eUxFieldType.IsSignature:
                        return SignatureValue;
                    default:
                        throw new Exception();
                }
            }
        }

        public UxSurveyAnswer() {
        }

        /// <summary>
        /// Answer must box exactly the slot's type, because the casts are unboxing. An int passed
        /// for a money field throws InvalidCastException. ChoiceText is used only for choice fields
        /// and ImageData only for image fields.
        /// </summary>
        public UxSurveyAnswer(int UxFieldNid, int UxSubFieldNid, int MultiPart_index, int Repeater_index, eUxFieldType UxFieldType, object Answer, string ChoiceText, string RecordName, byte[] ImageData, int LineIndex, int Score, int MaxScore, bool QuestionWasJustAnswered, bool QuestionWasJustVerified) {
            this.UxFieldType = UxFieldType;
            this.UxFieldNid = UxFieldNid;
            this.UxSubFieldNid = UxSubFieldNid;
            this.MultiPart_index = MultiPart_index;
            this.Repeater_index = Repeater_index;
            this.RecordName = RecordName;
            this.LineIndex = LineIndex;
            this.Score = Score;
            this.MaxScore = MaxScore;
            this.QuestionWasJustAnswered = QuestionWasJustAnswered;
            this.QuestionWasJustVerified = QuestionWasJustVerified;

            // A null answer only sets the flag and leaves every slot at its default. This return
            // comes before the switch, so an image or choice field with a null Answer stores
            // nothing even when ImageData or ChoiceText is given.
            if (Answer == null) {
                QuestionHasNullAnswer = true;
                return;
            }

            QuestionHasNullAnswer = false;

            // Unlike Value, this switch has no default, so an unlisted field type stores nothing
            // instead of throwing.
            switch (this.UxFieldType) {
                case eUxFieldType.IsYesNo:
                    BitValue = (bool)Answer;
                    break;
                case eUxFieldType.IsInteger:
                    IntValue = (int)Answer;
                    break;
                case eUxFieldType.IsText:
                    TextValue = (string)Answer;
                    break;
                case eUxFieldType.IsTime:
                    DateTimeValue = (DateTime)Answer;
                    break;
                case eUxFieldType.IsDate:
                    DateTimeValue = (DateTime)Answer;
                    break;
                case eUxFieldType.IsDecimal:
                case eUxFieldType.IsMoney:
                    DecimalValue = (decimal)Answer;
                    break;
                case eUxFieldType.IsRecord:
                    RecNidValue = (int)Answer;
                    break;
                case eUxFieldType.IsImage:
                    // Image bytes come from ImageData rather than Answer, although Answer must
                    // still be non-null to reach this point.
                    ImageValue = ImageData;
                    break;
                case eUxFieldType.IsPercent:
                    DecimalValue = (decimal)Answer;
                    break;
                case eUxFieldType.IsChoice:
                    TextValue = ChoiceText;  // This UxFieldNid is for the scored part of the option choice question.  That having been answered we now save the non-scored answer so that when we come back into this question, the user can see what they answered.
                    break;
                case eUxFieldType.IsDateTime:
                    DateTimeValue = (DateTime)Answer;
                    break;
                case eUxFieldType.IsMultiPartUxField:
                    // Multi-part fields store no value of their own.
                    break;
                case eUxFieldType.IsSignature:
                    SignatureValue = (SignatureVector[])Answer;
                    break;
            }
        }
    }
}
