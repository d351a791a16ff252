/*
 * Loads a plant record whose extra field lists the suppliers linked to it, and tests a supplier id
 * against that list.
 */
using sollevik;
using MobileDatabase.Upload;
using System;
using System.Globalization;

namespace MobileDatabase.Download
{
    public class Plant : PlusOptionRecord
    {
        string suppliersBlob = "";

        public Plant()
        {
        }

        public bool IsSupplierAssociatedWithPlant(int supNid)
        {
            if (this.suppliersBlob == "0")
            {
                return false;
            }

            // The list holds ids, each followed by 's'. For "12s34s", 34 matches "s34s", while 4
            // matches neither "4s" at the start nor "s4s".
            return this.suppliersBlob.StartsWith(supNid.ToString(CultureInfo.InvariantCulture) + "s") ||
                this.suppliersBlob.Contains("s" + supNid.ToString(CultureInfo.InvariantCulture) + "s");
        }

        internal Plant(FieldScanner rr) : base(rr)
        {
            this.suppliersBlob = rr.FetchField();
        }
    }
}
