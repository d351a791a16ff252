/*
 * Holds one action item and moves it between three forms: a downloaded record read field by field,
 * a token blob written by ToBlob and read back by the string constructor, and objects in memory.
 * Every property except ActionItemNumber has a private setter, so changes such as unassigning,
 * voiding, completing or editing text build a new ActionItem from the current values with a few
 * fields replaced. Unassign, Void and Complete pass that copy to the cache's upload queue through
 * AddOrReplaceActionItem, while the Update methods only return it. ToBlob and the blob constructor
 * share the eToken keys and must stay in step.
 */
using System;
using sollevik;
using MobileDatabase;

namespace MobileDatabase
{
	public class ActionItem : PlusOptionRecord
	{
		/// <summary>
		/// Keys for the blob form. Members after the first take consecutive values, so EntryTime is
		/// 98 and RequestedByEmpNid is 99, and ToBlob casts each one to char. Inserting or
		/// reordering a member shifts the key of every later field, and blobs already stored would
		/// then read back into the wrong properties.
		/// </summary>
		private enum eToken
		{
			EnteredByEmpNid = 97,
			EntryTime,
			RequestedByEmpNid,
			RequestedTime,
			AssignedByEmpNid,
			AssignedTime,
			AssignedToEmpNid,
			CompletedByEmpNid,
			CompletedTime,
			/// <summary>
			/// The Cancelled tokens carry the VoidedByEmpNid and VoidedTime properties.
			/// </summary>
			CancelledByEmpNid,
			CancelledTime,
			CusNid,
			ActionItemTypeNid,
			Description,
			ActionDateRangeFrom,
			ActionDateRangeThru,
			Closed,
			Cancelled,
			POS,
			Contact,
			ActionItemState,
			Customer,
			ActionItemType,
			ActionItemNumber,
			/// <summary>
			/// Voided and Cancelled both hold the Voided flag; ToBlob writes both, and the blob
			/// constructor reads either one into the same property.
			/// </summary>
			Voided,
		}

		/// <summary>
		/// This is the only publicly settable property. Null means the item has no number yet, as
		/// with items from CreateNewActionItem, and ToBlob then leaves its token out.
		/// </summary>
		public int? ActionItemNumber { get; set; }
		public int EnteredByEmpNid { get; private set; }
		public DateTime EntryTime { get; private set; }
		public int RequestedByEmpNid { get; private set; }
		public DateTime? RequestedTime { get; private set; }
		public int AssignedByEmpNid { get; private set; }
		public DateTime? AssignedTime { get; private set; }
		public int AssignedToEmpNid { get; private set; }
		public int CompletedByEmpNid { get; private set; }
		public DateTime? CompletedTime { get; private set; }
		public int VoidedByEmpNid { get; private set; }
		public DateTime? VoidedTime { get; private set; }
		public int CusNid { get; private set; }
		public int ActionItemTypeNid { get; private set; }
		public string ActionItemType { get; private set; }
		public string Description { get; private set;}
		public DateTime? ActionDateRangeFrom { get; private set; }
		public DateTime? ActionDateRangeThru { get; private set; }
		public bool Closed { get; private set; }
		public bool Voided { get; private set; }
		public int ActionItemState { get; private set; }
		/// <summary>
		/// This is a plain cast with no range check, so a state number outside eActionItemState
		/// gives an unnamed enum value, not an error.
		/// </summary>
		public eActionItemState ActionItemStateEnum => (eActionItemState)ActionItemState;

		public string POS { get; private set; }
		public string Contact { get; private set; }
		/// <summary>
		/// Only the download constructor fills this. ToBlob does not write it, and the other
		/// constructors do not copy it.
		/// </summary>
		private string ActionItemStateText;
		public string Customer { get; private set; }
		/// <summary>
		/// Needs both a completing employee and a completion time; an employee number of 0 counts
		/// as none.
		/// </summary>
		public bool IsCompleted => CompletedByEmpNid != 0 && CompletedTime != null;

