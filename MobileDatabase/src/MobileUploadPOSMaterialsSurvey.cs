/*
 * Keeps at most one POS survey per customer when changed through AddPOSSurvey. That method removes
 * the old survey and journals "@w!!cusNid" before the new "@w" line. The loader replays those
 * removals through RemovePOSSurveyCore.
 */
using System.Collections.Generic;
using System.Linq;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    private List<POSSurvey> _RecordedPOSSurveys = new List<POSSurvey>();

    public IEnumerable<POSSurvey> RecordedPOSSurveys { get { return _RecordedPOSSurveys; } }
    public int NbrPOSSurveys { get { return _RecordedPOSSurveys.Count; } }

    public POSSurvey GetPOSSurveyForCustomer(int cusNid)
    {
      return _RecordedPOSSurveys.FirstOrDefault(pos => pos.CusNid == cusNid);
    }

    /// <summary>
    /// A removal is journaled only when the customer had a survey.
    /// </summary>
    public void CancelPOSSurveyForCustomer(int cusNid)
    {
      if (GetPOSSurveyForCustomer(cusNid) != null)
      {
        var arrayNum = -1;
        for (int i = 0; i < _RecordedPOSSurveys.Count; i++)
        {
          var req = _RecordedPOSSurveys[i];
          if (req.CusNid == cusNid)
          {
            arrayNum = i;
            break;
          }
        }
        if (arrayNum != -1)
        {
          _RecordedPOSSurveys.RemoveAt(arrayNum);
        }
        AppendAndBackupPOSSurveyRemoval(cusNid);
      }        
    }

    public void AddPOSSurvey(POSSurvey posSurvey)
    {
      if (GetPOSSurveyForCustomer(posSurvey.CusNid) != null)
      {
        var arrayNum = -1;
        for (int i = 0; i < _RecordedPOSSurveys.Count; i++)
        {
          var req = _RecordedPOSSurveys[i];
          if (posSurvey.CusNid == req.CusNid)
          {
            arrayNum = i;
            break;
          }
        }
        if (arrayNum != -1)
        {
          _RecordedPOSSurveys.RemoveAt(arrayNum);
          // The removal line is written only when an earlier survey was actually dropped, so
          // replay removes it before adding the new one.
          AppendAndBackupPOSSurveyRemoval(posSurvey.CusNid);
        }
      }
      AppendAndBackupPOSSurvey(posSurvey);
      _RecordedPOSSurveys.Add(posSurvey);
    }
    /// <summary>
    /// Drops every survey of the customer by building a filtered list.
    /// </summary>
    private void RemovePOSSurveyCore(int cusNid)
    {
      var newSampleRequests = new List<POSSurvey>(_RecordedPOSSurveys.Count - 1);
      foreach (var request in _RecordedPOSSurveys)
      {
        if (request.CusNid != cusNid)
        {
          newSampleRequests.Add(request);
        }
      }
      _RecordedPOSSurveys = newSampleRequests;
    }
  }
}
