/*
 * Runs one of three sync operations against a web server on a separate thread, reporting progress
 * and completion through two events. A public entry point stores the clock-setting callback (and,
 * for a full sync, an employee id), then Invoke starts a thread whose body calls DoWork. DoWork
 * opens a session, sets the clock from the server, and runs that operation's steps: uploading
 * closed mobile uploads, downloading sellable inventory, photos, documents, a program version,
 * goals and a new database. Each step reports a local percentage scaled into its share of the
 * overall bar by ProgressBarBaseline, which DoWork advances between steps. Cancellation is a
 * locked flag that steps poll, throwing to unwind to ThreadBody.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using sollevik;

namespace MobileDatabase
{
    /// <summary>
    /// Operation state (Operation, EmpNid, SetHandheldClock, baseline, session) lives in fields and
    /// is overwritten by each new call, so one instance carries one operation at a time.
    /// </summary>
    public class MobileSync
    {

        /// <summary>
        /// Not readonly: GetNewDatabase clears it before reloading, and it may be null when no
        /// cache has been loaded yet.
        /// </summary>
        private MobileCache _mobileCache;
        /// <summary>
        /// Supplies the web site, port and https flag used to build every URL, and must name a site
        /// or DoWork throws.
        /// </summary>
        private readonly Config _config;
        /// <summary>
        /// When an upload response's first '~'-separated token equals this and more tokens follow,
        /// the remaining tokens form the upload result.
        /// </summary>
        public const string ProcessedString = "processed";
        /// <summary>
        /// Called after a downloaded database replaces the current one; anything it throws is
        /// logged to the crash dump and rethrown as a readable ApplicationException.
        /// </summary>
        private readonly Action _loadNewCompressedDatabase;
        private readonly MobileFolders _mobileFolders;
        /// <summary>
        /// Set true only after a new database has been installed and backed up; nothing in this
        /// class resets it.
        /// </summary>
        public bool GetNewDatabaseCompleted { get; set; }
        /// <summary>
        /// Read and written under _ThreadLockObject by the cancellation helpers; Invoke clears it
        /// before each new thread starts.
        /// </summary>
        private bool _ThreadIsCancelled;
        private object _ThreadLockObject = new object();

        #region Operation Enum
        enum eOperation
        {
            UploadOnly,
            FullSync,
            RefreshInventory,
        }
        #endregion
        /// <summary>
        /// Only stores dependencies; no thread or server contact starts until an operation method
        /// is called.
        /// </summary>
        public MobileSync(MobileCache mobileCache, Config config, MobileFolders mobileFolders, Action loadNewCompressedDatabase)
        {
            _mobileCache = mobileCache;
            _config = config;
            _loadNewCompressedDatabase = loadNewCompressedDatabase;
            _mobileFolders = mobileFolders;
        }
        /// <summary>
        /// Replaced by every Invoke; the previous thread object is not joined.
        /// </summary>
        private Thread _thread;

        #region Notify Progress Bars on main form
        /// <summary>
        /// PctDone is the overall bar position, already offset by ProgressBarBaseline.
        /// </summary>
        public class NotificationEventArgs : EventArgs
        {
            public int PctDone { get; set; }
            public string Message { get; set; }
        }
        /// <summary>
        /// Raised with no null check, so a subscriber must be attached before an operation starts;
        /// it fires on the worker thread during an operation.
        /// </summary>
        public event EventHandler<NotificationEventArgs> NotificationHandler;
        /// <summary>
        /// Maps a step-local percentage onto the overall bar as baseline + pct * TotalPct / 100,
        /// truncated to int. Example: during a full sync the baseline is 25 when GetItemPhotos(10)
        /// reports 20, giving 25 + 20*10/100 = 27.
        /// </summary>
        private void UpdateProgressBars(double ProgressPercentage, int TotalPct, string thisMsg)
        {
            // Only values above 100 are clamped; the baseline is added afterwards, so the result
            // can exceed 100.
            if (ProgressPercentage > 100) ProgressPercentage = 100;
            NotificationHandler(this, new NotificationEventArgs()
            {
                Message = thisMsg,
                PctDone = ProgressBarBaseline + (int)(ProgressPercentage * TotalPct / 100),
            });
        }
        #endregion

        #region Runner complete
        /// <summary>
        /// Lets the subscriber tell success (Exception null), failure, and cancellation apart, and
        /// carries the timings and any upgrade version found.
        /// </summary>
        public class CompletionEventArgs : EventArgs
        {
            public bool ThreadIsCancelled { get; set; }
            public Exception Exception { get; set; }
            public string UploadResult { get; set; }
            public string ProgramUpgradeToVersion { get; set; }
            public int? RefreshInventoryTimeInSeconds { get; set; }
            public int? UploadOnlyTimeInSeconds { get; set; }
            public int? FullSyncTimeInSeconds { get; set; }
        }
        /// <summary>
        /// Raised at the end of ThreadBody on the worker thread, and, like NotificationHandler,
        /// without a null check.
        /// </summary>
        public event EventHandler<CompletionEventArgs> RunWorkerCompletedHandler;
        /// <summary>
        /// Zeroed by DoWork and increased by each finished step's share, so later steps draw on top
        /// of earlier ones.
        /// </summary>
        private int ProgressBarBaseline;
        /// <summary>
        /// Set by Invoke; UploadMobileUploads also reads it to choose the archive prefix.
        /// </summary>
        private eOperation Operation;
        /// <summary>
        /// Called by GetServerTime only when the device clock is more than 10 seconds off the
        /// server.
        /// </summary>
        private Action<DateTime> SetHandheldClock;
        /// <summary>
        /// Assigned on every FullSync and read only by AskServerForNewDatabase, where null selects
        /// the non-EmpNid server methods.
        /// </summary>
        private int? EmpNid;

        #endregion


        /// <summary>
        /// These three timings keep their values across operations, and all three are copied into
        /// every completion event.
        /// </summary>
        public int? RefreshInventoryTimeInSeconds { get; private set; }
        public int? UploadOnlyTimeInSeconds { get; private set; }
        public int? FullSyncTimeInSeconds { get; private set; }

        /// <summary>
        /// Assigned only when the server returns a non-empty version; nothing here clears it
        /// between operations.
        /// </summary>
        public string ProgramUpgradeToVersion { get; set; }

        #region Upload/Sync operations
        /// <summary>
        /// Upload only
        /// </summary>
        public void UploadOnly(Action<DateTime> SetHandheldClock)
        {
            // Returns at once; the upload runs on the thread Invoke starts.
            this.SetHandheldClock = SetHandheldClock;
            Invoke(eOperation.UploadOnly);
        }

        /// <summary>
        /// Full sync
        /// </summary>
        public void FullSync(Action<DateTime> SetHandheldClock, int? empNid)
        {
            // EmpNid must be stored before Invoke, because the worker thread reads it while
            // choosing the database request.
            EmpNid = empNid;
            this.SetHandheldClock = SetHandheldClock;
            Invoke(eOperation.FullSync);
        }

        public void RefreshInventory(Action<DateTime> SetHandheldClock)
        {
            // RefreshInventory retries pending uploads without closing new ones, then fetches
            // inventory only if all uploads finalized.
            this.SetHandheldClock = SetHandheldClock;
            Invoke(eOperation.RefreshInventory);
        }
        
        private void Invoke(eOperation Operation)
        {
            // Operation is stored before the thread starts so ThreadBody reads the right value.
            this.Operation = Operation;
            // Clearing the flag here keeps a cancel from an earlier run from stopping this one at
            // its first check.
            _ThreadIsCancelled = false;
            // A new Thread defaults to a foreground thread, so the process stays alive until the
            // operation ends.
            _thread = new Thread(ThreadBody);
            _thread.Start();
        }
        /// <summary>
        /// Every outcome, including the "Cancelled" ApplicationException, ends in exactly one of
        /// the two branches below, which differ only in Exception and UploadResult.
        /// </summary>
        private void ThreadBody()
        {
            try
            {
                // UploadResult is null when no upload was sent, otherwise the last record's server
                // result.
                var UploadResult = DoWork(Operation);
                RunWorkerCompletedHandler(this, new CompletionEventArgs
                {
                    ThreadIsCancelled = ThreadWasCancelled(),
                    Exception = null,
                    UploadResult = UploadResult,
                    ProgramUpgradeToVersion = ProgramUpgradeToVersion,
                    FullSyncTimeInSeconds = FullSyncTimeInSeconds,
                    UploadOnlyTimeInSeconds = UploadOnlyTimeInSeconds,
                    RefreshInventoryTimeInSeconds = RefreshInventoryTimeInSeconds,
                });
            }
            catch (Exception ex)
            {
                // ThreadIsCancelled is read from the flag, so a subscriber can tell a cancel from
                // a real failure even though both arrive as an exception.
                RunWorkerCompletedHandler(this, new CompletionEventArgs
                {
                    ThreadIsCancelled = ThreadWasCancelled(),
                    Exception = ex,
                    UploadResult = null,
                    ProgramUpgradeToVersion = ProgramUpgradeToVersion,
                    FullSyncTimeInSeconds = FullSyncTimeInSeconds,
                    UploadOnlyTimeInSeconds = UploadOnlyTimeInSeconds,
                    RefreshInventoryTimeInSeconds = RefreshInventoryTimeInSeconds,
                });
            }
        }
        #endregion

        #region Thread Cancellation
        /// <summary>
        /// Only sets the flag; work stops at the next CheckForThreadCancellation, which runs at
        /// step starts and per 4 KB chunk during transfers.
        /// </summary>
        public void CancelThread()
        {
            lock (_ThreadLockObject)
            {
                _ThreadIsCancelled = true;
            }
        }
        /// <summary>
        /// Throwing unwinds through the finally blocks, so temp files are still deleted and Logout
        /// still runs after a cancel.
        /// </summary>
        private void CheckForThreadCancellation()
        {
            lock (_ThreadLockObject)
            { if (_ThreadIsCancelled) throw new ApplicationException("Cancelled"); }
        }
        public void CheckForUnAcknowledgedThreadCancellation()
        {
        }
        /// <summary>
        /// Locked read, so ThreadBody sees a flag set by CancelThread on another thread.
        /// </summary>
        private bool ThreadWasCancelled()
        {
            lock (_ThreadLockObject)
            { return _ThreadIsCancelled; }
        }

        #endregion




        public enum UploadFileType {
            MobileUpload,
            DEXLog,
            MobileEvents,
            CloudBackup,
        }

        /// <summary>
        /// Uploads all the Mobile Uploads not yet sent to the server
        /// 1) Looks at the upload folder and figures out what to send
        /// 2) Calls UploadBinaryFile() which returns an empty string if all is well, or after it processes
        /// </summary>
        private string UploadMobileUploads(int TotalPct, bool createNewlyClosedUploads)
        {
            // Holds the latest "CONTACT OFFICE" error; it is thrown only after every record has
            // been tried.
            Exception Ex = null;
            var all = new List<ThingToUpload>();
            if (_mobileCache != null) //Upload-Only called in Full Sync might not have mobile cache loaded
            {
                // True for UploadOnly and FullSync, which first save open and newly closed
                // uploads; RefreshInventory passes false and only resends uploads already closed.
                if (createNewlyClosedUploads)
                {
                    var Uploadable = new UploadabilityInfo(_mobileCache, false, false);
                    Uploadable.SaveOpenAndNewlyClosedMobileUploads();
                }

                // Reloading after the save makes AllMobileUploads reflect any uploads just closed.
                _mobileCache.LoadMobileUploads();
                foreach (var mo in _mobileCache.AllMobileUploads)
                {
                    // Only Closed uploads are sent; Open and Finalized ones are skipped.
                    if (mo.UploadStatus == eMobileUploadStatus.Closed)
                    {
                        all.Add(new ThingToUpload { MobileUpload = mo });
                    }
                }
            }
            // Returns null, not "", so the caller can tell "nothing to send" from a plain OK.
            if (all.Count == 0) // may have just been some errored files
            {
                UpdateProgressBars(100, TotalPct, "");
                return null;
            }
            #region
            var PctSpec= 80.0 / (double)(all.Count * 4);
            double pctTotal = 0.0;

            // Rises twice per record, and PctDone/all.Count is passed as the step percentage; with
            // 2 records the values are 0.5, 1, 1.5 and 2.
            double PctDone = 0.0;
            // Overwritten by each record, so only the last record's result is returned.
            string result = null;
            bool AnyWorkDone = false;
            try
            {
                foreach (var record in all)
                {
                    string zippedMobileUploadFileName = null;
                    string downloadTargetLocalFile = null;
                    try
                    {
                        // Checked before each record, so a cancel stops the loop between uploads
                        // as well as mid-transfer.
                        CheckForThreadCancellation();
                        // The same temp name is reused for every record and deleted in the finally
                        // below.
                        zippedMobileUploadFileName = Path.Combine(_mobileFolders.TempFolder, "upload.zip");
                        MobileZip.ZipFileContentsToZipStreamFile(record.PrimaryMobileUploadFileName, zippedMobileUploadFileName);

                        // File is zipped, now archive it before sending
                        var Prefix = (Operation == eOperation.UploadOnly) ? "U" : "F" ;
                        // Archiving before sending leaves a local copy of the zip even when the
                        // upload then fails.
                        MobileCache.ArchiveZippedMobileUpload(_mobileFolders, zippedMobileUploadFileName, record.MobileUploadGUID, "C", Prefix);
                        UpdateProgressBars(PctDone / (double)all.Count, TotalPct, "Archived upload");

                        // zipped upload file has been archived, now ready to upload


                        var s = Path.GetFileNameWithoutExtension(record.PrimaryMobileUploadFileName);
                        try
                        {
                            // Returns "" on a plain OK, the text after "processed~" when the
                            // server already processed it, and throws otherwise.
                            result = UploadBinaryFile(zippedMobileUploadFileName, record.MobileUploadGUID);
                            // Any failure in the DEX upload is swallowed inside that method and
                            // cannot fail this record.
                            UploadDexAudit(record.MobileUploadGUID);
                            pctTotal += PctSpec;
                            UpdateProgressBars(++PctDone / (double)all.Count, TotalPct, "");
                            // Only a plain OK needs a separate processing call; a "processed"
                            // reply already carries the result.
                            if (string.IsNullOrEmpty(result))
                            {
                                result = ProcessUploadedBinaryFile(record.MobileUploadGUID);
                            }
                        }
                        catch (Exception err)
                        {
                            // "CONTACT OFFICE" errors are recorded and the record is still
                            // finalized; any other error leaves the record unfinalized and aborts
                            // the whole loop.
                            if (err.Message.Contains("CONTACT OFFICE"))
                            {
                                Ex = err;
                            }
                            else
                            {
                                throw;
                            }
                        }
                        if (record.MobileUpload != null)
                        {
                            // Runs after a successful send or a recorded "CONTACT OFFICE" error,
                            // never after a rethrown one.
                            _mobileCache.FinalizeMobileUpload(record.MobileUpload);
                        }
                        AnyWorkDone = true;
                    }
                    finally
                    {
                        // Runs whether or not the send succeeded, so the reused temp zip never
                        // carries over to the next record.
                        if (zippedMobileUploadFileName != null) FileSystem.Exec(() => System.IO.File.Delete(zippedMobileUploadFileName));
                        if (downloadTargetLocalFile != null) FileSystem.Exec(() => System.IO.File.Delete(downloadTargetLocalFile));
                    }
                    pctTotal += PctSpec;
                    UpdateProgressBars(++PctDone / (double)all.Count, TotalPct, "");
                }
            }
            finally
            {
                // Reloaded even when the loop throws, so the cache shows which uploads were
                // finalized; DoWork's RefreshInventory branch inspects AllMobileUploads right
                // after.
                _mobileCache.LoadMobileUploads();
            }
            if (Ex != null)
            {
                UpdateProgressBars(100.0, TotalPct, "");
                // The error text is set on the cache before throwing so the failure is visible
                // there too.
                _mobileCache.ErrorMessage = "UPLOAD DID NOT POST";
                throw Ex;
            }
            if (AnyWorkDone)
            {
                UpdateProgressBars(100.0, TotalPct, "ALL UPLOADS POSTED");
                return result;
            }
            else
            {
                UpdateProgressBars(100.0, TotalPct, "NOTHING TO POST");
                return "";
            }
            #endregion
        }

        /// <summary>
        /// Sends the "DEX Log {GUID}.txt" file for an upload, if one exists, flagged with DEX=1,
        /// and deletes it only after the upload returns. The catch swallows every error, so a
        /// failure never affects the main upload and leaves the log in place.
        /// </summary>
        private void UploadDexAudit(string GUID)
        {
            try
            {
                var path = Path.Combine(_mobileFolders.DataFolder, string.Format("DEX Log {0}.txt", GUID));
                if (File.Exists(path))
                {
                    var ZippedDexFileName = Path.Combine(_mobileFolders.TempFolder, path + ".zip");
                    MobileZip.ZipFileContentsToZipStreamFile(path, ZippedDexFileName);
                    UploadBinaryFile(ZippedDexFileName, GUID, true);
                    File.Delete(path);
                    File.Delete(ZippedDexFileName);
                }
            }
            catch { }
        }

        private void GetSellableInventory()
        {
            // Example: warehouses 4 and 9 produce "&whseNidList=4,9"; an empty list produces
            // "&whseNidList=" with nothing after it.
            var whseNids = _mobileCache.MobileDownload.GetWhseNidsNeedingSellableInventoryData();
            var whseNidList = whseNids.Select(x => x.ToString()).ToArray();
            var connStrParamAsStr = GetLoginConnectionString() + "&whseNidList=" + String.Join(",", whseNidList);
            // h3's answer is handed straight to UpdateSellableInventory as a file.
            var tmpFile = h3("GetSellableInventory", connStrParamAsStr);
            _mobileCache.UpdateSellableInventory(tmpFile);
        }

        /// <summary>
        /// photos.dat starts with an Int32 record count and an 8-byte row version, followed by
        /// records of Int32 ItemNid, Int32 size and size bytes. rowversion.dat holds the same 8
        /// bytes, which are sent to the server as the version the device already has.
        /// </summary>
        private void GetItemPhotos(int TotalPct)
        {
            UpdateProgressBars(20, TotalPct, "Checking for new photos");
            CheckForThreadCancellation();
            // Stays as eight zero bytes when rowversion.dat does not exist.
            var CurrentRowVersion = new Byte[8];
            var RowVersionFile = Path.Combine(_mobileFolders.PhotosFolder, "rowversion.dat");
            if (File.Exists(RowVersionFile))
            {
                using (var fs = File.OpenRead(RowVersionFile))
                {
                    fs.Read(CurrentRowVersion, 0, 8);
                }
            }
            // A non-empty answer is a server location to download from; empty means there is
            // nothing new.
            var downloadedItemPhotos = RequestItemPhotos(CurrentRowVersion);
            CheckForThreadCancellation();
            if(!string.IsNullOrEmpty(downloadedItemPhotos))
            {
                UpdateProgressBars(0, TotalPct, "Loading photos");
                var DownloadedItemPhotos = Path.Combine(_mobileFolders.PhotosFolder, "photos.dat");
                // With no photos.dat yet, the download becomes the whole file and only its row
                // version is copied out; otherwise it is a delta merged into the existing file.
                if (!File.Exists(DownloadedItemPhotos))
                {
                    DownloadServerProcessResult(downloadedItemPhotos, DownloadedItemPhotos);
                    if (File.Exists(DownloadedItemPhotos))
                    {
                        using (var fs = new FileStream(DownloadedItemPhotos, FileMode.Open, FileAccess.Read))
                        {
                            using (var br = new BinaryReader(fs))
                            {
                                // Skips the count so the next 8 bytes read are the row version.
                                br.ReadInt32(); // number of photos not important
                                var RowVersion = br.ReadBytes(8);
                                var fileName = Path.Combine(_mobileFolders.PhotosFolder, "rowversion.dat");
                                using (var bw = new BinaryWriter(File.Open(fileName, FileMode.Create, FileAccess.Write)))
                                {
                                    bw.Write(RowVersion);

                                }
                            }
                        }
                    }
                }
                else
                {
                    var TempFile = Path.Combine(_mobileFolders.TempFolder, "newphotos.dat");
                    DownloadServerProcessResult(downloadedItemPhotos, TempFile);
                    UpdatePhotosOnFile(TempFile, DownloadedItemPhotos);
                    // The delta file is deleted only after the merge returns; a merge error leaves
                    // it in TempFolder until DoWork clears the folder next time.
                    FileSystem.Exec(() => System.IO.File.Delete(TempFile));
                }
            }
            UpdateProgressBars(100, TotalPct, "");

        }

        /// <summary>
        /// Appends the delta's records to the end of ItemPhotoFile, then rewrites the 12-byte
        /// header in place. Example: a file holding 120 photos plus a delta of 5 ends with count
        /// 125 and the delta's row version. Records for an ItemNid already present are appended
        /// again, not replaced. Returns without change if either file is missing.
        /// </summary>
        private void UpdatePhotosOnFile(string TempFile, string ItemPhotoFile)
        {
            if (!File.Exists(ItemPhotoFile) || !File.Exists(TempFile)) return;

            var numberofNewphotos = 0;
            using (var fs = new FileStream(ItemPhotoFile, FileMode.Open, FileAccess.Read))
            {
                using (var br = new BinaryReader(fs))
                {
                    // Despite its name, this is the count already in ItemPhotoFile's header.
                    numberofNewphotos = br.ReadInt32();
                }
            }
            var numberofupdatedPhotos = 0;
            var RowVersion = new byte[8];
            using (var XferFS = new FileStream(TempFile, FileMode.Open, FileAccess.Read))
            {
                using (var appendFS = new FileStream(ItemPhotoFile, FileMode.Append, FileAccess.Write))
                {
                    using (var brX = new BinaryReader(XferFS))
                    {
                       
                        numberofupdatedPhotos = brX.ReadInt32();
                        // Read before the records so the loop below starts at the first record.
                        RowVersion = brX.ReadBytes(8);
                       
                        using (var bwA = new BinaryWriter(appendFS, System.Text.Encoding.UTF8))
                        {
                            for (int i = 0; i < numberofupdatedPhotos; ++i)
                            {
                                int ItemNid = brX.ReadInt32();
                                int size = brX.ReadInt32();
                                bwA.Write(ItemNid);
                                bwA.Write(size);
                                bwA.Write(brX.ReadBytes(size));
                            }
						}
                    }
                }
            }
            // FileMode.Open does not truncate, so writing the Int32 and 8 bytes overwrites only
            // the header and leaves the records intact.
            using (var fs =  new FileStream(ItemPhotoFile, FileMode.Open, FileAccess.Write))
            {
                using (var bw = new BinaryWriter(fs, System.Text.Encoding.UTF8))
                {
                    bw.Write(numberofupdatedPhotos + numberofNewphotos);
                    bw.Write(RowVersion);
                }
            }
            var RowVersionFile = Path.Combine(_mobileFolders.PhotosFolder, "rowversion.dat");

            // Updated last so the next RequestItemPhotos sends the version now on file.
            using (var bw = new BinaryWriter(File.Open(RowVersionFile, FileMode.Create, FileAccess.Write)))
            {
                bw.Write(RowVersion);
            }
        }

        private void GetMobileDocuments(int TotalPct)
        {
            UpdateProgressBars(10, TotalPct, "Checking for documents");
            var downloadedMobileDocuments = RequestMobileDocuments();
            if (!string.IsNullOrEmpty(downloadedMobileDocuments))
            {
                var DocsTempFile = Path.Combine(_mobileFolders.TempFolder, "docs.dat");
                // The stale temp file is removed first so the File.Exists check below reflects
                // only this download.
                FileSystem.Exec(() => System.IO.File.Delete(DocsTempFile));
                DownloadServerProcessResult(downloadedMobileDocuments, DocsTempFile);
                if(File.Exists(DocsTempFile))
                {
                    try
                    {
                        ProcessNewMobileDocuments(DocsTempFile, TotalPct);
                    }
                    finally
                    {
                        // Deleted even when processing throws.
                        FileSystem.Exec(() => System.IO.File.Delete(DocsTempFile));
                    }
                }
            }
                
        
            UpdateProgressBars(100, TotalPct, "");
        }
        /// <summary>
        /// Only records a version the server offers; installing it is left to the completion
        /// handler via ProgramUpgradeToVersion.
        /// </summary>
        private void GetNewProgramVersion(int TotalPct)
        {
            CheckForThreadCancellation();
            UpdateProgressBars(40, TotalPct, "Checking for upgrade");
            var newProgramVersion = RequestProgramUpdate();
            if(!string.IsNullOrEmpty(newProgramVersion))
            {
                ProgramUpgradeToVersion = newProgramVersion;
            }
            UpdateProgressBars(100, TotalPct, "");
        }
        private void GetNewDatabase(int TotalPct)
        {
            CheckForThreadCancellation();
            UpdateProgressBars(30.0, TotalPct, "Downloading new DB");


            // When this answer is exactly "downloaded", no GET is issued, and installation goes
            // ahead only if the temp file below already exists.
            var downloadedMobileDownload = AskServerForNewDatabase();
            // NOW, if the server has a new download for this login name
            //   The result includes the dir\filename on the server where it can be downloaded
            //   And, the calls below will download it into this local box

            CheckForThreadCancellation();

            // TempFolder was emptied at the start of DoWork, so an existing file here can only
            // come from this run.
            var DownloadTempFileName = Path.Combine(_mobileFolders.TempFolder, Path.GetFileName(_mobileFolders.MobileDownloadFileName));
            try
            {

                if (downloadedMobileDownload != "downloaded") DownloadServerProcessResult(downloadedMobileDownload, DownloadTempFileName);
                if (System.IO.File.Exists(DownloadTempFileName))
                {

                    UpdateProgressBars(50.0, TotalPct, "Installing new DB");

                    // _mobileCache is set to null before the loader runs so no reference to the
                    // replaced data remains here.
                    MobileCache.ReplaceDatabaseWithThis(_mobileFolders, DownloadTempFileName);
                    try
                    {
                        _mobileCache = null;
                        _loadNewCompressedDatabase();
                    }
                    catch (Exception ex)
                    {
                        AppendCrashDump(ex);

                        // The crash dump gets the full exception chain; the caller sees a short
                        // message plus the base exception.
                        throw new ApplicationException("DOWNLOADED DATA COULD NOT BE READ.\r\n\r\n" + ex.Message, ex.GetBaseException());
                    }
                    // Backup progress is squeezed into 50–51% of this step: pctDone 80 becomes
                    // 50.8.
                    MobileCache.BackupEverythingNow(_mobileFolders, (pctDone, fileName) => { UpdateProgressBars(50.0 + pctDone / 100.0, TotalPct, ""); });

                    GetNewDatabaseCompleted = true;
                    UpdateProgressBars(100.0, TotalPct, "FULL SYNC COMPLETED OK");
                }
            }
            finally
            {
                // The temp copy is deleted whether installation succeeded, failed or was
                // cancelled.
                FileSystem.Exec(() => System.IO.File.Delete(DownloadTempFileName));
            }

            UpdateProgressBars(100.0, TotalPct, "");
        }

        /// <summary>
        /// Appends a timestamped header, the exception, each inner exception in turn, and the
        /// innermost one again followed by a separator line.
        /// </summary>
        private void AppendCrashDump(Exception ex)
        {
            using (System.IO.TextWriter tw = System.IO.File.AppendText(_mobileFolders.CrashDumpFileName))
            {
                tw.WriteLine("CRASH AT " + System.DateTime.Now + "  [RECORDED AT FULL-SYNC]");
                tw.WriteLine(ex + "\r\n");

                while (ex.InnerException != null)
                {
                    tw.WriteLine("INNER EXCEPTION");
                    ex = ex.InnerException;
                    tw.WriteLine(ex);
                }

                tw.WriteLine(ex + "\r\n-----------------------------------------------------------------\r\n");
            }
        }

        /// <summary>
        /// Invokes the specified mobile database operation
        /// </summary>
        /// <param name="Operation">a valid mobile database operation</param>
        /// <returns>empty string means success</returns>
        private string DoWork(eOperation Operation)
        {
            string UploadResult = null;
            // StartTime is the base for all three timing properties.
            StartTime = DateTime.Now;
            if (string.IsNullOrEmpty(_config.MobileWebSite)) throw new MessageException("Set the web site address first");
            // Emptied first so files left by a failed earlier run cannot be mistaken for this
            // run's downloads.
            MobileCache.DeleteAllFilesInFolders(_mobileFolders.TempFolder);
            ProgressBarBaseline = 0;
            try
            {
                // Every login string built during this operation carries this GUID; it is cleared
                // again in the finally.
                SessionGuid = Guid.NewGuid().ToString();

                switch (Operation)
                {
                    case eOperation.RefreshInventory:
                        {
                            // RefreshInventory and UploadOnly give 20% to the clock check;
                            // FullSync gives it only 5%.
                            GetServerTime(20);
                            ProgressBarBaseline += 20;
                            // These calls pass 100 with a chosen TotalPct, which sets the bar to
                            // the baseline plus that TotalPct.
                            UpdateProgressBars(100, 40, "Retrying pending uploads");
                            UploadResult = UploadMobileUploads(80 - ProgressBarBaseline, false);
                            // Inventory is fetched only when every upload is Open or Finalized;
                            // any upload still pending skips the download.
                            if (_mobileCache.AllMobileUploads.Any(x => x.UploadStatus != eMobileUploadStatus.Open && x.UploadStatus != eMobileUploadStatus.Finalized))
                            {
                                UpdateProgressBars(100, 100, "Unable to finalize pending uploads");
                            }
                            else
                            {
                                UpdateProgressBars(100, 80, "Downloading inventory data");
                                GetSellableInventory();
                                UpdateProgressBars(100, 100, "Updated sellable inventory.");
                            }
                            RefreshInventoryTimeInSeconds = DateTime.Now.Subtract(StartTime).Seconds;
                        }
                        break;
                    case eOperation.UploadOnly:
                        {
                            GetServerTime(20);
                            ProgressBarBaseline += 20;
                            UploadResult = UploadMobileUploads(80, true);
                            // UploadOnly also refreshes sellable inventory after uploading, then
                            // makes its backup.
                            GetSellableInventory();
                            UploadOnlyTimeInSeconds = DateTime.Now.Subtract(StartTime).Seconds;
                            MobileCache.BackupAfterUploadOnly(_mobileFolders);
                        }
                        break;
                    case eOperation.FullSync:
                        {
                            GetServerTime(5);
                            ProgressBarBaseline += 5;
                            // Uploading is skipped when there is no cache or nothing to upload,
                            // but the baseline still advances by 20 so later steps keep fixed bar
                            // positions.
                            if (_mobileCache != null && _mobileCache.HasStuffToUpload)
                            {
                                UploadResult = UploadMobileUploads(20, true);
                            }
                            ProgressBarBaseline += 20;
                            GetItemPhotos(10);

                            ProgressBarBaseline += 10;
                            GetMobileDocuments(10);

                            ProgressBarBaseline += 10;
                            GetNewProgramVersion(5);

                            ProgressBarBaseline += 5;
                            GetUpdatedGoals(10);
                            
                            ProgressBarBaseline += 10;
                            GetNewDatabase(45);

                            ProgressBarBaseline += 45;
                            FullSyncTimeInSeconds = DateTime.Now.Subtract(StartTime).Seconds;
                            // Reached only if every earlier step returned without throwing.
                            if (File.Exists(_mobileFolders.SellableInventoryFileName)) FileSystem.Exec(() => System.IO.File.Delete(_mobileFolders.SellableInventoryFileName));
                            if (File.Exists(_mobileFolders.DriverPreordersFileName)) FileSystem.Exec(() => System.IO.File.Delete(_mobileFolders.DriverPreordersFileName));
                            
                        }
                        break;
                }
            }
            finally
            {
                try
                {
                    // Logout errors are swallowed so they cannot replace an operation's own
                    // exception, including a cancel.
                    Logout();
                }
                catch { }
                SessionGuid = null;
            }
            return UploadResult;
        }


        private void GetUpdatedGoals(int TotalPct)
        {
            CheckForThreadCancellation();
            // Returns without any progress message when there is no download or the handheld
            // record does not enable goals at full sync.
            if (_mobileCache == null || _mobileCache.MobileDownload == null || !_mobileCache.MobileDownload.HandheldRecord.IsGoalsPluginInstalled || !_mobileCache.MobileDownload.HandheldRecord.DownloadGoalsAtFullsync)
                return;
            UpdateProgressBars(0, TotalPct, "Checking for goals");
            // CheckForThreadCancellation is passed in so a cancel can interrupt the goals fetch
            // too.
            var goalResults = _mobileCache.GetLiveGoals(_config, CheckForThreadCancellation, _mobileCache.MobileDownload.HandheldRecord.RouteEmpNid);
            if (goalResults.FetchResult == AsyncGoalsFetchResults.Result.Downloaded)
            {
                UpdateProgressBars(100, TotalPct, "Goals ... got latest");
            }
            else if (goalResults.FetchResult == AsyncGoalsFetchResults.Result.Message)
            {
                UpdateProgressBars(100, TotalPct, String.Format("Get goals later: {0}", goalResults.Message));
            }
            else
            {
                UpdateProgressBars(100, TotalPct, String.Format("Goals not fetched: {0}", goalResults.Message));
            }
        }


        private string GetDownloadTargetLocalFileContents(string downloadTargetLocalFile)
        {
            if (!File.Exists(downloadTargetLocalFile)) return "";
            using (var ZippedStream = new FileStream(downloadTargetLocalFile, FileMode.Open))
            using (var UnzippedStream = new System.IO.Compression.DeflateStream(ZippedStream, System.IO.Compression.CompressionMode.Decompress))
            using (var sr = new StreamReader(UnzippedStream, System.Text.Encoding.UTF8))
            {

                var str = sr.ReadToEnd();
                return str;
            }
        }

        private string DownloadServerProcessResult(string processPickupLocation, string downloadTargetLocalFile)
        {
            var PathOnServer = processPickupLocation.Substring(processPickupLocation.IndexOf("eonetservice"));
            var Url = _config.https ? string.Format("https://{0}/{1}", _config.MobileWebSite, PathOnServer)
                : string.Format("http://{0}:{1}/{2}", _config.MobileWebSite, _config.MobileWebSitePortNumber, PathOnServer);
            var request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(Url);
            request.Method = "GET";

            const int sz = 4096;
            var DownloadTargetLocalFile = downloadTargetLocalFile;
            // The response is closed in the finally even when the copy is cancelled.
            var getResponse = (System.Net.HttpWebResponse)request.GetResponse();
            try
            {
                using (var ResponseStream = getResponse.GetResponseStream())
                using (var DownloadTargetStream = new FileStream(DownloadTargetLocalFile, FileMode.Create, FileAccess.Write))
                {
                    var buf = new byte[sz];
                    var actuallyRead = ResponseStream.Read(buf, 0, buf.Length);
                    while (actuallyRead > 0)
                    {
                        // Checked per 4 KB chunk, so a cancel stops a large download partway,
                        // leaving a partial file.
                        CheckForThreadCancellation();

                        DownloadTargetStream.Write(buf, 0, actuallyRead);
                        actuallyRead = ResponseStream.Read(buf, 0, buf.Length);
                    }
                }
            }
            finally
            {
                getResponse.Close();
            }

            return DownloadTargetLocalFile; // path to downloaded
        }
        private string GetLoginConnectionString()
        {
            // Uses the current SessionGuid, so it must be called while DoWork has a session open.
            return H3.GetLoginConnectionString(_config, SessionGuid);
        }
        private string ProcessUploadedBinaryFile(string Guid)
        {
            CheckForThreadCancellation();
            var connStr = string.Format("{0}&GuidUploadedFileName={1}", GetLoginConnectionString(), Guid);
            return h3("ProcessUpload", connStr);
        }
        private string RequestServerTime()
        {
            CheckForThreadCancellation();
            return h3("RequestServerTime", GetLoginConnectionString());
        }
        /// <summary>
        /// No cancellation check, so logout still runs from DoWork's finally after a cancel.
        /// </summary>
        private string Logout()
        {
            return h3("Logout", GetLoginConnectionString());
        }
        private string RequestProgramUpdate()
        {
            CheckForThreadCancellation();
            return h3("RequestMobileApplicationUpdate", GetLoginConnectionString());
        }
        private string AskServerForNewDatabase()
        {
            CheckForThreadCancellation();
            // The Version constructor throws if the returned text is not a version string.
            var testversion = new Version(h3("GetWebServiceVersion", ""));
            var useNewMethod = testversion >= new Version("15.7.8.0");
            var connectionStr = GetLoginConnectionString();
            string connStr = null, method = null;
            // A non-null EmpNid selects the ForEmpNid method variants and adds "&EmpNid=" to the
            // body.
            bool useEmpNid = EmpNid != null;
            if (useEmpNid)
            {
                connStr = string.Format("{0}&EmpNid={1}", connectionStr, EmpNid);
                method = useNewMethod ? "RequestAndDownloadDatabaseForEmpNid" : "RequestDatabaseForEmpNid";
            }
            else
            {
                connStr = connectionStr;
                method = useNewMethod ? "RequestAndDownloadDatabase" : "RequestDatabase";
            }
            try
            {
                return h3(method, connStr);
            }
            catch (System.Net.WebException ex)
            {
                bool IsDuckPunchingError = false;
                var errorMessage = string.Empty;
                // The error body is read only when EmpNid was used; only a body reporting that
                // RequestDatabaseForEmpNid is not a valid method is rewrapped, and any other
                // WebException is rethrown unchanged.
                if (useEmpNid && ex.Response != null)
                {
                    var bodyStream = ex.Response.GetResponseStream();
                    if (bodyStream != null)
                    {
                        errorMessage = new StreamReader(bodyStream).ReadToEnd();
                        if (errorMessage.Contains("System.InvalidOperationException: RequestDatabaseForEmpNid Web Service method name is not valid."))
                        {
                            IsDuckPunchingError = true;
                        }
                    }
                }
                if (IsDuckPunchingError)
                    throw new Exception("Sorry, your eonetservice must be version 11.3.24.0 or newer to use the sync as user feature.\r\n" + errorMessage, ex);
                throw;
            }
        }
        private string RequestItemPhotos(byte[] CurrentRowVersion)
        {
            CheckForThreadCancellation();
            // Each of the 8 row-version bytes is sent as its own decimal "&RowVersion=n" parameter
            // in order, so bytes 0 and 208 produce "&RowVersion=0" and "&RowVersion=208".
            var sb = new System.Text.StringBuilder();
            sb.Append(GetLoginConnectionString());
            foreach (var b in CurrentRowVersion)
            {
                int i = b;
                sb.AppendFormat("&RowVersion={0}", i.ToString(CultureInfo.InvariantCulture));
            }
            var connStrParamAsStr = sb.ToString();
            return h3("RequestItemPhotos", connStrParamAsStr);
        }

        private string RequestMobileDocuments()
        {
            CheckForThreadCancellation();
            return h3("RequestMobileDocuments", GetLoginConnectionString());
        }





        /// <summary>
        /// Passes the method name and body to H3.h3 together with this instance's config and temp
        /// folder.
        /// </summary>
        private string h3(string MethodName, string theBody)
        {
            return H3.h3(_config, MethodName, theBody, _mobileFolders.TempFolder);
        }
        /// Throws exception if some/any problems to inform user:
        /// 1) Server missing
        /// 2) Bad login ; username or password was not recognized
        /// 3) Web eonetservice version is less than app version
        public static void TestConnection(string MobileWebSite, int MobileWebSitePortNumber, string MobileUserName, string MobilePassword, bool https, string tempFolder)
        {
            // Uses the passed settings rather than a Config, with a null session GUID, so it can
            // run before any MobileSync instance exists.
            var thePingBody = H3.GetLoginConnectionString(MobileUserName, MobilePassword, null);
            H3.h3(MobileWebSite, MobileWebSitePortNumber, "Ping", thePingBody, https, tempFolder);
        }

        #region Session guid
        /// <summary>
        /// Set at the start of DoWork and read at the end of each branch to compute its timing.
        /// </summary>
        private DateTime StartTime;
        /// <summary>
        /// Non-null only while DoWork runs.
        /// </summary>
        private string SessionGuid;
        #endregion

        #region Server time
        /// <summary>
        /// Treats the server's answer as UTC ticks and compares it with the device's UTC time.
        /// Example: device UTC 15:00:30 against server 15:00:00 gives a 30 s difference, so the
        /// clock is set 30 s back. Skews of 10 s or less are left alone. It either returns true or
        /// throws.
        /// </summary>
        private bool GetServerTime(int TotalPct)
        {
            UpdateProgressBars(10, TotalPct, "Contacting web site");
            var result = RequestServerTime();
            var UtcTicks = long.Parse(result, NumberStyles.Any, CultureInfo.InvariantCulture);
            var serverTimeInUTC = new DateTime(UtcTicks);

            var startLocalTime = DateTime.Now;
            var timeDifference = startLocalTime.ToUniversalTime() - serverTimeInUTC;
            if (Math.Abs(timeDifference.TotalSeconds) > 10) // handheld time is wrong
            {
                var newHandheldTime = startLocalTime.Subtract(timeDifference);
                // A failing clock setter only shows a message; the sync continues.
                try
                {
                    SetHandheldClock(newHandheldTime);
                    UpdateProgressBars(100, TotalPct, "Reset handheld clock");
                    #region Log clock reset (note this happens once per sync, logs LOCAL time gap)
                    var fmt = "MM/dd/yyyy hh:mm:ss tt";
                    var timeShiftRecordDescription = string.Format("Forced reset of handheld time to {0} from {1} based on time from server ({2} UTC).", newHandheldTime.ToString(fmt), startLocalTime.ToString(fmt), serverTimeInUTC.ToString(fmt));
                    // Logged to the current upload's session log when one is loaded, otherwise
                    // appended to the crash dump file.
                    if (_mobileCache != null && _mobileCache.MobileUpload != null)
                    {
                        _mobileCache.MobileUpload.AddSessionLogEntry(null, null, timeShiftRecordDescription, null, null, null);
                    }
                    else
                    {
                        // store for later, this is the FIRST sync
                        try
                        {
                            using (var fs = System.IO.File.AppendText(MobileFolders.Singleton.CrashDumpFileName))
                            {
                                fs.WriteLine(timeShiftRecordDescription);
                            }
                        }
                        catch { } // nowhere to store it
                    }
                    #endregion
                }
                catch
                {
                    UpdateProgressBars(100, TotalPct, "Could not reset handheld clock");
                }
            }
            return true;
        }
        #endregion

        private string UploadBinaryFile(string localFile, string Guid)
        {
            return UploadBinaryFile(localFile, Guid, false);
        }

        /// <summary>
        /// Streams the file as a chunked POST to u3.aspx with the session and GUID in the query,
        /// checking for cancellation per 4 KB chunk. Any text from "&lt;!DOCTYPE" onward is dropped
        /// before parsing.
        /// </summary>
        private string UploadBinaryFile(string localFile, string Guid, bool SendingDEXLog)
        {
            var connectionString = string.Format("{0}&Guid={1}{2}", GetLoginConnectionString(), Guid, SendingDEXLog ? "&DEX=1" : "");
            var Url = _config.https ? string.Format("https://{0}/eonetservice/u3.aspx?{1}", _config.MobileWebSite, connectionString)
                : string.Format("http://{0}:{1}/eonetservice/u3.aspx?{2}", _config.MobileWebSite, _config.MobileWebSitePortNumber, connectionString);
            var file = new FileInfo(localFile);
            var fileLen = file.Length;

            var request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(Url);
            request.Method = "POST";
            request.SendChunked = true;
            using (var ss = request.GetRequestStream())
            using (var fs = new FileStream(localFile, FileMode.Open, FileAccess.Read))
            {
                CheckForThreadCancellation();
                fs.Seek(0, SeekOrigin.Begin);
                var buf = new byte[4096];
                var actuallyRead = fs.Read(buf, 0, buf.Length);
                while (actuallyRead > 0)
                {
                    CheckForThreadCancellation();
                    ss.Write(buf, 0, actuallyRead);
                    actuallyRead = fs.Read(buf, 0, buf.Length);
                }
            }
            //see if the upload succeeded
            var txtResponseBody = H3.GetResponseBody(request, _mobileFolders.TempFolder);
            var index = txtResponseBody.IndexOf("<!DOCTYPE", StringComparison.OrdinalIgnoreCase);
            var result_before_do_type = (index >= 0 ? txtResponseBody.Substring(0, index) : txtResponseBody).Trim();

            var FirstChunkReturned = result_before_do_type.Split(new char[] { '~' });
            // Example: "processed~a~b" returns "a~b"; "processed" alone has no second token and
            // falls through to the throw below.
            if (FirstChunkReturned[0] == ProcessedString && FirstChunkReturned.Length > 1)
            {
                return string.Join("~", FirstChunkReturned.Skip(1).ToArray());
            }
            // Any answer other than "OK" or a processed reply becomes the exception message.
            if (result_before_do_type != "OK")
            {
                throw new Exception(result_before_do_type);
            }
            return "";
        }

        /// <summary>
        /// Wraps either a MobileUpload or a plain file name; Filename wins when both are set, and
        /// the code here only sets MobileUpload.
        /// </summary>
        class ThingToUpload
        {
            public string Filename { get; set; }
            public MobileUpload MobileUpload { get; set; }
            public string PrimaryMobileUploadFileName
            {
                get
                {
                    if (Filename != null) return Filename;
                    return MobileUpload.PrimaryMobileUploadFileName;
                }
            }

            private string _MobileUploadGUID;
            /// <summary>
            /// Uses the upload's own GUID when there is one, otherwise generates one on first read
            /// and returns the same value afterwards.
            /// </summary>
            public string MobileUploadGUID
            {
                get
                {
                    if (this.MobileUpload != null) return this.MobileUpload.MobileUploadGUID;
                    if (String.IsNullOrEmpty(_MobileUploadGUID))
                    {
                        _MobileUploadGUID = System.Guid.NewGuid().ToString();
                    }
                    return _MobileUploadGUID;
                }
            }

            public eMobileUploadStatus UploadStatus
            {
                get
                {
                    if (MobileUpload != null) return MobileUpload.UploadStatus;
                    // Unknown when no MobileUpload is attached.
                    return eMobileUploadStatus.Unknown;
                }
            }

        }
        /// <summary>
        /// Empties DocsFolder, then rebuilds it from a Deflate stream holding an Int32 file count
        /// and, per file, a length-prefixed path, an Int32 length and the bytes.
        /// </summary>
        private void ProcessNewMobileDocuments(string downloadedMobileDocuments, int TotalPct)
        {
            UpdateProgressBars(10, TotalPct, "Loading documents");
            MobileCache.DeleteAllFilesInFolders(_mobileFolders.DocsFolder);

            using (var fs = new FileStream(downloadedMobileDocuments, FileMode.Open, FileAccess.Read))
            using (var uncompressor = new System.IO.Compression.DeflateStream(fs, System.IO.Compression.CompressionMode.Decompress))
            using (var br = new BinaryReader(uncompressor))
            {
                var numFiles = br.ReadInt32();
                // Runs numFiles times; a count of 0 or less writes nothing.
                while (--numFiles>=0)
                {
                    var relPath = br.ReadString();
                    var length = br.ReadInt32();
                    var data = br.ReadBytes(length);
                    // Rejected entries are skipped only after their bytes are read, which keeps
                    // the stream aligned on the next entry.
                    if (!IsPathWithinFolder(relPath)) continue;
                    var fileName = Path.Combine(_mobileFolders.DocsFolder, relPath);
                    // CreateNew throws if the file already exists, so a path repeated in one
                    // bundle fails the whole document step.
                    using (var bw = new BinaryWriter(File.Open(fileName, FileMode.CreateNew, FileAccess.Write)))
                    {
                        bw.Write(data);
                    }
                }
            }
            UpdateProgressBars(100, TotalPct, "");
        }

        /// <summary>
        /// Accepts only relative paths with no ".." segment, splitting on both separators and
        /// trimming each part. Example: "sub\file.pdf" passes, while "a/ .. /b", "C:\x" and null
        /// are rejected.
        /// </summary>
        private static bool IsPathWithinFolder(string relPath)
        {
            if (relPath == null || Path.IsPathRooted(relPath)) return false;
            foreach (var part in relPath.Split('\\', '/'))
            {
                if (part.Trim() == "..") return false;
            }
            return true;
        }
    }

}
