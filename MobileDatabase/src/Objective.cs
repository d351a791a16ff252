/*
 * Holds one objective set for an employee and a customer, and moves it between three forms: a
 * download field stream read in a fixed order, a token blob written by ToBlob and read by
 * FromBlob, and altered copies. Properties can't be set from outside except TempNid, so a change
 * is made by building a new object through the full constructor, which the other constructor,
 * FromBlob and both copy methods all call. TestBlob round-trips an instance through the blob and
 * compares each field, and the Filter factories build predicates that pick objectives by employee,
 * customer or retail-initiative item.
 */
using System;
using System.Linq;
using sollevik;
using static sollevik.PricingLogic.RetailInitiative;
using MobileDatabase.Upload;

namespace MobileDatabase {
  public class Objective : PlusOptionRecord {
    public int EnteredByEmpNid { get; private set; }
    public DateTime EntryTime { get; private set; }
    public ShortDate? StartDate { get; private set; }
    public ShortDate DueByDate { get; private set; }
    public DateTime? DoneTime { get; private set; }
    public bool? DoneSuccess { get; private set; }
    public string DoneComment { get; private set; }
    public int CusNid { get; private set; }
    public int? SupNid { get; private set; }
    public int? ObjectiveTypeNid { get; private set; }
    public int HostWhseNid { get; private set; }
    public int EmpNid { get; private set; }
    /// <summary>
    /// The new modifier hides the base member of the same name, so code holding this object as a
    /// PlusOptionRecord reads the base value, not this one.
    /// </summary>
    public new string SupplierRecName { get; private set; }
    public string EnteredByRecName { get; private set; }
    /// <summary>
    /// The full constructor takes no TempNid, so every path that builds a copy sets it in an object
    /// initializer; leaving that out would reset it to 0.
    /// </summary>
    public int TempNid { get; internal set; }
    public string Description { get; private set; }

    /// <summary>
    /// Deletion has no field of its own: it is marked by DoneComment holding exactly this text, so
    /// any objective whose done comment equals it also reads as flagged.
    /// </summary>
    const string DeletionComment = "DELETE THIS OBJECTIVE";
    public bool IsFlaggedForDeletion { get { return DoneComment == DeletionComment; } } 

    public Objective() {}

    /// <summary>
    /// Fields are read one after another from the scanner, after the base constructor reads its
    /// own, so this order must match the order of the download stream field for field; reordering
    /// would shift every later value.
    /// </summary>
    internal Objective(Download.FieldScanner rr) : base(rr) {
      EnteredByEmpNid = rr.FetchInt();
      EntryTime = rr.FetchDateTime();
      DueByDate = (ShortDate)rr.FetchDateTime();
      DoneTime = rr.FetchDateTime();
      int doneSuccess = rr.FetchInt();
      // An int encodes the three states: -1 gives null, 1 gives true and any other value gives
      // false, for example 0 or 2.
      DoneSuccess = doneSuccess == -1 ? null :(bool?)( doneSuccess == 1 );
      DoneComment = rr.FetchNullableString();
      CusNid = rr.FetchInt();
      SupNid = rr.FetchNullableInt();
      ObjectiveTypeNid = rr.FetchNullableInt();
      HostWhseNid = rr.FetchInt();
      EmpNid = rr.FetchInt();
      Description = rr.FetchNullableString();
      SupplierRecName = rr.FetchNullableString();
      EnteredByRecName = rr.FetchNullableString();
      TempNid = rr.FetchInt();
      DateTime startDate = rr.FetchDate();
      // DateTime.MinValue from the stream stands for no start date and becomes null.
      StartDate = startDate == DateTime.MinValue ? null : (ShortDate?)(ShortDate)startDate;
    }

    /// <summary>
    /// LineItemNid is null for an objective not yet known to the server; the base key and name then
    /// come from ToString of a null value.
    /// </summary>
    /// <summary>
    /// An objective known only by the keys a removal line of an upload carries.
    /// </summary>
    public Objective(int? LineItemNid, int EnteredByEmpNid, DateTime EntryTime)
      : this(LineItemNid, EnteredByEmpNid, EntryTime, null, ShortDate.MinValue, null, null, null, 0, null, null, 0, 0, null, null, null) {
    }

    /// <summary>
    /// RecNid is assigned only when LineItemNid has a value; otherwise it keeps whatever the base
    /// constructor leaves.
    /// </summary>
    public Objective(int? LineItemNid, int EnteredByEmpNid, DateTime EntryTime, ShortDate? StartDate, ShortDate DueByDate, DateTime? DoneTime, bool? DoneSuccess, string DoneComment, int CusNid, int? SupNid, int? ObjectiveTypeNid, int HostWhseNid, int EmpNid, string Description, string SupplierRecName, string EnteredByRecName) : base(LineItemNid.ToString(), LineItemNid.ToString()) {
      if (LineItemNid.HasValue) RecNid = LineItemNid.Value;
      this.EnteredByEmpNid = EnteredByEmpNid;
      this.EntryTime = EntryTime;
      this.StartDate = StartDate;
      this.DueByDate = DueByDate;
      this.DoneTime = DoneTime;
      this.DoneSuccess = DoneSuccess;
      this.DoneComment = DoneComment;
      this.CusNid = CusNid;
      this.SupNid = SupNid;
      this.ObjectiveTypeNid = ObjectiveTypeNid;
      this.HostWhseNid = HostWhseNid;
      this.EmpNid = EmpNid;
      this.Description = Description;
      this.SupplierRecName = SupplierRecName;
      this.EnteredByRecName = EnteredByRecName;
    }

