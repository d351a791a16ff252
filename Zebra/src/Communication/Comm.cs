using System.Windows.Forms;
using System.IO;
using System.IO.Ports;

namespace Zebra.Communication
{
    /// <summary>
    /// Provides:
    ///     Communication capabilities
    /// These methods are supported for the following protocols: 
    ///     TCP, Bluetooth, Serial RS232, and USB.
    /// </summary>
    public class Comm : ICommunication
    {
        #region fields
		private TcpComm _tcpComm;
		private SerialComm _serialComm;
		private SerialComm _btComm;
		private SerialComm _usbComm;
        private CommConfig _commConfig;
        #endregion

        /// <summary>
        /// Chooses how a receive decides it has finished: a second double quote, a space, LF then
        /// CR, or the maximum length.
        /// </summary>
        public enum ReceiveType { DoubleQuoteDelimited = 1, SpaceTerminated = 2, CrLfTerminated = 3, FixedLength = 4, variableLength = 5 };

        // Allow read-only access to the communications configuration information
        internal CommConfig cf { get { return _commConfig; } }

        /// <summary>
        /// Constructor that uses the passed-in CommConfig object
        /// to create the correct communication instance
        /// </summary>
        public Comm(CommConfig commConfig)
        {
            _commConfig = commConfig; // save the config information
            switch (_commConfig.CommunicationMode)
            {
                case (int)CommConfig.ConnectionMode.TCPIP:
                    _tcpComm = new TcpComm();
                    break;

                case (int)CommConfig.ConnectionMode.Bluetooth:
					// Bluetooth and USB use the same SerialComm type as the cable connection,
					// because all of them are opened as COM ports.
					_btComm = new SerialComm();
                    break;

                case (int)CommConfig.ConnectionMode.USB:
					_usbComm = new SerialComm();
                    break;

                case (int)CommConfig.ConnectionMode.Serial:
					_serialComm = new SerialComm();
                    break;

                default: /* bad parameters */
                    // An unknown mode is reset to None in the caller's own config object, so each
                    // later call falls through to its default branch.
                    _commConfig.CommunicationMode = (int)CommConfig.ConnectionMode.None;
                    break;
            }
        }

        #region properties
        /// <summary>
        /// The timeout interval for reading data.  Supported by
        /// TCP/IP, serial, and USB connections.
        /// </summary>
        public int ReceiveTimeout
        {
            // With mode None the timeouts read as 0 and setting them does nothing.
            get
            {
                switch (_commConfig.CommunicationMode)
                {
                    case (int)CommConfig.ConnectionMode.TCPIP:
                        return _tcpComm.ReceiveTimeout;
                    case (int)CommConfig.ConnectionMode.Bluetooth:
                        return _btComm.ReceiveTimeout;
                    case (int)CommConfig.ConnectionMode.USB:
						return _usbComm.ReceiveTimeout;
                    case (int)CommConfig.ConnectionMode.Serial:
						return _serialComm.ReceiveTimeout;
                    default:
                        return 0;
                }

            }
            set
            {
                switch (_commConfig.CommunicationMode)
                {
                    case (int)CommConfig.ConnectionMode.TCPIP:
						_tcpComm.ReceiveTimeout = value; break;
                    case (int)CommConfig.ConnectionMode.Bluetooth:
						_btComm.ReceiveTimeout = value; break;
                    case (int)CommConfig.ConnectionMode.USB:
                        _usbComm.ReceiveTimeout = value; break;
                    case (int)CommConfig.ConnectionMode.Serial:
                        _serialComm.ReceiveTimeout = value; break;
                }
            }
        }

        /// <summary>
        /// The timeout interval for sending data.  Supported by
        /// TCP/IP, serial, and USB connections.
        /// </summary>
        public int SendTimeout
        {
            get
            {
                switch (_commConfig.CommunicationMode)
                {
                    case (int)CommConfig.ConnectionMode.TCPIP:
                        return _tcpComm.SendTimeout;
                    case (int)CommConfig.ConnectionMode.Bluetooth:
                        return _btComm.SendTimeout;
                    case (int)CommConfig.ConnectionMode.USB:
						return _usbComm.SendTimeout;
                    case (int)CommConfig.ConnectionMode.Serial:
						return _serialComm.SendTimeout;
                    default:
                        return 0;
                }

            }
            set
            {
                switch (_commConfig.CommunicationMode)
                {
                    case (int)CommConfig.ConnectionMode.TCPIP:
						_tcpComm.SendTimeout = value; break;
                    case (int)CommConfig.ConnectionMode.Bluetooth:
						_btComm.SendTimeout = value; break;
                    case (int)CommConfig.ConnectionMode.USB:
						_usbComm.SendTimeout = value; break;
                    case (int)CommConfig.ConnectionMode.Serial:
						_serialComm.SendTimeout = value; break;
                }
            }
        }
        #endregion 

