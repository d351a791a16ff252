/*
 * Hands out the next truck inspection and replenishment ticket numbers, merges replenishment
 * orders and customer item history from the download and the uploads, and manages data files on
 * disk. The numbering and order methods read MobileUpload, PriorMobileUploads, AllMobileUploads
 * and MobileDownload, so their results change as orders are saved or uploads are added. For
 * returns, GetSalesHistoryForExtendedReturns calls GetCustomerItemHistoryForReturns, which filters
 * history lines and, when none qualify, builds lines from the current downloaded delivery. The
 * static file methods mirror data and docs folders into backup folders, compare them by name and
 * length, restore from them, archive zipped uploads and choose temp file names.
 * BackupAfterUploadOnly is the one backup method here that does not call SetFolders first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using sollevik;
using sollevik.PricingLogic;

namespace MobileDatabase
{
    public partial class MobileCache : IDatabaseCache
    {
        /// <summary>
        /// Shared by GetTempFileName both when scanning existing files and when building the new
        /// name, so the two always agree.
        /// </summary>
        private const string TempFilePrefix = "sollevik";

        /// <summary>
        /// Takes the first non-empty source in priority order: the current upload, then all prior
        /// uploads, then the last completed inspection in the download, and finally 1. For example,
        /// if the current upload holds inspections 4 and 7, the result is 8, and prior uploads are
        /// not consulted even if they hold higher numbers.
        /// </summary>
        public int GetNextTruckInspectionNid()
        {
          var uploadInspections = MobileUpload.RecordedTruckInspections;
          if (uploadInspections.Any())
            return uploadInspections.OrderBy(x => x.TIInspectionNid).Last().TIInspectionNid + 1;
          // Only reached when the current upload has no recorded inspections.
          var priorInspections = PriorMobileUploads.SelectMany(x => x.RecordedTruckInspections);
          if (priorInspections.Any())
            return priorInspections.OrderBy(x => x.TIInspectionNid).Last().TIInspectionNid + 1;
          if (MobileDownload.LastCompTruckInsp != null)
            return MobileDownload.LastCompTruckInsp.TIInspectionNid + 1;
          return 1;
        }

        /// <summary>
        /// Returns one above the largest ticket across downloaded orders and every upload. For
        /// example, tickets {3, 9, 5} give 10, and with no tickets anywhere the result is 1.
        /// </summary>
        public int GetNextReplenishmentOrderTicketNumber()
        {
            // ToArray materializes the sequence so Any and Max do not each enumerate the sources.
            var ticketNumbers = MobileDownload.ReplenishmentOrders.Select(ro => ro.TicketNumber).Concat(AllMobileUploads.SelectMany(upload => upload.ReplenishmentOrders, (upload, ro) => ro.TicketNumber)).ToArray();
            var nextTicketNumber = 1;
            if (ticketNumbers.Any())
            {
                nextTicketNumber = ticketNumbers.Max() + 1;
            }
            return nextTicketNumber;
        }

        /// <summary>
        /// Yields each ticket number once. Uploads are walked from the end of AllMobileUploads
        /// backwards, and the download comes last, so a later upload's copy hides earlier upload
        /// copies and the downloaded one. This is a lazy iterator: the set is rebuilt and the
        /// sources are re-read on each enumeration.
        /// </summary>
        public IEnumerable<ReplenishmentOrder> GetAllReplenishmentOrders()
        {
            var witnessedTicketNumbers = new sollevik.HashSet<int>();
            var allReplenOrders = AllMobileUploads.Reverse().SelectMany(upload => upload.ReplenishmentOrders).Concat(MobileDownload.ReplenishmentOrders);
            foreach (var replenOrder in allReplenOrders)
            {
                // Add returns false for a ticket already yielded, and that is what drops the
                // duplicate copies.
                var firstTimeSeen = witnessedTicketNumbers.Add(replenOrder.TicketNumber);
                if (firstTimeSeen)
                    yield return replenOrder;
            }
        }

        /// <summary>
        /// Returns true only if an upload with Open status holds an order with this number. Orders
        /// found only in closed uploads or in the download give false. The reverse walk changes
        /// only which upload is checked first, not the result.
        /// </summary>
        public bool ReplenishmentOrderIsInOpenUpload(int replenishmentOrderNumber)
        {
            foreach (var upload in AllMobileUploads.Reverse())
            {
                if (upload.UploadStatus == eMobileUploadStatus.Open)
                {
                    var order = upload.GetReplenishmentOrder(replenishmentOrderNumber);
                    if (order != null)
                        return true;
                }
            }
            return false;
        }

        // --- Returns false if the replenishment order has zero quantities.
        public bool SaveReplenishmentOrder(ReplenishmentOrder order)
        {
            // Pruning mutates the caller's order before the check. An order whose lines are all
            // zero is therefore removed from the current upload instead of being saved empty.
            order.PruneZeroQuantities();
            var anyQuantities = order.OrderQuantities.Any();
            if (anyQuantities)
            {
                this.MobileUpload.AddOrReplaceReplenishmentOrder(order);
            }
            else
            {
                // Removal is by ticket number and affects only the current upload. Copies held in
                // prior uploads or the download stay, and GetAllReplenishmentOrders can still
                // yield them.
                this.MobileUpload.RemoveReplenishmentOrder(order.TicketNumber);
            }
            return anyQuantities;
        }

        public CustomerOrderHistory GetCustomerOrderHistory(int cusNid, int activeOrderNumber, int maxOneDayEntries)
        {
            return new CustomerOrderHistory(this, cusNid, activeOrderNumber, maxOneDayEntries);
        }

        /// <summary>
        /// Loads history for the order's customer with an empty item filter, the order's number,
        /// and a start date numberOfDays before today. It then keeps the return lines and lists
        /// each item nid once.
        /// </summary>
        public int[] GetCustomerReturnHistoryItemNids(Order order, int numberOfDays)
        {
            var records = new CustomerItemHistory(this, order.ToCusNid, new int[0], order.OrderNumber, new ShortDate(DateTime.Today.AddDays(-numberOfDays)));
            var result = records.Lines.Where(GetCustomerReturnHistoryItemNidsCriteria).Select(line => line.ItemNid).Distinct().ToArray();
            return result;
        }

        /// <summary>
        /// A line counts as a return when it was delivered, its shipped quantity is negative, and
        /// it is not flagged to be ignored for returns. For example, a delivered line with -2 is
        /// kept, while 0 or an undelivered line is not.
        /// </summary>
        private static bool GetCustomerReturnHistoryItemNidsCriteria(Download.CusItemSale line)
        {
            var result = line.IsDelivered && line.QtyShipped < 0 && !line.AdditionalFeePromo_IgnoreHistoryForReturns;
            return result;
        }

        /// <summary>
        /// Builds the sales lines a return can be matched against: delivered, positive-quantity
        /// lines for the item that were ordered after a cutoff. Discount-only lines flagged to be
        /// ignored for returns are skipped.
        /// </summary>
        public CusItemHistoryLine[] GetCustomerItemHistoryForReturns(Order Order, int itemNid)
        {
            var days = MobileDownload.HandheldRecord.ExtendedReturnReasonCutoffDays;
            // The configured cutoff applies only when it is positive and the extended dialog is
            // on; otherwise 365 days are used.
            if (days <= 0 || MobileDownload.HandheldRecord.UseExtendedReturnReasonDialog == false)
                days = 365; // One-year history, when extended return reasons are off
            var cutoffDate = DateTime.Now.Date.AddDays(-days);
            // History is loaded from ShortDate.MinValue, so all date limiting happens in the
            // filter below against cutoffDate.
            var records = new CustomerItemHistory(this, Order.ToCusNid, itemNid, Order.OrderNumber, ShortDate.MinValue, true);
            var hallmarkRecords = records.Lines.Where(x =>
              {
                  if (x.IsDiscountOnly && x.AdditionalFeePromo_IgnoreHistoryForReturns)
                      return false;
                  // The test is inclusive. With a 90-day cutoff, a line ordered exactly 90 days
                  // ago is dropped.
                  if ((DateTime)x.OrderedDate <= cutoffDate)
                      return false;
                  // this is Return History, we hit 1) must be a delivered line and 2) must be positive
                  if (!x.IsDelivered || x.QtyShipped <= 0)
                      return false;
                  return true;
              });
            // Copies the record fields into decimals. RebateAmount is not set here.
            var lines = hallmarkRecords.Select(x => new RawCusItemHistoryLine
            {
                QtyShipped = x.QtyShipped,
                UnitPrice = (decimal)x.UnitPrice,
                UnitDisc = (decimal)x.UnitDisc,
                OrderedDate = (DateTime)x.OrderedDate,
                OrderTicketNumber = x.OrderNumber,
                ItemNid = x.ItemNid,
                CMAOnAmt = (decimal)x.CMAOnAmt,
                CTMOnAmt = (decimal)x.CTMOnAmt,
                CCFOnAmt = (decimal)x.CCFOnAmt,
                Seq = x.Seq,
                UnitDeposit = (decimal)x.UnitDeposit,
                CMAOffAmt = (decimal)x.CMAOffAmt,
                CTMOffAmt = (decimal)x.CTMOffAmt,
                CCFOffAmt = (decimal)x.CCFOffAmt,
            }).ToArray();
            if (lines.Length == 0)
            {
                var currentOrder = DownloadedDeliveries.Where(x => x.ToCusNid == Order.ToCusNid && x.OrderNumber == Order.OrderNumber).FirstOrDefault();
                if (currentOrder != null)
                {
                    var orderLines = Upload.MobileOrderParser.FromBlob(this, orderCalculatorCache, currentOrder.Blob);

                    // Quantity is fixed at 1 and the date at yesterday whatever the source line
                    // holds. Promo1Nid is carried only on this path.
                    lines = orderLines.OrderLines.Where(x => x.ItemNid == itemNid && x.QtyShipped < 0).Select(x => new RawCusItemHistoryLine
                    {
                        QtyShipped = 1,
                        UnitPrice = x.UnitPrice,
                        UnitDisc = x.UnitDisc,
                        OrderedDate = DateTime.Today.AddDays(-1),
                        OrderTicketNumber = orderLines.OrderNumber,
                        ItemNid = x.ItemNid,
                        CMAOnAmt = x.CMAOnAmt,
                        CTMOnAmt = x.CTMOnAmt,
                        CCFOnAmt = x.CCFOnAmt,
                        Seq = x.Seq,
                        UnitDeposit = x.UnitDeposit,
                        CMAOffAmt = x.CMAOffAmt,
                        CTMOffAmt = x.CTMOffAmt,
                        CCFOffAmt = x.CCFOffAmt,
                        Promo1Nid = x.Promo1Nid,
                    }).ToArray();
                }
            }
            // Hands the raw lines and the order to CusItemHistoryLine, which returns them with
            // auto-discount lines grouped.
            return CusItemHistoryLine.GetHistoryLinesWithGroupedAutoDiscountLines(Order, lines);
        }

        /// <summary>
        /// Items flagged as billing codes get an empty history. For alt-pack items, lines recorded
        /// under the family item are rescaled to the alt-pack unit: price, rebate and deposit are
        /// divided by AltPackCasecount, and quantity is multiplied by it. For example, with 24 per
        /// case, a price of 12.00 and a quantity of 2 become 0.50 and 48.
        /// </summary>
        public CusItemHistoryLine[] GetSalesHistoryForExtendedReturns(Order Order, int ItemNid)
        {
            if (mobileDownload.ItemRecord(ItemNid).IsBillingCode)
                return new CusItemHistoryLine[0];
            // Determine the lines we will be viewing
            var records = GetCustomerItemHistoryForReturns(Order, ItemNid).ToArray();

            // Prepare to adjust the quantity and price (if necessary)
            var item = MobileDownload.ItemRecord(ItemNid);
            if (item.IsAltPack)
            {
                var conversion = MobileDownload.ItemRecord(ItemNid).AltPackCasecount;
                foreach (var line in records)
                {
                    if (line.ItemNid == item.AltPackFamilyNid)
                    {
                        // Prices, rebate and deposit are forced up while the discount is forced
                        // down. The lines are changed in place, so the returned array holds the
                        // converted values.
                        line.UnitPrice = (decimal)MoneyX.ForceRoundUp(line.UnitPrice / (decimal)conversion);
                        line.UnitDisc = (decimal)MoneyX.ForceRoundDown(line.UnitDisc / (decimal)conversion);
                        line.RebateAmount = (decimal)MoneyX.ForceRoundUp((line.RebateAmount ?? 0) / (decimal)conversion);
                        line.QtyShipped = line.QtyShipped * conversion;
                        line.UnitDeposit = (decimal)MoneyX.ForceRoundUp(line.UnitDeposit / (decimal)conversion);
                    }
                }
            }
            return records;
        }

        public Download.CusItemSale[] GetCustomerItemHistory(int cusNid, int itemNid, int activeOrderNumber)
        {
            var records = new CustomerItemHistory(this, cusNid, itemNid, activeOrderNumber, ShortDate.MinValue, false);
            return records.Lines;
        }


        /// <summary>
        /// Expands the item to its alt-pack nids with GetAltPackNids before reading sales, so
        /// related packs are included.
        /// </summary>
        public IEnumerable<Download.CusItemSale> GetCustomerItemHistoryIncludingAltPacks(int cusNid, int itemNid, int activeOrderNumber)
        {
            var records = CustomerItemHistory.GetCusItemSales(this, cusNid, GetAltPackNids(itemNid), activeOrderNumber);
            return records;
        }

        /// <summary>
        /// A null or empty itemNids leaves the filter null. Otherwise each nid is expanded to its
        /// alt-pack nids and the results are flattened into one filter array. No start date is
        /// passed.
        /// </summary>
        public CustomerItemHistory GetCustomerItemHistoryIncludingAltPacks(int cusNid, int[] itemNids, int activeOrderNumber)
        {
            int[] filterItemNids = null;
            if (itemNids != null && itemNids.Any())
            {
                filterItemNids = itemNids.SelectMany((x) => GetAltPackNids(x)).ToArray();
            }
            var records = new CustomerItemHistory(this, cusNid, filterItemNids, activeOrderNumber, null);
            return records;
        }

        /// <summary>
        /// Passes 0 as the item nid and ShortDate.MinValue as the start date.
        /// </summary>
        public Download.CusItemSale[] GetCustomerItemHistoryForAllItems(int cusNid, int activeOrderNumber)
        {
            var records = new CustomerItemHistory(this, cusNid, 0, activeOrderNumber, ShortDate.MinValue, false);
            return records.Lines;
        }

        /// <summary>
        /// Collects goal completions from the prior uploads first, then the current upload, and
        /// hands the combined array to the download to recompute goals.
        /// </summary>
        public void RecomputeMBOGoals()
        {
            List<MboProgram.GoalCompletion> completions = new List<MboProgram.GoalCompletion>();
            foreach (MobileUpload mup in PriorMobileUploads)
            {
                completions.AddRange(mup.MboGoalCompletions);
            }
            completions.AddRange(MobileUpload.MboGoalCompletions);
            mobileDownload.RecomputeMBOGoals(this, completions.ToArray());
        }

        public Download.InventoryTag GetInventoryTag(string cTagId)
        {
            var x = mobileDownload.GetInventoryTag(cTagId);
            return x;
        }

        /// <summary>
        /// Deletes only the files directly in each folder; subfolders are left alone. Each name is
        /// copied to a local so that every lambda captures its own file.
        /// </summary>
        public static void DeleteAllFilesInFolders(params string[] FolderNames)
        {
            foreach (var folderName in FolderNames)
            {
                foreach (var fileName in Directory.GetFiles(folderName))
                {
                    var fileToDelete = fileName;
                    FileSystem.Exec(() => File.Delete(fileToDelete));
                }
            }
        }

        /// <summary>
        /// Refreshes the backup's upload files by first deleting every "*upload*" file in the
        /// backup folder, then copying every "*upload*" file from the data folder. Because deletion
        /// comes first, upload files no longer in the data folder also vanish from the backup.
        /// Nothing happens when no backup folder is set.
        /// </summary>
        public static void BackupAfterUploadOnly(MobileFolders mobileFolders)
        {
            if (string.IsNullOrEmpty(mobileFolders.BackupDataFolder))
                return;
            ExecWithRetryEvent(null, true, () =>
            {
                foreach (var backupUploadFileName in Directory.GetFiles(mobileFolders.BackupDataFolder, "*upload*"))
                {
                    var fileToDelete = backupUploadFileName;
                    FileSystem.Exec(() => File.Delete(fileToDelete));
                }
            });
            ExecWithRetryEvent(null, true, () =>
            {
                foreach (var currentUploadFileName in Directory.GetFiles(mobileFolders.DataFolder, "*upload*"))
                {
                    var fileToCopy = currentUploadFileName;
                    FileSystem.Exec(() => FileCopy(fileToCopy, Path.Combine(mobileFolders.BackupDataFolder, Path.GetFileName(fileToCopy))));
                }
            });
        }

        /// <summary>
        /// Any non-empty message sets IsFailedBackupStorage. Nothing here ever clears it.
        /// </summary>
        public static string VerifyBackupDataNow(MobileFolders mobileFolders)
        {
            var result = VerifyBackupDataNowCore(mobileFolders);
            if (!string.IsNullOrEmpty(result))
                IsFailedBackupStorage = true;
            return result;
        }

        /// <summary>
        /// Matching is a case-sensitive substring test on the full path. A folder name containing
        /// one of these markers would exclude every file under it.
        /// </summary>
        private static bool IsFileToCompare(string FileName)
        {
            if (FileName.Contains("applog.txt"))
                return false;
            if (FileName.Contains("DEX"))
                return false;
            if (FileName.Contains("driverPreorder"))
                return false;
            if (FileName.Contains(".print") || FileName.Contains(".gdb"))
                return false;
            if (FileName.Contains("SellableInventory.txt"))
                return false;
            return true;
        }

        /// <summary>
        /// Checks both directions. Each comparable data file must exist in the backup with the same
        /// length, and each comparable backup file must exist in the data folder with the same
        /// length. Only lengths are compared, not contents. The method returns the first mismatch
        /// message, or an empty string when everything matches.
        /// </summary>
        public static string VerifyBackupDataNowCore(MobileFolders mobileFolders)
        {
            if (string.IsNullOrEmpty(mobileFolders.BackupDataFolder))
                return "Backup folder not accessible";
            SetFolders(mobileFolders.DataFolder, mobileFolders.BackupDataFolder);
            foreach (var fileName in Directory.GetFiles(mobileFolders.DataFolder))
            {
                if (IsFileToCompare(fileName))
                {
                    // The backup path swaps the DataFolder prefix for BackupDataFolder by plain
                    // string concatenation. For example, folder "\data" and file "\data\orders.db"
                    // map to BackupDataFolder + "\orders.db".
                    var backupFileName = mobileFolders.BackupDataFolder + fileName.Substring(mobileFolders.DataFolder.Length);
                    if (!File.Exists(backupFileName))
                        return "Backup file missing ... " + Path.GetFileName(backupFileName);
                    var fileInfo = new FileInfo(fileName);
                    var backupFileInfo = new FileInfo(backupFileName);
                    if (fileInfo.Length != backupFileInfo.Length)
                        return "Backup file size mismatch ... " + Path.GetFileName(backupFileName);
                }
            }
            foreach (var backupFileName in Directory.GetFiles(mobileFolders.BackupDataFolder))
            {
                if (IsFileToCompare(backupFileName))
                {
                    var fileName = mobileFolders.DataFolder + backupFileName.Substring(mobileFolders.BackupDataFolder.Length);
                    if (!File.Exists(fileName))
                        return "Data file missing ... " + Path.GetFileName(fileName);
                    var fileInfo = new FileInfo(fileName);
                    var backupFileInfo = new FileInfo(backupFileName);
                    if (fileInfo.Length != backupFileInfo.Length)
                        return "Data file size mismatch... " + Path.GetFileName(fileName);
                }
            }
            return "";
        }

        /// <summary>
        /// Same wrapper as VerifyBackupDataNow: a non-empty result sets IsFailedBackupStorage.
        /// </summary>
        public static string VerifyEverythingNow(MobileFolders mobileFolders, Action<int, string> fn)
        {
            var result = VerifyEverythingNowCore(mobileFolders, fn);
            if (!string.IsNullOrEmpty(result))
                IsFailedBackupStorage = true;
            return result;
        }

        /// <summary>
        /// Covers the data and docs folders and their backups, in both directions like
        /// VerifyBackupDataNowCore. The exclusion test here is inline and shorter than
        /// IsFileToCompare, so driverPreorder and SellableInventory.txt files are compared.
        /// </summary>
        private static string VerifyEverythingNowCore(MobileFolders mobileFolders, Action<int, string> fn)
        {
            if (string.IsNullOrEmpty(mobileFolders.BackupDataFolder))
                return "Backup folder not accessible";
            SetFolders(mobileFolders.DataFolder, mobileFolders.BackupDataFolder);
            var files = new List<string>();
            foreach (var folder in new[] { mobileFolders.DataFolder, mobileFolders.DocsFolder })
            {
                files.AddRange(Directory.GetFiles(folder));
            }
            for (var i = 0; i < files.Count; i++)
            {
                // Progress is the integer percent of files already started. With 4 files it
                // reports 0, 25, 50 and 75, then 100 after the loop.
                if (fn != null)
                    fn(i * 100 / files.Count, Path.GetFileName(files[i]));
                var fileName = files[i];
                if (!fileName.Contains("applog.txt") && !fileName.Contains("DEX") && !fileName.Contains(".print") && !fileName.Contains(".gdb"))
                {
                    var backupFileName = mobileFolders.BackupDataFolder + fileName.Substring(mobileFolders.DataFolder.Length);
                    if (!File.Exists(backupFileName))
                        return "Backup file missing ... " + Path.GetFileName(backupFileName);
                    var fileInfo = new FileInfo(fileName);
                    var backupFileInfo = new FileInfo(backupFileName);
                    if (fileInfo.Length != backupFileInfo.Length)
                        return "Backup file size mismatch ... " + Path.GetFileName(backupFileName);
                }
            }
            if (fn != null)
                fn(100, "");
            files.Clear();
            foreach (var folder in new[] { mobileFolders.BackupDataFolder, mobileFolders.BackupDocsFolder })
            {
                files.AddRange(Directory.GetFiles(folder));
            }
            for (var i = 0; i < files.Count; i++)
            {
                if (fn != null)
                    fn(i * 100 / files.Count, Path.GetFileName(files[i]));
                var backupFileName = files[i];
                if (!backupFileName.Contains("applog.txt") && !backupFileName.Contains("DEX") && !backupFileName.Contains(".print") && !backupFileName.Contains(".gdb"))
                {
                    var fileName = mobileFolders.DataFolder + backupFileName.Substring(mobileFolders.BackupDataFolder.Length);
                    if (!File.Exists(fileName))
                        return "Data file missing ... " + Path.GetFileName(fileName);
                    var fileInfo = new FileInfo(fileName);
                    var backupFileInfo = new FileInfo(backupFileName);
                    if (fileInfo.Length != backupFileInfo.Length)
                        return "Data file size mismatch... " + Path.GetFileName(fileName);
                }
            }
            if (fn != null)
                fn(100, "");
            return "";
        }

        /// <summary>
        /// Copies the zipped upload into the archive folder as identifier + status + a timestamp to
        /// the second + "_" + GUID + ".zip". When the archive then holds more than 30 files, it
        /// deletes the one with the earliest creation time. Only one file is removed per call.
        /// </summary>
        public static void ArchiveZippedMobileUpload(MobileFolders mobileFolders, string zippedMobileUploadFileName, string mobileUploadGUID, string openClosedOrFinalized, string identifier)
        {
            var timeStamp = DateTime.Now.ToString("MMddyyHHmmss");
            var archiveFileName = string.Format("{0}{1}{2}_{3}.zip", identifier, openClosedOrFinalized, timeStamp, mobileUploadGUID);
            FileSystem.Exec(() => FileCopy(zippedMobileUploadFileName, Path.Combine(MobileDatabase.MobileFolders.ArchiveFolder, archiveFileName)));
            var oldestCreationTime = DateTime.MaxValue;
            var oldestFile = "";
            // The listing is taken after the copy, so the new archive counts toward the 30.
            var archivedFiles = Directory.GetFiles(MobileDatabase.MobileFolders.ArchiveFolder);
            if (archivedFiles.Length > 30)
            {
                foreach (var archivedFile in archivedFiles)
                {
                    var creationTime = File.GetCreationTime(archivedFile);
                    if (creationTime < oldestCreationTime)
                    {
                        oldestFile = archivedFile;
                        oldestCreationTime = creationTime;
                    }
                }
                FileSystem.Exec(() => File.Delete(oldestFile));
            }
        }

        /// <summary>
        /// Empties the backup data and docs folders, then copies every data and docs file into the
        /// backup, skipping names containing ".print" or ".gdb". It returns false only when no
        /// backup folder is set.
        /// </summary>
        public static bool BackupEverythingNow(MobileFolders mobileFolders, Action<int, string> fn)
        {
            var backupDataFolder = mobileFolders.BackupDataFolder;
            if (string.IsNullOrEmpty(backupDataFolder))
                return false;
            SetFolders(mobileFolders.DataFolder, backupDataFolder);
            var files = new List<string>();
            foreach (var folder in new[] { mobileFolders.DataFolder, mobileFolders.DocsFolder })
            {
                files.AddRange(Directory.GetFiles(folder));
            }
            DeleteAllFilesInFolders(backupDataFolder, mobileFolders.BackupDocsFolder);
            for (var i = 0; i < files.Count; i++)
            {
                if (fn != null)
                    fn(i * 100 / files.Count, Path.GetFileName(files[i]));
                var fileName = files[i];
                // Docs files are mapped by cutting the DataFolder length off their path, the same
                // way as data files.
                var backupFileName = backupDataFolder + fileName.Substring(mobileFolders.DataFolder.Length);
                if (!backupFileName.Contains(".print") && !backupFileName.Contains(".gdb"))
                {
                    FileSystem.Exec(() => FileCopy(fileName, backupFileName));
                }
            }
            if (fn != null)
                fn(100, "");
            return true;
        }

        /// <summary>
        /// Copies in 1 KB chunks until Read returns 0. The destination is opened with
        /// FileMode.Create, which truncates an existing file, and this happens before the source is
        /// opened.
        /// </summary>
        public static void FileCopy(string fromPath, string toPath)
        {
            var buffer = new byte[1024];
            using (var toStream = new FileStream(toPath, FileMode.Create))
            {
                using (var fromStream = new FileStream(fromPath, FileMode.Open))
                {
                    var bytesRead = fromStream.Read(buffer, 0, buffer.Length);
                    while (bytesRead != 0)
                    {
                        toStream.Write(buffer, 0, bytesRead);
                        bytesRead = fromStream.Read(buffer, 0, buffer.Length);
                    }
                }
            }
        }

        /// <summary>
        /// Reverses BackupEverythingNow. It clears the data and docs folders, then copies every
        /// backup file back with no exclusions, to DataFolder plus the part of its path after
        /// BackupDataFolder's length.
        /// </summary>
        public static bool RestoreEverythingNow(MobileFolders mobileFolders, Action<int, string> fn)
        {
            if (string.IsNullOrEmpty(mobileFolders.BackupDataFolder))
                return false;
            var backupFiles = new List<string>();
            SetFolders(mobileFolders.DataFolder, mobileFolders.BackupDataFolder);
            foreach (var folder in new[] { mobileFolders.BackupDataFolder, mobileFolders.BackupDocsFolder })
            {
                backupFiles.AddRange(Directory.GetFiles(folder));
            }
            DeleteAllFilesInFolders(mobileFolders.DataFolder, mobileFolders.DocsFolder);
            for (var i = 0; i < backupFiles.Count; i++)
            {
                if (fn != null)
                    fn(i * 100 / backupFiles.Count, Path.GetFileName(backupFiles[i]));
                var backupFileName = backupFiles[i];
                var fileName = mobileFolders.DataFolder + backupFileName.Substring(mobileFolders.BackupDataFolder.Length);
                FileSystem.Exec(() => FileCopy(backupFileName, fileName));
            }
            if (fn != null)
                fn(100, "");
            return true;
        }

        /// <summary>
        /// Each path is copied to a local so that each lambda captures its own file, and each
        /// delete goes through FileSystem.Exec.
        /// </summary>
        public static void DeleteFiles(params string[] FileNames)
        {
            foreach (var fileName in FileNames)
            {
                var fileToDelete = fileName;
                FileSystem.Exec(() => File.Delete(fileToDelete));
            }
        }

        /// <summary>
        /// Finds the highest number after TempFilePrefix among files in the folder and returns the
        /// next one with a ".tmp" extension. For example, prefix1 and prefix7 give prefix8, and an
        /// empty folder gives prefix1. Suffixes that do not parse as integers are skipped by the
        /// empty catch.
        /// </summary>
        public static string GetTempFileName(string tempFolder)
        {
            var highestNumber = 0;
            foreach (var file in Directory.GetFiles(tempFolder))
            {
                var name = Path.GetFileNameWithoutExtension(file);
                if (name.StartsWith(TempFilePrefix))
                {
                    try
                    {
                        var number = int.Parse(name.Substring(TempFilePrefix.Length), CultureInfo.InvariantCulture);
                        if (number > highestNumber)
                            highestNumber = number;
                    }
                    catch
                    {
                    }
                }
            }
            highestNumber++;
            return Path.Combine(tempFolder, TempFilePrefix + highestNumber.ToString(CultureInfo.InvariantCulture) + ".tmp");
        }

        /// <summary>
        /// Sums the sizes of every file in the docs and photos folders, plus the one data-folder
        /// file whose name matches MobileDownloadFileName. The long total is cast to int on return.
        /// </summary>
        public static int GetBytesInDownloadedFiles(MobileFolders mobileFolders)
        {
            long totalBytes = 0;
            foreach (var folder in new[] { mobileFolders.DocsFolder, mobileFolders.PhotosFolder })
            {
                foreach (var file in new DirectoryInfo(folder).GetFiles())
                {
                    totalBytes += file.Length;
                }
            }
            foreach (var file in new DirectoryInfo(mobileFolders.DataFolder).GetFiles())
            {
                if (file.Name == Path.GetFileName(mobileFolders.MobileDownloadFileName))
                    totalBytes += file.Length;
            }
            return (int)totalBytes;
        }

        /// <summary>
        /// Totals the promo items across all promo section records in the download.
        /// </summary>
        public int GetNumberOfDiscounts()
        {
            int numberOfDiscounts = 0;
            foreach (Download.PromoSectionRecord rec in MobileDownload.AllPromoSectionRecords)
            {
                numberOfDiscounts += rec.PromoItems.Count();
            }
            return numberOfDiscounts;
        }
    }
}