    /// <summary>
    /// Builds a copy that keeps every field but replaces the three done values with the arguments,
    /// and carries TempNid over by hand.
    /// </summary>
    public Objective GetDoneCopy(DateTime? doneTime, bool? doneSuccess, string doneComment) {
      var result = new Objective(RecNid, EnteredByEmpNid, EntryTime, StartDate, DueByDate, doneTime, doneSuccess, doneComment, CusNid, SupNid, ObjectiveTypeNid, HostWhseNid, EmpNid, Description, SupplierRecName, EnteredByRecName) { TempNid = this.TempNid };
      return result;
    }
    /// <summary>
    /// The copy keeps DoneTime and DoneSuccess but swaps DoneComment for the deletion marker, so
    /// IsFlaggedForDeletion is true on the result while the original is unchanged.
    /// </summary>
    internal Objective GetDeletedCopy() {
      var result = new Objective(RecNid, EnteredByEmpNid, EntryTime, StartDate, DueByDate, DoneTime, DoneSuccess, DeletionComment, CusNid, SupNid, ObjectiveTypeNid, HostWhseNid, EmpNid, Description, SupplierRecName, EnteredByRecName) { TempNid = this.TempNid };
      return result;
    }


    /// <summary>
    /// Each member's char value is its one-letter key in the blob; changing a letter would stop
    /// FromBlob from reading blobs written with the old letter.
    /// </summary>
    enum eToken {
      EnteredByEmpNid = 'a',
      EntryTime = 'b',
      DueByDate = 'c',
      DoneTime = 'd',
      DoneSuccess = 'e',
      DoneComment = 'f',
      CusNid = 'g',
      SupNid = 'h',
      ObjectiveTypeNid = 'i',
      HostWhseNid = 'j',
      EmpNid = 'k',
      Description = 'l',
      LineItemNid = 'm',
      RecName = 'n',
      SupplierRecName = 'o',
      EnteredByRecName = 'p',
      TempNid = 'q',
      StartDate = 'r'
    }

    /// <summary>
    /// Every value starts at a default and is overwritten only when its token appears, so a blob
    /// with no 'h' gives SupNid null and one with no 'b' gives a default EntryTime. If a token
    /// repeats, the last one wins, and tokens with no case, including RecName, are skipped, so the
    /// record name comes from LineItemNid through the constructor.
    /// </summary>
    public static Objective FromBlob(string blob) {
      int? RecNid = null;
      int EnteredByEmpNid = 0;
      DateTime EntryTime = new DateTime();
      ShortDate? StartDate = null;
      ShortDate DueByDate = new ShortDate();
      DateTime? DoneTime = null;
      bool? DoneSuccess = null;
      string DoneComment = null;
      int CusNid = 0;
      int? SupNid = null;
      int? ObjectiveTypeNid = null;
      int HostWhseNid = 0;
      int EmpNid = 0;
      string SupplierRecName = null;
      string EnteredByRecName = null;
      int TempNid = 0;
      string Description = null;

      foreach (var field in TokenBlob.Tokens(blob)) {
        switch ((eToken)field.Token) {
          case eToken.EnteredByEmpNid: EnteredByEmpNid = field.IntValue; break;
          case eToken.EntryTime: EntryTime = field.DateTimeValue; break;
          case eToken.DueByDate: DueByDate = (ShortDate)field.DateTimeValue; break;
          case eToken.DoneTime: DoneTime = field.DateTimeValue; break;
          // Same three-way mapping as the download stream: -1 to null, 1 to true, anything else to
          // false.
          case eToken.DoneSuccess: DoneSuccess = field.IntValue == -1 ? null : (bool?)(field.IntValue == 1); break;
          case eToken.DoneComment: DoneComment = field.StringValue; break;
          case eToken.CusNid: CusNid = field.IntValue; break;
          case eToken.SupNid: SupNid = field.IntValue; break;
          case eToken.ObjectiveTypeNid: ObjectiveTypeNid = field.IntValue; break;
          case eToken.HostWhseNid: HostWhseNid = field.IntValue; break;
          case eToken.EmpNid: EmpNid = field.IntValue; break;
          case eToken.Description: Description = field.StringValue; break;
          case eToken.LineItemNid: RecNid = field.IntValue; break;
          case eToken.SupplierRecName: SupplierRecName = field.StringValue; break;
          case eToken.EnteredByRecName: EnteredByRecName = field.StringValue; break;
          case eToken.TempNid: TempNid = field.IntValue; break;
          case eToken.StartDate: StartDate = (ShortDate)field.DateOnlyValue; break;
        }
      }
      return new Objective(RecNid, EnteredByEmpNid, EntryTime, StartDate, DueByDate, DoneTime, DoneSuccess, DoneComment, CusNid, SupNid, ObjectiveTypeNid, HostWhseNid, EmpNid, Description, SupplierRecName, EnteredByRecName) { TempNid = TempNid };
    }