        #region public methods
        /// <summary>
        /// Accepts a <see cref="System.Windows.Forms.ListBox">
        /// System.Windows.Forms.ListBox</see> object to capture and display
        /// feedback.
        /// </summary>
        /// <param name="lstBoxFeedBack">
        /// The system listbox for capturing and displaying feedback.</param>
        public void SetFeedBack(ref ListBox lstBoxFeedBack)
        {
            // With mode None the feedback target is quietly ignored.
            switch (_commConfig.CommunicationMode)
            {
                case (int)CommConfig.ConnectionMode.TCPIP:
					_tcpComm.SetFeedBack(ref lstBoxFeedBack); break;
                case (int)CommConfig.ConnectionMode.Bluetooth:
						_btComm.SetFeedBack(ref lstBoxFeedBack); break;
                case (int)CommConfig.ConnectionMode.USB:
                    _usbComm.SetFeedBack(ref lstBoxFeedBack); break;
                case (int)CommConfig.ConnectionMode.Serial:
					_serialComm.SetFeedBack(ref lstBoxFeedBack); break;
            }
        }

        /// <summary>
        /// Accepts a string to capture feedback.
        /// </summary>
        /// <param name="sFeedBack">
        /// The string for capturing feedback.</param>
        /// <remarks>
        /// This feedback method is provided for backward compatibility with
        /// previous version of this class.
        /// </remarks>
        public void SetFeedBack(ref string sFeedBack)
        {
            switch (_commConfig.CommunicationMode)
            {
                case (int)CommConfig.ConnectionMode.TCPIP:
					_tcpComm.SetFeedBack(ref sFeedBack); break;
                case (int)CommConfig.ConnectionMode.Bluetooth:
						_btComm.SetFeedBack(ref sFeedBack); break;
                case (int)CommConfig.ConnectionMode.USB:
                    _usbComm.SetFeedBack(ref sFeedBack); break;
                case (int)CommConfig.ConnectionMode.Serial:
					_serialComm.SetFeedBack(ref sFeedBack); break;
            }
        }

        /// <summary>
        /// Closes the connection which was opened with one of the connect methods.
        /// </summary>
        /// <remarks>
        /// Make sure you successfully opened the connection with one of the open methods
        /// before attempting to close it. For example it will generate an exception if 
        /// you attempt to close TCP connection that you never successfully made.
        /// </remarks>
        public void Close()
        {
            // With mode None, Close does nothing.
            switch (_commConfig.CommunicationMode)
            {
                case (int)CommConfig.ConnectionMode.TCPIP:
					_tcpComm.Close(); break;
                case (int)CommConfig.ConnectionMode.Bluetooth:
						_btComm.Close(); break;
                case (int)CommConfig.ConnectionMode.USB:
                    _usbComm.Close(); break;
                    
            //Because buffer size is so small on some printers, if the connection
            //is terminated right after the send, it can trash the last of the data sent.
                case (int)CommConfig.ConnectionMode.Serial:
					// Closing the serial cable waits a further 800 ms after the port is closed, on
					// top of the delay SerialComm already applies inside its own Close.
					_serialComm.Close(); 
                    System.Threading.Thread.Sleep(800); // give the Serial Comm time to actually send the last bytes
                    break;
            }
        }

