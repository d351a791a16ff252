/*
 * Models a state's tax setup. A StateRecord owns one StateTaxGroup for each entry of
 * StateTaxGroup.StateTaxGroups, which are groups B and C. Each group holds a list of dated
 * StateTaxRecord entries. FromBlobs builds a record from stored text: StateTaxRecord.FromTaxBlob
 * parses each group's semicolon-and-comma blob, and ToTaxBlob writes the same layout. At lookup
 * time a group filters its records through IsEffectiveFor and returns the one with the latest
 * effective date. GetClone on each type copies down to the individual tax records, so a clone can
 * be edited independently.
 */
namespace sollevik.PricingLogic {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class StateRecord {

        public int StateNid { get; set; }
        public string RecKey { get; set; }
        public decimal DeliveryChargeAmount { get; private set; }

        /// <summary>
        /// Indexed by the enum value cast to int. GetTaxGroup therefore needs each eStateTaxGroup
        /// it is given to fall in 0 to Count - 1; any other value throws IndexOutOfRangeException.
        /// </summary>
        StateTaxGroup[] _stateTaxGroups = new StateTaxGroup[StateTaxGroup.Count];
        public StateTaxGroup GetTaxGroup(eStateTaxGroup group) { return _stateTaxGroups[(int)group]; }

        /// <summary>
        /// These accessors go through the group objects, so they rely on the constructor having
        /// filled every slot first.
        /// </summary>
        public string                    StateTaxBDescription { get { return GetTaxGroup(eStateTaxGroup.GroupB).Description; } set { GetTaxGroup(eStateTaxGroup.GroupB).Description = value; } }
        public List<StateTaxRecord>      StateTaxBTaxes       { get { return GetTaxGroup(eStateTaxGroup.GroupB).Taxes; } set { GetTaxGroup(eStateTaxGroup.GroupB).Taxes = value; } }
        public string                    StateTaxCDescription { get { return GetTaxGroup(eStateTaxGroup.GroupC).Description; } set { GetTaxGroup(eStateTaxGroup.GroupC).Description = value; } }
        public List<StateTaxRecord>      StateTaxCTaxes       { get { return GetTaxGroup(eStateTaxGroup.GroupC).Taxes; } set { GetTaxGroup(eStateTaxGroup.GroupC).Taxes = value; } }

        public int?      AlcoholCompliancePaymentTermsNid                { get; private set; }
        public bool?     AlcoholCompliancePaymentTermsApplyToAlcoholOnly { get; private set; }
        public int?      AlcoholComplianceHoldCodeNid                    { get; private set; }
        public RecNidSet AlcoholComplianceCusNids                        { get; private set; }

        public bool DoesNotCreditBackSplitCaseCharges { get; private set; }

        /// <summary>
        /// Fills every slot so the B and C accessors never reach a null group. Each group's Taxes
        /// list stays null until it is set, as FromBlobs does.
        /// </summary>
        public StateRecord() {
            for (int i = 0; i < StateTaxGroup.Count; ++i) _stateTaxGroups[i] = new StateTaxGroup();
        }

        /// <summary>
        /// MemberwiseClone would leave both records sharing one array. So the array is copied with
        /// ToArray, and each slot is then replaced by a cloned group, so editing a clone's taxes
        /// leaves the source untouched.
        /// </summary>
        public StateRecord GetClone() {
            var ret = (StateRecord)MemberwiseClone();
            ret._stateTaxGroups = _stateTaxGroups.ToArray();
            for (int i = 0; i < StateTaxGroup.Count; ++i) ret._stateTaxGroups[i] = _stateTaxGroups[i].GetClone();
            return ret;
        }

        /// <summary>
        /// The same instance is handed back for every null or empty input.
        /// </summary>
        static RecNidSet _emptyRecNidSet = new RecNidSet();
        /// <summary>
        /// Splits on commas and parses each piece, so "12,40" gives a set holding 12 and 40. An
        /// empty piece, as in "12,,40", makes int.Parse throw FormatException.
        /// </summary>
        public static RecNidSet GetRecNidSet(string alcoholComplianceCusNids) {
            if (string.IsNullOrEmpty(alcoholComplianceCusNids)) return _emptyRecNidSet;
            return new RecNidSet(new IEnumerable<int>[] {
                alcoholComplianceCusNids.Split(',').Select(x => int.Parse(x)),
            });
        }

