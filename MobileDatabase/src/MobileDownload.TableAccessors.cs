/*
 * Gives one MobileDownload object named access to many downloaded reference tables. Each table is
 * an array property that only MobileDownload code can assign. Most tables have a pair of lookup
 * methods that hand that array to a shared FindRecord helper: one searches by numeric id and also
 * passes the table's Zero value, the other searches by string key. Some tables have only one kind
 * of lookup or none. State lookups instead use a dictionary that is built once from AllStates on
 * the first call and reused afterwards.
 */
using System.Linq;
namespace MobileDatabase {
	public partial class MobileDownload {
		/// <summary>
		/// Plants can be looked up only by string key. There is no numeric-id overload and no Zero
		/// value, unlike most tables below.
		/// </summary>
		public MobileDatabase.Download.Plant
		        Plant(string RecKey) {
			return FindRecord(AllPlants, RecKey);
		}

		/// <summary>
		/// Numeric-id lookup passes three things to FindRecord: a Zero value for this table
		/// (ZeroPriceBasisRecord), the table array and the id. Every int overload in this class has
		/// this shape, so what comes back for an id with no matching record depends on FindRecord
		/// and on that Zero member.
		/// </summary>
		public PriceBasisRecord PriceBasisRecord(int RecNid) {
			return FindRecord(ZeroPriceBasisRecord, AllPriceBasisRecords, RecNid);
		}

		/// <summary>
		/// String-key lookup calls the two-argument FindRecord. No Zero value is passed, so a
		/// missing key is handled differently from a missing id, according to FindRecord's own
		/// rules.
		/// </summary>
		public PriceBasisRecord
		        PriceBasisRecord(string RecKey) {
			return FindRecord(AllPriceBasisRecords, RecKey);
		}

		/// <summary>
		/// Because of the private setter, only MobileDownload code, in any of its partial files,
		/// can replace this array. Callers still get the array reference itself, so they can read
		/// or overwrite its elements even though they cannot swap the array.
		/// </summary>
		public PriceBasisRecord[] AllPriceBasisRecords { get; private set; }

		/// <summary>
		/// Same id/key pattern as PriceBasisRecord: both overloads read AllPriceBookRecords, so
		/// they always see the array currently assigned to it.
		/// </summary>
		public MobileDatabase.Download.PriceBookRecord PriceBookRecord(int RecNid) {
			return FindRecord(ZeroPriceBookRecord, AllPriceBookRecords, RecNid);
		}

		public MobileDatabase.Download.PriceBookRecord PriceBookRecord(string RecKey) {
			return FindRecord(AllPriceBookRecords, RecKey);
		}

		public MobileDatabase.Download.PriceBookRecord[] AllPriceBookRecords { get; private set; }

		/// <summary>
		/// Price rules follow the standard pair: the id overload passes ZeroPriceRule, and the key
		/// overload passes only the array and key.
		/// </summary>
		public MobileDatabase.Download.PriceRule PriceRule(int RecNid) {
			return FindRecord(ZeroPriceRule, AllPriceRules, RecNid);
		}

		public MobileDatabase.Download.PriceRule PriceRule(string RecKey) {
			return FindRecord(AllPriceRules, RecKey);
		}

		public MobileDatabase.Download.PriceRule[] AllPriceRules { get; private set; }

		public MobileDatabase.Download.PriceSheetRecord PriceSheetRecord(int RecNid) {
			return FindRecord(ZeroPriceSheetRecord, AllPriceSheetRecords, RecNid);
		}

		public MobileDatabase.Download.PriceSheetRecord PriceSheetRecord(string RecKey) {
			return FindRecord(AllPriceSheetRecords, RecKey);
		}

		public MobileDatabase.Download.PriceSheetRecord[] AllPriceSheetRecords { get; private set; }

		public MobileDatabase.Download.ProductClass ProductClass(int RecNid) {
			// Both ProductClass overloads read AllProductClasss, which is declared after the
			// CustomerSet members. Declaration order inside a class does not affect which property
			// is used.
			return FindRecord(ZeroProductClass, AllProductClasss, RecNid);
		}

		public MobileDatabase.Download.ProductClass ProductClass(string RecKey) {
			return FindRecord(AllProductClasss, RecKey);
		}

		/// <summary>
		/// Customer sets have only a numeric-id lookup here. To find one by key, callers must
		/// search this array themselves.
		/// </summary>
		public MobileDatabase.Download.CustomerSet[] AllCustomerSets { get; private set; }

