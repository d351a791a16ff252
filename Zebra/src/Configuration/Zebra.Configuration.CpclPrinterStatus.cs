/*
 * Holds five public printer status flags, each of which starts as true.
 */
namespace Zebra.Configuration
{
	public class CpclPrinterStatus
	{
		public void CplcPrinterStatus()
		{
		}
		public bool IsReady = true;
		public bool HasPaper = true;
		public bool LatchClosed = true;
		public bool BatteryOK = true;
		public bool ResetBit = true;
	}
}
