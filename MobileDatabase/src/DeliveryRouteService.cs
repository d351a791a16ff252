/*
 * Works out what the route's driver must still do before check-out, running the route, adjusting
 * inventory or check-in, and turns each outcome into localized text. Each status method runs an
 * ordered chain of checks and returns the first that applies, so the order of the if statements
 * decides which blocker is reported. The checks read state shared through the MobileCache: the
 * download's handheld settings, truck and employee records, and the inspections, item transfers
 * and truck counts recorded in uploads. Check-in and run-route status call back into check-out
 * status through IsCheckoutRequired.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sollevik;
using sollevik.PricingLogic;
using MobileDatabase.Download;

namespace MobileDatabase
{
	public class DeliveryRouteService
	{
		/// <summary>
		/// Results of the status and preventing-reason methods; Optional means nothing blocks the
		/// step, and GetStatusString maps each value to display text.
		/// </summary>
		public enum eStatus
		{
			NeedsInventoryVerification = 0,
			NeedsCheckOut = 1,
			NeedsInspectionSignature = 2,
			NeedsTruckInspection = 3,
			NeedsStripTruck = 4,
			NeedsDeliveries = 5,
			TruckAlreadyStripped = 6,
			TruckAlreadyCheckedIn = 7,
			TruckInspectionFailed = 8,
			Optional = 9,
			Completed = 10
		}

		readonly MobileCache _cache;
		/// <summary>
		/// Read from the route employee's record once, at construction; when false, the truck
		/// inspection and strip truck requirements do not apply.
		/// </summary>
		readonly bool _driverFlag;

		MobileDownload MobileDownload { get { return _cache.MobileDownload; } }

		MobileUpload MobileUpload { get { return _cache.MobileUpload; } }

		HandheldRecord HandheldRecord { get { return MobileDownload.HandheldRecord; } }

		/// <summary>
		/// The employee lookup runs only here, so the driver flag stays fixed for the service's
		/// lifetime.
		/// </summary>
		public DeliveryRouteService(MobileCache cache)
		{
			if (cache == null)
				return;

			_cache = cache;

			var empRec = cache.MobileDownload.Employee(cache.RouteEmpNid);
			_driverFlag = empRec.DriverFlag;
		}

		/// <summary>
		/// Reports Completed once check-out is done and Optional before that, unless inventory
		/// verification is needed first.
		/// </summary>
		public eStatus GetCheckoutInventoryVerificationStatus()
		{
			if (NeedsInventoryVerification())
				return eStatus.NeedsInventoryVerification;

			if (AlreadyDidCheckOut())
				return eStatus.Completed;

			return eStatus.Optional;
			
		}

		public string GetCheckoutInventoryVerificationStatusString()
		{
			var status = GetCheckoutInventoryVerificationStatus();
			return GetStatusString(status);
		}

		/// <summary>
		/// Checks run in priority order: an unsigned start-of-day inspection outranks a missing
		/// required inspection, which outranks inventory verification. For example, an unsigned
		/// start-of-day inspection gives NeedsInspectionSignature even when check-out is already
		/// done.
		/// </summary>
		public eStatus GetCheckoutStatus()
		{
			if (IsMissingSignatureOnAnyInspection(beginningOfDayInspection: true))
				return eStatus.NeedsInspectionSignature;

			if (IsMissingRequiredTruckInspection(beginningOfDayInspection: true))
				return eStatus.NeedsTruckInspection;

			if (NeedsInventoryVerification())
				return eStatus.NeedsInventoryVerification;

			if (AlreadyDidCheckOut())
				return eStatus.Completed;

			return eStatus.Optional;
		}

		public string GetCheckoutStatusString()
		{
			var status = GetCheckoutStatus();
			return GetStatusString(status);
		}

		/// <summary>
		/// Check-in is gated first by check-out, then by the end-of-day inspection signature and
		/// requirement, strip truck, and unfinished deliveries. When none of these blocks, it
		/// reports Completed if an end-of-day inspection exists or the inventory check-in was
		/// saved, and Optional otherwise.
		/// </summary>
		public eStatus GetCheckinStatus(OrderUploadability[] orderUploadabilities)
		{
			if (IsCheckoutRequired())
				return eStatus.NeedsCheckOut;

			if (IsMissingSignatureOnAnyInspection(beginningOfDayInspection: false))
				return eStatus.NeedsInspectionSignature;

			if (IsMissingRequiredEndOfDayTruckInspection())
				return eStatus.NeedsTruckInspection;

			if (IsMissingRequiredStripTruck())
				return eStatus.NeedsStripTruck;

			var unfinishedDeliveries = GetUnfinishedDeliveries(orderUploadabilities: orderUploadabilities);
			if (unfinishedDeliveries.Any())
				return eStatus.NeedsDeliveries;

			// Passing null makes AlreadyDidInventoryCheckin look up the logged-in truck itself.
			if (GetEndOfDayTruckInspections().Any() || AlreadyDidInventoryCheckin(null))
				return eStatus.Completed;

			return eStatus.Optional;
		}
		public string GetCheckinStatusString(OrderUploadability[] orderUploadabilities)
		{
			var status = GetCheckinStatus(orderUploadabilities: orderUploadabilities);
			return GetStatusString(status);
		}

		public bool IsCheckInCompleted(OrderUploadability[] orderUploadabilities)
		{
			var status = GetCheckinStatus(orderUploadabilities: orderUploadabilities);
			return status == eStatus.Completed;
		}

		/// <summary>
		/// Run route is blocked first by a required check-out, then by the same reasons that block
		/// inventory adjustment; Optional means the route may be run.
		/// </summary>
		public eStatus GetReasonPreventingRunRoute()
		{
			if (IsCheckoutRequired())
				return eStatus.NeedsCheckOut;

			return GetReasonPreventingAdjustInventory();
		}

		public string GetMessagePreventingRunRoute()
		{
			var status = GetReasonPreventingRunRoute();
			// Null means nothing prevents the action, so callers can test the message for null
			// instead of comparing statuses.
			return status == eStatus.Optional ? null : GetStatusString(status);
		}

		/// <summary>
		/// Once the truck is stripped or counted at end of day, or its latest start-of-day
		/// inspection failed, inventory can no longer be adjusted; strip truck is reported ahead of
		/// truck count when both exist.
		/// </summary>
		public eStatus GetReasonPreventingAdjustInventory()
		{
			if (HasEndOfDayStripTruck())
				return eStatus.TruckAlreadyStripped;

			if (HasEndOfDayTruckCount())
				return eStatus.TruckAlreadyCheckedIn;

			if (HasStartOfDayTruckInspectionFailed())
				return eStatus.TruckInspectionFailed;

			return eStatus.Optional;
		}

		public string GetMessagePreventingAdjustInventory()
		{
			var status = GetReasonPreventingAdjustInventory();
			return status == eStatus.Optional ? null : GetStatusString(status);
		}

		public static string GetStatusString(eStatus status)
		{
			switch (status)
			{
				case eStatus.NeedsCheckOut:
					return eoLocale.GetText("Check-out is required");
				case eStatus.NeedsInspectionSignature:
					return eoLocale.GetText("Need signature for inspection");
				case eStatus.NeedsTruckInspection:
					return eoLocale.GetText("Truck inspection required");
				case eStatus.NeedsInventoryVerification:
					return eoLocale.GetText("Inventory must be verified");
				case eStatus.NeedsStripTruck:
					return eoLocale.GetText("Required");
				case eStatus.NeedsDeliveries:
					return eoLocale.GetText("Must complete all deliveries");
				case eStatus.TruckAlreadyStripped:
					return eoLocale.GetText("Truck is stripped already");
				case eStatus.TruckAlreadyCheckedIn:
					return eoLocale.GetText("Truck is checked-in already");
				case eStatus.TruckInspectionFailed:
					return eoLocale.GetText("Truck has failed inspection");
				case eStatus.Optional:
					return eoLocale.GetText("Optional");
				case eStatus.Completed:
					return eoLocale.GetText("Completed");
			}
			// Reached only for a value outside the enum's members, such as an integer cast to
			// eStatus.
			throw new Exception("Unexpected value: " + status);
		}

		/// <summary>
		/// An uploaded inspection of the requested kind with no signature vectors counts as missing
		/// a signature; with no inspections of that kind the result is false.
		/// </summary>
		bool IsMissingSignatureOnAnyInspection(bool beginningOfDayInspection)
		{
			var uploadedInspection = GetUploadedTruckInspections()
				.Where(x => x.BeginningOfDayInspection == beginningOfDayInspection);

			foreach (var insp in uploadedInspection)
				if (!insp.SignatureVectors.Any())
					return true;

			return false;
		}

		public bool IsMissingRequiredStartOfDayTruckInspection()
		{
			return IsMissingRequiredTruckInspection(true);
		}

		public bool IsMissingRequiredEndOfDayTruckInspection()
		{
			return IsMissingRequiredTruckInspection(false);
		}

		/// <summary>
		/// A required inspection is missing only when the employee is a driver, the handheld
		/// enforces that kind of inspection, and no uploaded inspection of that kind is marked as a
		/// driver inspection. For example, with end-of-day enforcement on and only a non-driver
		/// end-of-day inspection uploaded, the result is true.
		/// </summary>
		bool IsMissingRequiredTruckInspection(bool beginningOfDayInspection)
		{
			if (!_driverFlag)
				return false;

			bool enforceInspection;
			if (beginningOfDayInspection)
				enforceInspection = HandheldRecord.HandheldEnforceBeginOfDayTruckInsp;
			else
				enforceInspection = HandheldRecord.HandheldEnforceEndOfDayTruckInsp;

			if (!enforceInspection)
				return false;

			var uploadedInspection = GetUploadedTruckInspections()
				.Where(x => x.BeginningOfDayInspection == beginningOfDayInspection);

			foreach (var insp in uploadedInspection)
				if (insp.IsDriverInsp)
					return false;

			return true;
		}

		public bool HasStartOfDayTruckInspectionFailed()
		{
			var insp = MostRecentStartOfDayInspection();
			if (insp == null)
				return false;

			// The recorded condition is matched against the localized failure text, so only an
			// exact match of that string counts as failed.
			return insp.TruckCondition == eoLocale.GetText("Failed: Maintenance required");
		}

		/// <summary>
		/// Returns null when there are no uploaded inspections or none of them is a
		/// beginning-of-day inspection; otherwise returns the one with the latest InspectionTime.
		/// </summary>
		public MobileDatabase.Upload.TruckInspection MostRecentStartOfDayInspection()
		{
			var uploaded = GetUploadedTruckInspections();
			if (uploaded == null || !uploaded.Any())
				return null;

			var inspections = uploaded.Where(insp => insp.BeginningOfDayInspection).ToArray();
			if (!inspections.Any())
				return null;

			var mostRecentInspection = inspections.MaxBy(insp => insp.InspectionTime);
			return mostRecentInspection;
		}

		/// <summary>
		/// The query is deferred, so it reflects the uploads at the time it is enumerated.
		/// </summary>
		IEnumerable<MobileDatabase.Upload.TruckInspection> GetEndOfDayTruckInspections()
		{
			var uploaded = GetUploadedTruckInspections();
			var inspections = uploaded.Where(insp => insp.EndOfDayInspection);
			return inspections;
		}

		/// <summary>
		/// Flattens the inspections recorded in every upload held by the cache, so inspections from
		/// earlier uploads count as well as the current one.
		/// </summary>
		public IEnumerable<MobileDatabase.Upload.TruckInspection> GetUploadedTruckInspections()
		{
			return _cache.AllMobileUploads.SelectMany(x => x.RecordedTruckInspections);
		}

		/// <summary>
		/// Yields at most one record, the download's last completed inspection, and skips it when
		/// its inspection id is zero.
		/// </summary>
		public IEnumerable<TruckInspectionHist> GetDownloadedTruckInspections()
		{
			if (MobileDownload.LastCompTruckInsp != null &&
				MobileDownload.LastCompTruckInsp.TIInspectionNid != 0)
				yield return MobileDownload.LastCompTruckInsp;
		}

		/// <summary>
		/// For a truck flagged for stripping, check-in means a saved strip truck transfer; for any
		/// other truck it means saved truck counts.
		/// </summary>
		public bool AlreadyDidInventoryCheckin(Truck truckOrNull)
		{
			if (truckOrNull == null)
				truckOrNull = MobileDownload.Truck(SharedCache.LoggedInTrkNid);

			if (truckOrNull.StripTruckFlag)
				return RecapDeliveriesLogic.SavedStripTruckTransfer(_cache);

			return RecapDeliveriesLogic.SavedTruckCounts(_cache);
		}

		/// <summary>
		/// Strip truck is required only for drivers whose logged-in truck is flagged for stripping,
		/// and the requirement is met once the strip transfer is saved.
		/// </summary>
		public bool IsMissingRequiredStripTruck()
		{
			if (!_driverFlag)
				return false;

			var truck = MobileDownload.Truck(SharedCache.LoggedInTrkNid);

			var stripRequired = truck.StripTruckFlag;
			if (!stripRequired)
				return false;

			var alreadyStripped = AlreadyDidInventoryCheckin(truck);
			if (alreadyStripped)
				return false;

			return true;
		}

		public bool HasEndOfDayTruckCountOrStripTruck()
		{
			return HasEndOfDayTruckCount() || HasEndOfDayStripTruck();
		}

		/// <summary>
		/// Looks only at the current upload's item transfers, unlike the inspection checks, which
		/// span all uploads.
		/// </summary>
		public bool HasEndOfDayStripTruck()
		{
			return MobileUpload.ItemTransfers.Any(x => x.TransferTicketType == ItemTransfer.eTransferTicketType.StripTruck);
		}

		public bool HasEndOfDayTruckCount()
		{
			return MobileUpload.HasTruckCount;
		}

		/// <summary>
		/// Any check-out status other than Optional or Completed, such as NeedsTruckInspection,
		/// means check-out must still be done.
		/// </summary>
		bool IsCheckoutRequired()
		{
			var checkoutStatus = GetCheckoutStatus();
			return checkoutStatus != eStatus.Optional && checkoutStatus != eStatus.Completed;
		}

		public bool AlreadyDidCheckOut()
		{
			return OneStopDelivery.AlreadyDidCheckOut(_cache);
		}

		public bool NeedsInventoryVerification()
		{
			var result = false;
			return result;
		}

		/// <summary>
		/// When the handheld requires all deliveries before sync and some remain, returns the
		/// distinct customer ids of all remaining deliveries. Otherwise returns the distinct
		/// customer ids of the passed orders whose order numbers are still remaining. For example,
		/// with remaining orders 101 and 102 and only 102 among the uploadabilities, the result
		/// holds just the customer of order 102.
		/// </summary>
		public IEnumerable<int> GetUnfinishedDeliveries(OrderUploadability[] orderUploadabilities)
		{
			if (HandheldRecord.DriversMustHandleAllDeliveriesBeforeSync)
			{
				// They must deliver all customers
				var remainingDeliveryCustomers = GetRemainingDeliveries()
					.Select(orderBlob => orderBlob.ToCusNid)
					.Distinct()
					.ToArray();

				if (remainingDeliveryCustomers.Any())
					return remainingDeliveryCustomers;
			}

			var remainingDeliveryOrderNumbers = GetRemainingDeliveries()
				.ToHashSet(orderBlob => orderBlob.OrderNumber);

			var uploadedOrderCustomers = orderUploadabilities
				.Where(uploadability => remainingDeliveryOrderNumbers.Contains(uploadability.Order.OrderNumber))
				.Select(uploadability => uploadability.Order.ToCusNid)
				.Distinct();

			return uploadedOrderCustomers;
		}

		/// <summary>
		/// Follows the delivery checks of GetCheckinStatus but returns text naming a customer. It
		/// checks only check-out and deliveries, not inspections or strip truck, and returns null
		/// when neither blocks.
		/// </summary>
		public string GetMessagePreventingCheckin(OrderUploadability[] orderUploadabilityEntries)
		{
			if (IsCheckoutRequired())
				return eoLocale.GetText("Check-out is required");

			if (HandheldRecord.DriversMustHandleAllDeliveriesBeforeSync)
			{
				// They must deliver all customers
				var remainingDeliveryCustomers = GetRemainingDeliveries()
					.Select(orderBlob => orderBlob.ToCusNid)
					.Distinct()
					.ToArray();

				if (remainingDeliveryCustomers.Any())
				{
					var oneOfTheMustCompleteCustomerNames = _cache.GetCusRecName(remainingDeliveryCustomers.First());
					// With more than one customer, the message gives the count and the first
					// customer's name; for example, three remaining customers give "3 customers
					// must be delivered (name ...)".
					if (remainingDeliveryCustomers.Length > 1)
						return eoLocale.Format("{0} customers must be delivered ({1} ...)",
							remainingDeliveryCustomers.Length,
							oneOfTheMustCompleteCustomerNames);

					return eoLocale.Format("{0} must be delivered",
						oneOfTheMustCompleteCustomerNames);
				}

			}

			var remainingDeliveryOrderNumbers = GetRemainingDeliveries()
				.ToHashSet(orderBlob => orderBlob.OrderNumber);

			// Only the first matching order, in array order, is named in the message.
			var firstUploadedOrder = orderUploadabilityEntries.FirstOrDefault(
				uploadability => remainingDeliveryOrderNumbers.Contains(uploadability.Order.OrderNumber));

			if (firstUploadedOrder != null)
			{
				var customer = MobileDownload.Customer(firstUploadedOrder.Order.ToCusNid);
				return eoLocale.Format("Finish {0}", customer.RecName);
			}

			return null;
		}

		/// <summary>
		/// Remaining deliveries are downloaded or uploaded orders that are not presell or vending
		/// replenishment, and are neither delivered nor voided.
		/// </summary>
		IEnumerable<OrderBlob> GetRemainingDeliveries()
		{
			var today = ShortDate.Today;
			var downloadedAndUploadedOrders = _cache.GetAllDownloadedAndUploadedOrders()
				.Where(x => !x.IsPresell && !x.IsVendingReplenishment);

			var remainingDeliveries = downloadedAndUploadedOrders
				.Where(x =>
				{
					if (x.IsDelivered)
						return false;
					if (x.IsVoided)
						return false;
					if (x.IsPresell)
						return false;
					// An order pushed off to today or later is skipped. For example, an order
					// pushed off to tomorrow is left out today, and it counts again only once
					// today is past that date.
					if (x.PushOffDate != null && today <= x.PushOffDate.Value)
						return false;
					return true;
				});
			return remainingDeliveries;
		}
	}
}