		/// <summary>
		/// The parameter is named CustomerSetNid rather than RecNid, but it goes into the same id
		/// argument of FindRecord as in the other int overloads.
		/// </summary>
		public MobileDatabase.Download.CustomerSet CustomerSet(int CustomerSetNid) {
			return FindRecord(ZeroCustomerSet, AllCustomerSets, CustomerSetNid);
		}

		public MobileDatabase.Download.ProductClass[] AllProductClasss { get; private set; }

		public MobileDatabase.Download.ProductSet ProductSet(int RecNid) {
			return FindRecord(ZeroProductSet, AllProductSets, RecNid);
		}

		public MobileDatabase.Download.ProductSet ProductSet(string RecKey) {
			return FindRecord(AllProductSets, RecKey);
		}

		public MobileDatabase.Download.ProductSet[] AllProductSets { get; private set; }

		/// <summary>
		/// Targeting rules use the standard id/key pair over AllCustomerProductTargetingRules. The
		/// id overload passes ZeroCustomerProductTargetingRule.
		/// </summary>
		public MobileDatabase.Download.CustomerProductTargetingRule CustomerProductTargetingRule(int RecNid) {
			return FindRecord(ZeroCustomerProductTargetingRule, AllCustomerProductTargetingRules, RecNid);
		}

		public MobileDatabase.Download.CustomerProductTargetingRule CustomerProductTargetingRule(string RecKey) {
			return FindRecord(AllCustomerProductTargetingRules, RecKey);
		}

		public MobileDatabase.Download.CustomerProductTargetingRule[] AllCustomerProductTargetingRules { get; private set; }

		public MobileDatabase.Download.PurchaseCategory PurchaseCategory(int RecNid) {
			return FindRecord(ZeroPurchaseCategory, AllPurchaseCategorys, RecNid);
		}

		public MobileDatabase.Download.PurchaseCategory PurchaseCategory(string RecKey) {
			return FindRecord(AllPurchaseCategorys, RecKey);
		}

		public MobileDatabase.Download.PurchaseCategory[] AllPurchaseCategorys { get; private set; }

		public MobileDatabase.Download.RetailPriceList RetailPriceList(int RecNid) {
			return FindRecord(ZeroRetailPriceList, AllRetailPriceLists, RecNid);
		}

		public MobileDatabase.Download.RetailPriceList RetailPriceList(string RecKey) {
			return FindRecord(AllRetailPriceLists, RecKey);
		}

		public MobileDatabase.Download.RetailPriceList[] AllRetailPriceLists { get; private set; }

		/// <summary>
		/// Shelf sequence lookups follow the same pair. Both overloads depend on
		/// AllShelfSequenceRecords having been assigned by other MobileDownload code first.
		/// </summary>
		public MobileDatabase.Download.ShelfSequenceRecord ShelfSequenceRecord(int RecNid) {
			return FindRecord(ZeroShelfSequenceRecord, AllShelfSequenceRecords, RecNid);
		}

		public MobileDatabase.Download.ShelfSequenceRecord ShelfSequenceRecord(string RecKey) {
			return FindRecord(AllShelfSequenceRecords, RecKey);
		}

		public MobileDatabase.Download.ShelfSequenceRecord[] AllShelfSequenceRecords { get; private set; }

		public MobileDatabase.Download.Shipper Shipper(int RecNid) {
			return FindRecord(ZeroShipper, AllShippers, RecNid);
		}

		public MobileDatabase.Download.Shipper Shipper(string RecKey) {
			return FindRecord(AllShippers, RecKey);
		}

		public MobileDatabase.Download.Shipper[] AllShippers { get; private set; }

		/// <summary>
		/// Split case charges have no lookup methods here, so callers read or search this array
		/// directly.
		/// </summary>
		public MobileDatabase.Download.SplitCaseCharge[] AllSplitCaseCharges { get; private set; }

		/// <summary>
		/// AllStates is the source for the State(string) lookup below. The dictionary is copied
		/// from it on the first State call, so later changes to this property are not seen by
		/// State.
		/// </summary>
		public MobileDatabase.Download.State[] AllStates { get; private set; }

