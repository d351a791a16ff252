/*
 * Declares what a DEX exchange needs to know about the retailer, the distributor and each item:
 * the settings flags, identifiers, pack sizes, UPCs and names. It also declares a sequence of
 * problems that block DEXing.
 */
using System.Collections.Generic;
using sollevik.PricingLogic;
using sollevik;

namespace DEXLib
{
    public interface IDEXCommInfo
    {
        bool IsDeliveryChargePluginInstalled { get; }

        string GetDexPackNameOrNull(int ItemNid);
        string GetItemRecNameTruncated(int itemNid);

        UPC GetCaseUPC(int ItemNid);
        UPC GetRetailUPC(int ItemNid);

        int GetUnitsPerPack(int ItemNid);
        int GetPacksPerCase(int ItemNid);
        bool GetIsPrimaryPack(int ItemNid);

        bool RetailerIs4010 { get; }

        bool SendTotalsInFinalDEXAckToRetailer { get; }
        bool RollAdditionalFeesIntoPrice { get; }
        bool ConvertCasesToPacksForEADex { get; }
        bool RefuseDEXPriceChanges { get; }

        string RetailerDEXCommID { get; }
        string RetailerDUNSNumber { get; }
        string RetailerLocationNumber { get; }

        /// <summary>
        /// Distributor identifiers take a company id or an order, so they can vary per order, while
        /// retailer identifiers are fixed properties.
        /// </summary>
        string GetDistributorDEXCommID(int companyNid);
        string GetDistributorDUNSNumber(Order order);
        string GetDistributorLocationNumber(Order order);

        IEnumerable<string> GetErrors();
    }
}
