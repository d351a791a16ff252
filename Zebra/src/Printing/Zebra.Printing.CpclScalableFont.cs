/*
 * Holds a scalable font's name and its width and height point sizes. Command joins them with
 * spaces, as in "F 12 14", with no line break because the text item commands embed it inside their
 * own lines.
 */
namespace Zebra.Printing
{
	public class CpclScalableFont
	{
		public string Name
		{
			get
			{
				return _Name;
			}
			set
			{
				_Name = value;
			}
		}
		private int _WidthPointSize;
		public int WidthPointSize
		{
			get
			{
				return _WidthPointSize;
			}
			set
			{
				_WidthPointSize = value;
			}
		}
		private int _HeightPointSize;
		public int HeightPointSize
		{
			get
			{
				return _HeightPointSize;
			}
			set
			{
				_HeightPointSize = value;
			}
		}
		internal string Command
		{
			get
			{
				return Name + " " + WidthPointSize + " " + HeightPointSize;
			}
		}
		private string _Name = "";
	}
}
