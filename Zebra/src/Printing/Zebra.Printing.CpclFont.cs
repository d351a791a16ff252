namespace Zebra.Printing
{
	/// <summary>
	/// A resident font: its name (number) and size (number), as the TEXT, SETLP, FG, CONCAT and
	/// BARCODE-TEXT commands take them.
	/// </summary>
	public class CpclFont
	{
		public string Name = "";
		public int Size;
		internal string Command
		{
			get
			{
				// Produces "name size", for example "4 0", with no line ending.
				return Name + " " + Size;
			}
		}
	}
}
