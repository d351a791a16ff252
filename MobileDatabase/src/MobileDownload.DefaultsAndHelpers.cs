/*
 * Fills in defaults for a downloaded data set, lazily decodes tax and allocation blobs, and
 * supplies small named converters that other code can pass as delegates. EnsureNonNullCollections
 * throws when the handheld records are missing. Otherwise it leaves any existing collection alone
 * and replaces each null one with an empty array or empty table, so later enumeration does not
 * have to check for null. The tax-rate, tax-schedule and customer-allocation getters each build a
 * lookup object from a raw blob on first use, then drop the blob reference, so each blob is parsed
 * at most once per instance. The client flags and converters read shared instance state or the
 * current scanner line and keep no state of their own.
 */
using sollevik;
using sollevik.PricingLogic;
using MobileDatabase.Download;
using RetailInitiative = MobileDatabase.Download.RetailInitiative;
using UxField = MobileDatabase.Download.UxField;
using System.Collections.Generic;
using System.Linq;
using System;
using CommonTypes;

namespace MobileDatabase {
    #region MobileDownload
    public partial class MobileDownload {

        /// <summary>
        /// Only AllHandheldRecords is required, and a null value there throws a plain Exception
        /// before anything else is filled in. Every other member is replaced only when null, so an
        /// empty array or table that was already loaded is kept as is. The one exception is
        /// AllCompanies, which is also replaced when it is empty.
        /// </summary>
        void EnsureNonNullCollections() {
            if (AllHandheldRecords == null) throw new Exception("Missing handheld record");
            // A null or empty company list becomes a single Company with RecNid 1, key "1" and
            // name "NA", so after this call AllCompanies always holds at least one entry.
            if (AllCompanies == null || !AllCompanies.Any()) AllCompanies = new Company[] { new Company(){ RecNid=1, RecKey="1", RecName="NA"} };
            // A zero-length array stands in for an absent list, so foreach and LINQ over it simply
            // yield nothing instead of throwing.
            if (AllActionItems == null) AllActionItems = new ActionItem[0];
            if (AllActionItemTypes == null) AllActionItemTypes = new ActionItemType[0];
            if (AllAdAlerts == null) AllAdAlerts = new AdAlert[0];
            if (AllAuthorizedItemLists == null) AllAuthorizedItemLists = new AuthorizedItemList[0];
            if (AllBackorderRequests == null) AllBackorderRequests = new BackorderRequest[0];
            if (AllBeerAvailabilities == null) AllBeerAvailabilities = new BeerAvailability[0];
            if (AllBeerBreweries == null) AllBeerBreweries = new BeerBrewery[0];
            if (AllBeerCraftCategories == null) AllBeerCraftCategories = new BeerCraftCategory[0];
            if (AllBeerGlasswares == null) AllBeerGlasswares = new BeerGlassware[0];
            if (AllBeerRegionCategories == null) AllBeerRegionCategories = new BeerRegionCategory[0];
            if (AllBeerStyles == null) AllBeerStyles = new BeerStyle[0];
            if (AllBeerTypes == null) AllBeerTypes = new BeerType[0];
            if (AllBrandFamilys == null) AllBrandFamilys = new BrandFamily[0];
            if (AllCompanyGroups == null) AllCompanyGroups = new CompanyGroup[0];
            if (AllComplaintCodes == null) AllComplaintCodes = new ComplaintCode[0];
            if (AllContactRecords == null) AllContactRecords = new ContactRecord[0];
            if (AllContainers == null) AllContainers = new Container[0];
            if (AllContinents == null) AllContinents = new Continent[0];
            if (AllCoops == null) AllCoops = new Coop[0];
            if (AllCounties == null) AllCounties = new County[0];
            if (AllCountries == null) AllCountries = new Country[0];
            if (AllCreditCalendars == null) AllCreditCalendars = new CreditCalendar[0];
            if (AllCrvContainerTypes == null) AllCrvContainerTypes = new CrvContainerType[0];
            if (AllCusLostReasons == null) AllCusLostReasons = new CusLostReason[0];
            if (AllCustomerProductTargetingRules == null) AllCustomerProductTargetingRules = new CustomerProductTargetingRule[0];
            if (AllCustomers == null) AllCustomers = new Customer[0];
            if (AllCustomerSets == null) AllCustomerSets = new CustomerSet[0];
            if (AllDeliveryCharges == null) AllDeliveryCharges = new DeliveryCharge[0];
            if (AllDownloadedDeliveryRecords == null) AllDownloadedDeliveryRecords = new DownloadedDeliveryRecord[0];
            if (AllDownloadedOrderToPicks == null) AllDownloadedOrderToPicks = new DownloadedOrderToPick[0];
            if (AllDropPoints == null) AllDropPoints = new DropPoint[0];
            if (AllEquipment == null) AllEquipment = new Equipment[0];
            if (AllEquipmentModels == null) AllEquipmentModels = new EquipmentModel[0];
            if (AllEquipmentTypes == null) AllEquipmentTypes = new EquipmentType[0];
            if (AllGeographicAreas == null) AllGeographicAreas = new GeographicArea[0];
            if (AllInvoiceLogos == null) AllInvoiceLogos = new InvoiceLogo[0];
            if (AllItemWriteoffReasons == null) AllItemWriteoffReasons = new ItemWriteoffReason[0];
            if (AllManufacturers == null) AllManufacturers = new Manufacturer[0];
            if (AllMboGoals == null) AllMboGoals = new MboGoal[0];
            if (AllMboIncentivePrograms == null) AllMboIncentivePrograms = new MboIncentiveProgram[0];
            if (AllMinimumOrderQtys == null) AllMinimumOrderQtys = new MinimumOrderQty[0];
            if (AllNonServiceReasons == null) AllNonServiceReasons = new NonServiceReason[0];
            if (AllObjectives == null) AllObjectives = new Objective[0];
            if (AllObjectiveTypes == null) AllObjectiveTypes = new ObjectiveType[0];
            if (AllOrderTypes == null) AllOrderTypes = new OrderType[0];
            if (AllPermits == null) AllPermits = new Permit[0];
            if (AllPlants == null) AllPlants = new Plant[0];
            if (AllPriceBasisRecords == null) AllPriceBasisRecords = new PriceBasisRecord[0];
            if (AllPriceBookRecords == null) AllPriceBookRecords = new PriceBookRecord[0];
            if (AllPriceRules == null) AllPriceRules = new PriceRule[0];
            if (AllPriceSheetRecords == null) AllPriceSheetRecords = new PriceSheetRecord[0];
            if (AllProductClasss == null) AllProductClasss = new ProductClass[0];
            if (AllProductSets == null) AllProductSets = new ProductSet[0];
            if (AllPurchaseCategorys == null) AllPurchaseCategorys = new PurchaseCategory[0];
            // The sollevik namespace is spelled out here to select that ReportLayout type.
            if (AllReportLayouts == null) AllReportLayouts = new sollevik.ReportLayout[0];
            if (AllRetailerListTypes == null) AllRetailerListTypes = new RetailerListType[0];
            // RetailInitiative and, further down, UxField resolve through the using aliases at the
            // top to the MobileDatabase.Download types.
            if (AllRetailInitiatives == null) AllRetailInitiatives = new RetailInitiative[0];
            if (AllRetailPriceLists == null) AllRetailPriceLists = new RetailPriceList[0];
            if (AllShelfSequenceRecords == null) AllShelfSequenceRecords = new ShelfSequenceRecord[0];
            if (AllShippers == null) AllShippers = new Shipper[0];
            if (AllSplitCaseCharges == null) AllSplitCaseCharges = new SplitCaseCharge[0];
            if (AllStates == null) AllStates = new State[0];
            if (AllSuppliers == null) AllSuppliers = new Supplier[0];
            if (AllSurveyRecords == null) AllSurveyRecords = new SurveyRecord[0];
            if (AllTapLocations == null) AllTapLocations = new TapLocation[0];
            if (AllTaxAreas == null) AllTaxAreas = new TaxArea[0];
            if (AllTaxClasss == null) AllTaxClasss = new TaxClass[0];
            if (AllTICategorys == null) AllTICategorys = new TICategory[0];
            if (AllTIItems == null) AllTIItems = new TIItem[0];
            if (AllTradingPartners == null) AllTradingPartners = new TradingPartner[0];
            if (AllTradingPartnerSupplements == null) AllTradingPartnerSupplements = new TradingPartnerSupplements[0];
            if (AllUxFields == null) AllUxFields = new UxField[0];
            if (AllUxSurveyDownloadAnswers == null) AllUxSurveyDownloadAnswers = new UxSurveyDownloadAnswer[0];
            if (AllUxSurveyLines == null) AllUxSurveyLines = new UxSurveyLine[0];
            if (AllUxSurveys == null) AllUxSurveys = new UxSurvey[0];
            if (AllVendPlanogramRecords == null) AllVendPlanogramRecords = new VendPlanogramRecord[0];
            if (AllVoidReasons == null) AllVoidReasons = new VoidReason[0];
            if (AllWBTGMenus == null) AllWBTGMenus = new WBTGMenu[0];
            if (AllWineAppellations == null) AllWineAppellations = new WineAppellation[0];
            if (AllWineCharacters == null) AllWineCharacters = new WineCharacter[0];
            if (AllWineClassifications == null) AllWineClassifications = new WineClassification[0];
            if (AllWineColors == null) AllWineColors = new WineColor[0];
            if (AllWineRegions == null) AllWineRegions = new WineRegion[0];
            if (AllWineTypes == null) AllWineTypes = new WineType[0];
            if (AllWineVarietals == null) AllWineVarietals = new WineVarietal[0];
            // From here on, most keyed collections default to fresh empty MyTable instances, and
            // ItemsByItemNid defaults to a RecNidArray rather than an array.
            if (Brands == null) Brands = new MyTable<Brand>();
            if (Categorys == null) Categorys = new MyTable<Category>();
            if (Employees == null) Employees = new MyTable<Employee>();
            if (FamilyMajorAccounts == null) FamilyMajorAccounts = new MyTable<FamilyMajorAccount>();
            if (HoldCodes == null) HoldCodes = new MyTable<HoldCode>();
            if (ItemsByItemNid == null) ItemsByItemNid = new RecNidArray<ItemRecord>();
            // Messages must be non-null for GetEmployeeMessages and GetEmployeeUnreadMessages,
            // because LINQ Where throws ArgumentNullException on a null source.
            if (Messages == null) Messages = new Message[0];
            if (Packages == null) Packages = new MyTable<Package>();
            if (PaymentTermss == null) PaymentTermss = new MyTable<PaymentTerms>();
            if (PromoCodes == null) PromoCodes = new MyTable<PromoCode>();
            if (PromoSectionRecords == null) PromoSectionRecords = new MyTable<PromoSectionRecord>();
            if (RetailPlanograms == null) RetailPlanograms = new MyTable<RetailPlanogram>();
            if (SalesBalancingRules == null) SalesBalancingRules = new MyTable<SalesBalancingRule>();
            if (SalesChannels == null) SalesChannels = new MyTable<SalesChannel>();
            if (ServiceZones == null) ServiceZones = new MyTable<ServiceZone>();
            if (SkinnyCustomers == null) SkinnyCustomers = new MyTable<SkinnyCustomer>();
            if (SkinnyItems == null) SkinnyItems = new MyTable<SkinnyItem>();
            if (TDLinxFoodTypes == null) TDLinxFoodTypes = new MyTable<TDLinxFoodType>();
            if (TDLinxNeighborhoods == null) TDLinxNeighborhoods = new MyTable<TDLinxNeighborhood>();
            if (TDLinxSubChannels == null) TDLinxSubChannels = new MyTable<TDLinxSubChannel>();
            if (TDLinxTradeChannels == null) TDLinxTradeChannels = new MyTable<TDLinxTradeChannel>();
            if (Territorys == null) Territorys = new MyTable<Territory>();
            if (Trucks == null) Trucks = new MyTable<Truck>();
            if (Warehouses == null) Warehouses = new MyTable<Warehouse>();
            if (WebLinkAudiences == null) WebLinkAudiences = new MyTable<WebLinkAudience>();
            if (WebLinks == null) WebLinks = new MyTable<WebLink>();
        }