		/// <summary>
		/// Sets EntryTime to the current local time. Every field not passed stays at its default:
		/// times and texts are null, numbers 0 and flags false.
		/// </summary>
		public ActionItem(int? ActionItemNumber, int EnteredByEmpNid, int CusNid, int RequestedByEmpNid, DateTime? RequestedTime, int ActionItemState)
		{
			this.ActionItemNumber = ActionItemNumber;
			this.EnteredByEmpNid = EnteredByEmpNid;
			this.CusNid = CusNid;
			this.RequestedByEmpNid = RequestedByEmpNid;
			this.RequestedTime = RequestedTime;
			this.ActionItemState = ActionItemState;
			this.EntryTime = DateTime.Now;
		}

		/// <summary>
		/// Full constructor that every state-change method uses; it stores the arguments as given,
		/// with no checks.
		/// </summary>
		public ActionItem(int? ActionItemNumber, int EnteredByEmpNid, DateTime EntryTime, int RequestedByEmpNid, DateTime? RequestedTime, int AssignedByEmpNid, DateTime? AssignedTime, int AssignedToEmpNid, int CompletedByEmpNid, DateTime? CompletedTime, int VoidedByEmpNid, DateTime? VoidedTime, int CusNid, int ActionItemTypeNid, string ActionItemType, string Description, DateTime? ActionDateRangeFrom, DateTime? ActionDateRangeThru, bool Closed, bool Voided, int ActionItemState, string POS, string Contact, string Customer)
		{
			this.ActionItemNumber = ActionItemNumber;
			this.EnteredByEmpNid = EnteredByEmpNid;
			this.EntryTime = EntryTime;
			this.RequestedByEmpNid = RequestedByEmpNid;
			this.RequestedTime = RequestedTime;
			this.AssignedByEmpNid = AssignedByEmpNid;
			this.AssignedTime = AssignedTime;
			this.AssignedToEmpNid = AssignedToEmpNid;
			this.CompletedByEmpNid = CompletedByEmpNid;
			this.CompletedTime = CompletedTime;
			this.VoidedByEmpNid = VoidedByEmpNid;
			this.VoidedTime = VoidedTime;
			this.CusNid = CusNid;
			this.ActionItemTypeNid = ActionItemTypeNid;
			this.ActionItemType = ActionItemType;
			this.Description = Description;
			this.ActionDateRangeFrom = ActionDateRangeFrom;
			this.ActionDateRangeThru = ActionDateRangeThru;
			this.Closed = Closed;
			this.Voided = Voided;
			this.ActionItemState = ActionItemState;
			this.POS = POS;
			this.Contact = Contact;
			this.Customer = Customer;
		}

		/// <summary>
		/// Copies item but replaces the action date range; either bound may be null.
		/// </summary>
		public ActionItem(ActionItem item, DateTime? ActionDateRangeFrom, DateTime? ActionDateRangeThru)
		{
			ActionItemNumber		= item.ActionItemNumber;
			EnteredByEmpNid			= item.EnteredByEmpNid;
			EntryTime				= item.EntryTime;
			RequestedByEmpNid		= item.RequestedByEmpNid;
			RequestedTime			= item.RequestedTime;
			AssignedByEmpNid		= item.AssignedByEmpNid;
			AssignedTime			= item.AssignedTime;
			AssignedToEmpNid		= item.AssignedToEmpNid;
			CompletedByEmpNid		= item.CompletedByEmpNid;
			CompletedTime			= item.CompletedTime;
			VoidedByEmpNid			= item.VoidedByEmpNid;
			VoidedTime				= item.VoidedTime;
			CusNid					= item.CusNid;
			ActionItemTypeNid		= item.ActionItemTypeNid;
			ActionItemType			= item.ActionItemType;
			Description				= item.Description;
			this.ActionDateRangeFrom = ActionDateRangeFrom;
			this.ActionDateRangeThru = ActionDateRangeThru;
			Closed					= item.Closed;
			Voided					= item.Voided;
			ActionItemState			= item.ActionItemState;
			POS						= item.POS;
			Contact					= item.Contact;
			Customer				= item.Customer;
		}

