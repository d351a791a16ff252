/*
 * Builds a CONCAT block that prints several text pieces in a row from one starting point. Each
 * CpclTextConcatItem holds either a fixed font or a scalable font, depending on which constructor
 * made it. CpclTextConcat collects items through the AddTextItem overloads in call order. Command
 * writes a header with the coordinate, one line per item and a closing ENDCONCAT.
 */
using System.Collections.Generic;
namespace Zebra.Printing
{
	public class CpclTextConcatItem
	{
		public CpclFont cFont = new CpclFont();
		/// <summary>
		/// Only the constructors set this. The parameterless constructor leaves it false, so an
		/// item built that way is written with cFont, even when only cScalableFont was filled in.
		/// </summary>
		internal bool IsScalableFont = false;
		public CpclScalableFont cScalableFont = new CpclScalableFont();
		/// <summary>
		/// On each item line this goes after the font fields and before the text.
		/// </summary>
		public decimal Offset;
		public string Text = "";
		public CpclTextConcatItem()
		{
		}
		public CpclTextConcatItem(string fontName, int fontSize, decimal offset, string text)
		{
            this.IsScalableFont = false;
			this.cFont.Name = fontName;
			this.cFont.Size = fontSize;
			this.Offset = offset;
			this.Text = text;
		}
		public CpclTextConcatItem(string fontName, int widthPointSize, int heightPointSize, decimal offset, string text)
		{
			this.IsScalableFont = true;
			this.cScalableFont.Name = fontName;
			this.cScalableFont.WidthPointSize = widthPointSize;
			this.cScalableFont.HeightPointSize = heightPointSize;
			this.Offset = offset;
			this.Text = text;
		}
	}
	public class CpclTextConcat
	{
		/// <summary>
		/// Starts at 0,0, and the constructor then overwrites both values.
		/// </summary>
		public CpclFieldCoordinate Coordinate = new CpclFieldCoordinate(0, 0);
		public CpclFieldOrientation FieldOrientation = new CpclFieldOrientation();
		private List<Zebra.Printing.CpclTextConcatItem> Concat = new List<Zebra.Printing.CpclTextConcatItem>();
		private string _Command;
		public CpclTextConcat(CpclTextConcatOrientation orient, decimal xCoordinate, decimal yCoordinate)
		{
			this.FieldOrientation.Orient = (int)orient;
			this.Coordinate.X = xCoordinate;
			this.Coordinate.Y = yCoordinate;
		}
		public void AddTextItem(string fontName, int fontSize, decimal offset, string text)
		{
			Zebra.Printing.CpclTextConcatItem item = new Zebra.Printing.CpclTextConcatItem(fontName, fontSize, offset, text);
			this.Concat.Add(item);
		}
		public void AddTextItem(string fontName, int widthPointSize, int heightPointSize, decimal offset, string text)
		{
			Zebra.Printing.CpclTextConcatItem item = new Zebra.Printing.CpclTextConcatItem(fontName, widthPointSize, heightPointSize, offset, text);
			this.Concat.Add(item);
		}
		public void AddTextItem(Zebra.Printing.CpclTextConcatItem textConcatItem)
		{
			this.Concat.Add(textConcatItem);
		}
		internal string Command
		{
			get
			{
				this._Command = "";
				// An empty list gives an empty string, not an empty CONCAT block.
				if (this.Concat.Count == 0)
				{
					return this._Command;
				}
				// Both 90 and 270 give the vertical form, and any other orientation gives the
				// horizontal form.
				if (this.FieldOrientation.Orient == 90 || this.FieldOrientation.Orient == 270)
				{
					this._Command += "VCONCAT";
				}
				else
				{
					this._Command += "CONCAT";
				}
				this._Command = this._Command + " " + this.Coordinate.Command + "\r\n";
				foreach (CpclTextConcatItem current in this.Concat)
				{
					// Example: a fixed font item with font 4, size 0, offset 5 and text Hi gives
					// "4 0 5 Hi". A scalable item with font F, sizes 10 and 12, offset 0 and text
					// Hi gives "ST F 10 12 0 Hi".
					if (current.IsScalableFont)
					{
						this._Command = this._Command + "ST " + current.cScalableFont.Name + " " + current.cScalableFont.WidthPointSize + " " + current.cScalableFont.HeightPointSize;
					}
					else
					{
						this._Command = this._Command + current.cFont.Name + " " + current.cFont.Size;
					}
					this._Command = this._Command + " " + current.Offset + " " + current.Text + "\r\n";
				}
				this._Command += "ENDCONCAT\r\n";
				return this._Command;
			}
		}
	}
}
