/*
 * Holds a downloaded record that adds two employee nids to the base fields, read from the scanner
 * in order after the base constructor has read its own.
 */
namespace MobileDatabase.Download
{
    public class ServiceZone : PlusOptionRecord
        {
        //-------------------------------
        public readonly int ServiceTechEmpNid;
        public readonly int TemporaryServiceTechEmpNid;
        //-------------------------------
        public ServiceZone()
        {
        }
        internal ServiceZone(FieldScanner rr)
            : base(rr)
        {
            ServiceTechEmpNid = rr.FetchInt();
            TemporaryServiceTechEmpNid = rr.FetchInt();
        }
    } // end of class
}
