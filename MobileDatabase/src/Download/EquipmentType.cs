/*
 * Downloaded record adding no fields to what PlusOptionRecord reads.
 */
namespace MobileDatabase.Download
{
    public class EquipmentType : PlusOptionRecord
    {
        public EquipmentType() 
        : base() { }

        internal EquipmentType(FieldScanner rr) 
            : base(rr) { }
    }

}