		/// <summary>
		/// Key-only lookup backed by a lazily built dictionary, with no numeric-id overload. Unlike
		/// the FindRecord overloads, it returns null for an unknown key.
		/// </summary>
		public MobileDatabase.Download.State State(string recKey) {
			// The dictionary is built on the first call only. After that, every call reuses it,
			// even if AllStates has since been reassigned.
			if (_lazyStatesByRecKey == null) {
				// ToDictionary throws if AllStates is null, if any state has a null RecKey, or if
				// two states share a RecKey. For example, two records both keyed the same way stop
				// the build, the field stays null, and the next call tries again and fails the
				// same way.
				_lazyStatesByRecKey = AllStates.ToDictionary(x => x.RecKey);
			}
			// A missing key returns null instead of throwing. A null recKey, however, makes
			// ContainsKey throw ArgumentNullException.
			if (!_lazyStatesByRecKey.ContainsKey(recKey)) {
				return null;
			}
			// Reached only when the key exists, so this indexer cannot throw KeyNotFoundException.
			return _lazyStatesByRecKey[recKey];
		}

		public MobileDatabase.Download.RetailInitiative[] AllRetailInitiatives { get; private set; }

		public MobileDatabase.Download.RetailInitiative RetailInitiative(int retailInitiativeNid) {
			// The Download. prefix is needed because, inside this class, the bare name
			// RetailInitiative refers to this method group in an expression. The qualified name
			// reaches the type and its static Zero member instead of a ZeroRetailInitiative member
			// of this class.
			return FindRecord(Download.RetailInitiative.Zero, AllRetailInitiatives, retailInitiativeNid);
		}

		/// <summary>
		/// The key overload matches the other string lookups, calling FindRecord with only the
		/// array and key.
		/// </summary>
		public MobileDatabase.Download.RetailInitiative RetailInitiative(string recKey) {
			return FindRecord(AllRetailInitiatives, recKey);
		}

		/// <summary>
		/// Company groups, like customer sets, can be looked up only by numeric id.
		/// </summary>
		public MobileDatabase.Download.CompanyGroup[] AllCompanyGroups { get; private set; }

		/// <summary>
		/// Passes ZeroCompanyGroup with the array and id, the same way as every other int overload.
		/// </summary>
		public MobileDatabase.Download.CompanyGroup CompanyGroup(int companyGroupNid) {
			return FindRecord(ZeroCompanyGroup, AllCompanyGroups, companyGroupNid);
		}

		/// <summary>
		/// Containers have no lookup methods here; callers work with the array directly.
		/// </summary>
		public MobileDatabase.Download.Container[] AllContainers { get; private set; }

		public MobileDatabase.Download.Supplier Supplier(int RecNid) {
			return FindRecord(ZeroSupplier, AllSuppliers, RecNid);
		}

		public MobileDatabase.Download.Supplier Supplier(string RecKey) {
			return FindRecord(AllSuppliers, RecKey);
		}

		/// <summary>
		/// AllSuppliers is declared after its two lookup methods. Placement has no effect; both
		/// overloads read it when they are called.
		/// </summary>
		public MobileDatabase.Download.Supplier[] AllSuppliers { get; private set; }

		public MobileDatabase.Download.SurveyRecord SurveyRecord(int RecNid) {
			return FindRecord(ZeroSurveyRecord, AllSurveyRecords, RecNid);
		}

		public MobileDatabase.Download.SurveyRecord SurveyRecord(string RecKey) {
			return FindRecord(AllSurveyRecords, RecKey);
		}

		public MobileDatabase.Download.SurveyRecord[] AllSurveyRecords { get; private set; }

		public MobileDatabase.Download.TapLocation TapLocation(int RecNid) {
			return FindRecord(ZeroTapLocation, AllTapLocations, RecNid);
		}

		public MobileDatabase.Download.TapLocation TapLocation(string RecKey) {
			return FindRecord(AllTapLocations, RecKey);
		}

		public MobileDatabase.Download.TapLocation[] AllTapLocations { get; private set; }

		public MobileDatabase.Download.TaxArea TaxArea(int RecNid) {
			return FindRecord(ZeroTaxArea, AllTaxAreas, RecNid);
		}

		public MobileDatabase.Download.TaxArea TaxArea(string RecKey) {
			return FindRecord(AllTaxAreas, RecKey);
		}

		public MobileDatabase.Download.TaxArea[] AllTaxAreas { get; private set; }

		public MobileDatabase.Download.TaxClass TaxClass(int RecNid) {
			return FindRecord(ZeroTaxClass, AllTaxClasss, RecNid);
		}

