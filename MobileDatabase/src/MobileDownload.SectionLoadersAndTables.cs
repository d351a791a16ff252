namespace MobileDatabase
{
    using System;
    using System.IO;
    using System.Collections.Generic;
    using System.Linq;
    using System.Globalization;
    using System.Security.Cryptography;

    using sollevik;
    using sollevik.PricingLogic;
    using static MboProgram;
    using MobileDatabase.Download;
    using MobileDatabase.Upload;

    public partial class MobileDownload
    {
        /// <summary>
        /// Each incentive program is recomputed with just the extra goal completions whose program
        /// record number matches it; programs with no matches get an empty array.
        /// </summary>
        public void RecomputeMBOGoals(IDatabaseCache cache, GoalCompletion[] AdditionalGoalCompletions)
        {
            if (this.AllMboIncentivePrograms != null)
            {
                foreach (MobileDatabase.Download.MboIncentiveProgram incentive in this.AllMboIncentivePrograms)
                {
                    List<GoalCompletion> allInPartOfGoalCompletions = new List<GoalCompletion>();

                    foreach (GoalCompletion gc in AdditionalGoalCompletions)
                    {
                        if (gc.MboIncentiveProgramNid == incentive.RecNid)
                        {
                            allInPartOfGoalCompletions.Add(gc);
                        }
                    }

                    // Incentives without an attached program are skipped but still consume no
                    // completions.
                    if (incentive.MboProgram != null)
                    {
                        incentive.MboProgram.ComputeGoalResultsAndPaymentsDue(cache, allInPartOfGoalCompletions.ToArray());
                    }
                }
            }
        }

        public ItemTransfer[] GetItemTransfers(OrderCalculatorCache orderCalculatorCache)
        {
            // Transfers are parsed once, on first call; later calls return the same array even if
            // a different cache is passed in.
            if (_lazyItemTransfers == null)
            {
                var itemTransfers = new List<ItemTransfer>();
                foreach (string blob in this.itemTransferBlobs)
                {
                    if (!string.IsNullOrEmpty(blob.Trim()))
                    {
                        ItemTransfer it = MobileItemTransferParser.FromBlob(orderCalculatorCache.DatabaseCache, orderCalculatorCache, blob);
                        itemTransfers.Add(it);
                    }
                }
                _lazyItemTransfers = itemTransfers.ToArray();
            }
            return _lazyItemTransfers;
        }

        public ItemTransfer GetItemTransferClone(OrderCalculatorCache orderCalculatorCache, int ticketNumber)
        {
            GetItemTransfers(orderCalculatorCache);
            // The index match holds only when no blob was skipped as blank in GetItemTransfers,
            // because skipped blobs shift later transfers down by one position.
            for (int i = 0; i < _lazyItemTransfers.Length; i++)
            {
                if (_lazyItemTransfers[i].TicketNumber == ticketNumber)
                {
                    // A fresh copy is parsed from the stored blob so the caller can edit it
                    // without changing the cached array; this relies on the blob at index i
                    // matching the transfer at index i.
                    return MobileItemTransferParser.FromBlob(orderCalculatorCache.DatabaseCache, orderCalculatorCache, itemTransferBlobs[i]);
                }
            }

            // Asking for a ticket number that is not among the downloaded transfers is an error,
            // not a null result.
            throw new ApplicationException();
        }

        public Purchase[] GetPurchases(OrderCalculatorCache orderCalculatorCache)
        {
            // Purchases are parsed once and cached, so the cache argument only matters on the
            // first call.
            if (_lazyPurchases == null)
            {
                var purchases = new List<sollevik.PricingLogic.Purchase>();
                sollevik.PricingLogic.Purchase p;
                foreach (var blob in purchaseBlobs)
                {
                    if (!string.IsNullOrEmpty(blob.Trim()))
                    {
                        p = MobilePurchaseParser.FromBlob(orderCalculatorCache.DatabaseCache, orderCalculatorCache, blob);
                        purchases.Add(p);
                    }
                }
                this._lazyPurchases = purchases.ToArray();
            }

            return this._lazyPurchases;
        }

        public Purchase GetPurchaseClone(OrderCalculatorCache orderCalculatorCache, int ticketNumber)
        {
            GetPurchases(orderCalculatorCache);
            for (int i = 0; i < this._lazyPurchases.Length; ++i)
            {
                if (this._lazyPurchases[i].TicketNumber == ticketNumber)
                {
                    // Same index pairing as transfers: blank purchase blobs skipped during parsing
                    // would make this return the wrong purchase for later tickets.
                    sollevik.PricingLogic.Purchase retval = MobilePurchaseParser.FromBlob(orderCalculatorCache.DatabaseCache, orderCalculatorCache, this.purchaseBlobs[i]);
                    return retval;
                }
            }

            // A ticket number with no downloaded purchase throws instead of returning null.
            throw new ApplicationException();
        }

        private void LoadScheduleSequencesBlob(string scheduleSequencesBlob)
        {
            // Each semicolon-separated field is a day key followed by customer record numbers in
            // visit order, e.g. "3,41,17,88" stores customers 41, 17 and 88 for key 3.
            string[] fields = scheduleSequencesBlob.Split(';');

            foreach (string f in fields)
            {
                // Empty fields are skipped so a trailing semicolon does not produce a parse
                // failure.
                if (!string.IsNullOrEmpty(f))
                {
                    string[] numbers = f.Split(',');
                    int DayNumber = int.Parse(numbers[0], CultureInfo.InvariantCulture);
                    // A field holding only a day key yields an empty sequence for that day, which
                    // still counts as found in GetCustomerSequences and stops the fallback.
                    int[] cusNidSequence = new int[numbers.Length - 1];
                    for (int i = 0; i < cusNidSequence.Length; ++i)
                    {
                        cusNidSequence[i] = int.Parse(numbers[i + 1], CultureInfo.InvariantCulture);
                    }
                    // A later field with the same day key replaces the earlier sequence rather
                    // than appending to it.
                    this.cusNidSequences[DayNumber] = cusNidSequence;
                }
            }
        }

        public Dictionary<int, int> GetCustomerSequences(DateTime date)
        {
            int[] sequences;
            // Sequences are first looked up under the exact date as a yyyyMMdd number, e.g.
            // 2024-03-05 becomes 20240305, so a day-specific list in the download overrides the
            // weekly one.
            int dayOfWeek = int.Parse(date.ToString("yyyyMMdd"), CultureInfo.InvariantCulture);
            if (!this.cusNidSequences.TryGetValue(dayOfWeek, out sequences))
            {
                // When no dated list exists, the day of week is mapped to 1 for Sunday through 7
                // for Saturday, which is the key range the weekly lists are stored under.
                switch (date.DayOfWeek)
                {
                    case System.DayOfWeek.Sunday:
                        dayOfWeek = 1;
                        break;
                    case System.DayOfWeek.Monday:
                        dayOfWeek = 2;
                        break;
                    case System.DayOfWeek.Tuesday:
                        dayOfWeek = 3;
                        break;
                    case System.DayOfWeek.Wednesday:
                        dayOfWeek = 4;
                        break;
                    case System.DayOfWeek.Thursday:
                        dayOfWeek = 5;
                        break;
                    case System.DayOfWeek.Friday:
                        dayOfWeek = 6;
                        break;
                    case System.DayOfWeek.Saturday:
                        dayOfWeek = 7;
                        break;
                    default:
                        throw new ApplicationException();
                }
                // Fallback order is exact date, then weekday number, then key 0, then an empty
                // list, so this method never returns null and never throws for a missing day.
                if (!this.cusNidSequences.TryGetValue(dayOfWeek, out sequences))
                {
                    if (!this.cusNidSequences.TryGetValue(0, out sequences))
                    {
                        sequences = new int[0];
                    }
                }
            }
            Dictionary<int, int> cusNidToSequence = new Dictionary<int, int>();
            for (int i = 0; i < sequences.Length; ++i)
            {
                // Sequence numbers are one-based positions in the list, so the first customer
                // visited gets 1; a customer listed twice keeps the position of its later entry.
                cusNidToSequence[sequences[i]] = i + 1;
            }
            return cusNidToSequence;
        }

        private void LoadRetailPricesBlob(string retailPricesBlob)
        {
        }

        public List<AutoBumpRule> GetAutoBumpRules(int cusNid)
        {
            List<AutoBumpRule> abrs;
            if (!this.autoBumpRulesByCusNid.TryGetValue(cusNid, out abrs))
            {
                // Customers without rules share the single empty list stored under key 0; callers
                // must not add to the returned list or every such customer would see the change.
                return this.autoBumpRulesByCusNid[0];
            }
            return abrs;
        }

        private void LoadAutoBumpRulesBlob(string autoBumpRulesBlob)
        {
            var scanner = new FieldScanner(autoBumpRulesBlob);
            while (scanner.HasField)
            {
                int CusNid = scanner.FetchInt();
                int Priority = scanner.FetchInt();
                int Dow = scanner.FetchInt();
                int Qty = scanner.FetchInt();
                int ItemNid = scanner.FetchInt();
                int OffItemNid = scanner.FetchInt();
                var StartDate = scanner.FetchNullableShortDate();
                var EndDate = scanner.FetchNullableShortDate();
                scanner.BumpToNextLine();
                // Every rule is built with 1 as its second argument regardless of the download.
                AutoBumpRule abr = new AutoBumpRule(Priority, 1, Dow, Qty, ItemNid, OffItemNid, StartDate, EndDate);
                List<AutoBumpRule> abrs;
                // Rules for one customer are kept in file order; Priority is stored on the rule
                // but not used for ordering here.
                if (!this.autoBumpRulesByCusNid.TryGetValue(CusNid, out abrs))
                {
                    abrs = new List<AutoBumpRule>();
                    this.autoBumpRulesByCusNid[CusNid] = abrs;
                }
                abrs.Add(abr);
            }
            // Key 0 is reset to an empty list after loading, so any rules downloaded for customer
            // 0 are discarded and GetAutoBumpRules can always fall back to it.
            this.autoBumpRulesByCusNid[0] = new List<AutoBumpRule>();
        }

#if ORIGINAL_UNBUILT // national product-targeting rules (by customer and item number, numeric dates) and a customer number type are in no download or file
        public IEnumerable<CustomerProductTargetingRule> GetProductTargetingRulesForToday(int cusNid)
        {
            // Today is turned into a yyyyMMdd number so it compares directly with the rules'
            // numeric start and end dates, both inclusive.
            int todayNumeric = int.Parse(DateTime.Today.ToString("yyyyMMdd"), CultureInfo.InvariantCulture);
            return
                from r in this.NationalProductTargetingRules
                where r.StartDate <= todayNumeric
                where todayNumeric <= r.EndDate
                where r.CustomerNumber == 0 || r.CustomerNumber == this.Customer(cusNid).CustomerNumber.IntValue
                orderby r.ItemNumber, r.StartDate
                select r;
        }
#endif

        public int GetSellableInventory(int whseNid, int itemNid)
        {
            int? unstagedInventory = null;
            // For the route's own warehouse the item's warehouse level is used directly; other
            // warehouses report their available inventory first.
            if (whseNid != HandheldRecord.RouteWhseNid)
            {
                unstagedInventory = this.Warehouse(whseNid).GetAvailableInventory(itemNid);
            }
            // A warehouse that has no figure for the item falls through to the item's warehouse
            // level.
            if (unstagedInventory.HasValue)
            {
                return unstagedInventory.Value;
            }

            ItemRecord item = ItemsByItemNid[itemNid];
            // An unknown item reports zero sellable stock instead of failing.
            if (item == null)
            {
                return 0;
            }
            return item.WarehouseLevel;
        }

        public int[] GetAltPackNids(int itemNid)
        {
            // Record number 0 means no item, so an empty list is returned without a lookup.
            if (itemNid == 0)
            {
                return new int[0];
            }

            ItemRecord primaryPack = ItemRecord(itemNid);
            // Alternate packs are always read from the family head, so asking with any member of
            // the family gives the same list.
            if (primaryPack.RecNid == primaryPack.AltPackFamilyNid)
            {
                return primaryPack.GetAltPackNids();
            }
            else
            {
                return ItemRecord(primaryPack.AltPackFamilyNid).GetAltPackNids();
            }
        }

        public ItemRecord GetSmallestAltPack(int AltPackFamilyNid)
        {
            ItemRecord winner = null;

            foreach (int itemNid in GetAltPackNids(AltPackFamilyNid))
            {
                ItemRecord item = ItemRecord(itemNid);
                if (item.AltPackIsFractionOfPrimaryPack)
                {
                    if (winner == null)
                    {
                        winner = item;
                    }
                    else if (item.AltPackCasecount > winner.AltPackCasecount)
                    {
                        winner = item;
                    }
                }
            }

            if (winner != null)
            {
                return winner;
            }
            // When no member is a fraction of the primary pack, the family record itself is
            // returned.
            return ItemRecord(AltPackFamilyNid);
        }

        private void AssignContactRecordsToCustomers()
        {
            // Contacts are added in customer and then sequence order so each customer's contact
            // list comes out already sorted.
            var contactsSortedByCustomerAndSequence = from c in this.AllContactRecords orderby c.CusNid, c.Sequence select c;

            foreach (ContactRecord cr in contactsSortedByCustomerAndSequence)
            {
                Customer(cr.CusNid).Contacts.Add(cr);
            }
        }

        private void AssignSurveysToCustomers()
        {
            foreach (SurveyRecord sr in this.AllSurveyRecords)
            {
                foreach (int cusNid in sr.CusNids)
                {
                    // A customer record number of 0 in a survey's list is a placeholder and is not
                    // assigned.
                    if (cusNid != 0)
                    {
                        Customer(cusNid).SurveyRecords.Add(sr);
                    }
                }
            }
        }

        private void LoadCustomerArInfo(string arInfoBlob)
        {
            FieldScanner scanner = new FieldScanner(arInfoBlob);
            while (scanner.HasField)
            {
                int custNid = scanner.FetchInt();
                DateTime lastPmtDate = scanner.FetchDate();
                int lastPmtDays = scanner.FetchInt();
                decimal lastPmtAmt = scanner.FetchAmount2();
                decimal maxLetterOfCredit = scanner.FetchAmount2();
                DateTime invDateLastOpen = scanner.FetchDate();
                decimal amt0thru30 = scanner.FetchAmount2();
                decimal amt31Thru60 = scanner.FetchAmount2();
                string invDatesOpen = scanner.FetchField();
                string custDebsOpen = scanner.FetchField();
                int cashDiscPcnt = scanner.FetchInt();
                int netTermsDays = scanner.FetchInt();
                bool penaltyEveryone = scanner.FetchBool();
                bool isPenaltyCalc = scanner.FetchBool();
                bool balanceOnCash = scanner.FetchBool();
                int daysTillTriggered = scanner.FetchInt();
                bool verifiedBad = scanner.FetchBool();
                bool doNotPenalize = scanner.FetchBool();
                scanner.BumpToNextLine();

                // Cash discount percentages below 1, including zero and negatives, are raised to 1
                // before the record is stored.
                if (cashDiscPcnt < 1)
                {
                    cashDiscPcnt = 1;
                }
                // A customer can receive several receivables records; each line is appended, not
                // replaced.
                Customer(custNid).ArInfoRecords.Add(new ArInfoRecord(custNid, lastPmtDate, lastPmtDays, lastPmtAmt, maxLetterOfCredit, invDateLastOpen, amt0thru30, amt31Thru60, invDatesOpen, custDebsOpen, cashDiscPcnt, netTermsDays, penaltyEveryone, isPenaltyCalc, balanceOnCash, daysTillTriggered, verifiedBad, doNotPenalize));
            }
        }

        private void LoadLastTruckInspection(string truckInspBlob)
        {
            FieldScanner scanner = new FieldScanner(truckInspBlob);
            while (scanner.HasField)
            {
                int itNumber = scanner.FetchInt();
                DateTime inspDate = scanner.FetchDate();
                int trkNid = scanner.FetchInt();
                int repNid = scanner.FetchInt();
                int autNid = scanner.FetchInt();
                String repUserKey = scanner.FetchField();
                String autUserKey = scanner.FetchField();
                bool inspPassed = scanner.FetchBool();
                bool inspPartialPass = scanner.FetchBool();
                // This flag is read only to keep the field position aligned and its value is
                // dropped.
                scanner.FetchBool();
                String[] items = scanner.FetchField().Split(';');
                sollevik.HashSet<int> itemNidsSetSoFar = new sollevik.HashSet<int>();
                foreach (String item in items)
                {
                    if (item.Trim() != "")
                    {
                        // Each inspection item is expected as text, a dash, then the item record
                        // number; a part without a dash throws while parsing.
                        String[] split = item.Split('-');
                        int itemNid = int.Parse(split[1], CultureInfo.InvariantCulture);
                        // Repeated item numbers collapse into one entry because a set is used.
                        itemNidsSetSoFar.Add(itemNid);
                    }
                }
                decimal value = scanner.FetchAmount2();
                String notes = scanner.FetchField();
                String inspCompletedFromVendVersion = scanner.FetchField();
                scanner.BumpToNextLine();

                SignatureVector[] signatures = new SignatureVector[0];

                // If the section holds several inspections, each overwrites the last, so the final
                // line in the file wins.
                LastCompTruckInsp = new TruckInspectionHist(itNumber, inspDate, trkNid, repNid, autNid, repUserKey, autUserKey, inspPassed, inspPartialPass, itemNidsSetSoFar, signatures, value, notes, inspCompletedFromVendVersion);
                DownloadedMostRecentTruckInsp = LastCompTruckInsp;
            }
        }

        public ILookup<int, MobileC2CSale> C2CSalesByCusNid { get; private set; }
        private void LoadC2CSales(string sectionBlob)
        {
            var blobs = MobileC2CSaleParser.ParseSectionBlob(sectionBlob);

            // Sales are sorted by sell date before grouping, so each customer's group lists its
            // sales oldest first.
            var sorted = from x in blobs
                         orderby x.SellDate
                         select x;


            C2CSalesByCusNid = sorted.ToLookup(x => x.FromCusNid, y => y);
        }

        internal ILookup<int, PalletLineInfoRecord> PalletLineInfoByOrderNumber { get; private set; }
        private void LoadPalletLineInfo(string sectionBlob)
        {
            var sectionStrs = sectionBlob.Split('\n');
            // Splitting on newlines leaves empty pieces for blank or trailing lines, and those are
            // dropped before parsing.
            var blobs = from x in sectionStrs where !string.IsNullOrEmpty(x) select x;
            var records =
                (from x in blobs select PalletLineInfoRecord.FromBlob(x)).ToArray();
            // Several pallet lines may share one order number; the lookup groups them and returns
            // an empty sequence for an unknown order.
            PalletLineInfoByOrderNumber = records.ToLookup(x => x.OrderNumber);


        }

        internal ILookup<int, PredictedVendInfoRecord> PredictedVendInfoByOrderNumber { get; private set; }
        private void LoadPredictedVendInfo(string sectionBlob)
        {
            var sectionStrs = sectionBlob.Split('\n');
            var blobs = from x in sectionStrs where !string.IsNullOrEmpty(x) select x;
            var records =
                (from x in blobs select PredictedVendInfoRecord.FromBlob(x)).ToArray();
            // Grouped by order number like pallet lines, so a missing order yields an empty
            // sequence.
            PredictedVendInfoByOrderNumber = records.ToLookup(x => x.OrderNumber);


        }

        public List<Request> AllOrderRequests { get; private set; }
        private void LoadOrderRequests(string sectionBlob)
        {
            AllOrderRequests = Request.ParseSectionBlob(sectionBlob);
        }

        public IEnumerable<CustomerNote> CustomerNotes { get; private set; }
        private void LoadCustomerNotes(string sectionBlob)
        {
            CustomerNotes = CustomerNote.ParseSectionBlob(sectionBlob);
        }

        public ReplenishmentOrder[] ReplenishmentOrders { get; private set; }
        private void LoadReplenishmentOrders(string sectionBlob)
        {
            var sectionStrs = sectionBlob.Split('\n');
            // Empty lines are skipped; every other line must parse as a full replenishment order.
            var blobs = from x in sectionStrs where !string.IsNullOrEmpty(x) select x;
            var orders = (from x in blobs select ReplenishmentOrder.FromBlob(x)).ToArray();
            this.ReplenishmentOrders = orders;
        }

        public CompanyGroupNote[] CompanyGroupNotes { get; private set; }
        private void LoadCompanyGroupNotes(string sectionBlob)
        {
            CompanyGroupNotes = CompanyGroupNote.ParseSectionBlob(sectionBlob).ToArray();
        }

        public TruckInspectionHist DownloadedMostRecentTruckInsp { get; private set; }

        /// <summary>
        /// Results are produced lazily; the employee list is walked again on each enumeration.
        /// </summary>
        public IEnumerable<Employee> GetEmployeesWhoCanLogin(bool ShowAllWarehouses)
        {
            // Warehouses are ordered once before the loop so each employee is checked against the
            // same display order.
            var wheresSortedByDisplayOrder = (from w in Warehouses orderby w.DisplayOrder select w).ToArray();

            foreach (var e in this.AllEmployees)
            {
                // Inactive employees are excluded before any other rule, including call-centre and
                // cross-dock staff.
                if (e.IsInactive)
                {
                    continue;
                }
                // Call-centre staff and today's cross-dock drivers are listed even at the
                // no-access level because these checks come first.
                if (e.IsCallCenter)
                {
                    yield return e;
                    continue;
                }
                if (e.IsCrossDockDriverToday)
                {
                    yield return e;
                    continue;
                }
                if (e.Level == EmployeeLevel.Noaccess)
                {
                    continue;
                }

                if (ShowAllWarehouses)
                {
                    // With all warehouses shown, an employee is listed once if any of their login
                    // warehouses matches a known warehouse option.
                    foreach (var w in wheresSortedByDisplayOrder)
                    {
                        if (e.LoginInformation.Warehouses.Any(x => x == w.Wropt))
                        {
                            yield return e;
                            break;
                        }
                    }
                }
                else
                {
                    // Otherwise only employees whose home warehouse is today's are listed.
                    if (e.IsHomeWhseToday)
                        yield return e;
                }
            }
        }

        #region File loading

        private string FetchField()
        {
            return this.scanner.FetchField();
        }

        private int FetchInt()
        {
            return this.scanner.FetchInt();
        }

        private void BumpToNextSection()
        {
            this.scanner.BumpToNextSection();
        }

        private void BumpToNextLine()
        {
            this.scanner.BumpToNextLine();
        }

        private string FetchSection()
        {
            return this.scanner.FetchSection();
        }

        public string DatabaseName
        {
            get { return this.databaseName; }
        }

        public string ServerName
        {
            get { return this.serverName; }
        }

        public bool? IsLive
        {
            get { return this._isLive; }
        }

        void LoadHeader()
        {
            // Start and stop times are parsed with the invariant culture so the header reads the
            // same on any device locale.
            this.startTime = DateTime.Parse(this.FetchField(), CultureInfo.InvariantCulture);
            this.stopTime = DateTime.Parse(this.FetchField(), CultureInfo.InvariantCulture);
            this.serverName = this.FetchField();
            this.databaseName = this.FetchField();
            this.numberOfTables = this.FetchInt();
            this.totalNumberOfRecords = this.FetchInt();
            string isLiveStr = this.FetchField();
            // An empty live flag leaves the value unknown; any text other than "1" counts as not
            // live.
            if (isLiveStr == "")
            {
                _isLive = null;
            }
            else
            {
                _isLive = (isLiveStr == "1");
            }
        }

        OneTable[] LoadTables()
        {
            // Get the values
            OneTable[] tables = new OneTable[this.numberOfTables];
            for (int i = 0; i < this.numberOfTables; i++)
            {
                string tableName = FetchField();
                int startRecord = FetchInt();
                // The table number is read only to advance past it.
                int tableNumber = FetchInt();
                int endRecord = FetchInt();
                BumpToNextLine();

                OneTable table = new OneTable(tableName, startRecord, endRecord);
                tables[i] = table;
            }

            // Sort them
            return (from t in tables orderby t.LowIndex select t).ToArray();
        }

        #endregion

        #region MDB_FILE.EMPLOYEE_INFO

        public Employee Employee(int RecNid)
        {
            return Employees[RecNid];
        }

        public Employee Employee(string RecKey)
        {
            return Employees[RecKey];
        }

        public IEnumerable<Employee> AllEmployees { get; private set; }

        #endregion

        #region MDB_FILE.PROMO_SECTION_INF


        public PromoSectionRecord PromoSectionRecord(int RecNid)
        {
            // Unknown record numbers return a shared placeholder section instead of throwing.
            if (PromoSectionRecords.IsValidRecNid(RecNid))
                return PromoSectionRecords[RecNid];
            else
                return MobileDatabase.Download.PromoSectionRecord.UnknownPromoSection;
        }

        public PromoSectionRecord PromoSectionRecord(string RecKey)
        {
            // Since unknown promo sections don't exist in the file, this will initialize to default values
            // So anytime you need to know about a specific promo section regardless of whether it's a valid promosec or not you call this.
            return PromoSectionRecords[RecKey] ?? MobileDatabase.Download.PromoSectionRecord.UnknownPromoSection;

        }

        public IEnumerable<MobileDatabase.Download.PromoSectionRecord> AllPromoSectionRecords
        {
            get { return this.PromoSectionRecords; }
        }

        #endregion

        #region MDB_FILE.BRANDS
        public bool IsValidBrandNid(int BrandNid)
        {
            return Brands.IsValidRecNid(BrandNid);
        }
        public Brand Brand(int RecNid)
        {
            return Brands[RecNid];
        }

        public Brand Brand(string RecKey)
        {
            return Brands[RecKey];
        }

        public IEnumerable<Brand> AllBrands
        {
            get
            {
                return this.Brands;
            }
        }
        #endregion

        #region MDB_FILE.PACKAGE
        public Package Package(int RecNid)
        {
            return Packages[RecNid];
        }

        public Package Package(string RecKey)
        {
            return Packages[RecKey];
        }

        public IEnumerable<Package> AllPackages
        {
            get { return this.Packages; }
        }
        #endregion

        #region MDB_FILE.PAYMENT_TERMS
        public PaymentTerms PaymentTerms(int RecNid)
        {
            return PaymentTermss[RecNid];
        }

        public PaymentTerms PaymentTerms(string RecKey)
        {
            return PaymentTermss[RecKey];
        }

        public IEnumerable<PaymentTerms> AllPaymentTermss
        {
            get { return this.PaymentTermss; }
        }
        #endregion

        #region MDB_FILE.PROMO_CODE
        public PromoCode PromoCode(int RecNid)
        {
            return PromoCodes[RecNid];
        }

        public PromoCode PromoCode(string RecKey)
        {
            return PromoCodes[RecKey];
        }

        public IEnumerable<PromoCode> AllPromoCodes
        {
            get { return this.PromoCodes; }
        }


        #endregion

        #region MDB_FILE.CATEGORY

        public IEnumerable<Category> AllCategories
        {
            get { return this.Categorys; }
        }
        public Category Category(int RecNid)
        {
            return Categorys[RecNid];
        }

        public Category Category(string RecKey)
        {
            return Categorys[RecKey];
        }

        public IEnumerable<Category> AllCategorys
        {
            get { return this.Categorys; }
        }
        #endregion

        #region MDB_FILE.FAMILY_MAJOR_ACCOUNTS

        public FamilyMajorAccount FamilyMajorAccount(int RecNid)
        {
            return FamilyMajorAccounts[RecNid];
        }

        public FamilyMajorAccount FamilyMajorAccount(string RecKey)
        {
            return FamilyMajorAccounts[RecKey];
        }

        public IEnumerable<FamilyMajorAccount> AllFamilyMajorAccounts
        {
            get { return this.FamilyMajorAccounts; }
        }

        #endregion

        #region MDB_FILE.SALES_CHANNELS


        public SalesChannel SalesChannel(int RecNid)
        {
            return SalesChannels[RecNid];
        }

        public SalesChannel SalesChannel(string RecKey)
        {
            return SalesChannels[RecKey];
        }

        public IEnumerable<SalesChannel> AllSalesChannels
        {
            get { return this.SalesChannels; }
        }

        #endregion

        #region MDB_FILE.HOLD_CODES

        public HoldCode HoldCode(int RecNid)
        {
            return HoldCodes[RecNid];
        }

        public HoldCode HoldCode(string RecKey)
        {
            return HoldCodes[RecKey];
        }

        public IEnumerable<HoldCode> AllHoldCodes
        {
            get { return this.HoldCodes; }
        }


        #endregion

        #region MDB_FILE.TERRITORY

        public Territory Territory(int RecNid)
        {
            return Territorys[RecNid];
        }

        public Territory Territory(string RecKey)
        {
            return Territorys[RecKey];
        }

        public IEnumerable<Territory> AllTerritorys
        {
            get { return this.Territorys; }
        }

        #endregion

        #region MDB_FILE.TRUCKS

        public Truck Truck(int RecNid)
        {
            return Trucks[RecNid];
        }

        public Truck Truck(string RecKey)
        {
            return Trucks[RecKey];
        }

        public IEnumerable<Truck> AllTrucks
        {
            get { return this.Trucks; }
        }
        #endregion

        #region MDB_FILE.WAREHOUSE_INFO
        public bool HasMultiWarehouses { get; private set; }

        public Warehouse Warehouse(int RecNid)
        {
            return Warehouses[RecNid];
        }

        public Warehouse Warehouse(string RecKey)
        {
            return Warehouses[RecKey];
        }

        public IEnumerable<Warehouse> AllWarehouses
        {
            get { return this.Warehouses; }
        }
        #endregion

        #region MDB_FILE.SKINNY_ITEM

        public SkinnyItem SkinnyItem(int RecNid)
        {
            return SkinnyItems[RecNid];
        }

        public SkinnyItem SkinnyItem(string RecKey)
        {
            return SkinnyItems[RecKey];
        }

        public IEnumerable<SkinnyItem> AllSkinnyItems
        {
            get { return this.SkinnyItems; }
        }
        #endregion

        #region MDB_FILE.SKINNY_CUSTOMER

        public SkinnyCustomer SkinnyCustomer(int RecNid)
        {
            return SkinnyCustomers[RecNid];
        }

        public SkinnyCustomer SkinnyCustomer(string RecKey)
        {
            return SkinnyCustomers[RecKey];
        }

        public IEnumerable<SkinnyCustomer> AllSkinnyCustomers
        {
            get { return this.SkinnyCustomers; }
        }
        #endregion


        #region MDB_FILE.TDLINX_NEIGHBORHOOD

        public TDLinxNeighborhood TDLinxNeighborhood(int RecNid)
        {
            return TDLinxNeighborhoods[RecNid];
        }

        public TDLinxNeighborhood TDLinxNeighborhood(string RecKey)
        {
            return TDLinxNeighborhoods[RecKey];
        }

        public IEnumerable<TDLinxNeighborhood> AllTDLinxNeighborhoods
        {
            get { return this.TDLinxNeighborhoods; }
        }
        #endregion

        #region MDB_FILE.TDLINX_FOOD_TYPE
        public TDLinxFoodType TDLinxFoodType(int RecNid)
        {
            return TDLinxFoodTypes[RecNid];
        }

        public TDLinxFoodType TDLinxFoodType(string RecKey)
        {
            return TDLinxFoodTypes[RecKey];
        }

        public IEnumerable<TDLinxFoodType> AllTDLinxFoodTypes
        {
            get { return this.TDLinxFoodTypes; }
        }
        #endregion

        #region MDB_FILE.TDLINX_SUB_CHANNEL
        public TDLinxSubChannel TDLinxSubChannel(int RecNid)
        {
            return TDLinxSubChannels[RecNid];
        }

        public TDLinxSubChannel TDLinxSubChannel(string RecKey)
        {
            return TDLinxSubChannels[RecKey];
        }

        public IEnumerable<TDLinxSubChannel> AllTDLinxSubChannels
        {
            get { return this.TDLinxSubChannels; }
        }
        #endregion

        #region MDB_FILE.TDLINX_TRADE_CHANNEL
        public TDLinxTradeChannel TDLinxTradeChannel(int RecNid)
        {
            return TDLinxTradeChannels[RecNid];
        }

        public TDLinxTradeChannel TDLinxTradeChannel(string RecKey)
        {
            return TDLinxTradeChannels[RecKey];
        }

        public IEnumerable<TDLinxTradeChannel> AllTDLinxTradeChannels
        {
            get { return this.TDLinxTradeChannels; }
        }
        #endregion
        #region MDB_FILE.SERVICE_ZONES
        public ServiceZone ServiceZone(int recNid)
        {
            return this.ServiceZones[recNid];
        }
        public ServiceZone ServizeZone(string recKey)
        {
            return this.ServiceZones[recKey];
        }
        public IEnumerable<ServiceZone> AllServiceZones
        {
            get { return this.ServiceZones; }
        }
        #endregion

        #region MDB_FILE.SALESBALANCING_RULES
        public SalesBalancingRule SalesBalancingRule(int recNid)
        {
            return this.SalesBalancingRules[recNid];
        }
        public SalesBalancingRule SalesBalancingRule(string recKey)
        {
            return this.SalesBalancingRules[recKey];
        }
        public IEnumerable<SalesBalancingRule> AllSalesBalancingRules
        {
            get { return this.SalesBalancingRules; }
        }

        #endregion

        #region MDB_FILE.WEBLINK_AUDIENCES

        public WebLinkAudience WebLinkAudience(int recNid)
        {
            return this.WebLinkAudiences[recNid];
        }

        public WebLinkAudience WebLinkAudience(string recKey)
        {
            return this.WebLinkAudiences[recKey];
        }

        public IEnumerable<WebLinkAudience> AllWebLinkAudiences
        {
            get { return this.WebLinkAudiences; }
        }
        #endregion

        #region MDB_FILE.WEBLINK

        public WebLink WebLink(int recNid)
        {
            return this.WebLinks[recNid];
        }

        public WebLink WebLink(string recKey)
        {
            return this.WebLinks[recKey];
        }

        public IEnumerable<WebLink> AllWebLinks
        {
            get { return this.WebLinks; }
        }

        /// <summary>
        /// Filtering runs lazily on each enumeration of the result.
        /// </summary>
        public IEnumerable<WebLink> GetWebLinksForCustomerAndItem(int cusNid, int itemNid)
        {
            return
                from x in this.WebLinks
                where WebLinkIsRelevant(x, cusNid, itemNid)
                select x;
        }

        #endregion
    }
}
