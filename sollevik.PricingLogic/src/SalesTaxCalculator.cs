/*
 * Accumulates order lines and works out the sales tax due, split by taxing authority (total,
 * state, county, city, local, wholesale) plus per-group state tax amounts, and separately prices
 * the tax on a single unit of an item. AddLine and AddUnits both funnel into AddTotals, which
 * stores a Line snapshot carrying cached item and pack data. GetTaxDue walks the stored lines on
 * each call. It pools tax-class sales into TaxableSales buckets keyed by authority, rate and
 * schedule, and sums state tax group amounts. It then reconciles the rounded total column against
 * the authority columns and, when the tax schedule plugin is installed, swaps in schedule-based
 * amounts and rebuilds the total. The unit methods ignore stored lines and work through
 * UnitTaxBase.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace sollevik.PricingLogic
{
    /// <summary>
    /// Holds no tax state between GetTaxDue calls apart from the accumulated lines; every
    /// dictionary and array used in a calculation is built fresh per call.
    /// </summary>
    internal class SalesTaxCalculator
    {
        // Note that TaxDue can mean the regular sales tax or, if the
        // 'additional fee' checkbox is checked, the fee.
        private static readonly TaxDue ZeroTaxDue = new TaxDue();

        /// <summary>
        /// Source of item data, tax rates, tax schedules, the state record and the customer id; set
        /// once by the constructor and read by every calculation.
        /// </summary>
        private CustomerPrices _customerPrices;

        /// <summary>
        /// Only the length of this array is used, which fixes Count; its order mirrors the
        /// eAuthority values 0 to 5.
        /// </summary>
        private static readonly eAuthority[] Authorities = new[]
        {
            eAuthority.Total,
            eAuthority.State,
            eAuthority.County,
            eAuthority.City,
            eAuthority.Local,
            eAuthority.Wholesale
        };

        /// <summary>
        /// Six authorities, so every per-authority array is indexed 0 to 5 with Total at 0.
        /// </summary>
        private static readonly int Count = Authorities.Length;

        /// <summary>
        /// Casts the indices 0 to 5 back to eAuthority, so this relies on the enum values staying
        /// contiguous from zero.
        /// </summary>
        private static IEnumerable<eAuthority> FullAuthorityRange()
        {
            return Enumerable.Range(0, Count).Select(index => (eAuthority)index);
        }

        /// <summary>
        /// Starts at index 1 and takes Count - 1 = 5 values, giving State through Wholesale without
        /// Total.
        /// </summary>
        private static IEnumerable<eAuthority> NoTotalAuthorityRange()
        {
            return Enumerable.Range(1, Count - 1).Select(index => (eAuthority)index);
        }

        /// <summary>
        /// Grows with every AddTotals call and is never cleared, so a later GetTaxDue call
        /// recomputes over all lines added so far.
        /// </summary>
        private List<Line> _lines = new List<Line>();

        public SalesTaxCalculator(CustomerPrices customerPrices)
        {
            _customerPrices = customerPrices;
        }

        /// <summary>
        /// The X-prefixed price and CRV are summed and passed straight through as the line's net
        /// total. The line counts as an additional fee only when it is a discount-only line with a
        /// negative unit discount.
        /// </summary>
        public void AddLine(OrderLine orderLine)
        {
            AddTotals(
                orderLine.ItemNid,
                orderLine.QtyShipped,
                orderLine.IsSample,
                orderLine.XUnitPriceLessDisc + orderLine.XUnitCRV,
                orderLine.Promo1Nid,
                (orderLine.IsDiscountOnlyLine && orderLine.UnitDisc < 0M),
                orderLine.IsDiscountOnlyLine);
        }

        /// <summary>
        /// Builds the net total from per-unit figures: 3 units at 2.50 with a 0.25 discount give 3
        /// * 2.25 = 6.75.
        /// </summary>
        public void AddUnits(
            int itemNid,
            int qtyShipped,
            bool isSample,
            decimal unitPrice,
            decimal unitDisc,
            int? promoNid,
            bool isAdditionalFee,
            bool isDiscountOnly)
        {
            AddTotals(
                itemNid,
                qtyShipped,
                isSample,
                qtyShipped * (unitPrice - unitDisc),
                promoNid,
                isAdditionalFee,
                isDiscountOnly);
        }

        /// <summary>
        /// Entry point that every add path reaches; the Line constructor looks up item and pack
        /// data at this moment rather than at calculation time.
        /// </summary>
        public void AddTotals(
            int itemNid,
            int qtyShipped,
            bool isSample,
            decimal totalNet,
            int? promoNid,
            bool isAdditionalFee,
            bool isDiscountOnly)
        {
            // Lines with item id 0 are dropped without error and never affect any tax.
            if (itemNid != 0)
            {
                _lines.Add(new Line(
                    _customerPrices,
                    itemNid,
                    qtyShipped,
                    isSample,
                    totalNet,
                    promoNid,
                    isAdditionalFee,
                    isDiscountOnly));
            }
        }

        /// <summary>
        /// Computes the whole order's tax for the given ship date, which selects the effective
        /// rates, schedules and state tax records.
        /// </summary>
        public TaxDue GetTaxDue(ShortDate shipDate)
        {
            var taxableSales = new Dictionary<TaxKey, TaxableSales>();
            // One running amount per state tax group, indexed by the eStateTaxGroup value.
            var headerSalesTax = new decimal[StateTaxGroup.Count];
            // Shared by every line within this one call so state tax record lookups can reuse
            // product set data.
            var productSetCache = new ProductSetCache();

            foreach (var line in _lines)
            {
                // Lines with zero quantity are skipped entirely, even when their net total is
                // non-zero.
                if (line.QtyShipped == 0)
                    continue;

                ApplyTaxClassRate(taxableSales, line, shipDate);
                ApplyStateTaxes(headerSalesTax, line, shipDate, productSetCache);
            }

            // Any bucket counts, even one whose amounts add to zero, because a bucket exists once
            // a non-zero rate or a schedule applies.
            bool contributesToTaxDue =
                taxableSales.Any()
                || headerSalesTax.Any(tax => tax != 0M);
            // Returns the shared static empty result rather than a new instance.
            if (!contributesToTaxDue)
                return ZeroTaxDue;

            // Index = eAuthority value. A null schedule entry means no schedule-based amount
            // applies to that authority.
            var baseTaxDues = new decimal[Count];
            var scheduleBasedTaxDues = new decimal?[Count];

            foreach (var pair in taxableSales)
            {
                var authorityIndex = (int)pair.Key.Authority;
                // Each bucket rounds its own tax to cents before it is added, so an authority's
                // amount is a sum of rounded bucket amounts.
                baseTaxDues[authorityIndex] += pair.Value.GetTaxDue(pair.Key.TaxRate);

                // Schedules apply only with the plugin installed, a positive schedule id and
                // non-zero revenue; Total buckets never qualify because GetTaxScheduleNid returns
                // 0 for Total.
                if (_customerPrices.DatabaseCache.IsTaxSchedulePluginInstalled &&
                    (pair.Key.TaxScheduleNid > 0) && (pair.Value.SalesRevenue != 0M))
                {
                    // Setting the first scheduled bucket's slot to zero is what marks the
                    // authority as schedule-based for the later steps.
                    if (!scheduleBasedTaxDues[authorityIndex].HasValue)
                        scheduleBasedTaxDues[authorityIndex] = 0m;

                    scheduleBasedTaxDues[authorityIndex] +=
                        pair.Value.GetScheduleBasedTaxDue(
                            _customerPrices.TaxSchedules[
                                pair.Key.TaxScheduleNid],
                            pair.Key.TaxRate);
                }
            }

            // Compares the rate-based Total with the sum of the authorities that are not
            // schedule-based. For example, revenue 10.30 at 8% total gives 0.82, while 6% state
            // gives 0.62 and 2% county gives 0.21, so diff = 0.82 - 0.83 = -0.01.
            decimal diff = baseTaxDues[0] - NoTotalAuthorityRange().Sum(
                authority =>
                    scheduleBasedTaxDues[(int)authority].HasValue
                        ? 0m
                        : baseTaxDues[(int)authority]);

            if (diff != 0M) // add difference into the regular basic taxes
            {
                // Add difference into Regular-State (if valid) else into greatest difference
                var indexToAddDifference = 1;
                // The search for the authority that absorbs the difference begins at State, index
                // 1, and scans County through Wholesale.
                var greatestDiffIndex = indexToAddDifference;

                // With State 0.62, County 0.21 and nothing scheduled, State stays the target and
                // the -0.01 from the example above brings it to 0.61, so the parts again sum to
                // the total.
                for (var authorityIndex = greatestDiffIndex + 1; authorityIndex < Count; ++authorityIndex)
                {
                    if (scheduleBasedTaxDues[greatestDiffIndex].HasValue)
                        continue;

                    if (baseTaxDues[authorityIndex] > baseTaxDues[greatestDiffIndex])
                        greatestDiffIndex = authorityIndex;
                }
                // Only one authority absorbs the whole difference; the others keep their rounded
                // values.
                baseTaxDues[greatestDiffIndex] += diff;
            }

            // Without the plugin the rate-based Total is kept as reconciled above and excludes the
            // state tax group amounts.
            if (_customerPrices.DatabaseCache.IsTaxSchedulePluginInstalled)
            {
                foreach (var authority in NoTotalAuthorityRange())
                {
                    var authorityIndex = (int)authority;
                    // Schedule-based amounts replace the rate-based amounts, including any
                    // difference added to that authority above.
                    if (scheduleBasedTaxDues[authorityIndex].HasValue)
                        baseTaxDues[authorityIndex] =
                            scheduleBasedTaxDues[authorityIndex].Value;
                }

                // Total is rebuilt as the five authority amounts plus every state tax group
                // amount, so in this path it includes the group taxes.
                baseTaxDues[0] =
                    NoTotalAuthorityRange().Sum(authority => baseTaxDues[(int)authority]) +
                    Enumerable.Range(0, StateTaxGroup.Count).Sum(stateTaxGroupIndex => headerSalesTax[stateTaxGroupIndex]);
            }

            // Argument order is total, state, state tax groups 0 and 1, then county, city, local,
            // wholesale; only the first two group slots are passed.
            return new TaxDue(
                baseTaxDues[0],
                baseTaxDues[1],
                headerSalesTax[0],
                headerSalesTax[1],
                baseTaxDues[2],
                baseTaxDues[3],
                baseTaxDues[4],
                baseTaxDues[5]);
        }

        /// <summary>
        /// Maps an authority to the matching percentage on the tax rate record for the ship date;
        /// any value outside the enum throws.
        /// </summary>
        private decimal GetTaxRate(TaxRate oneTaxRate, ShortDate shipDate, eAuthority authority)
        {
            switch (authority)
            {
                case eAuthority.Total:
                    return oneTaxRate.GetTaxPct(shipDate);
                case eAuthority.State:
                    return oneTaxRate.GetStatePct(shipDate);
                case eAuthority.County:
                    return oneTaxRate.GetCountyPct(shipDate);
                case eAuthority.City:
                    return oneTaxRate.GetCityPct(shipDate);
                case eAuthority.Local:
                    return oneTaxRate.GetLocalPct(shipDate);
                case eAuthority.Wholesale:
                    return oneTaxRate.GetWholesalePct(shipDate);
                default:
                    throw new ApplicationException("Unrecognized eAuthority: " + authority);
            }
        }

        /// <summary>
        /// Total has no schedule of its own, so 0 is returned for it and Total buckets are always
        /// rate-based.
        /// </summary>
        private int GetTaxScheduleNid(TaxRate oneTaxRate, ShortDate shipDate, eAuthority authority)
        {
            switch (authority)
            {
                case eAuthority.Total:
                    return 0;
                case eAuthority.State:
                    return oneTaxRate.GetStateTaxScheduleNid(shipDate);
                case eAuthority.County:
                    return oneTaxRate.GetCountyTaxScheduleNid(shipDate);
                case eAuthority.City:
                    return oneTaxRate.GetCityTaxScheduleNid(shipDate);
                case eAuthority.Local:
                    return oneTaxRate.GetLocalTaxScheduleNid(shipDate);
                case eAuthority.Wholesale:
                    return oneTaxRate.GetWholesaleTaxScheduleNid(shipDate);
                default:
                    throw new ApplicationException("Unrecognized eAuthority: " + authority);
            }
        }

        /// <summary>
        /// Adds one line's taxable measure to a bucket for each applicable authority. Lines without
        /// a tax class or without a rate for that class contribute nothing.
        /// </summary>
        private void ApplyTaxClassRate(
            Dictionary<TaxKey, TaxableSales> taxableSales,
            Line line,
            ShortDate shipDate)
        {
            if (line.ItemInfo.TaxClassNid == 0)
                return;

            var oneTaxRate = _customerPrices.GetTaxRateForTaxClassOrNull(line.ItemInfo.TaxClassNid);
            if (oneTaxRate == null)
                return;

            // Additional-fee lines count only when their promo is included in sales tax and the
            // rate is percentage-based.
            if (line.IsAdditionalFee)
            {
                bool ok = _customerPrices.DatabaseCache.PromoCodeIsIncludedInSalesTax(line.PromoNid) && oneTaxRate.IsPct;
                if (!ok)
                    return;
            }

            // Exactly one of these measures is set, according to the rate type; the others stay
            // zero, so summing all four in GetTaxDue yields the chosen one.
            decimal salesRevenue = 0M;
            decimal gallonsShipped = 0M;
            decimal litersShipped = 0M;
            CaseQty nbrPrimaryPacks = (CaseQty)0;

            if (oneTaxRate.IsPct)
            {
                salesRevenue = line.TotalNet;
            }
            else if (oneTaxRate.IsRatePerGallon)
            {
                // Discount-only lines add no gallons, so per-gallon tax ignores them.
                if (!line.IsDiscountOnly)
                    gallonsShipped = line.PrimaryPackInfo.GallonsPerCase * line.CaseQtyShipped.Decimal;
            }
            else if (oneTaxRate.IsRatePerLiter)
            {
                // Liters are liters per primary case times the cases shipped.
                litersShipped = line.PrimaryPackInfo.LitersPerCase * line.CaseQtyShipped.Decimal;
            }
            else
            {
                // Any other rate type is a flat amount per primary pack, measured as the cases
                // shipped.
                nbrPrimaryPacks = line.CaseQtyShipped;
            }

            // Lines sharing the same authority, rate and schedule pool into one bucket and are
            // rounded once. For example, 5.00 and 3.10 at 6% state give 8.10 * 0.06 = 0.486, which
            // rounds to 0.49.
            foreach (var authority in FullAuthorityRange())
            {
                var rate = GetTaxRate(oneTaxRate, shipDate, authority);
                var scheduleNid =
                    GetTaxScheduleNid(oneTaxRate, shipDate, authority);

                // Authorities with a zero rate and no schedule get no bucket.
                if (rate != 0M ||
                    (scheduleNid != 0))
                {
                    var key = new TaxKey(authority, rate, scheduleNid);

                    // Each of the four calls addresses the bucket for the same key, creating it on
                    // first use, so all four measures end up on one TaxableSales object.
                    taxableSales.GetOrInitialize(
                        key,
                        () => new TaxableSales()).NbrPrimaryPacks += nbrPrimaryPacks;

                    taxableSales.GetOrInitialize(
                        key,
                        () => new TaxableSales()).SalesRevenue += salesRevenue;

                    taxableSales.GetOrInitialize(
                        key,
                        () => new TaxableSales()).Gallons += gallonsShipped;

                    taxableSales.GetOrInitialize(
                        key,
                        () => new TaxableSales()).Liters += litersShipped;
                }
            }
        }

        /// <summary>
        /// Adds one line's tax for each state tax group that has an effective record for the item's
        /// pack family, customer, ship date and sample flag. Nothing is added when the customer has
        /// no state record.
        /// </summary>
        private void ApplyStateTaxes(
            decimal[] headerSalesTax,
            Line line,
            ShortDate shipDate,
            ProductSetCache productSetCache)
        {
            StateRecord stateRecord = _customerPrices.GetStateRecord();
            if (stateRecord == null)
                return;

            var totalRevenue = line.TotalNet;
            // Loaded cost per unit times units shipped; only the PercentageOfSampleCost basis uses
            // it.
            var totalSampleCost = line.ItemInfo.LoadedCost * line.QtyShipped;

            for (int stateTaxGroupIndex = 0; stateTaxGroupIndex < StateTaxGroup.Count; stateTaxGroupIndex++)
            {
                StateTaxGroup taxGroup = stateRecord.GetTaxGroup((eStateTaxGroup)stateTaxGroupIndex);
                var taxRecord = taxGroup.GetEffectiveRecordForDate(
                    _customerPrices.DatabaseCache,
                    line.ItemInfo.AltPackFamilyNid,
                    _customerPrices.CusNid,
                    (DateTime)shipDate,
                    line.IsSample,
                    productSetCache);

                if (taxRecord != null)
                {
                    decimal taxDue = 0;
                    switch (taxRecord.Basis)
                    {
                        case eStateTaxBasis.PercentageOfRevenue:
                            // The rate is a percentage, so 5 * 20.00 * 0.01 = 1.00.
                            taxDue = taxRecord.Rate * totalRevenue * 0.01M;
                            break;

                        case eStateTaxBasis.PerGallon:
                            if (!line.IsDiscountOnly)
                            {
                                decimal gallonsPerPack = line.PrimaryPackInfo.GallonsPerCase;
                                // Converts primary case gallons to the shipped unit. With 2.5
                                // gallons per case and an alt pack count of 4, a fractional pack
                                // holds 0.625 gallons, while a multiple pack holds 10.
                                if (line.ItemInfo.AltPackCasecount > 1)
                                {
                                    if (line.ItemInfo.AltPackIsFractionOfPrimaryPack)
                                        gallonsPerPack = Numbers.Round4(gallonsPerPack / line.ItemInfo.AltPackCasecount);
                                    else
                                        gallonsPerPack *= line.ItemInfo.AltPackCasecount;
                                }

                                // Tax per unit is rounded to cents before multiplying by quantity:
                                // 0.625 gallons at 0.30 gives 0.1875, which rounds to 0.19, so 10
                                // units give 1.90.
                                decimal unitGallonsTax = Numbers.Round2(gallonsPerPack * taxRecord.Rate);
                                taxDue = line.QtyShipped * unitGallonsTax;
                            }
                            break;

                        case eStateTaxBasis.PercentageOfSampleCost:
                            taxDue = taxRecord.Rate * totalSampleCost * 0.01M;
                            break;

                        default:
                            throw new ApplicationException("Unrecognized eStateTaxBasis: " + taxRecord.Basis);
                    }
                    // Each line's group tax is rounded to cents before it joins the running
                    // amount.
                    headerSalesTax[stateTaxGroupIndex] += Numbers.Round2(taxDue);
                }
            }
        }

        /// <summary>
        /// Per-unit counterpart of ApplyStateTaxes limited to the listed groups. It draws on the
        /// product set cache held by CustomerPrices and uses the altPackFamilyNid argument to find
        /// the tax records. Only the per-gallon part is rounded.
        /// </summary>
        private decimal GetUnitStateTax(
            ShortDate shipDate,
            int itemNid,
            int altPackFamilyNid,
            decimal unitPriceLessDisc,
            bool isSample,
            IEnumerable<eStateTaxGroup> taxGroup,
            bool isDiscountOnly)
        {
            decimal unitTax = 0;
            StateRecord stateRecord = _customerPrices.GetStateRecord();
            if (stateRecord == null)
                return unitTax;

            var productSetCache = _customerPrices.ProductSetCache;
            _customerPrices.GetCaseQty(itemNid, 1);
            var itemInfo = _customerPrices.DatabaseCache.GetItemInfo(itemNid);
            // Gallon data comes from the primary pack of the item's own pack family.
            var primaryPackInfo = _customerPrices.DatabaseCache.GetItemInfo(itemInfo.AltPackFamilyNid);
            var loadedCost = itemInfo.LoadedCost;
            var totalRevenue = unitPriceLessDisc; // GP

            foreach (eStateTaxGroup oneTaxGroup in taxGroup)
            {
                var taxGroupInfo = stateRecord.GetTaxGroup(oneTaxGroup);
                var taxRecord = taxGroupInfo.GetEffectiveRecordForDate(
                    _customerPrices.DatabaseCache,
                    altPackFamilyNid,
                    _customerPrices.CusNid,
                    (DateTime)shipDate,
                    isSample,
                    productSetCache);

                if (taxRecord != null)
                {
                    switch (taxRecord.Basis)
                    {
                        case eStateTaxBasis.PercentageOfRevenue:
                            // Revenue here is one unit's price less discount.
                            unitTax += taxRecord.Rate * totalRevenue * 0.01M;
                            break;

                        case eStateTaxBasis.PerGallon:
                            if (!isDiscountOnly)
                            {
                                decimal gallonsPerPack = primaryPackInfo.GallonsPerCase;
                                if (itemInfo.AltPackCasecount > 1)
                                {
                                    if (itemInfo.AltPackIsFractionOfPrimaryPack)
                                        gallonsPerPack = Numbers.Round4(gallonsPerPack / itemInfo.AltPackCasecount);
                                    else
                                        gallonsPerPack *= itemInfo.AltPackCasecount;
                                }

                                decimal unitGallonsTax = Numbers.Round2(gallonsPerPack * taxRecord.Rate);
                                unitTax += unitGallonsTax;
                            }
                            break;

                        case eStateTaxBasis.PercentageOfSampleCost:
                            // Sample cost for one unit is simply its loaded cost.
                            unitTax += taxRecord.Rate * loadedCost * 0.01M;
                            break;

                        default:
                            throw new ApplicationException("Unrecognized eStateTaxBasis: " + taxRecord.Basis);
                    }
                }
            }

            return unitTax;
        }

        /// <summary>
        /// Uses the per-unit price less discount and applies the same additional-fee rule as
        /// AddLine.
        /// </summary>
        public UnitSalesTaxes GetUnitSalesTaxes(ShortDate shipDate, OrderLine OrderLine)
        {
            var result =
                GetUnitSalesTaxes(
                    shipDate,
                    OrderLine.ItemNid,
                    OrderLine.AltPackFamilyNid,
                    OrderLine.UnitPriceLessDisc,
                    OrderLine.IsSample,
                    OrderLine.Promo1Nid,
                    (OrderLine.IsDiscountOnlyLine && OrderLine.UnitDisc < 0M),
                    OrderLine.IsDiscountOnlyLine);

            return result;
        }

        /// <summary>
        /// County, City, Local and Wholesale come from the tax-class rate; State is the tax-class
        /// state amount plus the tax from every state tax group. When the core step returns null,
        /// State holds only the group tax.
        /// </summary>
        public UnitSalesTaxes GetUnitSalesTaxes(
            ShortDate shipDate,
            int itemNid,
            int altPackFamilyNid,
            decimal unitPriceLessDisc,
            bool isSample,
            int? promoSectionNid,
            bool isAdditionalFee,
            bool isDiscountOnly)
        {
            var unit = new UnitSalesTaxes { ItemNid = itemNid };
            // Tax rates are looked up by the pack family id passed in, not by the item id.
            var oneTaxRate = _customerPrices.GetTaxRates(altPackFamilyNid);
            var baseUnit = GetUnitSalesTaxesCore(unit, oneTaxRate, shipDate, unitPriceLessDisc, promoSectionNid, isAdditionalFee);
            if (baseUnit != null)
                unit.State = baseUnit.GetTaxDue(oneTaxRate.GetStatePct(shipDate));

            var currentStateTax = GetUnitStateTax(shipDate, itemNid, altPackFamilyNid, unitPriceLessDisc, isSample, StateTaxGroup.StateTaxGroups, isDiscountOnly);
            unit.State += currentStateTax;

            return unit;
        }

        /// <summary>
        /// Same as GetUnitSalesTaxes except that groups B and C are reported separately in StateB
        /// and StateC and are not added to State.
        /// </summary>
        public DetailedUnitSalesTaxes GetDetailedUnitSalesTaxes(
            ShortDate shipDate,
            int itemNid,
            int altPackFamilyNid,
            decimal unitPriceLessDisc,
            bool isSample,
            int? promoSectionNid,
            bool isAdditionalFee,
            bool isDiscountOnly)
        {
            var unit = new DetailedUnitSalesTaxes { ItemNid = itemNid };
            var oneTaxRate =
                _customerPrices.GetTaxRates(altPackFamilyNid);
            SalesTaxCalculator.UnitTaxBase baseUnit =
                GetUnitSalesTaxesCore(
                    unit,
                    oneTaxRate,
                    shipDate,
                    unitPriceLessDisc,
                    promoSectionNid,
                    isAdditionalFee);

            if (baseUnit != null)
                unit.State =
                    baseUnit.GetTaxDue(
                        oneTaxRate.GetStatePct(shipDate));

            unit.StateB =
                GetUnitStateTax(shipDate, itemNid, altPackFamilyNid, unitPriceLessDisc, isSample, 
                    new List<eStateTaxGroup> { eStateTaxGroup.GroupB }, isDiscountOnly);
            unit.StateC =
                GetUnitStateTax(shipDate, itemNid, altPackFamilyNid, unitPriceLessDisc, isSample,
                    new List<eStateTaxGroup> { eStateTaxGroup.GroupC }, isDiscountOnly);

            return unit;
        }

        /// <summary>
        /// Fills the four non-state authorities on the given object and returns the unit base so
        /// the caller can compute State. With no rate record it returns null and sets nothing.
        /// </summary>
        private UnitTaxBase GetUnitSalesTaxesCore(
            UnitSalesTaxes unitSalesTaxes,
            TaxRate oneTaxRate,
            ShortDate shipDate,
            decimal unitPriceLessDisc,
            int? promoSectionNid,
            bool isAdditionalFee)
        {

            if (oneTaxRate == null)
                return null;

            bool ok = _customerPrices.DatabaseCache.PromoCodeIsIncludedInSalesTax(promoSectionNid) && oneTaxRate.IsPct;
            // A failed promo or percentage check only matters for additional fees; ordinary units
            // go on to be taxed regardless.
            if (!ok)
            {
                if (isAdditionalFee)
                    return null;
            }

            var unitBase = GenerateUnitTaxBase(unitSalesTaxes.ItemNid, oneTaxRate, unitPriceLessDisc);

            unitSalesTaxes.County = unitBase.GetTaxDue(oneTaxRate.GetCountyPct(shipDate));
            unitSalesTaxes.City = unitBase.GetTaxDue(oneTaxRate.GetCityPct(shipDate));
            unitSalesTaxes.Local = unitBase.GetTaxDue(oneTaxRate.GetLocalPct(shipDate));
            unitSalesTaxes.Wholesale = unitBase.GetTaxDue(oneTaxRate.GetWholesalePct(shipDate));

            return unitBase;
        }

        /// <summary>
        /// Measures one unit in the same way as ApplyTaxClassRate, converting quantity 1 to cases
        /// through GetCaseQty.
        /// </summary>
        private UnitTaxBase GenerateUnitTaxBase(int itemNid, TaxRate oneTaxRate, decimal unitPriceLessDisc)
        {
            CaseQty caseQty = _customerPrices.GetCaseQty(itemNid, 1);
            CachedItem itemInfo = _customerPrices.DatabaseCache.GetItemInfo(itemNid);
            CachedItem primaryPackInfo = _customerPrices.DatabaseCache.GetItemInfo(itemInfo.AltPackFamilyNid);

            UnitTaxBase unitBase = new UnitTaxBase();
            if (oneTaxRate.IsPct)
            {
                unitBase.SalesRevenue = unitPriceLessDisc; // GP
            }
            else if (oneTaxRate.IsRatePerGallon)
            {
                unitBase.Gallons = primaryPackInfo.GallonsPerCase * caseQty.Decimal;
            }
            else if (oneTaxRate.IsRatePerLiter)
            {
                unitBase.Liters = primaryPackInfo.LitersPerCase * caseQty.Decimal;
            }
            else
            {
                unitBase.NbrPrimaryPacks = caseQty;
            }

            return unitBase;
        }

        /// <summary>
        /// Simple tax calculation per-line basis; if a specific case quantity is needed,
        /// use the main SalesTaxCalculator class as that has more context to calculate
        /// properly.
        /// </summary>
        private class UnitTaxBase
        {
            /// <summary>
            /// Unlike TaxableSales.GetTaxDue, this result is not rounded.
            /// </summary>
            public decimal GetTaxDue(decimal taxRate)
            {
                return taxRate * (
                    SalesRevenue +
                    NbrPrimaryPacks.Decimal +
                    Gallons +
                    Liters);
            }

            // One of the following is non-zero:
            public decimal SalesRevenue
            {
                get;
                set;
            }
            public CaseQty NbrPrimaryPacks
            {
                get;
                set;
            }
            public decimal Gallons
            {
                get;
                set;
            }
            public decimal Liters
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Snapshot of one added line, with item and primary pack data resolved once when the line
        /// is added.
        /// </summary>
        private struct Line
        {
            private readonly int _itemNid;
            private readonly int _qtyShipped;
            private readonly decimal _totalNet;
            private readonly bool _isSample;
            private readonly CachedItem _itemInfo;
            private readonly CachedItem _primaryPackInfo;
            private readonly CaseQty _caseQtyShipped;
            private readonly int? _promoNid;
            private readonly bool _isAdditionalFee;
            private readonly bool _isDiscountOnly;

            public int ItemNid
            {
                get { return _itemNid; }
            }
            public int QtyShipped
            {
                get { return _qtyShipped; }
            }
            public decimal TotalNet
            {
                get { return _totalNet; }
            }
            public bool IsSample
            {
                get { return _isSample; }
            }
            public CachedItem ItemInfo
            {
                get { return _itemInfo; }
            }
            public CachedItem PrimaryPackInfo
            {
                get { return _primaryPackInfo; }
            }
            public CaseQty CaseQtyShipped
            {
                get { return _caseQtyShipped; }
            }
            public int? PromoNid
            {
                get { return _promoNid; }
            }
            public bool IsAdditionalFee
            {
                get { return _isAdditionalFee; }
            }
            internal bool IsDiscountOnly
            {
                get { return _isDiscountOnly; }
            }

            public Line(
                CustomerPrices customerPrices,
                int itemNid,
                int qtyShipped,
                bool isSample,
                decimal totalNet,
                int? promoNid,
                bool isAdditionalFee,
                bool isDiscountOnly)
            {
                _itemNid = itemNid;
                _qtyShipped = qtyShipped;
                _totalNet = totalNet;
                _isSample = isSample;
                _itemInfo = customerPrices.DatabaseCache.GetItemInfo(itemNid);
                // When the item is its own pack family, its item data is reused instead of being
                // looked up a second time.
                _primaryPackInfo = (_itemInfo.AltPackFamilyNid == _itemInfo.ItemNid)
                    ? _itemInfo
                    : customerPrices.DatabaseCache.GetItemInfo(_itemInfo.AltPackFamilyNid);
                // The item converts the shipped unit count into a case quantity, which feeds the
                // per-gallon, per-liter and per-pack measures.
                _caseQtyShipped = _itemInfo.GetCaseQty(qtyShipped);
                _promoNid = promoNid;
                _isAdditionalFee = isAdditionalFee;
                _isDiscountOnly = isDiscountOnly;
            }
        }

        /// <summary>
        /// Dictionary key for TaxableSales buckets; two lines share a bucket only when authority,
        /// rate and schedule id all match.
        /// </summary>
        private struct TaxKey
        {
            private readonly eAuthority _authority;
            private readonly decimal taxRate;
            private readonly int taxScheduleNid;

            public eAuthority Authority
            {
                get { return _authority; }
            }

            public decimal TaxRate
            {
                get { return taxRate; }
            }

            public int TaxScheduleNid
            {
                get { return taxScheduleNid; }
            }


            public TaxKey(eAuthority authority, decimal taxRate, int taxScheduleNid)
            {
                _authority = authority;
                this.taxRate = taxRate;
                this.taxScheduleNid = taxScheduleNid;
            }

            /// <summary>
            /// Hashes by authority alone, so keys with the same authority but different rates land
            /// in the same bucket and are told apart by Equals.
            /// </summary>
            public override int GetHashCode()
            {
                return (int)_authority;
            }

            public override bool Equals(object obj)
            {
                TaxKey other = (TaxKey)obj;
                return (_authority == other._authority)
                    && (taxRate == other.taxRate)
                    && (taxScheduleNid == other.taxScheduleNid);
            }
        }

        /// <summary>
        /// Running measures for one TaxKey across all lines of a GetTaxDue call.
        /// </summary>
        private class TaxableSales
        {
            public decimal SalesRevenue { get; set; }
            // One of the following is non-zero:
            public CaseQty NbrPrimaryPacks { get; set; }
            public decimal Gallons { get; set; }
            public decimal Liters { get; set; }

            /// <summary>
            /// Rounds to cents once per bucket, after the lines are pooled.
            /// </summary>
            public decimal GetTaxDue(decimal taxRate)
            {
                decimal taxDue =
                    taxRate * (
                    SalesRevenue +
                    NbrPrimaryPacks.Decimal +
                    Gallons +
                    Liters);

                return Numbers.Round(taxDue, 2);
            }

            /// <summary>
            /// Works out tax from a bracket schedule. Size = highest ThruAmount + 0.01. Each whole
            /// multiple of size is taxed at the rate, and the remainder takes the TaxAmount of its
            /// bracket. With a top of 0.99, size 1.00, revenue 3.40 and rate 0.07, three multiples
            /// give 0.21 plus the bracket amount for 0.40. An empty schedule gives 0.
            /// </summary>
            public decimal? GetScheduleBasedTaxDue(CachedTaxSchedule schedule, decimal taxRate)
            {
                var computedTax = 0m;
                var thruAmount = 0m;
                if (schedule.ScheduleDetails.Count > 0)
                {
                    thruAmount = schedule.ScheduleDetails
                        .Select(r => r.ThruAmount)
                        .Max();

                    var scheduleSize = thruAmount + 0.01m;

                    // SalesRevenue could be negative (due a discount?),  if so use the absolute value
                    //  & set return our tax as negative...
                    var salesRev = Math.Abs(SalesRevenue);
                    if (salesRev >= scheduleSize)
                    {
                        // Converts to double only to take the floor of the count of whole schedule
                        // multiples.
                        var multiples = Convert.ToInt32(Math.Floor((double)(salesRev/scheduleSize)));
                        var multiSchedules = scheduleSize * multiples;
                        salesRev -= multiSchedules;

                        computedTax += multiSchedules*taxRate;
                    }

                    foreach (var detail in schedule.ScheduleDetails)
                    {
                        // The first bracket containing the remainder wins; a remainder that falls
                        // in no bracket adds nothing.
                        if ((detail.FromAmount <= salesRev) && (salesRev <= detail.ThruAmount))
                        {
                            computedTax += detail.TaxAmount;
                            break;
                        }
                    }
                }

                // The sign of the revenue is restored after working on its absolute value, so a
                // negative revenue yields a negative tax.
                if (SalesRevenue < 0m)
                    computedTax = -computedTax;

                return Numbers.Round(computedTax, 2);
            }
        }

        /// <summary>
        /// The values double as indexes into the per-authority arrays and the ranges above, so they
        /// must stay 0 to 5 in this order.
        /// </summary>
        private enum eAuthority
        {
            Total = 0,
            State = 1,
            County = 2,
            City = 3,
            Local = 4,
            Wholesale = 5,
        };
    }
}
