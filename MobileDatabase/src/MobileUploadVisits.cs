/*
 * Keeps non-service visits keyed by VisitNumber. An empty visit removes the stored one with its
 * number, or is not added when none is stored. Every visit, empty or not, is journaled as "@b"
 * before memory changes, so replay applies the same removal.
 */
using System.Collections.Generic;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    private System.Collections.Generic.List<MobileVisit> _NonServiceVisits = new System.Collections.Generic.List<MobileVisit>();

    public IEnumerable<MobileVisit> NonServiceVisits { get { return _NonServiceVisits; } }
    public int NbrNonServiceVisits { get { return _NonServiceVisits.Count; } }

    /// <summary>
    /// Counts the customer's visits, one per stored visit number.
    /// </summary>
    public int GetNumberOfNonserviceVisitsForCustomer(int cusNid)
    {
      var totalCount = 0;
      foreach (var v in _NonServiceVisits)
      {
        if (v.CusNid == cusNid)
        {
          ++totalCount;
        }
      }
      return totalCount;
    }
    public IEnumerable<MobileVisit> GetNonServiceVisitsForCustomer(int cusNid)
    {
      foreach (var v in _NonServiceVisits)
      {
        if (v.CusNid == cusNid)
        {
          yield return v;
        }
      }
    }

    public void AddOrReplaceNonServiceVisit(MobileVisit NonServiceVisit)
    {
      AppendAndBackupNonServiceVisit(NonServiceVisit);
      AddOrReplaceNonServiceVisitCore(NonServiceVisit);
    }
    private void AddOrReplaceNonServiceVisitCore(MobileVisit NonServiceVisit)
    {
      for (int i = 0; i < _NonServiceVisits.Count; i++)
      {
        if (_NonServiceVisits[i].VisitNumber == NonServiceVisit.VisitNumber)
        {
          if (NonServiceVisit.IsEmpty)
          {
            _NonServiceVisits.RemoveAt(i);
          }
          else
          {
            _NonServiceVisits[i] = NonServiceVisit;
          }
          return;
        }
      }
      if (!NonServiceVisit.IsEmpty)
      {
        _NonServiceVisits.Add(NonServiceVisit);
      }
    }
  }
}
