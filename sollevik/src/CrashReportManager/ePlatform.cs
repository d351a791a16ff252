namespace CrashReportManager {

	/// <summary>
	/// The application a crash report or device log came from (DeviceLog.GetApplication).
	/// </summary>
	public enum ePlatform {
		unknown,
		eoTouch,
		eoTouchX,
	}
}
