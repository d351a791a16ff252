/*
 * Runs smart card operations over a printer connection. Each constructor connects through a
 * private CommConnectionHelper and sets a reply timeout of 5000 ms. DoSmartCardOperation sends an
 * S-CARD command, with data optionally prefixed by its length, and then reads the reply into the
 * caller's buffer. The enum overload turns the operation into its name through iOperation and
 * sOperation, and the string overload then sends that name. The operation methods leave the
 * connection open; Close shuts it.
 */
using System.Windows.Forms;
namespace Zebra.Printing
{
	public class CpclSmartCardSession
	{
		public enum SmartCardOperation
		{
			CT_ATR,
			CT_DATA,
			CT_CLOSE
		}
		public CpclPrinterTimer Reader;
		private Zebra.Communication.CommConnectionHelper CommHelper = new Zebra.Communication.CommConnectionHelper();
		private int _iOperation;
		/// <summary>
		/// This array is indexed by the enum's integer value, so its order must match
		/// SmartCardOperation.
		/// </summary>
		private static string[] _OperationNames = new string[]
		{
			"CT_ATR",
			"CT_DATA",
			"CT_CLOSE"
		};
		private string _sOperation = "";
		private string _Command = "";
		public CpclSmartCardSession(Zebra.Communication.CommConfig commConfig)
		{
			this.CommHelper.ConnectConditional(commConfig);
			this.Reader = new CpclPrinterTimer();
			this.Reader.TimeoutMS = 5000;
		}
		public CpclSmartCardSession(Zebra.Communication.CommConfig commConfig, ref ListBox lstStatus)
		{
			this.CommHelper.ConnectConditional(commConfig, ref lstStatus);
			this.Reader = new CpclPrinterTimer();
			this.Reader.TimeoutMS = 5000;
		}
		public CpclSmartCardSession(Zebra.Communication.Comm comm)
		{
			this.CommHelper.ConnectConditional(comm);
			this.Reader = new CpclPrinterTimer();
			this.Reader.TimeoutMS = 5000;
		}
		public CpclSmartCardSession(Zebra.Communication.Comm comm, ref ListBox lstStatus)
		{
			this.CommHelper.ConnectConditional(comm, ref lstStatus);
			this.Reader = new CpclPrinterTimer();
			this.Reader.TimeoutMS = 5000;
		}
		public CpclSmartCardSession.SmartCardOperation iOperation
		{
			get
			{
				return (CpclSmartCardSession.SmartCardOperation)this._iOperation;
			}
			set
			{
				// Values out of range are ignored, and both the stored index and the name stay
				// unchanged.
				if ((int)value >= 0 && (int)value < CpclSmartCardSession._OperationNames.Length)
				{
					this._iOperation = (int)value;
					this._sOperation = CpclSmartCardSession._OperationNames[(int)value];
				}
			}
		}
		/// <summary>
		/// Setting this directly can name any operation, and it leaves iOperation as it was.
		/// </summary>
		public string sOperation
		{
			get
			{
				return this._sOperation;
			}
			set
			{
				this._sOperation = value;
			}
		}
		/// <summary>
		/// No line end is added here. SendSmartCardCommand sends the optional data and CR LF as
		/// separate pieces.
		/// </summary>
		internal string Command
		{
			get
			{
				this._Command = "! U1 ";
                this._Command = this._Command + "S-CARD " + this.sOperation;
				return this._Command;
			}
		}
		/// <summary>
		/// Returns 0 when there is no connection, and otherwise whatever Receive returns. The
		/// length of readerResponse is passed as the read limit, so the caller must size the buffer
		/// before the call.
		/// </summary>
		private int GetSmartCardResponse(ref byte[] readerResponse)
		{
			if (!this.CommHelper.CheckConnection())
			{
				return 0;
			}
			this.CommHelper._myComm.ReceiveTimeout = this.Reader.TimeoutMS;
            int result = this.CommHelper._myComm.Receive(ref readerResponse, Zebra.Communication.Comm.ReceiveType.variableLength, readerResponse.Length);
			return result;
		}
		/// <summary>
		/// Sends the command in pieces and stops at the first send that fails. Example: CT_DATA
		/// with data "ABC" sends "! U1 S-CARD CT_DATA", " 3 ", "ABC" and then CR LF. Empty data
		/// skips the length and the data pieces. The length counts the string's characters.
		/// </summary>
		private bool SendSmartCardCommand(string operation, string operationData)
		{
			if (!this.CommHelper.CheckConnection())
			{
				return false;
			}
			this.sOperation = operation;
			if (!this.CommHelper._myComm.Send(this.Command))
			{
				return false;
			}
			if (operationData.Length != 0)
			{
				string s = " " + operationData.Length + " ";
				if (!this.CommHelper._myComm.Send(s))
				{
					return false;
				}
				if (!this.CommHelper._myComm.Send(operationData))
				{
					return false;
				}
			}
			return this.CommHelper._myComm.Send("\r\n");
		}
		/// <summary>
		/// Returns 0 if sending fails, and otherwise the result of reading the reply.
		/// </summary>
		public int DoSmartCardOperation(string operation, string operationData, ref byte[] readerResponse)
		{
            if (!this.SendSmartCardCommand(operation, operationData))
			{
				return 0;
			}
            return this.GetSmartCardResponse(ref readerResponse);
		}
		public int DoSmartCardOperation(CpclSmartCardSession.SmartCardOperation operation, string operationData, ref byte[] readerResponse)
		{
			// An enum value out of range does not change sOperation, so the name from the previous
			// operation is sent again.
			this.iOperation = operation;
            return this.DoSmartCardOperation(this.sOperation, operationData, ref readerResponse);
		}
        /// <summary>
        /// Closes the connection through _myComm directly, without the connection check that the
        /// other methods make first.
        /// </summary>
        public void Close()
        {
            CommHelper._myComm.Close();
        }
	}
}
