/*
 * Collects mobile changes keyed by Change kind and RecNid, so a second change to the same record
 * and kind replaces the first. AddMobileChangeValue builds the change from its arguments and
 * journals it as "@i" before storing it.
 */
using System.Collections.Generic;
using MobileDatabase.Upload;
using Exception = System.Exception;
using String = System.String;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    private List<MobileChange> _MobileChanges = new List<MobileChange>();

    public IEnumerable<MobileChange> MobileChanges { get { return _MobileChanges; } }
    public int NbrMobileChanges { get { return _MobileChanges.Count; } }

    public void AddMobileChangeValue(MobileChange.eChange Change, int RecNid, String NewValue, int empNid)
    {
      var change = new MobileChange
      {
        Change = Change,
        RecNid = RecNid,
        Value = NewValue,
        EmpNid = empNid
      };
      AppendAndBackupMobileChange(change);
      AddOrReplaceMobileChangeValueCore(change);
    }

    public void AddOrReplaceMobileChangeValueCore(MobileChange change)
    {
      for (int i = 0; i < _MobileChanges.Count; i++)
      {
        if ((_MobileChanges[i].Change == change.Change) &&
          (_MobileChanges[i].RecNid == change.RecNid))
        {
          _MobileChanges[i] = change;
          return;
        }
      }
      _MobileChanges.Add(change);
    }
  }
}
