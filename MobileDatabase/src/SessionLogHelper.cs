/*
 * Turns handheld events into fixed description strings and records each one as a single session
 * log entry through mobileCache.MobileUpload.AddSessionLogEntry, with every other argument null.
 * The events are sync runs, check out and check in, the start, void and save of inventory
 * operations, and truck inspection saves. The methods share no state: each maps its input to a
 * text, then makes exactly one call. An enum value with no mapped text throws ArgumentException
 * before anything is logged.
 */
using System;

namespace MobileDatabase
{
    public static class SessionLogHelper
    {
        /// <summary>
        /// Maps the sync kind to a label before logging it. UploadThenDownload is logged as
        /// Full-Sync, and the two DownloadFor values are logged as switching back to myself or
        /// switching to other.
        /// </summary>
        public static void LogSync(MobileCache mobileCache, eSyncFunction syncFunction)
        {
            // Returns without logging when either the cache or its MobileUpload is null. The other
            // methods in this class have no such check and need both to be set.
            if (mobileCache == null || mobileCache.MobileUpload == null)
                return;

            string description;
            switch (syncFunction)
            {
                case eSyncFunction.UploadOnly: description = "Upload only"; break;
                case eSyncFunction.Download: description = "Download"; break;
                case eSyncFunction.UploadThenDownload: description = "Full-Sync"; break;
                case eSyncFunction.RefreshGoals: description = "Refreshed goals"; break;
                case eSyncFunction.RefreshCloud: description = "Refreshed cloud"; break;
                case eSyncFunction.EraseUpload: description = "Erased upload"; break;
                case eSyncFunction.RefreshInventory: description = "Refreshed inventory"; break;
                case eSyncFunction.DownloadForMyself: description = "Switch back to myself"; break;
                case eSyncFunction.DownloadForMinion: description = "Switch to other"; break;
                // Reached by any eSyncFunction value not listed above, including one added to the
                // enum later. The throw happens before AddSessionLogEntry, so nothing is written.
                default: throw new ArgumentException("Unrecognized sync function", "syncFunction");
            }

            // Only the description is filled in; the customer, ship-to, detail, unit and amount
            // arguments are all null.
            mobileCache.MobileUpload.AddSessionLogEntry(
                null,
                null,
                description,
                null, // detail
                null, // unitNid
                null); // amount
        }

        /// <summary>
        /// Logs a fixed text. There is no null check here, so mobileCache and its MobileUpload must
        /// both be set.
        /// </summary>
        public static void LogCompletedCheckout(MobileCache mobileCache)
        {
            mobileCache.MobileUpload.AddSessionLogEntry(
                null,
                null,
                "Completed check out",
                null, // detail
                null, // unitNid
                null); // amount
        }

        /// <summary>
        /// Same shape and preconditions as LogCompletedCheckout, with the check in text.
        /// </summary>
        public static void LogCompletedCheckin(MobileCache mobileCache)
        {
            mobileCache.MobileUpload.AddSessionLogEntry(
                null,
                null,
                "Completed check in",
                null, // detail
                null, // unitNid
                null); // amount
        }

        /// <summary>
        /// Builds a Started label for the operation and logs it. The Started, Voided and Saved
        /// methods each list the same operations, so a new eMobileInventoryOperation value must be
        /// added to all three switches or it throws in any that lack it.
        /// </summary>
        public static void LogStartedInventoryOperation(MobileCache mobileCache, eMobileInventoryOperation inventoryOperation)
        {
            string description;
            switch (inventoryOperation)
            {
                case eMobileInventoryOperation.Strip: description = "Started strip truck"; break;
                case eMobileInventoryOperation.Count: description = "Started truck counts"; break;
                case eMobileInventoryOperation.Cut: description = "Started truck cuts"; break;
                case eMobileInventoryOperation.Preorder: description = "Started truck pre-order"; break;
                case eMobileInventoryOperation.Reload: description = "Started truck reload"; break;
                case eMobileInventoryOperation.WriteOff:
                    // Only the WriteOff case reads MobileDownload.HandheldRecord, so for this case
                    // MobileDownload must also be set. A warehouse handheld gets the warehouse
                    // wording; any other handheld gets the truck wording.
                    if (mobileCache.MobileDownload.HandheldRecord.IsWarehouse)
                        description = "Started warehouse write-offs";
                    else
                        description = "Started truck write-offs";
                    break;
                case eMobileInventoryOperation.Repack: description = "Started warehouse repacks"; break;
                case eMobileInventoryOperation.Dunnage: description = "Started dunnage count"; break;
                default: throw new ArgumentException("Unrecognized inventory operation", "inventoryOperation");
            }

            mobileCache.MobileUpload.AddSessionLogEntry(
                null,
                null,
                description,
                null, // detail
                null, // unitNid
                null); // amount
        }

