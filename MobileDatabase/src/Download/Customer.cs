/*
 * Holds one customer record from a mobile download. The internal constructor fills it by reading
 * fields from a FieldScanner in a fixed order, and it hands the flag text to ParseFlags. Many
 * columns stay as compact text or byte blobs until they are needed. Some are decoded through lazy
 * properties that cache the result and often release the blob; others are decoded again on every
 * call. Sales history is decoded once into a sequence read newest first, and a per-item lookup is
 * built from it. Hold code, event and distance queries take the MobileDownload or location as a
 * parameter instead of storing it. ShrinkCustomers can run over the whole customer set afterwards
 * so that equal strings share one instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using sollevik;
using sollevik.PricingLogic;
using CommonTypes;

namespace MobileDatabase.Download
{
	/// <summary>
	/// The reading constructor passes the scanner to the PlusOptionRecord base constructor first.
	/// Any fields that base reads therefore sit in the record before the ones read here.
	/// </summary>
	public class Customer : PlusOptionRecord
	{

		/// <summary>
		/// Shared zero-length arrays are returned instead of null when a list is empty. Callers can
		/// then enumerate without null checks, and repeated empty results allocate nothing.
		/// </summary>
		static string[] ZeroStringArray = new string[0];
		static SpecialPaymentTerms[] ZeroSpecialPaymentTermsArray = new SpecialPaymentTerms[0];
		static CusPermit[] EmptyArrayOfCusPermits = new CusPermit[0];
		static int[] ZeroIntArray = new int[0];
		static DateTime[] ZeroDateTimeArray = new DateTime[0];

		/// <summary>
		/// Parsed in the constructor from a single text field by QualifiedPromo.GetQualifiedPromos.
		/// </summary>
		public QualifiedPromo[] QualifiedPromos { get; private set; }
		/// <summary>
		/// The backing field stays null when the price-rule text was null or empty. The getter then
		/// substitutes the shared ZeroIntArray, so callers never see null.
		/// </summary>
		private int[] _PriceRuleNids; public int[] PriceRuleNids { get { return (_PriceRuleNids == null) ? ZeroIntArray : _PriceRuleNids; } }

		/// <summary>
		/// One permit entry produced by GetCusPermits. The setters are internal, so code outside
		/// this assembly can only read the values.
		/// </summary>
		public class CusPermit : ICusPermit
		{
			public int CusNid { get; internal set; }
			public int PermitNid { get; internal set; }
			public string LicenseNumber { get; internal set; }
			public ShortDate ThruDate { get; internal set; }
			public bool IsSuspended { get; internal set; }
			public bool IsDelinquent { get; internal set; }
		}

		/// <summary>
		/// Allocates the 11 sales-employee slots so SlsEmpNid and GetSlsEmpNid do not fail on a
		/// default-constructed customer. All other fields keep their defaults, so
		/// AuthorizedItemListNids and VisitTime are null here.
		/// </summary>
		public Customer() { this.slsEmpNids = new int[11]; }

		/// <summary>
		/// ShipAdr1 is left out. ShipAdr2 and ShipAdr3 each get a leading space only when present.
		/// For example, ShipAdr2 "Suite 4" with an empty ShipAdr3 gives " Suite 4 Elm IL 60000",
		/// and with both empty the result starts with a space before the city.
		/// </summary>
		public string ReadableAddress { get { return string.Format("{0}{1} {2} {3} {4}",
				string.IsNullOrEmpty(ShipAdr2) ? string.Empty : string.Format(" {0}",ShipAdr2),
				string.IsNullOrEmpty(ShipAdr3) ? string.Empty : string.Format(" {0}",ShipAdr3),
				ShipCity, ShipState, ShipZip); } }
        public int EdiPartnerNid { get; private set; }
		public double ShipLatitude { get; private set; }
		public double ShipLongitude { get; private set; }
		/// <summary>
		/// A stored position of exactly (0,0) counts as no location, because the constructor leaves
		/// both values at 0.0 unless both latitude and longitude fields were present.
		/// </summary>
		public bool HasLatLong { get { return ShipLatitude != 0.0 || ShipLongitude != 0.0; } }
		public string StopEquipNidsBlob { get; private set; }
		/// <summary>
		/// These default to the shared empty array. The reading constructor replaces them with
		/// per-visit arrays when the record lists visits.
		/// </summary>
		string[] visitNonServiceReasonRecName = ZeroStringArray;
		string[] visitByEmployeeRecName = ZeroStringArray;
		string[] visitByDescription = ZeroStringArray;

		public double GetDistanceInMiles(double latitude, double longitude)
		{
			return Miles.GetDistanceInMiles(ShipLatitude, ShipLongitude, latitude, longitude);
		}

		/// <summary>
		/// Returns null instead of a distance when the GPS fix fails IsValid. It does not check
		/// whether this customer has coordinates of its own.
		/// </summary>
		public double? GetDistanceInMiles(GpsLocation location)
		{
			if (!location.IsValid())
				return null;

			return GetDistanceInMiles(location.Latitude, location.Longitude);
		}

		/// <summary>
		/// Returns the IEnumerable of customers in 'customers' that are located within miles of this customer.
		/// </summary>
		public IEnumerable<Customer> GetCustomersNearMe(IEnumerable<Customer> customers, double maxMiles)
		{
			// Without its own coordinates this customer yields an empty sequence, whatever the
			// candidates are.
			if (!HasLatLong)
				yield break;
			foreach (Customer c in customers)
			{
				if (!c.HasLatLong)
					continue;

				double miles = Miles.GetDistanceInMiles(ShipLatitude, ShipLongitude, c.ShipLatitude, c.ShipLongitude);
				// Only distances strictly greater than maxMiles are dropped, so a customer exactly
				// at the limit is returned.
				if (miles > maxMiles)
					continue;

				yield return c;
			}
		}

		public string Todo { get { return todo ?? ""; } set { todo = value; } }
		private string todo;

		public string Status { get { return status ?? ""; } set { status = value; } }
		private string status;

		/// <summary>
		/// The properties below expose these same list instances, so callers add to them directly.
		/// Nothing in this class fills them.
		/// </summary>
		private readonly List<ArInfoRecord> arInfoRecords = new List<ArInfoRecord>();
		private readonly List<ContactRecord> contacts = new List<ContactRecord>();
		private readonly List<SurveyRecord> surveyRecords = new List<SurveyRecord>();
		/// <summary>
		/// Filled from one character of the flag text by ParseFlags. It is read through
		/// HandheldMobileInvoiceFormat.
		/// </summary>
		private int handheldInvoiceFormat;
		private bool isTaxable;
		private bool isDistributor;
		private bool isCoop;
		private bool requiresPONumber;
		private bool doSerializedInventoryCountFlag;
		private bool noPreloadOfHHInvoicesFromHistoryFlag;
		private bool doNotChargeDeposits;
		private bool doNotChargeDunnageDeposits;
		private bool printBarcodesOnHHInvoicesFlag;
		private bool printUpcInsteadOfRecKeyOnHHFlag;
		private bool isWholesaler;
		private bool productClassBit1;
		private bool productClassBit2;
		private bool productClassBit3;
		private bool productClassBit4;
		private bool productClassBit5;
		private bool productClassBit6;
		private bool productClassBit7;
		private bool productClassBit8;
		private bool productClassBit9;
		private bool productClassBit10;
		private bool isBulkOrderFlag;
		private bool forceUseOfBuildTo;
		private bool mayBuyStrongBeer;
		private bool mayBuyWine;
		private bool customerBuysAlcohol;
		private bool iDOR;
		private bool isFiveDigitEmpNids;
		private bool isOffPremise;
		private bool hasDraftBeer;
		private bool isEligibleForTapSurveys;
		private bool isOffScheduleCustomer;
		private bool pONumberIsRecordedByDriver;
		private bool useSecondaryContainerDeposits;
		private bool hasExpirationGracePeriod;
		private bool mayReceiveCloseDateProduct;
		private bool exemptFromCRVCharges;
		private int salesChannelNid;
		private int geographicAreaNid;
		private int familyMajorAccountNid;
		private int taxAreaNid;
		private int pricingParentNid;
		private int whseNid;
		private int holdCodeNid;
		private int holdCodeNid2;
		private int territoryNid;
		/// <summary>
		/// When true, _ShipAdr1Utf8 stays null and ShipAdr1 returns RecName, so a duplicate copy of
		/// the name is not stored.
		/// </summary>
		private bool ShipAdr1MatchesRecName;
		/// <summary>
		/// Address lines are kept as UTF-8 bytes and turned back into strings on every read of
		/// ShipAdr1..3.
		/// </summary>
		private byte[] _ShipAdr1Utf8;
		private byte[] _ShipAdr2Utf8;
		private byte[] _ShipAdr3Utf8;

		public string ShipAdr1 { get { return this.ShipAdr1MatchesRecName ? this.RecName : FieldScanner.GetStringFromNullableUtf8Bytes(this._ShipAdr1Utf8); } }
		public string ShipAdr2 { get { return FieldScanner.GetStringFromNullableUtf8Bytes(this._ShipAdr2Utf8); } }
		public string ShipAdr3 { get { return FieldScanner.GetStringFromNullableUtf8Bytes(this._ShipAdr3Utf8); } }
		private string shipCity; public string ShipCity { get { return shipCity ?? ""; } private set { shipCity = value; } }
		private string shipState; public string ShipState { get { return shipState ?? ""; } private set { shipState = value; } }
		private string shipZip; public string ShipZip { get { return shipZip ?? ""; } private set { shipZip = value; } }
		/// <summary>
		/// These hold raw encoded text. Each one is decoded by its own method or lazy property
		/// further down.
		/// </summary>
		private string specialPricesBlob;
		private IEnumerable<byte> _RetailPricesBlob;
		private bool retailPricesAreReadOnly;
		private IEnumerable<byte> itemHistoryBlob;
		private int driverNid;
		private int offInvoiceDiscPct;
		private IEnumerable<byte> standingOrderBlob;
		private bool hasCreditLimit;
		private Decimal creditLimit;
		private Decimal availableCredit;
		private Decimal pastDueAmount;
		private DateTime lastPaymentDate;
		private string hours;
		private string orderNote;
		private string standingPONum;
		private string storeNum;
		private string vendorID;
		private string syrupTaxID;
		private IEnumerable<byte> _RetailDateCodesBlob;
		private bool isPresell;
		private bool isTelsell;
		private bool isOffTruck;
		private bool isCustomerCallsUs;
		/// <summary>
		/// Slot 0 is the customer's primary salesperson and is read early in the record. Slots
		/// 1..10 are read at the very end, and GetSlsEmpNid indexes this array directly.
		/// </summary>
		private int[] slsEmpNids;
		private int numberOfAuthorizationListNids;
		private int[] authorizedItemListNids;
		private int shelfSequenceNid;
		private IEnumerable<byte> buildToLevelsBlob;
		private IEnumerable<byte> monthlySalesByItemBlob;
		/// <summary>
		/// HasLiquorLicense depends only on whether the license bytes were present, not on their
		/// content.
		/// </summary>
		private byte[] _LiquorLicenseNumberUtf8; public bool HasLiquorLicense { get { return _LiquorLicenseNumberUtf8 != null; } }
		public string LiquorLicenseNumber { get { return HasLiquorLicense ? FieldScanner.GetStringFromNullableUtf8Bytes(_LiquorLicenseNumberUtf8) : "Not on file"; } }
		private string liquorLicenseTo;
		private DateTime liquorLicenseExpirationDate;
		private int numberOfCustomerVisits;
		private DateTime[] visitTime;
		private IEnumerable<byte> buildToCountsBlob;
		private string cusDeliveryInstruction;
		private IEnumerable<byte> routeBookCounts;
		private decimal aRBalance;
		private IEnumerable<byte> eventsBlob;
		private int deliveryChargeNid;
		private string brandFamilyAssignmentsBlob;
		private int defaultOffDayDeliveryDriverNid;
		private int iDORtaxableSales;
		private int iDORtaxableSalesPrev;
		private bool hhInvoicesIgnoreItemSequence;
		private string bumpNote;
		private byte[] _RetailerInfoBlob;
		private byte[] _CountHistoryBlob;
		/// <summary>
		/// Amounts in hundredths. TotalDeliveryCharge and TotalFreight divide by 100, so a stored
		/// 1234 reads as 12.34.
		/// </summary>
		public int _TotalDeliveryCharge;
		public int _TotalFreight;
		string dunsPlusFour;
		bool isDEXCustomer;
		string dexCommID;
		string locationNum;

		private int HandheldInvoiceFormat { get { return this.handheldInvoiceFormat; } }
		/// <summary>
		/// The stored number is narrowed to a byte before the enum cast. A format of 12 (from flag
		/// character 'C') therefore becomes enum value 12.
		/// </summary>
		public eHandheldInvoiceFormat HandheldMobileInvoiceFormat { get { try { return (eHandheldInvoiceFormat)(byte)this.HandheldInvoiceFormat; } catch { return default(eHandheldInvoiceFormat); } } }
		public bool HasCustomerInvoiceFormatOverride { get; private set; }
		public bool DoNotChargeUnitDeliveryCharge { get; private set; }
		public bool DoNotChargeUnitFreight { get; private set; }
		public bool DoNotAllowCODOverride { get; private set; }
		/// <summary>
		/// The setter multiplies by 100 and the int cast truncates. For example, 12.345 is stored
		/// as 1234 and reads back as 12.34.
		/// </summary>
		public decimal TotalDeliveryCharge { get { return ((decimal)_TotalDeliveryCharge) / 100.0M; } private set { _TotalDeliveryCharge = (int)(value * 100.0M); } }
		public decimal TotalFreight { get { return ((decimal)_TotalFreight) / 100.0M; } private set { _TotalFreight = (int)(value * 100.0M); } }
		public SpecialPaymentTerms[] SpecialPaymentTerms { get; private set; }
		public int RetailPriceListNid { get; private set; }
		public bool IsTaxable { get { return this.isTaxable; } }
		public bool IsDistributor { get { return this.isDistributor; } }
		public bool IsCoop { get { return this.isCoop; } }
		public bool RequiresPONumber { get { return this.requiresPONumber; } }
		public bool DoSerializedInventoryCountFlag { get { return this.doSerializedInventoryCountFlag; } }
		public bool NoPreloadOfHHInvoicesFromHistoryFlag { get { return this.noPreloadOfHHInvoicesFromHistoryFlag; } }
		public bool DoNotChargeDeposits { get { return this.doNotChargeDeposits; } }
		public bool DoNotChargeDunnageDeposits { get { return this.doNotChargeDunnageDeposits; } }
		public bool DoNotChargeCarrierDeposits { get; private set; }
		public bool ChargeOnlySupplierDeposits { get; private set; }
		public bool PrintBarcodesOnHHInvoicesFlag { get { return this.printBarcodesOnHHInvoicesFlag; } }
		public bool PrintUpcInsteadOfRecKeyOnHHFlag { get { return this.printUpcInsteadOfRecKeyOnHHFlag; } }
		public bool IsWholesaler { get { return this.isWholesaler; } }
		public int PaymentTermsNid { get; private set; }
		public bool IsPartitionedOnPaymentTerms { get; private set; }
		public bool ReturnsOnSeparateInvoice { get; private set; }
		public bool ReturnsPartitionerIgnoresBillingCodes { get; private set; }
		public bool ProductClassBit1 { get { return this.productClassBit1; } }
		public bool ProductClassBit2 { get { return this.productClassBit2; } }
		public bool ProductClassBit3 { get { return this.productClassBit3; } }
		public bool ProductClassBit4 { get { return this.productClassBit4; } }
		public bool ProductClassBit5 { get { return this.productClassBit5; } }
		public bool ProductClassBit6 { get { return this.productClassBit6; } }
		public bool ProductClassBit7 { get { return this.productClassBit7; } }
		public bool ProductClassBit8 { get { return this.productClassBit8; } }
		public bool ProductClassBit9 { get { return this.productClassBit9; } }
		public bool ProductClassBit10 { get { return this.productClassBit10; } }
		public bool IsBulkOrderFlag { get { return this.isBulkOrderFlag; } }
		public bool ForceUseOfBuildTo { get { return this.forceUseOfBuildTo; } }
		public bool MayBuyStrongBeer { get { return this.mayBuyStrongBeer; } }
		public bool MayBuyWine { get { return this.mayBuyWine; } }
		public bool CustomerBuysAlcohol { get { return this.customerBuysAlcohol; } }
		public bool IDOR { get { return this.iDOR; } }
		public bool IsFiveDigitEmpNids { get { return this.isFiveDigitEmpNids; } }
		public bool IsOffPremise { get { return this.isOffPremise; } }
		public bool HasDraftBeer { get { return this.hasDraftBeer; } set { this.hasDraftBeer = value; } }
		public bool IsEligibleForTapSurveys { get { return this.isEligibleForTapSurveys; } }
		public bool MayReceiveCloseDateProduct { get { return this.mayReceiveCloseDateProduct; } }
		public bool ExemptFromCRVCharges { get { return this.exemptFromCRVCharges; } }
		public bool IsProspect { get; private set; }
		public string BumpNote { get { return this.bumpNote ?? ""; } }
		public bool IsOffScheduleCustomer { get { return this.isOffScheduleCustomer; } }
		public bool PONumberIsRecordedByDriver { get { return this.pONumberIsRecordedByDriver; } }
		public bool UseSecondaryContainerDeposits { get { return this.useSecondaryContainerDeposits; } }
		public int SalesChannelNid { get { return this.salesChannelNid; } }
		public int GeographicAreaNid { get { return this.geographicAreaNid; } }
		public int FamilyMajorAccountNid { get { return this.familyMajorAccountNid; } }
		public int TaxAreaNid { get { return this.taxAreaNid; } }
		/// <summary>
		/// A stored 0 means the customer has no pricing parent, so the customer's own RecNid is
		/// returned. Pricing code can then always use this value as the parent.
		/// </summary>
		public int PricingParentNid { get { return (pricingParentNid == 0) ? RecNid : pricingParentNid; } }
		public int WhseNid { get { return this.whseNid; } }
		public int HoldCodeNid { get { return this.holdCodeNid; } }
		public int HoldCodeNid2 { get { return this.holdCodeNid2; } }
		/// <summary>
		/// Builds the list in a fixed order. First comes the state alcohol-compliance hold code,
		/// when it applies. Then HoldCodeNid is always added. Last comes HoldCodeNid2, only when
		/// receivable groups are used. Zero nids are kept, and callers decide what to do with them.
		/// </summary>
		public int[] GetAllHoldCodeNids(MobileDownload mobileDownload, bool useReceivableGroups, bool getStateComplianceIfNoAlcohol)
		{
			List<int> holdCodeNids = new List<int>();

            // The state is looked up from the customer's ship-to state code. With no matching
            // state, or a state without a compliance hold code, the compliance step is skipped.
            State state = mobileDownload.State(ShipState);
            if (state != null && state.AlcoholComplianceHoldCodeNid != null)
            {
                // With getStateComplianceIfNoAlcohol false, compliance always applies. With it
                // true, compliance applies only when the state explicitly marks its compliance
                // terms as not alcohol-only. A null setting counts as not applying.
                bool getCompliance = !getStateComplianceIfNoAlcohol || (state.AlcoholCompliancePaymentTermsApplyToAlcoholOnly == false && state.AlcoholCompliancePaymentTermsApplyToAlcoholOnly != null);
                // The compliance hold code is added only when this customer's RecNid is in the
                // state's compliance customer list.
                if (state.AlcoholComplianceCusNids.Contains(RecNid))
                    if (getCompliance)
                        holdCodeNids.Add(state.AlcoholComplianceHoldCodeNid.Value);
            }


			holdCodeNids.Add(HoldCodeNid);

			if (useReceivableGroups)
				holdCodeNids.Add(HoldCodeNid2);

			return holdCodeNids.ToArray();
		}

		public HoldCode[] GetAllHoldCodes(MobileDownload mobileDownload)
		{
			// Always passes false, so the compliance hold code is included whenever the customer
			// is on the state list. Codes whose RecNid is not positive are dropped, and Distinct
			// removes repeats.
			return GetAllHoldCodeNids(mobileDownload, mobileDownload.HandheldRecord.UseReceivableGroups, false)
				.Select(holdCodeNid => mobileDownload.HoldCode(holdCodeNid))
				.Where(x => x.RecNid > 0).Distinct().ToArray();
		}

		public HoldCode[] GetAllNoSellHoldCodes(MobileDownload mobileDownload)
		{
			// Filters the resolved, de-duplicated hold codes down to those with NoSellFlag set.
			return GetAllHoldCodes(mobileDownload).Where(x => x.NoSellFlag).ToArray();
		}

		public bool AllHoldCodesAreNoSell(MobileDownload mobileDownload)
		{
			int[] holdCodeNids = GetAllHoldCodeNids(mobileDownload, mobileDownload.HandheldRecord.UseReceivableGroups, false);
			// Works on raw nids, not resolved codes. Because HoldCodeNid is always in the list,
			// Any is true. A zero HoldCodeNid, or a zero HoldCodeNid2 when receivable groups are
			// on, makes the result false. For example, nids [5] where code 5 is no-sell gives
			// true, while [5, 0] gives false.
			return holdCodeNids.Any() && holdCodeNids.All(x => x > 0 && mobileDownload.HoldCode(x).NoSellFlag);
		}

		public string GetHoldCodeRecKeyOrKeys(MobileDownload mobileDownload)
		{
			// Comma-joined in the order GetAllHoldCodes returns. With no hold codes the result is
			// an empty string.
			return string.Join(",", GetAllHoldCodes(mobileDownload).Select(x => x.RecKey).ToArray());
		}

		public string GetHoldCodeRecNameOrNames(MobileDownload mobileDownload)
		{
			return string.Join(",", GetAllHoldCodes(mobileDownload).Select(x => x.RecName).ToArray());
		}

		public int TerritoryNid { get { return this.territoryNid; } }
		public int DriverNid { get { return this.driverNid; } }
		public int OffInvoiceDiscPct { get { return this.offInvoiceDiscPct; } }
		public bool HasCreditLimit { get { return this.hasCreditLimit; } }
		public Decimal CreditLimit { get { return this.creditLimit; } }
		public Decimal AvailableCredit { get { return this.availableCredit; } }
		public Decimal PastDueAmount { get { return this.pastDueAmount; } }
		public DateTime LastPaymentDate { get { return this.lastPaymentDate; } }
		/// <summary>
		/// Null and empty both show the placeholder text, unlike the other text properties, which
		/// map null to "".
		/// </summary>
		public string Hours { get { return string.IsNullOrEmpty(this.hours) ? "Hours not on file" : this.hours; } }
		public string OrderNote { get { return this.orderNote ?? ""; } }
		public string StandingPONum { get { return this.standingPONum ?? ""; } }
		public string StoreNum { get { return this.storeNum ?? ""; } }
		public string VendorID { get { return this.vendorID ?? ""; } }
		public string SyrupTaxID { get { return this.syrupTaxID ?? ""; } }
		public bool IsPresell { get { return this.isPresell; } }
		public bool IsTelsell { get { return this.isTelsell; } }
		public bool IsOffTruck { get { return this.isOffTruck; } }
		public bool IsCustomerCallsUs { get { return this.isCustomerCallsUs; } }
		/// <summary>
		/// GetSlsEmpNid accepts indexes 0..10 only, because the array always has 11 slots. Index 0
		/// returns the same value as SlsEmpNid.
		/// </summary>
		public int SlsEmpNid { get { return this.slsEmpNids[0]; } }
		public int GetSlsEmpNid(int productClassNid) { return slsEmpNids[productClassNid]; }
		public int NumberOfAuthorizationListNids { get { return this.numberOfAuthorizationListNids; } }
		public int[] AuthorizedItemListNids { get { return this.authorizedItemListNids; } }
		public int ShelfSequenceNid { get { return this.shelfSequenceNid; } }
		public string LiquorLicenseTo { get { return this.liquorLicenseTo; } }
		public DateTime LiquorLicenseExpirationDate { get { return this.liquorLicenseExpirationDate; } }
		public bool HasExpirationGracePeriod { get { return this.hasExpirationGracePeriod; } }
		public int NumberOfCustomerVisits { get { return this.numberOfCustomerVisits; } }
		public DateTime[] VisitTime { get { return this.visitTime; } }
		public string[] VisitNonServiceReasonRecName { get { return this.visitNonServiceReasonRecName; } }
		public string[] VisitByEmployeeRecName { get { return this.visitByEmployeeRecName; } }
		public string[] VisitByDescription { get { return this.visitByDescription; } }
		public string CusDeliveryInstruction { get { return this.cusDeliveryInstruction ?? ""; } }
		public decimal ARBalance { get { return this.aRBalance; } }
		public int DeliveryChargeNid { get { return this.deliveryChargeNid; } }
		public string BrandFamilyAssignmentsBlob { get { return this.brandFamilyAssignmentsBlob ?? ""; } private set { this.brandFamilyAssignmentsBlob = value; } }
		public int DefaultOffDayDeliveryDriverNid { get { return this.defaultOffDayDeliveryDriverNid; } }
		public int IDORtaxableSales { get { return this.iDORtaxableSales; } }
		public int IDORtaxableSalesPrev { get { return this.iDORtaxableSalesPrev; } }
		public bool HHInvoicesIgnoreItemSequence { get { return this.hhInvoicesIgnoreItemSequence; } }
		public string SpecialPricesBlob { get { return this.specialPricesBlob ?? ""; } }
		public bool RetailPricesAreReadOnly { get { return this.retailPricesAreReadOnly; } }
		public string DunsPlusFour { get { return dunsPlusFour; } }
		public bool IsDEXCustomer { get { return this.isDEXCustomer; } }
		public string DEXCommID { get { return this.dexCommID; } }
		public string LocationNum{ get{ return this.locationNum; } }
		public string BlacklistedItems { get; private set; }
		/// <summary>
		/// Only a customer with this flag has its BlacklistedItems applied (IDatabaseCache.GetBlacklistedAltPackFamilyNids).
		/// </summary>
		public bool IsBlackListFlagSet { get; private set; }
		public bool HasStrictCreditLimitEnforcement { get; private set; }
		public decimal PendingOrderCreditBalance { get; private set; }
		public bool RollAdditionalFeesIntoPrice { get; private set; }
		public bool PrintPalletInfoOnInvoice { get; private set; }
		public Money2 POABalance { get; private set; }
		public Money2 POAAmount { get; private set; }
		public int? NumberOfSalesHistoryDays { get; private set; }
		public int DeliveryChargePaymentTermNid { get; private set; }
		public eSinTaxSpecialHandling SinTaxSpecialHandling { get; private set; }
		public bool EligibleForAutoCOD { get; private set; }
		public string DeliveryWindow1Start { get; private set; }
		public string DeliveryWindow1End { get; private set; }
		public string DeliveryWindow2Start { get; private set; }
		public string DeliveryWindow2End { get; private set; }
		public int BulkPalletSizeNid { get; private set; }
		public int CountyNid { get; private set; }

		/// <summary>
		/// A window counts as present when its Start is non-empty; the End is printed as stored.
		/// Two windows join as "08:00 - 10:00, 14:00 - 16:00". Only the second gives "14:00 -
		/// 16:00", and neither gives "".
		/// </summary>
		public string DeliveryWindow
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				bool W1 = !string.IsNullOrEmpty(DeliveryWindow1Start);
				bool W2 = !string.IsNullOrEmpty(DeliveryWindow2Start);
				if (W1)
					sb.AppendFormat("{0} - {1}", DeliveryWindow1Start, DeliveryWindow1End);
				if (W1 && W2)
					sb.Append(", ");
				if (W2)
					sb.AppendFormat("{0} - {1}", DeliveryWindow2Start, DeliveryWindow2End);
				return sb.ToString();
			}
		}
		public bool DoNotOptimizePallets { get; private set; }
		public bool IsNonRetail { get; private set; }

		/// <summary>
		/// The parenthesised part shows ShipAdr2, not ShipAdr1.
		/// </summary>
		public override string ToString() { return string.Format("{0}: {1} ({2})", RecKey, RecName, ShipAdr2); }

		#region decode list of brand families

		/// <summary>
		/// The blob is decimal digits with 'b' ending each nid. For example, "12b7b30" yields 12, 7
		/// and 30. A null blob yields nothing.
		/// </summary>
		public IEnumerable<int> GetCustomerBrandFamilyNids()
		{
			if (brandFamilyAssignmentsBlob != null)
			{
				int brandFamilyNid = 0;
				foreach (char c in brandFamilyAssignmentsBlob)
				{
					if (c == 'b')
					{
						yield return brandFamilyNid;
						// The accumulator resets after each 'b', so "0b" still yields a 0.
						brandFamilyNid = 0;
					}
					else
						brandFamilyNid = brandFamilyNid * 10 + (c - '0');
				}
				// A final nid without a closing 'b' is yielded only when it is above zero, so a
				// trailing "0" is dropped.
				if (brandFamilyNid > 0)
					yield return brandFamilyNid;
			}
		}
		#endregion

		public List<ArInfoRecord> ArInfoRecords { get { return arInfoRecords; } }
		public List<ContactRecord> Contacts { get { return contacts; } }
		public List<SurveyRecord> SurveyRecords { get { return surveyRecords; } }

		/// <summary>
		/// Decoded on the first read and cached. The blob itself is kept, and later reads return
		/// the same array instance.
		/// </summary>
		private CusStandingOrderEntry[] standingOrderEntries; public CusStandingOrderEntry[] StandingOrderEntries
		{
			get
			{
				if (this.standingOrderEntries == null)
				{

					int itemNid = 0;
					int quantity = 0;
					bool recKeyOnCase = false;
					bool recKeyOnDunnage = false;
					bool recKeyOnDeposit = false;
					var list = new List<CusStandingOrderEntry>();
					// Digits build a number. The next letter decides what that number means, and
					// then the accumulator resets.
					if (standingOrderBlob != null)
						foreach (byte ch in standingOrderBlob)
						{
							char c = (char)ch;
							if (char.IsDigit(c))
								itemNid = itemNid * 10 + c - '0';
							else
							{
								// 'q' sets the quantity and 'x', 'y', 'z' set the three flags (1
								// means true). 'i' closes an entry using the current item number.
								// For example, "5q1x0y0z123i" gives item 123 with quantity 5 and
								// only the case flag set. Quantity and flags carry over to later
								// entries until they are overwritten.
								if (c == 'q')
									quantity = itemNid;
								else if (c == 'x')
									recKeyOnCase = itemNid == 1;
								else if (c == 'y')
									recKeyOnDunnage = itemNid == 1;
								else if (c == 'z')
									recKeyOnDeposit = itemNid == 1;
								else if (c == 'i')
									list.Add(new CusStandingOrderEntry(itemNid, quantity, recKeyOnCase, recKeyOnDunnage, recKeyOnDeposit));
								// Any non-digit resets the accumulator, including an unknown
								// letter, which also discards the number before it.
								itemNid = 0;
							}
						}
					this.standingOrderEntries = list.ToArray();
				}
				return this.standingOrderEntries;
			}
		}

		/// <summary>
		/// Decoded again on every enumeration, since nothing is cached. A null blob yields nothing.
		/// </summary>
		public IEnumerable<ItemRetailPrice> GetCustomerSpecificRetailPrices()
		{
			int itemNid = 0;
			int rawPrice = 0;
			if (_RetailPricesBlob == null)
				yield break;

			foreach (byte ch in _RetailPricesBlob)
			{
				char c = (char)ch;
				if (char.IsDigit(c))
					itemNid = itemNid * 10 + c - '0';
				else
				{
					// 'p' stores the number as a raw price and 'i' emits it for the item just
					// read. For example, "250p17i" yields item 17 with Money2.FromRawValue(250).
					// The price carries over to later items that have no 'p' of their own.
					if (c == 'p')
						rawPrice = itemNid;
					else if (c == 'i')
						yield return new ItemRetailPrice(itemNid, Money2.FromRawValue(rawPrice));
					itemNid = 0;
				}
			}
		}
		
		/// <summary>
		/// Each letter assigns the preceding digits to one slot. Slot values persist until
		/// reassigned, so an entry that omits a letter reuses the previous entry's value.
		/// </summary>
		public IEnumerable<ItemRetailDatecode> GetCustomerSpecificRetailDatecodes()
		{
			int itemNid = 0;
			int monthYear = 0;
			int drpp = 0;
			int dpp2 = 0;
			int dpp3 = 0;
			int dpp4 = 0;
			int matchRet = 0;
			int matchDrpp = 0;
			int value = 0;

			if (this._RetailDateCodesBlob == null)
				yield break;

			foreach (byte ch in this._RetailDateCodesBlob)
			{
				char c = (char)ch;
				if (char.IsDigit(c))
					value = value * 10 + (c - '0');
				else
				{
					switch (c)
					{
						case 'y': itemNid = value; break;
						case 'm': monthYear = value; break;
						case 'd': drpp = value; break;
						case 'q': dpp2 = value; break;
						case 'Y': dpp3 = value; break;
						case 'M': dpp4 = value; break;
						case 'D': matchDrpp = value; break;
						case 'e': matchRet = value; break;
						case 'i':
							// The number read just before 'i' becomes the first constructor
							// argument. The item nid comes from the earlier 'y' value.
							yield return new ItemRetailDatecode(value, itemNid, monthYear, drpp, dpp2, dpp3, dpp4, matchDrpp, matchRet);
							break;
					}
					value = 0;
				}
			}
		}

		/// <summary>
		/// Returned for a null monthly-sales blob. It has 24 default entries rather than zero
		/// length, so callers can index months 0..23 either way.
		/// </summary>
		private static MonthlySalesData[] ZeroMonthlySalesArray = new MonthlySalesData[24];

		/// <summary>
		/// A mutable struct: DecodeMonthlySales writes fields in place through array elements. A
		/// copy taken out of the array would not change the array.
		/// </summary>
		public struct MonthlySalesData
		{
			private int sale;
			private int disc;
			private int refund;

			public int Sale
			{
				get { return sale; }
				internal set { sale = value; }
			}
			public int Disc
			{
				get { return disc; }
				internal set { disc = value; }
			}
			public int Refund
			{
				get { return refund; }
				internal set { refund = value; }
			}
		}

		/// <summary>
		/// Immutable totals for one item. Item 0 is used by GetItemMonthlySalesDataSummarized for
		/// the sum over all items.
		/// </summary>
		public class ItemMonthlySalesData
		{
			private int itemNid;
			private int thisYear;
			private int thisMonth;
			private int lastYear;
			private int lastMonth;

			public int ItemNid { get { return itemNid; } }
			public int ThisYear { get { return thisYear; } }
			public int ThisMonth { get { return thisMonth; } }
			public int LastYear { get { return lastYear; } }
			public int LastMonth { get { return lastMonth; } }

			public ItemMonthlySalesData(int itemNid, int thisYear, int thisMonth, int lastYear, int lastMonth)
			{
				this.itemNid = itemNid;
				this.thisYear = thisYear;
				this.thisMonth = thisMonth;
				this.lastYear = lastYear;
				this.lastMonth = lastMonth;
			}
		}

		/// <summary>
		/// Lowercase 'a'..'x' select month slot 0..23, '-' marks the next number negative, and
		/// digits build the value. 'S', 'D' or 'R' store the value in that slot's Sale, Disc or
		/// Refund. For example, "c-15S" sets slot 2's Sale to -15.
		/// </summary>
		private static MonthlySalesData[] DecodeMonthlySales(IEnumerable<byte> monthlySalesBlob)
		{
			if (monthlySalesBlob == null)
				return ZeroMonthlySalesArray;

			MonthlySalesData[] sales = new MonthlySalesData[24];

			int index = 0;
			bool neg = false;
			int value = 0;
			foreach (byte b in monthlySalesBlob)
			{
				char ch = (char)b;
				// 'a' + 24 is 'y', so only 'a'..'x' select a slot. The chosen slot stays in effect
				// for every following field until another slot letter appears.
				if (ch >= 'a' && ch < 'a' + 24)
					index = ch - 'a';
				else if (ch == '-')
					neg = true;
				else if ((ch >= '0' && ch <= '9'))
					value = (value * 10) + (ch - '0');
				else
				{
					// Any other character ends the number. The sign is applied first, and value
					// and sign reset even when the letter is not S, D or R.
					if (neg)
						value = -value;
					if (index >= 0 && index < 24)
						switch (ch)
						{
							case 'S': sales[index].Sale = value; break;
							case 'D': sales[index].Disc = value; break;
							case 'R': sales[index].Refund = value; break;
						}
					value = 0;
					neg = false;
				}
			}

			return sales;
		}

		/// <summary>
		/// Not cached: each read decodes the blob again and returns a new array. The shared empty
		/// array is returned when the blob is null.
		/// </summary>
		public MonthlySalesData[] MonthlySales { get { return DecodeMonthlySales(this.MonthlySalesBlob); } }

		/// <summary>
		/// Built on first use by DecodeItemMonthlySalesData and then reused. An empty blob still
		/// produces an empty dictionary, not null.
		/// </summary>
		Dictionary<int, ItemMonthlySalesData> itemMonthlySalesData; public Dictionary<int, ItemMonthlySalesData> ItemMonthlySales
		{
			get
			{
				if (itemMonthlySalesData == null)
					DecodeItemMonthlySalesData();
				return itemMonthlySalesData;
			}
		}
		public ItemMonthlySalesData GetItemMonthlySalesData(int itemNid)
		{
			if (itemMonthlySalesData == null)
				DecodeItemMonthlySalesData();

			// An item without history gets a new all-zero record instead of null, and nothing is
			// added to the dictionary.
			if (itemMonthlySalesData.ContainsKey(itemNid))
				return itemMonthlySalesData[itemNid];

			return new ItemMonthlySalesData(itemNid, 0, 0, 0, 0);
		}
		public ItemMonthlySalesData GetItemMonthlySalesDataSummarized()
		{
			if (this.itemMonthlySalesData == null)
				DecodeItemMonthlySalesData();

			int nYear = 0;
			int nMonth = 0;
			int nLastYear = 0;
			int nLastMonth = 0;

			// Sums all four columns across every decoded item and returns them under item nid 0.
			foreach (ItemMonthlySalesData data in itemMonthlySalesData.Values)
			{
				nYear += data.ThisYear;
				nMonth += data.ThisMonth;
				nLastYear += data.LastYear;
				nLastMonth += data.LastMonth;
			}

			return new ItemMonthlySalesData(0, nYear, nMonth, nLastYear, nLastMonth);
		}
		/// <summary>
		/// The dictionary is created before the null check, so a null blob leaves an empty
		/// dictionary and later callers do not decode again.
		/// </summary>
		private void DecodeItemMonthlySalesData()
		{
			this.itemMonthlySalesData = new Dictionary<int, ItemMonthlySalesData>();

			if (this.monthlySalesByItemBlob == null)
				return;

			int thisYear = 0;
			int thisMonth = 0;
			int lastYear = 0;
			int lastMonth = 0;

			int itemNid = 0;
			int sign = 1;
			int value = 0;

			// The four values come before the item nid that closes the entry. For example,
			// "10y8m-3Y2M45i" stores item 45 with thisYear 10, thisMonth 8, lastYear -3 and
			// lastMonth 2. Values reset after each item, so omitted letters read as 0.
			foreach (byte b in monthlySalesByItemBlob)
			{
				char ch = (char)b;
				if (ch >= '0' && ch <= '9')
					value = (value * 10) + (ch - '0');
				else if (ch == '-')
					sign = -1;
				else
				{
					if (sign == -1)
						value = -value;

					switch (ch)
					{
						case 'i':
							itemNid = value;
							// A repeated item nid replaces the earlier entry rather than adding to
							// it.
							this.itemMonthlySalesData[itemNid] = new ItemMonthlySalesData(itemNid, thisYear, thisMonth, lastYear, lastMonth);
							thisYear = 0; lastYear = 0; thisMonth = 0; lastMonth = 0;
							sign = 1;
							value = 0;
							break;
						case 'y':
							thisYear = value;
							value = 0; sign = 1;
							break;
						case 'Y':
							lastYear = value;
							value = 0; sign = 1;
							break;
						case 'm':
							thisMonth = value;
							value = 0; sign = 1;
							break;
						case 'M':
							lastMonth = value;
							value = 0; sign = 1;
							break;
					}
				}

			}
		}

		/// <summary>
		/// Decoded once from itemHistoryBlob. The code treats element 0 as the most recent sale and
		/// stops scans at the first older date, so the sequence is read newest first.
		/// </summary>
		SparseArrayWithEnumerator<CusItemSale> _cusItemSalesSortedByOrderedDate;
		private SparseArrayWithEnumerator<CusItemSale> CusItemSalesSortedByOrderedDate
		{
			get
			{
				if (_cusItemSalesSortedByOrderedDate == null)
				{
					_cusItemSalesSortedByOrderedDate = CusItemSale.FromBlob(RecNid, itemHistoryBlob).ToSparseArrayWithEnumerator();
					// The raw blob is released after decoding. From then on the cached sparse
					// array is the only copy.
					itemHistoryBlob = null;
				}
				return _cusItemSalesSortedByOrderedDate;
			}
		}

		/// <summary>
		/// Relies on the newest-first order: enumeration stops at the first sale older than
		/// EarliestDate.
		/// </summary>
		public IEnumerable<CusItemSale> GetCusItemSalesSortedByOrderedDate(ShortDate EarliestDate)
		{
			return GetCusItemSalesOnOrAfter(CusItemSalesSortedByOrderedDate, EarliestDate);
		}

		/// <summary>
		/// The window is counted back from the latest order date in the history, not from today.
		/// With no history at all, an empty array is returned.
		/// </summary>
		public IEnumerable<CusItemSale> GetCusItemSalesSortedByOrderedDate(int nDays)
		{
			var mostRecentOrderDate = GetMostRecentOrderDateFromHistory();
			if (mostRecentOrderDate == null)
				return new CusItemSale[] { };
			// For example, nDays = 30 keeps sales ordered on or after the date 30 days before the
			// most recent order.
			var earliestOrderDate = mostRecentOrderDate.Value.AddDays(-nDays);
			return GetCusItemSalesSortedByOrderedDate(earliestOrderDate);
		}

		public ShortDate? GetMostRecentOrderDateFromHistory()
		{
			if (!CusItemSalesSortedByOrderedDate.Any())
				return null;
			// Element 0 is the newest sale, so its date is the most recent order date.
			return CusItemSalesSortedByOrderedDate[0].OrderedDate;
		}

		private IEnumerable<CusItemSale> GetCusItemSalesOnOrAfter(IEnumerable<CusItemSale> CusItemSales, ShortDate earliestOrderedDate)
		{
			foreach (CusItemSale cusItemSale in CusItemSales)
			{
				// Uses break, not continue: every later element is assumed to be older still. This
				// only holds because the input is sorted newest first.
				if (cusItemSale.OrderedDate < earliestOrderedDate)
					break;
				yield return cusItemSale;
			}
		}

		/// <summary>
		/// Built once from the sorted sales. ToLookup keeps the source order inside each group, so
		/// each item's sales stay newest first.
		/// </summary>
		private ILookup<int, CusItemSale> _cusItemSalesByItemNid; private ILookup<int, CusItemSale> cusItemSalesByItemNid
		{
			get { return _cusItemSalesByItemNid ?? (_cusItemSalesByItemNid = CusItemSalesSortedByOrderedDate.ToLookup(x => x.ItemNid)); }
		}

		private IEnumerable<CusItemSale> GetCusItemSalesForItemSortedByOrderedDate(int itemNid)
		{
			return cusItemSalesByItemNid[itemNid];
		}

		/// <summary>
		/// The lookup indexer returns an empty sequence for an unknown key, so this returns false
		/// rather than throwing.
		/// </summary>
		public bool HasCusItemSales(int itemNid)
		{
			return GetCusItemSalesForItemSortedByOrderedDate(itemNid).Any();
		}

		/// <summary>
		/// Results are grouped per nid in the order of itemNids. A nid listed twice returns its
		/// sales twice.
		/// </summary>
		public IEnumerable<CusItemSale> GetCusItemSales(IEnumerable<int> itemNids)
		{
			return itemNids.SelectMany(x => cusItemSalesByItemNid[x]);
		}

		/// <summary>
		/// An itemNid of 0 returns all sales and ignores the date. ShortDate.MinValue returns the
		/// item's full history. Otherwise the item's sales are cut off at the earliest date.
		/// </summary>
		public IEnumerable<CusItemSale> GetCusItemSalesSortedByOrderedDate(int itemNid, ShortDate earliestOrderedDate)
		{
			if (itemNid == 0)
				return CusItemSalesSortedByOrderedDate;
			if (earliestOrderedDate == ShortDate.MinValue)
				return GetCusItemSalesForItemSortedByOrderedDate(itemNid);
			return GetCusItemSalesOnOrAfter(GetCusItemSalesForItemSortedByOrderedDate(itemNid), earliestOrderedDate);
		}

		public IEnumerable<CusItemSale> GetCusItemSalesSortedByOrderedDate()
		{
			return CusItemSalesSortedByOrderedDate;
		}

		/// <summary>
		/// Walks the item's sales newest first and returns the first with a positive shipped
		/// quantity. Returns null when no sale shipped anything.
		/// </summary>
		internal CusItemSale GetMostRecentSale(int itemNid)
		{
			foreach (CusItemSale x in GetCusItemSalesSortedByOrderedDate(itemNid, ShortDate.MinValue))
			{
				if (x.QtyShipped > 0)
					return x;
			}
			return null;
		}

		private void ParseFlags(string flags)
		{
			int nByteIndex = 0;
			// Padding to 60 characters means a short flag string reads missing positions as
			// spaces, and every missing boolean becomes false. The reads below use 56 positions,
			// so every index stays in range.
			flags = flags.PadRight(60, ' ');

			this.isTaxable = flags[nByteIndex++] == '1';
			// Characters read into c and not used are positions skipped in the layout. Each read
			// advances the index, so removing one would shift every later flag.
			char c = flags[nByteIndex++];
			this.isDistributor = flags[nByteIndex++] == '1';
			c = flags[nByteIndex++];
			this.requiresPONumber = flags[nByteIndex++] == '1';
			this.doSerializedInventoryCountFlag = flags[nByteIndex++] == '1';
			this.noPreloadOfHHInvoicesFromHistoryFlag = flags[nByteIndex++] == '1';

			c = flags[nByteIndex++];
			// A digit gives 0..9 and an uppercase letter gives 10 upward ('A' is 10). Any other
			// character, including the padding space, takes the final branch.
			if (char.IsDigit(c)) this.handheldInvoiceFormat = c - '0';
			else if (char.IsUpper(c)) this.handheldInvoiceFormat = c - 'A' + 10;
			else this.handheldInvoiceFormat = 0x30;

			this.doNotChargeDeposits = flags[nByteIndex++] == '1';
			this.printBarcodesOnHHInvoicesFlag = flags[nByteIndex++] == '1';
			this.printUpcInsteadOfRecKeyOnHHFlag = flags[nByteIndex++] == '1';
			this.isWholesaler = flags[nByteIndex++] == '1';
			c = flags[nByteIndex++];
			c = flags[nByteIndex++];
			c = flags[nByteIndex++];
			this.IsPartitionedOnPaymentTerms = flags[nByteIndex++] == '1';
			this.productClassBit1 = flags[nByteIndex++] == '1';
			this.productClassBit2 = flags[nByteIndex++] == '1';
			this.productClassBit3 = flags[nByteIndex++] == '1';
			this.productClassBit4 = flags[nByteIndex++] == '1';
			this.productClassBit5 = flags[nByteIndex++] == '1';
			this.isBulkOrderFlag = flags[nByteIndex++] == '1';
			this.forceUseOfBuildTo = flags[nByteIndex++] == '1';
			this.mayBuyStrongBeer = flags[nByteIndex++] == '1';
			this.iDOR = flags[nByteIndex++] == '1';
			this.isFiveDigitEmpNids = flags[nByteIndex++] == '1';
			this.isOffPremise = flags[nByteIndex++] == '1';
			this.isOffScheduleCustomer = flags[nByteIndex++] == '1';
			this.pONumberIsRecordedByDriver = flags[nByteIndex++] == '1';
			this.customerBuysAlcohol = flags[nByteIndex++] == '1';
			this.doNotChargeDunnageDeposits = flags[nByteIndex++] == '1';
			this.isDEXCustomer = flags[nByteIndex++] == '1';
			this.ReturnsOnSeparateInvoice = flags[nByteIndex++] == '1';
			this.DoNotChargeCarrierDeposits = flags[nByteIndex++] == '1';
			this.ChargeOnlySupplierDeposits = flags[nByteIndex++] == '1';
			this.mayBuyWine = flags[nByteIndex++] == '1';
			this.DoNotAllowCODOverride = flags[nByteIndex++] == '1';
			this.isCoop = flags[nByteIndex++] == '1';
			this.productClassBit6 = flags[nByteIndex++] == '1';
			this.productClassBit7 = flags[nByteIndex++] == '1';
			this.productClassBit8 = flags[nByteIndex++] == '1';
			this.productClassBit9 = flags[nByteIndex++] == '1';
			this.productClassBit10 = flags[nByteIndex++] == '1';
			this.IsProspect = flags[nByteIndex++] == '1';
			// One character sets both draft beer and tap-survey eligibility. The check a few
			// positions later can override only the survey flag.
			this.hasDraftBeer = this.isEligibleForTapSurveys = flags[nByteIndex++] == '1';  // HasDraftBeer
			this.RollAdditionalFeesIntoPrice = flags[nByteIndex++] == '1';
			this.PrintPalletInfoOnInvoice = flags[nByteIndex++] == '1';
			this.hasExpirationGracePeriod = flags[nByteIndex++] == '1';
			// A space at this position keeps the tap-survey value copied above, and any other
			// character replaces it. Both branches advance the index by one, so the following
			// flags stay aligned.
			if (flags[nByteIndex] != ' ')
				this.isEligibleForTapSurveys = flags[nByteIndex++] == '1';
			else
				++nByteIndex;
			this.ReturnsPartitionerIgnoresBillingCodes = flags[nByteIndex++] == '1';
			this.HasCustomerInvoiceFormatOverride = flags[nByteIndex++] == '1';
			this.mayReceiveCloseDateProduct = flags[nByteIndex++] == '1';
			this.hhInvoicesIgnoreItemSequence = flags[nByteIndex++] == '1';
			this.DoNotOptimizePallets = flags[nByteIndex++] == '1';
			this.exemptFromCRVCharges = flags[nByteIndex++] == '1';
			this.IsBlackListFlagSet = flags[nByteIndex++] == '1';
		}

		#region read statments
		private IEnumerable<byte> MonthlySalesBlob;

		/// <summary>
		/// Field order here must match the record layout exactly, because each Fetch call consumes
		/// the next field. Values read into locals that are never used still have to be fetched to
		/// keep later fields aligned.
		/// </summary>
		internal Customer(FieldScanner rr) : base(rr)
		{
			this.salesChannelNid = rr.FetchInt();
			this.geographicAreaNid = rr.FetchInt();
			this.familyMajorAccountNid = rr.FetchInt();
			this.taxAreaNid = rr.FetchInt();
			this.pricingParentNid = rr.FetchInt();
			this.whseNid = rr.FetchInt();
			this.holdCodeNid = rr.FetchInt();
			this.PaymentTermsNid = rr.FetchInt();

			// A null address leaves both the flag and the bytes unset, so ShipAdr1 decodes null
			// bytes. An address equal to RecName stores only the flag.
			string shipAdr1 = rr.FetchNullableString();
			if (shipAdr1 != null)
			{
				if (shipAdr1 == RecName)
					this.ShipAdr1MatchesRecName = true;
				else
					this._ShipAdr1Utf8 = System.Text.Encoding.UTF8.GetBytes(shipAdr1);
			}
			this._ShipAdr2Utf8 = rr.FetchNullableUtf8String();
			this._ShipAdr3Utf8 = rr.FetchNullableUtf8String();

			this.specialPricesBlob = rr.FetchNullableString();
			this.itemHistoryBlob = rr.FetchNullableByteArray();
			// The itsa value is fetched but not kept.
			string itsa = rr.FetchField();
			this.driverNid = rr.FetchInt();
			this.offInvoiceDiscPct = rr.FetchInt();
			// The whole flag field is read at once and split by position in ParseFlags.
			ParseFlags(rr.FetchField());

			this.MonthlySalesBlob = rr.FetchNullableByteArray();

			this.standingOrderBlob = rr.FetchNullableByteArray();
			this.hasCreditLimit = rr.FetchBool();
			this.creditLimit = rr.FetchAmount2();
			this.availableCredit = rr.FetchAmount2();
			this.pastDueAmount = rr.FetchAmount2();
			this.lastPaymentDate = rr.FetchDate();

			this._TotalFreight = rr.FetchInt();

			this.hours = rr.FetchNullableString();
			this.orderNote = rr.FetchNullableString();
			this.standingPONum = rr.FetchNullableString();
			this.storeNum = rr.FetchField();

			// This run of dates and integers is read into locals and not kept. It is fetched only
			// to advance the scanner.
			DateTime testOrderDate = rr.FetchDate();
			int tibrec = rr.FetchInt();
			int tirrec = rr.FetchInt();
			int tdrec = rr.FetchInt();
			int tdrrec = rr.FetchInt();
			int tiprec = rr.FetchInt();
			int tiprrec = rr.FetchInt();
			int tadjrec = rr.FetchInt();
			int tadjrrec = rr.FetchInt();
			DateTime lastUpdDate = rr.FetchDate();
			DateTime measuredAgainst = rr.FetchDate();

			this.isPresell = rr.FetchBool();
			this.isTelsell = rr.FetchBool();
			this.isOffTruck = rr.FetchBool();
			this.isCustomerCallsUs = rr.FetchBool();
			// Allocated again here so all 11 slots exist. Slot 0 is read now and slots 1..10 at
			// the end of the record.
			this.slsEmpNids = new int[11];
			this.slsEmpNids[0] = rr.FetchInt();
			this.numberOfAuthorizationListNids = rr.FetchInt();
			// A count is followed by that many integers. A count of 0 uses the shared empty array,
			// so AuthorizedItemListNids is never null after reading.
			if (this.numberOfAuthorizationListNids == 0)
				this.authorizedItemListNids = ZeroIntArray;
			else
			{
				this.authorizedItemListNids = new int[this.numberOfAuthorizationListNids];
				for (int nI = 0; nI < this.NumberOfAuthorizationListNids; nI++)
					this.AuthorizedItemListNids[nI] = rr.FetchInt();
			}

			int fmAcctNid = rr.FetchInt();
			this.shelfSequenceNid = rr.FetchInt();

			this.buildToLevelsBlob = rr.FetchNullableByteArray();
			this.monthlySalesByItemBlob = rr.FetchNullableByteArray();

			this._LiquorLicenseNumberUtf8 = rr.FetchNullableUtf8String();
			this.liquorLicenseExpirationDate = rr.FetchDate();
			this.numberOfCustomerVisits = rr.FetchInt();
			// Each visit takes four consecutive fields: time, non-service reason, employee and
			// description. The four arrays therefore always share the visit count as their length.
			if (this.numberOfCustomerVisits == 0)
			{
				this.visitTime = ZeroDateTimeArray;
				this.visitNonServiceReasonRecName = ZeroStringArray;
				this.visitByEmployeeRecName = ZeroStringArray;
				this.visitByDescription = ZeroStringArray;
			}
			else
			{
				this.visitTime = new DateTime[this.numberOfCustomerVisits];
				this.visitNonServiceReasonRecName = new string[this.numberOfCustomerVisits];
				this.visitByEmployeeRecName = new string[this.numberOfCustomerVisits];
				this.visitByDescription = new string[this.numberOfCustomerVisits];
				for (int nV = 0; nV < this.NumberOfCustomerVisits; nV++)
				{
					this.VisitTime[nV] = rr.FetchDate();
					this.VisitNonServiceReasonRecName[nV] = rr.FetchField();
					this.VisitByEmployeeRecName[nV] = rr.FetchField();
					this.VisitByDescription[nV] = rr.FetchField();
				}
			}
			DateTime DateLastVisit = rr.FetchDate();
			DateTime DateLastSale = rr.FetchDate();
			DateTime LastSlsOnly = rr.FetchDate();

			int priceCatIIDor = rr.FetchInt();
			int NItemsPerInvoice = rr.FetchInt();
			int checkDigit = rr.FetchInt();
			int cDigIIDor = rr.FetchInt();
			int NormalRoundTrip = rr.FetchInt();
			int CRVIgnoresDays = rr.FetchInt();
			int NPctOver120 = rr.FetchInt();
			int NDaysPctOff = rr.FetchInt();
			int PctOffDays = rr.FetchInt();
			int PctOffAmt = rr.FetchInt();
			int NUnitsByItemGrp = rr.FetchInt();
			int AmtThreshOnHHPI = rr.FetchInt();
			int lastFetchedRec = rr.FetchInt();
			int currentFchRecNoACR = rr.FetchInt();
			int NSTOPS = rr.FetchInt();
			int NFETCHLIMIT = rr.FetchInt();
			int customerContactOnTruck = rr.FetchInt();
			int PMAmtByAcct = rr.FetchInt();
			int PMAmtByTeam = rr.FetchInt();
			int CRVDiscPct = rr.FetchInt();
			int maxCreditAuto = rr.FetchInt();
			int orderMultiple = rr.FetchInt();
			int minimumOrderDeliveryFee = rr.FetchInt();
			this.buildToCountsBlob = rr.FetchNullableByteArray();
			this.cusDeliveryInstruction = rr.FetchNullableString();
			string cusServLevelPerInvoice = rr.FetchField();
			this.routeBookCounts = rr.FetchNullableByteArray();
			this.aRBalance = rr.FetchAmount2();

			int payTermAmtCalc = rr.FetchInt();
			this.eventsBlob = rr.FetchNullableByteArray();
			this.deliveryChargeNid = rr.FetchInt();
			this.brandFamilyAssignmentsBlob = rr.FetchNullableString();
			this.defaultOffDayDeliveryDriverNid = rr.FetchInt();
			this.iDORtaxableSales = rr.FetchInt();
			this.bumpNote = rr.FetchNullableString();

			this.shipCity = rr.FetchNullableString();
			this.shipState = rr.FetchNullableString();
			this.shipZip = rr.FetchNullableString();

			this._TotalDeliveryCharge = rr.FetchInt();
			this.DoNotChargeUnitDeliveryCharge = rr.FetchBool();
			this.DoNotChargeUnitFreight = rr.FetchBool();

			this._RetailPricesBlob = rr.FetchNullableByteArray();
			this.retailPricesAreReadOnly = rr.FetchBool();
			// Permits are parsed immediately and tied to this customer's RecNid.
			this._CusPermits = GetCusPermits(this.RecNid, rr.FetchField());
			this.SpecialPaymentTerms = GetSpecialPaymentTerms(rr.FetchField());
			this.QualifiedPromos = QualifiedPromo.GetQualifiedPromos(rr.FetchField());
			this.RetailPriceListNid = rr.FetchInt();
			// Comma-separated integers parsed with the invariant culture. A non-numeric piece
			// throws and stops construction.
			var priceRuleNidsText = rr.FetchNullableString();
			if (!string.IsNullOrEmpty(priceRuleNidsText))
				this._PriceRuleNids = priceRuleNidsText.Split(',').Select(x => int.Parse(x, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
			string slatField = rr.FetchField();
			string slongField = rr.FetchField();
			// Coordinates are set only when both fields are present. Otherwise both stay 0.0, and
			// HasLatLong reports no location.
			if (!string.IsNullOrEmpty(slatField) && !string.IsNullOrEmpty(slongField))
			{
				ShipLatitude = double.Parse(slatField, System.Globalization.CultureInfo.InvariantCulture);
				ShipLongitude = double.Parse(slongField, System.Globalization.CultureInfo.InvariantCulture);
			}
			this._RetailDateCodesBlob = rr.FetchNullableByteArray();
			iDORtaxableSalesPrev = rr.FetchInt();
			territoryNid = rr.FetchInt();
			EdiPartnerNid = rr.FetchInt(); // EdiPartner
			// The trailing comments mark which field group each value belongs to.
			uxSurveyNids = rr.FetchField(); // UX
			posScheduledRemovals = rr.FetchField(); // POS
			dexCommID = rr.FetchField(); // DEX
			dunsPlusFour = rr.FetchField();
			locationNum = rr.FetchField();
			this.BlacklistedItems = rr.FetchNullableString();
			this.HasStrictCreditLimitEnforcement = rr.FetchBool();
			this.PendingOrderCreditBalance = rr.FetchAmount2();
			this.liquorLicenseTo = rr.FetchNullableString();
			this._RetailerInfoBlob = rr.FetchBigNullableUtf8String();
			this.useSecondaryContainerDeposits = rr.FetchBool();
			this._CountHistoryBlob = rr.FetchBigNullableUtf8String();
			this.vendorID = rr.FetchNullableString();
			this.syrupTaxID = rr.FetchNullableString();
			this.POABalance = (Money2)rr.FetchAmount2();
			this.POAAmount = (Money2)rr.FetchAmount2();
			{
				// A zero day count is stored as null.
				int v = rr.FetchInt(); this.NumberOfSalesHistoryDays = (v == 0) ? null : (int?)v;
			}
			this.DeliveryChargePaymentTermNid = rr.FetchInt();
			this.SinTaxSpecialHandling = (eSinTaxSpecialHandling)rr.FetchInt();
			this.EligibleForAutoCOD = rr.FetchBool();
			this.DeliveryWindow1Start = rr.FetchNullableString();
			this.DeliveryWindow1End = rr.FetchNullableString();
			this.DeliveryWindow2Start = rr.FetchNullableString();
			this.DeliveryWindow2End = rr.FetchNullableString();
			this.BulkPalletSizeNid = rr.FetchInt();
			this.CountyNid = rr.FetchInt();
			this.holdCodeNid2 = rr.FetchInt();
			this.IsNonRetail = rr.FetchBool();
			// A null value is stored as an empty string, so StopEquipNidsBlob never returns null.
			this.StopEquipNidsBlob = rr.FetchNullableString() ?? "";
			this.slsEmpNids[1] = rr.FetchInt();
			this.slsEmpNids[2] = rr.FetchInt();
			this.slsEmpNids[3] = rr.FetchInt();
			this.slsEmpNids[4] = rr.FetchInt();
			this.slsEmpNids[5] = rr.FetchInt();
			this.slsEmpNids[6] = rr.FetchInt();
			this.slsEmpNids[7] = rr.FetchInt();
			this.slsEmpNids[8] = rr.FetchInt();
			this.slsEmpNids[9] = rr.FetchInt();
			this.slsEmpNids[10] = rr.FetchInt();
		}

		/// <summary>
		/// A null blob returns an empty RetailerInfo for this customer instead of null. Otherwise
		/// the text is decoded and parsed anew on every call.
		/// </summary>
		public RetailerInfo GetRetailerInfo()
		{
			if (this._RetailerInfoBlob == null)
				return new RetailerInfo(RecNid);

			string blob = FieldScanner.GetStringFromNullableUtf8Bytes(this._RetailerInfoBlob);
			RetailerInfo retailerInfo = RetailerInfoBlob.GetRetailerInfo(blob);
			return retailerInfo;
		}

		/// <summary>
		/// A null blob returns an empty array. Otherwise the text is handed to WalkaroundBlob on
		/// every call, with no caching.
		/// </summary>
		public IEnumerable<RetailerCount> GetCountHistory()
		{
			if (this._CountHistoryBlob == null)
				return new RetailerCount[0];

			return WalkaroundBlob.GetCountHistory(FieldScanner.GetStringFromNullableUtf8Bytes(this._CountHistoryBlob));
		}

		/// <summary>
		/// Pairs are separated by ';' and hold "productSetNid,paymentTermsNid". For example,
		/// "3,7;4,9" gives two terms: set 3 to terms 7 and set 4 to terms 9. Empty text gives the
		/// shared empty array.
		/// </summary>
		private SpecialPaymentTerms[] GetSpecialPaymentTerms(string p)
		{
			if (string.IsNullOrEmpty(p))
				return ZeroSpecialPaymentTermsArray;
			var list = new List<SpecialPaymentTerms>();
			foreach (string pairBlob in p.Split(';'))
			{
				string[] pair = pairBlob.Split(',');
				list.Add(new SpecialPaymentTerms { CusNid = RecNid, ProductSetNid = int.Parse(pair[0], System.Globalization.CultureInfo.InvariantCulture), PaymentTermsNid = int.Parse(pair[1], System.Globalization.CultureInfo.InvariantCulture) });
			}
			return list.ToArray();
		}

		/// <summary>
		/// Entries are separated by ';' and fields by ','. The fields are the permit nid, license
		/// number, status and an integer for ShortDate. Static, so the customer nid must be passed
		/// in.
		/// </summary>
		public static CusPermit[] GetCusPermits(int cusNid, string cusPermitBlob)
		{
			if (string.IsNullOrEmpty(cusPermitBlob))
				return EmptyArrayOfCusPermits;
			var list = new List<CusPermit>();
			foreach (string permitBlob in cusPermitBlob.Split(';'))
			{
				string[] triplet = permitBlob.Split(',');
				// Status "d" marks delinquent and "s" suspended. Any other status leaves both
				// false, so a permit is never both.
				list.Add(new CusPermit { CusNid = cusNid, PermitNid = int.Parse(triplet[0], System.Globalization.CultureInfo.InvariantCulture), LicenseNumber = triplet[1], IsDelinquent = triplet[2] == "d", IsSuspended = triplet[2] == "s", ThruDate = new ShortDate(int.Parse(triplet[3], System.Globalization.CultureInfo.InvariantCulture)) });
			}
			return list.ToArray();
		}
		#endregion

		#region events
		/// <summary>
		/// Built on the first call with that call's MobileDownload, after which the blob is
		/// released. Later calls return the cached events and ignore their argument.
		/// </summary>
		CusEvents events; public CusEvents GetEvents(MobileDownload mobileDownload)
		{
			if (this.events == null)
			{
				this.events = new CusEvents(mobileDownload, this, this.eventsBlob); this.eventsBlob = null;
			}
			return events;
		}
		#endregion

		#region Build To Counts
		/// <summary>
		/// Decoded once on first read. The blob is then dropped, so the cached object is the only
		/// copy.
		/// </summary>
		CusBuildToCounts buildToCounts; public CusBuildToCounts BuildToCounts
		{
			get
			{
				if (this.buildToCounts == null)
				{
					this.buildToCounts = new CusBuildToCounts(this.buildToCountsBlob); this.buildToCountsBlob = null;
				}
				return buildToCounts;
			}
		}
		#endregion

		#region buildToLevels
		/// <summary>
		/// Private and lazy. The three members below all go through it, so the first of them to run
		/// decodes the blob and releases it.
		/// </summary>
		CusBuildToLevels _BuildToLevels; private CusBuildToLevels BuildToLevels
		{
			get
			{
				if (this._BuildToLevels == null)
				{
					this._BuildToLevels = new CusBuildToLevels(this.buildToLevelsBlob); this.buildToLevelsBlob = null;
				}
				return this._BuildToLevels;
			}
		}
		public IEnumerable<BuildToLevel> GetAllBuildToLevels() { return this.BuildToLevels.GetAllBuildToLevels(); }
		public BuildToLevel GetBuildToLevel(int ItemNid) { return this.BuildToLevels.GetBuildToLevel(ItemNid); }
		public bool HasBuildToLevels { get { return this.BuildToLevels.HasBuildToLevels; } }
		#endregion

		#region route book

		/// <summary>
		/// Same pattern: decoded once on first read, then the raw counts blob is set to null.
		/// </summary>
		CusRouteBookCounts cusRouteBookCounts; public CusRouteBookCounts RouteBookCountsForCustomer
		{
			get
			{
				if (this.cusRouteBookCounts == null)
				{
					this.cusRouteBookCounts = new CusRouteBookCounts(this.routeBookCounts); this.routeBookCounts = null;
				}
				return this.cusRouteBookCounts;
			}
		}
		#endregion

		#region ux
		string uxSurveyNids = ""; public string UxSurveyNids { get { return uxSurveyNids; } }
		/// <summary>
		/// Matches whole comma-separated pieces against the invariant-culture form of the nid. For
		/// example, "5,12" matches 12 but not 1, and a piece with spaces around it never matches.
		/// </summary>
		public bool UxSurveyPerformedDuringActivePeriod(int uxSurveyNid)
		{
			if (uxSurveyNids == null || uxSurveyNids == "")
				return false;

			string[] pieces = uxSurveyNids.Split(',');
			if (pieces == null || pieces.Length == 0)
				return false;

			foreach (string piece in pieces)
				if (piece == uxSurveyNid.ToString(System.Globalization.CultureInfo.InvariantCulture))
					return true;
			return false;
		}
		#endregion

		#region POS
		string posScheduledRemovals = ""; public string POSScheduledRemovals { get { return posScheduledRemovals; } }
		/// <summary>
		/// Builds a new list on every call, with entries separated by ',' and fields by '|'. The
		/// five fields, in order, are three integers, a date string and a charge nid.
		/// </summary>
		public List<POSScheduledRemoval> GetPOSScheduledRemovals()
		{
			if (POSScheduledRemovals == "")
				return new List<POSScheduledRemoval>();
			List<POSScheduledRemoval> removals = new List<POSScheduledRemoval>();
			string[] removalsStrings = posScheduledRemovals.Split(',');
			foreach (string removal in removalsStrings)
			{
				string[] pieces = removal.Split('|');
				int del = int.Parse(pieces[0], System.Globalization.CultureInfo.InvariantCulture);
				int ord = int.Parse(pieces[1], System.Globalization.CultureInfo.InvariantCulture);
				int prg = int.Parse(pieces[2], System.Globalization.CultureInfo.InvariantCulture);
				string dtString = pieces[3];
				int chrgNid = int.Parse(pieces[4], System.Globalization.CultureInfo.InvariantCulture);

				// The date string is read by position: the first two digits are the month, the
				// next two the day, and everything from index 4 on is the year.
				DateTime dt = new DateTime(int.Parse(dtString.Substring(4), System.Globalization.CultureInfo.InvariantCulture), int.Parse(dtString.Substring(0,2), System.Globalization.CultureInfo.InvariantCulture), int.Parse(dtString.Substring(2, 2), System.Globalization.CultureInfo.InvariantCulture));

				removals.Add(new POSScheduledRemoval(del, ord, prg, dt, chrgNid));
			}
			return removals;
		}

		/// <summary>
		/// Makes equal strings across all customers share one instance. City, state and zip share
		/// one table, and the brand-family blobs use a separate one. Because the getters map null
		/// to "", null city, state and zip fields are written back as "".
		/// </summary>
		public static void ShrinkCustomers(Customer[] AllCustomers)
		{
			Dictionary<string, string> strings = new Dictionary<string, string>();
			foreach (Customer rr in AllCustomers)
			{
				rr.ShipCity = InternString(strings, rr.ShipCity);
				rr.ShipState = InternString(strings, rr.ShipState);
				rr.ShipZip = InternString(strings, rr.ShipZip);
			}
			strings = new Dictionary<string, string>();
			foreach (Customer rr in AllCustomers)
				rr.BrandFamilyAssignmentsBlob = InternString(strings, rr.BrandFamilyAssignmentsBlob);
		}

		/// <summary>
		/// The first occurrence of a value becomes the shared instance, and later equal values are
		/// swapped for it. Null and empty strings are returned unchanged and never stored.
		/// </summary>
		static string InternString(Dictionary<string, string> strings, string s)
		{
			if (string.IsNullOrEmpty(s))
				return s;
			string ret;
			if (strings.TryGetValue(s, out ret))
				return ret;
			strings[s] = s;
			return s;
		}

		/// <summary>
		/// Set once in the reading constructor. It stays null for a customer made with the default
		/// constructor.
		/// </summary>
		private readonly Customer.CusPermit[] _CusPermits;

		public Customer.CusPermit[] CusPermits
		{
			get { return _CusPermits; }
		}

		#endregion
	}
}
