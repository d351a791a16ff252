// CusLostReason -- just like PlusOptionRecord apparently


namespace MobileDatabase.Download
{
    /// <summary>
    /// Adds nothing to PlusOptionRecord.
    /// </summary>
    public class CusLostReason : PlusOptionRecord
    {
        // ctor
        public CusLostReason() { }
        /// <summary>
        /// Field reading is done entirely by the base constructor.
        /// </summary>
        internal CusLostReason(MobileDatabase.Download.FieldScanner rr) : base(rr) { }
    }
    

}
