/*
 * Holds one named CPCL setting with an inclusive decimal range and a default, and renders it as a
 * single command line. A value outside the range is dropped, so the setting keeps its last valid
 * value.
 */
namespace Zebra.Printing
{
    internal class CpclCommandDecimalNumericRange
    {
        private string _Name;
        private string _Command = "";
        private decimal _LowestValue,_HighestValue;
        private decimal _DefaultValue;

        // Constructor 
        public CpclCommandDecimalNumericRange(string name, 
                                                decimal lowestValue, 
                                                decimal higestValue, 
                                                decimal defaultValue)
        {
            this._Name = name;
            this._LowestValue = lowestValue;
            this._HighestValue = higestValue;
            this._DefaultValue = defaultValue;
            // The default is taken as is, without the range check the val setter applies.
            this._val = this._DefaultValue;
        }

        private decimal _val;

        public decimal val
        {        
            get 
            { 
                return this._val;
            }

            set
            {
                // Out-of-range values are ignored without an error: with a range of 0 to 5,
                // setting 7 leaves val at its previous value.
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
                // Uses the invariant culture's decimal format; for example, "SETBOLD" with value 2
                // gives "SETBOLD 2\r\n".
                _Command = this._Name + " " + val.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\r\n" ;
                return _Command;    
            }

        }

    }

}
