/*
 * Keeps empty count entries, one per ItemNid and CusNid pair. Adds are journaled as "@M" and
 * removals as "@M!!" followed by the entry blob.
 */
using System.Linq;
using System.Collections.Generic;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    private List<EmptyCountEntry> _RecordedEmptyCounts = new List<EmptyCountEntry>();
    public int NbrOfEmptyCountEntriesToUpload { get { return _RecordedEmptyCounts.Count; } }
    public IEnumerable<EmptyCountEntry> RecordedEmptyCounts { get { return _RecordedEmptyCounts; } }
    public void AddOrReplaceEmptyCountEntry(EmptyCountEntry emptyCountEntry)
    {
      // A replaced entry goes through RemoveEmptyCountEntry, which calls List.Remove with the new
      // entry and journals that removal ahead of the add line.
      if (_RecordedEmptyCounts.Any(x => x.ItemNid == emptyCountEntry.ItemNid && x.CusNid == emptyCountEntry.CusNid))
      {
        RemoveEmptyCountEntry(emptyCountEntry);
      }
      _RecordedEmptyCounts.Add(emptyCountEntry);
      AppendAndBackupEmptyCountEntry(emptyCountEntry);
    }
    public void RemoveEmptyCountEntry(EmptyCountEntry emptyCountEntry)
    {
      // With an empty list, nothing is removed or journaled.
      if (_RecordedEmptyCounts.Any())
      {
        RemoveEmptyCountEntryCore(emptyCountEntry);
        AppendAndBackupEmptyCountEntryRemoval(emptyCountEntry);
      }
    }
    public void RemoveEmptyCountEntryCore(EmptyCountEntry emptyCountEntry)
    {
      _RecordedEmptyCounts.Remove(emptyCountEntry);
    }
  }
}
