/*
 * Represents one survey as filled in for one customer. It builds its question list from the mobile
 * download and restores earlier answers, either from the newest upload that holds results or from
 * downloaded answer rows. It scores the answers and turns them into flat answer rows plus a
 * plain-text summary for saving. The expected order is: construct with the survey and customer
 * nids, call LoadDownloadedUxSurvey to create SurveyQuestions, call
 * LoadMostRecentResultsOfUxSurvey to fill answers, then call GetMobileUxSurveyResults on save.
 * Each multi-part question is flattened into one row per component, keyed by parent field,
 * subfield, multi-part index and repeater index. LoadSurveyResults reverses that mapping back onto
 * the same SurveyQuestions, MultiPartInstances and RepeaterInstances.
 */
using System;
using sollevik.PricingLogic;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using MobileDatabase;
using MobileDatabase.Download;
using UxField = MobileDatabase.Download.UxField;
using System.IO;
using System.Drawing.Imaging;
using sollevik;

namespace ralteVan.UxSurveys
{
    /// <summary>
    /// One survey bound to one customer. Answers are not held on this class but on the
    /// SurveyQuestion objects, and on their multi-part and repeater instances.
    /// </summary>
    public class UxSurvey
    {
        /// <summary>
        /// Placed with a space on each side between component answers in instance descriptions,
        /// giving text such as "Red ▪ 3".
        /// </summary>
        private const char BlackSmallSquare = '▪';      // U+25AA

        /// <summary>
        /// Set only by the constructor. Together with _uxSurveyNid it selects which uploaded
        /// results and which downloaded answers belong to this instance.
        /// </summary>
        private readonly int _cusNid;
        public int CusNid { get { return _cusNid; } }
        private readonly int _uxSurveyNid;
        public int UxSurveyNid { get { return _uxSurveyNid; } }
        public DateTime? TimeOfFirstAnswer { get; private set; }
        public DateTime? TimeOfLastAnswer { get; private set; }
        /// <summary>
        /// The first call fixes TimeOfFirstAnswer and later calls never change it. Every call moves
        /// TimeOfLastAnswer to the local clock, so calls at 9:00 and 9:05 leave first at 9:00 and
        /// last at 9:05.
        /// </summary>
        public void SetSurveyAnswerTimeStamp()
        {
            TimeOfLastAnswer = DateTime.Now;
            if (TimeOfFirstAnswer == null)
                TimeOfFirstAnswer = TimeOfLastAnswer;
        }
        public string SurveyName { get; set; }
        public string RunsThru { get; set; }            // If given "From/To" dates, this is like "5/1/13 thru 8/15/13"...
                                                        // But if these are not given, the string becomes one of: "Perpetual", "Until 08/15/2013", or "Starting 05/01/2013"
        public string Details { get; set; }             // Currently indicates whether the survey is mandatory or not.
        public string Description { get; set; }
        /// <summary>
        /// Copied from the downloaded survey by LoadDownloadedUxSurvey; GetScoreData does not
        /// consult it.
        /// </summary>
        public bool IsScoreable { get; set; }
        /// <summary>
        /// A public, mutable field. After LoadDownloadedUxSurvey, each question's position equals
        /// its SurveyQuestionNumber and its download line order, and conditional bases refer to
        /// questions by that position.
        /// </summary>
        public List<SurveyQuestion> SurveyQuestions;


        /// <summary>
        /// Note the argument order: survey nid first, customer nid second. The question list starts
        /// empty until LoadDownloadedUxSurvey fills it.
        /// </summary>
        public UxSurvey(int UxSurveyNid, int CusNid)
        {
            _cusNid = CusNid;
            _uxSurveyNid = UxSurveyNid;
            SurveyQuestions = new List<SurveyQuestion>();
        }

        /// <summary>
        /// An index at or past the end yields null instead of throwing.
        /// </summary>
        public SurveyQuestion GetSurveyQuestion(int index)
        {
            return (index < SurveyQuestions.Count)
                   ? SurveyQuestions[index]
                   : null;
        }


        /// <summary>
        /// Checks for null as well as for an empty list, because SurveyQuestions is a public field
        /// that callers may replace.
        /// </summary>
        public bool HasQuestions => SurveyQuestions != null
                                    && SurveyQuestions.Count > 0;

        public int NumberOfQuestions => SurveyQuestions.Count;

        /// <summary>
        /// A question counts whenever its answered flag is set. GetScoreData and
        /// GetMobileUxSurveyAnswers also test QuestionWasSkipped themselves, so a question flagged
        /// both answered and skipped counts here but is not scored or saved as a row.
        /// </summary>
        public int NumberOfAnsweredQuestions
        {
            get
            {
                var numberAnswered = 0;
                foreach (var question in SurveyQuestions)
                    if (question.QuestionWasAnswered) numberAnswered++;

                return numberAnswered;
            }
        }


        // Returns true if any of its questions are conditioned on the answer to a preceding question
        public bool SurveyHasConditionals()
        {
            // True as soon as any question carries a ConditionalBasis; LoadDownloadedUxSurvey sets
            // one for each line with a nonzero trigger field.
            return SurveyQuestions.Any(q => q.ConditionalBasis != null);
        }

