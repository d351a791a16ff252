/*
 * A session log entry that round-trips through a token blob. ToBlob writes the timestamp plus only
 * the fields that are set, and the string constructor reads them back, leaving absent fields at
 * their defaults. After reading the tokens, the constructor lets a StatusIndicator that starts
 * with a begin or end event marker override the entry type and, for begin events, the employee id.
 */
using System;
using System.Globalization;
using sollevik;

namespace MobileDatabase.Upload
{
  public class NewSessionLogEntry
  {
    /// <summary>
    /// Strings start empty rather than null, matching what the parsing constructor leaves when
    /// those tokens are absent.
    /// </summary>
    public NewSessionLogEntry()
    {
      this.Description = "";
      this.StatusIndicator = "";
    }

    public DateTime TimeStamp { get; set; }

    private eEntryType _EntryType;
    
    public eEntryType EntryType
    {
      get { return this._EntryType; }
      set { this._EntryType = value; }
    }

    private int? _EmpNid;

    public override string ToString()
    { return string.Format("{0}: {1}", EntryType, Description); }

    public int? EmpNid
    {
      get
      {
        return this._EmpNid;
      }
      set
      {
        this._EmpNid = value;
      }
    }
    
    public int? CusNid { get; set; }
    public int? TicketNumber { get; set; }
    public string Description { get; set; }
    public string StatusIndicator { get; set; }
    public int? Issued { get; set; }
    public decimal? Due { get; set; }
    public object[] MetaData { get; set; }

    /// <summary>
    /// Only begin events expose their description here. Other entry types give null.
    /// </summary>
    public string EventDescription
    {
      get
      {
        if (EntryType == eEntryType.BeginEvent)
          return Description;
        return null;
      }
    }

    private enum eToken
    {
      TimeStamp       = 'l',
      CusNid          = 'k',
      TicketNumber    = 't',
      Description     = 'd',
      StatusIndicator = 's',
      Issued          = 'i',
      Due             = 'u',
      EntryType       = 'x',
      EmpNid          = 'e',
    };

    public enum eEntryType
    {
      Entry      = 0,
      BeginEvent = 1,
      EndEvent   = 2,
    }

    /// <summary>
    /// The timestamp is always written. Entry, the zero value, is left out because a reader without
    /// that token falls back to it. Null or empty values are skipped, and MetaData is not written.
    /// </summary>
    public string ToBlob()
    {
      var blob = new TokenBlob();
      blob.AddDateTime((char) eToken.TimeStamp, this.TimeStamp);
      if (this.EntryType != eEntryType.Entry)
        blob.AddInt((char) eToken.EntryType, (int) this.EntryType);
      if (this.EmpNid != null)
        blob.AddInt((char) eToken.EmpNid, this.EmpNid.Value);
      if (this.CusNid != null)
        blob.AddInt((char) eToken.CusNid, this.CusNid.Value);
      if (this.TicketNumber != null)
        blob.AddInt((char) eToken.TicketNumber, this.TicketNumber.Value);
      if (!string.IsNullOrEmpty(this.Description))
        blob.AddString((char) eToken.Description, this.Description);
      if (!string.IsNullOrEmpty(this.StatusIndicator))
        blob.AddString((char) eToken.StatusIndicator, this.StatusIndicator);
      if (this.Issued != null)
        blob.AddInt((char) eToken.Issued, this.Issued.Value);
      if (this.Due != null)
        blob.AddDecimal2((char) eToken.Due, this.Due.Value);
      return blob.ToString();
    }
    public NewSessionLogEntry(string blob)
    {
      this.Description = "";
      this.StatusIndicator = "";

      foreach (TokenBlob.Field field in TokenBlob.Tokens(blob))
      {
        switch ((eToken)field.Token)
        {
          case eToken.TimeStamp:
            this.TimeStamp = field.DateTimeValue;
            break;
          case eToken.EntryType:
            // Set through the backing field. The status indicator check below may overwrite this
            // value.
            _EntryType = (eEntryType)field.IntValue;
            break;
          case eToken.EmpNid:
            _EmpNid = field.IntValue;
            break;
          case eToken.CusNid:
            this.CusNid = field.IntValue;
            break;
          case eToken.TicketNumber:
            this.TicketNumber = field.IntValue;
            break;
          case eToken.Description:
            this.Description = field.StringValue;
            break;
          case eToken.StatusIndicator:
            this.StatusIndicator = field.StringValue;
            break;
          case eToken.Issued:
            this.Issued = field.IntValue;
            break;
          case eToken.Due:
            this.Due = field.Decimal2Value;
            break;
          // Unknown tokens are skipped.
          default:
            continue;
        }
      }
      // Status text can override the tokens. For example, "BEGIN EVENT EMPNID=42" makes this a
      // BeginEvent with EmpNid 42, and text starting with "END EVENT" makes it an EndEvent. Any
      // other text leaves the values read from the tokens.
      if (string.IsNullOrEmpty(this.StatusIndicator))
        return;
      if (this.StatusIndicator.StartsWith("BEGIN EVENT EMPNID="))
      {
        _EntryType = eEntryType.BeginEvent;
        // The text after the prefix must be an integer in the invariant culture. Otherwise
        // int.Parse throws and the entry cannot be built.
        _EmpNid = int.Parse(StatusIndicator.Substring("BEGIN EVENT EMPNID=".Length), CultureInfo.InvariantCulture);
      }
      else
      {
        if (!this.StatusIndicator.StartsWith("END EVENT"))
          return;
        this._EntryType = eEntryType.EndEvent;
      }
    }
  }
}
