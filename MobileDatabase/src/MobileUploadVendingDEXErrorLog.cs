/*
 * Collects vending DEX error log entries in arrival order, with no key. Each entry is stored and
 * then journaled as "@E". The per-equipment count scans the whole list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MobileDatabase.Upload;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    private List<MobileDatabase.Upload.VendingDEXErrorLogEntry> _VendingDexErrorLogEntries = new List<MobileDatabase.Upload.VendingDEXErrorLogEntry>();

    public IEnumerable<MobileDatabase.Upload.VendingDEXErrorLogEntry> VendingDexErrorLogEntries { get { return _VendingDexErrorLogEntries; } }
    public int NbrOfVendingDEXErrorLogEntries { get { return _VendingDexErrorLogEntries.Count; } }

    public void AddVendingDEXErrorLogEntry(MobileDatabase.Upload.VendingDEXErrorLogEntry logEntry)
    {
      _VendingDexErrorLogEntries.Add(logEntry);
      AppendAndBackupVendingDexErrorLogEntry(logEntry);
    }
    public int GetNumberOfVendingDEXErrorLogEntriesForEquipment(int equipNid)
    {
      return _VendingDexErrorLogEntries.Count(x => x.EquipNid == equipNid);
    }
  }
}
