using System;


namespace AlveZo.Printer.Configuration
{
	/// <summary>
	/// The label-configuration property receiver.
	/// </summary>
	public class LabelConfiguration : PrinterState
	{
		/// <summary>Defines the position of the paper-out sensor</summary>
		public enum PaperOutSensorValue
		{
			/// <summary>unset</summary>
			Unset = -2,
			/// <summary>invalid</summary>
			Unknown = -1,
			/// <summary>B = Bottom</summary>
			Bottom = (int)'B',
			/// <summary>T = top</summary>
			Top = (int)'T',
		}
		/// <summary>Defines what the printer is configured to look for.</summary>
		public enum QMarkValue
		{
			/// <summary>unset</summary>
			Unset = -2,
			/// <summary>invalid</summary>
			Unknown = -1,
			/// <summary>B</summary>
			BottomQMark = (int)'B',
			/// <summary>G</summary>
			InterLabelGap = (int)'G',
			/// <summary>P</summary>
			PlainPaper = (int)'P',
			/// <summary>T</summary>
			TopQMARK = (int)'T',
		}
		/// <summary>Construct a label-configuration message handler.</summary>
		public LabelConfiguration()
			: base()
		{
			// Handles the "{CL?}" query, whose reply starts with "{CL!". Keys of one letter and
			// keys of several letters share one name table, so "B" and "BKO" are different
			// entries.
			m_QueryDescription = "Label Related Configuration Values";
			m_Query = "{CL?}";
			m_QueryResponseHeader = "{CL!";
			// Numeric keys use IsInteger in their _IsPresent check, and flag keys use IsString.
			AddName("B", "BackUp Distance");
			AddName("BKO", "Backup Offset");
			AddName("D", "QMark Stop Length");
			AddName("I", "Additional Self Test Prints");
			AddName("M", "Maximum QMark Advance");
			AddName("MO", "Horizontal Offset");
			AddName("P", "Use Presenter");
			AddName("QBO", "QMARKB Offset");
			AddName("QGO", "QMARKG Offset");
			AddName("QTO", "QMARKT Offset");
			AddName("QW", "White QMark");
			AddName("S", "Paperout Sensor");
			AddName("T", "Paper Stock Type");
			AddName("U", "Presenter Timeout");
			AddName("W", "Auto QMark Advance");
			AddName("WB", "Auto QMark Backup");
		}

