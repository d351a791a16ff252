/*
 * Keeps warehouse area counts keyed by TicketNumber, replacing in place on a repeat. Adds are
 * journaled as "@p" blobs and removals as "@p!!" plus the number, before memory changes.
 */
using System.Collections.Generic;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    private List<WarehouseAreaCount> _WarehouseAreaCounts = new List<WarehouseAreaCount>();

    public IEnumerable<WarehouseAreaCount> WarehouseAreaCounts { get { return _WarehouseAreaCounts; } }
    public int NbrWarehouseAreaCounts { get { return _WarehouseAreaCounts.Count; } }

    public void AddOrReplaceWarehouseAreaCount(WarehouseAreaCount WarehouseAreaCount)
    {
      AppendAndBackupWarehouseAreaCount(WarehouseAreaCount);
      AddOrReplaceWarehouseAreaCountCore(WarehouseAreaCount);
    }
    private void AddOrReplaceWarehouseAreaCountCore(WarehouseAreaCount WarehouseAreaCount)
    {
      for (int i = 0; i < _WarehouseAreaCounts.Count; i++)
      {
        if (_WarehouseAreaCounts[i].TicketNumber == WarehouseAreaCount.TicketNumber)
        {
          _WarehouseAreaCounts[i] = WarehouseAreaCount;
          return;
        }
      }
      _WarehouseAreaCounts.Add(WarehouseAreaCount);
    }
    public void RemoveWarehouseAreaCount(int TicketNumber)
    {
      AppendAndBackupWarehouseAreaCountRemoval(TicketNumber);
      RemoveWarehouseAreaCountCore(TicketNumber);
    }
    /// <summary>
    /// Capacity is the current Count, which is never negative.
    /// </summary>
    private void RemoveWarehouseAreaCountCore(int TicketNumber)
    {
      // The filtered copy is sized to the current count up front, so it never grows while entries
      // are copied.
      var newWarehouseAreaCounts = new System.Collections.Generic.List<WarehouseAreaCount>(_WarehouseAreaCounts.Count);
      foreach (var WarehouseAreaCount in _WarehouseAreaCounts)
      {
        if (WarehouseAreaCount.TicketNumber != TicketNumber)
        {
          newWarehouseAreaCounts.Add(WarehouseAreaCount);
        }
      }
      _WarehouseAreaCounts = newWarehouseAreaCounts;
    }
    /// <summary>
    /// Scans the list for the ticket number.
    /// </summary>
    public bool HasWarehouseAreaCount(int TicketNumber)
    {
      for (int i = 0; i < _WarehouseAreaCounts.Count; i++)
      {
        if (_WarehouseAreaCounts[i].TicketNumber == TicketNumber)
        {
          return true;
        }
      }
      return false;
    }
  }
}
