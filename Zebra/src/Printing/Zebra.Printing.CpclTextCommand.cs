/*
 * Builds the shared TEXT header that the text items extend. Orientations 90, 180 and 270 add that
 * number to the keyword, and any other value gives plain TEXT. The font command and the coordinate
 * command follow, separated by spaces.
 */
namespace Zebra.Printing
{
	public class CpclTextCommand
	{
		public CpclFont cFont = new CpclFont();
		public CpclFieldCoordinate Coordinate = new CpclFieldCoordinate();
		public CpclFieldOrientation FieldOrientation = new CpclFieldOrientation();
		public string Text = "";
		public CpclCountField Count = new CpclCountField();
		private string _Command = "";
		/// <summary>
		/// No text and no line end are added here. CpclTextItem and CpclMultilineTextItem append
		/// both.
		/// </summary>
		internal string Command
		{
			get
			{
				this._Command = "TEXT";
				if (this.FieldOrientation.Orient == 90)
				{
					this._Command += "90";
				}
				else
				{
					if (this.FieldOrientation.Orient == 180)
					{
						this._Command += "180";
					}
					else
					{
						if (this.FieldOrientation.Orient == 270)
						{
							this._Command += "270";
						}
					}
				}
				this._Command = string.Concat(new string[]
				{
					this._Command,
					" ",
					this.cFont.Command,
					" ",
					this.Coordinate.Command
				});
				return this._Command;
			}
		}
	}
}
