/*
 * Builds and holds the on-disk layout for mobile data: subfolders and named files under a data
 * root, plus an optional matching set under a backup root. The constructor derives every path once
 * by combining the roots with fixed names, and the fields stay fixed afterwards. Static members
 * locate the inbox and archive folders and list numbered upload files. GetNewMobileUploadFileName
 * scans those files to choose the next number. A static Singleton lets one instance be shared, and
 * SyncLock gives callers a common object to lock on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Linq;

namespace MobileDatabase
{
    public class MobileFolders
    {
        public readonly string DataFolder;

        public readonly string PhotosFolder;

        public readonly string DocsFolder;

        public readonly string MobileDownloadFileName;

        public readonly string LegacyMobileDownloadFileName;

        public readonly string MobileDownloadTempFileName;

        public readonly string CrashDumpFileName;

        public readonly string ConfigFileName;

        public readonly string ConfigTempFileName;

        public readonly string GoalsFileName;

        public readonly string DriverPreordersFileName;

        public readonly string ApplicationLogFileName;

        public readonly string TempFolder;

        public readonly string ReportsFolder;

        public  readonly string MachineLearningModelsFolder;
        /// <summary>
        /// Exposed for callers to lock on; no member of this class locks it.
        /// </summary>
        public readonly object SyncLock = new object();
        /// <summary>
        /// One base name serves both the models folder and its ".zip" file. Its initializer runs
        /// before the constructor body, so it is already set when the constructor uses it.
        /// </summary>
        private readonly string MachineLearningModelsFileName = "machinelearningmodels";
        public readonly string MachineLearningModelsFile;

        public readonly string DeviceLogFileName;
        

        public readonly string SellableInventoryFileName;


        public readonly string BackupDataFolder;

        public readonly string BackupPhotosFolder;

        public readonly string BackupDocsFolder;

        public readonly string BackupMobileDownloadFileName;

        public readonly string BackupConfigFileName;

        public readonly string BackupConfigTempFileName;

        public static string InboxFolder
        {
            get
            {
                // Recomputed on each access as an "Inbox" sibling of the ApplicationData folder;
                // the getter does not create it.
                string iFolder = Path.Combine(Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)), "Inbox");
                return iFolder;
            }
        }

        private static string _archiveFolder;
        public static string ArchiveFolder
        {
            get
            {
                if (_archiveFolder == null)
                {
                    // Cached after the first access, so the assembly that calls first fixes the
                    // location for the rest of the process. The ArchiveFolder read inside the
                    // create call returns the field just set, so it does not recurse.
                    _archiveFolder = Path.Combine(Path.GetDirectoryName(Assembly.GetCallingAssembly().ManifestModule.FullyQualifiedName), "solrorio_archive");
                    MobileCache.CreateDirectoryIfNeeded(ArchiveFolder);
                }
                return _archiveFolder;
            }
        }

        public MobileFolders(string NewDataFolder)
            : this(NewDataFolder, null)
        {            
        }

        /// <summary>
        /// Only builds strings and does not touch the disk. If NewDataFolder is null, Path.Combine
        /// throws.
        /// </summary>
        public MobileFolders(string NewDataFolder, string NewBackupDataFolder)
        {
            DataFolder = NewDataFolder;
            PhotosFolder = Path.Combine(NewDataFolder, "photos");
            DocsFolder = Path.Combine(NewDataFolder, "docs");
            TempFolder = Path.Combine(NewDataFolder, "temp");
            MobileDownloadFileName = Path.Combine(NewDataFolder, "download.dat");
            LegacyMobileDownloadFileName = Path.Combine(NewDataFolder, "download.txt");
            MobileDownloadTempFileName = Path.Combine(NewDataFolder, "download.temp.dat");
            CrashDumpFileName = Path.Combine(NewDataFolder, "crash.txt");
            ConfigFileName = Path.Combine(NewDataFolder, "config.txt");
            ConfigTempFileName = Path.Combine(NewDataFolder, "config.tmp");
            GoalsFileName = Path.Combine(NewDataFolder, "goals.gdb");
            DriverPreordersFileName = Path.Combine(NewDataFolder, "driverPreorders.dat");
            ApplicationLogFileName = Path.Combine(NewDataFolder, "applog.txt");
            ReportsFolder = Path.Combine(NewDataFolder, "reports");


            MachineLearningModelsFolder = Path.Combine(NewDataFolder, MachineLearningModelsFileName);
            MachineLearningModelsFile = Path.Combine(NewDataFolder, MachineLearningModelsFileName + ".zip");
            


            DeviceLogFileName = Path.Combine(NewDataFolder, "DeviceLog.txt");
            SellableInventoryFileName = Path.Combine(DataFolder, "SellableInventory.txt");


            // With a null or empty backup root, every Backup* field is null, so callers must check
            // BackupDataFolder before using any of them.
            if (!string.IsNullOrEmpty(NewBackupDataFolder))
            {
                BackupDataFolder = NewBackupDataFolder;
                BackupPhotosFolder = Path.Combine(NewBackupDataFolder, "photos");
                BackupDocsFolder = Path.Combine(NewBackupDataFolder, "docs");
                BackupMobileDownloadFileName = Path.Combine(NewBackupDataFolder, "download.dat");
                BackupConfigFileName = Path.Combine(NewBackupDataFolder, "config.txt");
                BackupConfigTempFileName = Path.Combine(NewBackupDataFolder, "config.tmp");
            }
            else
            {
                BackupDataFolder = null;
                BackupPhotosFolder = null;
                BackupDocsFolder = null;
                BackupMobileDownloadFileName = null;
                BackupConfigFileName = null;
                BackupConfigTempFileName = null;
            }
        }

        public string[] GetMobileUploadFileNames()
        {
            return GetMobileUploadFileNames(DataFolder);
        }

        public static string[] GetMobileUploadFileNames(string Folder)
        {
            List<string> iFileNames = new List<string>();
            // Returns full paths. The Where filter keeps only names that end exactly in ".txt" and
            // drops any other matches the wildcard returns.
            iFileNames.AddRange(Directory.GetFiles(Folder, "upload??.txt").Where(x => x.EndsWith(".txt")));
            // Sorting puts two-digit names in numeric order, e.g. upload02 before upload10.
            iFileNames.Sort();
            return iFileNames.ToArray();
        }

        public string GetNewMobileUploadFileName()
        {
            int iIndex = 0;

            if (String.IsNullOrEmpty(DataFolder))
                throw new Exception("DataFolder is not set");

            var iFileNames = new List<string>(GetMobileUploadFileNames(DataFolder));
            iFileNames.Sort();
            foreach (string iFileName in iFileNames)
            {
                string iNameWithoutExtension = Path.GetFileNameWithoutExtension(iFileName);

                // Only an 8-character name with digits at positions 6 and 7 is counted, e.g.
                // "upload07" gives 7. Any other name is ignored.
                if(iNameWithoutExtension.Length == 8 &&
                    Char.IsDigit(iNameWithoutExtension[6]) &&
                    Char.IsDigit(iNameWithoutExtension[7]))
                {
                    var number = int.Parse(iNameWithoutExtension.Substring(6), CultureInfo.InvariantCulture);
                    if(number > iIndex)
                    {
                        iIndex = number;
					}
				}
			}

			// Takes the highest number plus one. With upload03 and upload07 present this gives
			// "upload08.txt", and with none it gives "upload01.txt". The result is a bare file
			// name and is not combined with DataFolder.
			var returnVal = string.Format("upload{0:00}.txt", iIndex + 1);
            return returnVal;
        }


        public string GetDEXFileName(string GUID)
        {
            // The GUID is inserted exactly as given, e.g. "DEX Log abc.txt" under DataFolder.
            var returnVal = Path.Combine(DataFolder, string.Format("DEX Log {0}.txt", GUID));
            return returnVal;
        }


        /// <summary>
        /// Stays null until some caller assigns an instance.
        /// </summary>
        public static MobileFolders Singleton = null;
    }

}
