/*
 * Downloaded trade channel record adding no fields to what PlusOptionRecord reads.
 */
namespace MobileDatabase.Download
{
    public class TDLinxTradeChannel : PlusOptionRecord
    {
        public TDLinxTradeChannel() 
        : base() { }

        internal TDLinxTradeChannel(FieldScanner rr) 
            : base(rr) { }
    }
}