        #region helpers
        /// <summary>
        /// Discards the rest of the current input line by moving the shared scanner on to the next
        /// line.
        /// </summary>
        void Skip() { scanner.BumpToNextLine(); }
        /// <summary>
        /// On the first call, taxRatesBlob is parsed into a TaxRates object and the blob field is
        /// set to null so the raw data can be collected. Later calls reuse the parsed object, so
        /// the blob must be assigned before the first call, and assigning it again afterwards has
        /// no effect. The result is whatever the TaxRates indexer returns for taxAreaNid.
        /// </summary>
        public List<TaxRateRecord> GetTaxRates(int taxAreaNid) {
            if (_lazyTaxRates == null) {
                _lazyTaxRates = new TaxRates(taxRatesBlob);
                taxRatesBlob = null;
            }
            return _lazyTaxRates[taxAreaNid];
        }
        /// <summary>
        /// Uses the same parse-once pattern as GetTaxRates: taxScheduleDetailsBlob is read on the
        /// first call and then released, and every call indexes the parsed object by
        /// taxScheduleNid.
        /// </summary>
        public List<TaxScheduleDetailRecord> GetTaxScheduleDetails(int taxScheduleNid) {
            if (_lazyTaxScheduleDetails == null) {
                _lazyTaxScheduleDetails = new TaxScheduleDetails(taxScheduleDetailsBlob);
                taxScheduleDetailsBlob = null;
            }
            return _lazyTaxScheduleDetails[taxScheduleNid];
        }
        /// <summary>
        /// This method and GetCustomerAllocations share _lazyCusAllocations. Whichever runs first
        /// parses cusAllocationsBlob and clears it, and the other reuses that parsed object.
        /// </summary>
        public ItemAllocation[] GetCusAllocationRecords(int cusNid) {
            if (_lazyCusAllocations == null) {
                _lazyCusAllocations = new CusAllocations(cusAllocationsBlob);
                cusAllocationsBlob = null;
            }
            return _lazyCusAllocations[cusNid];
        }
        /// <summary>
        /// Returns the whole parsed allocation object rather than one customer's records, building
        /// it from the blob first if neither allocation getter has run yet.
        /// </summary>
        public CusAllocations GetCustomerAllocations() {
            if (_lazyCusAllocations == null) {
                _lazyCusAllocations = new CusAllocations(cusAllocationsBlob);
                cusAllocationsBlob = null;
            }
            return _lazyCusAllocations;
        }
        /// <summary>
        /// Scans every message and keeps those whose ToEmpNids contains empNid. The result is a new
        /// array, which is empty when the employee has no messages.
        /// </summary>
        public Message[] GetEmployeeMessages(int empNid) {
            return Messages.Where(x => x.ToEmpNids.Contains(empNid)).ToArray();
        }
        /// <summary>
        /// Same scan as GetEmployeeMessages, but membership in UnreadEmpNids is the only test for
        /// whether a message counts as unread.
        /// </summary>
        public Message[] GetEmployeeUnreadMessages(int empNid) {
            return Messages.Where(x => x.UnreadEmpNids.Contains(empNid)).ToArray();
        }
        /// <summary>
        /// This is an iterator, so nothing runs until the caller enumerates it, and HandheldRecord
        /// and Warehouses are read at that moment. The route warehouse nid always comes first. Each
        /// warehouse with HasLevels follows, in table order. Nothing removes repeats, so if the
        /// route warehouse is also in Warehouses with HasLevels, its nid is yielded twice.
        /// </summary>
        public IEnumerable<int> GetWhseNidsNeedingSellableInventoryData() {
            yield return HandheldRecord.RouteWhseNid;
            foreach (Warehouse w in Warehouses) {
                if (w.HasLevels) yield return w.RecNid;
            }
        }

