/*
 * Holds the customer DEX error log entries recorded in this upload. Each added entry is stored in
 * memory and appended as an "@D" line to the primary file and, when one is set, the backup file.
 * Its count feeds NbrThingsToUpload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MobileDatabase.Upload;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    private List<CustomerDEXErrorLogEntry> _CusDexErrorLogEntries = new List<CustomerDEXErrorLogEntry>();

    public IEnumerable<CustomerDEXErrorLogEntry> CustomerDexErrorLogEntries { get { return _CusDexErrorLogEntries; } }
    public int NbrOfCustomerDEXErrorLogEntries { get { return _CusDexErrorLogEntries.Count; } }

    public void AddCustomerDEXErrorLogEntry(CustomerDEXErrorLogEntry logEntry)
    {
      _CusDexErrorLogEntries.Add(logEntry);
      AppendAndBackupCustomerDexErrorLogEntry(logEntry);
    }
    public int GetNumberOfCusDexErrorLogEntriesForCustomer (int cusNid)
    {
      // Scans the whole list and counts the entries whose CusNid matches.
      return _CusDexErrorLogEntries.Count(x => x.CusNid == cusNid);
    }
  }
}