		/// <summary>
		/// Copies item but replaces the type number and the type text.
		/// </summary>
		public ActionItem(ActionItem item, int ActionItemTypeNid, string ActionItemType)
		{
			ActionItemNumber		= item.ActionItemNumber;
			EnteredByEmpNid			= item.EnteredByEmpNid;
			EntryTime				= item.EntryTime;
			RequestedByEmpNid		= item.RequestedByEmpNid;
			RequestedTime			= item.RequestedTime;
			AssignedByEmpNid		= item.AssignedByEmpNid;
			AssignedTime			= item.AssignedTime;
			AssignedToEmpNid		= item.AssignedToEmpNid;
			CompletedByEmpNid		= item.CompletedByEmpNid;
			CompletedTime			= item.CompletedTime;
			VoidedByEmpNid			= item.VoidedByEmpNid;
			VoidedTime				= item.VoidedTime;
			CusNid					= item.CusNid;
			this.ActionItemTypeNid	= ActionItemTypeNid;
			this.ActionItemType		= ActionItemType;
			Description				= item.Description;
			ActionDateRangeFrom		= item.ActionDateRangeFrom;
			ActionDateRangeThru		= item.ActionDateRangeThru;
			Closed					= item.Closed;
			Voided					= item.Voided;
			ActionItemState			= item.ActionItemState;
			POS						= item.POS;
			Contact					= item.Contact;
			Customer				= item.Customer;
		}

		public ActionItem(ActionItem item)
		{
			EnteredByEmpNid			= item.EnteredByEmpNid;
			EntryTime				= item.EntryTime;
			RequestedByEmpNid		= item.RequestedByEmpNid;
			RequestedTime			= item.RequestedTime;
			AssignedByEmpNid		= item.AssignedByEmpNid;
			AssignedTime			= item.AssignedTime;
			AssignedToEmpNid		= item.AssignedToEmpNid;
			CompletedByEmpNid		= item.CompletedByEmpNid;
			CompletedTime			= item.CompletedTime;
			VoidedByEmpNid			= item.VoidedByEmpNid;
			VoidedTime				= item.VoidedTime;
			CusNid					= item.CusNid;
			ActionItemTypeNid		= item.ActionItemTypeNid;
			ActionItemType			= item.ActionItemType;
			Description				= item.Description;
			ActionDateRangeFrom		= item.ActionDateRangeFrom;
			ActionDateRangeThru		= item.ActionDateRangeThru;
			Closed					= item.Closed;
			Voided					= item.Voided;
			ActionItemState			= item.ActionItemState;
			POS						= item.POS;
			Contact					= item.Contact;
			Customer				= item.Customer;
		}

		/// <summary>
		/// Builds a fresh item from the arguments, with no number, state New and EntryTime set to
		/// now. The requested time, the assignment, completion and void fields, the Closed and
		/// Voided flags and Customer come from the instance this is called on. Called on an empty
		/// ActionItem, those fields come out as 0, null and false.
		/// </summary>
		public ActionItem CreateNewActionItem(int enteredByEmpNid, int cusNid, int requestedByEmpNid, DateTime? actionDateRangeFrom, DateTime? actionDateRangeThru, string description, string contact, string pos, int actionItemTypeNid, string actionItemType)
		{
			ActionItem actionItem = new ActionItem(null, enteredByEmpNid, DateTime.Now, requestedByEmpNid, RequestedTime, AssignedByEmpNid, AssignedTime, AssignedToEmpNid, CompletedByEmpNid, CompletedTime, VoidedByEmpNid, VoidedTime, cusNid, actionItemTypeNid, actionItemType, description, actionDateRangeFrom, actionDateRangeThru, Closed, Voided, (int)eActionItemState.New, pos, contact, Customer);
			return actionItem;
		}

