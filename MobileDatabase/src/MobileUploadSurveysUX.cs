/*
 * Keeps UX survey results, one per customer and survey, replacing in place and journaling "@X".
 * AddOrReplaceMobileUxSurveyResultsIfAnswersAreChanged skips storing when the answers match the
 * recorded ones. It reuses the recorded ticket number when replacing and asks the caller for a new
 * number only for a first result.
 */
using System;
using System.Collections.Generic;
using MobileDatabase.Upload;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    private List<MobileUxSurveyResults> _RecordedUxSurveyResults = new List<MobileUxSurveyResults>();

    public IEnumerable<MobileUxSurveyResults> RecordedUxSurveys { get { return _RecordedUxSurveyResults; } }
    public int NbrRecordedUxSurveys { get { return _RecordedUxSurveyResults.Count; } }

    /// <summary>
    /// Compares answers by position. A different count, a null against a value, or unequal values
    /// make the answers differ; two nulls count as equal. For example, [1, null] against [1, null]
    /// is the same, and against [1, 2] it differs.
    /// </summary>
    private bool HasSameAnswers(MobileUxSurveyResults oldResults, MobileUxSurveyResults newResults)
    {
      if (oldResults.UxSurveyAnswers.Length != newResults.UxSurveyAnswers.Length)
        return false;

      for (int i = 0; i < oldResults.UxSurveyAnswers.Length; i++)
      {
        var oldResultsValue = oldResults.UxSurveyAnswers[i].Value;
        var newResultsValue = newResults.UxSurveyAnswers[i].Value;
        if ( oldResultsValue == null && newResultsValue != null || oldResultsValue != null && newResultsValue == null )
        {
          return false;
        }

        if ( oldResultsValue != null && !oldResultsValue.Equals(newResultsValue) )
        {
          return false;
        }
      }

      return true;
    }

    public void AddOrReplaceMobileUxSurveyResultsIfAnswersAreChanged(MobileUxSurveyResults MobileUxSurveyResults, Func<int> GetNextTicketNumber)
    {
      var mostRecentResults = GetMostRecentUxSurveyResultsForCustomer(MobileUxSurveyResults.UxSurveyNid, MobileUxSurveyResults.CusNid);
      if (mostRecentResults == null || !HasSameAnswers(mostRecentResults, MobileUxSurveyResults))
      {
        if ( mostRecentResults == null )
          MobileUxSurveyResults.TicketNumber = GetNextTicketNumber();
        else
          MobileUxSurveyResults.TicketNumber = mostRecentResults.TicketNumber;

        // The recorded result is replaced, not added, because
        // AddOrReplaceMobileUxSurveyResultsCore matches on the same customer and survey.
        AddOrReplaceMobileUxSurveyResults(MobileUxSurveyResults);
      }
    }
    public void AddOrReplaceMobileUxSurveyResults(MobileUxSurveyResults MobileUxSurveyResults)
    {
      AppendAndBackupMobileUxSurveyResults(MobileUxSurveyResults);
      AddOrReplaceMobileUxSurveyResultsCore(MobileUxSurveyResults);
    }
    private void AddOrReplaceMobileUxSurveyResultsCore(MobileUxSurveyResults MobileUxSurveyResults)
    {
      for (var i = 0; i < _RecordedUxSurveyResults.Count; i++)
      {
        if ((_RecordedUxSurveyResults[i].CusNid == MobileUxSurveyResults.CusNid)
          && (_RecordedUxSurveyResults[i].UxSurveyNid == MobileUxSurveyResults.UxSurveyNid))
        {
          _RecordedUxSurveyResults[i] = MobileUxSurveyResults;
          return;
        }
      }
      _RecordedUxSurveyResults.Add(MobileUxSurveyResults);
    }
    public int GetNumberOfUxSurveysForCustomer(int cusNid)
    {
      var totalCount = 0;
      foreach (var p in _RecordedUxSurveyResults)
      {
        if (p.CusNid == cusNid)
        {
          ++totalCount;
        }
      }
      return totalCount;
    }
    public IEnumerable<MobileUxSurveyResults> GetUxSurveysResultsForCustomer(int cusNid)
    {
      foreach (var p in _RecordedUxSurveyResults)
      {
        if (p.CusNid == cusNid)
        {
          yield return p;
        }
      }
    }
    /// <summary>
    /// Returns the first result for the survey and customer, or null.
    /// </summary>
    public MobileUxSurveyResults GetMostRecentUxSurveyResultsForCustomer(int uxSurveyNid, int cusNid)
    {
      foreach (var survey in this._RecordedUxSurveyResults)
      {
        if ( survey.CusNid == cusNid && survey.UxSurveyNid == uxSurveyNid )
        {
          return survey;
        }
      }
      return null;
    }
  }
}
