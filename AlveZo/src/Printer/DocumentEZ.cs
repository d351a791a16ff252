using System;
using System.IO;


namespace AlveZo.Printer
{
	/// <summary>
	/// Provides ways to construct label commands in the EZ printer language.
	/// </summary>
	public class DocumentEZ : Document
	{
		private int m_InitialPaperBack;
		private int m_PageLength;
		private bool m_PrintOptimize;
		private QStop_Setting m_QMarkMode;
		private int m_QMarkDotLines;
		private bool m_LandscapeMode;
		private int m_PrintQuantity = 1;

		/// <summary>
		/// This enumeration indicates what to do with the QMark sensor. The user
		/// may disable it, set to front, set to back, or set it in the Gap the labels.
		/// </summary>
		public enum QStop_Setting
		{
			/// <summary>Use the setting indicated in the printer configuration.</summary>
			Default,
			/// <summary>Stop on a mark at the front (QSTOPT).</summary>
			Front,
			/// <summary>Stop on a mark at the back (QSTOPB).</summary>
			Back,
			/// <summary>Stop on the gap between labels (QSTOPG).</summary>
			Gap,
			/// <summary>Do not stop on a mark (QSTOPN).</summary>
			None,
		};

		/// <summary>
		/// Constructs a new EZ document design.
		/// </summary>
		/// <param name="fontName">The default font to be used in the printing, though each
		/// command may override the default using new ParametersEZ.</param>
		public DocumentEZ (string fontName)
		{
			// Barcode font names and image names are checked against this length; with 5, a name
			// such as "FKNAM" passes and a 4- or 6-character name throws.
			m_FontNameLength = 5;
			DefaultFont = fontName;
		}

		#region Document Configuration Properties

		/// <summary>
		/// The printer can be instructed to BACKUP the paper by the specified
		/// dot-lines before printing.
		/// </summary>
		public int InitialPaperBackup
		{
			get { return m_InitialPaperBack; }
			set
			{
				// Zero is allowed and means no backup: the BACK setting is only written when the
				// value is above 0.
				if (value < 0 || value > 8192)
					throw new ArgumentException(string.Format("Parameter 'dot-lines' must be from 0 to 8192, a value of {0} was given.", value));
				m_InitialPaperBack = value;
			}
		}
		/// <summary>The page length in dot-lines; 0 leaves the STOP setting out.</summary>
		public int PageLength
		{
			get { return m_PageLength; }
			set
			{
				// Zero is allowed and means the STOP setting is left out of the PRINT command.
				if (value < 0 || value > 8192)
					throw new ArgumentException(string.Format("Parameter 'dot-lines' must be from 0 to 8192, a value of {0} was given.", value));
				m_PageLength = value;
			}
		}
		/// <summary>
		/// Document will be printed in landscape mode.
		/// </summary>
		public bool IsLandscapeMode
		{
			get { return m_LandscapeMode; }
			set { m_LandscapeMode = value; }
		}

		/// <summary>The number of labels to print, from 1 to 255.</summary>
		public int PrintQuantity
		{
			get { return m_PrintQuantity; }
			set
			{
				// At the default of 1 no QUANTITY setting is written; any other value from 2 to
				// 255 adds one.
				if (value < 1 || value > 255)
					throw new ArgumentException(string.Format("Parameter 'quantity' must be from 1 to 255, a value of {0} was given.", value));
				m_PrintQuantity = value;
			}
		}
		/// <summary>Determines if the optimized quantity command is used instead of the non-optimized one.</summary>
		public bool PrintQuantityOptimized
		{
			// Only matters when PrintQuantity is not 1, where it picks QUANTITY over QUANTITYNOPT.
			get { return m_PrintOptimize; }
			set { m_PrintOptimize = value; }
		}
		/// <summary>
		/// The dot-lines sent with the front, back or gap QMark stop setting.
		/// </summary>
		public int QMarkDotLines
		{
			get { return m_QMarkDotLines; }
			set
			{
				// Only sent with the Front, Back or Gap stop setting; with Default or None this
				// value is ignored.
				if (value < 0 || value > 8192)
					throw new ArgumentException(string.Format("Parameter 'dot-lines' must be from 0 to 8192, a value of {0} was given.", value));
				m_QMarkDotLines = value;
			}
		}
		/// <summary>
		/// Determines what the printer should do with regards to QMark setting.
		/// It can be disabled, set to look at the front, look at the back, or look
		/// at the gap between-labels.
		/// </summary>
		public QStop_Setting QMarkStop
		{
			get { return m_QMarkMode; }
			set { m_QMarkMode = value; }
		}

