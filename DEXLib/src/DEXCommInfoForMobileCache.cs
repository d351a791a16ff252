/*
 * Provides the identifiers, retailer settings and item data that a DEX exchange needs for one
 * customer and a set of orders, and checks that the data is complete. It draws on both a mobile
 * cache and a mobile download. The constructor reads the trading-partner flags, the pack size
 * overrides and the state's price-change rule once. Every other member looks things up on each
 * call. GetErrors checks the order totals and the handheld and customer identifiers. The static
 * GetNonDEXableOrderLines checks the UPCs and pack mapping of each shipped line before DEXing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sollevik.PricingLogic;
using sollevik;
using MobileCache = MobileDatabase.MobileCache;
using MobileDownload = MobileDatabase.MobileDownload;

namespace DEXLib
{
    public class DEXCommInfoForMobileCache : IDEXCommInfo
    {
        MobileCache _mobileCache;
        readonly MobileDownload _mobileDownload;
        readonly MobileDatabase.Download.Customer _customer;
        readonly Order[] _orders;
        /// <summary>
        /// Keyed by alternate-pack family id and never null after construction; when the customer
        /// has no trading partner it is an empty dictionary, so the lookups fall through to item
        /// values.
        /// </summary>
        readonly Dictionary<int, MobileDatabase.Download.PackSizeOverride> _packSizeOverrides;

        public DEXCommInfoForMobileCache(
            MobileCache mobileCache,
            MobileDownload mobileDownload, 
            MobileDatabase.Download.Customer customer, 
            params Order[] orders
            )
        {
            _mobileCache = mobileCache;
            _mobileDownload = mobileDownload;
            _customer = customer;
            // Only customers linked to a trading partner get retailer settings; otherwise
            // RetailerIs4010, SendTotalsInFinalDEXAckToRetailer and ConvertCasesToPacksForEADex
            // stay false and no pack sizes are overridden.
            if (customer.EdiPartnerNid > 0)
            {
                var retailer = mobileDownload.TradingPartner(customer.EdiPartnerNid);
                RetailerIs4010 = retailer.IsDEX4010;
                SendTotalsInFinalDEXAckToRetailer = retailer.SendTotalsInFinalDEXAck;
                _packSizeOverrides = retailer.PackSizeOverrides;
                ConvertCasesToPacksForEADex = retailer.ConvertCasesToPacksForEADex;
            }
            else
            {
                _packSizeOverrides = new Dictionary<int, MobileDatabase.Download.PackSizeOverride>();
            }
            // When no state record matches the ship state, RefuseDEXPriceChanges stays false.
            var state = mobileDownload.State(customer.ShipState);
            RefuseDEXPriceChanges = state != null && state.RefuseDEXPriceChanges;
            // Kept only for GetErrors; because the parameter is params, calling with no orders
            // stores an empty array, not null.
            _orders = orders;
        }

        public bool SendTotalsInFinalDEXAckToRetailer { get; private set; }

        public bool RollAdditionalFeesIntoPrice => _customer.RollAdditionalFeesIntoPrice;

        public bool RefuseDEXPriceChanges { get; private set; }

        public bool RetailerIs4010 { get; private set; }

        public bool ConvertCasesToPacksForEADex { get; private set; }

        public string RetailerDEXCommID => _customer.DEXCommID;

        /// <summary>
        /// Keeps the first nine characters, so a 13-character DUNS+4 such as "123456789ABCD" yields
        /// "123456789". Substring throws when fewer than nine characters are present, which
        /// GetErrors reports as a bad format.
        /// </summary>
        public string RetailerDUNSNumber => _customer.DunsPlusFour.Substring(0, 9);

        public string RetailerLocationNumber => _customer.LocationNum;

        public string GetDistributorDEXCommID(int companyNid)
        {
            return _mobileCache.GetCompanyDEXCommID(companyNid);
        }
        public string GetDistributorDUNSNumber(Order order)
        {
            // With the multi-company plugin, the order's company DUNS is used, falling back to the
            // warehouse DUNS when it is null; otherwise the warehouse DUNS is always used. The
            // first nine characters are then taken.
            return (_mobileCache.IsMultiCompanyPluginInstalled ?
                _mobileDownload.Company(order.CompanyNid).DistributorDUNSNumber ?? _mobileDownload.HandheldRecord.WhseDUNS :
                _mobileDownload.HandheldRecord.WhseDUNS).Substring(0, 9);
        }
        public string GetDistributorLocationNumber(Order order)
        {
            // A null override means the order's item categories map to more than one location, or
            // to none, so the handheld's own location number is used.
            var ret = GetDEXLocationOverride(_mobileCache, _mobileDownload, _customer, new[] { order });
            if (ret == null) ret = _mobileDownload.HandheldRecord.LocationNum;
            return ret;
        }

        public bool IsDeliveryChargePluginInstalled => _mobileCache.IsDeliveryChargePluginInstalled;

        public string GetDexPackNameOrNull(int itemNid)
        {
            return _mobileDownload.ItemRecord(itemNid).DEXPackType;
        }
        public string GetItemRecNameTruncated(int itemNid)
        {
            // Asterisks are removed first; the rest, with a limit of 20, goes to
            // StringHelper.CleanWhiteSpaceAndTruncate.
            return StringHelper.CleanWhiteSpaceAndTruncate(_mobileCache.GetItemInfo(itemNid).RecName.Replace("*", ""), 20);
        }
        public UPC GetCaseUPC(int itemNid)
        {
            return new UPC(_mobileCache.GetItemInfo(itemNid).CaseUPC);
        }
        public UPC GetRetailUPC(int itemNid)
        {
            return new UPC(_mobileCache.GetItemInfo(itemNid).RetailUPC);
        }
        public int GetUnitsPerPack(int itemNid)
        {
            MobileDatabase.Download.PackSizeOverride overrider;
            // The override is looked up by alternate-pack family, so every pack in a family shares
            // one override; without one, the item's own units per pack apply.
            if (_packSizeOverrides.TryGetValue(_mobileCache.GetAltPackFamilyNid(itemNid), out overrider))
                return overrider.UnitsPerPack;
            return _mobileCache.GetItemInfo(itemNid).UnitsPerPack;
        }
        public int GetPacksPerCase(int itemNid)
        {
            MobileDatabase.Download.PackSizeOverride overrider;
            // Uses the same family-keyed override as GetUnitsPerPack, so the two sizes always come
            // from the same source.
            if (_packSizeOverrides.TryGetValue(_mobileCache.GetAltPackFamilyNid(itemNid), out overrider))
                return overrider.PacksPerCase;
            return _mobileCache.GetItemInfo(itemNid).PacksPerCase;
        }
        public bool GetIsPrimaryPack(int itemNid)
        {
            // An item is its family's primary pack when its alternate-pack family id is its own
            // id.
            return _mobileCache.GetItemInfo(itemNid).AltPackFamilyNid == itemNid; 
        }

        /// <summary>
        /// The iterator is lazy and reruns every check each time it is enumerated. It yields every
        /// problem found instead of stopping at the first.
        /// </summary>
        public IEnumerable<string> GetErrors()
        {
            foreach (var order in _orders)
            {
                // The limit is int.MaxValue / 100 = 21,474,836.47, the largest amount whose cent
                // count fits in an int. For example, a total of 30,000,000.00 is reported.
                if (order.TotalChargedOrCredited > int.MaxValue / 100.0m)
                {
                    yield return string.Format(
                        "Your invoice total was {0:c}\r\nThe maximum allowable invoice total is {1:c}\r\nThis is typically caused by an incorrect ordered quantity.\r\nYour invoice total must be lower than the maximum value in order to proceed.",
                        order.TotalCharged, int.MaxValue / 100.0m);
                }
            }
            if (String.IsNullOrEmpty(_mobileDownload.HandheldRecord.WhseDUNS))
            {
                yield return "No DUNS number has been set for this handheld's warehouse, so DEXing cannot continue.";
            }
            else if (_mobileDownload.HandheldRecord.WhseDUNS.Length != 9 && _mobileDownload.HandheldRecord.WhseDUNS.Length != 13)
            {
                yield return "The DUNS number for this handheld's warehouse is not properly formatted, so DEXing cannot continue.";
            }
            if (String.IsNullOrEmpty(_mobileDownload.HandheldRecord.DEXCommID))
            {
                yield return "No distributor DEX Comm ID has been set, so DEXing cannot continue.";
            }
            else if (_mobileDownload.HandheldRecord.DEXCommID.Length != 10)
            {
                yield return "The distributor DEX Comm ID is not ten digits, so DEXing cannot continue.";
            }
            if (String.IsNullOrEmpty(_mobileDownload.HandheldRecord.LocationNum))
            {
                yield return "No warehouse location number has been set, so DEXing cannot continue.";
            }
            if (_mobileDownload.HandheldRecord.SigKey == 0)
            {
                yield return "No DEX signature key has been set, so DEXing cannot continue.";
            }
            if (String.IsNullOrEmpty(_customer.DunsPlusFour))
            {
                yield return "No DUNS number has been set for this customer, so DEXing cannot continue.";
            }
            else if (_customer.DunsPlusFour.Length != 9 && _customer.DunsPlusFour.Length != 13)
            {
                yield return "The DUNS number for this customer is not formatted properly, so DEXing cannot continue.";
            }
            if (String.IsNullOrEmpty(_customer.LocationNum))
            {
                yield return "No Location number has been set for this customer, so DEXing cannot continue.";
            }
            if (String.IsNullOrEmpty(_customer.DEXCommID))
            {
                yield return "No DEX Comm ID has been set for this customer, so DEXing cannot continue.";
            }
            else if (_customer.DEXCommID.Length != 10)
            {
                yield return "The DEX Comm ID for this customer is not ten digits, so DEXing cannot continue.";
            }
        }

        /// <summary>
        /// Returns an override only when all orders share one company and every item category on
        /// their lines maps to the same value. Null counts as a distinct value, so categories
        /// mapping to "A" and null give null, while "A" and "A" give "A". With no lines, the result
        /// is null.
        /// </summary>
        static string GetDEXLocationOverride(IDatabaseCache databaseCache, MobileDownload mobileDownload, MobileDatabase.Download.Customer customer, Order[] orders)
        {
            var companyNids = orders.Select(x => x.CompanyNid).Distinct().ToArray();
            var categoryNids = orders.SelectMany(x => x.OrderLines.Select(y => mobileDownload.ItemRecord(y.ItemNid).CategoryNid)).Distinct().ToArray();
            // This is checked only after the category ids are gathered, so an item lookup still
            // runs for each line even when the result will be null.
            if (companyNids.Count() != 1)
                return null;
            var dexLocationOverrides = categoryNids.Select(x => databaseCache.GetDEXLocationOverride(customer.RecNid, companyNids.Single(), x)).Distinct().ToArray();
            if (dexLocationOverrides.Count() > 1)
                return null;
            return dexLocationOverrides.SingleOrDefault();
        }


        /// <summary>
        /// Only lines with a nonzero shipped quantity are checked. Each line yields at most one
        /// error, namely the first failing rule in branch order, and both the item and its family's
        /// primary pack are checked.
        /// </summary>
        public static IEnumerable<NonDEXableOrderLine> GetNonDEXableOrderLines(
            MobileDownload mobileDownload,
            params Order[] orders)
        {
            foreach (var order in orders)
            {
                foreach (var line in order.OrderLines.Where(x => x.QtyShipped != 0))
                {
                    var item = mobileDownload.ItemRecord(line.ItemNid);
                    var altPack = mobileDownload.ItemRecord(item.AltPackFamilyNid);
                    // A non-primary pack also needs its primary pack to have a retail UPC; a
                    // primary pack is compared against itself, so only its own UPC matters.
                    if (item.RetailUPC.IsEmpty || (item.RecNid != altPack.RecNid && altPack.RetailUPC.IsEmpty))
                    {
                        yield return new NonDEXableOrderLine(line, NonDEXableOrderLine.eLineErrorType.NoUPC);
                    }
                    else if (!item.RetailUPC.IsEmpty && item.RetailUPC.Value.Length != 12)
                    {
                        yield return new NonDEXableOrderLine(line, NonDEXableOrderLine.eLineErrorType.BadUPC);
                    }
                    else if (!altPack.RetailUPC.IsEmpty && altPack.RetailUPC.Value.Length != 12)
                    {
                        yield return new NonDEXableOrderLine(line, NonDEXableOrderLine.eLineErrorType.BadUPC);
                    }
                    else if (item.DEXPackType == "NONE")
                    {
                        yield return new NonDEXableOrderLine(line, NonDEXableOrderLine.eLineErrorType.NoPackMapping);
                    }
                    else if (item.DEXPackType == "CA" && (item.CaseUPC.IsEmpty || item.RecNid != altPack.RecNid && altPack.CaseUPC.IsEmpty))
                    {
                        yield return new NonDEXableOrderLine(line, NonDEXableOrderLine.eLineErrorType.NoCaseUPC);
                    }
                    else if (item.DEXPackType == "CA" && !item.CaseUPC.IsEmpty && item.CaseUPC.Value.Length != 12)
                    {
                        yield return new NonDEXableOrderLine(line, NonDEXableOrderLine.eLineErrorType.BadCaseUPC);
                    }
                    else if (item.DEXPackType == "CA" && !altPack.CaseUPC.IsEmpty && altPack.CaseUPC.Value.Length != 12)
                    {
                        yield return new NonDEXableOrderLine(line, NonDEXableOrderLine.eLineErrorType.BadCaseUPC);
                    }
                }
            }
        }

        /// <summary>
        /// Pairs a rejected order line with the single rule it failed, as produced by
        /// GetNonDEXableOrderLines.
        /// </summary>
        public class NonDEXableOrderLine
        {
            public OrderLine Line { get; private set; }
            public eLineErrorType ErrorType { get; private set; }

            public NonDEXableOrderLine(OrderLine line, eLineErrorType errorType)
            {
                Line = line;
                ErrorType = errorType;
            }
            public enum eLineErrorType
            {
                NoUPC,
                BadUPC,
                NoCaseUPC,
                BadCaseUPC,
                NoPackMapping,
            }
        }

    }
}
