/*
 * Holds one write-off or return reason read from the download stream, with its flags, auto-putaway
 * setting and a comma-separated list of states where it may not be used for alcohol. The
 * field-reading constructor fills everything in stream order. The default constructor and
 * GetZeroNidWriteoffReason build a fallback reason whose name comes from eoLocale.GetText.
 * IsValidReturnReasonForItemAndCustomer combines the return flag with the item and customer data
 * from MobileCache to decide whether the reason may be offered.
 */
using System;
using System.Linq;
using sollevik;

namespace MobileDatabase.Download
{
    public class ItemWriteoffReason : PlusOptionRecord
    {
        bool isReturnReasonFlag;
        bool isDeliveryAdjustmentReasonFlag;
        bool basePricesAndPromosOnQtyOrdered;
        bool dateCodeEntryRequired;
        
		public bool IsReturnReasonFlag { get { return isReturnReasonFlag; } }
        public bool IsDeliveryAdjustmentReasonFlag { get { return isDeliveryAdjustmentReasonFlag; } }
        public bool BasePricesAndPromosOnQtyOrdered { get { return basePricesAndPromosOnQtyOrdered; } }
        public bool DateCodeEntryRequired { get { return dateCodeEntryRequired; } }
        public bool NotForUseOnMobileDevices { get; private set; }
        public bool UseDeliveryDayPriceForReturns { get; private set; }
        public bool ReturnedProductIsNonSellable { get; private set; }
        public bool IsValidForInMarket { get; private set; }
        public eAutoPutaway AutoPutaway { get; private set; }
        public string DoNotUseForAlcoholStates { get; private set; }

        /// <summary>
        /// The defaults make this a return reason that requires a date code and is not a delivery
        /// adjustment; every other flag stays false.
        /// </summary>
        public ItemWriteoffReason()
        {
            dateCodeEntryRequired = true;
            isReturnReasonFlag = true;
            isDeliveryAdjustmentReasonFlag = false;
            RecName = eoLocale.GetText("Return for restock");
        }

        /// <summary>
        /// Returns false only in two cases: the reason is not a return reason, or the item is
        /// alcohol and the customer's ship state is in DoNotUseForAlcoholStates. A zero nid or a
        /// null state list skips the cache lookups entirely.
        /// </summary>
        public bool IsValidReturnReasonForItemAndCustomer(MobileCache cache, int altPackFamilyNid, int cusNid)
        {
            if (!IsReturnReasonFlag)
            {
                return false;
            }

            if (altPackFamilyNid == 0 || cusNid == 0)
            {
                return true;
            }

            if (this.DoNotUseForAlcoholStates == null)
            {
                return true;
            }

            var item = cache.GetItemInfo(altPackFamilyNid);
            if (!item.IsAlcohol)
            {
                return true;
            }

            var state = cache.GetCusShipState(cusNid).ToUpper();
            var badStates = this.DoNotUseForAlcoholStates.Split(',');
            // Each list entry is upper-cased and trimmed, but the ship state is only upper-cased.
            // Example: list "ny, PA" with ship state "pa" gives entries "NY" and "PA", state "PA",
            // a match, so the result is false.
            var isValid = !badStates.Any(x => x.ToUpper().Trim() == state);
            return isValid;

        }

        /// <summary>
        /// Starts from the default constructor, so the flags keep their defaults and only the name
        /// changes.
        /// </summary>
        public static ItemWriteoffReason GetZeroNidWriteoffReason(string recName)
        {
            return new ItemWriteoffReason() { RecName = recName };
        }

        /// <summary>
        /// Reads must follow the exact field order of the stream. Each int flag is true when
        /// nonzero, AutoPutaway keeps only the low byte of its int, and a null IsValidForInMarket
        /// becomes true.
        /// </summary>
        internal ItemWriteoffReason(FieldScanner rr) : base(rr)
        {
            isReturnReasonFlag = rr.FetchInt() != 0;
            isDeliveryAdjustmentReasonFlag = rr.FetchInt() != 0;
            basePricesAndPromosOnQtyOrdered = rr.FetchInt() != 0;
            dateCodeEntryRequired = rr.FetchInt() != 0;
            NotForUseOnMobileDevices = rr.FetchInt() != 0;
            UseDeliveryDayPriceForReturns = rr.FetchInt() != 0;
            AutoPutaway = (eAutoPutaway)(byte)rr.FetchInt();
            ReturnedProductIsNonSellable = rr.FetchInt() != 0;
            IsValidForInMarket = rr.FetchNullableBool() ?? true;
            DoNotUseForAlcoholStates = rr.FetchNullableString();
        }
    }
}
