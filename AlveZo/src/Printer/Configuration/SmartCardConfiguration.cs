using System;


namespace AlveZo.Printer.Configuration
{
	/// <summary>Defines the Smart-Card configuration.</summary>
	public class SmartCardConfiguration : PrinterState
	{
		/// <summary>Construct a new Smart-Card configuration Message handler.</summary>
		public SmartCardConfiguration()
			: base()
		{
			// The reply has to start with the response header; each key added below is given its
			// display name for the reply.
			m_QueryDescription = "Smart Card Configuration";
			m_Query = "{SC?}";
			m_QueryResponseHeader = "{SC!";
			// The keys must match the names in the printer's reply exactly and are case-sensitive.
			AddName("C", "Command Format");
			AddName("EN", "Enabled");
			AddName("MT", "Memory Type");
			AddName("R", "Response Format");
			AddName("SP", "Protocol");
			AddName("ST", "Type");
		}
		#region Parameters
		/// <summary>Determine if the command format is present.</summary>
		public bool CommandFormat_IsPresent { get { return ContainsData("C") && IsString("C"); } }
		/// <summary>Gets the command format.</summary>
		public string CommandFormat { get { return Parse_string("C"); } }
		/// <summary>Identifies whether smart card is turned on (ON) or off (OFF).</summary>
		public bool Enabled_IsPresent { get { return ContainsData("EN") && IsString("EN"); } }
		/// <summary>Identifies whether smart card is turned on (ON) or off (OFF).</summary>
		public bool Enabled { get { return Parse_boolean("EN", "ON", "OFF"); } }
		/// <summary>Identifies type of smart card installed.</summary>
		public bool MemoryType_IsPresent { get { return ContainsData("MT") && IsString("MT"); } }
		/// <summary>Identifies type of smart card installed.</summary>
		public string MemoryType { get { return Parse_string("MT"); } }
		/// <summary>Determine if the response format is present.</summary>
		public bool ResponseFormat_IsPresent { get { return ContainsData("R") && IsString("R"); } }
		/// <summary>Gets the response format.</summary>
		public string ResponseFormat { get { return Parse_string("R"); } }
		/// <summary>Identifies the Smart Card protocol used.</summary>
		public bool Protocol_IsPresent { get { return ContainsData("SP") && IsString("SP"); } }
		/// <summary>Identifies the Smart Card protocol used.</summary>
		public string Protocol { get { return Parse_string("SP"); } }
		/// <summary>Identifies the card type.</summary>
		public bool Type_IsPresent { get { return ContainsData("ST") && IsString("ST"); } }
		/// <summary>Identifies the card type.</summary>
		public string Type { get { return Parse_string("ST"); } }
		#endregion
	}
}
