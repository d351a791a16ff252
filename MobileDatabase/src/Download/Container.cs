/*
 * Holds a downloaded container record: three deposit and credit amounts, a second set of the same
 * three, and the container item nid, all read after the base record.
 */
namespace MobileDatabase.Download
{
    public class Container : PlusOptionRecord
    {
        public decimal CarrierDeposit { get; private set; }

        public decimal BagCredit { get; private set; }

        public decimal StatePickupCredit { get; private set; }
        
        public decimal CarrierDeposit2 { get; private set; }
        
        public decimal BagCredit2 { get; private set; }
        
        public decimal StatePickupCredit2 { get; private set; }
        
        public int ContainerItemNid{ get; private set; }

        public Container()
        { }

        internal Container(FieldScanner rr) : base(rr) 
        {
            // Amounts arrive as integer cents, so 250 becomes 2.50.
            CarrierDeposit = rr.FetchInt() / 100M;
            BagCredit = rr.FetchInt() / 100M;
            StatePickupCredit = rr.FetchInt() / 100M;

            CarrierDeposit2 = rr.FetchInt() / 100M;
            BagCredit2 = rr.FetchInt() / 100M;
            StatePickupCredit2 = rr.FetchInt() / 100M;
            
            ContainerItemNid = rr.FetchInt();
        }
    }
}
