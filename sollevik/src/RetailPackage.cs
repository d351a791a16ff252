/*
 * Plain data holder for one package, identified by PkgNid: singular and plural names for the
 * primary pack and for two retail pack levels, each with its units per case.
 */
using System.Xml.Serialization;

namespace sollevik
{
    public class RetailPackage
    {
        public int PkgNid { get; set; }
        public string PrimaryPackSingular { get; set; }
        public string PrimaryPackPlural { get; set; }

        public string RetailPack1Singular { get; set; }
        public string RetailPack1Plural { get; set; }
        public int RetailPack1UnitsPerCase { get; set; }

        public string RetailPack2Singular { get; set; }
        public string RetailPack2Plural { get; set; }
        public int RetailPack2UnitsPerCase { get; set; }
    }
}
