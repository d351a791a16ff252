/*
 * A record type adding no fields; its scanner constructor only hands the scanner to the base.
 */
using sollevik;
namespace MobileDatabase.Download
{
    public class TDLinxFoodType : PlusOptionRecord
    {
        public TDLinxFoodType()
        {
        }
        //-----------------------------------------------
        internal TDLinxFoodType(FieldScanner rr): base(rr)
        {
        }
    } // end of class
}
