using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using sollevik;
using MobileDatabase.Download;
using MobileDatabase.Upload;
using sollevik.VendLib;

namespace MobileDatabase
{
	/// <summary>
	/// A vending machine at a customer placement, with its next service date and employee worked
	/// out when it is built.
	/// </summary>
	public class VendMachine //Abstraction of an Equipment machine
	{
		readonly Equipment _machine;
		public readonly int CusNid; /*Represents the CusNid of the Parent Equipment/Customer*/
		public readonly bool ScheduledForMe; /*Represents whether the logged in EmpNid is the schedule EmpNid or not*/
		public readonly bool ScheduledForToday;
		public readonly string EmpRecName; //Represents the Service EmpName
		public readonly int EmpNid; /*Represents the EmpNid of the servicer*/
		public readonly string Status;
		public readonly string ScheduleDate;
		public readonly string ModelRecName;
		public readonly string TypeRecName;
		public readonly string RecName;
		public readonly string Location;
		public readonly int EquipNid;
		public readonly string LockKeyNumber;
		public readonly int NextServiceEmpNid;
		public readonly DateTime NextServiceDate;

		//Gets the ColumnIDs that have slot Sizes from either the Planogram or the VendSetupLines
		public string[] GetColumnIDsFromPlanogramOrVendSetupLines(MobileDownload mobileDownload)
		{
			// Setup-line column IDs win over the planogram. The planogram is used only when no
			// usable setup-line ID exists, and fake or empty IDs are always left out.
			if (_machine.VendSetupLines != null) //If VendSetupLines exist
			{
				string[] VendSetupLineIDs = _machine.VendSetupLines.Select(x => x.ColumnID).Where(x => !string.IsNullOrEmpty(x) && !VendColumnConfig.IsFakeColumnID(x)).ToArray();
				if (VendSetupLineIDs.Any()) // If VenSetupLines AND at least one ColumnID has a slot size
					return VendSetupLineIDs;
			}
			if (_machine.VendPlanogramNid != 0) //If the Planogram exists
			{
				var vendPlanogram = mobileDownload.VendPlanogramRecord(_machine.VendPlanogramNid);
				string[] PlanogramIDs = vendPlanogram.VendInventory.AllVendColumns.Where(x => !string.IsNullOrEmpty(x) && !VendColumnConfig.IsFakeColumnID(x)).ToArray();
				if (PlanogramIDs.Any()) // If Planogram AND at least one ColumnID has a slot size
					return PlanogramIDs;
			}
			// An empty array, not null, when neither source has a usable column.
			return new string[] { }; //return an empty array
		}

		//Gets the setup lines for the machine. Always returns an array (never null).
		public VendSetupLine[] VendSetupLines
		{
			get
			{
				return _machine.VendSetupLines ?? new VendSetupLine[] { };
			}
		}

