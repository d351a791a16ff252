/*
 * Holds a downloaded territory record whose extra field is a string of brand family nids separated
 * by 'b'. GetTerritoryBrandFamilyNids parses that string into numbers on demand, and
 * ShrinkTerritories lets territories with equal strings share one string instance.
 */
using System.Collections.Generic;
using sollevik;
namespace MobileDatabase.Download
{
    public class Territory : PlusOptionRecord
    {
        // 'b' separated list of BrandFamilies that are assigned to this Territory
        private string brandFamilyAssignmentsBlob;
        public string BrandFamilyAssignmentsBlob
        {
            // A null blob, stored when the territory has no assignments, reads as empty through
            // this property.
            get { return (brandFamilyAssignmentsBlob ?? ""); }
            private set
            { brandFamilyAssignmentsBlob = value; }
        }
        public Territory()
        {
        }
        //===========================================
        /// <summary>
        /// Get the set of BrandFamilyNids that this Territory is assigned to 
        /// </summary>
        /// <returns></returns>
        public IEnumerable<int> GetTerritoryBrandFamilyNids()
        {
            var strings = this.brandFamilyAssignmentsBlob;
            if (strings != null) // only if territory has brand assignment will this be non-null
            {
                // Digits build a decimal number until a 'b' ends it: "12b7b" yields 12 then 7, and
                // "12b7" yields the same, with the last number coming from the check after the
                // loop.
                int n = 0;
                for (int i = 0; i < strings.Length; i++)
                {
                    var c = strings[i];
                    if (c == 'b')
                    {
                        yield return n;
                        n = 0;
                    }
                    else n = (n * 10) + c - '0';
                }
                // Only a positive leftover is yielded, so a trailing 'b' does not add a 0.
                if (n > 0) yield return n;
            }
        }
        
        //---------------------------------------------------
        public static void ShrinkTerritories(IEnumerable<Territory> AllTerritorys)
        {
            var internedStrings = new Dictionary<string, string>();
            foreach (var seg in AllTerritorys)
            {
            // Reading through the property turns a null blob into "", so after this call no
            // territory keeps a null blob.
            seg.BrandFamilyAssignmentsBlob = InternString(internedStrings, seg.BrandFamilyAssignmentsBlob);
            }
        } // end of ShrinkTerritories()
        //-----------------------------------------------
        private static string InternString(Dictionary<string, string> strings, string s)
        {
            // Null or empty is returned as is, which also keeps a null key away from the
            // dictionary.
            if (string.IsNullOrEmpty(s)) return s;
            string result;
            // The first instance seen becomes the shared copy, and later equal strings are swapped
            // for it.
            if (strings.TryGetValue(s, out result)) return result;
            strings[s] = s;
            return s;
            } // end of InternString()
        //-----------------------------------------------
        internal Territory(FieldScanner rr)
            : base(rr)
        {
            this.brandFamilyAssignmentsBlob = rr.FetchNullableString();
        }
    } // end of class
}