		public void Unassign(MobileCache mobileCache)
		{
			// The current instance is left unchanged. The copy gets state Unassigned with both
			// action date bounds cleared to null, and that copy is what AddOrReplaceActionItem
			// receives.
			ActionItem actionItem = new ActionItem(ActionItemNumber, EnteredByEmpNid, EntryTime, RequestedByEmpNid, RequestedTime, AssignedByEmpNid, AssignedTime, AssignedToEmpNid, CompletedByEmpNid, CompletedTime, VoidedByEmpNid, VoidedTime, CusNid, ActionItemTypeNid, ActionItemType, Description, null, null, Closed, Voided, (int)eActionItemState.Unassigned, POS, Contact, Customer);
			mobileCache.MobileUpload.AddOrReplaceActionItem(actionItem);
		}

		public void Void(MobileCache mobileCache, int VoidedByEmpNid)
		{
			 // The parameter shadows the property, so the copy records the given employee as
			 // voider with the current time. It also sets Voided to true and keeps the existing
			 // state number.
			 ActionItem actionItem = new ActionItem(ActionItemNumber, EnteredByEmpNid, EntryTime, RequestedByEmpNid, RequestedTime, AssignedByEmpNid, AssignedTime, AssignedToEmpNid, CompletedByEmpNid, CompletedTime, VoidedByEmpNid, DateTime.Now, CusNid, ActionItemTypeNid, ActionItemType, Description, ActionDateRangeFrom, ActionDateRangeThru, Closed, true, (int)ActionItemState, POS, Contact, Customer);
			mobileCache.MobileUpload.AddOrReplaceActionItem(actionItem);
		}

		public void Complete(MobileCache mobileCache, int CompletedByEmpNid)
		{
			// The copy records the given employee and the current time as the completion, so
			// IsCompleted is true on it when that employee number is nonzero. Closed keeps its old
			// value.
			ActionItem actionItem = new ActionItem(ActionItemNumber, EnteredByEmpNid, EntryTime, RequestedByEmpNid, RequestedTime, AssignedByEmpNid, AssignedTime, AssignedToEmpNid, CompletedByEmpNid, DateTime.Now, VoidedByEmpNid, VoidedTime, CusNid, ActionItemTypeNid, ActionItemType, Description, ActionDateRangeFrom, ActionDateRangeThru, Closed, Voided, (int)eActionItemState.Complete, POS, Contact, Customer);
			mobileCache.MobileUpload.AddOrReplaceActionItem(actionItem);
		}

		/// <summary>
		/// Returns a copy with only the description replaced; unlike Unassign, Void and Complete,
		/// this method passes nothing to the cache.
		/// </summary>
		public ActionItem UpdateActionItemDescription(MobileCache mobileCache, string updatedDescription)
		{
			var actionItem = new ActionItem(ActionItemNumber, EnteredByEmpNid, EntryTime, RequestedByEmpNid, RequestedTime, AssignedByEmpNid, AssignedTime, AssignedToEmpNid, CompletedByEmpNid, CompletedTime, VoidedByEmpNid, VoidedTime, CusNid, ActionItemTypeNid, ActionItemType, updatedDescription, ActionDateRangeFrom, ActionDateRangeThru, Closed, Voided, ActionItemState, POS, Contact, Customer);

			return actionItem;
		}

		/// <summary>
		/// Returns a copy with only the contact replaced; nothing is passed to the cache.
		/// </summary>
		public ActionItem UpdateActionItemContact(MobileCache mobileCache, string updatedContact)
		{
			var actionItem = new ActionItem(ActionItemNumber, EnteredByEmpNid, EntryTime, RequestedByEmpNid, RequestedTime, AssignedByEmpNid, AssignedTime, AssignedToEmpNid, CompletedByEmpNid, CompletedTime, VoidedByEmpNid, VoidedTime, CusNid, ActionItemTypeNid, ActionItemType, Description, ActionDateRangeFrom, ActionDateRangeThru, Closed, Voided, ActionItemState, POS, updatedContact, Customer);

			return actionItem;
		}