		VendMachine(MobileCache cache, int loggedInEmpNid, Customer selectedCustomer, VendMachinePlacement placement, Equipment machine) //Constructor
		{
			CusNid = selectedCustomer.RecNid;
			_machine = machine;

			//Populate the service tech name and try and use the logged in user if it's the same, otherwise use the next service tech
			VendHelper.GetScheduledDateAndEmpForEquipOnOrAfter(cache, selectedCustomer, machine.EquipNid, DateTime.Today, out NextServiceEmpNid, out NextServiceDate);//Find out what the next scheduled date and Emp is for that machine
			ScheduledForMe = NextServiceEmpNid == loggedInEmpNid; //Find out if this Equipment machine is ScheduledForMe or not
			// Today is read from both DateTime.Now and DateTime.Today in this constructor; the two
			// calls can fall on different days around midnight.
			ScheduledForToday = NextServiceDate.Date == DateTime.Now.Date;
			var loggedInEmp = cache.MobileDownload.Employee(loggedInEmpNid);
			if (ScheduledForMe) //If this is Scheduled for me
			{
				EmpRecName = loggedInEmp.LabelName; //Use the LabelName for this user
				EmpNid = loggedInEmp.RecNid;//Use the RecNid
			}
			else//Not ScheduledForMe
			{
				EmpRecName = cache.MobileDownload.Employee(NextServiceEmpNid).LabelName; //Otherwise use the NextServiceEmpNid
				EmpNid = NextServiceEmpNid;
			}

			Status = VendHelper.GetMachineStatusString(cache, loggedInEmpNid, machine, NextServiceEmpNid, NextServiceDate);
			// Gives "" when there is no schedule, the localized "Today" for today, otherwise a
			// short date.
			ScheduleDate = NextServiceDate == DateTime.MinValue ? "" : NextServiceDate.Date == DateTime.Today ? eoLocale.GetText("Today") : NextServiceDate.ToString("d");
			ModelRecName = machine.EquipModelNid == 0 ? "" : cache.MobileDownload.EquipmentModel(machine.EquipModelNid).LabelName;
			TypeRecName = machine.EquipTypeNid == 0 ? "" : cache.MobileDownload.EquipmentType(machine.EquipTypeNid).LabelName;
			RecName = machine.LabelName;
			Location = placement.LocationText;
			EquipNid = machine.EquipNid;
			LockKeyNumber = machine.LockKeyNumber;
		}

		/// <summary>
		/// With no schedule, gives the "no preset schedule" text. When the date is not today, both
		/// branches give the same "Scheduled on" text, whoever it is scheduled for.
		/// </summary>
		public string FullScheduleDescription
		{
			get
			{
				if (NextServiceDate == DateTime.MinValue)
					return eoLocale.Translated("No preset service schedule");
				else if (!ScheduledForToday)
				{
					string fullText = "";
					// ScheduleDate is already a formatted string here, so the {0:d} specifier has
					// no effect on it.
					if (!ScheduledForMe && !ScheduledForToday)
						fullText = eoLocale.Format("Scheduled on {0:d}", ScheduleDate);
					else if (!ScheduledForMe)
						fullText = eoLocale.Translated("Scheduled today");
					else if (!ScheduledForToday)
						fullText = eoLocale.Format("Scheduled on {0:d}", ScheduleDate);
					return fullText;
				}
				else
					return eoLocale.Translated("Scheduled today");
			}
		}

		public string MachineNumberModelAndType
		{
			get
			{
				string machineNumberModelAndType = RecName;
				if (!string.IsNullOrEmpty(ModelRecName))
					machineNumberModelAndType += " | " + ModelRecName;
				if (!string.IsNullOrEmpty(TypeRecName))
					machineNumberModelAndType += " | " + TypeRecName;
				return machineNumberModelAndType;
			}
		}

		public bool ShouldQuestionDriverBeforeServicing //if the current driver is not scheduled today we question him about it
		{
			get
			{
				// True unless the machine is scheduled both for the logged-in employee and for
				// today.
				return !ScheduledForMe || !ScheduledForToday;
			}
		}

		/// <summary>
		/// Machines are built lazily as the caller enumerates, and non-vending equipment is
		/// skipped.
		/// </summary>
		public static IEnumerable<VendMachine> GetVendMachines(MobileCache cache, int loggedInEmpNid, int cusNid) //A list of VendMachines constructed from a CusNid
		{
			var selectedCustomer = cache.MobileDownload.Customer(cusNid);
			foreach (VendMachinePlacement placement in cache.GetPlacementsAndVendingMachinesForCusNid(cusNid))//For each placement for this customer
			{
				foreach (var machine in placement.Equipment) //For each machine in the placement
				{
					if (!machine.IsVendingMachine)
						continue;
					var vendMachine = new VendMachine(cache, loggedInEmpNid, selectedCustomer, placement, machine);
					yield return vendMachine;
				}
			}
		}
		/// <summary>Get a VendMachine object given an EquipNid</summary>
		public static IEnumerable<VendMachine> GetVendMachinesByEquipNids(MobileCache cache, int loggedInEmpNid, params int[] equipNids)
		{
			foreach (int equipNid in equipNids)
			{
				var machine = cache.MobileDownload.EquipmentRecord(equipNid);
				if (!machine.IsVendingMachine)
					continue;
				int cusNid = machine.CusNid;

				var selectedCustomer = cache.MobileDownload.Customer(cusNid);
				// The placement is matched by location text; First throws when no placement has
				// that text.
				var placement = cache.GetPlacementsAndVendingMachinesForCusNid(cusNid).First(x => x.LocationText == machine.Placement);

				var vendMachine = new VendMachine(cache, loggedInEmpNid, selectedCustomer, placement, machine);
				yield return vendMachine;
			}
		}

	}

