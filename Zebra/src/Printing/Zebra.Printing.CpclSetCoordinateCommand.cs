/*
 * Builds a line that sets an X coordinate, a Y coordinate or both. The write-only X and Y setters
 * each mark their axis as given, and Command then emits only the marked axes.
 */
namespace Zebra.Printing
{
	public class CpclSetCoordinateCommand
	{
		private decimal _X;
		private bool _XCoordinateSpecified = false;
		private decimal _Y;
		private bool _YCoordinateSpecified = false;
		public decimal X
		{
			set
			{
				_X = value;
				_XCoordinateSpecified = true;
			}
		}
		public decimal Y
		{
			set
			{
				_Y = value;
				_YCoordinateSpecified = true;
			}
		}
		/// <summary>
		/// Example: setting only Y to 20 gives "Y 20". Setting X to 10 and Y to 20 gives "XY 10
		/// 20". Setting neither leaves a single space before CR LF.
		/// </summary>
		internal string Command
		{
			get
			{
				_Command = "";
				if (_XCoordinateSpecified == true)
				{
					_Command += "X";
				}
				if (_YCoordinateSpecified == true)
				{
					_Command += "Y";
				}
				_Command += " ";
				if (_XCoordinateSpecified == true)
				{
					_Command = _Command + _X;
				}
				if (_YCoordinateSpecified == true)
				{
					if (_XCoordinateSpecified == true)
					{
						_Command += " ";
					}
					_Command = _Command + _Y;
				}
				_Command += "\r\n";
				return _Command;
			}
		}
		private string _Command = "";
	}
}