        public static StateRecord FromBlobs(int stateNid, string recKey, decimal deliveryChargeAmount,
            string bDescription,      string bBlob, string cDescription, string cBlob,
            int? paymentTermsNid, bool? bPaymentTermsApplyToAlcoholOnly, int? holdCodeNid, RecNidSet alcoholComplianceCusNids,
            bool doesNotCreditBackSplitCaseCharges) {
            // The object initializer runs after the constructor, so the StateTaxB and StateTaxC
            // setters find their groups already created. ToList forces each blob to be parsed
            // here, so a malformed blob throws inside FromBlobs rather than later.
            return new StateRecord() {
                StateNid = stateNid, RecKey = recKey, DeliveryChargeAmount = deliveryChargeAmount,
                StateTaxBDescription = bDescription,               StateTaxBTaxes = StateTaxRecord.FromTaxBlob(bBlob).ToList(),
                StateTaxCDescription = cDescription,               StateTaxCTaxes = StateTaxRecord.FromTaxBlob(cBlob).ToList(),
                AlcoholCompliancePaymentTermsNid                = paymentTermsNid,
                AlcoholCompliancePaymentTermsApplyToAlcoholOnly = bPaymentTermsApplyToAlcoholOnly,
                AlcoholComplianceHoldCodeNid                    = holdCodeNid,
                AlcoholComplianceCusNids                        = alcoholComplianceCusNids,
                DoesNotCreditBackSplitCaseCharges = doesNotCreditBackSplitCaseCharges,
            };
        }

        /// <summary>
        /// For example, StateNid 4 gives 40, 41 and 42 for these three properties.
        /// </summary>
        public int GetStateTaxValue         { get { return StateNid * 10 + 0; } }
        public int GetStateTaxBValue        { get { return StateNid * 10 + 1; } }
        public int GetStateTaxCValue        { get { return StateNid * 10 + 2; } }

        /// <summary>
        /// Returns a list of all taxtype values for this state.
        /// The state-wide value is 10 * StateNid, and the values for taxes B and C are 10 * StateNid + 1, and 2, respectively.
        /// </summary>
        public IEnumerable<int> GetStateTaxTypes() {
            // Example with StateNid 7: taxes only in group C yields 70 then 72, and no taxes in
            // either group yields nothing. Both Taxes lists must be non-null, since Any throws
            // ArgumentNullException on null.
            if (StateNid == 0) yield return 0;

            var hasTaxB = StateTaxBTaxes.Any();
            var hasTaxC = StateTaxCTaxes.Any();
            if (hasTaxB || hasTaxC) {
                yield return StateNid * 10 + 0;
                if (hasTaxB) yield return StateNid * 10 + 1;
                if (hasTaxC) yield return StateNid * 10 + 2;
            }
        }
    }

    public class StateTaxGroup {
        public string Description { get; set; }
        public List<StateTaxRecord> Taxes { get; set; }

        public StateTaxGroup GetClone() {
            var ret = (StateTaxGroup)MemberwiseClone();
            // Deep-copies the list so the clone's records can change without touching this group's
            // records. Taxes must be non-null at this point.
            ret.Taxes = Taxes.Select(line => line.GetClone()).ToList();
            return ret;
        }

        public StateTaxRecord GetEffectiveRecordForDate(IDatabaseCache databaseCache,
            int altPackFamilyNid, int cusNid, DateTime date,
            bool isSample, ProductSetCache productSetCache) {
            return StateTaxRecord.GetEffectiveRecordForDate(databaseCache, Taxes, altPackFamilyNid, cusNid, date, isSample, productSetCache);
        }

        public static eStateTaxGroup[] StateTaxGroups = new eStateTaxGroup[] { eStateTaxGroup.GroupB, eStateTaxGroup.GroupC };
        /// <summary>
        /// Static initializers run in textual order, so StateTaxGroups exists before Count reads
        /// its length of 2. Swapping these two lines would make Count's initializer fail with a
        /// null reference.
        /// </summary>
        public static int Count = StateTaxGroups.Length;
    }

    public class StateTaxRecord {
        public eStateTaxBasis Basis { get; set; }
        public decimal        Rate  { get; set; }

        public DateTime       EffectiveDate       { get; set; }
        public int            ProductSetNid       { get; set; }
        public int            CustomerSetNid      { get; set; }

