/*
 * Holds one customer's pricing and billing settings in read-only fields that are set once by the
 * full constructor. The one exception is the auto-bump rules, which are loaded from the database
 * cache on first access and then kept. Those rules are sorted by BumpItemNid1 and then by
 * BumpAtQty. The short constructor leaves every flag false and every nid 0, and sets only
 * SpecialPaymentTerms, to an empty array.
 */
using System;
using System.Collections.Generic;

namespace sollevik.PricingLogic
{
    public class CachedCustomer
    {
        /// <summary>
        /// Each argument is copied into the field of the same name, except HoldCodeNid1, which goes
        /// to HoldCodeNid, and isNonRetail, which goes to IsNonRetail. The parameters are not in
        /// field order, so a positional caller must follow this list and not the field
        /// declarations.
        /// </summary>
        public CachedCustomer( IDatabaseCache databaseCache, bool ActiveFlag, int CusNid, int FamNid, int WhseNid, int PricingParentNid, int TaxAreaNid, bool DoNotChargeDeposits
            , bool DoNotChargeDunnageDeposits, bool DoNotChargeCarrierDeposits, bool ChargeOnlySupplierDeposits, bool IsWholesaler, int OffInvoiceDiscountPct
            , bool IncreaseOrderUnitCostByExciseTax, bool MayBuyStrongBeer, bool MayBuyWine, bool HasLiquorLicense, bool IsPartitionedOnPaymentTerms
            , bool ReturnsOnSeparateInvoice, bool ReturnsPartitionerIgnoresBillingCodes, int DeliveryChargeNid, int PaymentTermsNid, SpecialPaymentTerms[] SpecialPaymentTerms, bool IsOffPremise
            , bool UseSecondaryContainerDeposits, bool EligibleForAutoCOD, ShortDate LiquorLicenseExpirationDate, bool HasExpirationGracePeriod
            , int CountyNid, int HoldCodeNid1, int HoldCodeNid2, bool isNonRetail, bool ExemptFromCRVCharges )
        {
            _databaseCache = databaseCache;
            this.ActiveFlag = ActiveFlag;
            this.CusNid = CusNid;
            this.FamNid = FamNid;
            this.CountyNid = CountyNid;
            this.WhseNid = WhseNid;
            this.PricingParentNid = PricingParentNid;
            this.TaxAreaNid = TaxAreaNid;
            this.DoNotChargeDeposits = DoNotChargeDeposits;
            this.DoNotChargeDunnageDeposits = DoNotChargeDunnageDeposits;
            this.DoNotChargeCarrierDeposits = DoNotChargeCarrierDeposits;
            this.ChargeOnlySupplierDeposits = ChargeOnlySupplierDeposits;
            this.IsWholesaler = IsWholesaler;
            this.OffInvoiceDiscountPct = OffInvoiceDiscountPct;
            this.IncreaseOrderUnitCostByExciseTax = IncreaseOrderUnitCostByExciseTax;
            this.MayBuyStrongBeer = MayBuyStrongBeer;
            this.MayBuyWine = MayBuyWine;
            this.HasLiquorLicense = HasLiquorLicense;
            this.LiquorLicenseExpirationDate = LiquorLicenseExpirationDate;
            this.IsPartitionedOnPaymentTerms = IsPartitionedOnPaymentTerms;
            this.ReturnsOnSeparateInvoice = ReturnsOnSeparateInvoice;
            this.ReturnsPartitionerIgnoresBillingCodes = ReturnsPartitionerIgnoresBillingCodes;
            this.DeliveryChargeNid = DeliveryChargeNid;
            this.PaymentTermsNid = PaymentTermsNid;
            // A null array becomes an empty one, so code can loop over SpecialPaymentTerms without
            // a null check; the short constructor keeps the same rule.
            this.SpecialPaymentTerms = SpecialPaymentTerms ?? new SpecialPaymentTerms[0];
            this.IsOffPremise = IsOffPremise;
            this.UseSecondaryContainerDeposits = UseSecondaryContainerDeposits;
            this.EligibleForAutoCOD = EligibleForAutoCOD;
            this.HasExpirationGracePeriod = HasExpirationGracePeriod;
            this.HoldCodeNid = HoldCodeNid1;
            this.HoldCodeNid2 = HoldCodeNid2;
            this.IsNonRetail = isNonRetail;
            this.ExemptFromCRVCharges = ExemptFromCRVCharges;
        }

        /// <summary>
        /// CusNid stays 0 here, so reading AutoBumpRules on such an instance asks the database
        /// cache for the rules of customer 0.
        /// </summary>
        public CachedCustomer( IDatabaseCache databaseCache )
        {
            _databaseCache = databaseCache;
            this.SpecialPaymentTerms = new SpecialPaymentTerms[0];
        }

        /// <summary>
        /// Used only by AutoBumpRules to load the rules on demand.
        /// </summary>
        private IDatabaseCache _databaseCache { get; set; }

        public readonly bool ActiveFlag;
        public readonly int CusNid;
        public readonly int FamNid;
        public readonly int CountyNid;
        public readonly int WhseNid;
        public readonly int PricingParentNid;
        public readonly int TaxAreaNid;
        public readonly bool DoNotChargeDeposits;
        public readonly bool DoNotChargeCarrierDeposits;
        public readonly bool DoNotChargeDunnageDeposits;
        public readonly bool ChargeOnlySupplierDeposits;
        public readonly bool ExemptFromCRVCharges;
        public readonly bool IncreaseOrderUnitCostByExciseTax;
        public readonly bool IsWholesaler;
        public readonly int OffInvoiceDiscountPct;
        public readonly bool MayBuyStrongBeer;
        public readonly bool MayBuyWine;
        public readonly bool HasLiquorLicense;
        public readonly ShortDate LiquorLicenseExpirationDate;
        public readonly bool IsPartitionedOnPaymentTerms;
        public readonly bool ReturnsOnSeparateInvoice;
        public readonly bool ReturnsPartitionerIgnoresBillingCodes;
        public readonly int DeliveryChargeNid;
        public readonly int PaymentTermsNid;
        public readonly bool IsOffPremise;
        public readonly bool HasExpirationGracePeriod;
        public readonly SpecialPaymentTerms[] SpecialPaymentTerms;
        public readonly bool UseSecondaryContainerDeposits;
        public readonly bool EligibleForAutoCOD;
        public readonly int HoldCodeNid;
        public readonly int HoldCodeNid2;
        public readonly bool IsNonRetail;

        private List<AutoBumpRule> autoBumpRules;
        public List<AutoBumpRule> AutoBumpRules
        {
            get
            {
                // Null means the rules have not been loaded yet. Loading happens once per
                // instance; every later read returns the same list object, so changes a caller
                // makes to it are seen by all other readers.
                if( autoBumpRules == null )
                {
                    autoBumpRules = _databaseCache.GetAutoBumpRules( CusNid );
                    // The list is sorted in place, by item first and then by bump quantity. For
                    // example, rules (item 5, qty 10), (item 3, qty 20) and (item 5, qty 2) end up
                    // as (3,20), (5,2), (5,10). List.Sort is not stable, so rules with equal item
                    // and qty may come out in either order.
                    autoBumpRules.Sort( ( x, y ) =>
                    {
                        if( x.BumpItemNid1 != y.BumpItemNid1 )
                            return x.BumpItemNid1.CompareTo( y.BumpItemNid1 );
                        return x.BumpAtQty.CompareTo( y.BumpAtQty );
                    } );
                }
                return autoBumpRules;
            }
        }
    }
}