		#endregion

		#region Text Commands

		/// <summary>
		/// Writes text using the document's default font and default parameters.
		/// </summary>
		public void WriteText (string textString, int row, int col)
		{
			WriteText(textString, row, col, new ParametersEZ());
		}
		public void WriteText (string textString, int row, int col, ParametersEZ parameters)
		{
			// Validation runs before any byte is written, so a bad argument leaves the document
			// stream unchanged.
			ValidatePosition(row, col);
			if (textString == null) throw new ArgumentException("Parameter 'textString' was null.");
			if (parameters == null) throw new ArgumentException("Parameter 'parameters' was null.");
			// " @" [row] "," [col] ":"
			byte[] temp = System.Text.Encoding.ASCII.GetBytes(string.Format("@{0},{1}:", row, col));
			m_DocumentStream.Write(temp, 0, temp.Length);
			// "params"
			temp = GetParameterString(parameters, Document.PrintObjectType.General);
			m_DocumentStream.Write(temp, 0, temp.Length);
			// The '|' closes the option list and the text follows it; the text is closed by a
			// second '|'.
			m_DocumentStream.WriteByte((byte)'|');
			// "text"
			temp = parameters.TextEncoding.GetBytes(textString);
			m_DocumentStream.Write(temp, 0, temp.Length);
			m_DocumentStream.WriteByte((byte)'|');
			m_DocumentStream.Write(Document.EOL_byte, 0, Document.EOL_byte.Length);
		}


		#endregion

