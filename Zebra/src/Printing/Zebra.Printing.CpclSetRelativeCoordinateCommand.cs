/*
 * Puts R in front of the inherited coordinate line, so "X 10" becomes "RX 10".
 */
namespace Zebra.Printing
{
	public class CpclSetRelativeCoordinateCommand : CpclSetCoordinateCommand
	{
		internal new string Command
		{
			get
			{
				_Command2 = "R";
				_Command2 += base.Command;
				return _Command2;
			}
		}
		private string _Command2 = "";
	}
}
