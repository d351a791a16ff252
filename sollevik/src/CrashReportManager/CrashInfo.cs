/*
 * Holds one received crash report as a bag of settable properties, with no validation or defaults
 * beyond the language's own, and renders a short text summary of its mail and error fields through
 * ToString.
 */
namespace CrashReportManager {

	/// <summary>
	/// This class holds the info about a crash that's been received and it can be set by anybody to stor crash info, not just CrashReportManager
	/// </summary>
	public class CrashInfo {
		public int InstanceID { get; set; }
		public string Subject { get; set; }
		public string Sender { get; set; }
		public string Recipients { get; set; }
		public System.DateTime ReceiptDate { get; set; }
		public string AdditionalInformation { get; set; }
		public string ErrorMessage { get; set; }
		/// <summary>
		/// Nullable, unlike ReceiptDate, so a report can carry no error time, while ReceiptDate
		/// always has a value and is DateTime.MinValue if never set.
		/// </summary>
		public System.DateTime? ErrorTime { get; set; }
		public string StackTrace { get; set; }
		public int StackTraceID { get; set; }
		public string PluginInfo { get; set; }
		public string SolleVikProgramFile { get; set; }
		public string AppMode { get; set; }
		public string AppVersion { get; set; }
		public string PeakWorkingSet { get; set; }
		public int RunningInstances { get; set; }
		public string Company { get; set; }
		public string DatabaseNumber { get; set; }
		public string DatabaseVersion { get; set; }
		public string LoggedInUser { get; set; }
		public string DatabaseName { get; set; }
		public string Server { get; set; }
		public string ServerVersion { get; set; }
		public string Workstation { get; set; }
		public string DeviceName { get; set; }
		public string DevicePlatform { get; set; }
		public string DevicePlatformVersion { get; set; }
		public string EoNetServiceVersion { get; set; }
		public int NumberOfProcessors { get; set; }
		public int InstalledMemory { get; set; }
		public int MemoryInUse { get; set; }
		public string WindowsVersion { get; set; }
		public string NETRunTime { get; set; }
		public string LocalDiskDrive { get; set; }
		public string EmailBody { get; set; }
		public byte[] CrashArchive { get; set; }
		public bool IsSolleVikError { get; set; }
		public ePlatform Platform { get; set; }
		public string MobileWebsiteAndPortNumber { get; set; }
		public string HandheldString { get; set; }
		public string ExtraInfoBlob { get; set; }

		public override string ToString() {
			// Uses CRLF line breaks and dashed separators; only seven properties appear, and
			// placeholders {0} to {6} must stay in step with the argument order on the next line.
			string msgFmt = "{0}\r\nFrom: {1}\r\nReceived: {2}\r\nAdditional info: {3}\r\n-----\r\nError message: {4}\r\n-----\r\nStack trace: {5}\r\n-----\r\nPluginInfo: {6}";
			// Null string properties format as empty text, and ReceiptDate is rendered in the
			// current culture's default date format.
			return string.Format(msgFmt, Subject, Sender, ReceiptDate, AdditionalInformation, ErrorMessage, StackTrace, PluginInfo);
		}
	}
}
