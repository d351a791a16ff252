/*
 * Keeps WBTG survey entries, one per customer and menu when added through
 * AddOrReplaceWBTGSurveyEntry. Deleting all of a customer's entries journals "@R!!cusNid" only
 * when the customer had any.
 */
using System.Linq;
using System.Collections.Generic;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    private List<WBTGSurveyEntry> _RecordedWBTGSurveys = new List<WBTGSurveyEntry>();
    public IEnumerable<WBTGSurveyEntry> RecordedWBTGSurveys { get { return _RecordedWBTGSurveys; } }

    public int NbrWBTGSurveyEntries { get { return _RecordedWBTGSurveys.Count; } }
    public WBTGSurveyEntry GetWBTGSurveyEntryByIndex(int index)
    {
      // Throws for an index out of range, as the list indexer does.
      return _RecordedWBTGSurveys[index];
    }
    public IEnumerable<WBTGSurveyEntry> GetWBTGSurveyEntriesForCustomer(int cusNid)
    {
      foreach (var e in _RecordedWBTGSurveys)
      {
        if (e.CusNid == cusNid)
        {
          yield return e;
        }
      }
    }
    public int GetNumberOfWBTGSurveyEntriesForCustomer(int cusNid)
    {
      var totalCount = 0;
      foreach (var e in _RecordedWBTGSurveys)
      {
        if (e.CusNid == cusNid)
        {
          ++totalCount;
        }
      }
      return totalCount;
    }
    public void DeleteAllWBTGSurveyEntriesForCustomer(int cusNid)
    {
      if (GetNumberOfWBTGSurveyEntriesForCustomer(cusNid) > 0)
      {
        // The match goes through a static field read by a static predicate, so the value is shared
        // by all uploads.
        cusNidToBeDeleted = cusNid;
        _RecordedWBTGSurveys.RemoveAll(CustomerMatchesCusNidToBeDeleted);
        AppendAndBackupWBTGSurveyRemoval(cusNid);
      }
    }
    static int cusNidToBeDeleted = -1;
    private static bool CustomerMatchesCusNidToBeDeleted(WBTGSurveyEntry tlse)
    {
      return (tlse.CusNid == cusNidToBeDeleted);
    }

    public void AddOrReplaceWBTGSurveyEntry(WBTGSurveyEntry entry)
    {
      var existingEntry = RecordedWBTGSurveys.FirstOrDefault(x => (x.CusNid == entry.CusNid) && (x.MenuNid == entry.MenuNid));
      if (existingEntry != null)
        RemoveWBTGSurvey(existingEntry);
      AddWBTGSurveyEntry(entry);
    }

    private void RemoveWBTGSurvey(WBTGSurveyEntry entry)
    {
      // Rebuilds the list without the matching customer and menu pair.
      _RecordedWBTGSurveys = RecordedWBTGSurveys.Where(x => !((x.CusNid == entry.CusNid) && (x.MenuNid == entry.MenuNid))).ToList();
    }

    public void AddWBTGSurveyEntry(WBTGSurveyEntry entry)
    {
      AppendAndBackupWBTGSurveyEntry(entry);
      _RecordedWBTGSurveys.Add(entry);
    }
    /// <summary>
    /// Replays removal lines for the loader, dropping every entry of the customer.
    /// </summary>
    private void RemoveWBTGSurveyCore(int cusNid)
    {
      var newList = new List<WBTGSurveyEntry>(_RecordedWBTGSurveys.Count - 1);
      foreach (var tlse in _RecordedWBTGSurveys)
      {
        if (tlse.CusNid != cusNid)
        {
          newList.Add(tlse);
        }
      }
      _RecordedWBTGSurveys = newList;
    }
  }
}