		#region Graphical Commands
		/// <summary>
		/// Write a line using the default ParametersEZ. The only saved parameters
		/// are inverted, CENTER, and rotation.
		/// </summary>
		/// <param name="row">The printer's row for the starting point of the line.</param>
		/// <param name="col">The printer's col for the starting point of the line.</param>
		/// <param name="length">The length to draw the line.</param>
		/// <param name="thickness">The amount of thickness for the line.</param>
		public void WriteHorizontalLine (int row, int col, int length, int thickness)
		{
			// Uses default parameters, so no inverse, rotation, alignment or multiplier options
			// are added.
			WriteHorizontalLine(row, col, length, thickness, new ParametersEZ());
		}
		/// <summary>
		/// Write a line. The only saved parameters are inverted, CENTER, and rotation.
		/// </summary>
		/// <param name="row">The printer's row for the starting point of the line.</param>
		/// <param name="col">The printer's col for the starting point of the line.</param>
		/// <param name="length">The length to draw the line.</param>
		/// <param name="thickness">The amount of thickness for the line.</param>
		/// <param name="parameters">Additional parameters to be saved and applied to the Source.</param>
		public void WriteHorizontalLine(int row, int col, int length, int thickness, ParametersEZ parameters)
		{
			ValidatePosition(row, col);
			if (length < 1 || length > 8192)
				throw new ArgumentException(string.Format("Parameter 'length' must be an integer from 1 to 8192, a value of {0} was given.", length));
			if (thickness < 1 || thickness > 8192)
				throw new ArgumentException(string.Format("Parameter 'thickness' must be an integer from 1 to 8192, a value of {0} was given.", thickness));
			if (parameters == null) throw new ArgumentException("Parameter 'parameters' was null.");
			// " @" [row] "," [col] ":HLINE,L" [length] ",T" [thickness]
			// @100,200:HLINE,L1500,T50,I|cR
			byte[] temp = System.Text.Encoding.ASCII.GetBytes(string.Format("@{0},{1}:HLINE,L{2},T{3}", row, col, length, thickness));
			m_DocumentStream.Write(temp, 0, temp.Length);
			// "params"
			temp = GetParameterString(parameters, Document.PrintObjectType.Line);
			m_DocumentStream.Write(temp, 0, temp.Length);
			m_DocumentStream.WriteByte((byte)'|');
			m_DocumentStream.Write(Document.EOL_byte, 0, Document.EOL_byte.Length);
		}
		/// <summary>
		/// Write a line using the default ParametersEZ. The only saved parameters
		/// are inverted, CENTER, and rotation.
		/// </summary>
		/// <param name="row">The printer's row for the starting point of the line.</param>
		/// <param name="col">The printer's col for the starting point of the line.</param>
		/// <param name="length">The length to draw the line.</param>
		/// <param name="thickness">The amount of thickness for the line.</param>
		public void WriteVerticalLine(int row, int col, int length, int thickness)
		{
			WriteVerticalLine(row, col, length, thickness, new ParametersEZ());
		}
		/// <summary>
		/// Write a line. The only saved parameters are inverted, CENTER, and rotation.
		/// </summary>
		/// <param name="row">The printer's row for the starting point of the line.</param>
		/// <param name="col">The printer's col for the starting point of the line.</param>
		/// <param name="length">The length to draw the line.</param>
		/// <param name="thickness">The amount of thickness for the line.</param>
		/// <param name="parameters">Additional parameters to be saved and applied to the Source.</param>
		public void WriteVerticalLine(int row, int col, int length, int thickness, ParametersEZ parameters)
		{
			ValidatePosition(row, col);
			if (length < 1 || length > 8192)
				throw new ArgumentException(string.Format("Parameter 'length' must be an integer from 1 to 8192, a value of {0} was given.", length));
			if (thickness < 1 || thickness > 8192)
				throw new ArgumentException(string.Format("Parameter 'thickness' must be an integer from 1 to 8192, a value of {0} was given.", thickness));
			if (parameters == null) throw new ArgumentException("Parameter 'parameters' was null.");
			// " @" [row] "," [col] ":VLINE,L" [length] ",T" [thickness]
			// @100,200:VLINE,L1500,T50,I|cR
			byte[] temp = System.Text.Encoding.ASCII.GetBytes(string.Format("@{0},{1}:VLINE,L{2},T{3}", row, col, length, thickness));
			m_DocumentStream.Write(temp, 0, temp.Length);
			// "params"
			temp = GetParameterString(parameters, Document.PrintObjectType.Line);
			m_DocumentStream.Write(temp, 0, temp.Length);
			m_DocumentStream.WriteByte((byte)'|');
			m_DocumentStream.Write(Document.EOL_byte, 0, Document.EOL_byte.Length);
		}
		/// <summary>
		/// Writes a barcode with a bar width of 2 and a height of 10.
		/// </summary>
		public void WriteBarCode(string bcFont, string textString, int row, int col)
		{
			// The fixed multipliers are written as ",W2,H10" after the barcode font name.
			ParametersEZ param = new ParametersEZ();
			param.HorizontalMultiplier = 2;
			param.VerticalMultiplier = 10;
			WriteBarCode(bcFont, textString, row, col, param);
		}
		/// <summary>
		/// Writes a barcode using the given barcode font and parameters.
		/// </summary>
		public void WriteBarCode(string bcFont, string textString, int row, int col, ParametersEZ parameters)
		{
			ValidatePosition(row, col);
			// The barcode font name goes straight after the ':' with no separator, so its length
			// must match the configured name length.
			if (bcFont == null || bcFont.Length != m_FontNameLength)
				throw new ArgumentException(string.Format("Parameter 'bcFont' must be {0} characters in length.", m_FontNameLength));
			if (textString == null) throw new ArgumentException("Parameter 'textString' was null.");
			if (parameters == null) throw new ArgumentException("Parameter 'parameters' was null.");
			// " @" [row] "," [col] ":" [bcFont] "params" "|" [text] "|"
			byte[] temp = System.Text.Encoding.ASCII.GetBytes(string.Format("@{0},{1}:{2}", row, col, bcFont));
			m_DocumentStream.Write(temp, 0, temp.Length);
			temp = GetParameterString(parameters, Document.PrintObjectType.Barcode);
			m_DocumentStream.Write(temp, 0, temp.Length);
			m_DocumentStream.WriteByte((byte)'|');
			temp = parameters.TextEncoding.GetBytes(textString);
			m_DocumentStream.Write(temp, 0, temp.Length);
			m_DocumentStream.WriteByte((byte)'|');
			m_DocumentStream.Write(Document.EOL_byte, 0, Document.EOL_byte.Length);
		}
		/// <summary>
		/// Writes a PDF417 barcode with an X dimension of 2 and a Y dimension of 10.
		/// </summary>
		public void WriteBarCodePDF417(string textString, int row, int col, int dataColumns, int redundancyLevel)
		{
			// These become ",XDIM2,YDIM10" in the PD417 command.
			ParametersEZ param = new ParametersEZ();
			param.HorizontalMultiplier = 2;
			param.VerticalMultiplier = 10;
			WriteBarCodePDF417(textString, row, col, dataColumns, redundancyLevel, param);
		}
		/// <summary>
		/// Writes a PDF417 2D barcode with the given number of data columns
		/// and security level.
		/// </summary>
		public void WriteBarCodePDF417(string textString, int row, int col, int dataColumns, int redundancyLevel, ParametersEZ parameters)
		{
			ValidatePosition(row, col);
			if (textString == null) throw new ArgumentException("Parameter 'textString' was null.");
			if (dataColumns < 1 || dataColumns > 255)
				throw new ArgumentException(string.Format("Parameter 'dataColumns' must be an integer from 1 to 255, a value of {0} was given.", dataColumns));
			// Security level is accepted only from 1 to 8.
			if (redundancyLevel < 1 || redundancyLevel > 8)
				throw new ArgumentException(string.Format("Parameter 'redundancyLevel' must be an integer from 1 to 8, a value of {0} was given.", redundancyLevel));
			if (parameters == null) throw new ArgumentException("Parameter 'parameters' was null.");
			// " @" [row] "," [col] ":PD417,COLUMNS" [dataColumns] ",SECURITY" [redundancyLevel] "|"
			// @ <Pr>,<Pc>:PD417,COLUMNS<Dc>,SECURITY<SL>,XDIM<Xd>,YDIM<Yd>,<D>|
			byte[] temp = System.Text.Encoding.ASCII.GetBytes(string.Format("@{0},{1}:PD417,COLUMNS{2},SECURITY{3}", row, col, dataColumns, redundancyLevel));
			m_DocumentStream.Write(temp, 0, temp.Length);
			// "params"
			temp = GetParameterString(parameters, Document.PrintObjectType.BarCode417);
			m_DocumentStream.Write(temp, 0, temp.Length);
			m_DocumentStream.WriteByte((byte)'|');
			// "text"
			temp = parameters.TextEncoding.GetBytes(textString);
			m_DocumentStream.Write(temp, 0, temp.Length);
			m_DocumentStream.WriteByte((byte)'|');
			m_DocumentStream.Write(Document.EOL_byte, 0, Document.EOL_byte.Length);
		}
		/// <summary>
		/// Writes an image to the printer where the image name is the EXACT same
		/// name used on the printer. (ie: FKNAME.PCX as FKNAME)
		/// </summary>
		public void WriteImage(string imageName, int row, int col)
		{
			WriteImage(imageName, row, col, new ParametersEZ());
		}
		/// <summary>
		/// Writes an image to the printer where the image name is the EXACT same
		/// name used on the printer. (ie: FKNAME.PCX as FKNAME)
		/// </summary>
		public void WriteImage(string imageName, int row, int col, ParametersEZ parameters)
		{
			ValidatePosition(row, col);
			if (imageName == null) throw new ArgumentException("Parameter 'imageName' was null.");
			// The image name goes straight after the ':', so it must match the configured name
			// length exactly.
			if (imageName.Length != m_FontNameLength)
				throw new ArgumentException(string.Format("Parameter 'imageName' must be {0} characters long.", m_FontNameLength));
			if (parameters == null) throw new ArgumentException("Parameter 'parameters' was null.");
			// " @" [row] "," [col] ":" [imageName] "params|"
			byte[] temp = System.Text.Encoding.ASCII.GetBytes(string.Format("@{0},{1}:{2}", row, col, imageName));
			m_DocumentStream.Write(temp, 0, temp.Length);
			// Images may carry inverse, rotation, alignment and HM/VM options but never a font.
			temp = GetParameterString(parameters, Document.PrintObjectType.Image);
			m_DocumentStream.Write(temp, 0, temp.Length);
			m_DocumentStream.WriteByte((byte)'|');
			m_DocumentStream.Write(Document.EOL_byte, 0, Document.EOL_byte.Length);
		}
		/// <summary>
		/// Write an inverted-region (black area) using the default ParametersEZ. The only saved parameters
		/// are inverted, CENTER, and rotation.
		/// </summary>
		/// <param name="row">The printer's row for the top-left corner of the black area.</param>
		/// <param name="col">The printer's col for the top-left corner of the black area.</param>
		/// <param name="width">The width of the black area to be printed.</param>
		/// <param name="height">The height of the black area to be printed.</param>
		public void WriteInverseRegion(int row, int col, int width, int height)
		{
			WriteInverseRegion(row, col, width, height, new ParametersEZ());
		}
		/// <summary>
		/// Write an inverted-region (black area) using the default ParametersEZ. The only saved parameters
		/// are inverted, CENTER, and rotation.
		/// </summary>
		/// <param name="row">The printer's row for the top-left corner of the black area.</param>
		/// <param name="col">The printer's col for the top-left corner of the black area.</param>
		/// <param name="width">The width of the black area to be printed.</param>
		/// <param name="height">The height of the black area to be printed.</param>
		/// <param name="parameters">Additional parameters to be saved and applied to the Source.</param>
		public void WriteInverseRegion(int row, int col, int width, int height, ParametersEZ parameters)
		{
			ValidatePosition(row, col);
			if (width < 1 || width > 8192)
				throw new ArgumentException(string.Format("Parameter 'width' must be an integer from 1 to 8192, a value of {0} was given.", width));
			if (height < 1 || height > 8192)
				throw new ArgumentException(string.Format("Parameter 'height' must be an integer from 1 to 8192, a value of {0} was given.", height));
			if (parameters == null) throw new ArgumentException("Parameter 'parameters' was null.");
			// " @" [row] "," [col] ":INVRS,L" [width] ",T" [height] [params]
			byte[] temp = System.Text.Encoding.ASCII.GetBytes(string.Format("@{0},{1}:INVRS,L{2},T{3}", row, col, width, height));
			m_DocumentStream.Write(temp, 0, temp.Length);
			// "params"
			temp = GetParameterString(parameters, Document.PrintObjectType.Line);
			m_DocumentStream.Write(temp, 0, temp.Length);
			m_DocumentStream.WriteByte((byte)'|');
			m_DocumentStream.Write(Document.EOL_byte, 0, Document.EOL_byte.Length);
		}