        /// <summary>
        /// Sums score and maximum over answered, unskipped questions whose MaxScore is not -1, then
        /// gives the percentage. Example: two plain questions with MaxScore 5 scoring 3 and 4 give
        /// maximum 10, score 7 and 70. All three outputs stay zero when nothing is answered.
        /// </summary>
        public void GetScoreData(out int maxPossibleScore, out int surveyScore, out decimal surveyScorePct)
        {
            maxPossibleScore = 0;
            surveyScore = 0;
            surveyScorePct = 0;

            if (NumberOfAnsweredQuestions > 0)
            {
                foreach (var scoredQuestion in SurveyQuestions)
                {
                    // A MaxScore of -1 takes the question out of scoring entirely.
                    if (scoredQuestion.QuestionWasAnswered && !scoredQuestion.QuestionWasSkipped && scoredQuestion.MaxScore != -1)
                    {
                        if (scoredQuestion.SurveyQuestionType == QuestionType.MultiPartQuestion)
                        {
                            if (scoredQuestion.MultiPartInstances.Count > 0)
                            {
                                // Each live instance of a multi-part question is scored as its own
                                // question. Example: MaxScore 5 with three instances, one marked
                                // for delete and the others scoring 4 and 2, adds 10 to the
                                // maximum and 6 to the score.
                                foreach (var multiPartInstance in scoredQuestion.MultiPartInstances)
                                {
                                    if (!multiPartInstance.MarkedForDelete)
                                    {
                                        maxPossibleScore += scoredQuestion.MaxScore;
                                        surveyScore += multiPartInstance.Score;
                                    }
                                }
                            }
                        }
                        else
                        {
                            maxPossibleScore += scoredQuestion.MaxScore;
                            surveyScore += scoredQuestion.Score;
                        }
                    }
                }
            }

            // Avoids dividing by zero when nothing was scorable. Decimal division keeps the
            // fraction, so 2 of 3 gives 66.66… rather than 66.
            if (maxPossibleScore == 0)
                surveyScorePct = 0;
            else
                surveyScorePct = decimal.Divide(surveyScore, maxPossibleScore) * 100;
        }


        /// <summary>
        /// Only questions that UxSurveyHelper reports as active are checked, and each is given the
        /// full question list so it can consult other questions. A survey with no active questions
        /// passes, since All on an empty sequence is true.
        /// </summary>
        public bool CanBeSaved()
        {
            var activeQuestions = SurveyQuestions.Where(x => UxSurveyHelper.QuestionIsActive(this, x));
            return activeQuestions.All(question => question.CanBeSaved(SurveyQuestions));
        }



        // Called when saving the survey
        public MobileUxSurveyResults GetMobileUxSurveyResults(IDatabaseCache databaseCache,
            int ticketNumber, DateTime startTime, DateTime stopTime, int entryEmpNid, DateTime entryDate, bool bWasScored)
        {
            return GetMobileUxSurveyResults(databaseCache, NumberOfAnsweredQuestions, SurveyQuestions,
                UxSurveyNid, ticketNumber, CusNid, startTime, stopTime, entryEmpNid, entryDate, bWasScored);
        }

        /// <summary>
        /// Static so that a caller holding only a question list and nids can build results without
        /// a UxSurvey object. It creates the survey instance record, then the answer rows with
        /// their score totals, then the text summary, and packs all three into one result.
        /// </summary>
        public static MobileUxSurveyResults GetMobileUxSurveyResults(IDatabaseCache databaseCache,
            int NumberOfAnsweredQuestions, IEnumerable<SurveyQuestion> SurveyQuestions,
            int UxSurveyNid, int ticketNumber, int cusNid, DateTime startTime, DateTime stopTime,
            int entryEmpNid, DateTime entryDate, bool bWasScored)
        {
            // The instance is always recorded against the Customers table, with the customer nid
            // as the record.
            var tableName = "Customers";

            var uxSurveyInstance = new UxSurveyInstance(UxSurveyNid, entryEmpNid, entryDate, startTime, stopTime, tableName, cusNid);

            int score, maxPossibleScore;
            // score and maxPossibleScore come back as zero unless bWasScored is true.
            var uxSurveyAnswers = GetMobileUxSurveyAnswers(databaseCache, NumberOfAnsweredQuestions, SurveyQuestions, out score, out maxPossibleScore, bWasScored);

            var surveyTextAnswers = GetResultsAsString(databaseCache, NumberOfAnsweredQuestions, SurveyQuestions);

            // Besides entryDate, the current local time at which the results were assembled is
            // stored.
            var mobileUxSurveyResults = new MobileUxSurveyResults(ticketNumber, cusNid, UxSurveyNid, uxSurveyInstance, uxSurveyAnswers, surveyTextAnswers, score, maxPossibleScore, entryEmpNid, DateTime.Now, bWasScored);

            return mobileUxSurveyResults;
        }

