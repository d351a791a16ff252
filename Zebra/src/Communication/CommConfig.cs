/*
 * Holds the settings that Comm reads to choose and open a connection: a mode number that matches
 * the ConnectionMode values, plus string settings for TCP, Bluetooth, USB and serial. Every string
 * setter turns null into an empty string, so readers never get null. Comm's constructor resets
 * CommunicationMode to None when it does not recognize the mode.
 */
namespace Zebra.Communication
{
	public class CommConfig
	{
        public enum ConnectionMode	{ None = 0, TCPIP = 1, Bluetooth = 2, Serial = 3, USB = 4 };

		public enum TcpParams { DefaultPrinterTcpPort = 6101 };

		/// <summary>
		/// Kept as an int rather than the enum, so Comm compares it with (int) casts of
		/// ConnectionMode; 0 is None.
		/// </summary>
		public int CommunicationMode = 0;

		private string _sIpAddress = "";
		public string IpAddress
		{
			get { return _sIpAddress; }
			set
			{
				// Null is stored as "", so validation that treats null specially never sees it; an
				// unset SerialPortBaudRate is "", which the serial baud check rejects because it
				// is not in its list.
				if (value == null)
				{ _sIpAddress = ""; }
				else
				{ _sIpAddress = value; }
			}
		}

		private string _sTcpPort = "";
		public string TcpPort
		{
			get { return _sTcpPort; }
			set
			{
				if (value == null)
				{ _sTcpPort = ""; }
				else
				{ _sTcpPort = value; }
			}
		}

		/// <summary>
		/// Comm never reads this; Bluetooth connects through BtPort.
		/// </summary>
		private string _sBtAddress = "";
		public string BtAddress
		{
			get { return _sBtAddress; }
			set
			{
				if (value == null)
				{ _sBtAddress = ""; }
				else
				{ _sBtAddress = value; }
			}
		}

		private string _sBtPort = "";
		public string BtPort
		{
			get { return _sBtPort; }
			set
			{
				if (value == null)
				{ _sBtPort = ""; }
				else
				{ _sBtPort = value; }
			}
		}

		private string _sUsbPort = "";
		public string UsbPort
		{
			get { return _sUsbPort; }
			set
			{
				if (value == null)
				{ _sUsbPort = ""; }
				else
				{ _sUsbPort = value; }
			}
		}

		private string _sSerialPort = "";
		public string SerialPort
		{
			get { return _sSerialPort; }
			set
			{
				if (value == null)
				{ _sSerialPort = ""; }
				else
				{ _sSerialPort = value; }
			}
		}

		private string _sSerialPortBaudRate = "";
		public string SerialPortBaudRate
		{
			get { return _sSerialPortBaudRate; }
			set
			{
				if (value == null)
				{ _sSerialPortBaudRate = ""; }
				else
				{ _sSerialPortBaudRate = value; }
			}
		}

		public CommConfig() { ; }

		public string CommunicationModeName
		{
			get
			{
				// Any value outside the four known modes, including 0, gives "None".
				switch (CommunicationMode)
				{

					case (int)ConnectionMode.TCPIP:
						return "TCP/IP";
					case (int)ConnectionMode.Bluetooth:
						return "Bluetooth";
					case (int)ConnectionMode.USB:
						return "USB";
					case (int)ConnectionMode.Serial:
						return "Serial(RS232)";
					default:
						return "None";
				}
			}
		}


	}
}
