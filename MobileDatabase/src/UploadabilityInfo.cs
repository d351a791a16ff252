/*
 * Sorts the contents of the handheld's current mobile upload into finished work that may be
 * transmitted and work still in process, and reports what blocks a full-sync. The constructor asks
 * each per-category uploadability helper for its entries and counts the unfinished ones. When
 * anything finished exists, it builds a closed clone holding the finished items and a fresh open
 * upload holding the rest. SaveOpenAndNewlyClosedMobileUploads later persists that pair. The other
 * public methods read the same cache and entry arrays to produce unfinished-item lists, sync
 * screen text, full-sync warnings and upload-only restrictions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using sollevik;
using sollevik.PricingLogic;

namespace MobileDatabase
{
	/// <summary>
	/// The entry arrays, counts and split uploads are a snapshot taken in the constructor, while
	/// methods such as MayUploadOnly and UploadHasOrderStuff read the cache again each time they
	/// run.
	/// </summary>
	public class UploadabilityInfo
	{
		/// <summary>
		/// Every entry array starts empty, so when the constructor returns early on a null cache,
		/// enumerating methods see no entries rather than null.
		/// </summary>
		public readonly OrderUploadability[] OrderUploadabilityEntries = new OrderUploadability[0];
		private readonly MobileOrderRequestDeltaUploadability[] MobileOrderRequestDeltaUploadabilityEntries = new MobileOrderRequestDeltaUploadability[0];
		private readonly PurchaseUploadability[] PurchaseUploadabilityEntries = new PurchaseUploadability[0];
		private readonly TruckInspectionUploadability[] TruckInspectionUploadabilityEntries = new TruckInspectionUploadability[0];
		private readonly TruckCountUploadability[] TruckCountUploadabilityEntries = new TruckCountUploadability[0];
		private readonly PaymentUploadability[] PaymentUploadabilityEntries = new PaymentUploadability[0];
		private readonly CusPaymentApplyUploadability[] CusPaymentApplyUploadabilityEntries = new CusPaymentApplyUploadability[0];
		private readonly UxSurveyUploadability[] UxSurveyUploadabilityEntries = new UxSurveyUploadability[0];
		private readonly ReceivedTransferUploadability[] TransferUploadabilityEntries = new ReceivedTransferUploadability[0];
		private readonly DisplayLocationUploadability[] DisplayLocationEntries = new DisplayLocationUploadability[0];
		/// <summary>
		/// Uploads in the cache already marked Closed; their count alone is enough to make
		/// HasStuffToUpload true.
		/// </summary>
		private readonly MobileUpload[] ClosedMobileUploads = new MobileUpload[0];
		private MobileCache _mobileCache;

		private readonly int nPriorClosedMobileUploads;

		/// <summary>
		/// Total reported by the upload itself; the finished count is this total minus the summed
		/// work-in-process counts of the categories.
		/// </summary>
		private readonly int nThingsInMobileUpload;
		private readonly int nGoodThingsToUpload;

		/// <summary>
		/// Each nBad/nGood pair counts one category's entries with and without IsWorkInProcess; the
		/// constructor sums only the nBad values.
		/// </summary>
		private readonly int nBadOrders;
		private readonly int nGoodOrders;
		private readonly int nBadPurchases;
		private readonly int nGoodPurchases;
		private readonly int nBadTruckInspections;
		private readonly int nGoodTruckInspections;
		private readonly int nBadTruckCounts;
		private readonly int nGoodTruckCounts;
		private readonly int nBadPayments;
		private readonly int nGoodPayments;
		private readonly int nBadApplies;
		private readonly int nGoodApplies;
		private readonly int nBadSurveys;
		private readonly int nGoodSurveys;
		private readonly int nBadTransfers;
		private readonly int nGoodTransfers;
		private readonly int nBadDisplayLocations;
		private readonly int nGoodDisplayLocations;

		/// <summary>
		/// Zero whenever no split was made, which happens when the upload had no finished items.
		/// </summary>
		public int NumberOfOrdersOnOpenUpload
		{
			get { return MobileUploadToKeepOpen == null ? 0 : MobileUploadToKeepOpen.NbrOrders; }
		}

		/// <summary>
		/// A non-empty error message on the cache marks the download unusable, and
		/// GetUnfinishedItemsPreventingFullSync then yields nothing.
		/// </summary>
		private bool IsBadMobileDownload
		{
			get { return !String.IsNullOrEmpty(_mobileCache.ErrorMessage); }
		}

		/// <summary>
		/// HasWorkInProcess is true when any category has an unfinished entry; HasStuffToUpload is
		/// true when closed uploads already exist or finished items remain.
		/// </summary>
		public readonly bool HasWorkInProcess;
		public readonly bool HasStuffToUpload;

		/// <summary>
		/// GUID of the upload before cloning, used to find its DEX file when saving; set together
		/// with the two uploads below, and only when finished items exist.
		/// </summary>
		private readonly string OriginalMobileUploadGUID;
		private readonly MobileUpload MobileUploadToTransmit;
		private readonly MobileUpload MobileUploadToKeepOpen;

		/// <summary>
		/// An entry shown to the user as blocking a full-sync. Title and subtitle are resolved
		/// against the cache when displayed, so subclasses keep only a key such as an order blob or
		/// a customer nid.
		/// </summary>
		public abstract class UnfinishedItem
		{
			public abstract string GetTitle(MobileCache cache);
			public abstract string GetSubtitle(MobileCache cache);
		}

		private class UnfinishedDelivery : UnfinishedItem
		{
			private readonly OrderBlob _orderBlob;

			public UnfinishedDelivery(OrderBlob orderBlob)
			{
				_orderBlob = orderBlob;
			}

			public override string GetTitle(MobileCache cache)
			{
				// The title is the name of the customer the order is addressed to.
				string name = cache.GetCusRecName(_orderBlob.ToCusNid);
				return name;
			}

			public override string GetSubtitle(MobileCache cache)
			{
				string s = eoLocale.Translated(String.Format("Deliver or handle order #{0}", _orderBlob.OrderNumber));
				return s;
			}
		}

		private class UnfinishedPresellCustomer : UnfinishedItem
		{
			private readonly int _cusNid;

			public UnfinishedPresellCustomer(int cusNid)
			{
				_cusNid = cusNid;
			}

			public override string GetTitle(MobileCache cache)
			{
				string name = cache.GetCusRecName(_cusNid);
				return name;
			}

			public override string GetSubtitle(MobileCache cache)
			{
				// The non-service ticket wording appears only when the download defines at least
				// one non-service reason.
				if (cache.MobileDownload.AllNonServiceReasons.Length > 0)
				{
					return eoLocale.Translated("Presell or enter non-service ticket");
				}
				return eoLocale.Translated("Presell");
			}
		}

		private class UnfinishedVendingCustomer : UnfinishedItem
		{
			private readonly int _cusNid;

			public UnfinishedVendingCustomer(int cusNid)
			{
				_cusNid = cusNid;
			}

			public override string GetTitle(MobileCache cache)
			{
				string name = cache.GetCusRecName(_cusNid);
				return name;
			}

			public override string GetSubtitle(MobileCache cache)
			{
				return eoLocale.Translated("Vending stop");
			}
		}

		/// <summary>
		/// The truck-related items hold no data and always show fixed translated text.
		/// </summary>
		private class UnfinishedDayEndTruckInspection : UnfinishedItem
		{
			public override string GetTitle(MobileCache cache)
			{
				return eoLocale.Translated("end-of-day truck inspection");
			}

			public override string GetSubtitle(MobileCache cache)
			{
				return eoLocale.Translated("Inventory was modified");
			}
		}

		private class UnfinishedStartOfDayTruckInspection : UnfinishedItem
		{
			public override string GetTitle(MobileCache cache)
			{
				return eoLocale.Translated("start-of-day truck inspection");
			}

			public override string GetSubtitle(MobileCache cache)
			{
				return eoLocale.Translated("Inventory was modified");
			}
		}

		private class UnfinishedStripTruck : UnfinishedItem
		{
			public override string GetTitle(MobileCache cache)
			{
				return eoLocale.Translated("Strip-truck");
			}

			public override string GetSubtitle(MobileCache cache)
			{
				return eoLocale.Translated("Inventory was modified");
			}
		}

		/// <summary>
		/// The enumerator is lazy, so Any stops after the first unfinished item and the later
		/// checks are not run.
		/// </summary>
		public bool IsFullSyncPrevented()
		{
			return GetUnfinishedItemsPreventingFullSync().Any();
		}

		/// <summary>
		/// Applies the rules in a fixed order: required deliveries, unfinished presells, vending
		/// stops, driver truck inspections, then work-in-process entries. It yields nothing at all
		/// for a bad download or a warehouse handheld.
		/// </summary>
		public IEnumerable<UnfinishedItem> GetUnfinishedItemsPreventingFullSync()
		{
			bool hasDeliveryStuff;

			if (IsBadMobileDownload)
			{
				yield break;
			}

			var handheldRecord = _mobileCache.MobileDownload.HandheldRecord;
			if (handheldRecord.IsWarehouse)
			{
				yield break;
			}

			// There is a option for preventing full-sync with unhandled deliveries...
			if (handheldRecord.DriversMustHandleAllDeliveriesBeforeSync)
			{
				if (_mobileCache.HasAnyOrders)
				{
					foreach (var orderBlob in _mobileCache.GetUnhandledDeliveryBlobs())
					{
						yield return new UnfinishedDelivery(orderBlob);
					}
				}
			}

			// The route employee's flags decide which of the presell, vending and driver checks
			// apply.
			var employee = _mobileCache.MobileDownload.Employee(_mobileCache.RouteEmpNid);

			// If any presell customers must be handled before full-sync...
			// ... then list customers whose presells are not finished.
			var presellerMustFinishPresellingBeforeFullSyncing = (employee.PresellerFlag && employee.RequireHandheldServiceFlag);
			if (presellerMustFinishPresellingBeforeFullSyncing)
			{
				MobileCache.TotalsForTickets ticketSummaryMobileUpload = _mobileCache.GetTotalsForTickets();
				// Unhandled scheduled presell customers are listed only once there is at least one
				// order or non-service ticket; with none, no presell customer is listed.
				if (ticketSummaryMobileUpload.HasAnyOrdersOrNonServiceTicketsAtAll)
				{
					foreach (int cusNid in _mobileCache.GetUnhandledScheduledPresellCustomers(ShortDate.Today))
					{
						yield return new UnfinishedPresellCustomer(cusNid);
					}
				}
			}

			// If there are vending customers that must be stopped at before full-sync...
			// ... then they must be here, too.
			int[] nidsOfCustomersToVend = VendHelper.GetCusNidsNeedingVending(_mobileCache, employee).ToArray();
			// Every customer nid returned by VendHelper becomes its own item.
			if (nidsOfCustomersToVend.Any())
			{
				foreach (var cusNid in nidsOfCustomersToVend)
				{
					yield return new UnfinishedVendingCustomer(cusNid);
				}
			}

			// For drivers, inspections are demanded only when some upload holds load, summary or
			// backhaul transfers, or order work outside the in-market order type.
			var isLoadingOrUnloading = employee.DriverFlag;
			if(isLoadingOrUnloading)
			{
				var includeInMarket = false;
				hasDeliveryStuff = UploadHasTransfersStuff() || UploadHasOrderStuff(includeInMarket);
				if (hasDeliveryStuff)
				{
                    var deliveryRouteService = new DeliveryRouteService(_mobileCache);
				    if (deliveryRouteService.IsMissingRequiredStartOfDayTruckInspection())
				    {
				        yield return new UnfinishedStartOfDayTruckInspection();
				    }

				    if (deliveryRouteService.IsMissingRequiredEndOfDayTruckInspection())
				    {
				        yield return new UnfinishedDayEndTruckInspection();
				    }
				}
			}

			// If there are other kinds of work-in-process...
			// ... those won't be included in an upload, so, they'd be left obscure(d)....
			// ... unless list more unfinished items.
			foreach (var unfinishedItem in GetAllWorkInProcessEntries().ToArray())
			{
				yield return unfinishedItem;
			}
		}

		/// <summary>
		/// Scans the order, delta, purchase, truck inspection, truck count, payment, apply, survey
		/// and display location arrays in that order, yielding only entries flagged as work in
		/// process.
		/// </summary>
		private IEnumerable<UnfinishedItem> GetAllWorkInProcessEntries()
		{
			foreach (var x in OrderUploadabilityEntries.Where(y => y.IsWorkInProcess))
			{
				yield return x;
			}
			foreach (var x in MobileOrderRequestDeltaUploadabilityEntries.Where(y => y.IsWorkInProcess))
			{
				yield return x;
			}
			foreach (var x in PurchaseUploadabilityEntries.Where(y => y.IsWorkInProcess))
			{
				yield return x;
			}
			foreach (var x in TruckInspectionUploadabilityEntries.Where(y => y.IsWorkInProcess))
			{
				yield return x;
			}
			foreach (var x in TruckCountUploadabilityEntries.Where(y => y.IsWorkInProcess))
			{
				yield return x;
			}
			foreach (var x in PaymentUploadabilityEntries.Where(y => y.IsWorkInProcess))
			{
				yield return x;
			}
			foreach (var x in CusPaymentApplyUploadabilityEntries.Where(y => y.IsWorkInProcess))
			{
				yield return x;
			}
			foreach (var x in UxSurveyUploadabilityEntries.Where(y => y.IsWorkInProcess))
			{
				yield return x;
			}
			foreach (var x in DisplayLocationEntries.Where(y => y.IsWorkInProcess))
			{
				yield return x;
			}
		}

		/// <summary>
		/// Builds the sync screen text as a header and a blank line, then the unfinished items,
		/// then an overcommit section. For example, two items yield "1. name" and an indented
		/// subtitle, then "2. name" and its subtitle, while a single item is shown unnumbered.
		/// </summary>
		public IEnumerable<string> GetSyncInfoLines()
		{
			// Materialised once so the items can be both counted and iterated without rerunning
			// the checks.
			var unfinishedItems = GetUnfinishedItemsPreventingFullSync().ToArray();
			if (unfinishedItems.Any())
			{
				yield return eoLocale.Translated("Full-sync may be performed after this:");

				yield return "";

				if (unfinishedItems.Length == 1)
				{
					var firstUnfinishedItem = unfinishedItems.First();
					var title = firstUnfinishedItem.GetTitle(_mobileCache);
					var subtitle = firstUnfinishedItem.GetSubtitle(_mobileCache);
					yield return title;
					yield return subtitle;
				}
				else
				{
					var i = 0;
					foreach (var unfinishedItem in unfinishedItems)
					{
						var title = unfinishedItem.GetTitle(_mobileCache);
						var subtitle = unfinishedItem.GetSubtitle(_mobileCache);

						yield return String.Format("{0}. {1}", ++i, title);
						yield return String.Format("    {0}", subtitle);
					}
				}
			}

			// The overcommit section does not depend on unfinished items and is bracketed by blank
			// lines whenever any overcommitted quantity exists.
			var overcommittedLinesStatus = GetOvercommittedLinesStatus().ToList();
			if (overcommittedLinesStatus.Any())
			{
				yield return "";
				yield return eoLocale.GetText("Overcommit warnings:");
				yield return "";
				foreach (var status in overcommittedLinesStatus)
				{
					yield return status;
				}
				yield return "";
			}
		}

		/// <summary>
		/// Groups overcommitted lines by order number. Each group gives an order header with the
		/// customer name, one indented line per item with its overcommitted quantity, then a blank
		/// line; two overcommitted lines on one order give four lines.
		/// </summary>
		private IEnumerable<string> GetOvercommittedLinesStatus()
		{
			var overcommittedQuantities = _mobileCache.GetOvercommittedQuantities().ToArray();
			if (overcommittedQuantities.Any())
			{
				var overcommittedQuantitiesByOrder = overcommittedQuantities.GroupBy(x => x.OrderNumber);
				foreach (var g in overcommittedQuantitiesByOrder)
				{
					var ordNbr = g.Key;
					var liveOrderBlob = _mobileCache.GetMobileOrderBlob(ordNbr);
					var name = _mobileCache.GetCusRecName(liveOrderBlob.ToCusNid);

					yield return eoLocale.Translated(String.Format("Order #{0} for {1}", ordNbr, name));
					foreach (var lineOvercommittedQuantity in g)
					{
						var itemRecName = _mobileCache.MobileDownload.ItemRecord(lineOvercommittedQuantity.ItemNid).RecName;
						yield return eoLocale.Translated(String.Format("    {0} overcommitted by {1}", itemRecName, lineOvercommittedQuantity.QtyOvercommitted));
					}
					yield return "";
				}
			}
		}

		/// <summary>
		/// Treats the app as neither a merchandiser nor a delivery app.
		/// </summary>
		public UploadabilityInfo(MobileCache mobileCache)
			: this(mobileCache, false, false)
		{
		}

		public UploadabilityInfo(MobileCache mobileCache, bool isMerchandiserApp, bool isDeliveryApp)
		{
			_mobileCache = mobileCache;
			// With a null cache, the object keeps empty arrays, zero counts, both flags false and
			// no uploads to save.
			if (mobileCache == null)
			{
				return;
			}

			var mobileUpload = mobileCache.MobileUpload;

			OrderUploadabilityEntries
				= OrderUploadability.GetUploadabilityEntries(mobileCache, mobileUpload, isMerchandiserApp, isDeliveryApp).ToArray();

			// The order of these assignments matters: delta entries are derived from the order
			// entries, and apply entries from the payment and order entries, so those arrays must
			// be filled first.
			MobileOrderRequestDeltaUploadabilityEntries
				= MobileOrderRequestDeltaUploadability.GetUploadabilityEntries(mobileCache, mobileUpload, OrderUploadabilityEntries).ToArray();

			PurchaseUploadabilityEntries
				= PurchaseUploadability.GetUploadabilityEntries(mobileUpload).ToArray();

			TruckInspectionUploadabilityEntries
				= TruckInspectionUploadability.GetUploadabilityEntries(mobileCache, mobileUpload).ToArray();

			TruckCountUploadabilityEntries
				= TruckCountUploadability.GetUploadabilityEntries(mobileCache, mobileUpload).ToArray();

			PaymentUploadabilityEntries
				= PaymentUploadability.GetUploadabilityEntries(mobileCache, mobileUpload, isDeliveryApp).ToArray();

			CusPaymentApplyUploadabilityEntries
				= CusPaymentApplyUploadability.GetUploadabilityEntries(mobileCache, mobileUpload, PaymentUploadabilityEntries, OrderUploadabilityEntries).ToArray();

			UxSurveyUploadabilityEntries
				= UxSurveyUploadability.GetUploadabilityEntries(mobileCache).ToArray();

			TransferUploadabilityEntries
				= ReceivedTransferUploadability.GetUploadabilityEntries(mobileCache, mobileUpload, isDeliveryApp).ToArray();

			DisplayLocationEntries
				= DisplayLocationUploadability.GetUploadabilityEntries(mobileUpload).ToArray();


			// Closed uploads are taken from every upload in the cache, not only the current one.
			ClosedMobileUploads = mobileCache.AllMobileUploads.Where(x => x.UploadStatus == eMobileUploadStatus.Closed).ToArray();
			nPriorClosedMobileUploads = ClosedMobileUploads.Count();

			nThingsInMobileUpload = mobileUpload.NbrThingsToUpload;
			nBadOrders = OrderUploadabilityEntries.Count(x => x.IsWorkInProcess);
			nGoodOrders = OrderUploadabilityEntries.Count(x => !x.IsWorkInProcess);

			nBadPurchases = PurchaseUploadabilityEntries.Count(x => x.IsWorkInProcess);
			nGoodPurchases = PurchaseUploadabilityEntries.Count(x => !x.IsWorkInProcess);

			nBadTruckInspections = TruckInspectionUploadabilityEntries.Count(x => x.IsWorkInProcess);
			nGoodTruckInspections = TruckInspectionUploadabilityEntries.Count(x => !x.IsWorkInProcess);

			nBadTruckCounts = TruckCountUploadabilityEntries.Count(x => x.IsWorkInProcess);
			nGoodTruckCounts = TruckCountUploadabilityEntries.Count(x => !x.IsWorkInProcess);

			nBadPayments = PaymentUploadabilityEntries.Count(x => x.IsWorkInProcess);
			nGoodPayments = PaymentUploadabilityEntries.Count(x => !x.IsWorkInProcess);

			nBadApplies = CusPaymentApplyUploadabilityEntries.Count(x => x.IsWorkInProcess);
			nGoodApplies = CusPaymentApplyUploadabilityEntries.Count(x => !x.IsWorkInProcess);

			nBadSurveys = UxSurveyUploadabilityEntries.Count(x => x.IsWorkInProcess);
			nGoodSurveys = UxSurveyUploadabilityEntries.Count(x => !x.IsWorkInProcess);

			nBadTransfers = TransferUploadabilityEntries.Count(x => x.IsWorkInProcess);
			nGoodTransfers = TransferUploadabilityEntries.Count(x => !x.IsWorkInProcess);

			nBadDisplayLocations = DisplayLocationEntries.Count(x => x.IsWorkInProcess);
			nGoodDisplayLocations = DisplayLocationEntries.Count(x => !x.IsWorkInProcess);

			var nBadThings
				= this.nBadOrders
				+ this.nBadPurchases
				+ this.nBadTruckInspections
				+ this.nBadTruckCounts
				+ this.nBadPayments
				+ this.nBadApplies
				+ this.nBadSurveys
				+ this.nBadTransfers
				+ this.nBadDisplayLocations;


			// Example: an upload reporting 12 things, with 2 unfinished orders and 1 unfinished
			// payment, gives 9 finished things; HasWorkInProcess is true and the split below
			// happens. If all 12 were unfinished, there would be no split, and HasStuffToUpload
			// would depend on prior closed uploads alone.
			nGoodThingsToUpload = nThingsInMobileUpload - nBadThings;

			HasWorkInProcess = nBadThings > 0;
			HasStuffToUpload = nPriorClosedMobileUploads > 0 || nGoodThingsToUpload > 0;

			if (nGoodThingsToUpload > 0)
			{
				OriginalMobileUploadGUID = mobileUpload.MobileUploadGUID;

				// A clone with a new GUID becomes the closed upload holding the finished items,
				// and a fresh upload from the cache becomes the open one holding the unfinished
				// items.
				MobileUploadToTransmit = GetMobileUploadForTransmission(mobileUpload.GetCloneWithNewGuid());
				MobileUploadToKeepOpen = GetMobileUploadToKeepOpen(mobileCache.GetFreshMobileUpload());
			}
		}

		private bool HasSomethingToSave()
		{
			return MobileUploadToTransmit != null || MobileUploadToKeepOpen != null;
		}

		/// <summary>
		/// Does nothing when no split was made. Otherwise, a DEX file named after the original
		/// upload's GUID is renamed to the transmitted clone's GUID if it exists, and then both
		/// uploads are saved and backed up.
		/// </summary>
		public void SaveOpenAndNewlyClosedMobileUploads()
		{
			if (!HasSomethingToSave())
			{
				return;
			}

			var mobileFolders = _mobileCache.MobileFolders;

			var dexFileNameToTransmit = mobileFolders.GetDEXFileName(OriginalMobileUploadGUID);
			var dexFileNameToKeepOpen = mobileFolders.GetDEXFileName(MobileUploadToTransmit.MobileUploadGUID);

			if (File.Exists(dexFileNameToTransmit))
			{
				File.Move(dexFileNameToTransmit, dexFileNameToKeepOpen);
			}

			MobileUploadToTransmit.SaveAndBackup();
			MobileUploadToKeepOpen.SaveAndBackup();
		}

		/// <summary>
		/// The status is set before the unfinished entries are placed on the fresh upload.
		/// </summary>
		private MobileUpload GetMobileUploadToKeepOpen(MobileUpload newMobileUpload)
		{
			newMobileUpload.UploadStatus = eMobileUploadStatus.Open;
			SetThingsOnClone(newMobileUpload, isWorkInProcess: true);
			return newMobileUpload;
		}

		/// <summary>
		/// The clone is marked Closed before the finished entries are placed on it.
		/// </summary>
		private MobileUpload GetMobileUploadForTransmission(MobileUpload newMobileUpload)
		{
			newMobileUpload.UploadStatus = eMobileUploadStatus.Closed;
			SetThingsOnClone(newMobileUpload, isWorkInProcess: false);
			return newMobileUpload;
		}

		/// <summary>
		/// Filters each category by the flag: true keeps unfinished entries for the open upload,
		/// false keeps finished ones for transmission. Each entry therefore goes to exactly one of
		/// the two uploads.
		/// </summary>
		private void SetThingsOnClone(MobileUpload newMobileUpload, bool isWorkInProcess)
		{
			newMobileUpload.SetOrdersOnClone(OrderUploadabilityEntries.Where(x => x.IsWorkInProcess == isWorkInProcess).Select(x => x.Order));
			newMobileUpload.SetMobileOrderRequestDeltasOnClone(MobileOrderRequestDeltaUploadabilityEntries.Where(x => x.IsWorkInProcess == isWorkInProcess).Select(x => x.RequestDelta));
			newMobileUpload.SetPurchasesOnClone(PurchaseUploadabilityEntries.Where(x => x.IsWorkInProcess == isWorkInProcess).Select(x => x.Purchase));
			newMobileUpload.SetTruckInspectionsOnClone(TruckInspectionUploadabilityEntries.Where(x => x.IsWorkInProcess == isWorkInProcess).Select(x => x.Inspection));
			// SingleOrDefault passes null when no truck count matches and throws
			// InvalidOperationException if more than one matches.
			newMobileUpload.SetTruckCountOnClone(TruckCountUploadabilityEntries.Where(x => x.IsWorkInProcess == isWorkInProcess).Select(x => x.Count).SingleOrDefault());
			newMobileUpload.SetPaymentsOnClone(PaymentUploadabilityEntries.Where(x => x.IsWorkInProcess == isWorkInProcess).Select(x => x.Payment));
			newMobileUpload.SetCusPaymentAppliesOnClone(CusPaymentApplyUploadabilityEntries.Where(x => x.IsWorkInProcess == isWorkInProcess).Select(x => x.Apply));
			newMobileUpload.SetUxSurveyResultsOnClone(UxSurveyUploadabilityEntries.Where(x => x.IsWorkInProcess == isWorkInProcess).Select(x => x.SurveyResults));
			newMobileUpload.SetTransfersOnClone(TransferUploadabilityEntries.Where(x => x.IsWorkInProcess == isWorkInProcess).Select(x => x.Transfer));
			newMobileUpload.SetDisplayLocationsOnClone(DisplayLocationEntries.Where(x => x.IsWorkInProcess == isWorkInProcess).Select(x => x.DisplayLocation));
		}

		/// <summary>
		/// A title and message pair for a confirmation prompt; GetFullSyncWarning returns null when
		/// no warning applies.
		/// </summary>
		public class FullSyncWarning
		{
			public string Title { get; set; }
			public string Message { get; set; }
		}

		/// <summary>
		/// Warns only drivers who have something to upload and some delivery work. The pre-order
		/// check runs before the strip check, so at most the first matching warning is returned.
		/// </summary>
		public FullSyncWarning GetFullSyncWarning()
		{
			var download = _mobileCache.MobileDownload;
			var hr = download.HandheldRecord;
			var emp = download.Employee(hr.RouteEmpNid);
			if (emp.DriverFlag && HasStuffToUpload)
			{
				var includeInMarket = false;
				var hasDeliveryStuff = UploadHasTransfersStuff() || UploadHasOrderStuff(includeInMarket);
				if (!hasDeliveryStuff)
				{
					return null;
				}

				var truck = download.Truck(hr.TrkNid);
				// A pre-order counts as present when any upload, open or closed, holds a new
				// transfer ticket of the PreorderedLoad type.
				var truckMissingPreorder
					=	truck.TruckUsesPreorders
					&& !_mobileCache.AllMobileUploads.Any(x => x.ItemTransfers.Any(y => y.IsNewTicket && y.TransferTicketType == ItemTransfer.eTransferTicketType.PreorderedLoad));
				
				if (truckMissingPreorder)
				{
					return new FullSyncWarning
					{
						Title = eoLocale.Translated("Truck missing pre-order"),
						Message = eoLocale.Translated("Your truck is flagged as needing a pre-order before full syncing transactions.\r\nAre you sure you want to proceed?")
					};
				}

				var truckNeedingStrip = truck.StripTruckFlag && !RecapDeliveriesLogic.SavedStripTruckTransfer(_mobileCache);
				if (truckNeedingStrip)
				{
					return new FullSyncWarning
					{
						Title = eoLocale.Translated("Truck has not been stripped"),
						Message = eoLocale.Translated("Your truck is flagged to be stripped before full-syncing transactions.\rAre you sure you want to proceed?")
					};
				}
			}

			return null;
		}

		/// <summary>
		/// Returns true on the first load, summary or backhaul transfer found in any upload in the
		/// cache.
		/// </summary>
		private bool UploadHasTransfersStuff()
		{
			foreach (var itemTransfer in _mobileCache.AllMobileUploads.SelectMany(x => x.ItemTransfers))
			{
				if (	itemTransfer.TransferTicketType == ItemTransfer.eTransferTicketType.Load
					||	itemTransfer.TransferTicketType == ItemTransfer.eTransferTicketType.SummaryTransfer
					||	itemTransfer.TransferTicketType == ItemTransfer.eTransferTicketType.BackhaulTicket)
				{
					return true;
				}
			}				
			return false;
		}

		/// <summary>
		/// In-market orders are skipped only when includeInMarket is false and the handheld defines
		/// an in-market order type. Example: with that type set, a delivered in-market order is
		/// ignored, while a standard order of another type returns true.
		/// </summary>
		private bool UploadHasOrderStuff(bool includeInMarket)
		{
			var downloadHandheldRecord = _mobileCache.MobileDownload.HandheldRecord;
			var inMarketOrderTypeNid = downloadHandheldRecord.InMarketOrderTypeNid;

			foreach (var orderBlob in _mobileCache.AllMobileUploads.SelectMany(x => x.Orders))
			{
				if (!includeInMarket)
				{
					if (orderBlob.OrderTypeNid == inMarketOrderTypeNid && inMarketOrderTypeNid != null)
					{
						continue;	
					}
				}

				if (orderBlob.OrderType == eOrderType.Standard
					|| orderBlob.IsDelivered
					|| orderBlob.IsVoided
					|| !String.IsNullOrEmpty(orderBlob.PushOffReason))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Reads the live upload: a strip-truck, a truck count or new display locations each
		/// require a full-sync. Unlike GetMessagePreventingUploadOnly, it does not look at work in
		/// process.
		/// </summary>
		public bool MayUploadOnly()
		{
			var mobileUpload = _mobileCache.MobileUpload;
			if (mobileUpload.HasStripTruck)
			{
				return false;
			}
			if (mobileUpload.HasTruckCount)
			{
				return false;
			}
			if (mobileUpload.HasNewDisplayLocations)
			{
				return false;
			}

			return true;

		}

		/// <summary>
		/// Returns the first applicable message in the order checked, or null when upload-only is
		/// allowed. The last check blocks the case where work is unfinished and nothing finished
		/// remains to send.
		/// </summary>
		public string GetMessagePreventingUploadOnly()
		{
			if (HasStripTruck())
			{
				return eoLocale.GetText("Sorry, but you've already stripped the truck.  You need to void that transaction or full-sync.");
			}

			if (HasTruckCount())
			{
				return eoLocale.GetText("Sorry, but you've already counted the truck.  You need to void that transaction or full-sync.");
			}

			if (HasNewDisplayLocations())
			{
				return eoLocale.GetText("You have created new display locations.  You need to full-sync.");
			}

			if (HasWorkInProcess && nGoodThingsToUpload == 0)
			{
				return eoLocale.GetText("There is no completed work. Please complete any work before attempting to sync.");
			}

			return null;
		}

		private bool HasStripTruck()
		{
			return _mobileCache.MobileUpload.HasStripTruck;
		}

		private bool HasTruckCount()
		{
			return _mobileCache.MobileUpload.HasTruckCount;
		}

		private bool HasNewDisplayLocations()
		{
			return _mobileCache.MobileUpload.HasNewDisplayLocations;
		}

		/// <summary>
		/// Collects non-empty work-in-process reasons from the order, delta, purchase, truck
		/// inspection and truck count entries, and returns null when there are none. Example: 5
		/// reasons with nToShowInDetail 3 give the first three joined by the separator, then the
		/// separator and "and 2 more".
		/// </summary>
		public string GetMessageAboutHeldData(int nToShowInDetail, string separator)
		{
			var workInProcessReasons = OrderUploadabilityEntries.Select(x => x.WorkInProcessReason)
			                                                    .Concat(MobileOrderRequestDeltaUploadabilityEntries.Select(x => x.WorkInProcessReason))
			                                                    .Concat(PurchaseUploadabilityEntries.Select(x => x.WorkInProcessReason))
			                                                    .Concat(TruckInspectionUploadabilityEntries.Select(x => x.WorkInProcessReason))
			                                                    .Concat(TruckCountUploadabilityEntries.Select(x => x.WorkInProcessReason))
			                                                    .Where(x => !String.IsNullOrEmpty(x))
			                                                    .ToArray();

			if (!workInProcessReasons.Any())
			{
				return null;
			}

			if (workInProcessReasons.Length > nToShowInDetail)
			{
				var andSomeMoreText = eoLocale.Format("and {0} more", (workInProcessReasons.Length - nToShowInDetail));
				var allText = String.Join(separator, workInProcessReasons.Take(nToShowInDetail).ToArray()) + separator + andSomeMoreText;

				return allText;
			}

			// When the reasons fit within the limit, they are joined by Environment.NewLine rather
			// than by the given separator.
			return String.Join(Environment.NewLine, workInProcessReasons);
		}

		/// <summary>
		/// Formats the download's sync timestamp as a short date followed by the full weekday name.
		/// </summary>
		public string GetSyncSubtitleMessageText()
		{
			string syncSubtitleMessage = eoLocale.Format(
				"Downloaded {0:d} {0:dddd}",
				_mobileCache.MobileDownload.HandheldRecord.SyncTimestamp);

			return syncSubtitleMessage;
		}
	}
}