		/// <summary>
		/// Returns a copy with only the POS text replaced; nothing is passed to the cache.
		/// </summary>
		public ActionItem UpdateActionItemPOS(MobileCache mobileCache, string updatedPOS)
		{
			var actionItem = new ActionItem(ActionItemNumber, EnteredByEmpNid, EntryTime, RequestedByEmpNid, RequestedTime, AssignedByEmpNid, AssignedTime, AssignedToEmpNid, CompletedByEmpNid, CompletedTime, VoidedByEmpNid, VoidedTime, CusNid, ActionItemTypeNid, ActionItemType, Description, ActionDateRangeFrom, ActionDateRangeThru, Closed, Voided, ActionItemState, updatedPOS, Contact, Customer);

			return actionItem;
		}

		/// <summary>
		/// The base constructor runs first with the same scanner. The fields below are then fetched
		/// in a fixed order.
		/// </summary>
		internal ActionItem(Download.FieldScanner rr) : base(rr)
		{
			// The order of the Fetch calls must match the field order of the downloaded record;
			// moving one call shifts every field after it.
			ActionItemNumber		= rr.FetchInt();
			AssignedToEmpNid		= rr.FetchInt();
			CusNid					= rr.FetchInt();
			ActionItemTypeNid		= rr.FetchInt();
			Description				= rr.FetchField();
			Contact					= rr.FetchField();
			POS						= rr.FetchField();
			ActionDateRangeFrom		= rr.FetchDateTime();
			ActionDateRangeThru		= rr.FetchDateTime();

			// A DateTime.MinValue from the scanner is stored as null. ToBlob then leaves that
			// bound out, and IsCompleted-style null checks treat it as absent.
			if (ActionDateRangeFrom == DateTime.MinValue)
			{
				ActionDateRangeFrom = null;
			}

			if (ActionDateRangeThru == DateTime.MinValue)
			{
				ActionDateRangeThru = null;
			}

			Customer				= rr.FetchNullableString();
			ActionItemType			= rr.FetchNullableString();
			ActionItemState			= rr.FetchInt();
			ActionItemStateText		= rr.FetchField();
			EnteredByEmpNid			= rr.FetchInt();
			EntryTime				= rr.FetchDateTime();
		}
	

		public ActionItem()
		{
		}

		/// <summary>
		/// Rebuilds an item from ToBlob output. Tokens missing from the blob leave fields at their
		/// defaults, so a blob without ActionItemNumber gives null and one without a time gives
		/// null for that time.
		/// </summary>
		public ActionItem(string blob)
		{
			foreach (var f in Upload.TokenBlob.Tokens(blob))
			{
				// An unknown number still casts to eToken without error; it matches no case and is
				// skipped.
				var token = (eToken)f.Token;
				switch (token)
				{
					case eToken.EnteredByEmpNid:			EnteredByEmpNid = f.IntValue;							break;
					case eToken.EntryTime:					EntryTime = f.DateTimeValue;							break;
					case eToken.RequestedByEmpNid:			RequestedByEmpNid = f.IntValue;							break;
					case eToken.RequestedTime:				RequestedTime = f.DateTimeValue;						break;
					case eToken.AssignedByEmpNid:			AssignedByEmpNid = f.IntValue;							break;
					case eToken.AssignedTime:				AssignedTime = f.DateTimeValue;							break;
					case eToken.AssignedToEmpNid:			AssignedToEmpNid = f.IntValue;							break;
					case eToken.CompletedByEmpNid:			CompletedByEmpNid = f.IntValue;							break;
					case eToken.CompletedTime:				CompletedTime = f.DateTimeValue;						break;
					case eToken.CancelledByEmpNid:			VoidedByEmpNid = f.IntValue;							break;
					case eToken.CancelledTime:				VoidedTime = f.DateTimeValue;							break;
					case eToken.CusNid:						CusNid = f.IntValue;									break;
					case eToken.ActionItemTypeNid:			ActionItemTypeNid = f.IntValue;							break;
					case eToken.Description:				Description = f.StringValue;							break;
					case eToken.ActionDateRangeFrom:		ActionDateRangeFrom = f.DateTimeValue;					break;
					case eToken.ActionDateRangeThru:		ActionDateRangeThru = f.DateTimeValue;					break;
					case eToken.Closed:						Closed = f.BoolValue;									break;
					// Cancelled and Voided both set Voided, so whichever comes later in the blob
					// wins; ToBlob writes the same value under both.
					case eToken.Cancelled:					Voided = f.BoolValue;									break;
					case eToken.POS:						POS = f.StringValue;									break;
					case eToken.Contact:					Contact	= f.StringValue;								break;
					case eToken.ActionItemState:			ActionItemState = f.IntValue;							break;
					case eToken.Customer:					Customer = f.StringValue;								break;
					case eToken.ActionItemType:				ActionItemType = f.StringValue;							break;
					case eToken.ActionItemNumber:			ActionItemNumber = f.IntValue;							break;
					case eToken.Voided:						Voided = f.BoolValue;									break;
				}
			}
		}