		/// <summary>Gets the back-up distance.</summary>
		public bool BackUpDistance_IsPresent { get { return ContainsData("B") && IsInteger("B"); } }
		/// <summary>Gets the back-up distance.</summary>
		public long BackUpDistance { get { return Parse_long("B"); } }
		/// <summary>Gets the Backup Offset setting.</summary>
		public bool BackupOffset_IsPresent { get { return ContainsData("BKO") && IsInteger("BKO"); } }
		/// <summary>Gets the Backup Offset setting.</summary>
		public long BackupOffset { get { return Parse_long("BKO"); } }
		/// <summary>Gets the QMark Stop Length setting.</summary>
		public bool QMarkStopLength_IsPresent { get { return ContainsData("D") && IsInteger("D"); } }
		/// <summary>Gets the QMark Stop Length setting.</summary>
		public long QMarkStopLength { get { return Parse_long("D"); } }
		/// <summary>Gets the additional self-test prints setting</summary>
		public bool AdditionalSelfTestPrints_IsPresent { get { return ContainsData("I") && IsInteger("I"); } }
		/// <summary>Gets the additional self-test prints setting</summary>
		public long AdditionalSelfTestPrints { get { return Parse_long("I"); } }
		/// <summary>Gets the Maximum QMarkAdvance setting.</summary>
		public bool MaximumQMarkAdvance_IsPresent { get { return ContainsData("M") && IsInteger("M"); } }
		/// <summary>Gets the Maximum QMarkAdvance setting.</summary>
		public long MaximumQMarkAdvance { get { return Parse_long("M"); } }
		/// <summary>Gets the Horizontal setting.</summary>
		public bool HorizontalOffset_IsPresent { get { return ContainsData("MO") && IsInteger("MO"); } }
		/// <summary>Gets the Horizontal setting.</summary>
		public long HorizontalOffset { get { return Parse_long("MO"); } }
		/// <summary>Gets the Presenter Active flag</summary>
		public bool UsePresenter_IsPresent { get { return ContainsData("P") && IsString("P"); } }
		/// <summary>Gets the Presenter Active flag</summary>
		public bool UsePresenter { get { return Parse_boolean("P", "Y", "N"); } }
		/// <summary>Gets the QMARK-B Offset setting.</summary>
		public bool QMARKBOffset_IsPresent { get { return ContainsData("QBO") && IsInteger("QBO"); } }
		/// <summary>Gets the QMARK-B Offset setting.</summary>
		public long QMARKBOffset { get { return Parse_long("QBO"); } }
		/// <summary>Gets the QMARK-G Offset setting.</summary>
		public bool QMARKGOffset_IsPresent { get { return ContainsData("QGO") && IsInteger("QGO"); } }
		/// <summary>Gets the QMARK-G Offset setting.</summary>
		public long QMARKGOffset { get { return Parse_long("QGO"); } }
		/// <summary>Gets the QMARK-T Offset setting.</summary>
		public bool QMARKTOffset_IsPresent { get { return ContainsData("QTO") && IsInteger("QTO"); } }
		/// <summary>Gets the QMARK-T Offset setting.</summary>
		public long QMARKTOffset { get { return Parse_long("QTO"); } }
		/// <summary>Gets the WhiteQMarkFlag qmark-white-mark flag</summary>
		public bool WhiteQMark_IsPresent { get { return ContainsData("QW") && IsString("QW"); } }
		/// <summary>Gets the WhiteQMarkFlag qmark-white-mark flag</summary>
		public bool WhiteQMark { get { return Parse_boolean("QW", "Y", "N"); } }
		/// <summary>Gets the paper-out sensor</summary>
		public bool PaperoutSensor_IsPresent { get { return ContainsData("S") && IsString("S"); } }
		/// <summary>Gets the paper-out sensor</summary>
		public PaperOutSensorValue PaperoutSensor
		{
			get
			{
				// Unset if "S" is missing; anything other than B or T gives Unknown.
				PaperOutSensorValue result = PaperOutSensorValue.Unset;
				if (ContainsData("S"))
				{
					if (base.QueryResult("S") == "B") result = PaperOutSensorValue.Bottom;
					else if (base.QueryResult("S") == "T") result = PaperOutSensorValue.Top;
					else result = PaperOutSensorValue.Unknown;
				}
				return result;
			}
		}
		/// <summary>Gets the Paper Stock Type QMARKB QMARKG QMARKP QMARKT</summary>
		public bool PaperStockType_IsPresent { get { return ContainsData("T") && IsString("T"); } }
		/// <summary>Gets the Paper Stock Type QMARKB QMARKG QMARKP QMARKT</summary>
		public QMarkValue PaperStockType
		{
			get
			{
				// Unset if "T" is missing. "B", "G", "P" and "T" map to a bottom mark, the gap
				// between labels, plain paper and a top mark; anything else gives Unknown.
				QMarkValue result = QMarkValue.Unset;
				if (ContainsData("T"))
				{
					if (base.QueryResult("T") == "B") result = QMarkValue.BottomQMark;
					else if (base.QueryResult("T") == "G") result = QMarkValue.InterLabelGap;
					else if (base.QueryResult("T") == "P") result = QMarkValue.PlainPaper;
					else if (base.QueryResult("T") == "T") result = QMarkValue.TopQMARK;
					else result = QMarkValue.Unknown;
				}
				return result;
			}
		}
		/// <summary>Gets the Presenter Timeout setting.</summary>
		public bool PresenterTimeout_IsPresent { get { return ContainsData("U") && IsInteger("U"); } }
		/// <summary>Gets the Presenter Timeout setting.</summary>
		public long PresenterTimeout { get { return Parse_long("U"); } }
		/// <summary>Gets if the printer auto-advances the to next mark</summary>
		public bool AutoQMarkAdvance_IsPresent { get { return ContainsData("W") && IsString("W"); } }
		/// <summary>Gets if the printer auto-advances the to next mark</summary>
		public bool AutoQMarkAdvance { get { return Parse_boolean("W", "Y", "N"); } }
		/// <summary>Gets if the printer auto QMark backup is enabled or disabled</summary>
		public bool AutoQMarkBackup_IsPresent { get { return ContainsData("WB") && IsString("WB"); } }
		/// <summary>Gets if the printer auto QMark backup is enabled or disabled</summary>
		public bool AutoQMarkBackup { get { return Parse_boolean("WB", "Y", "N"); } }
	}
}
