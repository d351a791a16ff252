/*
 * Keeps C2C sale entries, using FromCusNid, ItemNid and SellDate together as the key. Adding an
 * entry whose key is already present replaces it in place; otherwise the entry is appended. Each
 * add is journaled as "@K" before the list changes.
 */
using System.Collections.Generic;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    private List<MobileC2CSale> _RecordedC2CEntries = new List<MobileC2CSale>();

    public IEnumerable<MobileC2CSale> RecordedC2CEntries { get { return _RecordedC2CEntries; } }
    public int NbrOfC2CEntries { get { return _RecordedC2CEntries.Count; } }

    public void AddOrReplaceC2CSale(MobileC2CSale entry)
    {
      AddOrReplaceC2CSaleCore(entry);
    }
    /// <summary>
    /// Removes only the first entry that matches on all three key fields. If none matches, nothing
    /// happens.
    /// </summary>
    public void RemoveC2CSale(MobileC2CSale entry)
    {
      for (int i = 0; i < _RecordedC2CEntries.Count; i++)
      {
        if ((_RecordedC2CEntries[i].FromCusNid == entry.FromCusNid) && 
            (_RecordedC2CEntries[i].ItemNid == entry.ItemNid) &&
            (_RecordedC2CEntries[i].SellDate == entry.SellDate))
        {
          _RecordedC2CEntries.RemoveAt(i);
          return;
        }
      }
    }
    private void AddOrReplaceC2CSaleCore(MobileC2CSale entry)
    {
      AppendAndBackupC2CSaleEntry(entry);
      for (int i = 0; i < _RecordedC2CEntries.Count; i++)
      {
        if ((_RecordedC2CEntries[i].FromCusNid == entry.FromCusNid) && 
            (_RecordedC2CEntries[i].ItemNid == entry.ItemNid) &&
            (_RecordedC2CEntries[i].SellDate == entry.SellDate))
        {
          _RecordedC2CEntries[i] = entry;
          return;
        }
      }

      _RecordedC2CEntries.Add(entry);
    }
  }
}
