/*
 * Holds a snapshot of device, application, server and clock details and converts it to and from
 * tab-separated key/value lines. GetLinesForDeviceLogDotTxt writes one "key\tvalue" line per
 * field. The constructor that takes lines reads them back into a dictionary and parses each known
 * key, falling back to "unknown", zero, version 0.0 or DateTime.MinValue when a key is absent. Two
 * other constructors build instances directly: one fills fixed placeholder values around a
 * supplied time, and the other takes versions and the data folder from a MobileCache and the clock
 * from the current time zone. Times are written and read with the shared DATETIME_FORMAT constant,
 * so both directions must keep using it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonTypes;
using sollevik;

namespace MobileDatabase
{
    /// <summary>
    /// A value type, so copies are independent; each constructor assigns every field explicitly.
    /// </summary>
    public struct DeviceLog
    {
        /// <summary>TRUE if running on a desktop</summary>
        public bool Simulator;
        /// <summary>DeviceType e.g. Win32, LG290, Palm700WZ, Psion5mx</summary>
        public string DeviceType;
        /// <summary>This computer name</summary>
        public string DeviceName;
        /// <summary>
        /// Removes "eoTouch." and then "eoTouchX." anywhere in ApplicationName, so
        /// "eoTouchX.Sample" becomes "Sample". The first Replace does not match that name because
        /// an X follows eoTouch. ApplicationName must be non-null, and the MobileCache constructor
        /// leaves it null.
        /// </summary>
        public string ApplicationNameWithoutEoTouchPrefix
        {
            get { return this.ApplicationName.Replace("eoTouch.", "").Replace("eoTouchX.", ""); } 
        }
        /// <summary>e.g. eoTouch.Sample</summary>
        public string ApplicationName;
        /// <summary>Version object: Major.Minor.Build.Revision</summary>
        public Version ApplicationVersion;
        /// <summary>eoTouch or eoTouchX</summary>
        public CrashReportManager.ePlatform GetApplication()
        {
            // The eoTouchX test must run first, because any name containing "eoTouchX" also
            // contains "eoTouch" and would otherwise be classed as eoTouch.
            if (this.ApplicationName.Contains("eoTouchX")) return CrashReportManager.ePlatform.eoTouchX;
            if (this.ApplicationName.Contains("eoTouch")) return CrashReportManager.ePlatform.eoTouch;
            return CrashReportManager.ePlatform.unknown;
        }
        /// <summary>e.g. "Microsoft Windows NT 6.2.9200.0"</summary>
        public string Platform;
        /// <summary>e.g. 6.2.9200.1</summary>
        public string PlatformVersionString;
        /// <summary>MobileWebSite</summary>
        public string MobileWebSite;
        /// <summary>MobileWebSitePortNumber e.g. 2222</summary>
        public int MobileWebSitePortNumber;
        /// <summary>TRUE if this connection was established including SSL</summary>
        public bool https;

        /// <summary>Version object: Major.Minor.Build.Revison</summary>
        public Version eoNetServiceVersion;
        /// <summary>Version object: Major.Minor.Build.Revison</summary>
        public Version DatabaseVersion;
        /// <summary>An employee name</summary>
        public string User;
        /// <summary>e.g. "//Mac/Shared Libraries/programs/eoTouchData/data"</summary>
        public string LocalDiskDrive;
        /// <summary>Installed memory in bytes, 0 if unknown</summary>
        public int InstalledMemory;
        /// <summary>0 if unknown</summary>
        public int NumberOfProcessors;
        /// <summary>
        /// LocalTime and UTCTime are written with DATETIME_FORMAT, which keeps whole seconds only
        /// and drops DateTimeKind, so after a round trip they lose sub-second parts and read back
        /// as Unspecified.
        /// </summary>
        public DateTime LocalTime;
        public DateTime UTCTime;
        public string TimeZone;
        public TimeSpan UTCOffset;

        /// <summary>
        /// Constructor used in unit testing
        /// </summary>
        /// <param name="fakeTime"></param>
        public DeviceLog(DateTime fakeTime)
        {
            Version v = new Version("17.1.1.0");

            this.Simulator = true;
            this.ApplicationName = "unknown";
            this.ApplicationVersion = v;
            this.DeviceType = "unknown";
            this.DeviceName = "unknown";
            this.Platform = "unknown";
            this.PlatformVersionString = v.ToString(4);
            this.MobileWebSite = "unknown";
            this.https = false;
            // Port 80 here, whereas the line-parsing constructor defaults a missing port to 0.
            this.MobileWebSitePortNumber = 80;
            this.eoNetServiceVersion = v;
            this.DatabaseVersion = v;
            this.User = "unknown";
            this.LocalDiskDrive = "unknown";
            this.InstalledMemory = 0;
            this.NumberOfProcessors = 0;
            this.LocalTime = fakeTime;
            // The result depends on fakeTime.Kind: a Utc value is kept as it is, while Local or
            // Unspecified values are shifted by the machine's offset, even though UTCOffset is set
            // to zero below.
            this.UTCTime = fakeTime.ToUniversalTime();
            this.TimeZone = "unknown";
            this.UTCOffset = TimeSpan.Zero;
        }
        /// <summary>
        /// enumerates the device log 
        /// by outputting strings of the form "key \tab value"
        /// </summary>
        public IEnumerable<string> GetLinesForDeviceLogDotTxt()
        {
            // Lines come out in a fixed order, but the reading constructor matches by key, so
            // order does not matter on the way back. Booleans print as "True" or "False", which
            // bool.Parse accepts, and a null string or Version field prints as an empty value.
            yield return "Simulator\t" + this.Simulator;
            yield return "DeviceType\t" + this.DeviceType;
            yield return "DeviceName\t" + this.DeviceName;
            yield return "ApplicationName\t" + this.ApplicationName;
            yield return "ApplicationVersion\t" + this.ApplicationVersion;
            yield return "Platform\t" + this.Platform;
            yield return "PlatformVersionString\t" + this.PlatformVersionString;
            yield return "MobileWebSite\t" + this.MobileWebSite;
            yield return "https\t" + this.https;
            yield return "MobileWebSitePortNumber\t" + this.MobileWebSitePortNumber;
            yield return "eoNetServiceVersion\t" + this.eoNetServiceVersion;
            yield return "DatabaseVersion\t" + this.DatabaseVersion;
            yield return "User\t" + this.User;
            yield return "LocalDiskDrive\t" + this.LocalDiskDrive;
            yield return "InstalledMemory\t" + this.InstalledMemory;
            yield return "NumberOfProcessors\t" + this.NumberOfProcessors;
            yield return "LocalTime\t" + this.LocalTime.ToString(DATETIME_FORMAT);
            yield return "UTCTime\t" + this.UTCTime.ToString(DATETIME_FORMAT);
            yield return "TimeZone\t" + this.TimeZone;
            // TimeSpan.ToString gives the constant format, for example "-05:00:00", which
            // TimeSpan.Parse reads back.
            yield return "UTCOffset\t" + this.UTCOffset.ToString();
        }
        //DateTime.ToString("yyyyMMdd") works on win32, cp60em, linux, and LG1901
        const string DATETIME_FORMAT = "yyyyMMdd:HHmmss";

        public DeviceLog(IEnumerable<string> lines)
        {
           // Only lines that split into exactly two parts are kept, so a line without a tab, or
           // one whose value itself contains a tab, is dropped silently. ToDictionary throws
           // ArgumentException if the same key appears on two kept lines.
           Dictionary<string,string> dict = lines
               .Select(x => x.Split('\t'))
               .Where(x => x.Length == 2)
               .ToDictionary(x => x[0], x => x[1]);

            // bool.Parse throws FormatException for anything other than true or false in any
            // letter case, so a present but malformed value fails the whole construction.
            this.Simulator = dict.ContainsKey("Simulator") ? bool.Parse(dict["Simulator"]) : false;
            this.ApplicationName = dict.GetOrDefault("ApplicationName", "unknown");
            // A null version written out becomes an empty value, which is read back as version
            // 0.0.
            this.ApplicationVersion = dict.ContainsKey("ApplicationVersion") && dict["ApplicationVersion"].Length > 0 ? new Version(dict["ApplicationVersion"])
                : new Version(0, 0);
            this.DeviceType = dict.GetOrDefault("DeviceType", "unknown");
            this.DeviceName = dict.GetOrDefault("DeviceName", "unknown");
            this.Platform = dict.GetOrDefault("Platform", "unknown");
            this.PlatformVersionString = dict.GetOrDefault("PlatformVersionString", "unknown");
            this.MobileWebSite = dict.GetOrDefault("MobileWebSite", "unknown");
            this.https = dict.ContainsKey("https") ? bool.Parse(dict["https"]) : false;
            // int.Parse throws on an empty or non-numeric value; a missing key gives port 0.
            this.MobileWebSitePortNumber = dict.ContainsKey("MobileWebSitePortNumber") ? int.Parse(dict["MobileWebSitePortNumber"]) : 0;
            // Unlike ApplicationVersion above, only key presence is checked here, so a value that
            // is present must be a parsable version string or the Version constructor throws.
            this.eoNetServiceVersion = dict.ContainsKey("eoNetServiceVersion") ? new Version(dict["eoNetServiceVersion"])
                : new Version(0,0);
            this.DatabaseVersion = dict.ContainsKey("DatabaseVersion") ? new Version(dict["DatabaseVersion"])
                : new Version(0,0);
            this.User = dict.GetOrDefault("User", "unknown");
            this.LocalDiskDrive = dict.GetOrDefault("LocalDiskDrive", "unknown");
            this.InstalledMemory = dict.ContainsKey("InstalledMemory") ? int.Parse(dict["InstalledMemory"]) : 0;
            this.NumberOfProcessors = dict.ContainsKey("NumberOfProcessors") ? int.Parse(dict["NumberOfProcessors"]) : 0;
            // With a null provider ParseExact uses the current culture, and the text must match
            // DATETIME_FORMAT exactly, including the colon between the date and time parts.
            this.LocalTime = dict.ContainsKey("LocalTime") ? DateTime.ParseExact(dict["LocalTime"], DATETIME_FORMAT, null)
                : DateTime.MinValue;
            this.UTCTime = dict.ContainsKey("UTCTime") ? DateTime.ParseExact(dict["UTCTime"], DATETIME_FORMAT, null)
                : DateTime.MinValue;
            this.TimeZone = dict.GetOrDefault("TimeZone", "unknown");
            this.UTCOffset = dict.ContainsKey("UTCOffset") ? TimeSpan.Parse(dict["UTCOffset"]) : TimeSpan.Zero; 
        }
        /// <summary>Constructor if no HandheldDevice.lib--for creating crash reports on Symbols and older Windows CE PDA and PC</summary>
        public DeviceLog(MobileCache cache)
        {
            // A null cache gives version 0.0 and "unknown" for the three cache-derived fields.
            this.eoNetServiceVersion = cache == null ? new Version(0, 0) : cache.MobileDownload.HandheldRecord.EoNetServiceVersion;
            this.DatabaseVersion = cache == null ? new Version(0, 0) : cache.MobileDownload.HandheldRecord.DatabaseVersion;
            this.LocalDiskDrive = cache == null ? "unknown" : cache.MobileFolders.DataFolder;

            TimeZone timeZone = System.TimeZone.CurrentTimeZone;
            this.LocalTime = DateTime.Now;
            // UTCTime and UTCOffset are both derived from the single LocalTime reading, so the
            // three values stay consistent even if the clock ticks between statements.
            this.UTCTime = timeZone.ToUniversalTime(this.LocalTime);
            this.UTCOffset = timeZone.GetUtcOffset(this.LocalTime);
            // Picks the daylight or the standard zone name, depending on whether LocalTime falls
            // within daylight saving time.
            this.TimeZone = timeZone.IsDaylightSavingTime(this.LocalTime) ? timeZone.DaylightName : timeZone.StandardName;

            this.Simulator = false;
            // These fields are left null or zero for the caller to fill in. If they stay null,
            // GetLinesForDeviceLogDotTxt writes empty values, and the reading constructor turns an
            // empty ApplicationVersion into 0.0.
            this.ApplicationName = null;
            this.ApplicationVersion = null;
            this.DeviceType = null;
            this.DeviceName = null;
            this.Platform = null;
            this.PlatformVersionString = null;
            this.MobileWebSite = null;
            this.MobileWebSitePortNumber = 0;
            this.https = false;
            this.User = null;
            this.InstalledMemory = 0;
            this.NumberOfProcessors = 0;
        }
    }
}
