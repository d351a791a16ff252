namespace AlveZo.Printer.Configuration
{
	/// <summary>Defines the general printer status</summary>
	public class GeneralStatus : PrinterState
	{
		/// <summary>Defines the Battery status to be checked</summary>
		public enum BatteryStatusValue
		{
			/// <summary>unset</summary>
			Unset = -2,
			/// <summary>invalid</summary>
			Unknown = -1,
			/// <summary>O</summary>
			AllOK = (int)'O',
			/// <summary>T</summary>
			TemperatureError = (int)'T',
			/// <summary>V</summary>
			VoltageError = (int)'V',
		}
		/// <summary>Defines the error status</summary>
		public enum ErrorStatusValue
		{
			/// <summary>unset</summary>
			Unset = -2,
			/// <summary>invalid</summary>
			Unknown = -1,
			/// <summary>N -- No Error</summary>
			None = (int)'N',
			/// <summary>c -- Incorrect command specification</summary>
			Command = (int)'c',
			/// <summary>d -- Incorrect data specified</summary>
			Data = (int)'d',
			/// <summary>g -- Incorrect global parameter</summary>
			GlobalParameter = (int)'g',
			/// <summary>n -- Incorrect parameter name and/or ID</summary>
			Name = (int)'n',
			/// <summary>p -- Incorrect command protocol specification</summary>
			Protocol = (int)'p',
			/// <summary>s -- Incorrect frame syntax</summary>
			Syntax = (int)'s',
			/// <summary>x -- PCX file reference not found</summary>
			PCX_File = (int)'x',
		}
		/// <summary>Defines the printer status</summary>
		public enum PrinterStatusValue
		{
			/// <summary>unset</summary>
			Unset = -2,
			/// <summary>invalid</summary>
			Unknown = -1,
			/// <summary>C -- Printing completed</summary>
			Complete = (int)'C',
			/// <summary>I -- Printer idle</summary>
			Idle = (int)'I',
			/// <summary>K -- User aborted print, CLEAR label(s) was completed</summary>
			Killed = (int)'K',
			/// <summary>P -- Printer active</summary>
			Printing = (int)'P',
			/// <summary>T -- Unable to advance to next QMARK</summary>
			TimeOut = (int)'T',
		}
		/// <summary>Construct a new STATUS query handler.</summary>
		public GeneralStatus()
			: base()
		{
			// Handles the "{ST?}" query, whose reply starts with "{ST!".
			m_QueryDescription = "General Status";
			m_Query = "{ST?}";
			m_QueryResponseHeader = "{ST!";
			AddName("B", "Battery Temp and Voltage Status");
			AddName("E", "Error Status");
			AddName("J", "Paper Jam");
			AddName("L", "Head Lever Down");
			AddName("P", "Paper Present");
			AddName("R", "Remaining RAM");
			AddName("S", "Printer Status");
		}

		/// <summary>Returns 'O'=good, 'T'=not-good, 'V'=not-good</summary>
		public bool BatteryTempandVoltageStatus_IsPresent { get { return ContainsData("B") && IsString("B"); } }
		/// <summary>Returns 'O'=good, 'T'=not-good, 'V'=not-good</summary>
		public BatteryStatusValue BatteryTempandVoltageStatus
		{
			get
			{
				// Unset means the key "B" was missing from the reply; Unknown means it was there
				// but not O, T or V.
				BatteryStatusValue result = BatteryStatusValue.Unset;
				if (ContainsData("B"))
				{
					// The comparison is exact and case-sensitive, so "o" gives Unknown.
					if (base.QueryResult("B") == "O") result = BatteryStatusValue.AllOK;
					else if (base.QueryResult("B") == "T") result = BatteryStatusValue.TemperatureError;
					else if (base.QueryResult("B") == "V") result = BatteryStatusValue.VoltageError;
					else result = BatteryStatusValue.Unknown;
				}
				return result;
			}
		}
		/// <summary>Returns N, c, d, g, n, p, s, x</summary>
		public bool ErrorStatus_IsPresent { get { return ContainsData("E") && IsString("E"); } }
		/// <summary>Gets the error status.</summary>
		public ErrorStatusValue ErrorStatus
		{
			get
			{
				// Unset means no "E" key; Unknown means a code not in the list. The codes are
				// case-sensitive: "N" means no error, while "n" is a name error.
				ErrorStatusValue result = ErrorStatusValue.Unset;
				if (ContainsData("E"))
				{
					if (base.QueryResult("E") == "N") result = ErrorStatusValue.None;
					else if (base.QueryResult("E") == "c") result = ErrorStatusValue.Command;
					else if (base.QueryResult("E") == "d") result = ErrorStatusValue.Data;
					else if (base.QueryResult("E") == "g") result = ErrorStatusValue.GlobalParameter;
					else if (base.QueryResult("E") == "n") result = ErrorStatusValue.Name;
					else if (base.QueryResult("E") == "p") result = ErrorStatusValue.Protocol;
					else if (base.QueryResult("E") == "s") result = ErrorStatusValue.Syntax;
					else if (base.QueryResult("E") == "x") result = ErrorStatusValue.PCX_File;
					else result = ErrorStatusValue.Unknown;
				}
				return result;
			}
		}
		/// <summary>Returns J or N</summary>
		public bool PaperJam_IsPresent { get { return ContainsData("J") && IsString("J"); } }
		/// <summary>Returns true if paper is jammed.</summary>
		public bool PaperJam { get { return Parse_boolean("J", "J", "N"); } }
		/// <summary>Returns D or U</summary>
		public bool HeadLeverDown_IsPresent { get { return ContainsData("L") && IsString("L"); } }
		/// <summary>Returns true if the head lever is down.</summary>
		public bool HeadLeverDown { get { return Parse_boolean("L", "D", "U"); } }
		/// <summary>Returns P or N</summary>
		public bool PaperPresent_IsPresent { get { return ContainsData("P") && IsString("P"); } }
		/// <summary>Returns true if paper is present.</summary>
		public bool PaperPresent { get { return Parse_boolean("P", "P", "N"); } }
		/// <summary>Gets the Remaining RAM setting.</summary>
		public bool RemainingRAM_IsPresent { get { return ContainsData("R") && IsInteger("R"); } }
		/// <summary>Gets the Remaining RAM setting.</summary>
		public long RemainingRAM { get { return Parse_long("R"); } }
		/// <summary>Returns C, I, K, P or T</summary>
		public bool PrinterStatus_IsPresent { get { return ContainsData("S") && IsString("S"); } }
		/// <summary>Gets the Printer Status.</summary>
		public PrinterStatusValue PrinterStatus
		{
			get
			{
				// Unset means no "S" key; a value other than C, I, K, P or T gives Unknown.
				PrinterStatusValue result = PrinterStatusValue.Unset;
				if (ContainsData("S"))
				{
					if (base.QueryResult("S") == "C") result = PrinterStatusValue.Complete;
					else if (base.QueryResult("S") == "I") result = PrinterStatusValue.Idle;
					else if (base.QueryResult("S") == "K") result = PrinterStatusValue.Killed;
					else if (base.QueryResult("S") == "P") result = PrinterStatusValue.Printing;
					else if (base.QueryResult("S") == "T") result = PrinterStatusValue.TimeOut;
					else result = PrinterStatusValue.Unknown;
				}
				return result;
			}
		}
	}
}