		public MobileDatabase.Download.TaxClass TaxClass(string RecKey) {
			return FindRecord(AllTaxClasss, RecKey);
		}

		public MobileDatabase.Download.TaxClass[] AllTaxClasss { get; private set; }

		/// <summary>
		/// Backorder requests have no lookup methods here, only this array.
		/// </summary>
		public MobileDatabase.Download.BackorderRequest[] AllBackorderRequests { get; private set; }

		/// <summary>
		/// The WBTGMenu pair follows the standard pattern, with ZeroWBTGMenu passed in the id
		/// overload.
		/// </summary>
		public MobileDatabase.Download.WBTGMenu WBTGMenu(int RecNid) {
			return FindRecord(ZeroWBTGMenu, AllWBTGMenus, RecNid);
		}

		public MobileDatabase.Download.WBTGMenu WBTGMenu(string RecKey) {
			return FindRecord(AllWBTGMenus, RecKey);
		}

		public MobileDatabase.Download.WBTGMenu[] AllWBTGMenus { get; private set; }

		/// <summary>
		/// The CrvContainerType pair follows the standard pattern over AllCrvContainerTypes.
		/// </summary>
		public MobileDatabase.Download.CrvContainerType CrvContainerType(int RecNid) {
			return FindRecord(ZeroCrvContainerType, AllCrvContainerTypes, RecNid);
		}

		public MobileDatabase.Download.CrvContainerType CrvContainerType(string RecKey) {
			return FindRecord(AllCrvContainerTypes, RecKey);
		}

		public MobileDatabase.Download.CrvContainerType[] AllCrvContainerTypes { get; private set; }

		/// <summary>
		/// Unlike the other tables, this property has no All prefix and no lookup methods, so
		/// messages are reached only through this array.
		/// </summary>
		public MobileDatabase.Download.Message[] Messages { get; private set; }

		/// <summary>
		/// The TICategory and TIItem pairs follow the standard pattern, each with its own Zero
		/// member.
		/// </summary>
		public MobileDatabase.Download.TICategory TICategory(int RecNid) {
			return FindRecord(ZeroTICategory, AllTICategorys, RecNid);
		}

		public MobileDatabase.Download.TICategory TICategory(string RecKey) {
			return FindRecord(AllTICategorys, RecKey);
		}

		public MobileDatabase.Download.TICategory[] AllTICategorys { get; private set; }

		public MobileDatabase.Download.TIItem TIItem(int RecNid) {
			return FindRecord(ZeroTIItem, AllTIItems, RecNid);
		}

		public MobileDatabase.Download.TIItem TIItem(string RecKey) {
			return FindRecord(AllTIItems, RecKey);
		}

		public MobileDatabase.Download.TIItem[] AllTIItems { get; private set; }

		/// <summary>
		/// The UxSurvey, UxSurveyLine, UxSurveyAnswer and UxField pairs all follow the standard
		/// pattern.
		/// </summary>
		public MobileDatabase.Download.UxSurvey UxSurvey(int RecNid) {
			return FindRecord(ZeroUxSurvey, AllUxSurveys, RecNid);
		}

		public MobileDatabase.Download.UxSurvey UxSurvey(string RecKey) {
			return FindRecord(AllUxSurveys, RecKey);
		}

		public MobileDatabase.Download.UxSurvey[] AllUxSurveys { get; private set; }

		public MobileDatabase.Download.UxSurveyLine UxSurveyLine(int RecNid) {
			return FindRecord(ZeroUxSurveyLine, AllUxSurveyLines, RecNid);
		}

		public MobileDatabase.Download.UxSurveyLine UxSurveyLine(string RecKey) {
			return FindRecord(AllUxSurveyLines, RecKey);
		}

		public MobileDatabase.Download.UxSurveyLine[] AllUxSurveyLines { get; private set; }

		/// <summary>
		/// The method name UxSurveyAnswer differs from the type it returns, UxSurveyDownloadAnswer.
		/// Callers use the method name, and the array is AllUxSurveyDownloadAnswers.
		/// </summary>
		public MobileDatabase.Download.UxSurveyDownloadAnswer UxSurveyAnswer(int RecNid) {
			return FindRecord(ZeroUxSurveyDownloadAnswer, AllUxSurveyDownloadAnswers, RecNid);
		}

		public MobileDatabase.Download.UxSurveyDownloadAnswer UxSurveyAnswer(string RecKey) {
			return FindRecord(AllUxSurveyDownloadAnswers, RecKey);
		}

