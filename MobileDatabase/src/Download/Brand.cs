/*
 * Holds one brand's attributes, which are filled from a FieldScanner in a fixed field order after
 * the base PlusOptionRecord constructor has read its own fields. Flags and family ids are exposed
 * through getters only, while the beer-related ids and the beverage type also have public setters.
 * The parameterless constructor leaves every value at its default, except IsActive, which starts
 * as true.
 */
using sollevik;

namespace MobileDatabase.Download
{
    public class Brand : PlusOptionRecord
    {
        private int privateLabelFamNid;
        public int PrivateLabelFamNid
        {
            get { return privateLabelFamNid; }
        }

        private int brandFamilyNid;
        public int BrandFamilyNid
        {
            get { return brandFamilyNid; }
        }

        private bool isStrongBeer;
        public bool IsStrongBeer
        {
            get { return isStrongBeer; }
        }

        private bool isCompetitor;
        public bool IsCompetitor
        {
            get { return isCompetitor; }
        }

        private bool isWine;
        public bool IsWine
        {
            get { return isWine; }
        }

        /// <summary>
        /// Defaults to true, so a Brand built with the parameterless constructor counts as active.
        /// </summary>
        private bool isActive = true;
        public bool IsActive
        {
            get { return isActive; }
        }

        private eDateCodeLabelFormat dateCodeLabelFormat;
        public eDateCodeLabelFormat DateCodeLabelFormat
        {
            get { return dateCodeLabelFormat; }
        }

        public int BeerAvailabilityNid { get; set; }
        public int BeerBreweryNid { get; set; }
        public int ContinentNid { get; set; }
        public int CountryNid { get; set; }
        public int BeerCraftCategoryNid { get; set; }
        public int BeerGlasswareNid { get; set; }
        public int BeerRegionCategoryNid { get; set; }
        public int BeerStyleNid { get; set; }
        public int BeerTypeNid { get; set; }
        public eBrandBeverageType BrandBeverageType { get; set; }
        /// <summary>
        /// The brand heads a brand family; only such brands are offered as UX survey choices.
        /// </summary>
        public bool FamilyBrandFlag { get; private set; }

        public Brand()
        {
        }

        /// <summary>
        /// Reads fields strictly in sequence, so reordering, adding or removing any Fetch call
        /// shifts every field read after it.
        /// </summary>
        internal Brand(FieldScanner rr)
            : base(rr)
        {
            privateLabelFamNid = rr.FetchInt();
            brandFamilyNid = rr.FetchInt();
            // Any nonzero integer becomes true; for example, 2 gives true and 0 gives false.
            isStrongBeer = rr.FetchInt() != 0;
            isCompetitor = rr.FetchInt() != 0;
            isWine = rr.FetchInt() != 0;

            // These two integers are read and discarded so that the next read lands on the date
            // code label format.
            rr.FetchInt();
            rr.FetchInt();

            // The cast does not check the value, so an integer with no matching enum member is
            // still stored.
            dateCodeLabelFormat = (eDateCodeLabelFormat)rr.FetchInt();

            BeerAvailabilityNid = rr.FetchInt();
            BeerBreweryNid = rr.FetchInt();
            ContinentNid = rr.FetchInt();
            CountryNid = rr.FetchInt();
            BeerCraftCategoryNid = rr.FetchInt();
            BeerGlasswareNid = rr.FetchInt();
            BeerRegionCategoryNid = rr.FetchInt();
            BeerStyleNid = rr.FetchInt();
            BeerTypeNid = rr.FetchInt();
            BrandBeverageType = (eBrandBeverageType)rr.FetchInt();
            // A null value maps to true, the same as the field's default.
            isActive = rr.FetchNullableBool() ?? true;
            FamilyBrandFlag = rr.FetchBool();
        }
    }
}