		/// <summary>
		/// Writes each field under its eToken key cast to char. Nullable times and the item number
		/// are written only when they have a value, and the blob constructor reads an absent key
		/// back as null.
		/// </summary>
		public string ToBlob()
		{
			var blob = new Upload.TokenBlob();
			blob.AddInt((char)eToken.EnteredByEmpNid, EnteredByEmpNid);
			blob.AddDateTime((char)eToken.EntryTime, EntryTime);
			blob.AddInt((char)eToken.RequestedByEmpNid, RequestedByEmpNid);
			if (RequestedTime != null) blob.AddDateTime((char)eToken.RequestedTime, RequestedTime.Value);
			blob.AddInt((char)eToken.AssignedByEmpNid, AssignedByEmpNid);
			if (AssignedTime != null) blob.AddDateTime((char)eToken.AssignedTime, AssignedTime.Value);
			blob.AddInt((char)eToken.AssignedToEmpNid, AssignedToEmpNid);
			blob.AddInt((char)eToken.CompletedByEmpNid, CompletedByEmpNid);
			if (CompletedTime != null) blob.AddDateTime((char)eToken.CompletedTime, CompletedTime.Value);
			blob.AddInt((char)eToken.CancelledByEmpNid, VoidedByEmpNid);
			if (VoidedTime != null) blob.AddDateTime((char)eToken.CancelledTime, VoidedTime.Value);
			blob.AddInt((char)eToken.CusNid, CusNid);
			blob.AddInt((char)eToken.ActionItemTypeNid, ActionItemTypeNid);
			blob.AddString((char)eToken.Description, Description);
			if (ActionDateRangeFrom != null) blob.AddDateTime((char)eToken.ActionDateRangeFrom, ActionDateRangeFrom.Value);
			if (ActionDateRangeThru != null) blob.AddDateTime((char)eToken.ActionDateRangeThru, ActionDateRangeThru.Value);
			blob.AddBool((char)eToken.Closed, Closed);
			blob.AddBool((char)eToken.Cancelled, Voided);
			blob.AddString((char)eToken.POS, POS);
			blob.AddString((char)eToken.Contact, Contact);
			blob.AddInt((char)eToken.ActionItemState, ActionItemState);
			blob.AddString((char)eToken.Customer, Customer);
			blob.AddString((char)eToken.ActionItemType, ActionItemType);
			if (ActionItemNumber != null) blob.AddInt((char)eToken.ActionItemNumber, ActionItemNumber.Value);
			// Voided is written a second time here under its own token, after the Cancelled token
			// above.
			blob.AddBool((char)eToken.Voided, Voided);

			return blob.ToString();
		}
	}
}
