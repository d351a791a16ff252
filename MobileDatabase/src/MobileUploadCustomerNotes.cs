using System.Collections.Generic;
using System.Linq;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    readonly List<Download.CustomerNote> _recordedCustomerNotes = new List<Download.CustomerNote>();
    public int NbrOfCustomerNotesToUpload { get { return _recordedCustomerNotes.Count; } }
    public IEnumerable<Download.CustomerNote> RecordedCustomerNotes { get { return _recordedCustomerNotes; } }
    
    public void AddOrReplaceCustomerNote(Download.CustomerNote customerNote)
    {
      RemoveCustomerNote(customerNote);
      AddCustomerNote(customerNote);
    }

    /// <summary>
    /// A note with no server id can get a temporary id of the lowest stored non-positive id (or zero) minus 1. For
    /// example, stored ids 0 and -2 give -3, and an empty list gives -1.
    /// </summary>
    public void AddOrReplaceCustomerNote(Download.CustomerNote customerNote, bool noteNeedsTempRecNid)
    {

      if (customerNote.RecNid < 1)
      {
        if (noteNeedsTempRecNid)
        {
          var minRecnid = _recordedCustomerNotes.Select(x => x.RecNid).Where(id => id < 1).DefaultIfEmpty(0).Min();
          customerNote.SetTempRecNid(minRecnid - 1); // note temp of zero is also possible, don't test for _recordedCustomerNotes.Length!
        }
      }
      AddOrReplaceCustomerNote(customerNote);
    }

    /// <summary>
    /// A duplicate RecNid is ignored and not journaled.
    /// </summary>
    private void AddCustomerNote(Download.CustomerNote customerNote)
    {
      if (_recordedCustomerNotes.Any(n => n.RecNid == customerNote.RecNid))
        return;
      AppendAndBackupCustomerNote(customerNote);
      _recordedCustomerNotes.Add(customerNote);
    }
    public void RemoveCustomerNote(Download.CustomerNote customerNote)
    {
      var didRemove = RemoveCustomerNoteCore(customerNote);
      if (didRemove) 
        AppendAndBackupCustomerNoteRemoval(customerNote);
    }

    private bool RemoveCustomerNoteCore(Download.CustomerNote customerNote)
    {
      var noteToRemove = _recordedCustomerNotes.FirstOrDefault(n => n.RecNid == customerNote.RecNid);
      if (noteToRemove == null) return false;
      _recordedCustomerNotes.Remove(noteToRemove);
      return true;
    }
  }
}