        #region Short-cut properties used to tell if specific clients
        // using these may not be a great idea. They strongly indicate some sort of behavior that could be done as data driven logic.

        public bool IsHarpoon { get { return HandheldRecord.IsHarpoon; } }
        /// <summary>
        /// Each of these flags reads HandheldRecord on every access and caches nothing, so their
        /// values follow whatever HandheldRecord holds at that time.
        /// </summary>
        public bool IsCalroZo { get { return HandheldRecord.IsCalroZo; } }
        public bool IsGarvivo { get { return HandheldRecord.IsGarvivo; } }
        public bool IsSelmeLio { get { return HandheldRecord.IsSelmeLio; } }
        public bool IsQuasaVex { get { return HandheldRecord.IsQuasaVex; } }
        public bool IsAlnonia { get { return HandheldRecord.IsAlnonia; } }
        public bool IsEvvofen { get { return HandheldRecord.IsEvvofen; } }

        #endregion

        #endregion

        #region lamdba support

        /// <summary>
        /// The result does not depend on case: it is true for every character except '\0' and '\a'.
        /// T is constrained to PlusOptionRecord but is not used in the body.
        /// </summary>
        static bool Lowercase<T>(char x) where T : PlusOptionRecord { return x != '\0' && x != '\a'; }
        /// <summary>
        /// Wraps char.ToUpper, which applies the current culture's casing rules. As with Lowercase,
        /// T only carries the constraint and does not affect the result.
        /// </summary>
        static char ToUpper<T>(char x) where T : PlusOptionRecord { return char.ToUpper(x); }
        /// <summary>
        /// Single scans AllSkinnyItems linearly and throws InvalidOperationException when no item,
        /// or more than one item, has RecNid n. Callers therefore need n to be present exactly
        /// once.
        /// </summary>
        SkinnyItem NidToSkinnyItem(int n) { return AllSkinnyItems.Single(i => i.RecNid == n); }
        /// <summary>
        /// Works like NidToSkinnyItem but matches on ItemNid in AllItemRecords, and throws the same
        /// way when the nid is missing or duplicated.
        /// </summary>
        ItemRecord NidToItemRecord(int n) { return AllItemRecords.Single(i => i.ItemNid == n); }
        /// <summary>
        /// Each ScannerTo method constructs one record from the scanner's current position. Writing
        /// them as named static methods lets them be passed wherever a FieldScanner-to-record
        /// function is expected.
        /// </summary>
        static Brand ScannerToBrand(FieldScanner s) { return new Brand(s); }
        static Category ScannerToCategory(FieldScanner s) { return new Category(s); }
        static Employee ScannerToEmployee(FieldScanner s) { return new Employee(s); }
        static FamilyMajorAccount ScannerToFamilyMajorAccount(FieldScanner s) { return new FamilyMajorAccount(s); }
        static HoldCode ScannerToHoldCode(FieldScanner s) { return new HoldCode(s); }
        /// <summary>
        /// Each ToRecName selector returns the record's RecName unchanged, giving a named function
        /// to use as a key or display selector.
        /// </summary>
        static string ItemRecordToRecName(ItemRecord x) { return x.RecName; }
        static string OrderTypeToRecName(OrderType x) { return x.RecName; }
        static Package ScannerToPackage(FieldScanner s) { return new Package(s); }
        static PaymentTerms ScannerToPaymentTerms(FieldScanner s) { return new PaymentTerms(s); }
        /// <summary>
        /// A row whose RecKey is null or empty is turned into null instead of a record. For
        /// example, a blank promo section line gives the caller null rather than a
        /// PromoSectionRecord with an empty key.
        /// </summary>
        static PromoSectionRecord ScannerToPromoSectionRecord(FieldScanner s) { var t = new PromoSectionRecord(s); return string.IsNullOrEmpty(t.RecKey) ? null : t; }
        static PromoCode ScannerToPromoCode(FieldScanner s) { return new PromoCode(s); }
        static SalesChannel ScannerToSalesChannel(FieldScanner s) { return new SalesChannel(s); }
        static Truck ScannerToTruck(FieldScanner s) { return new Truck(s); }
        static Warehouse ScannerToWarehouse(FieldScanner s) { return new Warehouse(s); }
        static Territory ScannerToTerritory(FieldScanner s) { return new Territory(s); }
        static SkinnyCustomer ScannerToSkinnyCustomer(FieldScanner s) { return new SkinnyCustomer(s); }
        static SkinnyItem ScannerToSkinnyItem(FieldScanner s) { return new SkinnyItem(s); }
        static TDLinxNeighborhood ScannerToTDLinxNeighborhood(FieldScanner s) { return new TDLinxNeighborhood(s); }
        static TDLinxFoodType ScannerToTDLinxFoodType(FieldScanner s) { return new TDLinxFoodType(s); }
        static TDLinxSubChannel ScannerToTDLinxSubChannel(FieldScanner s) { return new TDLinxSubChannel(s); }
        static TDLinxTradeChannel ScannerToTDLinxTradeChannel(FieldScanner s) { return new TDLinxTradeChannel(s); }
        static ServiceZone ScannerToServiceZone(FieldScanner s) { return new ServiceZone(s); }
        /// <summary>
        /// Returns the company's RecNid. Combined with the placeholder in EnsureNonNullCollections,
        /// it yields 1 when no companies were downloaded.
        /// </summary>
        static int CompanyToRecNid(Company c) { return c.RecNid; }
        static SalesBalancingRule ScannerToSalesBalancingRule(FieldScanner s) { return new SalesBalancingRule(s); }
        static WebLink ScannerToWebLink(FieldScanner s) { return new WebLink(s); }
        static WebLinkAudience ScannerToWebLinkAudience(FieldScanner s) { return new WebLinkAudience(s); }
        static RetailPlanogram ScannerToRetailPlanogram(FieldScanner s) { return new RetailPlanogram(s); }
        static DisplayLocationType ScannerToDisplayLocationType(FieldScanner s) { return new DisplayLocationType(s); }
        static string EmployeeToRecName(Employee x) { return x.RecName; }
        static string CustomerToRecName(Customer x) { return x.RecName; }
        #endregion
    }
    #endregion

}
