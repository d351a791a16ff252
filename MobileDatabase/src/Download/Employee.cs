/*
 * Builds one employee from a downloaded record, read field by field from a FieldScanner after the
 * base PlusOptionRecord fields. Most permissions arrive as one packed string of '1' characters
 * that ParseFlags spreads into bool fields; Role derives a label from a few of them. The record
 * also carries passwords, warehouse and truck ids, contact details, an in-market inventory blob
 * and a login warehouse list, which nested types parse. ShrinkEmployees runs over parsed employees
 * afterwards and rewrites their password strings. The AlreadyEntered properties are publicly
 * settable and never filled from the record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;


namespace MobileDatabase.Download
{
    public class Employee : PlusOptionRecord
    {
        /// <summary>
        /// One in-market inventory line: an item id and its quantity.
        /// </summary>
        public class InMarketInventoryItem
        {
            public int ItemNid
            {
                get;
                private set;
            }
            public int Quantity
            {
                get;
                private set;
            }
            public InMarketInventoryItem(int itemNid, int quantity)
            {
                ItemNid = itemNid;
                Quantity = quantity;
            }

            /// <summary>
            /// Splits on ';' and parses the first two parts with the current culture, so "15;3"
            /// gives item 15 and quantity 3. Extra parts are ignored; fewer than two parts, or
            /// non-numeric ones, throw.
            /// </summary>
            public static InMarketInventoryItem FromBlob(string blob)
            {
                var parts = blob.Split(new[] {';'});
                return new InMarketInventoryItem(int.Parse(parts[0]), int.Parse(parts[1]));
            }
        };

        /// <summary>
        /// Static, so it is shared by all employees; when non-null, ShrinkEmployees writes it over
        /// all eight passwords of each employee it is given.
        /// </summary>
        public static string FakePassword { get; set; }

        #region Private members

        /// <summary>
        /// Except deliveriesUseTruckInventory, every bool field in this region is set by ParseFlags
        /// from one character of the packed flag string.
        /// </summary>
        private bool whseManagerFlag;
        private bool presellerFlag;
        private bool driverFlag;
        private bool doesFullServiceVending;
        private bool doesVendPresell;
        private bool commonCarrierFlag;
        private bool supervisorFlag;
        private bool merchandiserFlag;
        private bool isDistributorEmployee;
        private bool mayChangePaymentTermsOnOrders;
        private bool mayChangeProductDescriptionsOnOrders;
        private bool requireHandheldServiceFlag;
        private bool requireDeliveryHandlingFlag;
        private bool maySeeCosts;
        private bool deliveryChargePlugin_OverrideCharges;
        private bool mayVoidOrders;
        private bool mayPushOffDeliveries;
        private bool mayClearLineItemDeliveryAndFreightCharges;
        private bool mayEditRetailPricesOnMobileDevices;
        private bool mayAddBarcodes;
        private bool mayEnterProductWriteoffs;
        private bool mayEnterInventory;
        private bool mayProcessPurchasesWaitingForReceive;
        private bool mayProcessProductXfersWaitingForVerification;
        private bool mayProcessProductXfersWaitingForConfirmation;
        private bool mayEnterProductRepacks;
        private bool mayChangeVendTicketPrice;
        private bool mayViewVendRecap;
        private bool mayProcessOrdersWaitingForPicklist;
        private bool mayApplyCredits;
        private bool mayScheduleSpecialDeliveriesOnMobileDevices;
        private bool maySetTaxableOnMobileDevices;
        private bool mayEnterOffInvoicePaymentsOnMobileDevices;
        private bool qualifiedPromos_MayQualify;
        private bool qualifiedPromos_MayDisqualify;
        private bool allowLayerOptimizationOverride;
        private bool mayChangePostedItemTransfers;
        private bool ordersToLoads_MayEditTransferAfterProcessing;
        private bool mayChangePostedPurchases;
        private bool isDynamicRoute;
        private bool bBeerWinePlugin_MayChangeDraftFlagOnTablet;
        private int posProductSetNid;
        private int whseNid;
        /// <summary>
        /// A value of 0 means no truck; CusEvent checks for 0 to decide whether to apply the
        /// truck's product class filter.
        /// </summary>
        private int trkNid;
        private bool deliveriesUseTruckInventory;
        private bool maySellCloseDateProduct;
        private bool mayUpdateLiquorLicense;
        private bool bSamplesPlugin_CanRequest;
        private bool bPOSPlugin_DisallowPOSRequests;
        private bool bPOSPlugin_DisallowPOSPlacements;
        private bool bPOSPlugin_DisallowPOSPickups;
        private bool bPOSPlugin_DisallowPOSRemovals;
        private bool bPOSPlugin_DisallowPOSSurveys;
        private bool bMaySetPromoDateOnOrders;
        private bool bMayScoreUxSurveyResults;

        /// <summary>
        /// Start empty; the record constructor fills them, and ShrinkEmployees may replace them
        /// later through the internal setters.
        /// </summary>
        private string overShortPassword = string.Empty;
        private string truckAdjustPassword = string.Empty;
        private string accessPassword = string.Empty;
        private string orderPricePassword = string.Empty;
        private string orderDiscPassword = string.Empty;
        private string forcePromoPassword = string.Empty;
        private string distributorRecKey = string.Empty;
        private string depositPassword = string.Empty;
        private string billingCodePricePassword = string.Empty;
        /// <summary>
        /// Comma-separated survey ids, read by UxSurveyTargetsEmployee.
        /// </summary>
        private string uxSurveyNids = "";
        /// <summary>
        /// Starts true, and ParseFlags also leaves it true when the flag string is too short to
        /// hold it.
        /// </summary>
        private bool bravivoPlugin_CreateNewTradeReturn = true;

        #endregion

        public Employee()
        {
        }

        public bool MaySellCloseDateProduct { get { return maySellCloseDateProduct; } }
        public bool MayUpdateLiquorLicense { get { return mayUpdateLiquorLicense; } }

        public bool WhseManagerFlag          { get {  return         whseManagerFlag; } }
        public bool PresellerFlag            { get {  return           presellerFlag; } }
        public bool DriverFlag               { get {  return              driverFlag; } }
        public bool DoesFullServiceVending   { get {  return  doesFullServiceVending; } }
        public bool DoesVendPresell          { get {  return         doesVendPresell; } }
        public bool CommonCarrierFlag        { get {  return       commonCarrierFlag; } }
        public bool SupervisorFlag           { get {  return          supervisorFlag; } }
        public bool MerchandiserFlag         { get {  return        merchandiserFlag; } }
        public bool IsDistributorEmployee    { get {  return   isDistributorEmployee; } }

        public bool MayChangePaymentTermsOnOrders            { get {  return           mayChangePaymentTermsOnOrders; } }
        public bool MayChangeProductDescriptionsOnOrders     { get {  return    mayChangeProductDescriptionsOnOrders; } }
        public bool RequireHandheldServiceFlag               { get {  return              requireHandheldServiceFlag; } }
        public bool RequireDeliveryHandlingFlag              { get {  return             requireDeliveryHandlingFlag; } }
        public bool MaySeeCosts                              { get {  return                             maySeeCosts; } }
        public bool DeliveryChargePlugin_OverrideCharges     { get {  return    deliveryChargePlugin_OverrideCharges; } }


        public bool MayClearLineItemDeliveryAndFreightCharges { get { return mayClearLineItemDeliveryAndFreightCharges; } }
        public bool MayVoidOrders                            { get {  return                             mayVoidOrders; } }
        public bool MayPushOffDeliveries                     { get {  return                      mayPushOffDeliveries; } }
        public bool MayEditRetailPricesOnMobileDevices       { get {  return        mayEditRetailPricesOnMobileDevices; } }


        public bool MayAddBarcodes                           { get {  return                            mayAddBarcodes; } }

        /// <summary>
        /// Read from its own record field, not from the flag string.
        /// </summary>
        public bool IsRestrictedToAssignedWarehouse          { get; private set; }
        public bool MayEnterProductWriteoffs                 { get {  return                   mayEnterProductWriteoffs; } }
        public bool MayEnterInventory                        { get {  return                          mayEnterInventory; } }
        public bool MayProcessPurchasesWaitingForReceive     { get {  return      mayProcessPurchasesWaitingForReceive; } }
        public bool MayProcessProductXfersWaitingForVerification    { get { return mayProcessProductXfersWaitingForVerification; } }
        public bool MayProcessProductXfersWaitingForConfirmation    { get { return mayProcessProductXfersWaitingForConfirmation; } }
        public bool MayEnterProductRepacks                   { get {  return                   mayEnterProductRepacks; } }
        public bool MayChangeVendTicketPrice                 { get {  return                 mayChangeVendTicketPrice; } }
        public bool MayViewVendRecap                         { get {  return                         mayViewVendRecap; } }
        public bool MayProcessOrdersWaitingForPicklist       { get {  return       mayProcessOrdersWaitingForPicklist; } }
        public bool MayApplyCredits                          { get {  return                          mayApplyCredits; } }

        public bool MayScheduleSpecialDeliveriesOnMobileDevices { get {  return         mayScheduleSpecialDeliveriesOnMobileDevices; } }
        public bool MaySetTaxableOnMobileDevices             { get {  return              maySetTaxableOnMobileDevices; } }
        public bool MayEnterOffInvoicePaymentsOnMobileDevices{ get {  return      mayEnterOffInvoicePaymentsOnMobileDevices; } }
        public bool QualifiedPromos_MayQualify               { get {  return            qualifiedPromos_MayQualify; } }
        public bool QualifiedPromos_MayDisqualify            { get {  return         qualifiedPromos_MayDisqualify; } }

        public bool MayChangePostedItemTransfers             { get {  return              mayChangePostedItemTransfers; } }
        public bool OrdersToLoads_MayEditTransferAfterProcessing { get { return ordersToLoads_MayEditTransferAfterProcessing; } }
        public bool MayChangePostedPurchases                 { get {  return                  mayChangePostedPurchases; } }
        public bool AllowLayerOptimizationOverride           { get {  return            allowLayerOptimizationOverride; } }         
        public bool SamplesPlugin_CanRequest                 { get { return               bSamplesPlugin_CanRequest; } }
        public bool POSPlugin_DisallowPOSRequests            { get { return          bPOSPlugin_DisallowPOSRequests; } }
        public bool POSPlugin_DisallowPOSPlacements          { get { return        bPOSPlugin_DisallowPOSPlacements; } }
        public bool POSPlugin_DisallowPOSPickups             { get { return           bPOSPlugin_DisallowPOSPickups; } }
        public bool POSPlugin_DisallowPOSRemovals            { get { return          bPOSPlugin_DisallowPOSRemovals; } }
        public bool POSPlugin_DisallowPOSSurveys             { get { return          bPOSPlugin_DisallowPOSSurveys; } }
        public bool IsDynamicRoute                           { get { return                           isDynamicRoute; } }
        public bool BeerWinePlugin_MayChangeDraftFlagOnTablet { get { return bBeerWinePlugin_MayChangeDraftFlagOnTablet; } }
        public bool MaySetPromoDateOnOrders { get { return bMaySetPromoDateOnOrders; } }
        public bool MayScoreUxSurveyResults { get { return bMayScoreUxSurveyResults; } }

        /// <summary>
        /// The internal setters let ShrinkEmployees swap in shared or replacement strings after
        /// parsing.
        /// </summary>
        public string OverShortPassword
        { get { return overShortPassword; } internal set { overShortPassword = value; } }
        public string TruckAdjustPassword
        { get { return truckAdjustPassword; } internal set { truckAdjustPassword = value; } }
        public string AccessPassword
        { get { return accessPassword; } internal set { accessPassword = value; } }
        public string OrderPricePassword
        { get { return orderPricePassword; } internal set { orderPricePassword = value; } }
        public string OrderDiscPassword
        { get { return orderDiscPassword; } internal set { orderDiscPassword = value; } }
        public string ForcePromoPassword
        { get { return forcePromoPassword; } internal set { forcePromoPassword = value; } }
        public string DepositPassword
        { get { return depositPassword; } internal set { depositPassword = value; } }
        public string BillingCodePricePassword
        { get { return billingCodePricePassword; } internal set { billingCodePricePassword = value; } }

        public int WhseNid { get { return whseNid; } }
        public int TrkNid { get { return trkNid; } }
        public string DistributorRecKey { get { return distributorRecKey; } }
        public bool DeliveriesUseTruckInventory { get { return deliveriesUseTruckInventory; } }
        public int PosProductSetNid { get { return posProductSetNid; } }
        public string UxSurveyNids { get { return uxSurveyNids; } }

        /// <summary>
        /// Returns false for a null or empty list. Otherwise it splits on commas and compares each
        /// piece exactly with the id formatted in the invariant culture. So "5,7" matches 7, but a
        /// piece with spaces, such as " 7", does not.
        /// </summary>
        public bool UxSurveyTargetsEmployee(int uxSurveyNid)
        {
            if (uxSurveyNids == null || uxSurveyNids == "")
            {
                return false;
            }
            string[] ids = uxSurveyNids.Split(new char[] { ',' });
            if (ids == null || ids.Length == 0)
            {
                return false;
            }
            foreach (string id in ids)
            {
                if (id == uxSurveyNid.ToString(CultureInfo.InvariantCulture))
                {
                    return true;
                }
            }
            return false;
        }

        public string PhoneNumber { get; set; }
        public string WorkPhoneNumber { get; set; }

        /// <summary>
        /// Cast straight from the record's int in the constructor, so any int is kept, named in the
        /// enum or not.
        /// </summary>
        public sollevik.eInMarketPermissionTypes InMarketPermission { get; set; }

        public bool IsKegRoute { get; set; }

        /// <summary>
        /// Checks the flags in priority order. A warehouse manager is always "Whse mgr", even if
        /// also a driver. Preseller plus driver gives "Combo", and then either one alone gives its
        /// own label. No other flag affects the result.
        /// </summary>
        public string Role
        {
            get
            {
                if (whseManagerFlag)
                {
                    return "Whse mgr";
                }
                if (presellerFlag && driverFlag)
                {
                    return "Combo";
                }
                if (presellerFlag)
                {
                    return "Seller";
                }
                if (driverFlag)
                {
                    return "Driver";
                }
                return "Unknown";
            }
        }

        /// <summary>
        /// Never read from the record; each starts false on a new Employee and changes only through
        /// these setters.
        /// </summary>
        public bool AlreadyEnteredNonReturnablesPresellOverridePassword { get; set; }
        public bool AlreadyEnteredAccessPassword { get; set; }
        public bool AlreadyEnteredPricePassword { get; set; }
        public bool AlreadyEnteredDiscPassword { get; set; }
        public bool AlreadyEnteredDepositPassword { get; set; }
        public bool AlreadyEnteredBillingCodePricePassword { get; set; }
        public bool AlreadyEnteredTruckAdjustmentsPassword { get; set; }
        public bool AlreadyEnteredOverShortPassword { get; set; }
        public bool AlreadyEnteredForcePromoPassword { get; set; }
        public bool AlreadyCompletedVendRecap { get; set; }
        /// <summary>
        /// Set by ParseFlags from the flag string, like the private flag fields.
        /// </summary>
        public bool MayViewFuturePromotions { get; private set; }
        public bool MayChangePricesOnOrders { get; private set; }
        public bool MayChangeDiscountsOnOrders { get; private set; }
        public bool MayChangeDepositsOnOrders { get; private set; }
        public bool MayPayUnpaidOrdersOnHandheld { get; private set; }
        public bool MayOverrideDefaultStripType { get; private set; }
        public bool ServiceTechFlag { get; private set; }

        /// <summary>
        /// Parsed from a comma-separated list of "nid;qty" pairs, so "10;2,11;5" gives two items;
        /// an empty field gives an empty array.
        /// </summary>
        public InMarketInventoryItem[] InMarketInventory { get; private set; }

        public bool MayEnterServiceTicketsOnSolroRio { get; private set; }
        public bool MayEditCustomerContactsOnMobileDevices { get; private set; }
        public bool BravivoPlugin_CreateNewTradeReturn
        {
            get { return bravivoPlugin_CreateNewTradeReturn; }
        }
        public string Email { get; private set; }

        // Read by the login list (MobileDownload.GetEmployeesWhoCanLogin).
        public bool IsInactive { get; private set; }
        /// <summary>
        /// From here to LoginInformation, each value comes from its own record field, read after
        /// IsInactive in the order listed.
        /// </summary>
        public bool IsCallCenter { get; private set; }
        public bool IsCrossDockDriverToday { get; private set; }
        /// <summary>
        /// Cast from the record's int without checking its range, so values other than 0 and 1 are
        /// kept as unnamed enum values.
        /// </summary>
        public EmployeeLevel Level { get; private set; }
        public bool IsHomeWhseToday { get; private set; }
        public EmployeeLoginInformation LoginInformation { get; private set; }

        /// <summary>
        /// The warehouses (RecNids) the employee may log in at, downloaded as a comma-separated list;
        /// an empty field gives none.
        /// </summary>
        public class EmployeeLoginInformation
        {
            public int[] Warehouses { get; private set; }

            /// <summary>
            /// Each comma-separated piece is parsed with the invariant culture, so "3,7" gives [3,
            /// 7]. A blank piece, for example from a trailing comma, makes int.Parse throw.
            /// </summary>
            public EmployeeLoginInformation(string whseNids)
            {
                Warehouses = string.IsNullOrEmpty(whseNids) ? new int[0] : whseNids.Split(',').Select(x => int.Parse(x, CultureInfo.InvariantCulture)).ToArray();
            }
        }

        /// <summary>
        /// Each Fetch call takes the next field in the record, so the order of these statements is
        /// the record layout. Moving, adding or dropping one shifts every later field.
        /// </summary>
        internal Employee(FieldScanner rr)
            : base(rr)
        {
            // The first field after the base fields is the packed flag string.
            ParseFlags(rr.FetchField());
            overShortPassword = rr.FetchField();
            truckAdjustPassword = rr.FetchField();
            accessPassword = rr.FetchField();
            orderPricePassword = rr.FetchField();
            orderDiscPassword = rr.FetchField();
            whseNid = rr.FetchInt();
            trkNid = rr.FetchInt();
            distributorRecKey = rr.FetchField();
            // Any nonzero int counts as true.
            deliveriesUseTruckInventory = rr.FetchInt() != 0;
            depositPassword = rr.FetchField();
            billingCodePricePassword = rr.FetchField();
            forcePromoPassword = rr.FetchField();
            posProductSetNid = rr.FetchInt();
            uxSurveyNids = rr.FetchField();
            WorkPhoneNumber = rr.FetchField();
            InMarketPermission = (sollevik.eInMarketPermissionTypes) rr.FetchInt();
            // ToArray runs the lazy parser at once, so a malformed blob throws here, during
            // construction, rather than later.
            InMarketInventory = ParseInMarketBlob(rr.FetchField()).ToArray();
            IsKegRoute = rr.FetchBool();
            IsRestrictedToAssignedWarehouse = rr.FetchBool();
            Email = rr.FetchField();
            PhoneNumber = rr.FetchField();
            IsInactive = rr.FetchBool();
            IsCallCenter = rr.FetchBool();
            IsCrossDockDriverToday = rr.FetchBool();
            Level = (EmployeeLevel)rr.FetchInt();
            IsHomeWhseToday = rr.FetchBool();
            // The last field read; an empty field gives an empty Warehouses array.
            LoginInformation = new EmployeeLoginInformation(rr.FetchField());
        }

        /// <summary>
        /// A lazy iterator: nothing is split or parsed until the result is enumerated, and an empty
        /// or null field yields no items.
        /// </summary>
        private IEnumerable<InMarketInventoryItem> ParseInMarketBlob(string field)
        {
            if (string.IsNullOrEmpty(field))
            {
                yield break;
            }
            foreach (string t in field.Split(','))
            {
                yield return InMarketInventoryItem.FromBlob(t);
            }
        }

        /// <summary>
        /// Each flag is one character at a fixed position; only '1' is true, and any other
        /// character, including '0' or a space, is false. The assignments run in wire order, so
        /// reordering or inserting a line shifts every later flag.
        /// </summary>
        private void ParseFlags(string flags)
        {
            // Padding with spaces lets positions 0 through 49 be read without a length check, with
            // missing ones reading as false. Positions 0 through 42 are read unguarded, so they
            // rely on this padding.
            flags = flags.PadRight(50);
            int n = 0;
            presellerFlag = (flags[n++] == '1');
            driverFlag = (flags[n++] == '1');
            commonCarrierFlag = (flags[n++] == '1');
            isDistributorEmployee = (flags[n++] == '1');
            mayChangePaymentTermsOnOrders = flags[n++] == '1';
            mayChangeProductDescriptionsOnOrders = flags[n++] == '1';
            requireHandheldServiceFlag = flags[n++] == '1';
            maySeeCosts = flags[n++] == '1';
            deliveryChargePlugin_OverrideCharges = flags[n++] == '1';
            mayVoidOrders = flags[n++] == '1';
            mayUpdateLiquorLicense = flags[n++] == '1';
            mayClearLineItemDeliveryAndFreightCharges = flags[n++] == '1';
            mayEditRetailPricesOnMobileDevices = flags[n++] == '1';
            whseManagerFlag = (flags[n++] == '1');
            mayAddBarcodes = flags[n++] == '1';
            mayEnterProductWriteoffs = flags[n++] == '1';
            mayEnterInventory = flags[n++] == '1';
            mayProcessPurchasesWaitingForReceive = flags[n++] == '1';
            mayProcessProductXfersWaitingForVerification = flags[n++] == '1';
            mayProcessProductXfersWaitingForConfirmation = flags[n++] == '1';
            mayProcessOrdersWaitingForPicklist = flags[n++] == '1';
            mayApplyCredits = flags[n++] == '1';
            mayScheduleSpecialDeliveriesOnMobileDevices = flags[n++] == '1';
            qualifiedPromos_MayQualify = flags[n++] == '1';
            qualifiedPromos_MayDisqualify = flags[n++] == '1';
            mayChangePostedItemTransfers = flags[n++] == '1';
            ordersToLoads_MayEditTransferAfterProcessing = flags[n++] == '1';
            mayChangePostedPurchases = flags[n++] == '1';
            bSamplesPlugin_CanRequest = flags[n++] == '1';
            bPOSPlugin_DisallowPOSRequests = flags[n++] == '1';
            bPOSPlugin_DisallowPOSPlacements = flags[n++] == '1';
            bPOSPlugin_DisallowPOSPickups = flags[n++] == '1';
            bPOSPlugin_DisallowPOSRemovals = flags[n++] == '1';
            bPOSPlugin_DisallowPOSSurveys = flags[n++] == '1';
            bMaySetPromoDateOnOrders = flags[n++] == '1';
            mayPushOffDeliveries = flags[n++] == '1';
            bMayScoreUxSurveyResults = flags[n++] == '1';
            mayEnterProductRepacks = flags[n++] == '1';
            maySetTaxableOnMobileDevices = flags[n++] == '1';
            supervisorFlag = flags[n++] == '1';
            mayEnterOffInvoicePaymentsOnMobileDevices = flags[n++] == '1';
            requireDeliveryHandlingFlag = flags[n++] == '1';
            MayViewFuturePromotions = flags[n++] == '1';
            // From position 43 on, each read is guarded by the length. n advances only when a
            // character is actually read, and past the end a flag takes its default: false here.
            mayChangeVendTicketPrice = n < flags.Length && flags[n++] == '1';
            doesFullServiceVending = n < flags.Length && flags[n++] == '1';
            isDynamicRoute = n < flags.Length && flags[n++] == '1';
            doesVendPresell = n < flags.Length && flags[n++] == '1';
            MayChangePricesOnOrders = n < flags.Length && flags[n++] == '1';
            MayChangeDiscountsOnOrders = n < flags.Length && flags[n++] == '1';
            MayChangeDepositsOnOrders = n < flags.Length && flags[n++] == '1';
            bBeerWinePlugin_MayChangeDraftFlagOnTablet = n < flags.Length && flags[n++] == '1';
            mayViewVendRecap = n < flags.Length && flags[n++] == '1';
            MayPayUnpaidOrdersOnHandheld = n < flags.Length && flags[n++] == '1';
            MayOverrideDefaultStripType = n < flags.Length && flags[n++] == '1';
            maySellCloseDateProduct = n < flags.Length && flags[n++] == '1';
            allowLayerOptimizationOverride = n < flags.Length && flags[n++] == '1';
            ServiceTechFlag = n < flags.Length && flags[n++] == '1';
            MayEnterServiceTicketsOnSolroRio = n < flags.Length && flags[n++] == '1';
            // Defaults to true when the string has no character at position 58. For example, a
            // 50-character string leaves this true and merchandiserFlag false.
            MayEditCustomerContactsOnMobileDevices = n >= flags.Length || flags[n++] == '1';
            merchandiserFlag = n < flags.Length && flags[n++] == '1';
            // Likewise defaults to true when position 60 is missing, matching the field's
            // initializer.
            bravivoPlugin_CreateNewTradeReturn = n >= flags.Length || flags[n++] == '1';
        }

        /// <summary>
        /// With FakePassword set, all eight passwords of each employee are overwritten with it.
        /// Otherwise each password keeps its text, but equal strings across employees are replaced
        /// by one shared instance through InternString.
        /// </summary>
        public static void ShrinkEmployees(IEnumerable<Employee> AllEmployees)
        {
            // The dictionary lives for one call, so sharing spans only the employees passed
            // together.
            var strings = new Dictionary<string, string>();

            if (FakePassword != null)
            {
                var p = FakePassword;
                foreach (var e in AllEmployees)
                {
                    e.OverShortPassword = p;
                    e.TruckAdjustPassword = p;
                    e.AccessPassword = p;
                    e.OrderPricePassword = p;
                    e.OrderDiscPassword = p;
                    e.ForcePromoPassword = p;
                    e.DepositPassword = p;
                    e.BillingCodePricePassword = p;
                }
            }
            else
            {
                foreach (var e in AllEmployees)
                {
                    e.OverShortPassword = InternString(strings, e.OverShortPassword);
                    e.TruckAdjustPassword = InternString(strings, e.TruckAdjustPassword);
                    e.AccessPassword = InternString(strings, e.AccessPassword);
                    e.OrderPricePassword = InternString(strings, e.OrderPricePassword);
                    e.OrderDiscPassword = InternString(strings, e.OrderDiscPassword);
                    e.ForcePromoPassword = InternString(strings, e.ForcePromoPassword);
                    e.DepositPassword = InternString(strings, e.DepositPassword);
                    e.BillingCodePricePassword = InternString(strings, e.BillingCodePricePassword);
                }
            }
        }

        /// <summary>
        /// Returns the first instance stored for an equal string, or stores and returns s if none
        /// matches. For two employees with "abc" held as separate objects, the second gets the
        /// first one's object. Null and empty values pass through and are never stored.
        /// </summary>
        private static string InternString(Dictionary<string, string> strings, string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return s;
            }
            string t;
            if (strings.TryGetValue(s, out t))
            {
                return t;
            }
            strings[s] = s;
            return s;
        }
    } // Employee

    /// <summary>
    /// The employee's access level, downloaded as an int; Noaccess keeps the employee off the login
    /// list.
    /// </summary>
    public enum EmployeeLevel
    {
        Normal = 0,
        Noaccess = 1,
    }
} //mobdb
