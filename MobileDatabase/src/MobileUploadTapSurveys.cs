/*
 * Keeps tap location survey entries and, for each customer, the time of the first recorded change.
 * That time is set once, from the first added entry's EntryTime or from the clock when a removal
 * comes first, and later adds and removals keep it. A removal drops all of a customer's entries
 * and is journaled as "@r!!cusNid".
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    private List<TapLocSurveyEntry> _RecordedTapSurveys = new List<TapLocSurveyEntry>();
    private readonly Dictionary<int, DateTime> _tapSurveysUpdateTimesByCusNid = new Dictionary<int, DateTime>();

    public IEnumerable<TapLocSurveyEntry> RecordedTapSurveys { get { return _RecordedTapSurveys; } }
    public IEnumerable<int> CusNidsWithTapSurveyUpdates { get { return _tapSurveysUpdateTimesByCusNid.Keys; } }

    public int NbrTapSurveyEntries { get { return _RecordedTapSurveys.Count; } }
    public int NbrTapSurveyCustomersChanged { get { return _tapSurveysUpdateTimesByCusNid.Count; } }

    public IEnumerable<TapLocSurveyEntry> GetTapSurveyEntriesForCustomer(int cusNid)
    {
      // The result is lazy and sees the list as it is when enumerated.
      return _RecordedTapSurveys.Where(e => e.CusNid == cusNid);
    }
    public int GetNumberOfTapSurveyEntriesForCustomer(int cusNid)
    {
      return _RecordedTapSurveys.Count(e => e.CusNid == cusNid);
    }
    public bool HasUpdatedTapSurveysForCustomer(int cusNid)
    {
      return _tapSurveysUpdateTimesByCusNid.ContainsKey(cusNid);
    }
    public DateTime? GetEarliestTapSurveyUpdateTimeForCustomer(int cusNid)
    {
      return (HasUpdatedTapSurveysForCustomer(cusNid) ? _tapSurveysUpdateTimesByCusNid[cusNid] : (DateTime?)null);
    }
    public void DeleteAllTapSurveyEntriesForCustomer(int cusNid)
    {
      RemoveTapSurveyCore(cusNid);
      AppendAndBackupTapSurveyRemoval(cusNid);
    }
    private void RemoveTapSurveyCore(int cusNid)
    {
      Predicate<TapLocSurveyEntry> p = (tlse => (tlse.CusNid == cusNid));
      _RecordedTapSurveys.RemoveAll(p);

      // The marker stays even when no entries are left, which is why saving writes a removal line
      // for such customers.
      if (!HasUpdatedTapSurveysForCustomer(cusNid))
        _tapSurveysUpdateTimesByCusNid[cusNid] = DateTime.Now;
    }

    public void AddTapSurveyEntry(TapLocSurveyEntry entry)
    {
      AppendAndBackupTapSurveyEntry(entry);
      AddTapSurveyEntryCore(entry);
    }
    private void AddTapSurveyEntryCore(TapLocSurveyEntry entry)
    {
      _RecordedTapSurveys.Add(entry);
      if (!HasUpdatedTapSurveysForCustomer(entry.CusNid))
        _tapSurveysUpdateTimesByCusNid[entry.CusNid] = entry.EntryTime;
    }
  }
}