		#endregion

		// Validation checking ...
		private void ValidatePosition(int row, int col)
		{
			// Perform error checking on the row and col
			if (row < 0 || row > 8192)
				throw new ArgumentException(string.Format("Parameter 'row' must be an integer from 0 to 8192, a value of {0} was given.", row));
			if (col < 0 || col > 8192)
				throw new ArgumentException(string.Format("Parameter 'col' must be an integer from 0 to 8192, a value of {0} was given.", col));
		}
		// Gets the parameter string from the desired command.
		private byte[] GetParameterString(ParametersEZ parameters, Document.PrintObjectType type)
		{
			byte[] temp;
			MemoryStream tempStream = new MemoryStream();
			// Font Only applies if the source is generic text.
			if (type == Document.PrintObjectType.General)
			{
				// The font given in the parameters, or the document's default font
				temp = parameters.Font == "" ? System.Text.Encoding.Default.GetBytes(this.DefaultFont) : System.Text.Encoding.Default.GetBytes(parameters.Font);
				tempStream.Write(temp, 0, temp.Length);
			}
			// Inverted Only applies for Lines, Text or Images
			if (type == Document.PrintObjectType.General || type == Document.PrintObjectType.Line || type == Document.PrintObjectType.Image)
			{
				if (parameters.IsInverse)
				{
					temp = System.Text.Encoding.ASCII.GetBytes(",I");
					tempStream.Write(temp, 0, temp.Length);
				}
			}
			// Rotation Shared
			switch (parameters.Rotate)
			{
				case ParametersEZ.Rotation.Rotate_90: temp = System.Text.Encoding.ASCII.GetBytes(",ROT90"); tempStream.Write(temp, 0, temp.Length); break;
				case ParametersEZ.Rotation.Rotate_180: temp = System.Text.Encoding.ASCII.GetBytes(",ROT180"); tempStream.Write(temp, 0, temp.Length); break;
				case ParametersEZ.Rotation.Rotate_270: temp = System.Text.Encoding.ASCII.GetBytes(",ROT270"); tempStream.Write(temp, 0, temp.Length); break;
			}
			// Align Shared
			switch (parameters.Align)
			{
				case ParametersEZ.Alignment.Center: temp = System.Text.Encoding.ASCII.GetBytes(",CENTER"); tempStream.Write(temp, 0, temp.Length); break;
				case ParametersEZ.Alignment.Right: temp = System.Text.Encoding.ASCII.GetBytes(",RIGHT"); tempStream.Write(temp, 0, temp.Length); break;
				case ParametersEZ.Alignment.Left: break; // "Left" is the default and does not need to be sent
			}
			// Multipliers for Text, Images and Lines; barcodes use width and height, PDF417 uses dimensions
			if (type == Document.PrintObjectType.General || type == Document.PrintObjectType.Image || type == Document.PrintObjectType.Line)
			{
				if (parameters.HorizontalMultiplier != 1)
				{
					temp = System.Text.Encoding.ASCII.GetBytes(string.Format(",HM{0}", parameters.HorizontalMultiplier));
					tempStream.Write(temp, 0, temp.Length);
				}
				if (parameters.VerticalMultiplier != 1)
				{
					temp = System.Text.Encoding.ASCII.GetBytes(string.Format(",VM{0}", parameters.VerticalMultiplier));
					tempStream.Write(temp, 0, temp.Length);
				}
			}
			else if (type == Document.PrintObjectType.Barcode)
			{
				// The same multiplier fields are sent as bar width and height for linear barcodes:
				// 2 and 10 give ",W2,H10".
				if (parameters.HorizontalMultiplier != 1)
				{
					temp = System.Text.Encoding.ASCII.GetBytes(string.Format(",W{0}", parameters.HorizontalMultiplier));
					tempStream.Write(temp, 0, temp.Length);
				}
				if (parameters.VerticalMultiplier != 1)
				{
					temp = System.Text.Encoding.ASCII.GetBytes(string.Format(",H{0}", parameters.VerticalMultiplier));
					tempStream.Write(temp, 0, temp.Length);
				}
			}
			else if (type == Document.PrintObjectType.BarCode417)
			{
				temp = System.Text.Encoding.ASCII.GetBytes(string.Format(",XDIM{0}", parameters.HorizontalMultiplier));
				tempStream.Write(temp, 0, temp.Length);
				temp = System.Text.Encoding.ASCII.GetBytes(string.Format(",YDIM{0}", parameters.VerticalMultiplier));
				tempStream.Write(temp, 0, temp.Length);
			}
			return tempStream.ToArray();
		}

