/*
 * Builds an STF line that fits text into a window of a given width and height. The line uses only
 * the scalable font's name, so any point sizes set on cScalableFont never reach the command. The
 * constructor casts the orientation enum to an integer for FieldOrientation.
 */
namespace Zebra.Printing
{
	public class CpclScaleToFitTextItem
	{
		public CpclScalableFont cScalableFont = new CpclScalableFont();
		public CpclFieldCoordinate Coordinate = new CpclFieldCoordinate();
		public CpclFieldOrientation FieldOrientation = new CpclFieldOrientation();
		public decimal WindowWidth;
		public decimal WindowHeight;
		public string Text = "";
		private string _Command = "";
		public CpclScaleToFitTextItem()
		{
		}
		public CpclScaleToFitTextItem(CpclScaleToFitTextOrientation orient, string fontName, decimal windowWidth, decimal windowHeight, decimal xCoordinate, decimal yCoordinate, string text)
		{
			this.FieldOrientation.Orient = (int)orient;
			this.cScalableFont.Name = fontName;
			this.WindowWidth = windowWidth;
			this.WindowHeight = windowHeight;
			this.Coordinate.X = xCoordinate;
			this.Coordinate.Y = yCoordinate;
			this.Text = text;
		}
		internal string Command
		{
			get
			{
				this._Command = "";
				// Only an orientation of exactly 90 adds the V prefix. Any other value, 270
				// included, gives the plain STF form.
				if (this.FieldOrientation.Orient == 90)
				{
					this._Command += "V";
				}
				this._Command += "STF";
				this._Command = string.Concat(new object[]
				{
					this._Command,
					" ",
					this.cScalableFont.Name,
					" ",
					this.WindowWidth,
					" ",
					this.WindowHeight,
					" ",
					this.Coordinate.Command
				});
				this._Command = this._Command + " " + this.Text + "\r\n";
				return this._Command;
			}
		}
	}
}
