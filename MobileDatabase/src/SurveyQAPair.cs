/*
 * Ties one survey question to the place where its answer lives: a top-level question, a
 * non-repeater part of a multipart instance, a repeater question in one repeater instance, a
 * navigation entry for a multipart instance, or a navigation entry for a repeater instance. The
 * factory methods are the only way to build a pair, and the index properties they fill decide
 * where Answer, QuestionWasJustAnswered and SetAnswer read or write. SetAnswer calls
 * SetSurveyAnswerTimeStamp, stores the value in that place and then raises AnswerChangedCallback.
 */
using ralteVan.UxSurveys;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MobileDatabase
{
    public class SurveyQAPair
    {
        public UxSurvey UxSurvey { get; private set; }
        public SurveyQuestion Question { get; private set; }
        public MultiPartInstance MultiPartInstance { get; private set; }
        public bool IsNewMultiPartInstance { get; private set; }
        public bool IsForRepeaterNavigation { get; private set; }
        public int? NonRepeaterIndex { get; private set; }
        public int? RepeaterInstanceIndex { get; private set; }
        public int? RepeaterQuestionIndex { get; private set; }

        /// <summary>
        /// Private so that the factories, which check the question type and set the matching
        /// indexes, are the only way in.
        /// </summary>
        private SurveyQAPair(UxSurvey uxSurvey, SurveyQuestion question)
        {
            this.UxSurvey = uxSurvey;
            this.Question = question;
        }

        /// <summary>
        /// Returns if the question or multipart question is answered.
        /// </summary>
        public bool IsAnswered
        {
            get
            {
                // With no multipart instance the pair is top-level, and the question's own flag
                // decides.
                if(this.MultiPartInstance == null)
                {
                    return this.Question.QuestionWasAnswered;
                }
                else if(RepeaterInstanceIndex != null && RepeaterInstanceIndex.Value >= 0)
                {
                    // Matches on InstanceNumber, which is one more than the index, so index 0
                    // checks instances numbered 1; if none match, All returns true.
                    return this.MultiPartInstance.RepeaterInstances.Where( x => x.InstanceNumber == RepeaterInstanceIndex.Value + 1).All(ri => ri.IsAnswered());
                }
                else
                {
                    // Non-repeater part pairs, navigation pairs and a negative repeater index all
                    // judge the whole multipart instance.
                    return this.MultiPartInstance.IsAnswered();
                }
            }
        }

        public bool IsYesNoOrChoiceQuestion
        {
            get { return this.Question.SurveyQuestionType == QuestionType.YesNoQuestion || this.Question.SurveyQuestionType == QuestionType.ChoiceQuestion; }
        }

        #region Factory methods
        public static SurveyQAPair ForTopLevelQuestion(UxSurvey uxSurvey, SurveyQuestion question)
        {
            // Multipart questions are refused here with a plain Exception; only
            // ForNavigationToMultiPartInstance accepts them.
            if (question.SurveyQuestionType == QuestionType.MultiPartQuestion) throw new Exception();
            return new SurveyQAPair(uxSurvey, question);
        }
        public static SurveyQAPair ForNonRepeaterQuestionInMultiPartInstance(UxSurvey uxSurvey, SurveyQuestion question, MultiPartInstance multiPartInstance, int nonRepeaterIndex)
        {
            if (question.SurveyQuestionType == QuestionType.MultiPartQuestion) throw new Exception();
            return new SurveyQAPair(uxSurvey, question)
            {
                MultiPartInstance = multiPartInstance,
                NonRepeaterIndex = nonRepeaterIndex,
            };
        }

        public static SurveyQAPair ForRepeaterQuestionInMultiPartInstance(UxSurvey uxSurvey, SurveyQuestion question, MultiPartInstance multiPartInstance, int repeaterQuestionIndex, int repeaterInstanceIndex)
        {
            if (question.SurveyQuestionType == QuestionType.MultiPartQuestion) throw new Exception();
            return new SurveyQAPair(uxSurvey, question)
            {
                MultiPartInstance = multiPartInstance,
                RepeaterInstanceIndex = repeaterInstanceIndex,
                RepeaterQuestionIndex = repeaterQuestionIndex
            };
        }

        public static SurveyQAPair ForNavigationToMultiPartInstance(UxSurvey uxSurvey, SurveyQuestion question, MultiPartInstance multiPartInstance, bool isNewMultiPartInstance)
        {
            if (question.SurveyQuestionType != QuestionType.MultiPartQuestion) throw new Exception();
            // A new instance is appended to the question's list here, so calling this twice with
            // the same new instance adds it twice.
            if (isNewMultiPartInstance) question.MultiPartInstances.Add(multiPartInstance);
            return new SurveyQAPair(uxSurvey, question)
            {
                MultiPartInstance = multiPartInstance,
                IsNewMultiPartInstance = isNewMultiPartInstance,
                IsForRepeaterNavigation = false
            };
        }

        public static SurveyQAPair ForRepeaters(UxSurvey uxSurvey, MultiPartInstance multiPartInstance, int repeaterIndex)
        {
            // The synthetic question's text is the one-based instance number, so index 2 shows "3"
            // and a negative index shows an empty string.
            return new SurveyQAPair(uxSurvey, new SurveyQuestion() { SurveyQuestionText = (repeaterIndex >= 0) ? (repeaterIndex + 1).ToString() : "" })
            {
                MultiPartInstance = multiPartInstance,
                IsForRepeaterNavigation = true,
                RepeaterInstanceIndex = repeaterIndex
            };
        }
        #endregion

        public static IEnumerable<SurveyQAPair> GetSurveyQAPairsForRepeaterInstance(UxSurvey uxSurvey, SurveyQuestion multiPartSurveyQuestion, MultiPartInstance currentMultiPartInstance, int repeaterInstanceIndex)
        {
            // Yields the navigation entry first, then one pair per repeater question in list
            // order, all for the same instance; the sequence is lazy, so pairs are made only as it
            // is enumerated.
            yield return ForRepeaters(uxSurvey, currentMultiPartInstance, repeaterInstanceIndex);
            for(var repeaterQuestionIndex=0; repeaterQuestionIndex < multiPartSurveyQuestion.Repeaters.Count; repeaterQuestionIndex++)
                yield return ForRepeaterQuestionInMultiPartInstance(uxSurvey, multiPartSurveyQuestion.Repeaters[repeaterQuestionIndex], currentMultiPartInstance,  repeaterQuestionIndex, repeaterInstanceIndex);
        }

        /// <summary>
        /// Raised by SetAnswer with this pair after each stored answer.
        /// </summary>
        public event Action<SurveyQAPair> AnswerChangedCallback;

        public object Answer
        {
            get
            {
                // Multipart pairs hold no single answer, and repeater answers are taken by list
                // position in RepeaterInstances; a ForRepeaters pair has no question index, so it
                // falls through to the synthetic question's own Answer.
                if (Question.SurveyQuestionType == QuestionType.MultiPartQuestion) return null;
                else if (NonRepeaterIndex != null) return MultiPartInstance.GetNonRepeaterAnswer(NonRepeaterIndex.Value);
                else if (RepeaterInstanceIndex != null && RepeaterQuestionIndex != null) return MultiPartInstance.RepeaterInstances[RepeaterInstanceIndex.Value].GetRepeaterAnswer(RepeaterQuestionIndex.Value);
                else return Question.Answer;
            }
        }

        public bool QuestionWasJustAnswered
        {
            get
            {
                // For a navigation pair, this asks the instance whether any non-repeater part was
                // just answered.
                if (Question.SurveyQuestionType == QuestionType.MultiPartQuestion) return MultiPartInstance.GetNonRepeaterAnyQuestionWasJustAnswered();
                else if (NonRepeaterIndex != null) return MultiPartInstance.GetNonRepeaterQuestionWasJustAnswered(NonRepeaterIndex.Value);
                else if (RepeaterInstanceIndex != null && RepeaterQuestionIndex != null) return MultiPartInstance.RepeaterInstances[RepeaterInstanceIndex.Value].GetRepeaterQuestionWasJustAnswered(RepeaterQuestionIndex.Value);
                else return Question.QuestionWasJustAnswered;
            }
        }

        public void SetAnswer(object value, bool questionWasJustAnswered)
        {
            // Passed as false to both instance update calls.
            bool updateSiblings = false;
            if (Question.SurveyQuestionType == QuestionType.MultiPartQuestion) throw new Exception("Wrong question type encountered");
            // The flag is set on the part's own question even when the value goes into a multipart
            // instance, and it is set before the value is stored.
            Question.QuestionWasAnswered = true;
            UxSurvey.SetSurveyAnswerTimeStamp();
            // The repeater branch reads RepeaterQuestionIndex.Value, so it expects a pair from
            // ForRepeaterQuestionInMultiPartInstance, and it picks the repeater instance by list
            // position.
            if (NonRepeaterIndex != null) MultiPartInstance.UpdateNonRepeaterAnswer(NonRepeaterIndex.Value, value, questionWasJustAnswered, updateSiblings);
            else if (RepeaterInstanceIndex != null) MultiPartInstance.RepeaterInstances[RepeaterInstanceIndex.Value].UpdateRepeaterAnswer(RepeaterQuestionIndex.Value, value, questionWasJustAnswered, updateSiblings);
            else
            {
                // Top-level questions keep the value and the just-answered flag on the question
                // itself.
                Question.Answer = value;
                Question.QuestionWasJustAnswered = questionWasJustAnswered;
            }

            // Raised last, so handlers reading Answer see the new value.
            if(AnswerChangedCallback != null)
            {
                AnswerChangedCallback(this);
            }
        }

    }
}
