/*
 * Holds the read-only attributes of one brand. They are set once through a constructor and exposed
 * only by getters. The brand identifies itself to IRecNid consumers by its brand number.
 */
namespace sollevik.PricingLogic
{
    public class CachedBrand : IRecNid
    {
        private int brandNid;
        private int brandFamilyNid;		// Will be zero if the brand isn't in a brand family
        private int privateLabelFamNid;
        private bool isStrongBeer;
        private bool isCompetitor;
        private bool isWine;
        private eBrandBeverageType brandBeverageType;

        public int BrandNid { get { return this.brandNid; } }
        public int BrandFamilyNid { get { return this.brandFamilyNid; } }
        public int PrivateLabelFamNid { get { return this.privateLabelFamNid; } }
        public bool IsStrongBeer { get { return this.isStrongBeer; } }
        public bool IsCompetitor { get { return this.isCompetitor; } }
        public bool IsWine { get { return this.isWine; } }
        public eBrandBeverageType BrandBeverageType { get { return this.brandBeverageType; } }

        // Minimal Constructor
        public CachedBrand(int brandNid)
        {
            // Only the key is set here. Both family numbers stay zero, every flag stays false and
            // BrandBeverageType takes the enum's default value, so a brand built this way reads as
            // outside any brand family.
            this.brandNid = brandNid;
        }

        public CachedBrand(
                int brandNid,
                int brandFamilyNid,
                int privateLabelFamNid,
                bool isStrongBeer,
                bool isCompetitor,
                bool isWine,
                eBrandBeverageType brandBeverageType
            )
        {
            this.brandNid = brandNid;
            this.brandFamilyNid = brandFamilyNid;
            this.privateLabelFamNid = privateLabelFamNid;
            this.isStrongBeer = isStrongBeer;
            this.isCompetitor = isCompetitor;
            this.isWine = isWine;
            this.brandBeverageType = brandBeverageType;
        }

        #region IRecNid Members

        /// <summary>
        /// RecNid mirrors BrandNid, so code that works with IRecNid records keys a CachedBrand by
        /// its brand number.
        /// </summary>
        public int RecNid
        {
            get { return this.BrandNid; }
        }

        #endregion
    }
}
