/*
 * Derives route progress and recap gating from a MobileCache. It scans the order blobs, truck
 * inspections, item transfers and truck-count flags in the current upload and in prior uploads.
 * GetNumberOfRemainingDeliveries feeds DescribeDeliveryRouteProgress, and the three truck checks
 * feed CheckWhetherRecapIsAllowed. GetDeliveryStatus labels a single order, and nothing here
 * writes to the cache.
 */
using System.Linq;
using sollevik;
using sollevik.PricingLogic;
using MobileDatabase.Upload;

namespace MobileDatabase
{
    public static class RecapDeliveriesLogic
    {
        /// <summary>
        /// Counts delivery orders already recorded: every DeliveryOfDownloadedOrder in prior
        /// uploads, held or not, plus the non-held deliveries and pickups in the current upload.
        /// Example: two prior deliveries, then a current delivery, a held delivery and a pickup
        /// give 2 + 1 + 1 = 4.
        /// </summary>
        public static int GetNumberOfRemainingDeliveries(MobileCache mobileCache)
        {
            int numberOfDeliveries = 0;

            // Add in all the prior mobile uploads
            foreach (MobileUpload upload in mobileCache.PriorMobileUploads)
                foreach (OrderBlob orderBlob in upload.Orders)
                    if (orderBlob.OrderType == eOrderType.DeliveryOfDownloadedOrder)
                        numberOfDeliveries++;

            // Add all the pending uploads.  If we don't count, for normal deliveries, we miscount when the user creates a new one from custom search!!!
            foreach (OrderBlob orderBlob in mobileCache.MobileUpload.Orders)
                if (orderBlob.OrderType == eOrderType.DeliveryOfDownloadedOrder || orderBlob.OrderType == eOrderType.PickUp)
                    if (orderBlob.HeldStatus == false)
                        numberOfDeliveries++;

            return numberOfDeliveries;
        }

        public static string DescribeDeliveryRouteProgress(MobileCache mobileCache)
        {
            // With 4 counted orders and 10 downloaded deliveries this yields "Deliveries: 4 of
            // 10".
            return eoLocale.Format("Deliveries: {0} of {1}", GetNumberOfRemainingDeliveries(mobileCache), mobileCache.DownloadedDeliveries.Length);
        }

        public static bool GetBeginningOfDayTruckInspectionCompleted(MobileCache mobileCache)
        {
            // The current upload is checked first; prior uploads are scanned only when it has no
            // beginning-of-day inspection.
            if (mobileCache.MobileUpload.RecordedTruckInspections.Any(x => x.BeginningOfDayInspection))
                return true;

            if (mobileCache.PriorMobileUploads.SelectMany(x => x.RecordedTruckInspections).Any(x => x.BeginningOfDayInspection))
                return true;

            return false;
        }

        public static bool SavedStripTruckTransfer(MobileCache mobileCache)
        {
            return mobileCache.AllMobileUploads.SelectMany(x => x.ItemTransfers).Any(t => t.TransferTicketType == ItemTransfer.eTransferTicketType.StripTruck);
        }

        public static bool SavedTruckCounts(MobileCache mobileCache)
        {
            return mobileCache.AllMobileUploads.Any(x => x.HasTruckCount);
        }

        public static string CheckWhetherRecapIsAllowed(MobileCache mobileCache)
        {
            // Returns the first blocking message, or null when the recap may run. The inspection
            // rule applies only when the handheld record enforces it, while the strip-truck and
            // truck-count checks always apply.
            if (mobileCache.MobileDownload.HandheldRecord.HandheldEnforceBeginOfDayTruckInsp)
                if (!GetBeginningOfDayTruckInspectionCompleted(mobileCache))
                    return eoLocale.GetText("A truck inspection must be completed before the route can be run.");

            if (SavedStripTruckTransfer(mobileCache))
                return eoLocale.GetText("Sorry, but you've already stripped the truck.  You need to void that transaction or full-sync.");

            if (SavedTruckCounts(mobileCache))
                return eoLocale.GetText("Sorry, but you've already counted the truck.  You need to void that transaction or full-sync.");

            return null;
        }

        public static string GetDeliveryStatus(MobileCache mobileCache, int orderNumber)
        {
            // Check the prior uploads
            foreach (MobileUpload upload in mobileCache.PriorMobileUploads)
            {
                // Prior uploads are searched in order, and the first one holding the order number
                // decides the label. A Closed upload status yields the "Tried" wording instead of
                // "Uploaded".
                OrderBlob orderBlob = upload.Orders.FirstOrDefault(x => orderNumber == x.OrderNumber);
                if (orderBlob != null)
                {
                    // A voided order with a nonzero ToEquipNid is labelled done rather than void,
                    // so this test must come before the plain IsVoided branch.
                    if (orderBlob.IsVoided && orderBlob.ToEquipNid != 0)  // toEquipNid of 0 means there were no transactions outside the truck
                        return upload.UploadStatus == eMobileUploadStatus.Closed ? eoLocale.GetText("Tried to upload (done)") : eoLocale.GetText("Uploaded (done)");
                    else if (orderBlob.IsVoided)
                        return upload.UploadStatus == eMobileUploadStatus.Closed ? eoLocale.GetText("Tried sync (void)") : eoLocale.GetText("Uploaded (void)");
                    else if (orderBlob.PushOffDate != null)
                        return upload.UploadStatus == eMobileUploadStatus.Closed ? eoLocale.GetText("Tried sync (push)") : eoLocale.GetText("Uploaded (push)");
                    else
                        return upload.UploadStatus == eMobileUploadStatus.Closed ? eoLocale.GetText("Tried to upload") : eoLocale.GetText("Uploaded");
                }
            }

            // Check the current upload
            OrderBlob existingOrderBlob = mobileCache.MobileUpload.Orders.FirstOrDefault(x => x.OrderNumber == orderNumber);
            // In the current upload the branch order sets precedence: void, then pushed, then
            // held, then delivered. An order both pushed and held shows "Pushed", and one neither
            // delivered nor flagged stays "To do".
            if (existingOrderBlob == null)
                return eoLocale.GetText("To do");
            else if (existingOrderBlob.IsVoided && existingOrderBlob.ToEquipNid != 0)
                return eoLocale.GetText("Done");
            else if (existingOrderBlob.IsVoided)
                return eoLocale.GetText("Voided");
            else if (existingOrderBlob.PushOffDate != null)
                return eoLocale.GetText("Pushed");
            else if (existingOrderBlob.HeldStatus)
                return eoLocale.GetText("Held");
            else if (existingOrderBlob.IsDelivered)
                return eoLocale.GetText("Ready to upload");
            else
                return eoLocale.GetText("To do");
        }
    }
}
