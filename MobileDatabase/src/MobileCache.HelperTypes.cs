/*
 * Supports the mobile cache with inventory saving, blacklist lookups, objective merging and small
 * result types. The sellable-inventory method passes each inventory built from a web service blob
 * on to the caller and writes it to a temporary file at the same time. When the caller has
 * enumerated every inventory, it swaps that file in as the sellable inventory file and copies it
 * to the backup folder. The blacklist helpers read 'i'-separated family ids from the customer, its
 * sales channel and its family major account. GetAllObjectives merges objectives recorded in
 * uploads with downloaded ones, keeping one copy per id.
 */
namespace MobileDatabase
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using global::sollevik.PricingLogic; // Needed so the MobileCache class sees IDatabaseCache
    using System.Globalization;
    using System.IO;
    using global::sollevik;

    public partial class MobileCache : IDatabaseCache
    {
        public partial class MobileSellableInventory
        {
            /// <summary>
            /// This is an iterator, so nothing runs until the result is enumerated. The file is
            /// replaced only if the caller reads to the end. If the caller stops early, the writer
            /// is disposed, the temp file is left behind and the existing inventory file stays
            /// unchanged.
            /// </summary>
            public static IEnumerable<MobileSellableInventory> GetAndSaveMobileSellableInventoriesFromWebServiceBlob(MobileCache mobileCache, string sellableInventoryBlob)
            { // This creates an enumeration
                // Runs on the first MoveNext, not at call time. It throws if any upload has a
                // status other than Open or Finalized.
                if (mobileCache.AllMobileUploads.Any(x => x.UploadStatus != eMobileUploadStatus.Open && x.UploadStatus != eMobileUploadStatus.Finalized))
                {
                    throw new InvalidOperationException();
                }

                // Records are written to a temp file first, so the real inventory file is only
                // replaced once every record has been written.
                var tempFileName = Path.Combine(mobileCache.MobileFolders.DataFolder, "downloadedInventory.tmp");

                if (File.Exists(tempFileName))
                {
                    File.Delete(tempFileName);
                }

                using (var sw = File.CreateText(tempFileName))
                {
                    foreach (MobileSellableInventory result in MobileSellableInventory.GetMobileSellableInventoriesFromWebServiceBlob(mobileCache, sellableInventoryBlob))
                    {
                        // Each record starts with the warehouse id followed by 'w', for example
                        // "12w", then the serialized item id and quantity pairs. No separator is
                        // added between records here.
                        sw.Write(string.Format("{0}w", result.WhseNid));
                        sw.Write(Serialize(result._inventory.Select(x => new ItemNidQtyPair(x.Key, x.Value))));

                        // The yield sits inside the using block, so the writer stays open while
                        // the caller processes each result.
                        yield return result;
                    }
                }

                string newFileName = mobileCache.MobileFolders.SellableInventoryFileName;
                // File.Move throws if the destination already exists, so the old file is deleted
                // first.
                if (File.Exists(newFileName)) File.Delete(newFileName);
                File.Move(tempFileName, newFileName);

                // Save backup (if appropriate)
                try
                {
                    // The backup copy is best effort: an empty folder setting skips it, and the
                    // empty catch ignores any copy failure. Passing true overwrites the previous
                    // backup.
                    if (!string.IsNullOrEmpty(mobileCache.MobileFolders.BackupDataFolder))
                    {
                        File.Copy(newFileName, Path.Combine(mobileCache.MobileFolders.BackupDataFolder, "SellableInventory.txt"), true);
                    }
                }
                catch { }
            }
        }

        public class MobileCacheErrorEventArgs : EventArgs
        {
            public bool Retry { get; set; }
            public bool IsBackup { get; set; }
            public Exception Exception { get; set; }
        }

        public class TotalsForTickets
        {
            public int nOrdersAlreadyUploaded { get; set; }
            public int nNonServiceTicketsAlreadyUploaded { get; set; }
            public int nSurveysAlreadyUploaded { get; set; }
            public int nOtherTransactionsAlreadyUploaded { get; set; }
            public int nTotalTransactionsAlreadyUploaded { get; set; }
            public int nOrdersToUpload { get; set; }
            public int nNonServiceTicketsToUpload { get; set; }
            public int nSurveysToUpload { get; set; }
            public int nOtherTransactionsToUpload { get; set; }
            public int nTotalTransactionsToUpload { get; set; }

            /// <summary>
            /// Only orders and non-service tickets count here, whether already uploaded or still
            /// pending. Surveys and other transactions are ignored.
            /// </summary>
            public bool HasAnyOrdersOrNonServiceTicketsAtAll
            {
                get
                {
                    return this.nOrdersAlreadyUploaded != 0 ||
                        this.nOrdersToUpload != 0 ||
                        this.nNonServiceTicketsAlreadyUploaded != 0 ||
                        this.nNonServiceTicketsToUpload != 0;
                }
            }
        }

        public class VendMachineTicketStatus
        {
            public bool HasTickets {get;set;}
            public bool HasCompletedTicket { get; set; }
        }

        public class OvercommittedQuantityInfo
        {
            public int ItemNid { get; set; }
            public int OrderNumber { get; set; }
            public int WhseNid { get; set; }
            public int QtyOvercommitted { get; set; }
        }

        /// <summary>
        /// Splits on 'i' and skips empty pieces, so "i12i34" yields 12 and 34. A null or empty
        /// string yields nothing, and a non-numeric piece throws FormatException during
        /// enumeration.
        /// </summary>
        public static IEnumerable<int> GetBlacklistedAltPackFamilyNids(string BlacklistedItems)
        {
            if (string.IsNullOrEmpty(BlacklistedItems))
            {
                yield break;
            }

            foreach (int familyNid in BlacklistedItems.Split('i')
                .Where(x => !string.IsNullOrEmpty(x))
                .Select(x => int.Parse(x, CultureInfo.InvariantCulture)))
            {
                yield return familyNid;
            }
        }

        /// <summary>
        /// Returns the customer's own list, then its sales channel's list, then its family major
        /// account's list, without removing duplicates. A nid of 0 means there is no such link, so
        /// that source is skipped.
        /// </summary>
        public IEnumerable<int> GetBlacklistedAltPackFamilyNidsForCustomer(int cusNid)
        {
            var customer = mobileDownload.Customer(cusNid);

            if (!string.IsNullOrEmpty(customer.BlacklistedItems))
            {
                foreach (int familyNid in GetBlacklistedAltPackFamilyNids(customer.BlacklistedItems))
                {
                    yield return familyNid;
                }
            }

            if (customer.SalesChannelNid != 0)
            {
                foreach (int familyNid in GetBlacklistedAltPackFamilyNids(mobileDownload.SalesChannel(customer.SalesChannelNid).BlacklistedItems))
                {
                    yield return familyNid;
                }
            }

            if (customer.FamilyMajorAccountNid != 0)
            {
                foreach (int familyNid in GetBlacklistedAltPackFamilyNids(mobileDownload.FamilyMajorAccount(customer.FamilyMajorAccountNid).BlacklistedItems))
                {
                    yield return familyNid;
                }
            }
        }

        public IEnumerable<Objective> GetAllObjectives()
        {
            var seenRecNids = new global::sollevik.HashSet<int>();
            var seenTempNids = new global::sollevik.HashSet<int>();
            // Reversing the uploads puts the newest first, so the first copy of an id seen is the
            // newest one. A newest copy flagged for deletion still marks its id as seen, which
            // hides any older copies.
            IEnumerable<MobileUpload> uploadsNewestFirst = AllMobileUploads.Reverse();

            foreach (Objective objective in uploadsNewestFirst.SelectMany(upload => upload.RecordedObjectives))
            {
                // An objective with a RecNid of 0 has no record id, so it is de-duplicated by
                // TempNid instead.
                if (objective.RecNid == 0)
                {
                    bool isFirstTempNid = seenTempNids.Add(objective.TempNid);
                    if (isFirstTempNid && !objective.IsFlaggedForDeletion)
                    {
                        yield return objective;
                    }
                }
                else
                {
                    bool isFirstRecNid = seenRecNids.Add(objective.RecNid);
                    if (isFirstRecNid && !objective.IsFlaggedForDeletion)
                    {
                        yield return objective;
                    }
                }
            }

            // A downloaded objective is returned only if no upload recorded the same RecNid,
            // including uploads where it was flagged for deletion.
            foreach (Objective objective in MobileDownload.AllObjectives)
            {
                if (!seenRecNids.Contains(objective.RecNid))
                {
                    yield return objective;
                }
            }
        }
    }
}
