/*
 * Holds the handheld's settings and saves them to a UTF-8 text file with one "Name<TAB>Value" line
 * per setting. Lists such as notes, report entries, last counts and profit calculators are written
 * as one repeated line per item. LoadFromFile reads the file line by line and dispatches each line
 * through ProcessConfigFields. Any line that fails to parse is skipped, so a damaged file still
 * yields a usable Config with defaults. Loading and SetBackupCard both push the data folder and
 * backup folder into MobileCache. SaveToFile writes a temp file, then deletes the target and moves
 * the temp file into its place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using sollevik;
using sollevik.VendLib;
using System.IO;
using System.Globalization;

namespace MobileDatabase
{
    /// <summary>
    /// Mutable settings object. It is built empty by LoadBlankConfig, filled by LoadFromFileCore,
    /// and its fields stay at their initializers unless a matching line in the file sets them.
    /// </summary>
    public class Config
    {
        /// <summary>
        /// The calculator lists inside are filled from "...ProfitCalculator" lines and written back
        /// one line per calculator. ClearCalculatorsIfForDifferentDatabase may empty all three
        /// lists.
        /// </summary>
        public ProfitCalculators ProfitCalculators 
        { 
            get { return _ProfitCalculators; } 
        }
        ProfitCalculators _ProfitCalculators = new ProfitCalculators();
        
        /// <summary>
        /// The setter replaces the whole array and does not check for duplicates. Only
        /// AddLineItemNote removes duplicates.
        /// </summary>
        public string[] LineItemNotes
        {
            get { return _LineItemNotes; }
            set { _LineItemNotes = value; }
        }
        string[] _LineItemNotes = new string[0];
        /// <summary>
        /// Adds a note only if an identical string (case-sensitive ==) is not already present, and
        /// puts it first. For example, ["a","b"] plus "c" gives ["c","a","b"], while adding "a"
        /// leaves the array unchanged.
        /// </summary>
        public void AddLineItemNote(string LineItemNote)
        {
            foreach (string ln in _LineItemNotes)
            {
                if (ln == LineItemNote)
                    return;
            }
            // Builds a new array rather than changing the old one, so an array a caller got from
            // the getter earlier does not change.
            List<string> list = new List<string>(_LineItemNotes.Length + 1);
            list.Add(LineItemNote);
            list.AddRange(_LineItemNotes);
            _LineItemNotes = list.ToArray();
        }

        public string[] DriverNotes
        {
            get { return _DriverNotes; }
            set { _DriverNotes = value; }
        }
        string[] _DriverNotes = new string[0];
        /// <summary>
        /// Same rule as AddLineItemNote: an exact duplicate is ignored and a new note goes to the
        /// front. For example, ["x"] plus "y" gives ["y","x"].
        /// </summary>
        public void AddDriverNote(string DriverNote)
        {
            foreach (string ln in _DriverNotes)
            {
                if (ln == DriverNote)
                    return;
            }
            List<string> list = new List<string>(_DriverNotes.Length + 1);
            list.Add(DriverNote);
            list.AddRange(_DriverNotes);
            _DriverNotes = list.ToArray();
        }

        /// <summary>
        /// Builds a new StorageCard on every read from the two stored strings. It returns a card
        /// object even when no backup card is set, with both fields null.
        /// </summary>
        public StorageCard BackupCard
        {
            get
            {
                return new StorageCard()
                {
                    Name = BackupStorageCardName,
                    PhysicalPath = BackupStorageCardPhysicalPath
                };
            }
        }

        /// <summary>
        /// Stores or clears the backup card and then points MobileCache at the matching backup
        /// folder, so the saved settings and the cache folders stay in step.
        /// </summary>
        public void SetBackupCard(string dataFolder, StorageCard value)
        {
            // A null card clears both stored values and tells MobileCache there is no backup
            // folder.
            if (value == null) // Clear backup card?
            {
                this.BackupStorageCardName = null;
                this.BackupStorageCardPhysicalPath = null;
                MobileCache.SetFolders(dataFolder, null);
            }
            else
            {
                this.BackupStorageCardName = value.Name;
                this.BackupStorageCardPhysicalPath = value.PhysicalPath;
                // The backup data lives in a "Data" subfolder of the card's physical path. For
                // example, a card path of "\Storage Card" gives "\Storage Card\Data". LoadFromFile
                // derives the same path.
                MobileCache.SetFolders(dataFolder, Path.Combine(this.BackupStorageCardPhysicalPath, "Data"));
            }
        }
        
        public InvoiceSettings Invoice 
        { 
            get { return _Invoice; }
        }
        InvoiceSettings _Invoice = new InvoiceSettings();
        
        public string MobileWebSite { get; set; }
        /// <summary>
        /// Defaults to 80 when the file has no "MobileWebSitePortNumber" line. SaveToFile always
        /// writes the value, even 80.
        /// </summary>
        public int MobileWebSitePortNumber
        {
            get { return _MobileWebSitePortNumber; }
            set { _MobileWebSitePortNumber = value; }
        }
        int _MobileWebSitePortNumber = 80;

        public string MobileUserName { get; set; }
        public string MobilePassword { get; set; }
        /// <summary>
        /// Starts as "" rather than null. Save skips empty strings, so an empty name is never
        /// written.
        /// </summary>
        public string ActiveDirectoryLoginName
        {
            get { return _activeDirectoryLoginName; }
            set { _activeDirectoryLoginName = value;}
        }
        string _activeDirectoryLoginName = "";
        public bool https { get; set; }

        public eoTouchApp App { get; set; }
        public string Handheld_Number { get; set; }
        public bool Integrated_Security { get; set; }

        /// <summary>
        /// Set only by LoadFromFileCore, from the last-write time of the download file. It is
        /// DateTime.MinValue when that file is missing, and null if loading failed before that
        /// step.
        /// </summary>
        public DateTime? LastFullSyncDateTime { get; internal set; }

        public bool PrinterWasCheckedForDotMatrixOperation { get; set; }
        public bool PrinterIsDotMatrix { get; set; }
        public MobilePrinting.ePrinterType PrinterType { get; set; }

        /// <summary>
        /// True for exactly three printer types: ZEBRA_PRINTERCE, STAR_POS1_POS2 and
        /// STAR_TRC_500II_RP_FAMILY. Every other type, including ZEBRA_IMZ, gives false.
        /// </summary>
        public bool PrinterUsesPrinterCE
        {
            get
            { 
                switch (this.PrinterType)
                {
                    case MobilePrinting.ePrinterType.ZEBRA_PRINTERCE:
                    case MobilePrinting.ePrinterType.STAR_POS1_POS2:
                    case MobilePrinting.ePrinterType.STAR_TRC_500II_RP_FAMILY:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Returns null when both MobileWebSite and MobileUserName are non-empty. Otherwise it
        /// returns a localized message, so callers test for null.
        /// </summary>
        public string GetWebServerConfigurationErrorMessage()
        {
            if ((string.IsNullOrEmpty(this.MobileWebSite)) || (string.IsNullOrEmpty(this.MobileUserName)))
            {
                return eoLocale.GetText("Please use eoTouch Settings to configure the solleVik web server, database and handheld number first.");
            }

            return null;
        }

        public bool PrinterIsZebraPrinter
        {
            get { return this.PrinterType == MobilePrinting.ePrinterType.ZEBRA_IMZ; }
        }

        public bool PrinterIsAlvezoPrinter
        {
            get { return this.PrinterType == MobilePrinting.ePrinterType.OHARA_KP610; }
        }
        
        public string PrinterCommPort { get; set; }
        public int PrinterLeftOffsetPixels { get; set; }
        /// <summary>
        /// The paper size, form feed and print delay are fixed values. They are not read from or
        /// written to the file.
        /// </summary>
        public double PrinterPaperWidth { get { return 4; } }
        public double PrinterPaperHeight { get { return 20; } }
        public double PrinterFormFeed { get { return 0.5; } }

        public int PrintDelayInMilliseconds { get { return 1500;  } }

        public string BackupStorageCardName { get; private set; }
        public string BackupStorageCardPhysicalPath { get; private set; }
        
        public int CommPortSpeed { get; set; }
        public int SupervisorSyncAsEmpNid { get; set; }

        /// <summary>
        /// The setter ignores null or empty values, so the port keeps its last value and starts as
        /// "COM1".
        /// </summary>
        public string DEXCommPort
        {
            get { return dexCommPort; }
            set { if (!string.IsNullOrEmpty(value)) dexCommPort = value; }
        }
        string dexCommPort = "COM1";

        public bool OverrodeDEXPort { get; set; }
        
        /// <summary>
        /// The load path sets this field directly instead of going through DEXTestingMode.
        /// </summary>
        bool dexTestingMode;

        public bool DEXTestingMode
        {
            get { return dexTestingMode; }
            set { dexTestingMode = value; }
        }

        public bool DisablePromoLogging { get; set; }

        public string AllowAutoUploadWebSiteAndConnectionString { get; private set; }
        /// <summary>
        /// True only when MobileUserName contains a '.' and the stored allow string equals
        /// MobileWebSite + ":" + the user name up to its first '.'. For example, site "host" and
        /// user "ab.cd" need the stored value "host:ab".
        /// </summary>
        public bool OverrideAllowAutoUpload
        {
            get
            {
                // The null check and the '.' check come first so that IndexOf and Substring never
                // run on a null name or return -1 inside Substring.
                return (MobileUserName != null) && (MobileUserName.IndexOf('.') >= 0) &&
                    (AllowAutoUploadWebSiteAndConnectionString == MobileWebSite + ":" + MobileUserName.Substring(0, MobileUserName.IndexOf('.')));
            }
        }

        public bool DisableRuntimeMapMatching { get; set; }

        public CustomerOfficeListItems CustomerOfficeListItems
        {
            get { return _customerOfficeListItems; }
        }
        CustomerOfficeListItems _customerOfficeListItems = new CustomerOfficeListItems();

        /// <summary>
        /// Maps a CusNid to its window threshold. There is at most one entry per customer, because
        /// setting a key again overwrites the old value.
        /// </summary>
        Dictionary<int, int> ShelfViewWindows = new Dictionary<int, int>();
        public int? GetShelfViewWindow(int CusNid)
        {
            if (!ShelfViewWindows.ContainsKey(CusNid))
                return null;
            else
                return ShelfViewWindows[CusNid];
        }
        /// <summary>
        /// Adds the window or replaces an existing one. No range check is made on the threshold.
        /// </summary>
        public void SetShelfViewWindow(int CusNid, int WindowThreshhold)
        {
            ShelfViewWindows[CusNid] = WindowThreshhold;
        }
        public void RemoveShelfViewWindow(int CusNid)
        {
            if (ShelfViewWindows.ContainsKey(CusNid))
                ShelfViewWindows.Remove(CusNid);
        }
        /// <summary>
        /// Serializes the map as "key=value" pairs joined by commas. For example, {12:3, 45:7}
        /// gives "12=3,45=7", and an empty map gives "", which Save then skips.
        /// </summary>
        string GetShelfViewWindowsBlob()
        {
            List<string> blobs = new List<string>();
            foreach (KeyValuePair<int, int> kvp in ShelfViewWindows)
            {
                blobs.Add(string.Format("{0}={1}", kvp.Key, kvp.Value));
            }
            return string.Join(",", blobs.ToArray());
        }
        /// <summary>
        /// Reads pairs written by GetShelfViewWindowsBlob. A non-numeric key or value throws, which
        /// aborts the rest of this line during load but keeps the pairs already added.
        /// </summary>
        void ParseShelfViewWindowsBlob(string blob)
        {
            foreach (TokenEqualsValue tev in TokenEqualsValue.FromBlob(blob))
            {
                ShelfViewWindows[int.Parse(tev[0], CultureInfo.InvariantCulture)] = int.Parse(tev[1], CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Holds one entry per WhseNid/WarehouseAreaNid pair when changed through SetLastCount.
        /// Load appends lines as they come, and GetLastCount then returns the first match.
        /// </summary>
        List<LastCount> LastCounts = new List<LastCount>();
        public LastCount GetLastCount(int WhseNid, int WarehouseAreaNid)
        {
            foreach (LastCount lc in LastCounts)
            {
                if ((lc.WhseNid == WhseNid)
                    && (lc.WarehouseAreaNid == WarehouseAreaNid)
                    )
                    return lc;
            }
            return null;
        }
        /// <summary>
        /// Replaces the entry with the same WhseNid and WarehouseAreaNid in place, keeping its
        /// position. If no entry matches, the new one is appended.
        /// </summary>
        public void SetLastCount(LastCount LastCount)
        {
            for (int i = 0; i < LastCounts.Count; i++)
            {
                if ((LastCounts[i].WhseNid == LastCount.WhseNid)
                    && (LastCounts[i].WarehouseAreaNid == LastCount.WarehouseAreaNid)
                    )
                {
                    LastCounts[i] = LastCount;
                    return;
                }
            }
            LastCounts.Add(LastCount);
        }
        /// <summary>
        /// One saved count record. It is stored as five comma-separated fields in a "LastCount"
        /// line.
        /// </summary>
        public class LastCount
        {
            public int WhseNid { get; set; }
            public int WarehouseAreaNid { get; set; }
            public int AltPackFamilyNid { get; set; }
            public int EmpNid { get; set; }
            public DateTime LastCountDate { get; set; }
            /// <summary>
            /// Expects the fields in the order ToBlob writes them: WhseNid, WarehouseAreaNid,
            /// AltPackFamilyNid, EmpNid, date. Fewer than five fields or a bad number throws.
            /// </summary>
            internal static LastCount GetFromBlob(string blob)
            {
                string[] flds = blob.Split(',');
                return new LastCount()
                {
                    WhseNid = int.Parse(flds[0], CultureInfo.InvariantCulture),
                    WarehouseAreaNid = int.Parse(flds[1], CultureInfo.InvariantCulture),
                    AltPackFamilyNid = int.Parse(flds[2], CultureInfo.InvariantCulture),
                    EmpNid = int.Parse(flds[3], CultureInfo.InvariantCulture),
                    LastCountDate = DateTime.Parse(flds[4], CultureInfo.InvariantCulture)
                };
            }
            /// <summary>
            /// Writes the date to the minute with a 12-hour clock and an AM/PM marker, so seconds
            /// are lost on a save/load round trip.
            /// </summary>
            internal string ToBlob()
            {
                return string.Format("{0},{1},{2},{3},{4:MM-dd-yy hh:mm tt}", WhseNid, WarehouseAreaNid, AltPackFamilyNid, EmpNid, LastCountDate);
            }
        }

        /// <summary>
        /// Stored by name through Enum.ToString and read back with a case-sensitive Enum.Parse.
        /// </summary>
        public enum eRecapPresells
        {
            BRAND,
            CATEGORY,
            PACKAGE
        }
        public eRecapPresells RecapPresells { get; set; }

        /// <summary>
        /// Setting fewer entries than are currently held keeps the new list and then appends any
        /// current entry whose name is missing. Setting the same number or more replaces the array
        /// outright. For example, a file with no ReportEntry lines sets an empty array, and all 16
        /// defaults come back.
        /// </summary>
        public ReportEntry[] ReportEntries
        {
            get { return _ReportEntries; }
            set
            {
                // The guard compares only counts. An array at least as long as the current one is
                // taken as-is, even if some default names are absent.
                if (value.Length < _ReportEntries.Length)
                {
                    List<ReportEntry> list = value.ToList();
                    // Make sure none of the default entries were deleted...
                    foreach (ReportEntry vsEntry in _ReportEntries.ToList())
                    {
                        // Names are compared in upper case, so "orders" in the file matches the
                        // default "Orders" and is not added again.
                        if (!list.Select(x => x.ReportName.ToUpper()).Contains(vsEntry.ReportName.ToUpper()))
                            list.Add(vsEntry);
                    }
                    _ReportEntries = list.ToArray();
                }
                else
                {
                    // Takes the caller's array itself, so later changes to that array are seen
                    // through ReportEntries.
                    _ReportEntries = value;
                }
            }
        }
        /// <summary>
        /// Default list of 16 reports, all set to 999 (ReportEntry.NOPRINT) for both EOD slots.
        /// Filter is 0 for the truck level and O/S reports and -1 for the others. Each name must
        /// match a case in LoadReportEntries, or that method throws.
        /// </summary>
        ReportEntry[] _ReportEntries =
        {
            new ReportEntry() { ReportName = "Non-Service", EOD1=999, EOD2=999, Sort = -1, Filter = -1, Copies1 = 1, Copies2 = 1 },
            new ReportEntry() { ReportName = "Orders", EOD1=999, EOD2=999, Sort = -1, Filter = -1, Copies1 = 1, Copies2 = 1 },
            new ReportEntry() { ReportName = "Surveys", EOD1=999, EOD2=999, Sort = -1, Filter = -1, Copies1 = 1, Copies2 = 1 },
            new ReportEntry() { ReportName = "Payments", EOD1=999, EOD2=999, Sort = -1, Filter = -1, Copies1 = 1, Copies2 = 1 },
            new ReportEntry() { ReportName = "Undelivered", EOD1=999, EOD2=999, Sort = -1, Filter = -1, Copies1 = 1, Copies2 = 1 },
            new ReportEntry() { ReportName = "Truck Counts", EOD1=999, EOD2=999, Sort = -1, Filter = -1, Copies1 = 1, Copies2 = 1 },
            new ReportEntry() { ReportName = "Truck Worksheet", EOD1=999, EOD2=999, Sort = -1, Filter = -1, Copies1 = 1, Copies2 = 1 },
            new ReportEntry() { ReportName = "Truck Levels", EOD1=999, EOD2=999, Sort = -1, Filter = 0, Copies1 = 1, Copies2 = 1 },
            new ReportEntry() { ReportName = "Truck Levels 1-line", EOD1=999, EOD2=999, Sort = -1, Filter = 0, Copies1 = 1, Copies2 = 1 },
            new ReportEntry() { ReportName = "O/S Report", EOD1=999, EOD2=999, Sort = -1, Filter = 0, Copies1 = 1, Copies2 = 1 },
            new ReportEntry() { ReportName = "O/S Report 1-line", EOD1=999, EOD2=999, Sort = -1, Filter = 0, Copies1 = 1, Copies2 = 1 },
            new ReportEntry() { ReportName = "Strip Transfer", EOD1=999, EOD2=999, Sort = -1, Filter = -1, Copies1 = 1, Copies2 = 1 },
            new ReportEntry() { ReportName = "Cash Bags", EOD1=999, EOD2=999, Sort = -1, Filter = -1, Copies1 = 1, Copies2 = 1 },
            new ReportEntry() { ReportName = "Vend Collections", EOD1=999, EOD2=999, Sort = -1, Filter = -1, Copies1 = 1, Copies2 = 1 },
            new ReportEntry() { ReportName = "Returns and Adjustments", EOD1=999, EOD2=999, Sort = -1, Filter = -1, Copies1 = 1, Copies2 = 1 },
            new ReportEntry() { ReportName = "Stop Sequence", EOD1=999, EOD2=999, Sort = -1, Filter = -1, Copies1 = 1, Copies2 = 1 },
        };

        /// <summary>
        /// One report's print settings. ToBlob saves only the name, the two EOD slots, copies, Sort
        /// and Filter. RenumberedEOD flags, IsDisabled and Description are not saved.
        /// </summary>
        public class ReportEntry
        {
            /// <summary>
            /// Marks an EOD slot value that is not printed. It equals the 999 used in every default
            /// entry.
            /// </summary>
            public const int NOPRINT = 999;

            public string ReportName { get; set; }
            public int EOD1 { get; set; }
            public int EOD2 { get; set; }
            public int Copies1 { get; set; }
            public int Copies2 { get; set; }
            public int Sort { get; set; }
            public int Filter { get; set; }

            /// <summary>
            /// These runtime-only flags are not part of ToBlob, so they reset to false after a
            /// load.
            /// </summary>
            public bool RenumberedEOD1 { get; set; }
            public bool RenumberedEOD2 { get; set; }
            public bool IsDisabled { get; set; }
            public string Description { get; set; }
            
            /// <summary>
            /// Writes "Key=Value" pairs joined by commas. TokenEqualsValue.FromBlob splits on every
            /// comma, so the name must not contain one.
            /// </summary>
            public string ToBlob()
            {
                return string.Format("ReportName={0},EOD1={1},EOD2={2},Copies1={3},Copies2={4},Sort={5},Filter={6}",
                ReportName, EOD1, EOD2, Copies1, Copies2, Sort, Filter);
            }
            /// <summary>
            /// Unknown keys are ignored. Missing keys leave the property at its type default: null
            /// name and 0 for the numbers, not the -1 or 999 used in the defaults. A bad number
            /// throws.
            /// </summary>
            public static ReportEntry GetReportEntry(string blob)
            {
                ReportEntry re = new ReportEntry();
                foreach (TokenEqualsValue tev in TokenEqualsValue.FromBlob(blob))
                {
                    switch (tev[0])
                    {
                        case "ReportName": re.ReportName = tev[1]; break;
                        case "EOD1": re.EOD1 = int.Parse(tev[1], CultureInfo.InvariantCulture); break;
                        case "EOD2": re.EOD2 = int.Parse(tev[1], CultureInfo.InvariantCulture); break;
                        case "Copies1": re.Copies1 = int.Parse(tev[1], CultureInfo.InvariantCulture); break;
                        case "Copies2": re.Copies2 = int.Parse(tev[1], CultureInfo.InvariantCulture); break;
                        case "Sort": re.Sort = int.Parse(tev[1], CultureInfo.InvariantCulture); break;
                        case "Filter": re.Filter = int.Parse(tev[1], CultureInfo.InvariantCulture); break;
                    }
                }
                return re;
            }
            /// <summary>
            /// Builds a short label from Sort and Filter. For example, Filter=1 with Sort=2 gives
            /// "O/S by exp", Filter=0 with Sort=-1 gives "All levels", and Filter=-1 gives "- none
            /// -" unless the report is the strip transfer.
            /// </summary>
            public string Options
            {
                get
                {
                    string options = "- none -";
                    // The strip transfer report depends only on Sort: -1 gives "Categorized" and
                    // any other value gives "As listed". Its Filter is not consulted.
                    if (this.ReportName.ToLower() == "strip transfer")
                    {
                        if (Sort == -1)
                        {
                            options = "Categorized";
                        }
                        else
                        { options = "As listed"; }
                    }
                    else if (Filter != -1)
                    {
                        // Sort -1 means no sort choice, so only the filter is named. Filter values
                        // other than 0, 1 and 2 fall back to "All levels".
                        if (Sort == -1)
                        {
                            switch (Filter)
                            {
                                case 0: options = "All levels"; break;
                                case 1: options = "O/S items"; break;
                                case 2: options = "Expected"; break;
                                default: options = "All levels"; break;
                            }
                        }
                        else
                        {
                            // Example"All by cat"    "As listed"    "- none -"   
                            switch (Filter)
                            {
                                // The outer switch picks the filter word (All, O/S or Exp) and the
                                // inner switch picks the sort. A Sort outside 0–3 falls back to
                                // "by name".
                                case 0:
                                    switch (Sort)
                                    {
                                        case 0: options = "All by name"; break;
                                        case 1: options = "All by cat"; break;
                                        case 2: options = "All by exp"; break;
                                        case 3: options = "All by pack"; break;
                                        default: options = "All by name"; break;
                                    }
                                    break;

                                case 1:
                                    switch (Sort)
                                    {
                                        case 0: options = "O/S by name"; break;
                                        case 1: options = "O/S by cat"; break;
                                        case 2: options = "O/S by exp"; break;
                                        case 3: options = "O/S by pack"; break;
                                        default: options = "O/S by name"; break;
                                    }
                                    break;

                                case 2:
                                    switch (Sort)
                                    {
                                        case 0: options = "Exp by name"; break;
                                        case 1: options = "Exp by cat"; break;
                                        case 2: options = "Exp by exp"; break;
                                        case 3: options = "Exp by pack"; break;
                                        default: options = "Exp by name"; break;
                                    }
                                    break;
                                // An unknown Filter value is labeled like Filter 0.
                                default:
                                    switch (Sort)
                                    {
                                        case 0: options = "All by name"; break;
                                        case 1: options = "All by cat"; break;
                                        case 2: options = "All by exp"; break;
                                        case 3: options = "All by pack"; break;
                                        default: options = "All by name"; break;
                                    }
                                    break;
                            }
                        }
                    }
                    return options;
                }
            }
        }

        /// <summary>
        /// A single "token=value" pair parsed from a comma-separated blob, used by the shelf-window
        /// and report-entry readers.
        /// </summary>
        public struct TokenEqualsValue
        {
            public readonly string Token;
            public readonly string Value;
            public TokenEqualsValue(string token, string value)
            {
                Token = token;
                Value = value;
            }
            /// <summary>
            /// A null or empty blob yields nothing. A piece with no '=' is skipped. A piece is
            /// split only at its first '=', so "a=b=c" gives token "a" and value "b=c".
            /// </summary>
            public static IEnumerable<TokenEqualsValue> FromBlob(string blob)
            {
                if (!string.IsNullOrEmpty(blob))
                {
                    string[] tokenValues = blob.Split(',');
                    foreach (string tokenValue in tokenValues)
                    {
                        int index = tokenValue.IndexOf('=');
                        if (index >= 0)
                        {
                            string token = tokenValue.Substring(0, index);
                            string value = tokenValue.Substring(index + 1);
                            yield return new TokenEqualsValue(token, value);
                        }
                    }
                }
            }
            /// <summary>
            /// Index 0 returns Token and any other index returns Value, so callers use [0] and [1].
            /// </summary>
            public string this[int i] { get { return i == 0 ? Token : Value; } }
        }

        /// <summary>
        /// Sets IsDisabled and a localized Description on each report entry. It needs the
        /// download's employee, non-service and survey data and the upload's vend tickets, and it
        /// throws on any report name not listed below.
        /// </summary>
        public void LoadReportEntries(MobileDownload MobileDownload, MobileUpload MobileUpload)
        {
            // Most reports are enabled only when the route employee of this handheld has the
            // driver flag.
            bool IsDriver = MobileDownload.Employee(MobileDownload.HandheldRecord.RouteEmpNid).DriverFlag;
            foreach (ReportEntry re in ReportEntries)
            {
                string reportName = re.ReportName.ToLower();
                switch (reportName)
                {
                    case "non-service": re.IsDisabled = (MobileDownload.AllNonServiceReasons.Length == 0);
                        re.Description = re.IsDisabled ? eoLocale.GetText("Disabled:  no non-service reasons on handheld") : eoLocale.GetText("Recap of non-service visits"); break;
                    case "orders": re.IsDisabled = false; re.Description = eoLocale.GetText("Recap of recorded orders"); break;
                    case "surveys": re.IsDisabled = (MobileDownload.AllSurveyRecords.Length == 0);
                        re.Description = re.IsDisabled ? eoLocale.GetText("Disabled:  no survey records on handheld") : eoLocale.GetText("Recap of recorded surveys"); break;
                    case "payments": re.IsDisabled = false; re.Description = eoLocale.GetText("Recap of recorded payments"); break;
                    case "undelivered": re.IsDisabled = !IsDriver;
                        re.Description = re.IsDisabled ? eoLocale.GetText("Disabled:  only available for delivery handhelds") : eoLocale.GetText("Recap of deliveries not made"); break;
                    case "truck counts": re.IsDisabled = !IsDriver;
                        re.Description = re.IsDisabled ? eoLocale.GetText("Disabled:  only available for delivery handhelds") : eoLocale.GetText("Recap of counts entered"); break;
                    case "truck worksheet": re.IsDisabled = !IsDriver;
                        re.Description = re.IsDisabled ? eoLocale.GetText("Disabled:  only available for delivery handhelds") : eoLocale.GetText("Worksheet to record counts"); break;
                    case "truck levels": re.IsDisabled = !IsDriver;
                        re.Description = re.IsDisabled ? eoLocale.GetText("Disabled:  only available for delivery handhelds") : eoLocale.GetText("Truck levels recap"); break;
                    case "truck levels 1-line": re.IsDisabled = !IsDriver;
                        re.Description = re.IsDisabled ? eoLocale.GetText("Disabled:  only available for delivery handhelds") : eoLocale.GetText("Truck levels recap single line"); break;
                    case "o/s report": re.IsDisabled = !IsDriver;
                        re.Description = re.IsDisabled ? eoLocale.GetText("Disabled:  only available for delivery handhelds") : eoLocale.GetText("Truck over/shorts recap"); break;
                    case "o/s report 1-line": re.IsDisabled = !IsDriver;
                        re.Description = re.IsDisabled ? eoLocale.GetText("Disabled:  only available for delivery handhelds") : eoLocale.GetText("Truck over/shorts recap single line"); break;
                    case "strip transfer": re.IsDisabled = !IsDriver;
                        re.Description = re.IsDisabled ? eoLocale.GetText("Disabled:  only available for delivery handhelds") : eoLocale.GetText("Recaps your strip truck transfer"); break;
                    // Disabled unless the handheld is a driver's and at least one vend ticket has
                    // a non-empty bag number. Both causes show the same "only available for
                    // delivery handhelds" text.
                    case "cash bags": 
                        re.IsDisabled = !IsDriver || MobileUpload.VendTickets.Count(y => !String.IsNullOrEmpty(y.BagNumber)) == 0;
                        re.Description = !re.IsDisabled ? eoLocale.GetText("Recap of all vend cash bags collected") : eoLocale.GetText("Disabled: only available for delivery handhelds"); break;
                    // Disabled unless the handheld is a driver's and at least one vend ticket has
                    // a Coin or Currency value.
                    case "vend collections":
                        re.IsDisabled = !IsDriver || MobileUpload.VendTickets.Count(y => y.Coin != null || y.Currency != null) == 0;
                        re.Description = !re.IsDisabled ? eoLocale.GetText("Recap of all vend and delivery cash collected") : eoLocale.GetText("Disabled: only available for delivery handhelds"); break;
                    case "returns and adjustments":
                        re.IsDisabled = (!IsDriver); 
                        re.Description = re.IsDisabled ? eoLocale.GetText("Disabled: only available for delivery handhelds where Returns and Adjustments are found.") : eoLocale.GetText("Recap of all Returns and Adjustments"); break;
                    case "stop sequence": re.IsDisabled = !IsDriver; re.Description = re.IsDisabled ? eoLocale.GetText("Disabled: only available for delivery handhelds") : eoLocale.GetText("View today's stops"); break;
                    // Reached for any name outside the 16 defaults. A "ReportEntry" line in the
                    // file with an unexpected name therefore makes this method throw.
                    default:
                        throw new Exception(eoLocale.Format("Unknown ReportName '{0}'", re.ReportName));
                }
            }
        }

        /// <summary>
        /// Loads the settings and then sets MobileCache's data and backup folders. The call to
        /// SetFolders happens even when loading failed and returned defaults.
        /// </summary>
        public static Config LoadFromFile(string dataFolder, string ConfigFileName, string MobileDownloadFileName, bool bIsBackupConfigFile)
        {
            Config Config = LoadFromFileCore(ConfigFileName, MobileDownloadFileName);

            // When the file being read is itself the backup copy, its own folder becomes the
            // backup folder. Otherwise the folder is the stored card path plus "Data", or null
            // when no card is stored.
            string backupFilePath = "";
            if (bIsBackupConfigFile)
                backupFilePath = Path.GetDirectoryName(ConfigFileName);
            else
                backupFilePath = Config.BackupStorageCardPhysicalPath == null ? null : Path.Combine(Config.BackupStorageCardPhysicalPath, "Data");
            MobileCache.SetFolders(dataFolder, backupFilePath);

            return Config;
        }
        /// <summary>
        /// If any calculator in any of the three lists reports it is not for this download, all
        /// three lists are cleared together, not just the ones that mismatch.
        /// </summary>
        public void ClearCalculatorsIfForDifferentDatabase(MobileDatabase.MobileDownload mobileDownload)
        {
            if (this.ProfitCalculators.DisplayProfitCalculator.Any(x => !x.IsForThisDatabase(mobileDownload))
                || this.ProfitCalculators.DraftProfitCalculator.Any(x => !x.IsForThisDatabase(mobileDownload))
                || this.ProfitCalculators.OptionsProfitCalculator.Any(x => !x.IsForThisDatabase(mobileDownload)))
            {
                // these calculators were setup for a different database
                this.ProfitCalculators.DisplayProfitCalculator.Clear();
                this.ProfitCalculators.DraftProfitCalculator.Clear();
                this.ProfitCalculators.OptionsProfitCalculator.Clear();
            }
        }

        /// <summary>
        /// Applies one "Name&lt;TAB&gt;Value" line to the config, or to the list builders the
        /// caller gathers and assigns afterward. Names with no case are ignored, and a parse
        /// failure throws to the caller's per-line catch.
        /// </summary>
        private static void ProcessConfigFields(Config x, string[] flds, List<ReportEntry> reportEntries, List<string> lineItemNotes, List<string> driverNotes)
        {
            // Lines are applied in file order, so when a name appears more than once the last line
            // wins for single values. List names accumulate instead.
            switch (flds[0])
            {
                case "LineItemNote": lineItemNotes.Add(flds[1]); break;
                case "DriverNote": driverNotes.Add(flds[1]); break;
                case "OptionsProfitCalculator": x.ProfitCalculators.OptionsProfitCalculator.Add(new OptionsProfitCalculator(flds[1])); break;
                case "DisplayProfitCalculator": x.ProfitCalculators.DisplayProfitCalculator.Add(new DisplayProfitCalculator(flds[1])); break;
                case "DraftProfitCalculator": x.ProfitCalculators.DraftProfitCalculator.Add(new DraftProfitCalculator(flds[1])); break;
                case "LastCount": x.LastCounts.Add(LastCount.GetFromBlob(flds[1])); break;
                case "ShelfViewWindows": x.ParseShelfViewWindowsBlob(flds[1]); break;
                case "RecapPresells": x.RecapPresells = (eRecapPresells)Enum.Parse(typeof(eRecapPresells), flds[1], false); break;
                case "ReportEntry": reportEntries.Add(ReportEntry.GetReportEntry(flds[1])); break;
                case "MobileWebSite": x.MobileWebSite = flds[1]; break;
                case "MobileWebSitePortNumber": x.MobileWebSitePortNumber = int.Parse(flds[1], CultureInfo.InvariantCulture); break;
                case "MobileUserName": x.MobileUserName = flds[1]; break;
                case "ActiveDirectoryLoginName": x.ActiveDirectoryLoginName = flds[1]; break;
                case "MobilePassword": x.MobilePassword = Security.Decrypt(flds[1]); break;
                case "https": x.https = bool.Parse(flds[1]); break;
                case "Handheld_Number": x.Handheld_Number = flds[1]; break;
                case "Integrated_Security": x.Integrated_Security = ParseBool(flds[1]); break;
                case "PrinterWasCheckedForDotMatrixOperation": x.PrinterWasCheckedForDotMatrixOperation = ParseBool(flds[1]); break;
                case "PrinterIsDotMatrix": x.PrinterIsDotMatrix = ParseBool(flds[1]); break;
                // The two printer booleans set PrinterType only when their value is "1". A
                // "PrinterType" line read later in the file overrides them. SaveToFile writes only
                // "PrinterType".
                case "PrinterIsZebraPrinter": if (ParseBool(flds[1])) x.PrinterType = MobilePrinting.ePrinterType.ZEBRA_IMZ; break;
                case "PrinterIsAlvezoPrinter": if (ParseBool(flds[1])) x.PrinterType = MobilePrinting.ePrinterType.OHARA_KP610; break;
                // Read as a byte to match the number SaveToFile writes through the double
                // overload. Type 0 is never written, so a missing line leaves the enum's default.
                case "PrinterType": x.PrinterType = (MobilePrinting.ePrinterType)byte.Parse(flds[1]); break;
                case "PrinterCommPort": x.PrinterCommPort = flds[1]; break;
                case "PrinterLeftOffsetPixels": x.PrinterLeftOffsetPixels = int.Parse(flds[1]); break;
                case "BackupStorageCardName": x.BackupStorageCardName = flds[1]; break;
                case "BackupStorageCardPhysicalPath": x.BackupStorageCardPhysicalPath = flds[1]; break;
                case "Invoice.Columns": x.Invoice.Columns = flds[1]; break;
                case "Invoice.ShowColumnHeaders": x.Invoice.ShowColumnHeaders = ParseBool(flds[1]); break;
                case "Invoice.ShowCounts": x.Invoice.ShowCounts = ParseBool(flds[1]); break;
                case "Invoice.ShowPkgCharges": x.Invoice.ShowPkgCharges = ParseBool(flds[1]); break;
                case "Invoice.ShowRetailPrices": x.Invoice.ShowRetailPrices = ParseBool(flds[1]); break;
                case "Invoice.AutoSetQtyBasedOnCount": x.Invoice.AutoSetQtyBasedOnCount = ParseBool(flds[1]); break;
                case "Invoice.ShowRetailUPC": x.Invoice.ShowRetailUPC = ParseBool(flds[1]); break;
                case "Invoice.ShowRetailDateCodes": x.Invoice.ShowRetailDateCodes = ParseBool(flds[1]); break;
                case "Invoice.ShowCRV": x.Invoice.ShowCRV = ParseBool(flds[1]); break;
                case "CommPortSpeed": x.CommPortSpeed = int.Parse(flds[1], CultureInfo.InvariantCulture); break;
                case "SupervisorSyncAsEmpNid": x.SupervisorSyncAsEmpNid = int.Parse(flds[1], CultureInfo.InvariantCulture); break;
                // An empty value falls back to "COM1", which is the same result the property
                // setter would give.
                case "DEXCommPort": x.DEXCommPort = string.IsNullOrEmpty(flds[1]) ? "COM1" : flds[1]; break;
                case "Invoice.ShowBackorderedQty": x.Invoice.ShowBackorderedQty = ParseBool(flds[1]); break;
                case "Invoice.ShowCMACTMCCF": x.Invoice.ShowCMACTMCCF = ParseBool(flds[1]); break;
                case "DEXTestingMode": x.dexTestingMode = ParseBool(flds[1]); break;
                case "OverrodeDEXPort": x.OverrodeDEXPort = ParseBool(flds[1]); break;
                case "Invoice.LeftHandedMode": x.Invoice.LeftHandedMode = ParseBool(flds[1]); break;
                case "AllowAutoUploadWebSiteAndConnectionString": x.AllowAutoUploadWebSiteAndConnectionString = flds[1]; break;
                case "DisablePromoLogging": x.DisablePromoLogging = ParseBool(flds[1]); break;
                case "DisableRuntimeMapMatching": x.DisableRuntimeMapMatching = ParseBool(flds[1]); break;
                case "CustomerOfficeListItems":
                    // The line was split on tabs and only two-field lines reach here, so the
                    // stored value holds no tab. Spaces are turned back into tabs before
                    // CustomerOfficeListItems.FromBlob reads it.
                    string blob = flds[1].Replace(' ', '\t');
                    x._customerOfficeListItems = CustomerOfficeListItems.FromBlob(blob);
                    break;
            }
         }

        /// <summary>
        /// Reads the settings file into a new Config. Any failure, such as a missing file, returns
        /// whatever has been filled so far instead of throwing. In that case notes, report entries
        /// and LastFullSyncDateTime keep their initial values.
        /// </summary>
        private static Config LoadFromFileCore(string ConfigFileName, string MobileDownloadFileName)
        {
            Config x = new Config();
            try
            {
                List<ReportEntry> reportEntries = new List<ReportEntry>();
                List<string> lineItemNotes = new List<string>();
                List<string> driverNotes = new List<string>();
                // The file is read as UTF-8 to match the encoding SaveToFile uses.
                using (TextReader r = new StreamReader(ConfigFileName, Encoding.UTF8))
                {
                    while (r.Peek() != -1)
                    {
                        string s = r.ReadLine();
                        // Only lines with exactly one tab are used. A blank line or a value
                        // containing a tab gives a different field count, and the line is skipped.
                        string[] flds = s.Split('\t');
                        if (flds.Length == 2) // catch a small error, I'm sure I'll be glad someday
                        {
                            // Each line has its own catch, so one bad value leaves that setting at
                            // its default and loading goes on with the next line.
                            try
                            {
                                ProcessConfigFields(x, flds, reportEntries, lineItemNotes, driverNotes);
                            }
                            catch { }
                        }
                    }
                }
                // The lists are assigned after all lines are read, so notes and report entries
                // keep their file order.
                x.LineItemNotes = lineItemNotes.ToArray();
                x.DriverNotes = driverNotes.ToArray();
                // Goes through the ReportEntries setter, which adds back any default report
                // missing from the file.
                x.ReportEntries = reportEntries.ToArray();
                x.LastFullSyncDateTime = File.Exists(MobileDownloadFileName) ? File.GetLastWriteTime(MobileDownloadFileName) : DateTime.MinValue;
                return x;
            }
            catch
            {
                return x;
            }
        }

        /// <summary>
        /// Only "1" counts as true, matching what the bool Save overload writes. Any other text,
        /// including "True", reads as false.
        /// </summary>
        static bool ParseBool(string Value) { return Value == "1"; }
        static DateTime ParseDateTime(string Value) { return DateTime.Parse(Value, CultureInfo.InvariantCulture); }
        /// <summary>
        /// Writes a line only for true, written as 1, so a false flag is stored by leaving its line
        /// out and reads back as false.
        /// </summary>
        static void Save(TextWriter w, string Name, bool Value) { if (Value) w.WriteLine("{0}\t{1}", Name, Value ? 1 : 0); }
        /// <summary>
        /// Null or empty strings are not written, so on load those settings keep their defaults.
        /// Non-empty values pass through CleanWhiteSpace first.
        /// </summary>
        static void Save(TextWriter w, string Name, string Value) { if (!string.IsNullOrEmpty(Value)) w.WriteLine("{0}\t{1}", Name, Value.CleanWhiteSpace()); }
        static void Save(TextWriter w, string Name, DateTime? Value) { if (Value != null) w.WriteLine("{0}\t{1:g}", Name, Value); }
        /// <summary>
        /// A zero value is not written. The int settings (PrinterLeftOffsetPixels, CommPortSpeed)
        /// and the PrinterType cast also come through this overload, so their zero values are left
        /// out.
        /// </summary>
        static void Save(TextWriter w, string Name, double Value) { if (Value != 0) w.WriteLine("{0}\t{1}", Name, Value); }

        /// <summary>
        /// Writes every setting to TempFileName, then deletes FileName and moves the temp file to
        /// FileName. The three steps run through MobileCache.ExecWithRetryEvent one after another,
        /// and the old file is removed only after the new one has been written in full.
        /// </summary>
        public static void SaveToFile(Config Config, string FileName, bool IsBackup, string TempFileName)
        {
            MobileCache.ExecWithRetryEvent(null, IsBackup, () =>
            {
                // The false argument overwrites any leftover temp file instead of appending to it.
                using (TextWriter w = new StreamWriter(TempFileName, false, Encoding.UTF8))
                {
                    Save(w, "MobileWebSite", Config.MobileWebSite);
                    // Passed as a string so the port is always written, even 80, rather than going
                    // through an overload that could skip it.
                    Save(w, "MobileWebSitePortNumber", Config.MobileWebSitePortNumber.ToString(CultureInfo.InvariantCulture));
                    // Written as "True" or "False", which the loader reads with bool.Parse, not
                    // with ParseBool.
                    Save(w, "https", Config.https.ToString());
                    Save(w, "MobileUserName", Config.MobileUserName);
                    Save(w, "ActiveDirectoryLoginName", Config.ActiveDirectoryLoginName);
                    Save(w, "MobilePassword", Security.Encrypt(Config.MobilePassword));
                    Save(w, "Handheld_Number", Config.Handheld_Number);
                    Save(w, "Integrated_Security", Config.Integrated_Security);
                    Save(w, "PrinterWasCheckedForDotMatrixOperation", Config.PrinterWasCheckedForDotMatrixOperation);
                    Save(w, "PrinterIsDotMatrix", Config.PrinterIsDotMatrix);
                    // The enum goes through the double overload, so PrinterType 0 is not written.
                    // The loader reads the number back with byte.Parse.
                    Save(w, "PrinterType", (double)Config.PrinterType);
                    Save(w, "PrinterCommPort", Config.PrinterCommPort);
                    Save(w, "PrinterLeftOffsetPixels", Config.PrinterLeftOffsetPixels);
                    Save(w, "BackupStorageCardName", Config.BackupStorageCardName);
                    Save(w, "BackupStorageCardPhysicalPath", Config.BackupStorageCardPhysicalPath);
                    Save(w, "ShelfViewWindows", Config.GetShelfViewWindowsBlob());
                    Save(w, "Invoice.Columns", Config.Invoice.Columns);
                    Save(w, "Invoice.ShowColumnHeaders", Config.Invoice.ShowColumnHeaders);
                    Save(w, "Invoice.ShowCounts", Config.Invoice.ShowCounts);
                    Save(w, "Invoice.ShowPkgCharges", Config.Invoice.ShowPkgCharges);
                    Save(w, "Invoice.ShowRetailPrices", Config.Invoice.ShowRetailPrices);
                    Save(w, "CommPortSpeed", Config.CommPortSpeed);
                    Save(w, "Invoice.AutoSetQtyBasedOnCount", Config.Invoice.AutoSetQtyBasedOnCount);
                    Save(w, "Invoice.ShowRetailUPC", Config.Invoice.ShowRetailUPC);
                    Save(w, "Invoice.ShowRetailDateCodes", Config.Invoice.ShowRetailDateCodes);
                    Save(w, "Invoice.ShowCRV", Config.Invoice.ShowCRV);
                    Save(w, "SupervisorSyncAsEmpNid", Config.SupervisorSyncAsEmpNid.ToString(CultureInfo.InvariantCulture));
                    Save(w, "DEXCommPort", Config.DEXCommPort);
                    Save(w, "Invoice.ShowBackorderedQty", Config.Invoice.ShowBackorderedQty);
                    Save(w, "Invoice.ShowCMACTMCCF", Config.Invoice.ShowCMACTMCCF);
                    Save(w, "DEXTestingMode", Config.DEXTestingMode);
                    Save(w, "DisablePromoLogging", Config.DisablePromoLogging);
                    Save(w, "Invoice.LeftHandedMode", Config.Invoice.LeftHandedMode);
                    Save(w, "OverrodeDEXPort", Config.OverrodeDEXPort);
                    Save(w, "AllowAutoUploadWebSiteAndConnectionString", Config.AllowAutoUploadWebSiteAndConnectionString);
                    Save(w, "RecapPresells", Config.RecapPresells.ToString());
                    Save(w, "DisableRuntimeMapMatching", Config.DisableRuntimeMapMatching);
                    Save(w,  "CustomerOfficeListItems", Config.CustomerOfficeListItems.ToBlob());
                    foreach (OptionsProfitCalculator opc in Config.ProfitCalculators.OptionsProfitCalculator)
                    {
                        Save(w, "OptionsProfitCalculator", opc.ToBlob());
                    }
                    foreach (DisplayProfitCalculator dpc in Config.ProfitCalculators.DisplayProfitCalculator)
                    {
                        Save(w, "DisplayProfitCalculator", dpc.ToBlob());
                    }
                    foreach (DraftProfitCalculator dpc in Config.ProfitCalculators.DraftProfitCalculator)
                    {
                        Save(w, "DraftProfitCalculator", dpc.ToBlob());
                    }
                    foreach (LastCount lc in Config.LastCounts)
                    {
                        Save(w, "LastCount", lc.ToBlob());
                    }
                    // One line per entry in array order. This includes the defaults the setter
                    // added back, so a saved file lists all reports.
                    foreach (ReportEntry re in Config.ReportEntries)
                    {
                        Save(w, "ReportEntry", re.ToBlob());
                    }
                    foreach (string LineItemNote in Config._LineItemNotes)
                    {
                        Save(w, "LineItemNote", LineItemNote);
                    }
                    foreach (string DriverNote in Config._DriverNotes)
                    {
                        Save(w, "DriverNote", DriverNote);
                    }
                }
            });
            // File.Move fails when the destination already exists, so the old file is deleted
            // first.
            MobileCache.ExecWithRetryEvent(null, IsBackup, () =>
            {
                FileSystem.Exec(() =>
                {
                    File.Delete(FileName);
                });
            });
            // Runs last, so FileName holds the fully written temp content only after both earlier
            // steps have finished.
            MobileCache.ExecWithRetryEvent(null, IsBackup, () =>
            {
                FileSystem.Exec(() =>
                {
                    File.Move(TempFileName, FileName);
                });
            });
        }

        /// <summary>
        /// Returns a config with every field at its initializer: the 16 default reports, empty
        /// notes, port 80 and DEX port "COM1".
        /// </summary>
        public static Config LoadBlankConfig() { return new Config(); }
    }

}
