/*
 * Holds one user's answers to a survey along with the scoring outcome, as a plain set of settable
 * properties. The parameterless constructor starts an unscored record with sentinel scores and the
 * current time. The full constructor copies every argument as given, with no check that Score,
 * MaxPossibleScore and WasScored agree.
 */
using System;
using sollevik;

namespace MobileDatabase
{
    /// <summary>
    /// Record of what the user answered to the survey.  There's one of these
    /// recorded for every survey, even if they weren't scored, or there's no
    /// PossibleScore, etc.
    /// </summary>
    public class MobileUxSurveyResults
    {
        public UxSurveyInstance UxSurveyInstance { get; set; }
        public UxSurveyAnswer[] UxSurveyAnswers { get; set; }
        public Int32 TicketNumber { get; set; }
        public Int32 CusNid { get; set; }
        public Int32 UxSurveyNid { get; set; }
        public String ResultsAsString { get; set; }
        public Int32 Score { get; set; }
        public Int32 MaxPossibleScore { get; set; }
        public Int32 ScoredByEmpNid { get; set; }
        public DateTime ScoreTime { get; set; }
        public Boolean WasScored { get; set; } 

        public MobileUxSurveyResults()
        {
            // -9999 in Score and MaxPossibleScore marks values not yet set; WasScored stays false
            // until a caller changes it.
            Score = -9999;
            MaxPossibleScore = -9999;
            WasScored = false;
            ScoredByEmpNid = 0;
            // DateTime.Now is local time, so a default ScoreTime records when this object was
            // built, not when scoring happened.
            ScoreTime = DateTime.Now;
        }

        public MobileUxSurveyResults(Int32 TicketNumber, Int32 CusNid, Int32 UxSurveyNid, UxSurveyInstance UxSurveyInstance, 
            UxSurveyAnswer[] UxSurveyAnswers, String ResultsAsString, Int32 Score, Int32 MaxPossibleScore, 
            Int32 ScoredByEmpNid, DateTime ScoreTime, Boolean WasScored)
        {
            this.TicketNumber = TicketNumber;
            this.CusNid = CusNid;
            this.UxSurveyNid = UxSurveyNid;
            this.UxSurveyInstance = UxSurveyInstance;
            this.UxSurveyAnswers = UxSurveyAnswers;
            this.ResultsAsString = ResultsAsString;
            this.Score = Score;
            this.MaxPossibleScore = MaxPossibleScore;
            this.ScoredByEmpNid = ScoredByEmpNid;

            this.ScoreTime = ScoreTime;
            this.WasScored = WasScored;
        }
    }
}