		/// <summary>
		/// Builds the document data: the written commands wrapped in the EZ
		/// PRINT command with the document's settings.
		/// </summary>
		protected override byte[] DocumentData()
		{
			byte[] temp;
			MemoryStream newDocument = new MemoryStream();
			// ESC has to come before "EZ{PRINT" for the printer to see the start of the job; the
			// settings must come before the ':' that ends the head.
			newDocument.WriteByte(Document.ESC_byte);
			temp = System.Text.Encoding.ASCII.GetBytes("EZ{PRINT");
			newDocument.Write(temp, 0, temp.Length);
			if (this.InitialPaperBackup > 0)
			{
				temp = System.Text.Encoding.ASCII.GetBytes(string.Format(",BACK{0}", this.InitialPaperBackup));
				newDocument.Write(temp, 0, temp.Length);
			}
			// Default writes nothing, so the printer's configured stop setting is used.
			switch (this.QMarkStop)
			{
				case QStop_Setting.Front:
					temp = System.Text.Encoding.ASCII.GetBytes(string.Format(",QSTOPT{0}", this.QMarkDotLines));
					newDocument.Write(temp, 0, temp.Length);
					break;
				case QStop_Setting.Back:
					temp = System.Text.Encoding.ASCII.GetBytes(string.Format(",QSTOPB{0}", this.QMarkDotLines));
					newDocument.Write(temp, 0, temp.Length);
					break;
				case QStop_Setting.Gap:
					temp = System.Text.Encoding.ASCII.GetBytes(string.Format(",QSTOPG{0}", this.QMarkDotLines));
					newDocument.Write(temp, 0, temp.Length);
					break;
				case QStop_Setting.None:
					temp = System.Text.Encoding.ASCII.GetBytes(",QSTOPN");
					newDocument.Write(temp, 0, temp.Length);
					break;
			}
			// Quantity 1 writes no quantity setting at all. Example: 5 with optimizing on gives
			// ",QUANTITY5", and with it off gives ",QUANTITYNOPT5".
			if (this.PrintQuantity != 1 && this.PrintQuantityOptimized)
			{
				temp = System.Text.Encoding.ASCII.GetBytes(string.Format(",QUANTITY{0}", this.PrintQuantity));
				newDocument.Write(temp, 0, temp.Length);
			}
			else if(this.PrintQuantity != 1 && !this.PrintQuantityOptimized)
			{
				temp = System.Text.Encoding.ASCII.GetBytes(string.Format(",QUANTITYNOPT{0}", this.PrintQuantity));
				newDocument.Write(temp, 0, temp.Length);
			}
			// Landscape rotates the whole page by 270 degrees, apart from the rotation set on each
			// command.
			if (this.IsLandscapeMode)
			{
				temp = System.Text.Encoding.ASCII.GetBytes(",ROT270");
				newDocument.Write(temp, 0, temp.Length);
			}
			if (this.PageLength != 0)
			{
				temp = System.Text.Encoding.ASCII.GetBytes(string.Format(",STOP{0}", this.PageLength));
				newDocument.Write(temp, 0, temp.Length);
			}
			newDocument.WriteByte((byte)':');
			newDocument.Write(Document.EOL_byte, 0, Document.EOL_byte.Length);
			// The commands are copied from the stream, so calling this again gives the same bytes
			// as long as no more commands are written in between.
			temp = m_DocumentStream.ToArray();
			newDocument.Write(temp, 0, temp.Length);
			newDocument.WriteByte((byte)'}');
			newDocument.Write(Document.EOL_byte, 0, Document.EOL_byte.Length);
			return newDocument.ToArray();
		}
	}
}
