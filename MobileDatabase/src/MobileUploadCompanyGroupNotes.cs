/*
 * Keeps company group notes keyed by CompanyGroupNid, CusNid and NoteType, and rejects
 * CompanyGroupNid 0 with an exception.
 */
using System;
using sollevik;
using System.Linq;
using System.Collections.Generic;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    readonly List<CompanyGroupNote> _companyGroupNotes = new List<CompanyGroupNote>();

    public int NbrCompanyGroupNotesToUpload { get { return _companyGroupNotes.Count; } }

    public IEnumerable<CompanyGroupNote> CompanyGroupNotes { get { return _companyGroupNotes; } }

    public void AddOrReplaceCompanyGroupNote(CompanyGroupNote companyGroupNote)
    {
      if (companyGroupNote.CompanyGroupNid == 0)
      {
        throw new Exception("Can't update the default note via company group notes");
      }

      var existingNote = _companyGroupNotes.FirstOrDefault(x => x.CompanyGroupNid == companyGroupNote.CompanyGroupNid && x.CusNid == companyGroupNote.CusNid && x.NoteType == companyGroupNote.NoteType);

      // if it's in there alread, change it, if not add it
      if (existingNote == null)
        _companyGroupNotes.Add(companyGroupNote);
      else
      {
        // An existing note keeps its object and takes only the new NoteText. The journaled "@@u"
        // line is that existing note, so its other fields are written as stored.
        existingNote.NoteText = companyGroupNote.NoteText;
      }
      
      AppendAndBackupCompanyGroupNote(existingNote ?? companyGroupNote);
    }
  }
}