        /// <summary>
        /// Flattens the answers into rows in question order. Each row carries the parent field, the
        /// subfield, the multi-part index, the repeater index and a running line index. Score
        /// totals are accumulated alongside, but only when bWasScored.
        /// </summary>
        public static UxSurveyAnswer[] GetMobileUxSurveyAnswers(IDatabaseCache databaseCache, int NumberOfAnsweredQuestions,
            IEnumerable<SurveyQuestion> SurveyQuestions, out int score, out int maxPossibleScore, bool bWasScored)
        {
            score = 0;
            maxPossibleScore = 0;
            var uxSurveyAnswers = new List<UxSurveyAnswer>();

            // With zero answered questions the result is an empty array with zero scores, even
            // when bWasScored is set.
            if (NumberOfAnsweredQuestions > 0)
            {
                // lineIndex runs across the whole survey, one step per emitted row including every
                // component row. A plain question followed by one multi-part instance with two
                // non-repeaters therefore gives indexes 0, 1 and 2.
                var lineIndex = 0;
                foreach (var question in SurveyQuestions)
                {
                    if (question.QuestionWasAnswered && !question.QuestionWasSkipped)
                    {
                        if (question.SurveyQuestionType != QuestionType.MultiPartQuestion)
                        {
                            if (question.MaxScore != -1)
                            {
                                // The MaxScore -1 exclusion matches GetScoreData, but totals here
                                // are kept only when the caller says the survey was scored.
                                if (bWasScored)
                                {
                                    maxPossibleScore += question.MaxScore;
                                    score += question.Score;
                                }
                            }
                            // A plain question passes its own field as both field and subfield,
                            // with indexes -1 and -1. LoadSurveyResults relies on field and
                            // subfield being equal to tell a plain answer from a component answer.
                            var uxSurveyAnswer = RecordUxSurveyAnswer(databaseCache, question, question.UxField, question.UxField, question.Answer, -1, -1, lineIndex, question.Score, question.MaxScore,
                                question.QuestionWasJustAnswered, question.QuestionWasJustVerified);
                            uxSurveyAnswers.Add(uxSurveyAnswer);
                            lineIndex++;
                        }
                        else // CASE: Multipart Question...
                        {
                            if (question.MultiPartInstances.Count > 0)
                            {

                                // multiPartIndex advances only for instances not marked for
                                // delete, so saved indexes are compact. Instances A, deleted B and
                                // C are written as 0 and 1.
                                var multiPartIndex = 0;
                                foreach (var multiPartInstance in question.MultiPartInstances)
                                {
                                    if (!multiPartInstance.MarkedForDelete)
                                    {
                                        if (question.MaxScore != -1)
                                        {
                                            if (bWasScored)
                                            {
                                                maxPossibleScore += question.MaxScore;
                                                score += multiPartInstance.Score;
                                            }
                                        }
                                        // Non-Repeaters
                                        for (var n = 0; n < question.NonRepeaters.Count; n++)
                                        {
                                            var nonRepeater = question.NonRepeaters[n];
                                            // The answer and both flags are read by the
                                            // component's position n, so row order follows the
                                            // NonRepeaters order.
                                            var answer = multiPartInstance.GetNonRepeaterAnswer(n);

                                            var QuestionWasJustAnswered = multiPartInstance.GetNonRepeaterQuestionWasJustAnswered(n);
                                            var QuestionWasJustVerified = multiPartInstance.GetNonRepeaterQuestionWasJustVerified(n);
                                            var uxSurveyAnswer = RecordUxSurveyAnswer(databaseCache, nonRepeater, question.UxField, nonRepeater.UxField, answer, multiPartIndex, -1, lineIndex, multiPartInstance.Score, question.MaxScore,
                                                QuestionWasJustAnswered, QuestionWasJustVerified);
                                            uxSurveyAnswers.Add(uxSurveyAnswer);
                                            lineIndex++;
                                        }

                                        // Repeaters
                                        if ((question.Repeaters.Count > 0) && (multiPartInstance.RepeaterInstances.Count > 0))
                                        {
                                            // Like multiPartIndex, repeaterIndex counts only live
                                            // repeater instances. r indexes the full list, deleted
                                            // entries included.
                                            var repeaterIndex = 0;
                                            for (var r = 0; r < multiPartInstance.RepeaterInstances.Count; r++)
                                            {
                                                if (!multiPartInstance.RepeaterInstances[r].MarkedForDelete)
                                                {
                                                    // Cycle through the Repeater questions
                                                    for (var q = 0; q < question.Repeaters.Count; q++)
                                                    {
                                                        var repeater = question.Repeaters[q];
                                                        var answer = multiPartInstance.RepeaterInstances[r].GetRepeaterAnswer(q);

                                                        // Repeater rows are always flagged as just answered
                                                        // and verified. Non-repeater rows instead take the
                                                        // flags stored per position on their instance.
                                                        var QuestionWasJustAnswered = true;
                                                        var QuestionWasJustVerified = true;
                                                        var uxSurveyAnswer = RecordUxSurveyAnswer(databaseCache, repeater, question.UxField, repeater.UxField, answer, multiPartIndex, repeaterIndex, lineIndex, multiPartInstance.Score, question.MaxScore,
                                                            QuestionWasJustAnswered, QuestionWasJustVerified);
                                                        uxSurveyAnswers.Add(uxSurveyAnswer);
                                                        lineIndex++;
                                                    }
                                                    repeaterIndex++;
                                                }
                                            }
                                        }
                                        multiPartIndex++;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return uxSurveyAnswers.ToArray();
        }

        /// <summary>
        /// Builds one answer row. The choice text is filled in only for choice questions, and JPEG
        /// bytes only for image answers; the raw answer object is passed through as given.
        /// </summary>
        private static UxSurveyAnswer RecordUxSurveyAnswer(IDatabaseCache databaseCache, SurveyQuestion q, UxField uxField, UxField uxSubfield, object answer,
            int multiPartIndex, int repeaterIndex, int lineIndex, int score, int maxScore, bool QuestionWasJustAnswered, bool QuestionWasJustVerified)
        {
            var textValue = "";
            // The choice text is stored rather than its index. GetAnswerObject later finds the
            // index by matching this text against the question's current choice list.
            if (q.SurveyQuestionType == QuestionType.ChoiceQuestion)         // The "textValue" of a survey line holds not any sort of basic TXT answer, but a choice answer
                textValue = GetAnswerAsString(databaseCache, answer, q);

            byte[] imageValue = null;
            // A null image answer leaves imageValue null. A non-null answer here must be an Image,
            // or the cast throws.
            if ((q.SurveyQuestionType == QuestionType.ImageQuestion) && (answer != null))
            {
                var stream = new MemoryStream();
                ((Image)answer).Save(stream, ImageFormat.Jpeg);      // Saving as JPG because so far, we assume our images will be photo-like.
                imageValue = stream.ToArray();
                stream.Dispose();
            }

            // Field type and record name come from the question passed in as q. For component rows
            // that question is the component, while uxField identifies the parent.
            var uxSurveyAnswer = new UxSurveyAnswer(uxField.RecNid, uxSubfield.RecNid, multiPartIndex, repeaterIndex, q.UxField.UxFieldType, answer, textValue, q.UxField.RecordName, imageValue, lineIndex, score, maxScore,
                                                    QuestionWasJustAnswered, QuestionWasJustVerified);
            return uxSurveyAnswer;
        }

        // Note: The survey does not have to have been completed.
        public static string GetResultsAsString(IDatabaseCache databaseCache,
            int NumberOfAnsweredQuestions, IEnumerable<SurveyQuestion> SurveyQuestions)
        {
            var results = "";

            if (NumberOfAnsweredQuestions > 0)
            {
                foreach (var question in SurveyQuestions)
                {
                    // Unlike the answer rows, questions flagged as skipped are still listed here;
                    // a null answer prints as SKIPPED.
                    if (question.QuestionWasAnswered)
                    {
                        if (question.SurveyQuestionType != QuestionType.MultiPartQuestion)
                        {
                            results += question.SurveyQuestionText + " [" + GetAnswerAsString(databaseCache, question.Answer, question) + "]\r\n";
                        }
                        else  // CASE: Multipart Question...
                        {
                            // Instance numbers start at 1 and count only live instances, matching
                            // the compact indexes used in the answer rows.
                            var instanceNumber = 1;
                            foreach (var multiPartInstance in question.MultiPartInstances)
                            {
                                if (!multiPartInstance.MarkedForDelete)
                                {
                                    results += question.NonRepeaterSingularName + " [" + instanceNumber + "]\r\n";      // E.g. - "Wet Combo [1]

                                    // Non-Repeaters
                                    for (var n = 0; n < question.NonRepeaters.Count; n++)
                                    {
                                        var nonRepeater = question.NonRepeaters[n];
                                        var answer = multiPartInstance.GetNonRepeaterAnswer(n);
                                        results += "     " + nonRepeater.SurveyQuestionText + " [" + GetAnswerAsString(databaseCache, answer, nonRepeater) + "]\r\n";      // E.g. - "       Object: [1 L]"
                                    }

                                    // Repeaters
                                    if ((question.Repeaters.Count > 0) && (multiPartInstance.RepeaterInstances.Count > 0))
                                    {
                                        // Repeater headings are indented ten spaces and their
                                        // answers fifteen, below the five-space non-repeater
                                        // answers.
                                        var repeaterInstanceNumber = 1;
                                        for (var r = 0; r < multiPartInstance.RepeaterInstances.Count; r++)
                                        {
                                            if (!multiPartInstance.RepeaterInstances[r].MarkedForDelete)
                                            {
                                                results += "          " + question.RepeaterSingularName + " [" + repeaterInstanceNumber + "]\r\n";      // E.g. - "          Add-on [1]

                                                // Cycle through the Repeater questions
                                                for (var q = 0; q < question.Repeaters.Count; q++)
                                                {
                                                    var repeater = question.Repeaters[q];
                                                    var answer = multiPartInstance.RepeaterInstances[r].GetRepeaterAnswer(q);
                                                    results += "               " + repeater.SurveyQuestionText + " [" + GetAnswerAsString(databaseCache, answer, repeater) + "]\r\n";      // E.g. - "                 Vendor Nid: [1151849]"
                                                }

                                                repeaterInstanceNumber++;
                                            }
                                        }
                                    }

                                    instanceNumber++;
                                }
                            }
                        }
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Formats one answer according to the question's type. Types not handled in the switch,
        /// such as None or a multi-part parent, yield an empty string.
        /// </summary>
        private static string GetAnswerAsString(IDatabaseCache databaseCache, object answer, SurveyQuestion q)
        {
            // A null answer is reported as SKIPPED before any cast, so the casts below only ever
            // see non-null values.
            if (answer == null)
                return "SKIPPED";

            var answerString = "";
            switch (q.SurveyQuestionType)
            {
                case QuestionType.MoneyQuestion:
                    // The unboxing cast must match the stored type exactly. Money, decimal and
                    // percent answers must be boxed decimals; choice and record answers ints;
                    // dates and times DateTime; yes/no a bool.
                    var moneyValue = (decimal)answer;
                    // The "C" format uses the current culture's currency, so 12.5 gives $12.50
                    // under en-US.
                    answerString = moneyValue.ToString("C");
                    break;
                case QuestionType.ChoiceQuestion:
                    // The answer is an index into the choice list; an index outside the list
                    // throws.
                    answerString = q.SurveyQuestionChoices[(int)answer];
                    break;
                case QuestionType.DateQuestion:
                    var dateValue = (DateTime)answer;
                    // Month and day are not zero-padded, and the DateTime form appends " @ " and a
                    // 12-hour time, for example 3:07 PM.
                    answerString = dateValue.ToString("M/d/yyyy");
                    break;
                case QuestionType.DateTimeQuestion:
                    var dateTimeValue = (DateTime)answer;
                    answerString = dateTimeValue.ToString("M/d/yyyy @ h:mm tt");
                    break;
                case QuestionType.DecimalQuestion:
                    var decimalValue = (decimal)answer;
                    // "n4" gives four decimals with group separators, so 1234.5 becomes 1,234.5000
                    // under en-US.
                    answerString = decimalValue.ToString("n4");
                    break;
                case QuestionType.IntegerQuestion:
                    answerString = ((int)answer).ToString();
                    break;
                case QuestionType.PercentQuestion:
                    // Percent answers hold the percent number itself: 12.5 prints as 12.50%.
                    answerString = ((decimal)answer).ToString("0.00") + "%";
                    break;
                case QuestionType.TimeQuestion:
                    answerString = ((DateTime)answer).ToString("h:mm tt");
                    break;
                case QuestionType.ImageQuestion:
                    // Images, signatures and free text are reduced to fixed markers rather than
                    // their content.
                    answerString = "IMG";
                    break;
                case QuestionType.YesNoQuestion:
                    answerString = ((bool)answer) ? "YES" : "NO";
                    break;
                case QuestionType.SignatureQuestion:
                    answerString = "SIG";
                    break;
                case QuestionType.RecordQuestion:
                    // Record answers are record nids; the name is looked up in the cache through
                    // the question's table name.
                    answerString = databaseCache.GetUxSurveyRecordName(q.RecordQuestionTableName, (int)answer);
                    break;
                case QuestionType.TextQuestion:
                    answerString = "TXT";
                    break;
            }
            return answerString;
        }

        /// <summary>
        /// Returns the position, in the ordered lines, of the first line that uses the given field.
        /// Because SurveyQuestions is built in that same order, the position equals that question's
        /// SurveyQuestionNumber.
        /// </summary>
        private int GetConditionalBasisQuestionNumber(UxField uxField, UxSurveyLine[] lines)
        {
            var index = 0;
            foreach (var line in lines)
            {
                if (line.UxFieldNid == uxField.UxFieldNid)
                    return index;
                index++;
            }
            // When no line uses the field the result equals lines.Length, one past the last
            // question.
            return index;
        }

        /// <summary>
        /// Maps each download field type to the question type used in the switches here; any field
        /// type not listed maps to None.
        /// </summary>
        private QuestionType GetQuestionType(eUxFieldType uxFieldType)
        {
            switch (uxFieldType)
            {
                case eUxFieldType.IsYesNo:
                    return QuestionType.YesNoQuestion;

                case eUxFieldType.IsInteger:
                    return QuestionType.IntegerQuestion;

                case eUxFieldType.IsText:
                    return QuestionType.TextQuestion;

                case eUxFieldType.IsDate:
                    return QuestionType.DateQuestion;

                case eUxFieldType.IsTime:
                    return QuestionType.TimeQuestion;

                case eUxFieldType.IsDecimal:
                    return QuestionType.DecimalQuestion;

                case eUxFieldType.IsMoney:
                    return QuestionType.MoneyQuestion;

                case eUxFieldType.IsRecord:
                    return QuestionType.RecordQuestion;

                case eUxFieldType.IsImage:
                    return QuestionType.ImageQuestion;

                case eUxFieldType.IsPercent:
                    return QuestionType.PercentQuestion;

                case eUxFieldType.IsChoice:
                    return QuestionType.ChoiceQuestion;

                case eUxFieldType.IsDateTime:
                    return QuestionType.DateTimeQuestion;

                case eUxFieldType.IsMultiPartUxField:
                    return QuestionType.MultiPartQuestion;

                case eUxFieldType.IsSignature:
                    return QuestionType.SignatureQuestion;
            }
            return QuestionType.None;
        }



        // If we find a valid instance of this survey (uploaded, and tied to the same customer), we load its results
        // Also loads the UxSurveyAnswers as a fallback option if UxSurveyResults are not found
        public bool LoadMostRecentResultsOfUxSurvey(MobileCache mobileCache, bool ignoreOlderAnswersToBlindQuestions)
        {
            // Returns true only when answers were loaded and they came from an upload whose
            // results are marked as scored. Answers taken from the download always give false, and
            // so does finding nothing at all.
            eMobileUploadStatus uploadStatus;
            UxSurveyAnswer[] uxSurveyAnswers;
            var wasScored = GetMostRecentResults(mobileCache, out uploadStatus, out uxSurveyAnswers);

            var success = LoadSurveyResults(mobileCache, uploadStatus, uxSurveyAnswers, ignoreOlderAnswersToBlindQuestions);
            if (!success)
                return false;

            return wasScored;
        }

        /// <summary>
        /// Finds the answer rows to restore. Results from an upload take precedence; otherwise the
        /// downloaded answer rows for this survey and customer are used. The return value is the
        /// scored flag.
        /// </summary>
        private bool GetMostRecentResults(MobileCache mobileCache, out eMobileUploadStatus uploadStatus,
            out UxSurveyAnswer[] uxSurveyAnswers)
        {
            // Reverse walks AllMobileUploads from its end, and FirstOrDefault stops at the first
            // upload holding results for this survey and customer. The entry latest in that list
            // therefore wins.
            var searchResult = (from upload in mobileCache.AllMobileUploads.Reverse()
                                // For each upload the app has ever made...
                                // Does the upload include results tied to the requested survey nid and the requested customer nid...?
                                let uxSurveyResults = upload.GetMostRecentUxSurveyResultsForCustomer(UxSurveyNid, CusNid)
                                // If so, we're going to give the user a still-open, not fully uploaded version of this survey when it's opened today in the CustomerSurveys control
                                select new
                                {
                                    upload.UploadStatus,
                                    SurveyResults = uxSurveyResults
                                }).FirstOrDefault(x => x.SurveyResults != null);

            if (searchResult != null)
            {
                uploadStatus = searchResult.UploadStatus;
                // Each row goes through Clone before being handed to LoadSurveyResults.
                uxSurveyAnswers = searchResult.SurveyResults.UxSurveyAnswers
                    .Select(x => x.Clone())
                    .ToArray();
                return searchResult.SurveyResults.WasScored;
            }

            // In the fallback case, status Unknown means that when
            // ignoreOlderAnswersToBlindQuestions is set, blind questions are not restored from
            // these rows.
            uploadStatus = eMobileUploadStatus.Unknown;
            var downloadAnswers = mobileCache.MobileDownload.AllUxSurveyDownloadAnswers;
            uxSurveyAnswers = downloadAnswers
                .Where(x => (x.UxSurveyNid == UxSurveyNid) && (x.CusNid == CusNid))
                .Select(x => new UxSurveyAnswer(x.UxFieldNid, x.UxSubFieldNid, x.MultiPart_index, x.Repeater_index,
                    x.UxFieldType, x.Value, x.TextValue, x.RecordName, x.ImageValue, 0, -9999,
                    100, false, false))
                .ToArray();

            // Downloaded answers are never reported as scored.
            return false;
        }

        /// <summary>
        /// Applies the rows to the questions built by LoadDownloadedUxSurvey, so that method must
        /// run first. Plain answers go on the question itself, while component answers recreate
        /// multi-part and repeater instances as needed.
        /// </summary>
        private bool LoadSurveyResults(MobileCache mobileCache, eMobileUploadStatus uploadStatus, UxSurveyAnswer[] uxSurveyAnswers,
            bool ignoreOlderAnswersToBlindQuestions)
        {
            // Null or empty rows leave every question untouched and report failure.
            if ((uxSurveyAnswers == null) || (!uxSurveyAnswers.Any()))
                return false;

            foreach (var answer in uxSurveyAnswers)
            {
                // Rows are matched to top-level questions by the parent field's RecNid; component
                // rows carry the parent field, so they land on their multi-part question. Rows for
                // fields not in this survey are ignored, and SingleOrDefault throws if two
                // top-level questions share a field.
                var question =
                    SurveyQuestions.SingleOrDefault(
                        x => x.UxField.RecNid == answer.UxFieldNid);
                if (question != null)
                {
                    // Older answers to blind questions are dropped only when the caller asks for
                    // it and the source upload is not Open. Example: flag set, blind question,
                    // status Unknown from downloaded rows means the row is skipped.
                    if (!ignoreOlderAnswersToBlindQuestions || !question.IsBlind || uploadStatus == eMobileUploadStatus.Open)
                    {
                        // Score and MaxScore are overwritten by every row for the question, so for
                        // a multi-part question the last component row decides them.
                        question.Score = answer.Score;
                        question.MaxScore = answer.MaxScore;
                        // Equal field and subfield marks a plain question, as written by
                        // GetMobileUxSurveyAnswers.
                        if (answer.UxFieldNid == answer.UxSubFieldNid)
                        {
                            question.Answer = GetAnswerObject(question, answer);
                            question.QuestionWasJustAnswered = answer.QuestionWasJustAnswered;
                            question.QuestionWasJustVerified = answer.QuestionWasJustVerified;
                        }
                        else  // CASE: We're recording an answer for one of the component parts of a multipart question...
                        {

                            // Ensure that there's a multipart instance created... 
                            if (question.MultiPartInstances.Count <= answer.MultiPart_index)
                            {
                                // A new instance is added only once the index reaches the current
                                // count, one per call. Rows are expected in saved order, all of
                                // index 0 before index 1, and the instance takes its score from
                                // the row that creates it.
                                var mpi = new MultiPartInstance
                                {
                                    InstanceNumber = question.MultiPartInstances.Count + 1,
                                    Score = answer.Score
                                };
                                question.MultiPartInstances.Add(mpi);
                            }

                            // CASE: This component is a NonRepeater component...
                            var multiPartInstance = question.MultiPartInstances[answer.MultiPart_index];
                            // Repeater index -1 marks a non-repeater component, matching the value
                            // GetMobileUxSurveyAnswers writes.
                            if (answer.Repeater_index == -1)
                            {
                                // A component whose field is no longer among the parent's
                                // non-repeaters is dropped without a value.
                                var nonRepeater = question.NonRepeaters.Where(x => x.UxField.RecNid == answer.UxSubFieldNid).SingleOrDefault();
                                if (nonRepeater != null)
                                {
                                    var value = GetAnswerObject(nonRepeater, answer);
                                    // Values are handed over in the order the rows arrive. The
                                    // save loop writes them in NonRepeaters order, so that order
                                    // is what lines them up with the components.
                                    multiPartInstance.AddNonRepeaterAnswer(value, answer.QuestionWasJustAnswered, answer.QuestionWasJustVerified);
                                }
                            }
                            else // CASE: This component is a Repeater component...
                            {
                                // Ensure that there's a repeater instance created... 
                                if (answer.Repeater_index == multiPartInstance.RepeaterInstances.Count)
                                {
                                    // A repeater instance is created only when the index equals
                                    // the current count, that is, on the first row of the next
                                    // instance.
                                    var ri = new RepeaterInstance
                                    {
                                        InstanceNumber = multiPartInstance.RepeaterInstances.Count + 1,
                                    };
                                    multiPartInstance.RepeaterInstances.Add(ri);
                                }

                                var repeaterInstance = multiPartInstance.RepeaterInstances[answer.Repeater_index];
                                // As with non-repeaters, a row whose subfield is not among the
                                // parent's repeaters is ignored.
                                var repeater = question.Repeaters.Where(x => x.UxField.RecNid == answer.UxSubFieldNid).SingleOrDefault();
                                if (repeater != null)
                                {
                                    repeaterInstance.AddRepeaterAnswer(GetAnswerObject(repeater, answer), answer.QuestionWasJustAnswered, answer.QuestionWasJustVerified);
                                }
                            }
                        }
                    }
                }
            }

            // Descriptions are rebuilt only after all rows are in, since each one reads every
            // component answer of its instance. The MobileCache is passed as the cache used for
            // record names.
            UpdateInstanceDescriptions(mobileCache);

            return true;
        }

        /// <summary>
        /// Recomputes the display text of every multi-part instance and every repeater instance
        /// from their current answers, deleted ones included. Call it again after answers change.
        /// </summary>
        public void UpdateInstanceDescriptions(IDatabaseCache databaseCache)
        {
            foreach (var question in SurveyQuestions)
            {
                if (question.SurveyQuestionType == QuestionType.MultiPartQuestion)
                {
                    foreach (var mpi in question.MultiPartInstances)
                    {
                        mpi.Description = GetMultiPartInstanceDescription(databaseCache, question, mpi);
                        foreach (var ri in mpi.RepeaterInstances)
                        {
                            ri.Description = GetRepeaterInstanceDescription(databaseCache, question, ri);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Joins the formatted answers of one instance's non-repeaters, in NonRepeaters order, with
        /// " ▪ ". An unanswered component shows SKIPPED, as in "Red ▪ SKIPPED"; nothing follows the
        /// last part, and no components gives an empty string.
        /// </summary>
        public string GetMultiPartInstanceDescription(IDatabaseCache databaseCache, SurveyQuestion multiPartQuestion, MultiPartInstance mpi)
        {
            var s = "";
            for (var i = 0; i < multiPartQuestion.NonRepeaters.Count; i++)
            {
                var q = multiPartQuestion.NonRepeaters[i];
                s += GetAnswerStringForDescription(databaseCache, q, mpi.GetNonRepeaterAnswer(i));
                if (i < multiPartQuestion.NonRepeaters.Count - 1)
                {
                    s += " ";
                    s += BlackSmallSquare;
                    s += " ";
                }
            }
            return s;
        }

        /// <summary>
        /// Same joining as the non-repeater description, applied to one repeater instance's answers
        /// in Repeaters order.
        /// </summary>
        public string GetRepeaterInstanceDescription(IDatabaseCache databaseCache, SurveyQuestion multiPartQuestion, RepeaterInstance ri)
        {
            var s = "";
            for (var i = 0; i < multiPartQuestion.Repeaters.Count; i++)
            {
                var q = multiPartQuestion.Repeaters[i];
                s += GetAnswerStringForDescription(databaseCache, q, ri.GetRepeaterAnswer(i));
                if (i < multiPartQuestion.Repeaters.Count - 1)
                {
                    s += " ";
                    s += BlackSmallSquare;
                    s += " ";
                }
            }
            return s;
        }

        /// <summary>
        /// Turns a stored row back into the answer object each question type expects, choosing the
        /// row value that matches the row's field type. Unhandled types and the multi-part parent
        /// give null.
        /// </summary>
        private object GetAnswerObject(SurveyQuestion question, UxSurveyAnswer answer)
        {
            // A row flagged as a null answer restores as null, which the formatters then show as
            // SKIPPED.
            if (answer.QuestionHasNullAnswer) return null;

            switch (answer.UxFieldType)
            {
                case eUxFieldType.IsYesNo:
                    return answer.BitValue;
                case eUxFieldType.IsInteger:
                    return answer.IntValue;
                case eUxFieldType.IsText:
                    return answer.TextValue;
                case eUxFieldType.IsDate:
                    return answer.DateTimeValue;
                case eUxFieldType.IsTime:
                    return answer.DateTimeValue;
                case eUxFieldType.IsDecimal:
                    return answer.DecimalValue;
                case eUxFieldType.IsMoney:
                    return answer.DecimalValue;
                case eUxFieldType.IsRecord:
                    return answer.RecNidValue;
                case eUxFieldType.IsImage:
                    Bitmap bitmap;
                    if (answer.ImageValue == null)
                        return null;

                    // The decoded image is copied into a second Bitmap so the stream can be
                    // disposed, since a Bitmap built straight from a stream needs that stream to
                    // stay open. Any decode failure yields null.
                    try
                    {
                        var memStream = new MemoryStream(answer.ImageValue);
                        var image = new Bitmap(memStream);
                        bitmap = new Bitmap(image);
                        memStream.Dispose();
                    }
                    catch
                    {
                        bitmap = null;
                    }
                    return bitmap;
                case eUxFieldType.IsPercent:
                    return answer.DecimalValue;
                case eUxFieldType.IsChoice:
                    // Choice answers are stored as text and turned back into an index. Text no
                    // longer among the choices gives null, and duplicate choice texts resolve to
                    // the first one.
                    for (var i = 0; i < question.SurveyQuestionChoices.Count; i++)
                        if (question.SurveyQuestionChoices[i] == answer.TextValue)
                            return i;
                    return null;
                case eUxFieldType.IsDateTime:
                    return answer.DateTimeValue;
                case eUxFieldType.IsMultiPartUxField:
                    return null;
                case eUxFieldType.IsSignature:
                    return answer.SignatureValue;
            }
            return null;
        }

        /// <summary>
        /// Reads the survey header and its lines from the download and appends one SurveyQuestion
        /// per line, with multi-part components attached to their parent. It does not clear
        /// SurveyQuestions first, so calling it twice duplicates every question.
        /// </summary>
        public void LoadDownloadedUxSurvey(MobileCache mobileCache)
        {
            var uxSurvey = mobileCache.MobileDownload.UxSurvey(UxSurveyNid);
            // Ordering by LineNumber fixes each question's SurveyQuestionNumber and the positions
            // used by conditional bases.
            var lines = (from x in mobileCache.MobileDownload.AllUxSurveyLines where (x.UxSurveyNid == UxSurveyNid) orderby x.LineNumber select x).ToArray();
            SurveyName = uxSurvey.RecName;
            var fromDate = uxSurvey.FromDate;
            var thruDate = uxSurvey.ThruDate;
            // DateTime.MinValue stands for a date that is not set. With only a thru date the text
            // is "Until" plus MM/dd/yyyy; with both dates the short M/d/yy form is used.
            if (fromDate == DateTime.MinValue && thruDate == DateTime.MinValue)
            {
                RunsThru = "Perpetual";
            }
            else if ((fromDate == DateTime.MinValue) && (thruDate != DateTime.MinValue))
            {
                RunsThru = "Until " + thruDate.ToString("MM/dd/yyyy");
            }
            else if ((fromDate != DateTime.MinValue) && (thruDate == DateTime.MinValue))
            {
                RunsThru = "Starting " + fromDate.ToString("MM/dd/yyyy");
            }
            else
            {
                RunsThru = fromDate.ToString("M/d/yy") + " thru " + thruDate.ToString("M/d/yy");
            }

            if (uxSurvey.IsMandatory)
                Details = "Mandatory";
            else
                Details = "Not mandatory";

            IsScoreable = uxSurvey.IsScoreable;
            Description = uxSurvey.Description;

            // Populate SurveyQuestion[] SurveyQuestions... Basically, translate the various UxSurvey... stuff to SurveyQuestion stuff...
            var lineNumber = 0;
            foreach (var uxSurveyLine in lines)
            {
                var surveyQuestion = new SurveyQuestion();
                surveyQuestion.IsRequired = uxSurveyLine.IsRequired;
                surveyQuestion.MaxScore = uxSurveyLine.MaxScore;
                // -9999 is the placeholder score for a question not yet scored; downloaded answer
                // rows reuse it.
                surveyQuestion.Score = -9999;
                var uxField = mobileCache.MobileDownload.UxField(uxSurveyLine.UxFieldNid);
                surveyQuestion.UxField = uxField;
                surveyQuestion.SurveyQuestionNumber = lineNumber;
                surveyQuestion.SurveyQuestionText = uxField.SurveyQuestionText;
                surveyQuestion.SurveyQuestionType = GetQuestionType(uxField.UxFieldType);
                surveyQuestion.HasImage = false;
                surveyQuestion.IsBlind = uxSurveyLine.IsBlind;
                // Choice lists are taken from every field, not only from choice fields.
                surveyQuestion.SurveyQuestionChoices = uxField.GetChoices().ToList();

                // A nonzero trigger field makes this question depend on the answer to the line
                // using that field. RequiredResponse is the trigger value exactly as downloaded.
                if (uxSurveyLine.TriggerUxFieldNid != 0)    // Conditional Basis
                {
                    var basisNumber = GetConditionalBasisQuestionNumber(mobileCache.MobileDownload.UxField(uxSurveyLine.TriggerUxFieldNid), lines);

                    var conditionalBasis = new SurveyConditionalBasis();
                    conditionalBasis.BasisQuestionNumber = basisNumber;
                    conditionalBasis.RequiredResponse = uxSurveyLine.TriggerValue;
                    surveyQuestion.ConditionalBasis = conditionalBasis;
                }

                surveyQuestion.MultiPartInstances = new List<MultiPartInstance>();

                // Each component becomes a SurveyQuestion numbered -1, always required, with the
                // parent's MaxScore. Components live in the parent's NonRepeaters or Repeaters
                // lists, never in SurveyQuestions.
                if (uxField.UxFieldType == eUxFieldType.IsMultiPartUxField)
                {
                    surveyQuestion.NonRepeaterPluralName = uxField.PluralName;
                    surveyQuestion.NonRepeaterSingularName = uxField.SingularName;
                    foreach (var uxFieldNid in uxField.NonRepeatingPartsUxFieldNids)
                    {
                        var component = new SurveyQuestion();
                        var componentMobileUxField = mobileCache.MobileDownload.UxField(uxFieldNid);
                        component.IsRequired = true;
                        component.MaxScore = surveyQuestion.MaxScore;
                        component.Score = -9999;
                        component.UxField = componentMobileUxField;
                        component.SurveyQuestionNumber = -1;
                        component.SurveyQuestionText = componentMobileUxField.SurveyQuestionText;
                        component.SurveyQuestionType = GetQuestionType(componentMobileUxField.UxFieldType);
                        component.HasImage = false;
                        component.SurveyQuestionChoices = componentMobileUxField.GetChoices().ToList();
                        if (componentMobileUxField.UxFieldType == eUxFieldType.IsRecord)
                            component.RecordQuestionTableName = componentMobileUxField.RecordName;
                        surveyQuestion.NonRepeaters.Add(component);
                    }

                    // Repeater names and repeating parts are set only when the field has at least
                    // one repeating part.
                    if (uxField.RepeatingPartsUxFieldNids.Length > 0)
                    {
                        surveyQuestion.RepeaterPluralName = uxField.Parts_PluralName;
                        surveyQuestion.RepeaterSingularName = uxField.Parts_SingularName;
                        foreach (var uxFieldNid in uxField.RepeatingPartsUxFieldNids)
                        {
                            var component = new SurveyQuestion();
                            var componentMobileUxField = mobileCache.MobileDownload.UxField(uxFieldNid);
                            component.IsRequired = true;
                            component.UxField = componentMobileUxField;
                            component.SurveyQuestionNumber = -1;
                            component.SurveyQuestionText = componentMobileUxField.SurveyQuestionText;
                            component.SurveyQuestionType = GetQuestionType(componentMobileUxField.UxFieldType);
                            component.HasImage = false;
                            component.MaxScore = surveyQuestion.MaxScore;
                            component.Score = -9999;
                            component.SurveyQuestionChoices = componentMobileUxField.GetChoices().ToList();
                            if (componentMobileUxField.UxFieldType == eUxFieldType.IsRecord)
                                component.RecordQuestionTableName = componentMobileUxField.RecordName;
                            surveyQuestion.Repeaters.Add(component);
                        }
                    }
                }

                // Record questions need the table name so their nid answers can be shown as names
                // through GetUxSurveyRecordName.
                if (uxField.UxFieldType == eUxFieldType.IsRecord)
                    surveyQuestion.RecordQuestionTableName = uxField.RecordName;

                SurveyQuestions.Add(surveyQuestion);
                lineNumber++;
            }
        }

        /// <summary>
        /// Public counterpart of GetAnswerAsString with the same formatting. A null answer gives
        /// SKIPPED, and an unlisted type gives an empty string.
        /// </summary>
        public string GetAnswerStringForDescription(IDatabaseCache databaseCache, SurveyQuestion q, object answer)
        {
            if (answer == null)
                return "SKIPPED";

            var answerString = "";
            switch (q.SurveyQuestionType)
            {
                case QuestionType.MoneyQuestion:
                    var moneyValue = (decimal)answer;
                    answerString = moneyValue.ToString("C");
                    break;
                case QuestionType.ChoiceQuestion:
                    answerString = q.SurveyQuestionChoices[(int)answer];
                    break;
                case QuestionType.DateQuestion:
                    var dateValue = (DateTime)answer;
                    answerString = dateValue.ToString("M/d/yyyy");
                    break;
                case QuestionType.DateTimeQuestion:
                    var dateTimeValue = (DateTime)answer;
                    answerString = dateTimeValue.ToString("M/d/yyyy @ h:mm tt");
                    break;
                case QuestionType.DecimalQuestion:
                    var decimalValue = (decimal)answer;
                    answerString = decimalValue.ToString("n4");
                    break;
                case QuestionType.IntegerQuestion:
                    answerString = ((int)answer).ToString();
                    break;
                case QuestionType.PercentQuestion:
                    answerString = ((decimal)answer).ToString("0.00") + "%";
                    break;
                case QuestionType.TimeQuestion:
                    answerString = ((DateTime)answer).ToString("h:mm tt");
                    break;
                case QuestionType.ImageQuestion:
                    answerString = "IMG";
                    break;
                case QuestionType.YesNoQuestion:
                    answerString = ((bool)answer) ? "YES" : "NO";
                    break;
                case QuestionType.SignatureQuestion:
                    answerString = "SIG";
                    break;
                case QuestionType.RecordQuestion:
                    answerString = databaseCache.GetUxSurveyRecordName(q.RecordQuestionTableName, (int)answer);
                    break;
                case QuestionType.TextQuestion:
                    answerString = "TXT";
                    break;
            }
            return answerString;
        }

        /// <summary>
        /// Overload that reads each non-repeater's own Answer rather than an instance's stored
        /// values, joined the same way.
        /// </summary>
        public string GetMultiPartInstanceDescription(IDatabaseCache databaseCache, SurveyQuestion multiPartQuestion)
        {
            var s = "";
            for (var i = 0; i < multiPartQuestion.NonRepeaters.Count; i++)
            {
                var q = multiPartQuestion.NonRepeaters[i];
                s += GetAnswerStringForDescription(databaseCache, q, q.Answer);
                if (i < multiPartQuestion.NonRepeaters.Count - 1)
                {
                    s += " ";
                    s += BlackSmallSquare;
                    s += " ";
                }
            }
            return s;
        }

        /// <summary>
        /// Overload that reads each repeater's own Answer rather than a repeater instance's values,
        /// joined with the same separator.
        /// </summary>
        public string GetRepeaterInstanceDescription(IDatabaseCache databaseCache, SurveyQuestion multiPartQuestion)
        {
            var s = "";
            for (var i = 0; i < multiPartQuestion.Repeaters.Count; i++)
            {
                var q = multiPartQuestion.Repeaters[i];
                s += GetAnswerStringForDescription(databaseCache, q, q.Answer);
                if (i < multiPartQuestion.Repeaters.Count - 1)
                {
                    s += " ";
                    s += BlackSmallSquare;
                    s += " ";
                }
            }
            return s;
        }
    }
}
