/*
 * Turns one downloaded item row into an object that the mobile client uses for selling, pricing
 * and stock display. The constructor reads fields from a FieldScanner in a fixed order. It keeps
 * most numbers as scaled integers, packs the flag string into one 64-bit bitfield and derives the
 * item's sell category. ShrinkItems must then run over the full item table before pack-family data
 * is read. It points every alternate pack at its primary pack and shares that pack's
 * PrimaryPackInfo, names and descriptions. It also interns repeated strings and reorders some item
 * names.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using sollevik;
using sollevik.PricingLogic;

namespace MobileDatabase.Download
{
    /// <summary>
    /// A record stands for either a primary pack or an alternate pack of one pack family, linked by
    /// AltPackFamilyNid. Conversions between the two sizes go through AltPackCasecount and
    /// AltPackIsFractionOfPrimaryPack.
    /// </summary>
    public class ItemRecord : PlusOptionRecord, CachedItem, IRecNid
    {
        private string packName = "";
        /// <summary>
        /// Deposit amounts are stored times 10000 and scaled back in the Deposit and
        /// SupplierDeposit properties, so 2500 reads as 0.25.
        /// </summary>
        private int deposit;
        private int supplierDeposit;
        private int itemWeight;
        /// <summary>
        /// Scaled by 10000 like the money fields: 240000 means 24 primary packs.
        /// </summary>
        private int nbrPrimaryPacks;
        /// <summary>
        /// Stays null unless the row had at least one non-empty wine value, so items that are not
        /// wine carry no WineInfo object.
        /// </summary>
        private WineInfo wineInfo;

        /// <summary>
        /// 1 = Yes, it is in our warehouse.
        /// 2 = No, it is not in our warehouse, but is available to be bought.
        /// 3 = No, it is not in our warehouse, but is available to be bought, and once bought it is shipped to us.
        /// 4 = No, it is not in our warehouse, and our warehouse has nothing to do with this item.
        /// </summary>
        private int warehouseLevel;

        /// <summary>
        /// This applies to warehouse item 3 (from above) which means that once it is ordered by our warehouse, 
        /// it is shipped to us. This is the number that we have bought but not received yet.
        /// </summary>
        private int qtyBought_NotReceived;

        private int closeDateLevel;

        private byte dateCodeLabelFormat;

        private int truckLevel;

        private int weightOrMeasure;

        /// <summary>
        /// Scaled by 10000 and exposed through LoadedCost.
        /// </summary>
        private int loadedCost;

        //default price
        private int defaultPricePrior = -1;
        /// <summary>
        /// ShortDate.MinValue marks "no date"; the public property turns it into null.
        /// </summary>
        private ShortDate defaultPriceEffectiveDate = ShortDate.MinValue;
        /// <summary>
        /// -1 marks "no price". Any other value is the price times 10000, and the constructor
        /// replaces the -1 only when the downloaded text is non-empty.
        /// </summary>
        private int defaultPrice = -1;


        //price2
        private ShortDate defaultPrice2EffectiveDate = ShortDate.MinValue;
        private int defaultPrice2 = -1;

        private int gallonsPerCase;
        private int litersPerCase;

        private int onHand;
        private int committed;
        private string stockLocation;
        private string backStockLocation;

        private int itemPickSeq;
        private string fullDescription = "";


        /// <summary>
        /// Bitfield filled by ParseFlags. Bit n holds the flag at character n of the downloaded
        /// flag string, from 1 (CanBuy) up to 2^37 (BillingCodeIsForCustomerWeb).
        /// </summary>
        private long ItemFlags;


        /// <summary>
        /// Null when the row lists no alternate packs. Otherwise the first entry is this item's own
        /// RecNid, followed by the listed nids.
        /// </summary>
        int[] AltPackNids;

        /// <summary>
        /// Counts, across all records, how many constructors kept a WineInfo object.
        /// </summary>
        public static int zzzWineInfos;

        /// <summary>
        /// Replaced by the primary pack's instance in ShrinkItems, so all packs of one family then
        /// share a single PrimaryPackInfo.
        /// </summary>
        private PrimaryPackInfo ppi = new PrimaryPackInfo();

        public ItemRecord()
        {
        }

        /// <summary>
        /// Moves the leading token of a name to the end. Only items with a CokePackSize or
        /// CokeSalesUnit value are changed; other names come back unchanged.
        /// </summary>
        string GetCokeRecName(string recName)
        {
            if (CokePackSize == null && CokeSalesUnit == null)
                return recName;

            //we will have a recName like: "97 RUM1803 - 50ML BAS PINA COLADA"
            //first get package size, recname will always have space than size: "97"
            int i = recName.IndexOf(' ');
            // Bails out when the first space is missing (-1) or at position 0, or when fewer
            // than two characters follow it, so only names with a non-empty leading token are
            // rearranged.
            if (i < 1 || i + 2 >= recName.Length)  //too short?  something wrong here, bail out
                return recName;                     //the '+2' is because we need 2 additional chars past the space: 10 " -" <-- after space are dashes in real name


            string size = recName.Substring(0, i);      //get the package size (normally a number)                            
            string rest = recName.Substring(i + 1);     //get the rest

            // Traced on the sample above: size is "97", rest is "RUM1803 - 50ML BAS PINA COLADA",
            // and the result is "RUM1803 - 50ML BAS PINA COLADA 97".
            return rest + " " + size;
        }



        /// <summary>
        /// Null after construction. ShrinkItems sets it to the item itself, then to the family's
        /// primary record for alternate packs whose primary is present.
        /// </summary>
        public ItemRecord PrimaryPack { get; private set; }

        /// <summary>
        /// Same number as RecNid, exposed under the name the pricing interface uses.
        /// </summary>
        public int ItemNid => base.RecNid;

        /// <summary>
        /// These CachedItem members return fixed zero, false or null values; nothing in this class
        /// stores freight, discount or cost data for them.
        /// </summary>
        public decimal EstimatedFreight => default;

        public decimal StandardDisc => default;

        public bool IsAutoCost => false;

        public decimal AutoCost => default;

        public ShortDate? ManualCostEffectiveDate => null;

        public decimal ManualCostPrior => default;

        public ShortDate? ManualCost2EffectiveDate => null;

        public decimal ManualCost2 => default;

        public decimal ManualCost => default;

        public int XTaxClassNid => 0;

        /// <summary>
        /// Filled by the constructor and never null afterwards; an empty dictionary means the row
        /// had no per-pallet-size values.
        /// </summary>
        public Dictionary<int, int> CasesPerLayerByPalletSizeNid { get; private set; }

        /// <summary>
        /// Example: a stored 5000 gives 0.5 primary packs.
        /// </summary>
        public decimal NbrPrimaryPacks => nbrPrimaryPacks / (decimal)10000;

        /// <summary>
        /// The constructor has already resolved this value: 0 when the deposit flag is off, and the
        /// item deposit when the supplier value was 0.
        /// </summary>
        public decimal SupplierDeposit => supplierDeposit / (decimal)10000;

        public string PackName
        {
            get
            {
                // A downloaded pack name always wins. Otherwise a count name is built from
                // NbrPrimaryPacks, so 0.5 gives ".50ct" and 24 gives "24ct".
                if (!string.IsNullOrEmpty(packName))
                    return packName;

                //kind of generic packname, replaced by this anyways if possible, else use this generic packname
                if (NbrPrimaryPacks < 1)
                    return NbrPrimaryPacks.ToString(".00") + "ct";            //no leading 0's
                else
                    return NbrPrimaryPacks.ToString("0") + "ct";              //no leading 0's
            }
            // Internal so ShrinkItems can swap in an interned copy of the same text.
            internal set { packName = value; }
        }

        /// <summary>
        /// Stored times 10000, so 12000 reads as 1.2.
        /// </summary>
        public decimal Deposit => deposit / (decimal)10000;

        /// <summary>
        /// Stored times 100 rather than 10000, so 2550 reads as 25.5.
        /// </summary>
        public decimal ItemWeight => itemWeight / (decimal)100;

        public enum DEXPackName
        {
            NONE,
            CA,
            CT,
            EA,
            DZ,
            GA,
            KE,
            KG,
            LB,
            PK,
            PL,
            TK,
            UN,
            BX
        }

        /// <summary>
        /// Exactly one category per item, chosen once by GetSellCategory at the end of ParseFlags.
        /// </summary>
        public enum eSellCategory : byte
        {
            IsBillingCode,
            IsNonAlcoholic,
            IsBeer,
            IsWine,
            IsEmpty,
            IsDunnage,
            IsPart,
            IsPOS,
            IsRawGoods,
            IsTapHandle,
            IsGas,
            IsCraftBeer,
            IsLiquor,
        }

        /// <summary>
        /// Computed when the flags are parsed and never recomputed, since the flags cannot change
        /// afterwards.
        /// </summary>
        public eSellCategory SellCategory { get; private set; }

        /// <summary>
        /// The order of the tests decides ties. An item flagged both billing code and dunnage
        /// becomes IsDunnage, because non-selling kinds are tested first. Only alcohol items reach
        /// the wine, gas, craft beer and liquor tests, and an alcohol item with none of those flags
        /// falls back to IsBeer.
        /// </summary>
        eSellCategory GetSellCategory()
        {
            if (IsDunnage) return eSellCategory.IsDunnage;
            if (IsEmpty) return eSellCategory.IsEmpty;
            if (IsPart) return eSellCategory.IsPart;
            if (IsPOS) return eSellCategory.IsPOS;
            if (IsRawGoods) return eSellCategory.IsRawGoods;
            if (IsTapHandle) return eSellCategory.IsTapHandle;
            if (IsBillingCode) return eSellCategory.IsBillingCode;
            // A wine flag without the alcohol flag still ends here as IsNonAlcoholic, because this
            // test comes before the wine test.
            if (!IsAlcohol) return eSellCategory.IsNonAlcoholic;
            if (IsWine) return eSellCategory.IsWine;
            if (IsGas) return eSellCategory.IsGas;
            if (IsCraftBeer) return eSellCategory.IsCraftBeer;
            if (IsLiquor) return eSellCategory.IsLiquor;
            return eSellCategory.IsBeer;
        }

        /// <summary>
        /// Each flag property tests one bit of ItemFlags; the bit value is 2 to the power of the
        /// flag's position in the string that ParseFlags reads.
        /// </summary>
        public bool CanBuy => 0 != (ItemFlags & 1);

        public bool CanIssue => 0 != (ItemFlags & 2);

        public bool CanSell => 0 != (ItemFlags & 4);

        public bool IsPart => 0 != (ItemFlags & 8);

        public bool IsBillingCode => 0 != (ItemFlags & 16);

        public bool CanOverrideRecName => 0 != (ItemFlags & 32);

        public bool IsSerialized => 0 != (ItemFlags & 64);

        public bool DepositIsSupplierOriginated => 0 != (ItemFlags & 128);

        public bool IsAlcohol => 0 != (ItemFlags & 256);

        public bool IsEmpty => 0 != (ItemFlags & 512);

        public bool IsKeg => 0 != (ItemFlags & 1024);

        public bool IsCase => 0 != (ItemFlags & 2048);

        public bool SellOnlyViaAllocations => 0 != (ItemFlags & 4096);

        public bool IDOR => 0 != (ItemFlags & 8192);

        public bool DateCodeTrackingRequired => 0 != (ItemFlags & 16384);

        public bool DateCodeIsSellByDate => 0 != (ItemFlags & 32768);

        public bool IsTapHandle => 0 != (ItemFlags & 65536);

        public bool CanSample => 0 != (ItemFlags & 131072);

        public bool IsPOS => 0 != (ItemFlags & 262144);

        public bool RequiresPOSNote => 0 != (ItemFlags & 524288);




        public bool TrackPOS => 0 != (ItemFlags & 1048576);

        public bool IsDunnage => (ItemFlags & 2097152) != 0;

        public bool EnableStoreLevelDatecodeRecording => (ItemFlags & 4194304) != 0;

        public bool IsWine => (ItemFlags & 8388608) != 0;
        public bool IsRedBull => (ItemFlags & 16777216) != 0;
        public bool IsRawGoods => 0 != (ItemFlags & 33554432);

        public bool BillingCodeAllowsPriceChanges => 0 != (ItemFlags & 67108864);

        public bool BillingCodeIsForCredit => 0 != (ItemFlags & 134217728);

        public bool BillingCodeIsForCharge => 0 != (ItemFlags & 268435456);

        public bool BillingCodeIsWhilePreselling => 0 != (ItemFlags & 536870912);

        public bool BillingCodeIsWhileDelivering => 0 != (ItemFlags & 1073741824);

        /// <summary>
        /// Bits from 2^31 upward need the long ItemFlags, because they do not fit in an int.
        /// </summary>
        public bool InventoryPOS => 0 != (ItemFlags & 2147483648);

        public bool IsGas => 0 != (ItemFlags & 4294967296);


        public bool IgnoresBrandFamilyCanBuyRestriction => 0 != (ItemFlags & 8589934592);


        public bool IsCraftBeer => 0 != (ItemFlags & 17179869184);

        public bool IsLiquor => 0 != (ItemFlags & 34359738368);

        public bool ActiveFlag => 0 != (ItemFlags & 68719476736);

        public bool BillingCodeIsForCustomerWeb => 0 != (ItemFlags & 137438953472);

        /// <summary>
        /// Reads the cached SellCategory, so an item whose category resolved to wine or liquor is
        /// false even if it is also alcohol.
        /// </summary>
        public bool IsBeerOrCraftBeer => SellCategory == eSellCategory.IsBeer || SellCategory == eSellCategory.IsCraftBeer;

        /// <summary>
        /// Every check must pass. The item must be active and sellable, and flagged for credits
        /// (pickup or credit orders) or for charges (all other orders). It must also be allowed for
        /// the order-type group below.
        /// </summary>
        public bool IsBillingCodeUsableOnThisOrder(eOrderTypeOnMobileDevice orderTypeOnMobileDevice, bool isPickupOrCredit)
        {
            if (!ActiveFlag)
                return false;

            if (!CanSell)
                return false;

            // Example: a billing code with the credit bit cleared fails here for any pickup or
            // credit order, whatever the order type.
            if (isPickupOrCredit)
            {
                if (!BillingCodeIsForCredit)
                    return false;
            }
            else
            {
                if (!BillingCodeIsForCharge)
                    return false;
            }


            // Presale-type orders need the preselling bit and delivery-type orders need the
            // delivering bit. InMarket orders always reject, and order types not named here reach
            // the final true.
            switch (orderTypeOnMobileDevice)
            {
                case eOrderTypeOnMobileDevice.Presale:
                case eOrderTypeOnMobileDevice.OrderRequest:
                case eOrderTypeOnMobileDevice.HotShotOrderRequest:
                    if (!BillingCodeIsWhilePreselling)
                        return false;
                    break;

                case eOrderTypeOnMobileDevice.Delivery:
                case eOrderTypeOnMobileDevice.DirectSwap:
                case eOrderTypeOnMobileDevice.Offtruck:
                    if (!BillingCodeIsWhileDelivering)
                        return false;
                    break;

                case eOrderTypeOnMobileDevice.InMarket:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The wine accessors return 0 for ids and null for text when the row had no wine data, so
        /// callers need no null check of their own.
        /// </summary>
        public int WineAppellationNid
        {
            get
            {
                if (wineInfo == null)
                    return 0;
                else
                    return wineInfo.wineAppellationNid;
            }
        }

        public int WineCharacterNid
        {
            get
            {
                if (wineInfo == null)
                    return 0;
                else
                    return wineInfo.wineCharacterNid;
            }
        }

        public int WineClassificationNid
        {
            get
            {
                if (wineInfo == null)
                    return 0;
                else
                    return wineInfo.wineClassificationNid;
            }
        }

        public int WineColorNid
        {
            get
            {
                if (wineInfo == null)
                    return 0;
                else
                    return wineInfo.wineColorNid;
            }
        }

        public int CountryNid
        {
            get
            {
                if (wineInfo == null)
                    return 0;
                else
                    return wineInfo.countryNid;
            }
        }

        public int WineRegionNid
        {
            get
            {
                if (wineInfo == null)
                    return 0;
                else
                    return wineInfo.wineRegionNid;
            }
        }

        public int WineTypeNid
        {
            get
            {
                if (wineInfo == null)
                    return 0;
                else
                    return wineInfo.wineTypeNid;
            }
        }

        public int WineVarietalNid
        {
            get
            {
                if (wineInfo == null)
                    return 0;
                else
                    return wineInfo.wineVarietalNid;
            }
        }


        public string WineScore1
        {
            get
            {
                if (wineInfo == null)
                    return null;
                else
                    return wineInfo.wineScore1;
            }
        }

        public string WineScore2
        {
            get
            {
                if (wineInfo == null)
                    return null;
                else
                    return wineInfo.wineScore2;
            }
        }

        public string WineVintage
        {
            get
            {
                if (wineInfo == null)
                    return null;
                else
                    return wineInfo.wineVintage;
            }
        }


        /// <summary>
        /// Holds the wine columns of one row. It is only attached to a record when IsZero is false.
        /// </summary>
        class WineInfo
        {
            public int wineAppellationNid { get; set; }
            public int wineCharacterNid { get; set; }
            public int wineClassificationNid { get; set; }
            public int wineColorNid { get; set; }
            public int countryNid { get; set; }
            public int wineRegionNid { get; set; }
            public int wineTypeNid { get; set; }
            public int wineVarietalNid { get; set; }
            public string wineScore1 { get; set; }
            public string wineScore2 { get; set; }
            public string wineVintage { get; set; }

            /// <summary>
            /// True only when all eight ids are 0 and all three text values are null or empty; one
            /// non-empty value keeps the object.
            /// </summary>
            public bool IsZero
            {
                get
                {
                    if (wineAppellationNid != 0) return false;
                    if (wineCharacterNid != 0) return false;
                    if (wineClassificationNid != 0) return false;
                    if (wineColorNid != 0) return false;
                    if (countryNid != 0) return false;
                    if (wineRegionNid != 0) return false;
                    if (wineTypeNid != 0) return false;
                    if (wineVarietalNid != 0) return false;
                    if (!string.IsNullOrEmpty(wineScore1)) return false;
                    if (!string.IsNullOrEmpty(wineScore2)) return false;
                    if (!string.IsNullOrEmpty(wineVintage)) return false;
                    return true;
                }
            }
        }

        /// <summary>
        /// Never 0 after construction: a downloaded 0 is replaced by the item's own RecNid, which
        /// makes the item its own primary pack.
        /// </summary>
        public int AltPackFamilyNid { get; private set; }

        public int AltPackSequence { get; private set; }

        public int AltPackCasecount { get; private set; }

        /// <summary>
        /// True means AltPackCasecount of these packs make one primary pack; false means one of
        /// these packs holds AltPackCasecount primary packs.
        /// </summary>
        public bool AltPackIsFractionOfPrimaryPack { get; private set; }




        /// <summary>
        /// Wraps a quantity with this item's pack ratio, so CaseQty can express it in case terms.
        /// </summary>
        public CaseQty GetCaseQty(int Qty)
        {
            return new CaseQty(Qty, AltPackIsFractionOfPrimaryPack, AltPackCasecount);
        }

        /// <summary>
        /// Converts a CaseQty back to a count of this pack. It multiplies by AltPackCasecount for
        /// fractional packs and divides for multi-case packs. A ratio of 1 returns the value
        /// unconverted.
        /// </summary>
        public int GetFromCaseQty(CaseQty qty)
        {
            if (AltPackCasecount == 1)
                return (int)qty;

            double q;

            // Example with AltPackCasecount 24: a fractional pack turns 2 into 48, while a
            // multi-case pack turns 50 into 50 / 24, about 2.08.
            if (AltPackIsFractionOfPrimaryPack)
                q = (double)qty * AltPackCasecount;
            else
                q = (double)qty / AltPackCasecount;

            // Truncation drops the fraction, so the 2.08 above becomes 2, and 0.9 would become 0.
            return (int)q;      //cast to int to truncate, not round
        }

        /// <summary>
        /// The only way to tell if this item is the actual primary pack of its family is if it's ItemNid == AltPackFamilyNid.
        /// </summary>
        public bool IsPrimaryPack => AltPackFamilyNid == RecNid;

        /// <summary>
        /// Always the opposite of IsPrimaryPack. It can change when ShrinkItems makes an item with
        /// an absent primary its own primary.
        /// </summary>
        public bool IsAltPack => AltPackFamilyNid != RecNid;



        /// <summary>
        /// Stored times 1000, so 750 reads as 0.75.
        /// </summary>
        public decimal WeightOrMeasure => weightOrMeasure / 1000m;

        public int WarehouseLevel => warehouseLevel;

        public int QtyBought_NotReceived => qtyBought_NotReceived;


        public int CloseDateLevel => closeDateLevel;

        public byte DateCodeLabelFormat => dateCodeLabelFormat;

        public int TruckLevel => truckLevel;



        /// <summary>
        /// Stored times 10000, so 185000 reads as 18.5.
        /// </summary>
        public decimal LoadedCost => loadedCost / 10000m;


        /// <summary>
        /// prior default price in the price1 slot
        /// </summary>
        public decimal? DefaultPricePrior => defaultPricePrior == -1 ? (decimal?)null : (defaultPricePrior / 10000m);

        /// <summary>
        /// MinValue, the default when the downloaded date was not positive, reads as null.
        /// </summary>
        public ShortDate? DefaultPriceEffectiveDate => defaultPriceEffectiveDate == ShortDate.MinValue ? (ShortDate?)null : defaultPriceEffectiveDate;

        /// <summary>
        /// item current price1
        /// </summary>
        public decimal? DefaultPrice => defaultPrice == -1 ? (decimal?)null : (defaultPrice / 10000m);


        /// <summary>
        /// Stays null unless the constructor received a positive date number for price 2.
        /// </summary>
        public ShortDate? DefaultPrice2EffectiveDate => defaultPrice2EffectiveDate == ShortDate.MinValue ? (ShortDate?)null : defaultPrice2EffectiveDate;


        /// <summary>
        /// item current price2
        /// </summary>
        public decimal? DefaultPrice2 => defaultPrice2 == -1 ? (decimal?)null : (defaultPrice2 / 10000m);


        public List<NumericStringLong> Barcodes { get; internal set; }

        /// <summary>
        /// Stored times 10000, so 22500 reads as 2.25 gallons.
        /// </summary>
        public decimal GallonsPerCase => gallonsPerCase / 10000m;

        /// <summary>
        /// Alternate packs report their primary pack's value, so PrimaryPack must have been set by
        /// ShrinkItems before this is read. A primary pack uses its own liters when non-zero, else
        /// converts its gallons to liters.
        /// </summary>
        public decimal LitersPerCase
        {
            get
            {
                if (!IsPrimaryPack)
                    return PrimaryPack.LitersPerCase;

                if (litersPerCase != 0)
                    return litersPerCase / 10000m;

                // Example: 2.25 gallons and no liter value gives 2.25 × 3.78541, about 8.517
                // liters.
                return GallonsPerCase * 3.78541m;
            }
        }

        /// <summary>
        /// Case equivalents (288 oz) for this item after factoring in the alt pack size.
        /// </summary>
        public decimal GetCaseEquivForThisAltPack()
        {
            // Converts gallons to ounces (128 per gallon) and divides by the 288-ounce case
            // equivalent, keeping the 10000 scale. Example: 22500 (2.25 gallons) × 128 / 288 =
            // 10000, which is 1.0 case equivalent. Integer division truncates any remainder.
            long case128 = gallonsPerCase * 128 / 288;

            if (AltPackCasecount > 1)
            {
                if (AltPackIsFractionOfPrimaryPack)
                    case128 /= AltPackCasecount;
                else
                    case128 *= AltPackCasecount;
            }

            // Example: with the 10000 above and a fractional pack of 4, the value becomes 2500,
            // returned as 0.25.
            return case128 / 10000m;
        }

        /// <summary>
        /// Same arithmetic as GetCaseEquivForThisAltPack, with the 10000 scale removed as a double
        /// instead of a decimal.
        /// </summary>
        public double GetCaseEquivForThisAltPackAsDouble()
        {
            long case128 = gallonsPerCase * 128 / 288;

            if (AltPackCasecount > 1)
            {
                if (AltPackIsFractionOfPrimaryPack)
                    case128 /= AltPackCasecount;
                else
                    case128 *= AltPackCasecount;
            }

            return case128 / 10000d;
        }

        /// <summary>
        /// Example with AltPackCasecount 24: a fractional pack turns 12 into 0.5 primary packs, and
        /// a multi-case pack turns 2 into 48. A count of 1 returns qty as is.
        /// </summary>
        public double GetPrimaryPackQtyFromAltPackQty(double qty)
        {
            if (AltPackCasecount > 1)
            {
                if (AltPackIsFractionOfPrimaryPack)
                    return qty / AltPackCasecount;
                else
                    return qty * AltPackCasecount;
            }
            else
                return qty;
        }

        /// <summary>
        /// Inverse of GetPrimaryPackQtyFromAltPackQty, so converting one way and back returns the
        /// start value, apart from floating-point rounding.
        /// </summary>
        public double GetAltPackQtyFromPrimaryPackQty(double qty)
        {
            if (AltPackCasecount > 1)
            {
                if (AltPackIsFractionOfPrimaryPack)
                    return qty * AltPackCasecount;
                else
                    return qty / AltPackCasecount;
            }
            else
                return qty;
        }




        public int OnHand => onHand;

        public int Committed => committed;


        /// <summary>
        /// The getter turns a null location into an empty string, so callers never receive null.
        /// </summary>
        public string StockLocation
        {
            get
            {
                return stockLocation == null ? string.Empty : stockLocation;
            }
            private set { stockLocation = value; }
        }

        public string BackStockLocation
        {
            get
            {
                return backStockLocation == null ? string.Empty : backStockLocation;
            }
            private set { backStockLocation = value; }
        }

        public int ItemPickSeq => itemPickSeq;

        public string FullDescription { get { return fullDescription; } private set { fullDescription = value; } }

        byte dexPackType { get; set; }
        /// <summary>
        /// Names the DEXPackName member for the stored byte; a byte with no matching member comes
        /// back as its number in text form.
        /// </summary>
        public string DEXPackType => ((DEXPackName)dexPackType).ToString();

        public string CokePackSize { get; private set; }

        public string CokeSalesUnit { get; private set; }

        public int ContainerNid { get; private set; }

        public int ItemDeliverySequence { get; set; }


        /// <summary>
        /// A family-less item answers with a one-element array holding its own RecNid. Otherwise
        /// the stored array already starts with RecNid.
        /// </summary>
        public int[] GetAltPackNids()
        {
            if (AltPackNids == null)
                return new int[] { RecNid };
            else
                return AltPackNids;
        }



        /// <summary>
        /// The fetch order must match the field order of the downloaded row exactly. Each Fetch
        /// call consumes the next field, so adding, removing or moving one shifts every later
        /// field. Price texts and dates are read into locals first and converted after the last
        /// positional read.
        /// </summary>
        internal ItemRecord(FieldScanner rr) : base(rr)
        {
            // PrimaryPackInfo values go into this item's own ppi object. ShrinkItems later
            // replaces it with the primary pack's instance for alternate packs.
            ppi.PackageNid = rr.FetchInt();
            ppi.BrandNid = rr.FetchInt();
            ppi.CategoryNid = rr.FetchInt();
            ppi.TaxClassNid = rr.FetchInt();
            packName = rr.FetchField();
            string tmp_DefaultPrice = rr.FetchField();

            deposit = rr.FetchInt();
            itemWeight = rr.FetchInt();
            ppi.OutOfStockDate = rr.FetchNullableShortDate();

            ParseFlags(rr.FetchField());

            // A comma-separated list of alternate pack nids, parsed with the invariant culture.
            var strAlts = rr.FetchField();
            if (!string.IsNullOrEmpty(strAlts))
            {
                var l = new List<int>() { RecNid };
                // Example: RecNid 10 with "12,15" stores [10, 12, 15].
                l.AddRange(strAlts.Split(',').Select(x => int.Parse(x, CultureInfo.InvariantCulture)));
                AltPackNids = l.ToArray();
            }
            else
            {
                AltPackNids = null;
            }


            int fam = rr.FetchInt();
            // 0 in the row means the item heads its own family.
            AltPackFamilyNid = fam == 0 ? RecNid : fam;

            AltPackSequence = rr.FetchInt();
            AltPackCasecount = rr.FetchInt();
            AltPackIsFractionOfPrimaryPack = rr.FetchBool();
            // A ratio of 0 becomes 1, so the later conversions neither divide by zero nor zero out
            // quantities.
            if (AltPackCasecount == 0) AltPackCasecount = 1;

            ppi.PriceBasisNid = rr.FetchInt();

            weightOrMeasure = rr.FetchInt();


            warehouseLevel = rr.FetchInt();

            qtyBought_NotReceived = rr.FetchInt();


            truckLevel = rr.FetchInt();






            loadedCost = rr.FetchInt();

            // Effective dates arrive as integers; only positive values are turned into ShortDate
            // further down.
            int Tmp_DefaultPriceEffectiveDate = rr.FetchInt();

            int Tmp_DefaultPrice2EffectiveDate = rr.FetchInt();

            string tmp_DefaultPricePrior = rr.FetchField();


            string tmp_DefaultPrice2 = rr.FetchField();


            //min order qty
            rr.FetchInt();

            // The FetchInt just above throws away the minimum order quantity, but it is still
            // needed so this read lands on gallons per case.
            gallonsPerCase = rr.FetchInt();

            onHand = rr.FetchInt();
            committed = rr.FetchInt();

            ppi.ProductClassNid = rr.FetchInt();
            ppi.RetailUPC = (NumericStringLong)rr.FetchNullableString();

            ppi.DefaultReturnReasonNid = rr.FetchInt();

            ItemDeliverySequence = rr.FetchInt();

            // An empty price text keeps the -1 field value, so the matching public property
            // reports null.
            if (!string.IsNullOrEmpty(tmp_DefaultPrice))
                defaultPrice = int.Parse(tmp_DefaultPrice, CultureInfo.InvariantCulture);

            if (!string.IsNullOrEmpty(tmp_DefaultPrice2))
                defaultPrice2 = int.Parse(tmp_DefaultPrice2, CultureInfo.InvariantCulture);

            if (!string.IsNullOrEmpty(tmp_DefaultPricePrior))
                defaultPricePrior = int.Parse(tmp_DefaultPricePrior, CultureInfo.InvariantCulture);

            if (Tmp_DefaultPriceEffectiveDate > 0)
                defaultPriceEffectiveDate = new ShortDate(Tmp_DefaultPriceEffectiveDate);

            if (Tmp_DefaultPrice2EffectiveDate > 0)
                defaultPrice2EffectiveDate = new ShortDate(Tmp_DefaultPrice2EffectiveDate);




            // The supplier deposit is resolved against the flags already parsed: flag off gives 0,
            // and flag on with 0 copies the item deposit.
            supplierDeposit = rr.FetchInt();
            if (DepositIsSupplierOriginated == false)       //it's not a deposit thats from a supplier, so it will be the items deposit
                supplierDeposit = 0;
            else if (supplierDeposit == 0)                  //if blank, then supplier deposit is the same as the item deposit
                supplierDeposit = deposit;


            stockLocation = rr.FetchNullableString();
            backStockLocation = rr.FetchNullableString();

            itemPickSeq = rr.FetchInt();

            nbrPrimaryPacks = rr.FetchInt();
            ppi.PacksPerCase = (short)rr.FetchInt();

            fullDescription = rr.FetchNullableString();
            // An empty description falls back to the record name, so FullDescription is never
            // empty for a record with a name.
            if (string.IsNullOrEmpty(fullDescription))
                fullDescription = RecName;

            ppi.CrvContainerTypeNid = rr.FetchInt();
            ppi.UnitsPerPack = (short)rr.FetchInt();


            // All eleven wine fields are read even for non-wine rows, so that the fields after
            // them stay aligned.
            WineInfo info = new WineInfo();
            info.wineAppellationNid = rr.FetchInt();
            info.wineCharacterNid = rr.FetchInt();
            info.wineClassificationNid = rr.FetchInt();
            info.wineColorNid = rr.FetchInt();
            info.countryNid = rr.FetchInt();
            info.wineRegionNid = rr.FetchInt();
            info.wineTypeNid = rr.FetchInt();
            info.wineVarietalNid = rr.FetchInt();
            info.wineScore1 = rr.FetchNullableString();
            info.wineScore2 = rr.FetchNullableString();
            info.wineVintage = rr.FetchNullableString();

            // Rows whose wine fields are all empty keep wineInfo null and leave the counter
            // unchanged.
            if (!info.IsZero)
            {
                wineInfo = info;

                zzzWineInfos++;
            }

            ppi.PrimarySupNid = rr.FetchInt();

            dexPackType = (byte)rr.FetchInt();

            ppi.CaseUPC = (NumericStringLong)rr.FetchNullableString();


            ContainerNid = rr.FetchInt();


            ppi.CompanyNid = rr.FetchInt();
            CokePackSize = rr.FetchNullableString();
            CokeSalesUnit = rr.FetchNullableString();
            closeDateLevel = rr.FetchInt();
            dateCodeLabelFormat = (byte)rr.FetchInt();
            ppi.CasesPerLayer = (short)rr.FetchInt();

            // Expected as "palletSizeNid,cases" pairs joined by ';'.
            var tmpCasesPerLayerByPalletSizeNid = rr.FetchNullableString();
            if (!string.IsNullOrEmpty(tmpCasesPerLayerByPalletSizeNid))
            {
                var lines = tmpCasesPerLayerByPalletSizeNid.Split(';');
                // Example: "1,40;2,30" becomes {1: 40, 2: 30}. A repeated pallet size nid makes
                // ToDictionary throw.
                CasesPerLayerByPalletSizeNid = lines.Select(x => x.Split(',')).ToDictionary(x => int.Parse(x[0]), x => int.Parse(x[1]));
            }
            else
            {
                CasesPerLayerByPalletSizeNid = new Dictionary<int, int>();
            }

            // Last field of the row. LitersPerCase falls back to gallons when this is 0.
            litersPerCase = rr.FetchInt();
        }

        /// <summary>
        /// Billing codes are judged only by IsBillingCodeUsableOnThisOrder. Credits and pickups
        /// need CanIssue, and sales use the sales-territory status. GetSellStatus is called with
        /// false for credits and pickups and with true for sales.
        /// </summary>
        public sollevik.PricingLogic.AuthorizedItemStatus GetAuthorizedItemStatus(OrderCalculatorCache orderCalculatorCache, eOrderTypeOnMobileDevice orderTypeOnMobileDevice, bool isPickupOrCredit)
        {
            if (IsBillingCode)
            {
                if (!IsBillingCodeUsableOnThisOrder(orderTypeOnMobileDevice, isPickupOrCredit))
                    return sollevik.PricingLogic.AuthorizedItemStatus.InelligibleBillingCodeActivityForOrderType;
                else
                    return sollevik.PricingLogic.AuthorizedItemStatus.OK;
            }
            else if (isPickupOrCredit)
            {
                // The territory status is fetched before CanIssue is tested. An item without
                // CanIssue still returns NoCanIssue below.
                var sellStatusFromSalesTerritoryRestrictions = sollevik.PricingLogic.Order.GetSellStatus(orderCalculatorCache, ItemNid, false);

                bool canBuyItem = CanIssue && sellStatusFromSalesTerritoryRestrictions != sollevik.PricingLogic.AuthorizedItemStatus.OK;

                if (!CanIssue)
                    return sollevik.PricingLogic.AuthorizedItemStatus.NoCanIssue;
                else if (canBuyItem)
                    return sollevik.PricingLogic.AuthorizedItemStatus.OK;
                else
                    return sellStatusFromSalesTerritoryRestrictions;
            }
            else
            {
                // For sales the territory status is returned directly, whatever the order type.
                return sollevik.PricingLogic.Order.GetSellStatus(orderCalculatorCache, ItemNid, true);
            }
        }

        /// <summary>
        /// Collapses the detailed status into a yes/no answer; only AuthorizedItemStatus.OK counts.
        /// </summary>
        public bool IsCanSellItem(OrderCalculatorCache orderCalculatorCache, eOrderTypeOnMobileDevice orderTypeOnMobileDevice, bool isPickupOrCredit)
        {
            return GetAuthorizedItemStatus(orderCalculatorCache, orderTypeOnMobileDevice, isPickupOrCredit) == sollevik.PricingLogic.AuthorizedItemStatus.OK;
        }

        /// <summary>
        /// Rejects the special item kinds and inactive items. It does not look at CanSell or at the
        /// order.
        /// </summary>
        public bool IsNormalSellableItem
        {
            get
            {
                if (IsPOS || IsBillingCode || IsPart || !ActiveFlag || IsTapHandle || IsRawGoods || IsEmpty || IsDunnage)
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// Turns the flag string, one '0' or '1' character per flag, into ItemFlags. It only sets
        /// bits, so it relies on ItemFlags starting at zero, which is the case because only the
        /// constructor calls it, once.
        /// </summary>
        private void ParseFlags(string flags)
        {
            // Padding with spaces lets short strings be read up to the last flag at index 37
            // without going out of range. A space counts as false for '1' tests and as true for
            // the "!= '0'" tests.
            flags = flags.PadRight(64);  //pad right pad until we get to the max number of 0's, defaulting to false

            int i = 0;

            // Locals here share names with some flag properties and hide them within this method,
            // so these lines read the string, not ItemFlags.
            bool FlagCanBuy = flags[i++] == '1';
            bool FlagCanIssue = flags[i++] == '1';
            bool FlagCanSell = flags[i++] == '1';
            bool FlagIsPart = flags[i++] == '1';
            bool FlagIsBillingCode = flags[i++] == '1';
            bool FlagCanOverrideRecName = flags[i++] == '1';
            bool FlagIsSerialized = flags[i++] == '1';
            bool DepositIsSupplierOriginated = flags[i++] == '1';
            bool FlagIsAlcohol = flags[i++] == '1';
            bool FlagIsEmpty = flags[i++] == '1';
            bool FlagIsKeg = flags[i++] == '1';
            bool FlagIsCase = flags[i++] == '1';
            bool SellOnlyViaAllocations = flags[i++] == '1';
            bool IDOR = flags[i++] == '1';
            bool DateCodeTrackingRequired = flags[i++] == '1';
            bool DateCodeIsSellByDate = flags[i++] == '1';
            bool FlagIsTapHandle = flags[i++] == '1';
            bool CanSample = flags[i++] == '1';
            bool FlagIsPOS = flags[i++] == '1';
            bool RequiresPOSNote = flags[i++] == '1';
            bool TrackPOS = flags[i++] == '1';
            bool IsDunnage = flags[i++] == '1';
            bool EnableStoreLevelDatecodeRecording = flags[i++] == '1';
            bool FlagIsWine = flags[i++] == '1';
            bool FlagIsRedBull = flags[i++] == '1';
            bool FlagIsRawGoods = flags[i++] == '1';

            //these bits are true unless explicitly set to "0"
            bool BillingCodeAllowsPriceChanges = flags[i++] != '0';
            bool BillingCodeIsForCredit = flags[i++] != '0';
            bool BillingCodeIsForCharge = flags[i++] != '0';
            bool BillingCodeIsWhilePreselling = flags[i++] != '0';
            bool BillingCodeIsWhileDelivering = flags[i++] != '0';

            //this bit is inverted: if the bit is set to "0", then it means true
            bool InventoryPOS = flags[i++] == '0';

            // From here on, normal '1'-means-true parsing resumes.
            bool FlagIsGas = flags[i++] == '1';
            bool FlagIgnoresBrandFamilyCanBuyRestriction = flags[i++] == '1';
            bool FlagIsCraftBeer = flags[i++] == '1';
            bool FlagIsLiquor = flags[i++] == '1';

            //this bit is true unless explicitly set to "0"
            bool FlagIsActive = flags[i++] != '0';

            // Index 37, the final flag. The padding to 64 keeps this read in range.
            bool BillingCodeIsForCustomerWeb = flags[i] == '1';



            // Each flag at string position n sets bit 2^n, matching the masks tested by the flag
            // properties.
            if (FlagCanBuy)
                ItemFlags |= 1;

            if (FlagCanIssue)
                ItemFlags |= 2;

            if (FlagCanSell)
                ItemFlags |= 4;

            if (FlagIsPart)
                ItemFlags |= 8;

            if (FlagIsBillingCode)
                ItemFlags |= 16;

            if (FlagCanOverrideRecName)
                ItemFlags |= 32;

            if (FlagIsSerialized)
                ItemFlags |= 64;

            if (DepositIsSupplierOriginated)
                ItemFlags |= 128;

            if (FlagIsAlcohol)
                ItemFlags |= 256;

            if (FlagIsEmpty)
                ItemFlags |= 512;

            if (FlagIsKeg)
                ItemFlags |= 1024;

            if (FlagIsCase)
                ItemFlags |= 2048;

            if (SellOnlyViaAllocations)
                ItemFlags |= 4096;

            if (IDOR)
                ItemFlags |= 8192;

            if (DateCodeTrackingRequired)
                ItemFlags |= 16384;

            if (DateCodeIsSellByDate)
                ItemFlags |= 32768;

            if (FlagIsTapHandle)
                ItemFlags |= 65536;

            if (CanSample)
                ItemFlags |= 131072;

            if (FlagIsPOS)
                ItemFlags |= 262144;

            if (RequiresPOSNote)
                ItemFlags |= 524288;

            if (TrackPOS)
                ItemFlags |= 1048576;

            if (IsDunnage)
                ItemFlags |= 2097152;

            if (EnableStoreLevelDatecodeRecording)
                ItemFlags |= 4194304;

            if (FlagIsWine)
                ItemFlags |= 8388608;

            if (FlagIsRedBull)
                ItemFlags |= 16777216;

            if (FlagIsRawGoods)
                ItemFlags |= 33554432;

            if (BillingCodeAllowsPriceChanges)
                ItemFlags |= 67108864;

            if (BillingCodeIsForCredit)
                ItemFlags |= 134217728;

            if (BillingCodeIsForCharge)
                ItemFlags |= 268435456;

            if (BillingCodeIsWhilePreselling)
                ItemFlags |= 536870912;

            if (BillingCodeIsWhileDelivering)
                ItemFlags |= 1073741824;

            // This bit ends up set when the character was '0'; a padded space leaves it clear.
            if (InventoryPOS)
                ItemFlags |= 2147483648;

            if (FlagIsGas)
                ItemFlags |= 4294967296;

            if (FlagIgnoresBrandFamilyCanBuyRestriction)
                ItemFlags |= 8589934592;

            if (FlagIsCraftBeer)
                ItemFlags |= 17179869184;

            if (FlagIsLiquor)
                ItemFlags |= 34359738368;

            if (FlagIsActive)
                ItemFlags |= 68719476736;

            if (BillingCodeIsForCustomerWeb)
                ItemFlags |= 137438953472;


            // Runs last because GetSellCategory reads the bits just set.
            SellCategory = GetSellCategory();
        }

        /// <summary>
        /// Collects the pack names of this item's family members that can be sold. The item's own
        /// pack name is included even without CanSell. The set removes duplicate names.
        /// </summary>
        public ICollection<string> GetSalablePackNames(IDatabaseCache databaseCache)
        {
            var altPacks = databaseCache.GetAltPackNids(ItemNid);

            sollevik.HashSet<string> salablePackNames = new sollevik.HashSet<string>();

            foreach (var altPackNid in altPacks)
            {
                var item_iter = databaseCache.GetItemInfo(altPackNid);
                // The own-nid exception makes sure the item being viewed always offers its own
                // pack name.
                if (item_iter.CanSell || altPackNid == ItemNid)
                {
                    salablePackNames.Add(item_iter.PackName);
                }
            }

            return salablePackNames;
        }

        /// <summary>
        /// Unlike GetSalablePackNames, the item's own nid is added only when that pack itself has
        /// CanSample.
        /// </summary>
        public ICollection<int> GetCanSamplePackNids(IDatabaseCache databaseCache)
        {
            var altPacks = databaseCache.GetAltPackNids(ItemNid);

            List<int> salablePackNames = new List<int>();

            foreach (var altPackNid in altPacks)
            {
                var item_iter = databaseCache.GetItemInfo(altPackNid);
                if (item_iter.CanSample)
                {
                    salablePackNames.Add(((IRecNid)item_iter).RecNid);
                }
            }

            return salablePackNames;
        }

        /// <summary>
        /// Must run once over the complete table before pack-family data is used. Pass one sets
        /// each item's PrimaryPack, interns strings and rewrites the names of qualifying primary
        /// packs. Pass two links alternate packs to their primary packs. This order lets alternate
        /// packs copy the already rewritten primary names.
        /// </summary>
        public static void ShrinkItems(RecNidArray<ItemRecord> itemsByItemNid)
        {
            var strings = new Dictionary<string, string>();

            foreach (var item in itemsByItemNid)
            {
                // Default for every item; pass two replaces it for alternate packs whose primary
                // is present.
                item.PrimaryPack = item;

                item.PackName = InternString(strings, item.PackName);
                item.StockLocation = InternString(strings, item.StockLocation);
                item.BackStockLocation = InternString(strings, item.BackStockLocation);
                // Both branches point FullDescription at the RecName instance, so identical text
                // is held once per item.
                if (item.FullDescription == item.RecName)
                    item.FullDescription = item.RecName;
                else if (string.IsNullOrEmpty(item.FullDescription))
                    item.FullDescription = item.RecName;


                // Only primary packs are renamed; their alternate packs take the new name in pass
                // two.
                if (item.ItemNid == item.AltPackFamilyNid && MobileDownload.FixupCokeItemRecNames)
                {

                    //coke items have a lovely recname, all wrong so let's see if they are coke items and if so, swizzle around the recname into a better orientation for the mobile users
                    if (item.CokePackSize != null || item.CokeSalesUnit != null)
                    {
                        string correctedRecName = item.GetCokeRecName(item.RecName);

                        // A description that matched the old name follows the rename. A separately
                        // downloaded description is kept.
                        if (item.FullDescription == item.RecName)
                            item.FullDescription = item.RecName = correctedRecName;
                        else
                            item.RecName = correctedRecName;
                    }
                }
            }


            // Where is evaluated lazily, so an item that pass two turns into its own primary is
            // still processed this once.
            foreach (var item in itemsByItemNid.Where(x => x.ItemNid != x.AltPackFamilyNid))
            {
                // Looks up the family's primary record by nid in the same table.
                if (!itemsByItemNid.TryGetValue(item.AltPackFamilyNid, out var prim))
                {
                    //just copy this primary pack info to itself
                    //this sometimes happens when we exclude a sales territory from an alt pack family, but still include the primary item.
                    //in this event, since there is no primary pack, the item is treated as its own primary pack.
                    //RecNid = 23
                    //AltPackNid = 44
                    //In this situation, we want the Item23 to be shown throughout the app, but cannot sell Item44

                    item.AltPackFamilyNid = item.ItemNid;
                }
                else
                {
                    // From here on LitersPerCase and the other pack-family values of this
                    // alternate pack come from the primary.
                    item.PrimaryPack = prim;

                    // Shares the object, not a copy: its PackageNid, BrandNid, UPCs and other
                    // pack-family values then read the same for every pack in the family.
                    item.ppi = prim.ppi;

                    item.RecName = prim.RecName;

                    item.FullDescription = prim.FullDescription;

                }
            }

        }

        /// <summary>
        /// Returns the first instance seen for each distinct text, so equal strings across items
        /// share one object. Example: two items with location "A1" both end up holding the instance
        /// stored first. Null and empty values pass through untouched.
        /// </summary>
        static string InternString(Dictionary<string, string> strings, string s)
        {
            if (string.IsNullOrEmpty(s)) return s;

            if (strings.TryGetValue(s, out var x))
                return x;

            strings[s] = s;
            return s;
        }


        /// <summary>
        /// Holds the values that ShrinkItems shares across a pack family. ItemRecord exposes each
        /// one through a matching read-only property.
        /// </summary>
        internal class PrimaryPackInfo
        {
            public int PackageNid { get; set; }
            public int BrandNid { get; set; }
            public int CategoryNid { get; set; }
            public int TaxClassNid { get; set; }
            public int PriceBasisNid { get; set; }
            public ShortDate? OutOfStockDate { get; set; }
            public int ProductClassNid { get; set; }
            public int DefaultReturnReasonNid { get; set; }
            internal int CompanyNid { get; set; }
            public int CrvContainerTypeNid { get; set; }
            public int PrimarySupNid { get; set; }
            public short PacksPerCase { get; set; }
            public short UnitsPerPack { get; set; }
            public short CasesPerLayer { get; set; }
            public NumericStringLong RetailUPC { get; set; }
            public NumericStringLong CaseUPC { get; set; }

            /// <summary>
            /// Value equality over all sixteen properties; any object that is not a
            /// PrimaryPackInfo, including null, is unequal.
            /// </summary>
            public override bool Equals(object obj)
            {
                var o = obj as PrimaryPackInfo;
                if (o == null) return false;

                if (PackageNid != o.PackageNid) return false;
                if (BrandNid != o.BrandNid) return false;
                if (CategoryNid != o.CategoryNid) return false;
                if (TaxClassNid != o.TaxClassNid) return false;
                if (PriceBasisNid != o.PriceBasisNid) return false;
                if (OutOfStockDate != o.OutOfStockDate) return false;
                if (ProductClassNid != o.ProductClassNid) return false;
                if (DefaultReturnReasonNid != o.DefaultReturnReasonNid) return false;
                if (CompanyNid != o.CompanyNid) return false;
                if (CrvContainerTypeNid != o.CrvContainerTypeNid) return false;
                if (PrimarySupNid != o.PrimarySupNid) return false;
                if (PacksPerCase != o.PacksPerCase) return false;
                if (UnitsPerPack != o.UnitsPerPack) return false;
                if (CasesPerLayer != o.CasesPerLayer) return false;
                if (RetailUPC != o.RetailUPC) return false;
                if (CaseUPC != o.CaseUPC) return false;

                return true;
            }

            /// <summary>
            /// Uses only PackageNid and BrandNid, which Equals also compares, so equal objects hash
            /// alike. Example: 3 and 7 give 3 × 256 + 7 = 775.
            /// </summary>
            public override int GetHashCode()
            {
                return PackageNid * 256 + BrandNid;
            }
        }

        /// <summary>
        /// Exposes the instance itself; setting it on one record does not change the records that
        /// shared the old instance.
        /// </summary>
        internal PrimaryPackInfo PPI {
            get => ppi;
            set => ppi = value;
        }

        /// <summary>
        /// These pass-throughs read ppi, so after ShrinkItems an alternate pack reports its primary
        /// pack's values.
        /// </summary>
        public int PackageNid => ppi.PackageNid;

        public int BrandNid => ppi.BrandNid;

        public int CategoryNid => ppi.CategoryNid;

        public int TaxClassNid => ppi.TaxClassNid;

        public int PriceBasisNid => ppi.PriceBasisNid;

        public ShortDate? OutOfStockDate => ppi.OutOfStockDate;

        public int ProductClassNid => ppi.ProductClassNid;

        public int DefaultReturnReasonNid => ppi.DefaultReturnReasonNid;

        internal int CompanyNid => ppi.CompanyNid;

        public int CrvContainerTypeNid => ppi.CrvContainerTypeNid;

        public int PrimarySupNid => ppi.PrimarySupNid;

        public int PacksPerCase => ppi.PacksPerCase;

        public int UnitsPerPack => ppi.UnitsPerPack;

        public int CasesPerLayer => ppi.CasesPerLayer;

        public NumericStringLong RetailUPC => ppi.RetailUPC;

        public NumericStringLong CaseUPC => ppi.CaseUPC;

        /// <summary>
        /// Matches against the retail UPC, then the case UPC, then each extra barcode, and stops at
        /// the first hit.
        /// </summary>
        public bool MatchesUPC(UPC upc)
        {
            if (upc.Equals(new UPC(RetailUPC.Value))) return true;
            if (upc.Equals(new UPC(CaseUPC.Value))) return true;
            // A null Barcodes list is skipped rather than treated as an error.
            if (Barcodes != null && Barcodes.Any(x => upc.Equals(new UPC(x.Value)))) return true;
            return false;
        }
    }
}
