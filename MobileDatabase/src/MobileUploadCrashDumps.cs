/*
 * Appends crash dumps in arrival order, with no key and no replacement. Each dump is journaled as
 * "@k" before it enters the list.
 */
using System.Collections.Generic;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    private List<MobileCrashDump> _CrashDumps = new List<MobileCrashDump>();

    public IEnumerable<MobileCrashDump> CrashDumps { get { return _CrashDumps; } }
    public int NbrCrashDumps { get { return _CrashDumps.Count; } }

    public void AddCrashDump(MobileCrashDump MobileCrashDump)
    {
      AppendAndBackupCrashDump(MobileCrashDump);
      _CrashDumps.Add(MobileCrashDump);
    }
  }
}
