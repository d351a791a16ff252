/*
 * Records session log entries in order. Each entry is journaled as an "@l" line, then stored, then
 * OnAddSessionLogEntry is raised. The overloads fill in defaults: plain entries get type Entry,
 * while start and end events mark the spans that GetRouteAnalyzerEvents turns into events. The
 * default logging employee is looked up from the log and cached once found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using MobileDatabase.Upload;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    public delegate void AddSessionLogEntryHandler(object sender, NewSessionLogEntry newSessionLogEntry);
    private AddSessionLogEntryHandler _onAddSessionLogEntry;
    /// <summary>
    /// Subscribing and unsubscribing are synchronized on the instance; raising the event reads the
    /// field without that lock.
    /// </summary>
    public event AddSessionLogEntryHandler OnAddSessionLogEntry
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add { _onAddSessionLogEntry += value; }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove { _onAddSessionLogEntry -= value; }
    }

    private readonly List<NewSessionLogEntry> _sessionLogEntries = new List<NewSessionLogEntry>();

    public List<NewSessionLogEntry> SessionLogEntries { get { return _sessionLogEntries; } }
    public void AddSessionLogEntry(string Description)
    {
      // Passes only the description, so the entry gets type Entry and no customer, ticket or
      // employee.
      AddSessionLogEntry(null, null, Description, null, null, null);
    }
    public void AddSessionLogEntry(int? CusNid, int? ticketNumber, string description, string statusIndicator, int? issued, decimal? due, int? empNid, NewSessionLogEntry.eEntryType entryType)
    {
      var newSessionLogEntry = new NewSessionLogEntry
                                 {
                                   TimeStamp = DateTime.Now,
                                   CusNid = CusNid,
                                   TicketNumber = ticketNumber,
                                   Description = description,
                                   StatusIndicator = statusIndicator,
                                   Issued = issued,
                                   Due = due,
                                   EmpNid = empNid,
                                   EntryType = entryType
                                 };
      // The time stamp is taken when the entry is built, not when it is written.
      AddSessionLogEntry(newSessionLogEntry);
    }
    public void AddSessionLogEntry(NewSessionLogEntry sessionLogEntry)
    {
      AppendAndBackupSessionLogEntry(sessionLogEntry);
      _sessionLogEntries.Add(sessionLogEntry);
      // Handlers run after the entry has been journaled and stored, on the caller's thread.
      if (_onAddSessionLogEntry != null)
        _onAddSessionLogEntry(this, sessionLogEntry);
    }
    public void AddSessionLogEntry(int? CusNid, int? ticketNumber, string description, string statusIndicator, int? issued, decimal? due, int? empNid)
    {
      AddSessionLogEntry(CusNid, ticketNumber, description, statusIndicator, issued, due, empNid, NewSessionLogEntry.eEntryType.Entry);
    }
    public void AddSessionLogEntry(int? CusNid, int? ticketNumber, string description, string statusIndicator, int? issued, decimal? due)
    {
      AddSessionLogEntry(CusNid, ticketNumber, description, statusIndicator, issued, due, null, NewSessionLogEntry.eEntryType.Entry);
    }
    public void AddSessionLogEntry(int? CusNid, int? ticketNumber, string description)
    {
      AddSessionLogEntry(CusNid, ticketNumber, description, null, null, null);
    }
    public void AddSessionLogStartEvent(int? CusNid, int EmpNid, string EventDescription)
    {
      AddSessionLogEntry(CusNid, null, EventDescription, null, null, null, EmpNid, NewSessionLogEntry.eEntryType.BeginEvent);
    }
    public void AddSessionLogEndEvent()
    {
      // An end event carries no customer, description or employee. Only its type and time matter
      // to GetRouteAnalyzerEvent.
      AddSessionLogEntry(null, null, null, null, null, null, null, NewSessionLogEntry.eEntryType.EndEvent);
    }
    private int? _defaultEmpnidForLogging;
    /// <summary>
    /// Takes the EmpNid of the last entry that has a nonzero one and caches it, so later entries do
    /// not change the answer. EmpNids null, 4, 0, 7, null give 7. When no entry has one, 0 is
    /// returned, and since nothing was cached the next call searches again.
    /// </summary>
    public int GetDefaultEmpNidForLogging()
    {
      if (!_defaultEmpnidForLogging.HasValue)
      {
        _defaultEmpnidForLogging = SessionLogEntries
                                     .Select(x => x.EmpNid)
                                     .LastOrDefault(x => x.HasValue && x.Value != 0);
      }
      return _defaultEmpnidForLogging ?? 0;
    }
  }
}
