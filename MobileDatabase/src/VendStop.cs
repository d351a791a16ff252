/*
 * Works out which vending machines the logged-in driver services at a customer stop and manages
 * the vend entry work for each of them. The constructor fills an included list and three distance
 * buckets of machines at other customers, using today's to-do entries and work already in the
 * mobile upload. The Include, Exclude and Move methods then shift machines between these lists by
 * index. A controller for each machine is built once, on first request, from a resumed or new vend
 * ticket, a copy of the planogram and an optional replenishment prefill, and is then cached by
 * equipment number. SaveVendTicket marks the ticket ready to upload, voids the replenishment
 * orders it fulfils and closes the session log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sollevik;
using sollevik.PricingLogic;
using sollevik.VendLib;
using MobileDatabase.Download;
using MobileDatabase.Upload;

namespace MobileDatabase
{
	public class VendStop
	{
		/// <summary>
		/// Returns null unless the logged-in employee does full-service vending or vend presell and
		/// the customer has at least one vending machine; only then is the stop constructed.
		/// </summary>
		public static VendStop GetVendStopOrNull(MobileCache cache, int cusNid, ShortDate today, bool showAllMachines)
		{
			Employee logInEmployee = cache.MobileDownload.Employee(SharedCache.LoggedInEmpNid);
			bool flag = logInEmployee.DoesFullServiceVending || logInEmployee.DoesVendPresell;
			if (!flag)
			{
				return null;
			}

			int numberOfVendingMachinesAtCustomer = cache.NumberOfVendingMachinesAtCustomer(cusNid);
			if (numberOfVendingMachinesAtCustomer == 0)
			{
				return null;
			}

			VendStop result = new VendStop(cache, cusNid, today, showAllMachines);
			return result;
		}

		/// <summary>
		/// Machines serviced at this stop, in display order; the three lists below hold other
		/// customers' machines, bucketed by their distance from this customer.
		/// </summary>
		List<VendMachine> _includedVendMachines = new List<VendMachine>();

		List<VendMachine> _withinQuarterMileVendMachines = new List<VendMachine>();

		List<VendMachine> _withinOneMileVendMachines = new List<VendMachine>();

		List<VendMachine> _otherVendMachines = new List<VendMachine>();

		/// <summary>
		/// Controllers keyed by equipment number, so repeated requests for one machine return the
		/// same controller and its unsaved edits.
		/// </summary>
		Dictionary<int, VendEntryController> _vendEntryControllers = new Dictionary<int, VendEntryController>();

		public IEnumerable<VendMachine> IncludedVendMachines
		{
			get
			{
				return _includedVendMachines;
			}
		}

		/// <summary>
		/// Machine count at the customer before any filtering; set once in the constructor and not
		/// updated by the Include or Exclude methods.
		/// </summary>
		int _numberOfVendingMachinesScheduledOrNot;

		/// <summary>
		/// Count left after the scheduled filter; it equals the total when showAllMachines is true,
		/// so HasUnscheduledVendingMachines is true only when the filter removed something.
		/// </summary>
		int _numberOfScheduledVendingMachines;

		public bool HasScheduledVendingMachines
		{
			get
			{
				return _numberOfScheduledVendingMachines > 0;
			}
		}

		public bool HasUnscheduledVendingMachines
		{
			get
			{
				return _numberOfVendingMachinesScheduledOrNot > _numberOfScheduledVendingMachines;
			}
		}

		VendStop(MobileCache cache, int cusNid, ShortDate today, bool showAllMachines)
		{
			int logInEmpNid = SharedCache.LoggedInEmpNid;
			Customer customer = cache.MobileDownload.Customer(cusNid);

			TodoEntry[] todoEntries = cache.GetTodoEntries(today);
			// Starts from the machines on today's to-do entries, then adds machines that already
			// have hand-entered vend tickets or orders with nonzero quantities, so a machine
			// already worked counts as scheduled even when it is not on today's list.
			var equipNidsScheduledForTodayOrThatHaveEntriesAlready = sollevik.IEnumerableExtensions.ToHashSet(todoEntries.SelectMany(x => x.VendMachinesScheduledTodayForMe));

			foreach (VendTicket vendTicket in cache.MobileUpload.VendTickets.Where(x => x.HasDataEnteredByHandheld()))
			{
				equipNidsScheduledForTodayOrThatHaveEntriesAlready.Add(vendTicket.EquipNid);
			}

			foreach (OrderBlob order in cache.MobileUpload.Orders.Where(x => x.ToEquipNid > 0 && x.Lines.Any(y => y.QtyOrdered != 0)))
			{
				equipNidsScheduledForTodayOrThatHaveEntriesAlready.Add(order.ToEquipNid);
			}

			// Customers with a to-do entry today; when showAllMachines is false, only these
			// customers' machines are scanned for the distance buckets.
			var customersScheduledForToday = sollevik.IEnumerableExtensions.ToHashSet(todoEntries.Select(x => x.Customer.RecNid));

			int[] vendMachinesAtCustomer = cache.UpdatableCustomerRecord.GetStopEquipNids(cusNid).ToArray();
			this._numberOfVendingMachinesScheduledOrNot = vendMachinesAtCustomer.Length;

			if (!showAllMachines)
			{
				// Example: a customer with 3 machines, 1 of them scheduled, gives a total of 3 and
				// a scheduled count of 1, so HasUnscheduledVendingMachines is true.
				vendMachinesAtCustomer = vendMachinesAtCustomer.Where(x => equipNidsScheduledForTodayOrThatHaveEntriesAlready.Contains(x)).ToArray();
			}
			this._numberOfScheduledVendingMachines = vendMachinesAtCustomer.Length;

			this._includedVendMachines = VendMachine.GetVendMachinesByEquipNids(cache, logInEmpNid, vendMachinesAtCustomer).ToList();

			// The loop visits every downloaded customer; skipping equipment that is already
			// included keeps a machine from appearing both in the included list and in a bucket.
			var equipNidsToIgnore = sollevik.IEnumerableExtensions.ToHashSet(this._includedVendMachines.Select(x => x.EquipNid));
			foreach (Customer otherCustomer in cache.MobileDownload.AllCustomers)
			{
				if (!showAllMachines
					&& !customersScheduledForToday.Contains(otherCustomer.RecNid))
				{
					continue;
				}

				IEnumerable<VendMachine> otherVendMachines = VendMachine.GetVendMachines(cache, logInEmpNid, otherCustomer.RecNid);

				// When nothing is included, the exclusion filter is simply not added.
				if (equipNidsToIgnore.Count > 0)
				{
					otherVendMachines = otherVendMachines.Where(x => !equipNidsToIgnore.Contains(x.EquipNid));
				}

				if (!showAllMachines)
				{
					otherVendMachines = otherVendMachines.Where(x => equipNidsScheduledForTodayOrThatHaveEntriesAlready.Contains(x.EquipNid));
				}

				// Missing coordinates on either customer give 999 miles, which places those
				// machines in the Other bucket.
				double distance = customer.HasLatLong && otherCustomer.HasLatLong
				                  	? otherCustomer.GetDistanceInMiles(customer.ShipLatitude, customer.ShipLongitude)
				                  	: 999d;

				// Example: 0.25 miles goes to the quarter-mile bucket, 0.6 to the one-mile bucket
				// and 1.5 to Other; every machine of one other customer lands in the same bucket.
				var targetList = distance <= 0.25d ? this._withinQuarterMileVendMachines : distance <= 1d ? this._withinOneMileVendMachines : this._otherVendMachines;

				targetList.AddRange(otherVendMachines);
			}
		}

		/// <summary>
		/// Returns the cached controller if there is one; otherwise it builds one only when entry
		/// has already started for the machine, and returns null when it has not.
		/// </summary>
		public VendEntryController GetVendEntryControllerOrNull(MobileCache cache, int cusNid, int empNid, int equipNid)
		{
			if (_vendEntryControllers.ContainsKey(equipNid))
			{
				return _vendEntryControllers[equipNid];
			}

			if (!HasStartedVendEntryForThisMachine(cache.MobileUpload, equipNid))
			{
				return null;
			}

			return this.GetOrCreateVendEntryController(cache, cusNid, empNid, equipNid);
		}

		/// <summary>
		/// On the first request for a machine, presell employees get the upload's non-voided fresh
		/// presell order for this customer and machine, parsed with its order number, or a newly
		/// created one if none exists; other employees get no presell order.
		/// </summary>
		public VendEntryController GetOrCreateVendEntryController(MobileCache cache, int cusNid, int empNid, int equipNid)
		{
			if (!_vendEntryControllers.ContainsKey(equipNid))
			{
				Order newVendPresellOrder;

				bool doesVendPresell = cache.MobileDownload.Employee(empNid).DoesVendPresell;
				if (doesVendPresell)
				{
					OrderBlob existingVendPresellOrderBlob = cache.MobileUpload.Orders.FirstOrDefault(x =>
						x.OrderType == eOrderType.FreshPresellOrder
						&& x.ToCusNid == cusNid
						&& x.ToEquipNid == equipNid
						&& !x.IsVoided);
					if (existingVendPresellOrderBlob == null)
					{
						newVendPresellOrder = OrderHelper.GetVendPresellOrder(cache, empNid, cusNid, equipNid);
					}
					else
					{
						newVendPresellOrder = MobileOrderParser.FromBlob(cache, cache.OrderCalculatorCache, (int?)existingVendPresellOrderBlob.OrderNumber, existingVendPresellOrderBlob.Blob);
					}
				}
				else
				{
					newVendPresellOrder = null;
				}

				_vendEntryControllers[equipNid] = GetVendEntryControllerCore(cache, cusNid, empNid, equipNid, newVendPresellOrder);
			}

			return _vendEntryControllers[equipNid];
		}

		/// <summary>
		/// True when the upload holds any vend ticket for the machine, whatever its status, or a
		/// non-voided replenishment order aimed at it.
		/// </summary>
		static bool HasStartedVendEntryForThisMachine(MobileUpload mobileUpload, int equipNid)
		{
			bool hasStartedVendTicket = mobileUpload.VendTickets.Any(x => x.EquipNid == equipNid);

			if (hasStartedVendTicket)
			{
				return true;
			}

			// Has created replenishment order already?
			bool hasStartedReplenishmentOrder = mobileUpload.Orders.Any(x => x.IsVendingReplenishment && !x.IsVoided && x.ToEquipNid == equipNid);
			if (hasStartedReplenishmentOrder)
			{
				return true;
			}

			return false;
		}

		static VendEntryController GetVendEntryControllerCore(MobileCache cache, int cusNid, int empNid, int equipNid, Order newVendPresellOrder)
		{
			// Look for requests in this mobile upload
			VendTicket existingUnsubmittedVendTicket = cache.MobileUpload.GetVendTicketsByEquipNid(equipNid).LastOrDefault();

			// When a planogram is found, the controller receives a new object that carries over
			// only the from date, thru date and inventory; any other planogram properties keep
			// their defaults.
			VendPlanogram mostRecentVendPlanogram = cache.GetDownloadedVendPlanogramOrPlanogramFromVendSetupLines(equipNid);
			if (mostRecentVendPlanogram != null)
			{
				mostRecentVendPlanogram = new VendPlanogram()
					{
						PlanogramFromDate = mostRecentVendPlanogram.PlanogramFromDate,
						PlanogramThruDate = mostRecentVendPlanogram.PlanogramThruDate,
						VendInventory = mostRecentVendPlanogram.VendInventory,
					};
			}

			// This inventory feeds the controller and also seeds the meters of a new ticket.
			VendInventory vendInventory = cache.GetVendInventoryExcludingVendTicketInCurrentMobileUpload(equipNid);

			// The last ticket for the machine in the upload is resumed; a new ticket is prepared
			// only when there is none.
			VendTicket ticket = existingUnsubmittedVendTicket ?? PrepareNewVendTicket(cache, cusNid, empNid, vendInventory);

			VendEntryController vendEntryController = new VendEntryController(cache, vendInventory, mostRecentVendPlanogram, ticket);
			vendEntryController.NewVendPresellOrder = newVendPresellOrder;

			// Newest ordered date comes first, and ties go to the higher order number.
			OrderBlob[] vendReplenishments = cache
				.GetDownloadedVendReplenishmentsForMachine(vendEntryController.CusNid, vendEntryController.EquipNid)
				.OrderByDescending(x => x.OrderedDate)
				.ThenByDescending(x => x.OrderNumber)
				.ToArray();

			ShortDate today = ShortDate.Today;

			OrderBlob replenishmentOrderBlob;
			// A replenishment shipped today is preferred; otherwise the newest one shipped before
			// today is used, and one shipped after today is never chosen. Example: orders shipped
			// yesterday and tomorrow give the one shipped yesterday.
			replenishmentOrderBlob = vendReplenishments.FirstOrDefault(x => x.ShippedDate == today) ?? vendReplenishments.FirstOrDefault(x => x.ShippedDate < today);

			if (replenishmentOrderBlob != null)
			{
				// The prefill is skipped when the chosen order's number matches an order in any
				// mobile upload.
				bool isReplenishmentOrderFromMobileUpload = cache.AllMobileUploads
					.SelectMany(x => x.Orders)
					.Any(x => x.OrderNumber == replenishmentOrderBlob.OrderNumber);
				if (!isReplenishmentOrderFromMobileUpload)
				{
					Order vendReplenishment = MobileOrderParser.FromBlob(cache, cache.OrderCalculatorCache, replenishmentOrderBlob.Blob);
					vendEntryController.PrepopulateFromOrder(cache, vendReplenishment);
				}
			}


			// Legacy tickets take their levels from the setup lines on the machine's equipment
			// record.
			if (vendEntryController.IsLegacyTicket)
			{
				sollevik.VendLib.VendSetupLine[] vendSetupLines = cache.MobileDownload.EquipmentRecord(vendEntryController.EquipNid).VendSetupLines;
				SetLegacyLevels(cache, vendEntryController, vendSetupLines);
			}

			return vendEntryController;
		}

		/// <summary>
		/// Does nothing when there are no setup lines. Otherwise it sums Qty per item and sets that
		/// level on the item's smallest alt pack; for example, two lines for one item with Qty 4
		/// and 6 set a level of 10.
		/// </summary>
		static void SetLegacyLevels(MobileCache cache, VendEntryController vendEntryController, VendSetupLine[] vendSetupLines)
		{
			if (vendSetupLines == null || !vendSetupLines.Any())
			{
				return;
			}

			// Legacy levels - set in setup lines
			foreach (IGrouping<int, VendSetupLine> vendSetupLineGroup in vendSetupLines.GroupBy(x => x.ItemNid))
			{
				int itemNid = vendSetupLineGroup.Key;
				int altPackNid = cache.GetSmallestAltPackNid(itemNid);
				int parFromSetup = vendSetupLineGroup.Sum(x => x.Qty);
				vendEntryController.SetLegacyLevel(altPackNid, parFromSetup);
			}
		}

		/// <summary>
		/// Adds columns only when the controller has no real ones. It then returns early if the
		/// machine has no setup lines; otherwise it marks the ticket as legacy, sets the levels and
		/// adds one item config for each item in the setup lines.
		/// </summary>
		public static void InitializeVendEntryController(MobileCache cache, VendEntryController vendEntryController, VendMachine vendMachine)
		{
			if (vendEntryController.GetVendColumnConfig().NumberOfRealColumns == 0)
			{
				string[] columnIDs = vendMachine.GetColumnIDsFromPlanogramOrVendSetupLines(cache.MobileDownload).SelectMany(x => new VendColumnConfig(x).ColumnIDs).ToArray();
				vendEntryController.AddColumns(columnIDs);
			}

			sollevik.VendLib.VendSetupLine[] vendSetupLines = vendMachine.VendSetupLines;
			if (vendSetupLines == null || !vendSetupLines.Any())
			{
				return;
			}

			vendEntryController.IsLegacyTicket = true;

			SetLegacyLevels(cache, vendEntryController, vendSetupLines);

			// Add items to vend entry controller
			foreach (IGrouping<int, VendSetupLine> vendSetupLineGroup in vendSetupLines.GroupBy(x => x.ItemNid))
			{
				int itemNid = vendSetupLineGroup.Key;
				int smallestAltPackNid = cache.GetSmallestAltPackNid(itemNid);

				// Column IDs
				string[] columnIDs = vendSetupLineGroup
					.Select(x => x.ColumnID)
					.Where(x => !string.IsNullOrEmpty(x) && !VendColumnConfig.IsFakeColumnID(x))
					.ToArray();
				VendColumnConfig vendColumnConfig = new VendColumnConfig(columnIDs);

				// Suggested par
				int? suggestedPar = vendSetupLineGroup.Sum(x => x.Par);
				if (suggestedPar == 0)
				{
					suggestedPar = null;
				}

				// Vend price
				Money2 vendPrice = vendSetupLineGroup.First().VendPrice;

				VendEntryController.VendItemConfig itemConfig = new VendEntryController.VendItemConfig(smallestAltPackNid, vendPrice, suggestedPar, vendColumnConfig);
				vendEntryController.AddItem(itemConfig);
			}
		}

		/// <summary>
		/// Creates a ticket stamped with the current time, the handheld's truck and the next ticket
		/// number, with the given employee as both driver and entering employee.
		/// </summary>
		static VendTicket PrepareNewVendTicket(MobileCache cache, int cusNid, int empNid, VendInventory vendInventory)
		{
			VendTicket ticket =
				new VendTicket()
				{
					CusNid = cusNid,
					EquipNid = vendInventory.EquipNid,
					DriverNid = empNid,
					EnteredByEmpNid = empNid,
					TimeOfService = DateTime.Now,
					TrkNid = cache.MobileDownload.HandheldRecord.TrkNid,
					TicketNumber = cache.GetNextVendTicketNumber(),
				};

			// Fill in new meters
			IEnumerable<VendMeter> meters = vendInventory.Meters.Where(m =>
				{
					VendTicketMeter ticketMeter = ticket.Meters.Find(vtm => vtm.MeterSequence == m.MeterSequence && vtm.MeterType == m.MeterType);
					return ticketMeter == null;
				});

			// The Where is deferred, so each inventory meter is checked against ticket.Meters only
			// when the loop reaches it; a later meter with the same sequence and type as one
			// already added is skipped.
			foreach (VendMeter vendMeter in meters)
			{
				ticket.Meters.Add(
					new VendTicketMeter()
					{
						MeterSequence = vendMeter.MeterSequence,
						MeterType = vendMeter.MeterType,
						OldReading = vendMeter.MeterReading,
						OldPrice = vendMeter.MeterPrice,
					}
				);
			}

			return ticket;
		}

		/// <summary>
		/// Marks the ticket ready to upload and adds or replaces it in the upload. If a
		/// replenishment order is given, it is voided and stamped with the ticket number, then
		/// every other downloaded replenishment for the same customer and machine is voided as
		/// well. The session end event is logged last.
		/// </summary>
		public static void SaveVendTicket(MobileCache mobileCache, int empNid, int cusNid, VendTicket vendTicket, Order replenishmentOrder)
		{
			vendTicket.HandheldVendTicketStatus = VendTicket.eVendTicketStatus.ReadyToUpload;

			MobileUpload mobileUpload = mobileCache.MobileUpload;
			mobileUpload.AddOrReplaceVendTicket(vendTicket);

			if (replenishmentOrder != null)
			{
				replenishmentOrder.Void();
				replenishmentOrder.VoidedByNid = empNid;
				replenishmentOrder.VoidReason = string.Format("Fulfilled vending replenishment via vend ticket {0}", vendTicket.TicketNumber);
				replenishmentOrder.ReplenishmentVendTicketNumber = vendTicket.TicketNumber;
				replenishmentOrder.VoidedDate = DateTime.Now;

				mobileUpload.AddOrReplaceOrder(new OrderBlob(mobileCache, replenishmentOrder, null));
				mobileUpload.AddSessionLogEntry(cusNid, vendTicket.TicketNumber, string.Format("Voided vending replenishment order {0}", replenishmentOrder.OrderNumber));

				// Et tu Brute? Better make sure we didn't deliver this machine multiple times on the same day. If
				// so, we have to void the other delivery replenishment order as well.
				IEnumerable<OrderBlob> otherVendReplnishmentsForMachine = mobileCache
					.GetDownloadedVendReplenishmentsForMachine(replenishmentOrder.ToCusNid, replenishmentOrder.ToEquipNid)
					.Where(x => x.OrderNumber != replenishmentOrder.OrderNumber);

				foreach (OrderBlob vendReplnishmentBlob in otherVendReplnishmentsForMachine)
				{
					// Each other replenishment is parsed with the caches of the order being
					// fulfilled and then stored back as a blob.
					Order otherReplenishmentOrder = MobileOrderParser.FromBlob(replenishmentOrder.DatabaseCache, replenishmentOrder.OrderCalculatorCache, vendReplnishmentBlob.Blob);
					otherReplenishmentOrder.Void();
					otherReplenishmentOrder.VoidedByNid = empNid;
					otherReplenishmentOrder.VoidReason = string.Format("Fulfilled vending replenishment via vend ticket {0} from more recent replenishment request (order #{1})", vendTicket.TicketNumber, replenishmentOrder.OrderNumber);
					otherReplenishmentOrder.ReplenishmentVendTicketNumber = vendTicket.TicketNumber;
					otherReplenishmentOrder.VoidedDate = DateTime.Now;

					mobileUpload.AddOrReplaceOrder(new OrderBlob(mobileCache, otherReplenishmentOrder, null));
					mobileUpload.AddSessionLogEntry(cusNid, vendTicket.TicketNumber, string.Format("Voided vending replenishment order {0} (fulfulled more recent replenishment request (order #{1}))", otherReplenishmentOrder.OrderNumber, replenishmentOrder.OrderNumber));
				}
			}
			
			mobileUpload.AddSessionLogEntry(cusNid, vendTicket.TicketNumber, "Saved vend ticket");
			mobileUpload.AddSessionLogEndEvent();
		}

		/// <summary>
		/// Each value names one of the four machine lists.
		/// </summary>
		public enum eVendMachineListType
		{
			Included,

			WithinQuarterMile,

			WithinOneMile,

			Other,
		}

		/// <summary>
		/// The default branch covers Other and any undefined value.
		/// </summary>
		public int GetNumberOfVendingMachines(eVendMachineListType listType)
		{
			switch (listType)
			{
				case eVendMachineListType.Included:
					return this._includedVendMachines.Count;

				case eVendMachineListType.WithinQuarterMile:
					return this._withinQuarterMileVendMachines.Count;

				case eVendMachineListType.WithinOneMile:
					return this._withinOneMileVendMachines.Count;

				default:
					return this._otherVendMachines.Count;
			}
		}

		/// <summary>
		/// Unlike the other list accessors, this one throws for a value outside the four defined
		/// lists.
		/// </summary>
		public int GetNumberOfCustomers(eVendMachineListType listType)
		{
			switch (listType)
			{
				case eVendMachineListType.Included:
					return GetNumberOfCustomersCore(this._includedVendMachines);

				case eVendMachineListType.WithinQuarterMile:
					return GetNumberOfCustomersCore(this._withinQuarterMileVendMachines);

				case eVendMachineListType.WithinOneMile:
					return GetNumberOfCustomersCore(this._withinOneMileVendMachines);

				case eVendMachineListType.Other:
					return GetNumberOfCustomersCore(this._otherVendMachines);

				default:
					throw new ArgumentOutOfRangeException("listType", listType.ToString());
			}
		}

		/// <summary>
		/// Counts distinct customer numbers; 3 machines belonging to 2 customers give 2.
		/// </summary>
		static int GetNumberOfCustomersCore(List<VendMachine> machines)
		{
			return machines.Select(x => x.CusNid).Distinct().Count();
		}

		/// <summary>
		/// The index is not range-checked here; the list indexer throws when it is out of range.
		/// </summary>
		public VendMachine GetVendingMachineAt(int i, VendStop.eVendMachineListType listType)
		{
			switch (listType)
			{
				case eVendMachineListType.Included:
					return this._includedVendMachines[i];

				case eVendMachineListType.WithinQuarterMile:
					return this._withinQuarterMileVendMachines[i];

				case eVendMachineListType.WithinOneMile:
					return this._withinOneMileVendMachines[i];

				default:
					return this._otherVendMachines[i];
			}
		}

		/// <summary>
		/// Moves the included machine at index i to the front of the target bucket; the returned 0
		/// is its new index there.
		/// </summary>
		public int ExcludeMachine(int i, eVendMachineListType listTypeToMoveTo)
		{
			VendMachine vendMachine = this._includedVendMachines[i];
			this._includedVendMachines.Remove(vendMachine);

			switch (listTypeToMoveTo)
			{
				case eVendMachineListType.Included:
					throw new InvalidOperationException("This method must move a vend machine between lists");

				case eVendMachineListType.WithinQuarterMile:
					this._withinQuarterMileVendMachines.Insert(0, vendMachine);
					break;

				case eVendMachineListType.WithinOneMile:
					this._withinOneMileVendMachines.Insert(0, vendMachine);
					break;

				case eVendMachineListType.Other:
				default:
					this._otherVendMachines.Insert(0, vendMachine);
					break;
			}

			return 0;
		}

		/// <summary>
		/// Passes the same i on every pass because each removal shifts the later machines down.
		/// Example: i=2, length=3 moves the machines first at 2, 3 and 4, and the front inserts
		/// leave them in the target bucket in the order 4, 3, 2.
		/// </summary>
		public int ExcludeMachines(int i, int length, eVendMachineListType listTypeToMoveTo)
		{
			for (int j = i; j < i + length; j++)
			{
				this.ExcludeMachine(i, listTypeToMoveTo);
			}

			return 0;
		}

		/// <summary>
		/// Takes the machine at index i from the source bucket, appends it to the included list and
		/// returns its new index, which is the last one.
		/// </summary>
		public int IncludeMachine(int i, eVendMachineListType listTypeToMoveFrom)
		{
			VendMachine vendMachine;
			switch (listTypeToMoveFrom)
			{
				case eVendMachineListType.Included:
					throw new InvalidOperationException("This method must move a vend machine between lists");

				case eVendMachineListType.WithinQuarterMile:
					vendMachine = this._withinQuarterMileVendMachines[i];
					this._withinQuarterMileVendMachines.Remove(vendMachine);
					break;

				case eVendMachineListType.WithinOneMile:
					vendMachine = this._withinOneMileVendMachines[i];
					this._withinOneMileVendMachines.Remove(vendMachine);
					break;

				case eVendMachineListType.Other:
				default:
					vendMachine = this._otherVendMachines[i];
					this._otherVendMachines.Remove(vendMachine);
					break;
			}

			this._includedVendMachines.Add(vendMachine);

			return this._includedVendMachines.Count - 1;
		}

		/// <summary>
		/// Reuses index i because each removal shifts the bucket. The machines are appended in
		/// their original order, the result is the index of the last one, and a length of 0 or less
		/// returns 0.
		/// </summary>
		public int IncludeMachines(int i, int length, eVendMachineListType listTypeToMoveFrom)
		{
			int newIndex = 0;
			for (int j = i; j < i + length; j++)
			{
				newIndex = IncludeMachine(i, listTypeToMoveFrom);
			}

			return newIndex;
		}

		/// <summary>
		/// The removal happens first, so destinationIndex counts positions in the shortened list
		/// and may be at most Count - 1.
		/// </summary>
		public void MoveIncludedMachine(int sourceIndex, int destinationIndex)
		{
			VendMachine vendMachine = this._includedVendMachines[sourceIndex];
			this._includedVendMachines.RemoveAt(sourceIndex);
			this._includedVendMachines.Insert(destinationIndex, vendMachine);
		}

		/// <summary>
		/// Uses the same thresholds as the constructor, but measures from customer to
		/// otherCustomer; when either customer lacks coordinates, the result is Other.
		/// </summary>
		public static eVendMachineListType GetVendMachineListTypeForExclusion(Customer customer, Customer otherCustomer)
		{
			if (!customer.HasLatLong || !otherCustomer.HasLatLong)
			{
				return eVendMachineListType.Other;
			}

			double distance = customer.GetDistanceInMiles(otherCustomer.ShipLatitude, otherCustomer.ShipLongitude);

			if (distance <= 0.25d)
			{
				return eVendMachineListType.WithinQuarterMile;
			}
			else if (0.25d < distance && distance <= 1d)
			{
				return eVendMachineListType.WithinOneMile;
			}
			else
			{
				return eVendMachineListType.Other;
			}
		}
	}
}
