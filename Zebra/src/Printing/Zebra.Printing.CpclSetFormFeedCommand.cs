/*
 * Builds the SETFF line from MaxFeed and SkipLength. Each setter ignores negative values and keeps
 * the earlier value (0 at first). Example: 100 and 5 give "SETFF 100 5".
 */
namespace Zebra.Printing
{
	public class CpclSetFormFeedCommand
	{
		private decimal _MaxFeed;
		public decimal MaxFeed
		{
			get
			{
				return _MaxFeed;
			}
			set
			{
				if (value >= 0)
				{
					_MaxFeed = value;
				}
			}
		}
		private decimal _SkipLength;
		public decimal SkipLength
		{
			get
			{
				return _SkipLength;
			}
			set
			{
				if (value >= 0)
				{
					_SkipLength = value;
				}
			}
		}
		internal string Command
		{
			get
			{
				_Command = "SETFF " + MaxFeed + " " + SkipLength + "\r\n";
				return _Command;
			}
		}
		private string _Command = "";
	}
}