	/// <summary>
	/// Trade return lines joined by ';' in one string.
	/// </summary>
	public class TradeReturnLines : List<TradeReturnLine>
	{
		public TradeReturnLines()
		{

		}

		public TradeReturnLines(string blob)
		: this()
		{
			// Empty pieces are skipped, so an empty string decodes to an empty list.
			foreach (var i in blob.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
				this.Add(new TradeReturnLine(i));
		}

		public string ToBlob()
		{
			var blob = new StringBuilder();

			for (int k = 0; k < this.Count; k++)
			{
				blob.Append(this[k].ToBlob());

				// The separator goes only between lines, so a ToBlob of no lines gives "", and
				// that decodes back to an empty list.
				if (k + 1 != this.Count)
					blob.Append(";");
			}

			return blob.ToString();
		}
	}

	/// <summary>
	/// One line of a trade return, encoded with its own letters; these start at 'b'.
	/// </summary>
	public class TradeReturnLine
	{
		enum eToken //pick the next letter of alphabet that has not been used so far
		{
			AltPackFamilyNid = 'b',
			IsChargeable = 'c',
			DateCode = 'd',
			QtyPickedUp = 'e',
			CaseFraction = 'f',
			ReturnReasonNid = 'g',
			UnitPrice = 'h',
			UnitDeposit = 'i',
			PackageQualifier = 'j',
			CustomPrice = 'k',
		};

		public int AltPackFamilyNid { get; set; }
		public bool IsChargeable { get; set; }
		public DateTime? DateCode { get; set; }
		public int QtyPickedUp { get; set; }
		public decimal CaseFraction { get; set; }
		public int ReturnReasonNid { get; set; }
		public decimal UnitPrice { get; set; }
		public decimal UnitDeposit { get; set; }
		public ePackageQualifier PackageQualifier { get; set; }
		public bool CustomPrice { get; set; }

		public TradeReturnLine() { }

		public TradeReturnLine(string blob)
		{
			foreach (var f in TokenBlob.Tokens(blob))
				switch ((eToken)f.Token)
				{
					case eToken.AltPackFamilyNid:
						AltPackFamilyNid = f.IntValue;
						break;
					case eToken.IsChargeable:
						IsChargeable = f.BoolValue;
						break;
					case eToken.DateCode:
						DateCode = f.DateTimeValue;
						break;
					case eToken.QtyPickedUp:
						QtyPickedUp = f.IntValue;
						break;
					case eToken.CaseFraction:
						// Money and fraction values use two decimal places on the wire.
						CaseFraction = f.Decimal2Value;
						break;
					case eToken.ReturnReasonNid:
						ReturnReasonNid = f.IntValue;
						break;
					case eToken.UnitPrice:
						UnitPrice = f.Decimal2Value;
						break;
					case eToken.UnitDeposit:
						UnitDeposit = f.Decimal2Value;
						break;
					case eToken.PackageQualifier:
						PackageQualifier = (ePackageQualifier)f.IntValue;
						break;
					case eToken.CustomPrice:
						CustomPrice = f.BoolValue;
						break;
				}
		}

