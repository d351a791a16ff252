/*
 * Builds one ST line of scalable text from a rotation prefix, a font, a coordinate and the text.
 * The two full constructors differ only in whether they set Rotation.Rotate. When it is not set,
 * the rotation object keeps the -1 it was created with.
 */
namespace Zebra.Printing
{
	public class CpclScalableTextItem
	{
		public CpclScalableFont cScalableFont = new CpclScalableFont();
		public CpclFieldCoordinate Coordinate = new CpclFieldCoordinate();
		public CpclScalableTextRotation Rotation = new CpclScalableTextRotation(-1);
		public string Text = "";
		private string _Command = "";
		public CpclScalableTextItem()
		{
		}
		public CpclScalableTextItem(string fontName, int widthPointSize, int heightPointSize, decimal xCoordinate, decimal yCoordinate, string text)
		{
			this.cScalableFont.Name = fontName;
			this.cScalableFont.WidthPointSize = widthPointSize;
			this.cScalableFont.HeightPointSize = heightPointSize;
			this.Coordinate.X = xCoordinate;
			this.Coordinate.Y = yCoordinate;
			this.Text = text;
		}
		public CpclScalableTextItem(int rotation, string fontName, int widthPointSize, int heightPointSize, decimal xCoordinate, decimal yCoordinate, string text)
		{
			this.Rotation.Rotate = rotation;
			this.cScalableFont.Name = fontName;
			this.cScalableFont.WidthPointSize = widthPointSize;
			this.cScalableFont.HeightPointSize = heightPointSize;
			this.Coordinate.X = xCoordinate;
			this.Coordinate.Y = yCoordinate;
			this.Text = text;
		}
		/// <summary>
		/// Whatever Rotation.Command returns is placed directly before ST with no separator. After
		/// it come a space, the font's name and sizes, a space and the coordinate's text. Then a
		/// space, Text and CR LF end the line. Only the font part has a fixed shape here, since the
		/// other parts come from their own objects.
		/// </summary>
		internal string Command
		{
			get
			{
				this._Command = "";
				this._Command = this.Rotation.Command + "ST";
				this._Command = string.Concat(new string[]
				{
					this._Command,
					" ",
					this.cScalableFont.Command,
					" ",
					this.Coordinate.Command
				});
				this._Command = this._Command + " " + this.Text + "\r\n";
				return this._Command;
			}
		}
	}
}
