/*
 * Builds a CPCL SETLP line from a font and a height, rebuilt on every read of Command.
 */
namespace Zebra.Printing
{
    public class CpclLpCommand
    {
        private decimal _Height = 0;
        public decimal Height
        {
            get { return _Height; }
            // A negative height is ignored: setting -5 after 10 leaves 10.
            set { if (value >= 0) { _Height = value; } }
        }

        public CpclFont cFont = new CpclFont();

        private string _Command = "";
        internal string Command
        {
            get
            {
                _Command = "SETLP " + cFont.Command + " " + Height + "\r\n";

                return _Command;
            }
        }
    }
}