		public string ToBlob()
		{
			var blob = new TokenBlob();
			blob.AddInt((char)eToken.AltPackFamilyNid, AltPackFamilyNid);
			blob.AddBool((char)eToken.IsChargeable, IsChargeable);
			// An unset DateCode is left out, so decoding keeps it null.
			if (DateCode != null)
				blob.AddDateTime((char)eToken.DateCode, DateCode.Value);
			blob.AddInt((char)eToken.QtyPickedUp, QtyPickedUp);
			blob.AddDecimal2((char)eToken.CaseFraction, CaseFraction);
			blob.AddInt((char)eToken.ReturnReasonNid, ReturnReasonNid);
			blob.AddDecimal2((char)eToken.UnitPrice, UnitPrice);
			blob.AddDecimal2((char)eToken.UnitDeposit, UnitDeposit);
			blob.AddInt((char)eToken.PackageQualifier, (int)PackageQualifier);
			blob.AddBool((char)eToken.CustomPrice, CustomPrice);
			return blob.ToString();
		}
	}

	/// <summary>
	/// A trade return ticket. Its letters start at 'j' and only need to be unique within this blob,
	/// since the lines are nested inside one string field.
	/// </summary>
	public class TradeReturn
	{
		enum eToken //pick the next letter of alphabet that has not been used so far
		{

			TicketNumber = 'j',
			EnteredByEmpNid = 'k',
			EnteredDate = 'l',
			CusNid = 'm',
			RequestedByEmpNid = 'n',
			Note = 'o',
			TicketDate = 'p',
			TradeReturnLines = 'q'
		};

		public int TicketNumber { get; set; }
		public int EnteredByEmpNid { get; set; }
		public DateTime EnteredDate { get; set; }
		public int CusNid { get; set; }
		public int RequestedByEmpNid { get; set; }
		public string Note { get; set; }
		public DateTime TicketDate { get; set; }
		public TradeReturnLines TradeReturnLines { get; set; }

		public TradeReturn(int CusNid, int EnteredByEmpNid, int RequestedByEmpNid, DateTime TicketDate, DateTime EnteredDate)
		{
			this.CusNid = CusNid;
			this.EnteredByEmpNid = EnteredByEmpNid;
			this.RequestedByEmpNid = RequestedByEmpNid;
			this.TicketDate = TicketDate;
			this.EnteredDate = EnteredDate;
			this.TradeReturnLines = new TradeReturnLines();
		}

		/// <summary>
		/// With no 'q' token, TradeReturnLines stays null, unlike the other constructor, which
		/// always sets an empty list.
		/// </summary>
		public TradeReturn(string blob)
		{
			foreach (var f in TokenBlob.Tokens(blob))
				switch ((eToken)f.Token)
				{
					case eToken.TicketNumber:
						TicketNumber = f.IntValue;
						break;
					case eToken.EnteredByEmpNid:
						EnteredByEmpNid = f.IntValue;
						break;
					case eToken.EnteredDate:
						EnteredDate = f.DateTimeValue;
						break;
					case eToken.CusNid:
						CusNid = f.IntValue;
						break;
					case eToken.RequestedByEmpNid:
						RequestedByEmpNid = f.IntValue;
						break;
					case eToken.Note:
						Note = f.StringValue;
						break;
					case eToken.TicketDate:
						TicketDate = f.DateTimeValue;
						break;
					case eToken.TradeReturnLines:
						TradeReturnLines = new TradeReturnLines(f.StringValue);
						break;
				}
		}


		public string ToBlob()
		{
			var blob = new TokenBlob();
			blob.AddInt((char)eToken.TicketNumber, TicketNumber);
			blob.AddInt((char)eToken.EnteredByEmpNid, EnteredByEmpNid);
			blob.AddDateTime((char)eToken.EnteredDate, EnteredDate);
			blob.AddInt((char)eToken.CusNid, CusNid);
			blob.AddInt((char)eToken.RequestedByEmpNid, RequestedByEmpNid);
			blob.AddString((char)eToken.Note, Note);
			blob.AddDateTime((char)eToken.TicketDate, TicketDate);
			// Calling ToBlob with TradeReturnLines null throws here.
			blob.AddString((char)eToken.TradeReturnLines, TradeReturnLines.ToBlob());
			return blob.ToString();

		}
	}
}
