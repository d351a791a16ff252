/*
 * Completes a single TEXT line: the inherited header, a space, the text and CR LF, followed by
 * whatever the Count field's command returns.
 */
namespace Zebra.Printing
{
	public class CpclTextItem : CpclTextCommand
	{
		private string _Command = "";
		public CpclTextItem()
		{
		}
		public CpclTextItem(CpclTextOrientation orient, string fontName, int fontSize, decimal xCoordinate, decimal yCoordinate, string text)
		{
			this.FieldOrientation.Orient = (int)orient;
			this.cFont.Name = fontName;
			this.cFont.Size = fontSize;
			this.Coordinate.X = xCoordinate;
			this.Coordinate.Y = yCoordinate;
			this.Text = text;
		}
		/// <summary>
		/// This hides the base Command, so a CpclTextCommand reference to this object produces only
		/// the header.
		/// </summary>
		internal new string Command
		{
			get
			{
				this._Command = base.Command + " " + this.Text + "\r\n" + this.Count.Command;
				return this._Command;
			}
		}
	}
}