        /// <summary>
        /// Sends the specified data to the printer.
        /// </summary>
        /// <remarks>
        /// Data will be sent using the format specified at the time the connection was 
        /// created; no data conversion is performed by this method.
        /// </remarks>
        public bool Send(byte[] byteData, int len)
        {
            // Every Send overload returns false when no transport exists, the same result as a
            // failed send.
            switch (_commConfig.CommunicationMode)
            {
                case (int)CommConfig.ConnectionMode.TCPIP:
                    return _tcpComm.Send(byteData, len);
                case (int)CommConfig.ConnectionMode.Bluetooth:
					return _btComm.Send(byteData, len);
                case (int)CommConfig.ConnectionMode.USB:
					return _usbComm.Send(byteData, len);
                case (int)CommConfig.ConnectionMode.Serial:
					return _serialComm.Send(byteData, len);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Sends the specified data to the printer.
        /// </summary>
        /// <remarks>
        /// Data will be sent using the format specified at the time the connection was 
        /// created; no data conversion is performed by this method.
        /// </remarks>
        public bool Send(byte[] byteData, int offset, int len)
        {
            switch (_commConfig.CommunicationMode)
            {
                case (int)CommConfig.ConnectionMode.TCPIP:
                    return _tcpComm.Send(byteData, offset, len);
                case (int)CommConfig.ConnectionMode.Bluetooth:
                    return _btComm.Send(byteData, offset, len);
                case (int)CommConfig.ConnectionMode.USB:
                    return _usbComm.Send(byteData, offset, len);
                case (int)CommConfig.ConnectionMode.Serial:
                    return _serialComm.Send(byteData, offset, len);
                default:
                    return false;
            }
        }
		/// <summary>
		/// This is similar to the method with the same name above,
		/// however, it can only write ASCII text data.  Binary
		/// mode must be used for binary data or when using fonts.
		/// </summary>
		/// <param name="str">Sets the string passed to that has been
		/// encoded and should be text only.</param>
		/// <returns>True / False for success / failure</returns> 
		public bool Send(string str)
		{
			switch (_commConfig.CommunicationMode)
			{
				case  (int)CommConfig.ConnectionMode.TCPIP:
					return _tcpComm.Send(str);
				case (int)CommConfig.ConnectionMode.Bluetooth:
					return _btComm.Send(str);
				case (int)CommConfig.ConnectionMode.USB:
					return _usbComm.Send(str);
				case (int)CommConfig.ConnectionMode.Serial:
                    return _serialComm.Send(str);
				default:
					return false;
			}
		}

        /// <summary>
        /// Sends the specified data to the printer.
        /// </summary>
        /// <remarks>
        /// Data will be sent using the format specified at the time the connection was 
        /// created; no data conversion is performed by this method.
        /// </remarks>
        public bool Send(Stream stream, int offset, int count)
        {
            switch (_commConfig.CommunicationMode)
            {
                case (int)CommConfig.ConnectionMode.TCPIP:
                    return _tcpComm.Send(stream, offset, count);
                case (int)CommConfig.ConnectionMode.Bluetooth:
					return _btComm.Send(stream, offset, count);
                case (int)CommConfig.ConnectionMode.USB:
					return _usbComm.Send(stream, offset, count);
                case (int)CommConfig.ConnectionMode.Serial:
					return _serialComm.Send(stream, offset, count);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Sends a file to the printer.
        /// </summary>
        /// <remarks>
        /// Data will be sent using the format specified at the time the connection was 
        /// created; no data conversion is performed by this method.
        /// </remarks>
        public bool SendFile(string fileName)
        {
            switch (_commConfig.CommunicationMode)
            {
                case (int)CommConfig.ConnectionMode.TCPIP:
                    return _tcpComm.SendFile(fileName);
                case (int)CommConfig.ConnectionMode.Bluetooth:
					return _btComm.SendFile(fileName);
                case (int)CommConfig.ConnectionMode.USB:
					return _usbComm.SendFile(fileName);
                case (int)CommConfig.ConnectionMode.Serial:
					return _serialComm.SendFile(fileName);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Receives data using the method stated.
        /// </summary>
        /// <remarks>
        /// This Receive method can be used on data that is received as a string.
        /// </remarks>
        /// <returns>The length of the data received, not counting any termination character.</returns> 
        public int Receive(ref string str, ReceiveType receiveType, int iMaxReceiveLength)
        {
            // Returns 0 and leaves the buffer untouched when no transport exists, so callers
            // cannot tell this apart from a timeout with no data.
            switch (_commConfig.CommunicationMode)
            {
                case (int)CommConfig.ConnectionMode.TCPIP:
                    return _tcpComm.Receive(ref str, receiveType, iMaxReceiveLength);
                case (int)CommConfig.ConnectionMode.Bluetooth:
					return _btComm.Receive(ref str, receiveType, iMaxReceiveLength);
                case (int)CommConfig.ConnectionMode.USB:
					return _usbComm.Receive(ref str, receiveType, iMaxReceiveLength);
                case (int)CommConfig.ConnectionMode.Serial:
					return _serialComm.Receive(ref str, receiveType, iMaxReceiveLength);
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Receives data using the method stated.
        /// </summary>
        /// <remarks>
        /// This Receive method can be used on data that is received as bytes.
        /// </remarks>
        /// <returns>The length of the data received, not counting any termination character.</returns> 
        public int Receive(ref byte[] byteArray, ReceiveType receiveType, int iMaxReceiveLength)
        {
            switch (_commConfig.CommunicationMode)
            {
                case (int)CommConfig.ConnectionMode.TCPIP:
                    return _tcpComm.Receive(ref byteArray, receiveType, iMaxReceiveLength);
                case (int)CommConfig.ConnectionMode.Bluetooth:
					return _btComm.Receive(ref byteArray, receiveType, iMaxReceiveLength);
                case (int)CommConfig.ConnectionMode.USB:
					return _usbComm.Receive(ref byteArray, receiveType, iMaxReceiveLength);
                case (int)CommConfig.ConnectionMode.Serial:
					return _serialComm.Receive(ref byteArray, receiveType, iMaxReceiveLength);
                default:
                    return 0;
            }
        }

        /// <summary>
        /// This method combines the Send and Receive methods into a
        /// single call.  It ensures that the Send and Receive don't
        /// get interrupted by other method calls.
        /// </summary>
        /// <returns>Length of the data received in bytes, not counting any termination character.</returns> 
        public int SendAndReceive(string sSend, ref string sReceive, ReceiveType receiveType, int iMaxReceiveLength)
        {
            // The string form goes to SerialComm, which empties its input buffer first so stale
            // bytes from the printer are not read as the reply.
            switch (_commConfig.CommunicationMode)
            {
                case (int)CommConfig.ConnectionMode.TCPIP:
                    return _tcpComm.SendAndReceive(sSend, ref sReceive, receiveType, iMaxReceiveLength);
                case (int)CommConfig.ConnectionMode.Bluetooth:
                    return _btComm.SendAndReceive(sSend, ref sReceive, receiveType, iMaxReceiveLength);
                case (int)CommConfig.ConnectionMode.USB:
					return _usbComm.SendAndReceive(sSend, ref sReceive, receiveType, iMaxReceiveLength);
                case (int)CommConfig.ConnectionMode.Serial:
                    return _serialComm.SendAndReceive(sSend, ref sReceive, receiveType, iMaxReceiveLength);
                default:
                    return 0;
            }
        }

        /// <summary>
        /// This method combines the Send and Receive methods into a
        /// single call.  It ensures that the Send and Receive don't
        /// get interrupted by other method calls.
        /// </summary>
        /// <returns>Length of the data received in bytes, not counting any termination character.</returns> 
        public int SendAndReceive(byte[] bySend, int bySendLength, ref byte[] byReceive, ReceiveType receiveType, int iMaxReceiveLength)
        {
            switch (_commConfig.CommunicationMode)
            {
                case (int)CommConfig.ConnectionMode.TCPIP:
                        return _tcpComm.SendAndReceive(bySend, bySendLength, ref byReceive, receiveType, iMaxReceiveLength);
                case (int)CommConfig.ConnectionMode.Bluetooth:
					return _btComm.SendAndReceive(bySend, bySendLength, ref byReceive, receiveType, iMaxReceiveLength);
                case (int)CommConfig.ConnectionMode.USB:
					return _usbComm.SendAndReceive(bySend, bySendLength, ref byReceive, receiveType, iMaxReceiveLength);
                case (int)CommConfig.ConnectionMode.Serial:
					return _serialComm.SendAndReceive(bySend, bySendLength, ref byReceive, receiveType, iMaxReceiveLength);
                default:
                    return 0;
            }
        }


        /// <summary>
        /// Connects to the printer using the parameters stored in the CommConfig object.
        /// </summary>
        /// <returns>True/False for success/failure</returns>
        public bool Connect()
        {
            // Each mode reads its own fields from the config. Bluetooth and USB pass null as the
            // baud rate, so the rate of the port stays as it is.
            switch (_commConfig.CommunicationMode)
            {
                case (int)CommConfig.ConnectionMode.TCPIP:
                    return _tcpComm.Connect(_commConfig.IpAddress, _commConfig.TcpPort);
                case (int)CommConfig.ConnectionMode.Bluetooth:
					return _btComm.Connect(_commConfig.BtPort, null);
                case (int)CommConfig.ConnectionMode.USB:
					return _usbComm.Connect(_commConfig.UsbPort, null);
                case (int)CommConfig.ConnectionMode.Serial:
                    {

                        // After a successful serial connect there is a 500 ms pause before
                        // returning, giving the printer time to settle. The overload below that
                        // takes explicit parameters does not pause.
                        bool success = _serialComm.Connect(_commConfig.SerialPort, _commConfig.SerialPortBaudRate);
                        if (success)
                            System.Threading.Thread.Sleep(500);
                        return success;
                    }
                default:
                    return false;
            }
        }

        /// <summary>
        /// Connects to the printer using the port and port parameter specified.
        /// </summary>
        /// <remarks>
        /// For printers with Bluetooth radios, USB ports and serial ports, the mfi port can be passed in the first
        /// parameter and is the port initialized by the printer's initialization file or wizard file.  In some cases
        /// this port may be different depending on where the printers has been used or configured.  BT and USB can
        /// pass null for the second parameter. The Serial port requires the COM port of the PC be specified in the
        /// first parameter and the baud rate of the printer for the second parameter.
        /// </remarks>
        /// <returns>True/False for success/failure</returns>

        public bool Connect(string sIpAddressOrCommPortName, string sTcpPortOrBaudRate)
        {
            switch (_commConfig.CommunicationMode)
            {
                case (int)CommConfig.ConnectionMode.TCPIP:
                    // The same two arguments mean an address and port for TCP, and a COM port name
                    // and baud rate for serial. The second argument is dropped for Bluetooth and
                    // USB.
                    return _tcpComm.Connect(sIpAddressOrCommPortName, sTcpPortOrBaudRate);
                case (int)CommConfig.ConnectionMode.Bluetooth:
					return _btComm.Connect(sIpAddressOrCommPortName, null);
                case (int)CommConfig.ConnectionMode.USB:
					return _usbComm.Connect(sIpAddressOrCommPortName, null);
                case (int)CommConfig.ConnectionMode.Serial:
                    return _serialComm.Connect(sIpAddressOrCommPortName, sTcpPortOrBaudRate);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Checks the internal parameters of the CommConfig object.
        /// </summary>
        /// <returns>True/False for valid/invalid parameters</returns>
        public bool CheckConnectionParams()
        {
            // Checks only the configured values; it opens nothing, and with mode None it returns
            // false.
            switch (_commConfig.CommunicationMode)
            {
                case (int)CommConfig.ConnectionMode.TCPIP:
                    return _tcpComm.CheckConnectionParams(_commConfig.IpAddress, _commConfig.TcpPort);
                case (int)CommConfig.ConnectionMode.Bluetooth:
					return _btComm.CheckConnectionParams(_commConfig.BtPort, null);
                case (int)CommConfig.ConnectionMode.USB:
					return _usbComm.CheckConnectionParams(_commConfig.UsbPort, null);
                case (int)CommConfig.ConnectionMode.Serial:
                    return _serialComm.CheckConnectionParams(_commConfig.SerialPort, _commConfig.SerialPortBaudRate);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Checks the internal parameters of the CommConfig object and the file passed on.
        /// </summary>
        /// <returns>True/False for valid/invalid parameters</returns>
        public bool CheckConnectionParams(string sFileName)
        {
            switch (_commConfig.CommunicationMode)
            {
                case (int)CommConfig.ConnectionMode.TCPIP:
                    return _tcpComm.CheckConnectionParams(_commConfig.IpAddress, _commConfig.TcpPort, sFileName);
                case (int)CommConfig.ConnectionMode.Bluetooth:
					return _btComm.CheckConnectionParams(_commConfig.BtPort, null, sFileName);
                case (int)CommConfig.ConnectionMode.USB:
					return _usbComm.CheckConnectionParams(_commConfig.UsbPort, null, sFileName);
                case (int)CommConfig.ConnectionMode.Serial:
                    return _serialComm.CheckConnectionParams(_commConfig.SerialPort, _commConfig.SerialPortBaudRate, sFileName);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Checks the validity of the file passed on.
        /// </summary>
        /// <returns>True/False for valid / invalid file parameters</returns>
        public bool CheckFileParam(string sFileName)
        {
            switch (_commConfig.CommunicationMode)
            {
                case (int)CommConfig.ConnectionMode.TCPIP:
                    return _tcpComm.CheckFileParam(sFileName);
                case (int)CommConfig.ConnectionMode.Bluetooth:
					return _btComm.CheckFileParam(sFileName);
                case (int)CommConfig.ConnectionMode.USB:
					return _usbComm.CheckFileParam(sFileName);
                case (int)CommConfig.ConnectionMode.Serial:
					return _serialComm.CheckFileParam(sFileName);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns whether we are currently connected to the printer or not.
        /// </summary>
        /// <returns>True/False</returns>
        public bool IsConnected
        {
            get
            {
                switch (_commConfig.CommunicationMode)
                {
                    case (int)CommConfig.ConnectionMode.TCPIP:
                        return _tcpComm.IsConnected;
                    case (int)CommConfig.ConnectionMode.Bluetooth:
                        return _btComm.IsConnected;
                    case (int)CommConfig.ConnectionMode.USB:
                        return _usbComm.IsConnected;
                    case (int)CommConfig.ConnectionMode.Serial:
                        return _serialComm.IsConnected;
                    default:
                        return false;
                }
            }
        }
        #endregion


    }
}
