using System;
using System.Collections.Generic;
using System.Linq;
using sollevik;
using sollevik.PricingLogic;

namespace MobileDatabase.Download
{
    /// <summary>
    /// A product set, holding the alt pack families used to filter item records
    /// for presells and for returns.
    /// </summary>
    public class ProductSet : PlusOptionRecord
    {
        #region Object Initialization
        public ProductSet()
        {
            this.AltPackFamilyNidSet = new RecNidSet();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Filter for the Item Records
        /// </summary>
        public RecNidSet AltPackFamilyNidSet { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// The row layout is a count n followed by n integer fields, each one an alt pack family
        /// nid.
        /// </summary>
        internal ProductSet(FieldScanner rr)
            : base(rr)
        {
            int n = rr.FetchInt();
            this.AltPackFamilyNidSet = new RecNidSet();
            for (int i = 0; i < n; i++)
                this.AltPackFamilyNidSet.Add(rr.FetchInt());
        }
        #endregion

        /// <summary>
        /// For shipper and store mode presells, we may have product set filters
        /// </summary>
        /// <param name="mobileCache"></param>
        /// <param name="orderTypeOnMobileDevice"></param>
        /// <returns></returns>
        public static Func<MobileDatabase.Download.ItemRecord, bool> GetFilterForItemRecords(MobileCache mobileCache, eOrderTypeOnMobileDevice orderTypeOnMobileDevice)
        {
            // Only these order types can be limited by the presell product set. Any other type is
            // unfiltered, shown by returning null.
            switch (orderTypeOnMobileDevice)
            {
                case eOrderTypeOnMobileDevice.Presale:
                case eOrderTypeOnMobileDevice.OrderRequest:
                case eOrderTypeOnMobileDevice.HotShotOrderRequest:
                case eOrderTypeOnMobileDevice.InMarket:
                    break;

                default:
                    return null;
            }

            //presell settings
            var presellProductSetNid = mobileCache.MobileDownload.HandheldRecord.PresellProductSetNid;
            //if there is no presell prod set, nothing to do
            if (presellProductSetNid == 0)
                return null;

            var prodset = mobileCache.MobileDownload.ProductSet(presellProductSetNid);

            //if no alt pack families for product set, nothing to do
            if (prodset == null || !prodset.AltPackFamilyNidSet.Any())
                return null;

            return (item) =>
            {
                if (!prodset.AltPackFamilyNidSet.Contains(item.AltPackFamilyNid))
                    return false;
                return true;
            };
        }
        /// <summary>
        /// Deplete Mode Returns
        /// </summary>
        /// <param name="mobileCache"></param>
        /// <param name="itemNids"></param>
        /// <param name="orderTypeOnMobileDevice"></param>
        /// <returns></returns>
        public static IEnumerable<int> FilterItemRecordsForReturns(MobileCache mobileCache, IEnumerable<int> itemNids, eOrderTypeOnMobileDevice orderTypeOnMobileDevice)
        {
            // With isAdding false, GetFilterForReturns always returns null, so this overload never
            // filters and returns itemNids unchanged.
            var filter = ProductSet.GetFilterForReturns(mobileCache, orderTypeOnMobileDevice, false);  //we are asking for a non-adding filter 
            if (filter != null)
                itemNids = itemNids.Where(itemNid =>
                {
                    var itemRecord = mobileCache.MobileDownload.ItemRecord(itemNid);

                    return filter(itemRecord);
                });
            return itemNids;
        }

        /// <summary>
        /// Deplete Mode Returns
        /// </summary>
        /// <param name="mobileCache"></param>
        /// <param name="items"></param>
        /// <param name="orderTypeOnMobileDevice"></param>
        /// <param name="isAdding"></param>
        /// <returns></returns>
        public static IEnumerable<ItemRecord> FilterItemRecordsForReturns(MobileCache mobileCache, IEnumerable<ItemRecord> items, eOrderTypeOnMobileDevice orderTypeOnMobileDevice, bool isAdding)
        {
            var filter = ProductSet.GetFilterForReturns(mobileCache, orderTypeOnMobileDevice, isAdding);

            if (filter != null)
                items = items.Where(filter);

            return items;
        }

        /// <summary>
        /// Deplete Mode Returns
        /// </summary>
        /// <param name="mobileCache"></param>
        /// <param name="orderTypeOnMobileDevice"></param>
        /// <param name="isAdding">True, if we're in Return Entry Mode</param>
        /// <returns></returns>
        public static Func<ItemRecord, bool> GetFilterForReturns(MobileCache mobileCache, eOrderTypeOnMobileDevice orderTypeOnMobileDevice, bool isAdding)
        {
            //if not adding a return, no filter applies
            if (isAdding == false)
                return null;

            bool isPresell;
            switch (orderTypeOnMobileDevice)
            {
                case eOrderTypeOnMobileDevice.Presale:
                case eOrderTypeOnMobileDevice.HotShotOrderRequest:
                    isPresell = true;
                    break;

                default:
                    // Shipper uses the presell settings, and every other type not listed above
                    // uses the deplete or audit settings.
                    isPresell = orderTypeOnMobileDevice == eOrderTypeOnMobileDevice.OrderRequest;
                    break;
            }

            var handheldRecord = mobileCache.MobileDownload.HandheldRecord;
            var nonReturnablesProductSetNid = isPresell ? handheldRecord.NonReturnablesPresellProductSetNid :  handheldRecord.NonReturnablesProductSetNid;

            //if no filter set
            if (nonReturnablesProductSetNid == 0)
                return null;

            //now, we have Nonreturnables filter, which includes:
            // -the nonreturnablesproductset
            // -associated nonreturnablepw

            //check password
            var password = isPresell ? handheldRecord.NonReturnablesPresellOverridePassword : handheldRecord.NonReturnablesOverridePassword;

            //if no password needed, can check product set immediately
            bool hasPassword = !String.IsNullOrEmpty(password);
            // An employee who has already entered the override password gets no filter, so every
            // item is allowed.
            if (hasPassword)
            {
                //are we ok to not have to check password
                var passwordType = isPresell ? ePasswordType.NonReturnablesPresellOverride : ePasswordType.NonReturnablesOverride;

                var hasPasswordAlready = EmployeePasswordManager.IsAlreadyAuthenticated(passwordType, mobileCache, SharedCache.LoggedInEmpNid);

                if (hasPasswordAlready)
                {
                    //already authenticated, no filter
                    return null;
                }
            }

            var nonReturnableProductSet = mobileCache.MobileDownload.ProductSet(nonReturnablesProductSetNid);

            // The lambda captures the product set, which is looked up once when the filter is
            // built, not on each call.
            return (item) => ProductSet.ItemIsReturnable(item, nonReturnableProductSet);
        }
        /// <summary>
        /// The order of the checks matters. Inactive items are always rejected, even empty
        /// containers, and empties are accepted before the non-returnable set is consulted.
        /// </summary>
        static bool ItemIsReturnable(ItemRecord item, ProductSet productSet)
        {
            //ignore inactive
            if (!item.ActiveFlag)
                //ignore inactives
                return false;

            //empty container is always OK
            if (item.IsEmpty)
                return true;

            if (productSet != null && productSet.AltPackFamilyNidSet.Contains(item.AltPackFamilyNid))
                return false;

            return true;
        }
    }
}
