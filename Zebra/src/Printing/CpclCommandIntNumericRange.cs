/*
 * Integer form of the named range setting. A value outside the inclusive bounds is ignored, and
 * the default is kept until a valid value arrives. Command renders the name, a space, the value
 * and CRLF.
 */
namespace Zebra.Printing
{
    internal class CpclCommandIntNumericRange
    {
        private string _Name;
        private string _Command = "";
        private int _LowestValue,_HighestValue;
        private int _DefaultValue;

        // Constructor 
        public CpclCommandIntNumericRange(string name, 
                                                int lowestValue, 
                                                int higestValue, 
                                                int defaultValue)
        {
            this._Name = name;
            this._LowestValue = lowestValue;
            this._HighestValue = higestValue;
            this._DefaultValue = defaultValue;
            this._val = this._DefaultValue;
        }

        private int _val;

        public int  val
        {        
            get 
            { 
                return this._val;
            }

            set
            {
                if (( value >= this._LowestValue ) &&
                    ( value <= this._HighestValue ))
                {
                    this._val = value;
                }
            }
        }

        internal string Command
        {
            get 
            { 
                // For SETLP-TIMEOUT with value 8 this gives SETLP-TIMEOUT 8 followed by CRLF; the
                // text is rebuilt on every read.
                _Command = this._Name + " " + val + "\r\n" ;
                return _Command;    
            }

        }

    }

}
