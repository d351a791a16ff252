/*
 * Wraps the inherited TEXT header in an ML to ENDML block. The constructor sets font, position and
 * orientation on the base fields and empties Text. Each AddTextLine call adds one line to Text.
 */
namespace Zebra.Printing
{
	public class CpclMultilineTextItem : CpclTextCommand
	{
		public decimal Height;
		private string _Command = "";
		public CpclMultilineTextItem()
		{
		}
		public CpclMultilineTextItem(decimal height, CpclTextOrientation orient, string fontName, int fontSize, decimal xCoordinate, decimal yCoordinate)
		{
			this.Height = height;
			this.FieldOrientation.Orient = (int)orient;
			this.cFont.Name = fontName;
			this.cFont.Size = fontSize;
			this.Coordinate.X = xCoordinate;
			this.Coordinate.Y = yCoordinate;
			this.Text = "";
		}
		public void AddTextLine(string text)
		{
			this.Text = this.Text + text + "\r\n";
		}
		/// <summary>
		/// Example: Height 30 with lines A and B gives "ML 30", the TEXT header, A, B and ENDML,
		/// each followed by CR LF. This hides the base Command rather than overriding it, so a
		/// CpclTextCommand reference gets only the header.
		/// </summary>
		internal new string Command
		{
			get
			{
				this._Command = string.Concat(new object[]
				{
                    "ML ",
					this.Height,
					"\r\n",
					base.Command,
					"\r\n",
					this.Text,
					"ENDML\r\n"
				});
				return this._Command;
			}
		}
	}
}
