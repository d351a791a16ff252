/*
 * Keeps surveys keyed by TicketNumber, replacing in place on a repeat, and journals each add as
 * "@c" before storing it. The per-customer count and the lazy per-customer sequence scan the whole
 * list.
 */
using System.Collections.Generic;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    private System.Collections.Generic.List<MobileSurvey> _RecordedSurveys = new System.Collections.Generic.List<MobileSurvey>();

    public IEnumerable<MobileSurvey> RecordedSurveys { get { return _RecordedSurveys; } }
    public int NbrRecordedSurveys { get { return _RecordedSurveys.Count; } }

    public void AddOrReplaceMobileSurvey(MobileSurvey MobileSurvey)
    {
      AppendAndBackupMobileSurvey(MobileSurvey);
      AddOrReplaceMobileSurveyCore(MobileSurvey);
    }
    private void AddOrReplaceMobileSurveyCore(MobileSurvey MobileSurvey)
    {
      for (int i = 0; i < _RecordedSurveys.Count; i++)
      {
        if (_RecordedSurveys[i].TicketNumber == MobileSurvey.TicketNumber)
        {
          _RecordedSurveys[i] = MobileSurvey;
          return;
        }
      }
      _RecordedSurveys.Add(MobileSurvey);
    }
    public int GetNumberOfSurveysForCustomer(int cusNid)
    {
      var totalCount = 0;
      foreach (var s in _RecordedSurveys)
      {
        if (s.CusNid == cusNid)
        {
          ++totalCount;
        }
      }
      return totalCount;
    }
    public IEnumerable<MobileSurvey> GetSurveysForCustomer(int cusNid)
    {
      foreach (var s in _RecordedSurveys)
      {
        if (s.CusNid == cusNid)
        {
          yield return s;
        }
      }
    }
  }
}
