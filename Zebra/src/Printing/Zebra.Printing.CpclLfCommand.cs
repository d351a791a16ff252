/*
 * Builds the SETLF line from Height. The setter ignores negative values, so the earlier height
 * stays (0 at first).
 */
namespace Zebra.Printing
{
	public class CpclLfCommand
	{
		private decimal _Height;
		public decimal Height
		{
			get
			{
				return _Height;
			}
			set
			{
				if (value >= 0)
				{
					_Height = value;
				}
			}
		}
		internal string Command
		{
			get
			{
				_Command = "SETLF " + Height + "\r\n";
				return _Command;
			}
		}
		private string _Command = "";
	}
}
