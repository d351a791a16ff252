/*
 * Lists the serial port names the system reports, returning false instead of throwing if that
 * fails.
 */
using System.Windows.Forms;
using System.IO.Ports;

namespace Zebra.Communication
{
	public class Ports
	{
		public static bool GetSerialPortNames(ref string[] saPortNames)
		{
			try
			{
				SerialPort sp = new SerialPort();
				saPortNames = SerialPort.GetPortNames();
				return true;
			}
			catch
			{
				return false;
			}
		}

	}
}
