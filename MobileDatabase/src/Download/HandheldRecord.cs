/*
 * Turns one downloaded handheld configuration record into settings for the handheld, read from a
 * FieldScanner strictly in field order. The constructor first lets PlusOptionRecord consume its
 * leading fields. It then hands the first field of its own to ParseFlags, which decodes a
 * positional string of '0'/'1' characters into dozens of booleans and two step flags. Later fields
 * are read one by one, with helpers for ticket-number ranges, comma-separated id lists and version
 * strings. Some values are derived rather than read: employee ids fall back to one another, zero
 * order-type ids become null, and a few switches depend on the database number. Most settings are
 * getter-only once construction ends; a few properties keep setters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using sollevik;

namespace MobileDatabase.Download
{
    /// <summary>
    /// Every field is read in sequence from the same scanner, so the base constructor must run
    /// first and each read here must match the position the download writes.
    /// </summary>
    public class HandheldRecord : PlusOptionRecord
    {
        private bool activeFlag;
        private bool isWarehouse;
        private bool isDelivery;
        private bool requiresDepositsSupport;
        private bool printTaxBreakdownOnHandheldInvoices;
        private bool printMergeAutoLinesOnHandheldInvoices;
        private bool requireDateCodesWhenCountingWarehouse;
        private bool printARBalanceOnHandheldInvoices;
        private bool printDeliveryDiscrepanciesOnHandheldInvoices;
        private bool requiresScheduleSupport;
        private bool requiresRouteBookSupport;
        private bool requiresBeerWinePluginSupport;
        private bool useQtyOrderedForPricingAndPromos;
        private bool autoSetDriverBasedOnDate;
        private bool requiresAllocationSupport;
        private bool useCombinedOrderEntryForm;
        private bool downloadGoalsAtFullsync;
        private bool useItemDeliverySequence;
        private bool mtdytd_IsCaseEquiv;
        private bool supportBackorderedPurchases;
        /// <summary>
        /// Holds only 0 or 1: ParseFlags maps '0' to 0 and any other character to 1.
        /// </summary>
        private int nextTransferStepFlag;
        /// <summary>
        /// Holds 0, 1 or 2; a flag character other than '0', '1' or '2' leaves it at 0.
        /// </summary>
        private int nextPurchaseStepFlag;
        private bool enforceRestoreCode;
        private bool mobilePresellersCanSchedulePickups;
        private bool requiresPOSSupport;
        private bool requiresAdAlertSupport;
        private bool requireDriverSignature;
        private bool hH_COD_PaymentRequired;
        private bool includeCommonCarrierShipments;
        private bool enableStoreLevelDatecodeRecording;
        private int presellProductSetNid;
        private bool printLocationOnStripTruck;
        private string dEXCommID;
        private string whseDuns;
        private string locationNum;
        private int sigKey;
        private bool useSellDaysForDeliveries;
        private bool wineBottleReatilUPC;
        private bool isAllied;
        private bool noRedBullSalesToOffPremiseAccounts;
        private bool driversSeeDeliveriesOnly;
        private bool requireDeliveryVoidCode;
        private bool requireTruckAndTrailerNumber;
        private bool hhPicklistsGroupByPackage;
        private bool promoRebatesSupercedeSupplierRebates;
        private bool purchasesAreProducedInHouse;
        private bool requireTapSurveyForOnPremiseBeerCustomers;
        private bool useRestockReturnReason;
        /// <summary>
        /// Decoded inverted: it is true only when its flag character is '0', unlike the flags
        /// around it.
        /// </summary>
        private bool supplierCostIsNotWholesalerPrice;
        private bool c2cTracksDistributionByDateOnly;
        private bool enablePOA;
        /// <summary>
        /// These three are not read from the flag string. The constructor derives two from the
        /// database number and sets the third to true outright.
        /// </summary>
        private bool bPrintBTLColumnOnInvoice;
        private bool bShelfLabelPrintingEnabled;
        private bool bPrintDoNotPayOnReviewInvoices;
        private bool handheldLeftOnTruckDefault;
        private bool uploadAfterDelivery;
        private bool requireDateCodesForReturns;
        private bool requireDateCodesForReturns_DriverValidationRequired;
        private bool requireCheckInReturnValidation;
        private int handheldEmpNid;
        private int routeWhseNid;
        private int nbrPriceDecimals;
        private int trkNid;
        private int fromYear;
        private int thruYear;
        /// <summary>
        /// The header and advertisement lines start empty, so a record built with the parameterless
        /// constructor gives empty strings instead of null.
        /// </summary>
        private string handheldInvoiceHeaderLine1 = "";
        private string handheldInvoiceHeaderLine2 = "";
        private string handheldInvoiceHeaderLine3 = "";
        private string handheldInvoiceHeaderLine4 = "";
        private string handheldInvoiceHeaderLine5 = "";
        private string handheldInvoiceHeaderLine6 = "";
        private string handheldInvoiceHeaderLine7 = "";
        private string handheldInvoiceHeaderLine8 = "";
        private string handheldInvoiceHeaderLine9 = "";
        private string handheldInvoiceHeaderLine10 = "";
        private string advertisementLine1 = "";
        private string advertisementLine2 = "";
        private string advertisementLine3 = "";
        private string advertisementLine4 = "";
        private string advertisementLine5 = "";
        private string advertisementLine6 = "";
        private string advertisementLine7 = "";
        private string advertisementLine8 = "";
        private string advertisementLine9 = "";
        private string advertisementLine10 = "";
        private string driverPreorder = "";
        private int maxTransactionDaysOut;
        private int defaultOffDayDeliveryDriverNid;
        private int invoiceLogoNid;
        private int nonReturnablesProductSetNid;
        private string nonReturnablesOverridePassword = "";
        /// <summary>
        /// The constructor and the Is... properties at the end compare this value to switch
        /// behaviour for particular databases.
        /// </summary>
        private string rutherfordDatabaseNumber = "";
        private int nonReturnablesPresellProductSetNid;
        private string nonReturnablesPresellOverridePassword = "";
        /// <summary>
        /// Filled by ParseAvailableTicketNumbers with at most 400 numbers per array; they stay null
        /// until a record has been parsed.
        /// </summary>
        private int[] availableOrderNumbers;
        private int[] availableItemTransferNumbers;
        private int posRemovalsOrderTypeNid;
        private int liquorLicenseWarningDays;
        private int liquorLicenseExpirationGracePeriod;
        private bool strictLiquorLicenseEnforcement;
        private int storeLevelDatecodeThresholdInDays;
        private bool handheldShowDollarsForInvoiceReview;
        private int vendProductSetNid;
        private bool handheldEnforceBeginOfDayTruckInsp;
        private bool handheldEnforceEndOfDayTruckInsp;
        /// <summary>
        /// Parsed from a comma-separated field; it is an empty set when that field is blank.
        /// </summary>
        private sollevik.HashSet<int> reportsToEmpNids;
        private bool useExtendedReturnReasonDialog;
        private bool extendedReturnReasonChooseLowestPrice;
        private int extendedReturnReasonCutoffDays;

        /// <summary>
        /// Leaves every setting at its default: false, zero, empty header lines, and null arrays
        /// and sets.
        /// </summary>
        public HandheldRecord()
        {
        }

        public bool DownloadAllDataForOffScheduleCustomers { get; private set; }
        public System.Version EoNetServiceVersion { get; private set; }
        public System.Version DatabaseVersion { get; private set; }
        public System.Version AppVersion { get; private set; }
        public bool UseRestockReturnReason { get { return this.useRestockReturnReason; } }
        public bool SupplierCostIsNotWholesalerPrice { get { return this.supplierCostIsNotWholesalerPrice; } }
        public bool IsQtyVendedBasedOnFills { get; private set; }
        public bool C2CTracksDistributionByDateOnly { get { return this.c2cTracksDistributionByDateOnly; } }
        internal bool MultiCompanyByWarehouse { get; private set; }
        public bool EnablePOA { get { return this.enablePOA; } }
        public bool PrintBTLColumnOnInvoice { get { return this.bPrintBTLColumnOnInvoice; } }
        public bool ShelfLabelPrintingEnabled { get { return this.bShelfLabelPrintingEnabled; } }
        public bool PrintDoNotPayOnReviewInvoices { get { return this.bPrintDoNotPayOnReviewInvoices; } }
        public bool UseSellDaysForDeliveries { get { return this.useSellDaysForDeliveries; } }
        public bool WineBottleRetailUPC { get { return this.wineBottleReatilUPC; } }
        public bool NoRedBullSalesToOffPremiseAccounts { get { return this.noRedBullSalesToOffPremiseAccounts; } }
        public bool DriversSeeDeliveriesOnly { get { return this.driversSeeDeliveriesOnly; } }
        public bool HandheldLeftOnTruckDefault { get { return this.handheldLeftOnTruckDefault; } }
        internal bool UploadAfterDelivery { get { return this.uploadAfterDelivery; } }
        public bool RequireDateCodesForReturns { get { return this.requireDateCodesForReturns; } }
        public bool RequireDateCodesForReturns_DriverValidationRequired { get { return this.requireDateCodesForReturns_DriverValidationRequired; } }
        public bool RequireCheckInReturnValidation { get { return this.requireCheckInReturnValidation; } }
        public int NonReturnablesProductSetNid { get { return this.nonReturnablesProductSetNid; } }
        public string NonReturnablesOverridePassword { get { return this.nonReturnablesOverridePassword; } }
        public int NonReturnablesPresellProductSetNid { get { return this.nonReturnablesPresellProductSetNid; } }
        public string NonReturnablesPresellOverridePassword { get { return this.nonReturnablesPresellOverridePassword; } }
        public string RutherfordDatabaseNumber { get { return this.rutherfordDatabaseNumber; } }
        /// <summary>
        /// Assigned near the end of the constructor. It uses the timezone-aware field when present
        /// and otherwise the earlier plain date-time field; both are converted to local time.
        /// </summary>
        public int SyncSessionNid { get; private set; }
        public DateTime SyncTimestamp { get; private set; }
        /// <summary>
        /// Keeps only the date, so a sync at 14:30 gives midnight at the start of that same day.
        /// </summary>
        public DateTime SessionStartTime { get { return this.SyncTimestamp.Date; } }
        public bool ActiveFlag { get { return this.activeFlag; } }
        public bool IsWarehouse { get { return this.isWarehouse; } }
        public bool IsDelivery { get { return this.isDelivery; } }
        public bool RequiresDepositsSupport { get { return this.requiresDepositsSupport; } }
        public bool PrintTaxBreakdownOnHandheldInvoices { get { return this.printTaxBreakdownOnHandheldInvoices; } }
        public bool PrintMergeAutoLinesOnHandheldInvoices { get { return this.printMergeAutoLinesOnHandheldInvoices; } }
        public bool RequireDateCodesWhenCountingWarehouse { get { return this.requireDateCodesWhenCountingWarehouse; } }
        public bool PrintARBalanceOnHandheldInvoices { get { return this.printARBalanceOnHandheldInvoices; } }
        public bool PrintDeliveryDiscrepanciesOnHandheldInvoices { get { return this.printDeliveryDiscrepanciesOnHandheldInvoices; } }
        public bool RequiresScheduleSupport { get { return this.requiresScheduleSupport; } }
        public bool RequiresRouteBookSupport { get { return this.requiresRouteBookSupport; } }
        public bool RequiresBeerWinePluginSupport { get { return this.requiresBeerWinePluginSupport; } }
        public bool UseQtyOrderedForPricingAndPromos { get { return this.useQtyOrderedForPricingAndPromos; } }
        public bool AutoSetDriverBasedOnDate { get { return this.autoSetDriverBasedOnDate; } }
        public bool RequiresAllocationSupport { get { return this.requiresAllocationSupport; } }
        public bool UseCombinedOrderEntryForm { get { return this.useCombinedOrderEntryForm; } }
        public bool UseItemDeliverySequence { get { return this.useItemDeliverySequence; } }
        public bool DownloadGoalsAtFullsync { get { return this.downloadGoalsAtFullsync; } }
        public bool MTDYTD_IsCaseEquiv { get { return this.mtdytd_IsCaseEquiv; } }
        public bool SupportBackorderedPurchases { get { return this.supportBackorderedPurchases; } }
        public int NextTransferStepFlag { get { return this.nextTransferStepFlag; } }
        public int NextPurchaseStepFlag { get { return this.nextPurchaseStepFlag; } }
        public bool EnforceRestoreCode { get { return this.enforceRestoreCode; } }
        public bool MobilePresellersCanSchedulePickups { get { return this.mobilePresellersCanSchedulePickups; } }
        public bool RequireDriverSignature { get { return this.requireDriverSignature; } }
        public bool HH_COD_PaymentRequired { get { return this.hH_COD_PaymentRequired; } }
        public bool RequiresPOSSupport { get { return this.requiresPOSSupport; } }
        public bool RequiresAdAlertSupport { get { return this.requiresAdAlertSupport; } }
        public bool IncludeCommonCarrierShipments { get { return this.includeCommonCarrierShipments; } }
        public bool EnableStoreLevelDatecodeRecording { get { return this.enableStoreLevelDatecodeRecording; } }
        public bool PrintLocationOnStripTruck { get { return this.printLocationOnStripTruck; } }
        public bool RequireTruckAndTrailerNumber { get { return this.requireTruckAndTrailerNumber; } }
        public bool HHPicklistsGroupByPackage { get { return this.hhPicklistsGroupByPackage; } }
        public bool PromoRebatesSupercedeSupplierRebates { get { return this.promoRebatesSupercedeSupplierRebates; } }
        public bool PurchasesAreProducedInHouse { get { return this.purchasesAreProducedInHouse; } }
        public bool RequireTapSurveyForOnPremiseBeerCustomers { get { return this.requireTapSurveyForOnPremiseBeerCustomers; } }
        public int HandheldEmpNid { get { return this.handheldEmpNid; } }
        public int RouteWhseNid { get { return this.routeWhseNid; } }
        public int NbrPriceDecimals { get { return this.nbrPriceDecimals; } }
        public int TrkNid { get { return this.trkNid; } }
        public int FromYear { get { return this.fromYear; } }
        public int ThruYear { get { return this.thruYear; } }
        public string HandheldInvoiceHeaderLine1 { get { return this.handheldInvoiceHeaderLine1; } }
        public string HandheldInvoiceHeaderLine2 { get { return this.handheldInvoiceHeaderLine2; } }
        public string HandheldInvoiceHeaderLine3 { get { return this.handheldInvoiceHeaderLine3; } }
        public string HandheldInvoiceHeaderLine4 { get { return this.handheldInvoiceHeaderLine4; } }
        public string HandheldInvoiceHeaderLine5 { get { return this.handheldInvoiceHeaderLine5; } }
        public string HandheldInvoiceHeaderLine6 { get { return this.handheldInvoiceHeaderLine6; } }
        public string HandheldInvoiceHeaderLine7 { get { return this.handheldInvoiceHeaderLine7; } }
        public string HandheldInvoiceHeaderLine8 { get { return this.handheldInvoiceHeaderLine8; } }
        public string HandheldInvoiceHeaderLine9 { get { return this.handheldInvoiceHeaderLine9; } }
        public string HandheldInvoiceHeaderLine10 { get { return this.handheldInvoiceHeaderLine10; } }
        public string AdvertisementLine1 { get { return this.advertisementLine1; } }
        public string AdvertisementLine2 { get { return this.advertisementLine2; } }
        public string AdvertisementLine3 { get { return this.advertisementLine3; } }
        public string AdvertisementLine4 { get { return this.advertisementLine4; } }
        public string AdvertisementLine5 { get { return this.advertisementLine5; } }
        public string AdvertisementLine6 { get { return this.advertisementLine6; } }
        public string AdvertisementLine7 { get { return this.advertisementLine7; } }
        public string AdvertisementLine8 { get { return this.advertisementLine8; } }
        public string AdvertisementLine9 { get { return this.advertisementLine9; } }
        public string AdvertisementLine10 { get { return this.advertisementLine10; } }
        internal string DriverPreorder { get { return this.driverPreorder; } }
        public int MaxTransactionDaysOut { get { return this.maxTransactionDaysOut; } }
        public int DefaultOffDayDeliveryDriverNid { get { return this.defaultOffDayDeliveryDriverNid; } }
        public int[] AvailableOrderNumbers { get { return this.availableOrderNumbers; } }
        public int[] AvailableItemTransferNumbers { get { return this.availableItemTransferNumbers; } }
        public int InvoiceLogoNid { get { return this.invoiceLogoNid; } }
        public int POSRemovalsOrderTypeNid { get { return this.posRemovalsOrderTypeNid; } }
        public int LiquorLicenseWarningDays { get { return this.liquorLicenseWarningDays; } }
        public int LiquorLicenseExpirationGracePeriod { get { return this.liquorLicenseExpirationGracePeriod; } }
        public bool StrictLiquorLicenseEnforcement { get { return this.strictLiquorLicenseEnforcement; } }
        public int StoreLevelDatecodeThresholdInDays { get { return this.storeLevelDatecodeThresholdInDays; } }
        public bool HandheldShowDollarsForInvoiceReview { get { return this.handheldShowDollarsForInvoiceReview; } }
        public int VendProductSetNid { get { return this.vendProductSetNid; } }
        public int PresellProductSetNid { get { return this.presellProductSetNid; } }
        public bool HandheldEnforceBeginOfDayTruckInsp { get { return this.handheldEnforceBeginOfDayTruckInsp; } }
        public bool HandheldEnforceEndOfDayTruckInsp { get { return this.handheldEnforceEndOfDayTruckInsp; } }
        public string DEXCommID { get { return this.dEXCommID; } }
        public string WhseDUNS { get { return this.whseDuns; } }
        public string LocationNum { get { return this.locationNum; } }
        public int SigKey { get { return this.sigKey; } }
        public bool IsAllied { get { return this.isAllied; } }
        public sollevik.HashSet<int> ReportsToEmpNids { get { return this.reportsToEmpNids; } }
        public bool RequireDeliveryVoidCode { get { return this.requireDeliveryVoidCode; } }
        public bool UseExtendedReturnReasonDialog { get { return this.useExtendedReturnReasonDialog; } }
        public bool ExtendedReturnReasonChooseLowestPrice { get { return this.extendedReturnReasonChooseLowestPrice; } }
        public int ExtendedReturnReasonCutoffDays { get { return this.extendedReturnReasonCutoffDays; } }

        public int NumberOfSalesHistoryDays { get; private set; }

        /// <summary>
        /// Unlike most settings, these three have public setters, so code outside the constructor
        /// may replace the downloaded value.
        /// </summary>
        public int OTLDeliveryAdjustmentNid { get; set; }

        public int SofteonDeliveryAdjustmentReasonNid { get; set; }

        /// <summary>
        /// Set from flag position 55 by ParseFlags, but it stays writable afterwards.
        /// </summary>
        public bool ConsiderOffTruckInDeliverySchedule { get; set; }

        public int WebOrderTypeNid { get; private set; }

        public bool NeverUseHistoricalPriceForReturns { get; private set; }

        public bool PreserveQuotedDiscountsAfterPartitioning { get; private set; }

        public bool VendDriversNotScheduledForVendingMayEnterVendTickets { get; private set; }

        public bool IsAutoBumpPluginInstalled { get; private set; }

        public bool IsCaliforniaTaxPluginInstalled { get; private set; }

        public bool IsTruckInspectionPluginInstalled { get; private set; }

        public bool IsUxPluginInstalled { get; private set; }

        public bool IsObjectivesPluginInstalled { get; private set; }

        public bool IsTaxSchedulePluginInstalled { get; private set; }

        public bool IsBravivoPluginInstalled { get; private set; }

        public bool IsActionItemsPluginInstalled { get; private set; }

        public bool IsCokePluginInstalled { get; private set; }

        public bool IsC2CPluginInstalled { get; private set; }

        public bool IsCloseDatePluginInstalled { get; private set; }

        public bool IsDateCodePluginInstalled { get; private set; }

        public bool IsSyrupTaxPluginInstalled { get; private set; }

        public bool IsCoopPluginInstalled { get; private set; }

        internal bool IsVendingPluginInstalled { get; private set; }

        internal bool IsMultiCompanyPluginInstalled { get; private set; }

        public bool IsWineByTheGlassPluginInstalled { get; private set; }

        public bool IsUserPeerlessPluginInstalled { get; private set; }

        public bool IsNewJerseyTaxPluginInstalled { get; private set; }

        public bool IsUserGarlaBexPluginInstalled { get; private set; }

        public bool IsBackorderPluginInstalled { get; private set; }

        public bool IsOhioTaxPluginInstalled { get; private set; }

        public bool IsIllinoisTaxPluginInstalled { get; private set; }

        public bool IsGoalsPluginInstalled { get; private set; }

        public bool IsBeverageTaxPluginInstalled { get; private set; }

        public bool IsRetailerPluginInstalled { get; private set; }

        public bool ForcePrCEPrinting { get; private set; }

        public bool SortInvoiceByPalletSeq { get; private set; }

        public int DEXRemovalReason { get; private set; }

        public bool MandatorySurveysCompletedAfterOrderHandling { get; private set; }

        public bool DoNotUseQtyOrderedForBuyXGetY { get; private set; }

        public bool GroupScansheetByPackage { get; private set; }

        /// <summary>
        /// Holds the non-blank comma-separated bay names exactly as downloaded, spaces included.
        /// </summary>
        public string[] TruckBays { get; private set; }

        public bool RequireSignaturesForStripTruck { get; private set; }

        public bool DriversMustHandleAllDeliveriesBeforeSync { get; private set; }

        public bool UseReceivableGroups { get; private set; }

        public bool NotesRequireDriverReview { get; private set; }

        public bool IncludeBillingCodesInTermsPartitioning { get; private set; }

        /// <summary>
        /// Decodes a run of numbers and separators into order and item-transfer number lists. A
        /// comma marks the end of a range start, 'O' or 'I' marks the end of a range and names its
        /// list, and every range is inclusive. For example, "100,102O5,6I" gives orders 100, 101
        /// and 102 and transfers 5 and 6.
        /// </summary>
        private void ParseAvailableTicketNumbers(string availableTicketNumbersString)
        {
            // Digits build up here until a separator stores or consumes the number.
            int newNum = 0;
            int rangeStart = 0;
            int rangeEnd = 0;
            List<int> orderNumbers = new List<int>();
            List<int> transferNumbers = new List<int>();
            foreach (char ch in availableTicketNumbersString)
            {
                if (char.IsDigit(ch))
                {
                    // Subtracting 0x30 turns the character code into its digit value, so "123"
                    // builds 1, then 12, then 123.
                    newNum = ((newNum * 10) + ch) - 0x30;
                }
                else
                {
                    // A comma ends a range start; any other non-digit character ends a range end.
                    if (ch != ',')
                    {
                        rangeEnd = newNum;
                        newNum = 0;
                        // Any character other than 'O' or 'I' ends the range without adding
                        // anything.
                        if (ch == 'O')
                        {
                            // rangeStart moves forward as numbers are added. A later letter with
                            // no comma before it therefore starts where this fill stopped:
                            // "1,3O7I" gives orders 1 to 3 and transfers 4 to 7.
                            while ((rangeStart <= rangeEnd) && (orderNumbers.Count < 400))
                            {
                                // The 400 cap means a range "1,1000O" keeps only 1 to 400. When
                                // rangeStart is already past rangeEnd, nothing is added.
                                orderNumbers.Add(rangeStart++);
                            }
                        }
                        else if (ch == 'I')
                        {
                            while ((rangeStart <= rangeEnd) && (transferNumbers.Count < 400))
                            {
                                transferNumbers.Add(rangeStart++);
                            }
                        }
                        // Jumps past the comma handling below, so the number that just ended is
                        // not also taken as a new range start.
                        continue;
                    }
                    rangeStart = newNum;
                    newNum = 0;
                }
            }
            // Digits after the last separator are dropped, because only a separator uses newNum.
            this.availableOrderNumbers = orderNumbers.ToArray();
            this.availableItemTransferNumbers = transferNumbers.ToArray();
        }

        /// <summary>
        /// Compares the two ids after the constructor's fallback. If the actual id was downloaded
        /// as 0, it was replaced by the handheld id and this is true.
        /// </summary>
        public bool ActualUserIsHandheldUser
        {
            get
            {
                return (ActualEmpNid == HandheldEmpNid);
            }
        }

        /// <summary>
        /// Never 0 after construction when the handheld id is non-zero, because a 0 read from the
        /// download is replaced by HandheldEmpNid.
        /// </summary>
        public int ActualEmpNid { get; private set; }

        /// <summary>
        /// Falls back to ActualEmpNid, which has already fallen back to HandheldEmpNid. So a route
        /// id of 0 can end up as the handheld id.
        /// </summary>
        public int RouteEmpNid { get; private set; }

        public int DefaultPaymentCompanyNid { get; private set; }

        public bool UseDeliverStopForMultiInvoiceCustomers { get; private set; }

        public bool PartitionOffTruckOrders { get; private set; }

        public string CompanyItemsBlob { get; private set; }

        public int[] TopDunnageItemNids { get; private set; }

        /// <summary>
        /// Set from a flag position, but the internal setter lets other code in this assembly
        /// change it afterwards.
        /// </summary>
        internal bool UploadPresellAfterSave { get; set; }

        public int DefaultMisPickAdjustmentReasonNid { get; private set; }

        public bool AutoCODPaymentTermsEnabled { get; private set; }

        public int AutoCODPaymentTermsNid { get; private set; }

        public int AutoCODPastDueDays { get; private set; }

        public decimal AutoCODMinPastDue { get; private set; }

        public bool AutoCutDuringOrderEntry { get; private set; }

        public int AutoCutExclusionProductSetNid { get; private set; }

        /// <summary>
        /// Null when absent and also when downloaded as 0, so IsInMarketOrderType never matches
        /// order type 0.
        /// </summary>
        public int? InMarketOrderTypeNid { get; private set; }

        public ShortDate WalkaroundCountCutoffDate { get; private set; }

        /// <summary>
        /// Zero is turned into null in the same way, so IsDirectSwapOrderType never matches 0.
        /// </summary>
        public int? DirectSwapOrderTypeNid { get; private set; }

        public bool AutoIncludeCreditsInDeliverStop { get; private set; }

        public int? AutoIncludeCreditsCustomerSetNid { get; private set; }

        public decimal? AutoIncludeCreditsMaxAmount { get; private set; }

        public bool AutoIncludePastDueARFromDeliverStop { get; private set; }

        public int? AutoIncludePastDueARCustomerSetNid { get; private set; }

        public bool DradavanSpecialHandling { get; private set; }

        public int? CustomerWebLoginNid { get; private set; }

        /// <summary>
        /// Null when the field is null or empty; otherwise it holds each comma-separated id in
        /// download order.
        /// </summary>
        public int[] ExplicitCusNids { get; private set; }

        public string CustomerWebEmail { get; private set; }

        public string CustomerWebPassword { get; private set; }

        public bool RequireAuthorizationForDeliveryAdjustmentsAboveThreshold { get; private set; }

        public int DeliveryAdjustmentAuthorizationThreshold { get; private set; }

        public int VendReturnDamagedItemWriteoffNid { get; private set; }

        public int VendReturnOutOfDateItemWriteoffNid { get; private set; }

        /// <summary>
        /// Reads the rest of one record in exact download order, since each Fetch or Skip call
        /// moves the scanner forward by one field. Reordering, adding or dropping a read shifts
        /// every later value into the wrong property. Some fields are read only to be discarded,
        /// and that keeps later reads aligned.
        /// </summary>
        internal HandheldRecord(FieldScanner rr)
            : base(rr)
        {
            // The flag string is the first field after the base record, and ParseFlags expects it
            // to be non-null.
            this.ParseFlags(rr.FetchField());
            this.handheldEmpNid = rr.FetchInt();
            this.routeWhseNid = rr.FetchInt();
            // Three integers, and after them eight date/field pairs, are read and thrown away to
            // keep the position.
            rr.FetchInt();
            rr.FetchInt();
            rr.FetchInt();
            for (int i = 0; i < 8; i++)
            {
                rr.FetchDate();
                rr.FetchField();
            }
            // NbrPriceDecimals, truck, year range and ticket numbers come next, in that order.
            this.nbrPriceDecimals = rr.FetchInt();
            this.trkNid = rr.FetchInt();
            this.fromYear = rr.FetchInt();
            this.thruYear = rr.FetchInt();
            string availableTicketNumbersString = rr.FetchField();
            // Ticket numbers are decoded at once into the order and transfer arrays.
            this.ParseAvailableTicketNumbers(availableTicketNumbersString);
            // Two more fields are consumed and discarded before the ten header lines.
            rr.FetchField();
            rr.FetchField();
            this.handheldInvoiceHeaderLine1 = rr.FetchField();
            this.handheldInvoiceHeaderLine2 = rr.FetchField();
            this.handheldInvoiceHeaderLine3 = rr.FetchField();
            this.handheldInvoiceHeaderLine4 = rr.FetchField();
            this.handheldInvoiceHeaderLine5 = rr.FetchField();
            this.handheldInvoiceHeaderLine6 = rr.FetchField();
            this.handheldInvoiceHeaderLine7 = rr.FetchField();
            this.handheldInvoiceHeaderLine8 = rr.FetchField();
            this.handheldInvoiceHeaderLine9 = rr.FetchField();
            this.handheldInvoiceHeaderLine10 = rr.FetchField();
            this.advertisementLine1 = rr.FetchField();
            this.advertisementLine2 = rr.FetchField();
            this.advertisementLine3 = rr.FetchField();
            this.advertisementLine4 = rr.FetchField();
            this.advertisementLine5 = rr.FetchField();
            this.advertisementLine6 = rr.FetchField();
            this.advertisementLine7 = rr.FetchField();
            this.advertisementLine8 = rr.FetchField();
            this.advertisementLine9 = rr.FetchField();
            this.advertisementLine10 = rr.FetchField();
            // Seven fields between the advertisement lines and the driver preorder text are
            // skipped unread.
            rr.SkipField();
            rr.SkipField();
            rr.SkipField();
            rr.SkipField();
            rr.SkipField();
            rr.SkipField();
            rr.SkipField();
            this.driverPreorder = rr.FetchField(new StringBuilder());
            this.maxTransactionDaysOut = rr.FetchInt();
            this.defaultOffDayDeliveryDriverNid = rr.FetchInt();
            this.invoiceLogoNid = rr.FetchInt();
            this.nonReturnablesProductSetNid = rr.FetchInt();
            this.nonReturnablesOverridePassword = rr.FetchField();
            this.rutherfordDatabaseNumber = rr.FetchField();
            // Shelf label printing is not taken from the download: it is turned on only for two
            // fixed database numbers.
            if ((this.rutherfordDatabaseNumber == "FL-1065-108") || (this.rutherfordDatabaseNumber == "FL-1065-1082"))
            {
                this.bShelfLabelPrintingEnabled = true;
            }
            else
            {
                this.bShelfLabelPrintingEnabled = false;
            }
            // Turned on for any database number that starts with this prefix, not just an exact
            // match.
            this.bPrintBTLColumnOnInvoice = this.rutherfordDatabaseNumber.StartsWith("MT-1720");
            // Always true for every record, whatever the download contains.
            this.bPrintDoNotPayOnReviewInvoices = true;
            this.nonReturnablesPresellProductSetNid = rr.FetchInt();
            this.nonReturnablesPresellOverridePassword = rr.FetchField();
            this.posRemovalsOrderTypeNid = rr.FetchInt();
            this.liquorLicenseWarningDays = rr.FetchInt();
            this.storeLevelDatecodeThresholdInDays = rr.FetchInt();
            this.presellProductSetNid = rr.FetchInt();
            this.vendProductSetNid = rr.FetchInt();
            // These three come through FetchNullableString, so callers should expect null here.
            this.whseDuns = rr.FetchNullableString();
            this.dEXCommID = rr.FetchNullableString();
            this.locationNum = rr.FetchNullableString();
            this.sigKey = rr.FetchInt();
            // An empty or whitespace field gives an empty set, not null.
            this.reportsToEmpNids = GetReportsToEmpNids(rr.FetchField());
            this.ActualEmpNid = rr.FetchInt();
            this.RouteEmpNid = rr.FetchInt();
            // The fallback order matters: the actual id is filled in before the route id copies
            // it. For example, actual 0, route 0 and handheld 42 give 42 for both.
            if (this.ActualEmpNid == 0)
            {
                this.ActualEmpNid = this.handheldEmpNid;
            }
            if (this.RouteEmpNid == 0)
            {
                this.RouteEmpNid = this.ActualEmpNid;
            }
            this.SyncSessionNid = rr.FetchInt();
            // Read here to keep the field order, but used only as the fallback for SyncTimestamp
            // when the timezone-aware field near the end is null.
            DateTime syncTimestamp = rr.FetchDateTime();
            syncTimestamp = syncTimestamp.ToLocalTime();
            this.OTLDeliveryAdjustmentNid = rr.FetchInt();
            this.WebOrderTypeNid = rr.FetchInt();
            this.DefaultPaymentCompanyNid = rr.FetchInt();
            this.liquorLicenseExpirationGracePeriod = rr.FetchInt();
            this.CompanyItemsBlob = rr.FetchNullableString();
            this.extendedReturnReasonCutoffDays = rr.FetchInt();
            this.DEXRemovalReason = rr.FetchInt();
            // A blank field gives an empty array.
            this.TopDunnageItemNids = GetTopDunnageItemNids(rr.FetchField());
            this.NumberOfSalesHistoryDays = rr.FetchInt();
            this.DefaultMisPickAdjustmentReasonNid = rr.FetchInt();
            this.SofteonDeliveryAdjustmentReasonNid = rr.FetchInt();
            // Entries that are empty or only spaces are dropped, but kept entries are not trimmed:
            // " A, ,B" gives " A" and "B".
            string[] truckBays = rr.FetchField().Split(new char[] { ',' });
            this.TruckBays = truckBays.Where<string>(delegate(string x) {
                return !string.IsNullOrEmpty(x.Trim());
            }).ToArray<string>();
            this.AutoCODPaymentTermsEnabled = rr.FetchBool();
            this.AutoCODPaymentTermsNid = rr.FetchInt();
            this.AutoCODPastDueDays = rr.FetchInt();
            // Read with the four-decimal fetch, unlike AutoIncludeCreditsMaxAmount, which uses the
            // two-decimal nullable fetch.
            this.AutoCODMinPastDue = rr.FetchDecimal4();
            this.AutoCutDuringOrderEntry = rr.FetchBool();
            // A null version field becomes 0.0.0.0. Any other text must parse as a System.Version,
            // or construction fails.
            this.AppVersion = this.GetVersionOrDefault(rr.FetchNullableString());
            this.EoNetServiceVersion = this.GetVersionOrDefault(rr.FetchNullableString());
            this.DatabaseVersion = this.GetVersionOrDefault(rr.FetchNullableString());
            this.AutoCutExclusionProductSetNid = rr.FetchInt();
            this.WalkaroundCountCutoffDate = (ShortDate)rr.FetchDate();
            // A downloaded 0 is treated the same as no value.
            this.DirectSwapOrderTypeNid = rr.FetchNullableInt();
            int? directSwapOrderTypeNid = this.DirectSwapOrderTypeNid;
            if (directSwapOrderTypeNid.HasValue && directSwapOrderTypeNid.Value == 0)
            {
                this.DirectSwapOrderTypeNid = null;
            }
            this.AutoIncludeCreditsInDeliverStop = rr.FetchBool();
            this.AutoIncludeCreditsCustomerSetNid = rr.FetchNullableInt();
            this.AutoIncludeCreditsMaxAmount = rr.FetchNullableAmount2();
            this.AutoIncludePastDueARFromDeliverStop = rr.FetchBool();
            this.AutoIncludePastDueARCustomerSetNid = rr.FetchNullableInt();
            // Same zero-to-null rule as the direct swap order type above.
            this.InMarketOrderTypeNid = rr.FetchNullableInt();
            int? inMarketOrderTypeNid = this.InMarketOrderTypeNid;
            if (inMarketOrderTypeNid.HasValue && inMarketOrderTypeNid.Value == 0)
            {
                this.InMarketOrderTypeNid = null;
            }
            this.CustomerWebLoginNid = rr.FetchNullableInt();
            // A null or empty field leaves ExplicitCusNids null instead of an empty array, so
            // callers must check for null.
            string explicitCusNidsString = rr.FetchNullableString();
            if (string.IsNullOrEmpty(explicitCusNidsString))
            {
                this.ExplicitCusNids = null;
            }
            else
            {
                string[] cusNidStrings = explicitCusNidsString.Split(new char[] { ',' });
                // Each piece goes to int.Parse untrimmed and with the current culture. An empty
                // piece, such as one from a trailing comma, throws FormatException and aborts
                // construction.
                this.ExplicitCusNids = (from x in cusNidStrings select int.Parse(x)).ToArray<int>();
            }
            this.CustomerWebEmail = rr.FetchNullableString();
            this.CustomerWebPassword = rr.FetchNullableString();
            // When present, this value wins over the plain date-time read earlier and is converted
            // to local time.
            DateTime? syncTimestampWithTimezone = rr.FetchNullableDateTimeWithTimezone();
            if (syncTimestampWithTimezone.HasValue)
            {
                this.SyncTimestamp = syncTimestampWithTimezone.Value.ToLocalTime();
            }
            else
            {
                this.SyncTimestamp = syncTimestamp;
            }
            this.RequireAuthorizationForDeliveryAdjustmentsAboveThreshold = rr.FetchBool();
            this.DeliveryAdjustmentAuthorizationThreshold = rr.FetchInt();
            this.VendReturnDamagedItemWriteoffNid = rr.FetchInt();
            this.VendReturnOutOfDateItemWriteoffNid = rr.FetchInt();
            // When both write-off ids are equal, only the damaged-item one keeps it: both 17
            // become damaged 17 and out-of-date 0.
            if (this.VendReturnOutOfDateItemWriteoffNid == this.VendReturnDamagedItemWriteoffNid)
            {
                this.VendReturnOutOfDateItemWriteoffNid = 0;
            }
        }

        private Version GetVersionOrDefault(string versionString)
        {
            if (versionString == null)
            {
                return new Version(0, 0, 0, 0);
            }
            return new Version(versionString);
        }

        /// <summary>
        /// Decodes a positional flag string where each character belongs to one setting in a fixed
        /// order, and '1' means true unless noted. Each test checks the length before reading, so a
        /// short string leaves all later flags at their defaults, such as false, instead of
        /// failing. Because the position alone picks the setting, a new flag has to be appended at
        /// the end. Inserting one in the middle would shift every flag after it.
        /// </summary>
        private void ParseFlags(string flags)
        {
            // index only advances when a character exists, because && skips the increment once the
            // string is exhausted.
            int index = 0;
            // Positions 0 to 3: active, warehouse, delivery and deposits. For example, "1101"
            // gives true, true, false, true, and everything after that takes its default.
            this.activeFlag = (index < flags.Length) && (flags[index++] == '1');
            this.isWarehouse = (index < flags.Length) && (flags[index++] == '1');
            this.isDelivery = (index < flags.Length) && (flags[index++] == '1');
            this.requiresDepositsSupport = (index < flags.Length) && (flags[index++] == '1');
            // Positions 4 and 5 are consumed without being stored, so that position 6 lines up
            // with the tax breakdown flag.
            if (index < flags.Length)
            {
                index++;
            }
            if (index < flags.Length)
            {
                index++;
            }
            this.printTaxBreakdownOnHandheldInvoices = (index < flags.Length) && (flags[index++] == '1');
            this.printARBalanceOnHandheldInvoices = (index < flags.Length) && (flags[index++] == '1');
            this.requiresScheduleSupport = (index < flags.Length) && (flags[index++] == '1');
            this.requiresRouteBookSupport = (index < flags.Length) && (flags[index++] == '1');
            this.requiresBeerWinePluginSupport = (index < flags.Length) && (flags[index++] == '1');
            this.useQtyOrderedForPricingAndPromos = (index < flags.Length) && (flags[index++] == '1');
            this.autoSetDriverBasedOnDate = (index < flags.Length) && (flags[index++] == '1');
            this.requiresAllocationSupport = (index < flags.Length) && (flags[index++] == '1');
            this.useCombinedOrderEntryForm = (index < flags.Length) && (flags[index++] == '1');
            this.IsIllinoisTaxPluginInstalled = (index < flags.Length) && (flags[index++] == '1');
            this.useItemDeliverySequence = (index < flags.Length) && (flags[index++] == '1');
            this.mtdytd_IsCaseEquiv = (index < flags.Length) && (flags[index++] == '1');
            this.supportBackorderedPurchases = (index < flags.Length) && (flags[index++] == '1');
            // Both step flags default to 0 when the string ends before positions 19 and 20.
            this.nextTransferStepFlag = 0;
            this.nextPurchaseStepFlag = 0;
            // Position 19: '0' gives 0 and any other character, not only '1', gives 1.
            if (index < flags.Length)
            {
                char transferStepChar = flags[index++];
                if (transferStepChar == '0')
                {
                    this.nextTransferStepFlag = 0;
                }
                else
                {
                    this.nextTransferStepFlag = 1;
                }
            }
            // Position 20 accepts only '0', '1' and '2'; any other character leaves the value at
            // 0.
            if (index < flags.Length)
            {
                char purchaseStepChar = flags[index++];
                if (purchaseStepChar == '0')
                {
                    this.nextPurchaseStepFlag = 0;
                }
                else if (purchaseStepChar == '1')
                {
                    this.nextPurchaseStepFlag = 1;
                }
                else if (purchaseStepChar == '2')
                {
                    this.nextPurchaseStepFlag = 2;
                }
            }
            this.IsOhioTaxPluginInstalled = (index < flags.Length) && (flags[index++] == '1');
            this.requireDateCodesWhenCountingWarehouse = (index < flags.Length) && (flags[index++] == '1');
            this.enforceRestoreCode = (index < flags.Length) && (flags[index++] == '1');
            this.mobilePresellersCanSchedulePickups = (index < flags.Length) && (flags[index++] == '1');
            this.requiresPOSSupport = (index < flags.Length) && (flags[index++] == '1');
            this.requireDriverSignature = (index < flags.Length) && (flags[index++] == '1');
            this.hH_COD_PaymentRequired = (index < flags.Length) && (flags[index++] == '1');
            // Position 28 is consumed and ignored.
            if (index < flags.Length)
            {
                index++;
            }
            this.IsGoalsPluginInstalled = (index < flags.Length) && (flags[index++] == '1');
            this.downloadGoalsAtFullsync = (index < flags.Length) && (flags[index++] == '1');
            this.DownloadAllDataForOffScheduleCustomers = (index < flags.Length) && (flags[index++] == '1');
            this.includeCommonCarrierShipments = (index < flags.Length) && (flags[index++] == '1');
            this.enableStoreLevelDatecodeRecording = (index < flags.Length) && (flags[index++] == '1');
            this.IsCaliforniaTaxPluginInstalled = (index < flags.Length) && (flags[index++] == '1');
            this.IsTruckInspectionPluginInstalled = (index < flags.Length) && (flags[index++] == '1');
            this.IsUxPluginInstalled = (index < flags.Length) && (flags[index++] == '1');
            this.handheldShowDollarsForInvoiceReview = (index < flags.Length) && (flags[index++] == '1');
            this.handheldEnforceBeginOfDayTruckInsp = (index < flags.Length) && (flags[index++] == '1');
            this.IsUserPeerlessPluginInstalled = (index < flags.Length) && (flags[index++] == '1');
            this.printLocationOnStripTruck = (index < flags.Length) && (flags[index++] == '1');
            this.IsUserGarlaBexPluginInstalled = (index < flags.Length) && (flags[index++] == '1');
            this.useSellDaysForDeliveries = (index < flags.Length) && (flags[index++] == '1');
            this.wineBottleReatilUPC = (index < flags.Length) && (flags[index++] == '1');
            this.IsObjectivesPluginInstalled = (index < flags.Length) && (flags[index++] == '1');
            this.isAllied = (index < flags.Length) && (flags[index++] == '1');
            this.requiresAdAlertSupport = (index < flags.Length) && (flags[index++] == '1');
            this.noRedBullSalesToOffPremiseAccounts = (index < flags.Length) && (flags[index++] == '1');
            this.driversSeeDeliveriesOnly = (index < flags.Length) && (flags[index++] == '1');
            this.IsWineByTheGlassPluginInstalled = (index < flags.Length) && (flags[index++] == '1');
            this.requireDeliveryVoidCode = (index < flags.Length) && (flags[index++] == '1');
            this.useExtendedReturnReasonDialog = (index < flags.Length) && (flags[index++] == '1');
            this.IsCoopPluginInstalled = (index < flags.Length) && (flags[index++] == '1');
            this.handheldLeftOnTruckDefault = (index < flags.Length) && (flags[index++] == '1');
            // Position 54 is consumed and ignored, so ConsiderOffTruckInDeliverySchedule reads
            // position 55.
            if (index < flags.Length)
            {
                index++;
            }
            this.ConsiderOffTruckInDeliverySchedule = (index < flags.Length) && (flags[index++] == '1');
            this.IsMultiCompanyPluginInstalled = (index < flags.Length) && (flags[index++] == '1');
            this.MultiCompanyByWarehouse = (index < flags.Length) && (flags[index++] == '1');
            this.uploadAfterDelivery = (index < flags.Length) && (flags[index++] == '1');
            this.IsVendingPluginInstalled = (index < flags.Length) && (flags[index++] == '1');
            this.IsTaxSchedulePluginInstalled = (index < flags.Length) && (flags[index++] == '1');
            this.requireTruckAndTrailerNumber = (index < flags.Length) && (flags[index++] == '1');
            this.hhPicklistsGroupByPackage = (index < flags.Length) && (flags[index++] == '1');
            this.IsCokePluginInstalled = (index < flags.Length) && (flags[index++] == '1');
            this.IsBackorderPluginInstalled = (index < flags.Length) && (flags[index++] == '1');
            this.promoRebatesSupercedeSupplierRebates = (index < flags.Length) && (flags[index++] == '1');
            this.purchasesAreProducedInHouse = (index < flags.Length) && (flags[index++] == '1');
            this.requireTapSurveyForOnPremiseBeerCustomers = (index < flags.Length) && (flags[index++] == '1');
            this.UseDeliverStopForMultiInvoiceCustomers = (index < flags.Length) && (flags[index++] == '1');
            this.PartitionOffTruckOrders = (index < flags.Length) && (flags[index++] == '1');
            this.useRestockReturnReason = (index < flags.Length) && (flags[index++] == '1');
            // Position 71 is inverted: '0' makes this true, while '1' or a missing character makes
            // it false.
            this.supplierCostIsNotWholesalerPrice = (index < flags.Length) && (flags[index++] == '0');
            this.IsQtyVendedBasedOnFills = (index < flags.Length) && (flags[index++] == '1');
            this.NeverUseHistoricalPriceForReturns = (index < flags.Length) && (flags[index++] == '1');
            this.PreserveQuotedDiscountsAfterPartitioning = (index < flags.Length) && (flags[index++] == '1');
            this.printDeliveryDiscrepanciesOnHandheldInvoices = (index < flags.Length) && (flags[index++] == '1');
            this.IsSyrupTaxPluginInstalled = (index < flags.Length) && (flags[index++] == '1');
            // Position 77 defaults to true when the string ends before it, unlike every other
            // flag. A present character still needs to be '1'.
            this.VendDriversNotScheduledForVendingMayEnterVendTickets = (index >= flags.Length) || (flags[index++] == '1');
            this.printMergeAutoLinesOnHandheldInvoices = (index < flags.Length) && (flags[index++] == '1');
            this.IsAutoBumpPluginInstalled = (index < flags.Length) && (flags[index++] == '1');
            this.IsC2CPluginInstalled = (index < flags.Length) && (flags[index++] == '1');
            this.c2cTracksDistributionByDateOnly = (index < flags.Length) && (flags[index++] == '1');
            this.IsActionItemsPluginInstalled = (index < flags.Length) && (flags[index++] == '1');
            this.IsCloseDatePluginInstalled = (index < flags.Length) && (flags[index++] == '1');
            this.strictLiquorLicenseEnforcement = (index < flags.Length) && (flags[index++] == '1');
            this.extendedReturnReasonChooseLowestPrice = (index < flags.Length) && (flags[index++] == '1');
            this.requireDateCodesForReturns = (index < flags.Length) && (flags[index++] == '1');
            this.requireDateCodesForReturns_DriverValidationRequired = (index < flags.Length) && (flags[index++] == '1');
            this.IsDateCodePluginInstalled = (index < flags.Length) && (flags[index++] == '1');
            this.ForcePrCEPrinting = (index < flags.Length) && (flags[index++] == '1');
            this.SortInvoiceByPalletSeq = (index < flags.Length) && (flags[index++] == '1');
            this.MandatorySurveysCompletedAfterOrderHandling = (index < flags.Length) && (flags[index++] == '1');
            this.IsBravivoPluginInstalled = (index < flags.Length) && (flags[index++] == '1');
            this.handheldEnforceEndOfDayTruckInsp = (index < flags.Length) && (flags[index++] == '1');
            this.IsNewJerseyTaxPluginInstalled = (index < flags.Length) && (flags[index++] == '1');
            this.enablePOA = (index < flags.Length) && (flags[index++] == '1');
            this.IsBeverageTaxPluginInstalled = (index < flags.Length) && (flags[index++] == '1');
            this.DoNotUseQtyOrderedForBuyXGetY = (index < flags.Length) && (flags[index++] == '1');
            this.GroupScansheetByPackage = (index < flags.Length) && (flags[index++] == '1');
            this.UploadPresellAfterSave = (index < flags.Length) && (flags[index++] == '1');
            this.requireCheckInReturnValidation = (index < flags.Length) && (flags[index++] == '1');
            this.RequireSignaturesForStripTruck = (index < flags.Length) && (flags[index++] == '1');
            this.DriversMustHandleAllDeliveriesBeforeSync = (index < flags.Length) && (flags[index++] == '1');
            this.UseReceivableGroups = (index < flags.Length) && (flags[index++] == '1');
            this.NotesRequireDriverReview = (index < flags.Length) && (flags[index++] == '1');
            this.IncludeBillingCodesInTermsPartitioning = (index < flags.Length) && (flags[index++] == '1');
            this.DradavanSpecialHandling = (index < flags.Length) && (flags[index++] == '1');
            // The last position read; characters beyond it are ignored.
            this.IsRetailerPluginInstalled = (index < flags.Length) && (flags[index++] == '1');
        }

        /// <summary>
        /// Splits on commas and parses each trimmed piece as an integer with the invariant culture.
        /// An empty piece between commas throws FormatException. A blank or whitespace-only string
        /// gives an empty set.
        /// </summary>
        private sollevik.HashSet<int> GetReportsToEmpNids(string empNidString)
        {
            if (string.IsNullOrEmpty(empNidString.Trim()))
            {
                return new sollevik.HashSet<int>();
            }
            string[] strings = empNidString.Split(new char[] { ',' });
            return strings.ToHashSet<string, int>(delegate(string singleEmpNidString) {
                return int.Parse(singleEmpNidString.Trim(), CultureInfo.InvariantCulture);
            });
        }

        /// <summary>
        /// Parses comma-separated item ids in their original order, keeping duplicates. A blank or
        /// whitespace-only string gives an empty array. An empty piece such as in "1,,2" makes
        /// int.Parse throw.
        /// </summary>
        private int[] GetTopDunnageItemNids(string topDunnageString)
        {
            // The split happens before the blank check, but its result is used only when the
            // string has content.
            string[] dunnageStrings = topDunnageString.Split(new char[] { ',' });
            List<int> itemNids = new List<int>();
            if (!string.IsNullOrEmpty(topDunnageString.Trim()))
            {
                for (int i = 0; i < dunnageStrings.Length; i++)
                {
                    itemNids.Add(int.Parse(dunnageStrings[i].Trim(), CultureInfo.InvariantCulture));
                }
            }
            return itemNids.ToArray();
        }

        /// <summary>
        /// Because the constructor turns a downloaded 0 into null, this returns false for every
        /// order type, 0 included, when no direct swap type is set.
        /// </summary>
        public bool IsDirectSwapOrderType(int orderTypeNid)
        {
            int? directSwapOrderTypeNid = this.DirectSwapOrderTypeNid;
            if (!directSwapOrderTypeNid.HasValue)
            {
                return false;
            }
            return (this.DirectSwapOrderTypeNid.Value == orderTypeNid);
        }

        /// <summary>
        /// Works like IsDirectSwapOrderType: it is false when the in-market type is absent or was
        /// downloaded as 0.
        /// </summary>
        public bool IsInMarketOrderType(int orderTypeNid)
        {
            int? inMarketOrderTypeNid = this.InMarketOrderTypeNid;
            if (!inMarketOrderTypeNid.HasValue)
            {
                return false;
            }
            return (this.InMarketOrderTypeNid.Value == orderTypeNid);
        }

        /// <summary>
        /// Exact, case-sensitive match of the database number against one fixed value. A null or
        /// different number gives false. The properties below follow the same pattern with other
        /// fixed values.
        /// </summary>
        public bool IsBravivo
        {
            get
            {
                return string.Equals(this.RutherfordDatabaseNumber, "TX-1085-1105");
            }
        }

        public bool IsAlnonia
        {
            get
            {
                return string.Equals(this.RutherfordDatabaseNumber, "MS-4756-3042");
            }
        }

        public bool IsHarpoon
        {
            get
            {
                return string.Equals(this.RutherfordDatabaseNumber, "MA-1019-3007");
            }
        }

        public bool IsSelmeLio
        {
            get
            {
                return string.Equals(this.RutherfordDatabaseNumber, "IL-1068-1091");
            }
        }

        public bool IsQuasaVex
        {
            get
            {
                return string.Equals(this.RutherfordDatabaseNumber, "SD-1580-3018");
            }
        }

        public bool IsGarvivo
        {
            get
            {
                return string.Equals(this.RutherfordDatabaseNumber, "CO-1025-103");
            }
        }

        public bool IsCalroZo
        {
            get
            {
                return string.Equals(this.RutherfordDatabaseNumber, "NY-1579-1003");
            }
        }

        /// <summary>
        /// Like the other checks, this is false for a record built with the parameterless
        /// constructor, because its database number is still the empty string.
        /// </summary>
        public bool IsEvvofen
        {
            get
            {
                return string.Equals(this.RutherfordDatabaseNumber, "GA-5001-3083");
            }
        }
    }
}
