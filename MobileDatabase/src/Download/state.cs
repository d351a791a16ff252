/*
 * State extends PlusOptionRecord with tax, delivery-charge, DEX, alcohol-compliance and
 * discount-restriction settings read from a FieldScanner. After the base constructor consumes its
 * fields, each property is fetched in a fixed sequence, so the order of the Fetch calls must match
 * the record layout.
 */
using MobileDatabase.Download;

namespace MobileDatabase.Download
{
    public class State : PlusOptionRecord
    {
        public string StateTaxBDescription { get; private set; }
        public string SalesTaxStateBBlob { get; private set; }
        public string StateTaxCDescription { get; private set; }
        public string SalesTaxStateCBlob { get; private set; }
        public decimal DeliveryChargeAmount { get; private set; }
        public bool RefuseDEXPriceChanges { get; private set; }
        public int? AlcoholCompliancePaymentTermsNid { get; private set; }
        public bool? AlcoholCompliancePaymentTermsApplyToAlcoholOnly { get; private set; }
        public int? AlcoholComplianceHoldCodeNid { get; private set; }
        public sollevik.RecNidSet AlcoholComplianceCusNids { get; private set; }

        public bool DoesNotCreditBackSplitCaseCharges { get; private set; }

        public bool RestrictDiscountBasedOnDeliveryDate { get; private set; }
        public int RestrictKegBeerDiscountDays { get; private set; }
        public int RestrictOtherBeerDiscountDays { get; private set; }

        internal State(FieldScanner rr)
            : base(rr)
        {
            StateTaxBDescription = rr.FetchField();
            SalesTaxStateBBlob = rr.FetchField();
            StateTaxCDescription = rr.FetchField();
            SalesTaxStateCBlob = rr.FetchField();
            DeliveryChargeAmount = rr.FetchAmount2();
            RefuseDEXPriceChanges = rr.FetchBool();
            this.AlcoholCompliancePaymentTermsNid = rr.FetchNullableInt();
            // A null value becomes false, so this property is never null after construction even
            // though its type allows it.
            this.AlcoholCompliancePaymentTermsApplyToAlcoholOnly = rr.FetchNullableBool() ?? false;
            this.AlcoholComplianceHoldCodeNid = rr.FetchNullableInt();
            // This is read here to keep its place in the field order, but it is converted only
            // after the next field has been fetched.
            string alcoholComplianceCusNidsString = rr.FetchField();
            this.DoesNotCreditBackSplitCaseCharges = rr.FetchBool();
            AlcoholComplianceCusNids = sollevik.PricingLogic.StateRecord.GetRecNidSet(alcoholComplianceCusNidsString);

            // These three discount-restriction fields are the last ones this constructor reads
            // from the record.
            RestrictDiscountBasedOnDeliveryDate = rr.FetchBool();
            RestrictKegBeerDiscountDays = rr.FetchInt();
            RestrictOtherBeerDiscountDays = rr.FetchInt();
        }
    }
}