		public MobileDatabase.Download.UxSurveyDownloadAnswer[] AllUxSurveyDownloadAnswers { get; private set; }

		public MobileDatabase.Download.UxField UxField(int RecNid) {
			return FindRecord(ZeroUxField, AllUxFields, RecNid);
		}

		public MobileDatabase.Download.UxField UxField(string RecKey) {
			return FindRecord(AllUxFields, RecKey);
		}

		public MobileDatabase.Download.UxField[] AllUxFields { get; private set; }

		public MobileDatabase.Download.TradingPartner[] AllTradingPartners { get; private set; }

		/// <summary>
		/// The getter is private too, so this table can be reached only from inside MobileDownload.
		/// No lookup methods in this file use it.
		/// </summary>
		private MobileDatabase.Download.TradingPartnerSupplements[] AllTradingPartnerSupplements { get; set; }

		/// <summary>
		/// TradingPartner lookups search only AllTradingPartners, not the private supplements array
		/// above.
		/// </summary>
		public MobileDatabase.Download.TradingPartner TradingPartner(int RecNid) {
			return FindRecord(ZeroTradingPartner, AllTradingPartners, RecNid);
		}

		public MobileDatabase.Download.TradingPartner TradingPartner(string RecKey) {
			return FindRecord(AllTradingPartners, RecKey);
		}

		/// <summary>
		/// From here on, each array is declared before its lookup pair. It is the same id/key
		/// pattern as above.
		/// </summary>
		public MobileDatabase.Download.WineAppellation[] AllWineAppellations { get; private set; }

		public MobileDatabase.Download.WineAppellation WineAppellation(int RecNid) {
			return FindRecord(ZeroWineAppellation, AllWineAppellations, RecNid);
		}

		public MobileDatabase.Download.WineAppellation WineAppellation(string RecKey) {
			return FindRecord(AllWineAppellations, RecKey);
		}

		public MobileDatabase.Download.WineCharacter[] AllWineCharacters { get; private set; }

		public MobileDatabase.Download.WineCharacter WineCharacter(int RecNid) {
			return FindRecord(ZeroWineCharacter, AllWineCharacters, RecNid);
		}

		public MobileDatabase.Download.WineCharacter WineCharacter(string RecKey) {
			return FindRecord(AllWineCharacters, RecKey);
		}

		public MobileDatabase.Download.WineClassification[] AllWineClassifications { get; private set; }

		public MobileDatabase.Download.WineClassification WineClassification(int RecNid) {
			return FindRecord(ZeroWineClassification, AllWineClassifications, RecNid);
		}

		public MobileDatabase.Download.WineClassification WineClassification(string RecKey) {
			return FindRecord(AllWineClassifications, RecKey);
		}

		public MobileDatabase.Download.WineColor[] AllWineColors { get; private set; }

		public MobileDatabase.Download.WineColor WineColor(int RecNid) {
			return FindRecord(ZeroWineColor, AllWineColors, RecNid);
		}

		public MobileDatabase.Download.WineColor WineColor(string RecKey) {
			return FindRecord(AllWineColors, RecKey);
		}

		/// <summary>
		/// Countries use the standard pair, with ZeroCountry passed in the id overload.
		/// </summary>
		public MobileDatabase.Download.Country[] AllCountries { get; private set; }

		public MobileDatabase.Download.Country Country(int RecNid) {
			return FindRecord(ZeroCountry, AllCountries, RecNid);
		}

		public MobileDatabase.Download.Country Country(string RecKey) {
			return FindRecord(AllCountries, RecKey);
		}

		public MobileDatabase.Download.WineRegion[] AllWineRegions { get; private set; }

		public MobileDatabase.Download.WineRegion WineRegion(int RecNid) {
			return FindRecord(ZeroWineRegion, AllWineRegions, RecNid);
		}

		public MobileDatabase.Download.WineRegion WineRegion(string RecKey) {
			return FindRecord(AllWineRegions, RecKey);
		}

		public MobileDatabase.Download.WineType[] AllWineTypes { get; private set; }

		public MobileDatabase.Download.WineType WineType(int RecNid) {
			return FindRecord(ZeroWineType, AllWineTypes, RecNid);
		}

		public MobileDatabase.Download.WineType WineType(string RecKey) {
			return FindRecord(AllWineTypes, RecKey);
		}

		public MobileDatabase.Download.WineVarietal[] AllWineVarietals { get; private set; }