        public StateTaxRecord GetClone() { return (StateTaxRecord)MemberwiseClone(); }
        public StateTaxRecord(eStateTaxBasis Basis, decimal Rate, DateTime EffectiveDate, int ProductSetNid, int CustomerSetNid) {
            this.Basis          = Basis;
            this.Rate           = Rate;
            this.EffectiveDate  = EffectiveDate;
            this.ProductSetNid  = ProductSetNid;
            this.CustomerSetNid = CustomerSetNid;
        }
        /// <summary>
        /// A PercentageOfSampleCost record applies only when isSample is true, and every other
        /// basis applies only when it is false. Any one failed test rejects the record.
        /// </summary>
        public bool IsEffectiveFor(IDatabaseCache databaseCache,
            int altPackFamilyNid, int cusNid, DateTime date,
            bool isSample, ProductSetCache productSetCache) {
            if (date < EffectiveDate) return false;
            if (!productSetCache.ProductSetContainsAltPackFamilyNid(databaseCache, ProductSetNid, altPackFamilyNid, false)) return false;
            if (!databaseCache.CustomerIsInCustomerSet(cusNid, CustomerSetNid)) return false;
            if ((Basis == eStateTaxBasis.PercentageOfSampleCost) != isSample) return false;
            return true;
        }
        public static StateTaxRecord GetEffectiveRecordForDate(IDatabaseCache databaseCache, IEnumerable<StateTaxRecord> options,
            int altPackFamilyNid, int cusNid, DateTime date,
            bool isSample, ProductSetCache productSetCache) {
            // Where is lazy, so Any and MaxBy each run the filter, cache lookups included, over
            // the options.
            var effectiveOptions = options.Where(option => option.IsEffectiveFor(databaseCache, altPackFamilyNid, cusNid, date, isSample, productSetCache));
            if (!effectiveOptions.Any()) return null;
            // Among applicable records, the newest effective date wins. With records effective on
            // days 1 and 15, a query on day 20 picks the day-15 record, while a query on day 10
            // finds only the day-1 record applicable.
            return effectiveOptions.MaxBy(option => option.EffectiveDate);
        }

        /// <summary>
        /// Writes Basis,Rate,Date,ProductSet,CustomerSet for each record and joins the records with
        /// ';', which is the layout FromTaxBlob reads back. Rate and the short date use the current
        /// culture, as do the parses in FromTaxBlob, so both sides need the same culture.
        /// </summary>
        public static string ToTaxBlob(IEnumerable<StateTaxRecord> salesTaxRecords) {
            return string.Join(";", salesTaxRecords.Select(x => string.Format("{0},{1},{2},{3},{4}"
                , (int)x.Basis, x.Rate, x.EffectiveDate.ToString("d"), x.ProductSetNid, x.CustomerSetNid)).ToArray());
        }

        public static IEnumerable<StateTaxRecord> FromTaxBlob(string taxBlob) {

            // Null or empty input yields no records instead of a failed parse of a single empty
            // block.
            if (string.IsNullOrEmpty(taxBlob)) return Enumerable.Empty<StateTaxRecord>();

            var taxBlocks = taxBlob.Split(';');

            // Deferred: parsing happens on enumeration, and each pass builds new record objects,
            // so callers that need stable instances materialize the result, as FromBlobs does with
            // ToList. Each block needs at least five comma-separated pieces; fewer makes split[4]
            // throw IndexOutOfRangeException.
            return taxBlocks.Select((x) => {
                var split           = x.Split(',');
                var taxBasis        = (eStateTaxBasis)int.Parse(split[0]);
                var taxRate         = decimal.Parse(split[1]);
                var effectiveDate   = DateTime.Parse(split[2]);
                var productSetNid   = int.Parse(split[3]);
                var customerSetNid  = int.Parse(split[4]);

                return new StateTaxRecord(taxBasis, taxRate, effectiveDate, productSetNid, customerSetNid);
            });
        }

        /// <summary>
        /// Parses the same way as StateRecord.GetRecNidSet, except that empty input gets a new set
        /// on each call instead of the shared instance.
        /// </summary>
        public static RecNidSet FromCusBlob(string alcoholComplianceCusBlob) {
            if (string.IsNullOrEmpty(alcoholComplianceCusBlob)) return new RecNidSet();
            return new RecNidSet(new IEnumerable<int>[] {
                alcoholComplianceCusBlob.Split(',').Select(x => int.Parse(x)),
            });
        }
    }
}
