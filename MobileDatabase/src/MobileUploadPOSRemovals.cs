/*
 * Keeps POS removals keyed by customer and scheduled removal ID. AddPOSRemoval replaces an
 * existing pair by removing it and journaling "@x!!cusNid|scheduledRemovalID" before the new "@x"
 * line. Cancellation journals only when a match existed. RemovePOSRemovalCore replays those
 * removal lines during loading.
 */
using System.Collections.Generic;
using System.Linq;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    private List<POSRemoval> _RecordedPOSRemovals = new List<POSRemoval>();

    public IEnumerable<POSRemoval> RecordedPOSRemovals { get { return _RecordedPOSRemovals; } }
    public int NbrPOSRemovals { get { return _RecordedPOSRemovals.Count; } }
    
    public int GetNumberOfPOSRemovalsForCustomer(int cusNid)
    {
      var totalCount = 0;
      foreach (var p in _RecordedPOSRemovals)
      {
        if (p.CusNid == cusNid)
        {
          ++totalCount;
        }
      }
      return totalCount;
    }

    public POSRemoval GetPOSRemovalForCustomer(int cusNid, int scheduledRemovalID)
    {
      foreach (var p in _RecordedPOSRemovals)
      {
        if (p.CusNid == cusNid &&
            p.ScheduledRemovalID == scheduledRemovalID)
        {
          return p;
        }
      }
      return null;
    }

    /// <summary>
    /// Returns the customer's removal whose ScheduledRemovalID is 0, or null when there is none.
    /// </summary>
    public POSRemoval GetPOSRemovalForCustomerOrDefault(int cusNid)
    {
      return _RecordedPOSRemovals.Where(posRemoval => posRemoval.CusNid == cusNid).FirstOrDefault(posRemoval => posRemoval.ScheduledRemovalID == 0);
    }

    public void CancelPOSRemovalForCustomer(int cusNid, int scheduledRemovalID)
    {
      if (GetPOSRemovalForCustomer(cusNid, scheduledRemovalID) != null)
      {
        var arrayNum = -1;
        for (int i = 0; i < _RecordedPOSRemovals.Count; i++)
        {
          var posRemoval = _RecordedPOSRemovals[i];
          if (posRemoval.CusNid == cusNid &&
              posRemoval.ScheduledRemovalID == scheduledRemovalID)
          {
            arrayNum = i;
            break;
          }
        }
        if (arrayNum != -1)
        {
          _RecordedPOSRemovals.RemoveAt(arrayNum);
        }
        AppendAndBackupPOSRemoval(cusNid, scheduledRemovalID);
      }
    }

    public void AddPOSRemoval(POSRemoval posRemoval)
    {
      if (GetPOSRemovalForCustomer(posRemoval.CusNid, posRemoval.ScheduledRemovalID) != null)
      {
        var arrayNum = -1;
        for (int i = 0; i < _RecordedPOSRemovals.Count; i++)
        {
          var posRem = _RecordedPOSRemovals[i];
          if (posRemoval.CusNid == posRem.CusNid && 
              posRemoval.ScheduledRemovalID == posRem.ScheduledRemovalID)
          {
            arrayNum = i;
            break;
          }
        }
        if (arrayNum != -1)
        {
          _RecordedPOSRemovals.RemoveAt(arrayNum);
          AppendAndBackupPOSRemoval(posRemoval.CusNid, posRemoval.ScheduledRemovalID);
        }
      }
      AppendAndBackupPOSRemoval(posRemoval);
      _RecordedPOSRemovals.Add(posRemoval);
    }
    /// <summary>
    /// Drops every removal with the pair by building a filtered list.
    /// </summary>
    private void RemovePOSRemovalCore(int cusNid, int scheduledRemovalID)
    {
      var allRequests = new List<POSRemoval>(_RecordedPOSRemovals.Count - 1);
      foreach (var request in _RecordedPOSRemovals)
      {
        var isTheSame = (request.CusNid == cusNid) && (request.ScheduledRemovalID == scheduledRemovalID);
        if (!isTheSame)
        {
          allRequests.Add(request);
        }
      }
      _RecordedPOSRemovals = allRequests;
    }
  }
}