        /// <summary>
        /// Voided counterpart of LogStartedInventoryOperation, with the same cases, the same
        /// warehouse test for WriteOff and the same throw; its labels are singular, such as Voided
        /// count.
        /// </summary>
        public static void LogVoidInventoryOperation(MobileCache mobileCache, eMobileInventoryOperation inventoryOperation)
        {
            string description;
            switch (inventoryOperation)
            {
                case eMobileInventoryOperation.Strip: description = "Voided strip"; break;
                case eMobileInventoryOperation.Count: description = "Voided count"; break;
                case eMobileInventoryOperation.Cut: description = "Voided truck cut"; break;
                case eMobileInventoryOperation.Preorder: description = "Voided truck preorder"; break;
                case eMobileInventoryOperation.Reload: description = "Voided truck reload"; break;
                case eMobileInventoryOperation.WriteOff:
                    if (mobileCache.MobileDownload.HandheldRecord.IsWarehouse)
                        description = "Voided warehouse write-off";
                    else
                        description = "Voided truck write-off";
                    break;
                case eMobileInventoryOperation.Repack: description = "Voided repack"; break;
                case eMobileInventoryOperation.Dunnage: description = "Voided dunnage count"; break;
                default: throw new ArgumentException("Unrecognized inventory operation", "inventoryOperation");
            }

            mobileCache.MobileUpload.AddSessionLogEntry(
                null,
                null,
                description,
                null, // detail
                null, // unitNid
                null); // amount
        }

        /// <summary>
        /// Saved counterpart of the Started and Voided methods; only the label texts differ.
        /// </summary>
        public static void LogSaveInventoryOperation(MobileCache mobileCache, eMobileInventoryOperation inventoryOperation)
        {
            string description;
            switch (inventoryOperation)
            {
                case eMobileInventoryOperation.Strip: description = "Saved strip truck"; break;
                case eMobileInventoryOperation.Count: description = "Saved truck counts"; break;
                case eMobileInventoryOperation.Cut: description = "Saved truck cuts"; break;
                case eMobileInventoryOperation.Preorder: description = "Saved truck preorder"; break;
                case eMobileInventoryOperation.Reload: description = "Saved truck reload"; break;
                case eMobileInventoryOperation.WriteOff:
                    if (mobileCache.MobileDownload.HandheldRecord.IsWarehouse)
                        description = "Saved warehouse write-offs";
                    else
                        description = "Saved truck write-offs";
                    break;
                case eMobileInventoryOperation.Repack: description = "Saved repack"; break;
                case eMobileInventoryOperation.Dunnage: description = "Saved dunnage counts"; break;
                default: throw new ArgumentException("Unrecognized inventory operation", "inventoryOperation");
            }

            mobileCache.MobileUpload.AddSessionLogEntry(
                null, // customer
                null, // sShipToAddr
                description,
                null, // detail
                null, // unitNid
                null); // amount
        }

        public static void LogSaveTruckInspection(MobileCache mobileCache, bool doingBeginOfDayInspection, bool doingEndOfDayInspection)
        {
            string description;
            // The beginning of day flag is tested first, so when both flags are true the entry
            // says beginning of day. When both are false, the plain truck inspection text is used.
            if (doingBeginOfDayInspection)
                description = "Saved beginning of day truck inspection";
            else if (doingEndOfDayInspection)
                description = "Saved end of day truck inspection";
            else
                description = "Saved truck inspection";

            mobileCache.MobileUpload.AddSessionLogEntry(
                null, // customer
                null, // sShipToAddr
                description,
                null, // detail
                null, // unitNid
                null); // amount
        }
    }
}