    /// <summary>
    /// Optional values are left out when null, and DoneComment also when empty, which FromBlob
    /// reads back as null defaults; DoneSuccess is always written, with -1 for null, so its token
    /// is always present.
    /// </summary>
    internal string ToBlob() {
      var result = new TokenBlob();
      result.AddRecNid((char)eToken.LineItemNid, RecNid);
      result.AddInt((char)eToken.EnteredByEmpNid, EnteredByEmpNid);
      result.AddDateTime((char)eToken.EntryTime, EntryTime);
      result.AddDateTime((char)eToken.DueByDate, (DateTime)DueByDate);
      if (DoneTime != null) result.AddDateTime((char)eToken.DoneTime, DoneTime.Value);
      if (DoneSuccess != null) result.AddInt((char)eToken.DoneSuccess, DoneSuccess.Value ? 1 : 0); else result.AddInt((char)eToken.DoneSuccess, -1);
      if (!string.IsNullOrEmpty(DoneComment)) result.AddString((char)eToken.DoneComment, DoneComment);
      result.AddInt((char)eToken.CusNid, CusNid);
      if (SupNid != null) result.AddInt((char)eToken.SupNid, SupNid.Value);
      if (ObjectiveTypeNid != null) result.AddInt((char)eToken.ObjectiveTypeNid, ObjectiveTypeNid.Value);
      result.AddInt((char)eToken.HostWhseNid, HostWhseNid);
      result.AddInt((char)eToken.EmpNid, EmpNid);
      result.AddString((char)eToken.Description, Description);
      result.AddString((char)eToken.SupplierRecName, SupplierRecName);
      result.AddString((char)eToken.EnteredByRecName, EnteredByRecName);
      result.AddString((char)eToken.RecName, RecName);
      result.AddInt((char)eToken.TempNid, TempNid);
      // StartDate is written in date-only form, which FromBlob reads back through DateOnlyValue.
      if (StartDate != null) result.AddDateOnly((char)eToken.StartDate, (DateTime)StartDate.Value);
      return result.ToString();
    }

    /// <summary>
    /// Returns true only when every listed field of the blob clone equals this instance's,
    /// including the base key and name that FromBlob rebuilds from LineItemNid.
    /// </summary>
    public bool TestBlob() {
      string blob = ToBlob();
      var clone = Objective.FromBlob(blob);
      return (
        clone.RecNid == RecNid 
        && clone.RecKey == RecKey
        && clone.RecName == RecName
        && clone.EnteredByEmpNid == EnteredByEmpNid
        && clone.EntryTime == EntryTime
        && clone.StartDate == StartDate
        && clone.DueByDate == DueByDate
        && clone.DoneTime == DoneTime
        && clone.DoneSuccess == DoneSuccess
        && clone.DoneComment == DoneComment
        && clone.CusNid == CusNid
        && clone.SupNid == SupNid
        && clone.ObjectiveTypeNid == ObjectiveTypeNid
        && clone.HostWhseNid == HostWhseNid
        && clone.EmpNid == EmpNid
        && clone.SupplierRecName == SupplierRecName
        && clone.EnteredByRecName == EnteredByRecName
        && clone.TempNid == TempNid
        && clone.Description == Description
      );
    }

    /// <summary>
    /// An objective matches an item when type, supplier, both dates and description all agree; the
    /// description is compared with the item's SqlDescription.
    /// </summary>
    public bool MatchesRetailInitiativeItem(ObjectiveItem objectiveItem) {
      return (
        objectiveItem.ObjectiveTypeNid == ObjectiveTypeNid
        && objectiveItem.SupNid == SupNid
        && objectiveItem.StartDate == StartDate
        && objectiveItem.DueByDate == DueByDate
        && objectiveItem.SqlDescription == Description
      );
    }

    /// <summary>
    /// Predicates built below capture their argument, and a captured HashSet is kept by reference,
    /// so later changes to that set change what the filter accepts.
    /// </summary>
    public delegate bool Filter(Objective objective);

    public static Filter GetFilterForEmployee(int empNid) { return delegate(Objective objective) { return objective.EmpNid == empNid; }; }
    public static Filter GetFilterForEmployees(HashSet<int> empNids) { return delegate(Objective objective) { return empNids.Contains(objective.EmpNid); }; }
    public static Filter GetFilterForCustomer(int cusNid) { return delegate(Objective objective) { return objective.CusNid == cusNid; }; }
    public static Filter GetFilterForCustomerSet(HashSet<int> cusNids) { return delegate(Objective objective) { return cusNids.Contains(objective.CusNid); }; }
    /// <summary>
    /// Defers to MatchesRetailInitiativeItem, so the filter uses the same five-field comparison.
    /// </summary>
    public static Filter GetFilterForRetailInitiative(ObjectiveItem objectiveItem) { return delegate(Objective objective) { return objective.MatchesRetailInitiativeItem(objectiveItem); }; } 
  }
}