		public MobileDatabase.Download.WineVarietal WineVarietal(int RecNid) {
			return FindRecord(ZeroWineVarietal, AllWineVarietals, RecNid);
		}

		public MobileDatabase.Download.WineVarietal WineVarietal(string RecKey) {
			return FindRecord(AllWineVarietals, RecKey);
		}

		/// <summary>
		/// The beer tables below all follow the same pattern: an array plus an id overload with its
		/// own Zero member and a key overload.
		/// </summary>
		public MobileDatabase.Download.BeerAvailability[] AllBeerAvailabilities { get; private set; }

		public MobileDatabase.Download.BeerAvailability BeerAvailability(int RecNid) {
			return FindRecord(ZeroBeerAvailability, AllBeerAvailabilities, RecNid);
		}

		public MobileDatabase.Download.BeerAvailability BeerAvailability(string RecKey) {
			return FindRecord(AllBeerAvailabilities, RecKey);
		}

		public MobileDatabase.Download.BeerBrewery[] AllBeerBreweries { get; private set; }

		public MobileDatabase.Download.BeerBrewery BeerBrewery(int RecNid) {
			return FindRecord(ZeroBeerBrewery, AllBeerBreweries, RecNid);
		}

		public MobileDatabase.Download.BeerBrewery BeerBrewery(string RecKey) {
			return FindRecord(AllBeerBreweries, RecKey);
		}

		public MobileDatabase.Download.Continent[] AllContinents { get; private set; }

		public MobileDatabase.Download.Continent Continent(int RecNid) {
			return FindRecord(ZeroContinent, AllContinents, RecNid);
		}

		public MobileDatabase.Download.Continent Continent(string RecKey) {
			return FindRecord(AllContinents, RecKey);
		}

		public MobileDatabase.Download.BeerCraftCategory[] AllBeerCraftCategories { get; private set; }

		public MobileDatabase.Download.BeerCraftCategory BeerCraftCategory(int RecNid) {
			return FindRecord(ZeroBeerCraftCategory, AllBeerCraftCategories, RecNid);
		}

		public MobileDatabase.Download.BeerCraftCategory BeerCraftCategory(string RecKey) {
			return FindRecord(AllBeerCraftCategories, RecKey);
		}

		public MobileDatabase.Download.BeerGlassware[] AllBeerGlasswares { get; private set; }

		public MobileDatabase.Download.BeerGlassware BeerGlassware(int RecNid) {
			return FindRecord(ZeroBeerGlassware, AllBeerGlasswares, RecNid);
		}

		public MobileDatabase.Download.BeerGlassware BeerGlassware(string RecKey) {
			return FindRecord(AllBeerGlasswares, RecKey);
		}

		public MobileDatabase.Download.BeerRegionCategory[] AllBeerRegionCategories { get; private set; }

		public MobileDatabase.Download.BeerRegionCategory BeerRegionCategory(int RecNid) {
			return FindRecord(ZeroBeerRegionCategory, AllBeerRegionCategories, RecNid);
		}

		public MobileDatabase.Download.BeerRegionCategory BeerRegionCategory(string RecKey) {
			return FindRecord(AllBeerRegionCategories, RecKey);
		}

		public MobileDatabase.Download.BeerStyle[] AllBeerStyles { get; private set; }

		public MobileDatabase.Download.BeerStyle BeerStyle(int RecNid) {
			return FindRecord(ZeroBeerStyle, AllBeerStyles, RecNid);
		}

		public MobileDatabase.Download.BeerStyle BeerStyle(string RecKey) {
			return FindRecord(AllBeerStyles, RecKey);
		}

		public MobileDatabase.Download.BeerType[] AllBeerTypes { get; private set; }

		public MobileDatabase.Download.BeerType BeerType(int RecNid) {
			return FindRecord(ZeroBeerType, AllBeerTypes, RecNid);
		}

		public MobileDatabase.Download.BeerType BeerType(string RecKey) {
			return FindRecord(AllBeerTypes, RecKey);
		}

		/// <summary>
		/// Void reasons have only a numeric-id lookup; there is no string-key overload in this
		/// class. It passes ZeroVoidReason and AllVoidReasons to FindRecord like the other int
		/// overloads.
		/// </summary>
		public MobileDatabase.Download.VoidReason VoidReason(int RecNid) {
			return FindRecord(ZeroVoidReason, AllVoidReasons, RecNid);
		}
	}
}
