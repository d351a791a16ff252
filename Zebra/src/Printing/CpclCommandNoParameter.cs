/*
 * Renders a CPCL command that takes no argument as its name followed by CRLF.
 */
namespace Zebra.Printing
{
    internal class CpclCommandNoParameter
    {
        private string _Name;
        private string _Command = "";

        public CpclCommandNoParameter(string name)
        {
            this._Name = name;
        }

        internal string Command
        {
            get 
            { 
                    _Command = this._Name + "\r\n" ;
                return _Command;    
            }

        }
    }

}
