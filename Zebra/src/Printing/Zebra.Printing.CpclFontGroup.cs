/*
 * Builds a font group line from a list of fonts. AddFont appends one name and size pair, in call
 * order. Command joins the group number and every pair into a single line.
 */
using System.Collections.Generic;
namespace Zebra.Printing
{
	public class CpclFontGroupItem
	{
		public CpclFont cFont = new CpclFont();
		public CpclFontGroupItem(string fontName, int fontSize)
		{
			this.cFont.Name = fontName;
			this.cFont.Size = fontSize;
		}
	}
	public class CpclFontGroup
	{
		public int GroupNumber;
		private List<Zebra.Printing.CpclFontGroupItem> FontGroup = new List<Zebra.Printing.CpclFontGroupItem>();
		private string _Command;
		public CpclFontGroup()
		{
		}
		public CpclFontGroup(int fontGroupNumber)
		{
			this.GroupNumber = fontGroupNumber;
		}
		public void AddFont(string fontName, int fontSize)
		{
			Zebra.Printing.CpclFontGroupItem item = new Zebra.Printing.CpclFontGroupItem(fontName, fontSize);
			this.FontGroup.Add(item);
		}
		/// <summary>
		/// The string is rebuilt on each read. An empty group gives an empty string, not a bare FG
		/// line. Example: group 2 with fonts 7/0 and 4/1 gives "FG 2 7 0 4 1" followed by CR LF.
		/// </summary>
		internal string Command
		{
			get
			{
				this._Command = "";
				if (this.FontGroup.Count > 0)
				{
					this._Command = this._Command + "FG " + this.GroupNumber;
					foreach (CpclFontGroupItem current in this.FontGroup)
					{
						this._Command = this._Command + " " + current.cFont.Name + " " + current.cFont.Size;
					}
					this._Command += "\r\n";
				}
				return this._Command;
			}
		}
	}
}
