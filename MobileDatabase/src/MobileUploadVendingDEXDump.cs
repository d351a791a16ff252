/*
 * Collects vending machine DEX dumps in arrival order, with no key. Each dump is stored and then
 * journaled as "@H". The per-equipment count scans the whole list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MobileDatabase.Upload;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    private List<VendingMachineDEXDump> _VendingMachineDEXDumpEntries = new List<VendingMachineDEXDump>();

    public IEnumerable<VendingMachineDEXDump> VendingMachineDEXDumpEntries { get { return _VendingMachineDEXDumpEntries; } }
    public int NbrOfVendingMachineDEXDumpEntries { get { return _VendingMachineDEXDumpEntries.Count; } }

    public void AddVendingMachineDEXDumpEntry(VendingMachineDEXDump logEntry)
    {
      _VendingMachineDEXDumpEntries.Add(logEntry);
      AppendAndBackupVendingMachineDexDumpEntry(logEntry);
    }
    public int GetNumberOfVendingMachineDEXDumpEntriesForEquipment(int equipNid)
    {
      return _VendingMachineDEXDumpEntries.Count(x => x.EquipNid == equipNid);
    }
  }
}
