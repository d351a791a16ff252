/*
 * Models the in-memory state of a survey being filled in. Each SurveyQuestion carries its answer,
 * type, scoring and flags, and may depend on an earlier question's answer through
 * SurveyConditionalBasis. Multi-part questions hold MultiPartInstance objects; each stores one
 * answer per non-repeating sub-question and a list of RepeaterInstance objects that store one
 * answer per repeating sub-question. Both keep their answers in SurveyAnswerAndFlags entries
 * addressed by position, so callers must add answers in the same order they later read and update
 * them. Completeness rolls upward from RepeaterInstance.IsAnswered to MultiPartInstance.IsAnswered
 * to SurveyQuestion.CanBeSaved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MobileDatabase.Download;

namespace ralteVan.UxSurveys
{
    /// <summary>
    /// Class used to store the state of a single question in a survey.
    /// </summary>
    public class SurveyQuestion
    {
        // Members specific to User Instructions rendering.
        public bool QuestionWasJustAnswered { get; set; }
        public bool QuestionWasJustVerified { get; set; }
        public int  SurveyQuestionNumber { get; set; }

        public string SurveyQuestionText { get; set; }
        public bool HasImage { get; set; }

        // Members that are repeating WorkEdit-specific.
        public string NonRepeaterPluralName { get; set; } // The name used when plural, e.g. Fire Extinguishers
        public string NonRepeaterSingularName { get; set; } // The name used when singular, e.g. Fire Extinguisher
        public string RepeaterPluralName { get; set; } // The name used when plural, e.g. Hydro Houses
        public string RepeaterSingularName { get; set; } // The name used when singular, e.g. Hydro House
        public string RecordQuestionTableName { get; set; }
        public object Answer { get; set; }
        public SurveyConditionalBasis ConditionalBasis { get; set; }
        public bool QuestionWasAnswered { get; set; }
        public bool IsBlind { get; set; }

        public int MaxScore { get; set; }
        public int Score { get; set; }
        public bool QuestionWasSkipped { get; set; }
        public bool IsRequired { get; set; }

        /// <summary>
        /// These lists are public fields initialised empty, so a new question never exposes null
        /// lists.
        /// </summary>
        public List<string> SurveyQuestionChoices = new List<string>();
        public List<MultiPartInstance> MultiPartInstances = new List<MultiPartInstance>();

        public List<SurveyQuestion> NonRepeaters = new List<SurveyQuestion>();
        public List<SurveyQuestion> Repeaters = new List<SurveyQuestion>();
        public QuestionType SurveyQuestionType { get; set; }

        /// <summary>
        /// Decides whether this question allows the survey to be saved; it takes the full question
        /// list so the conditional basis can be looked up by number. An optional question always
        /// passes. A required one passes when its condition is not met; otherwise a multi-part
        /// question needs every instance answered, and any other type needs QuestionWasAnswered
        /// set.
        /// </summary>
        public bool CanBeSaved(List<SurveyQuestion> surveyQuestions)
        {
            if (!IsRequired)
            {
                return true;
            }

            if (ConditionalBasis != null)
            {
                // First throws if no question in the list has the basis number, so the list passed
                // in must contain the basis question.
                SurveyQuestion q1 = surveyQuestions.First(x => x.SurveyQuestionNumber == ConditionalBasis.BasisQuestionNumber);
                // An unanswered basis question means the condition cannot be met yet, so the
                // requirement does not apply.
                if (q1.Answer == null)
                {
                    return true;
                }
                if (q1.SurveyQuestionType == QuestionType.YesNoQuestion)
                {
                    // Yes/no answers are stored as bool and turned into the text Yes or No before
                    // comparing with RequiredResponse. For example, a basis answered false with
                    // RequiredResponse Yes gives No, which differs, so this question is not
                    // enforced.
                    string q1Answer = (bool)q1.Answer ? "Yes" : "No";
                    if (!q1Answer.Equals(ConditionalBasis.RequiredResponse))
                    {
                        return true;
                    }
                }
                else if (q1.SurveyQuestionType == ralteVan.UxSurveys.QuestionType.ChoiceQuestion)
                {
                    // A choice answer is an index into SurveyQuestionChoices, and the text at that
                    // index is what gets compared with RequiredResponse.
                    int index = (int)q1.Answer;
                    string choiceValue = q1.SurveyQuestionChoices[index];
                    if (!choiceValue.Equals(ConditionalBasis.RequiredResponse))
                    {
                        return true;
                    }
                }
                else
                {
                    // Every other basis type must hold its answer as a string for this cast and
                    // comparison.
                    string q1Answer = (string)q1.Answer;
                    if (!q1Answer.Equals(ConditionalBasis.RequiredResponse))
                    {
                        return true;
                    }
                }
            }
            
            // Multi-part questions are judged only by their instances, not by QuestionWasAnswered.
            // With no instances at all, All returns true.
            if (SurveyQuestionType == ralteVan.UxSurveys.QuestionType.MultiPartQuestion)
            {
                return MultiPartInstances.All(mpi => mpi.IsAnswered());
            }

            if (!QuestionWasAnswered)
            {
                return false;
            }

            return true;
        }

        public UxField UxField { get; set; }
    }

    /// <summary>
    /// Ties a question to the question numbered BasisQuestionNumber. CanBeSaved enforces the
    /// dependent question as required only when the basis answer, rendered as text, equals
    /// RequiredResponse.
    /// </summary>
    public class SurveyConditionalBasis
    {
        public int BasisQuestionNumber { get; set; }
        public string RequiredResponse { get; set; }
    }

    /// <summary>
    /// One occurrence of a repeating group inside a multi-part instance, holding a positional list
    /// of answers with one entry per repeating question.
    /// </summary>
    public class RepeaterInstance
    {
        public bool MarkedForDelete { get; set; }

        public int InstanceNumber{ get; set; }
        List<SurveyAnswerAndFlags> AllRepeaterAnswers; // one SurveyAnswerAndFlag per question on a repeater
        public string Description { get; set; } // as default, filled with "No description set"

        public RepeaterInstance()
        {
            MarkedForDelete = false;
            InstanceNumber = -1;
            Description = "No description set";
            AllRepeaterAnswers = new List<SurveyAnswerAndFlags>();
        }

        /// <summary>
        /// Appends the answer at the next position, marking it answered exactly when it is
        /// non-null.
        /// </summary>
        public void AddRepeaterAnswer(object Answer, bool QuestionWasJustAnswered, bool QuestionWasJustVerified)
        {
            bool QuestionWasAnswered = Answer != null;
            AllRepeaterAnswers.Add(new SurveyAnswerAndFlags(Answer, QuestionWasAnswered ,QuestionWasJustAnswered, QuestionWasJustVerified));
        }

        /// <summary>
        /// Replaces the whole entry and recomputes QuestionWasAnswered from the new answer. An
        /// index at or past the count is ignored rather than added.
        /// </summary>
        public void UpdateRepeaterAnswer(int index, object Answer, bool QuestionWasJustAnswered, bool QuestionWasJustVerified)
        {
            bool QuestionWasAnswered = Answer != null;
            if (index < AllRepeaterAnswers.Count)
            {
                AllRepeaterAnswers[index] = new SurveyAnswerAndFlags(Answer, QuestionWasAnswered, QuestionWasJustAnswered, QuestionWasJustVerified);
            }
        }

        public bool GetRepeaterAnyQuestionWasAnswered()
        {
            return AllRepeaterAnswers.Any(x => x.QuestionWasAnswered);
        }

        /// <summary>
        /// Unlike the update and get-answer methods, the flag accessors index the list directly
        /// without a range check, so a bad index throws.
        /// </summary>
        public void SetRepeaterQuestionWasJustAnswered(int index, bool QuestionWasJustAnswered)
        {
            AllRepeaterAnswers[index].QuestionWasJustAnswered = QuestionWasJustAnswered;
        }

        public bool GetRepeaterQuestionWasJustAnswered(int index)
        {
            return AllRepeaterAnswers[index].QuestionWasJustAnswered;
        }

        public bool GetRepeaterAnyQuestionWasJustAnswered()
        {
            return AllRepeaterAnswers.Any(x => x.QuestionWasJustAnswered);
        }

        public void SetRepeaterQuestionWasJustVerified(int index, bool QuestionWasJustVerified)
        {
            AllRepeaterAnswers[index].QuestionWasJustVerified = QuestionWasJustVerified;
        }

        public bool GetRepeaterQuestionWasJustVerified(int index)
        {
            return AllRepeaterAnswers[index].QuestionWasJustVerified;
        }

        public bool GetRepeaterAnyQuestionWasJustVerified()
        {
            return AllRepeaterAnswers.Any(x => x.QuestionWasJustVerified);
        }

        /// <summary>
        /// Returns null both for an out-of-range index and for a stored null answer, so callers
        /// cannot tell the two cases apart from the result.
        /// </summary>
        public object GetRepeaterAnswer(int index)
        {
            if (index < AllRepeaterAnswers.Count)
            {
                return AllRepeaterAnswers[index].Answer;
            }
            return null;
        }

        /// <summary>
        /// Complete when every stored answer is non-null; an instance with no answers counts as
        /// complete.
        /// </summary>
        public bool IsAnswered()
        {
            foreach (SurveyAnswerAndFlags a in AllRepeaterAnswers)
            {
                if (a.Answer == null)
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Answer and QuestionWasAnswered can be set only at construction, so changing an answer means
    /// replacing the entry. The just-answered and just-verified flags can be toggled in place.
    /// </summary>
    class SurveyAnswerAndFlags
    {
        public object Answer { get; private set; }
        public bool QuestionWasAnswered { get; private set;}
        public bool QuestionWasJustAnswered { get; set; }
        public bool QuestionWasJustVerified { get; set; }

        public SurveyAnswerAndFlags(Object Answer, bool QuestionWasAnswered, bool QuestionWasJustAnswered, bool QuestionWasJustVerified)
        {
            this.Answer = Answer;
            this.QuestionWasAnswered = QuestionWasAnswered;
            this.QuestionWasJustAnswered = QuestionWasJustAnswered;
            this.QuestionWasJustVerified = QuestionWasJustVerified;
        }
    }

    /// <summary>
    /// One filled-in occurrence of a multi-part question: positional answers to its non-repeating
    /// sub-questions plus any number of repeater instances.
    /// </summary>
    public class MultiPartInstance
    {
        public int Score { get; set; }
        public bool MarkedForDelete { get; set; }

        public int InstanceNumber { get; set; }
        List<SurveyAnswerAndFlags> AllNonRepeaterAnswers; // one SurveyAnswerAndFlag per question on the non-repeater part of the multipart question
        /// <summary>
        /// Public field, so callers add and remove repeater instances on the list directly.
        /// </summary>
        public List<RepeaterInstance> RepeaterInstances; // Each instance is a surveyAnswerFlags set, so the index represents the instance number
        public string Description { get; set; } // A way to present the instance to the user, may just show each non repeating answer as: "dogs=3, cats=5" or use PopulaterText

        public MultiPartInstance()
        {
            AllNonRepeaterAnswers = new List<SurveyAnswerAndFlags>();
            RepeaterInstances = new List<RepeaterInstance>();
            MarkedForDelete = false;
            Description = "No description set";
            InstanceNumber = -1;
        }

        /// <summary>
        /// Follows the same positional rules as RepeaterInstance: add answers in question order,
        /// and a non-null answer counts as answered.
        /// </summary>
        public void AddNonRepeaterAnswer(object Answer, bool QuestionWasJustAnswered, bool QuestionWasJustVerified)
        {
            bool QuestionWasAnswered = Answer != null;
            AllNonRepeaterAnswers.Add(new SurveyAnswerAndFlags(Answer, QuestionWasAnswered, QuestionWasJustAnswered, QuestionWasJustVerified));
        }

        /// <summary>
        /// Out-of-range indexes are silently ignored here, while the flag setters and getters below
        /// throw on them.
        /// </summary>
        public void UpdateNonRepeaterAnswer(int index, object Answer, bool QuestionWasJustAnswered, bool QuestionWasJustVerified)
        {
            bool QuestionWasAnswered = Answer != null;
            if (index < AllNonRepeaterAnswers.Count)
            {
                AllNonRepeaterAnswers[index] = new SurveyAnswerAndFlags(Answer, QuestionWasAnswered, QuestionWasJustAnswered, QuestionWasJustVerified);
            }
        }

        public bool GetNonRepeaterAnyQuestionWasAnswered()
        {
            return AllNonRepeaterAnswers.Any(x => x.QuestionWasAnswered);
        }

        public void SetNonRepeaterQuestionWasJustAnswered(int index, bool QuestionWasJustAnswered)
        {
            AllNonRepeaterAnswers[index].QuestionWasJustAnswered = QuestionWasJustAnswered;
        }

        public bool GetNonRepeaterQuestionWasJustAnswered(int index)
        {
            return AllNonRepeaterAnswers[index].QuestionWasJustAnswered;
        }

        public bool GetNonRepeaterAnyQuestionWasJustAnswered()
        {
            return AllNonRepeaterAnswers.Any(x => x.QuestionWasJustAnswered);
        }

        public void SetNonRepeaterQuestionWasJustVerified(int index, bool QuestionWasJustVerified)
        {
            AllNonRepeaterAnswers[index].QuestionWasJustVerified = QuestionWasJustVerified;
        }

        public bool GetNonRepeaterQuestionWasJustVerified(int index)
        {
            return AllNonRepeaterAnswers[index].QuestionWasJustVerified;
        }

        public bool GetNonRepeaterAnyQuestionWasJustVerified()
        {
            return AllNonRepeaterAnswers.Any(x => x.QuestionWasJustVerified);
        }

        /// <summary>
        /// Gives null both past the end and for a stored null answer.
        /// </summary>
        public object GetNonRepeaterAnswer(int index)
        {
            if (index < AllNonRepeaterAnswers.Count)
            {
                return AllNonRepeaterAnswers[index].Answer;
            }
            return null;
        }

        // Interface to allow us to read the repeater instance(s) for this multipart instance.
        public RepeaterInstance GetRepeaterInstance(int index)
        {
            // An index at or past the count returns null instead of throwing.
            if (index < RepeaterInstances.Count)
            {
                return RepeaterInstances[index];
            }
            return null;
        }

        public int NumberOfRepeaterInstances { get { return RepeaterInstances.Count; } }

        /// <summary>
        /// Requires every non-repeating answer to be non-null and every repeater instance to be
        /// complete. For example, two answers set but one repeater holding a null answer gives
        /// false. An instance with nothing added counts as answered.
        /// </summary>
        public bool IsAnswered()
        {
            foreach (SurveyAnswerAndFlags a in AllNonRepeaterAnswers)
            {
                if (a.Answer == null)
                {
                    return false;
                }
            }
            foreach (RepeaterInstance r in RepeaterInstances)
            {
                if (!r.IsAnswered())
                {
                    return false;
                }
            }
            return true;
        }
    }
}
