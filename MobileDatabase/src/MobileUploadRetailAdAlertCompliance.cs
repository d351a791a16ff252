/*
 * Keeps ad alert compliance log entries keyed by AdAlertNid and CusNid. An entry for an existing
 * pair replaces it in place; otherwise it is appended. Each public add journals the entry as "@Q"
 * before memory changes, and the loader replays through the Core method.
 */
using System.Collections.Generic;
using MobileDatabase.Upload;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    private List<AdAlertComplianceLogEntry> _RecordedAdAlertComplianceLogEntries = new List<AdAlertComplianceLogEntry>();

    public IEnumerable<AdAlertComplianceLogEntry> RecordedAdAlertComplianceLogEntries { get { return _RecordedAdAlertComplianceLogEntries; } }
    public int NbrRecordedAdAlertComplianceLogEntries { get { return _RecordedAdAlertComplianceLogEntries.Count; } }

    public void AddOrReplaceMobileAdAlertComplianceLogEntry(AdAlertComplianceLogEntry adAlertComplianceLogEntry)
    {
      AppendAndBackupAdAlertComplianceLogEntry(adAlertComplianceLogEntry);
      AddOrReplaceMobileAdAlertComplianceLogEntryCore(adAlertComplianceLogEntry);
    }

    private void AddOrReplaceMobileAdAlertComplianceLogEntryCore(AdAlertComplianceLogEntry adAlertComplianceLogEntry)
    {
      for (var i = 0; i < _RecordedAdAlertComplianceLogEntries.Count; i++)
      {
        if ((_RecordedAdAlertComplianceLogEntries[i].AdAlertNid == adAlertComplianceLogEntry.AdAlertNid)
          && (_RecordedAdAlertComplianceLogEntries[i].CusNid == adAlertComplianceLogEntry.CusNid))
        {
          _RecordedAdAlertComplianceLogEntries[i] = adAlertComplianceLogEntry;
          return;
        }
      }
      _RecordedAdAlertComplianceLogEntries.Add(adAlertComplianceLogEntry);
    }
  }
}
