namespace MobileDatabase
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Text;

    using MobileDatabase.Download;

    using sollevik;
    using sollevik.PricingLogic;

    /// <summary>
    ///     This object hold the database that is sent to the handheld.
    /// </summary>
    public partial class MobileDownload
    {
        /// <summary>
        ///     Maximum search results to return.
        /// </summary>
        private const int MaxResults = 1000;

        /// <summary>
        ///     Used to read the database sent from the server.
        /// </summary>
        private FieldScanner scanner;

        /// <summary>
        ///     The format of the source MobileDownload file.
        /// </summary>
        private MobileDownloadFormat FileFormat;
        
        /// <summary>
        ///     The characters that may follow the pattern of the last search.
        /// </summary>
        private static char[] nextPossibleCharactersAfterSearchCompletes;

        /// <summary>
        ///     The item transfer records loaded in ReadNextSection.
        /// </summary>
        private string[] itemTransferBlobs;

        /// <summary>
        ///     Member var for ItemTransfers.
        /// </summary>
        private ItemTransfer[] _lazyItemTransfers;

        /// <summary>
        ///     The purchase records loaded in ReadNextSection.
        /// </summary>
        private string[] purchaseBlobs;

        /// <summary>
        ///     Member var for Purchases.
        /// </summary>
        private Purchase[] _lazyPurchases;

        /// <summary>
        ///     Sequences by cus nid.
        /// </summary>
        private Dictionary<int, int[]> cusNidSequences = new Dictionary<int, int[]>();

        /// <summary>
        ///     Map for looking up autobump rules by cus nids.
        /// </summary>
        private Dictionary<int, List<AutoBumpRule>> autoBumpRulesByCusNid = new Dictionary<int, List<AutoBumpRule>>();

        /// <summary>
        ///     The StartTime in the header.
        /// </summary>
        private DateTime startTime;

        /// <summary>
        ///     The StopTime in the header.
        /// </summary>
        private DateTime stopTime;

        /// <summary>
        ///     The ServerName in the header.
        /// </summary>
        private string serverName;

        /// <summary>
        ///     The DatabaseName in the header.
        /// </summary>
        private string databaseName;

        /// <summary>
        ///     The number of tables in this db file.
        /// </summary>
        private int numberOfTables;

        /// <summary>
        ///     The total number of records in this db file.
        /// </summary>
        private int totalNumberOfRecords;

        /// <summary>
        ///     Last inspection info.
        /// </summary>
        public TruckInspectionHist LastCompTruckInsp = new TruckInspectionHist();

        /// <summary>
        ///     A list of POS requests that are complete with their results.
        /// </summary>
        internal POSRequestStatusRecord[] AllPOSRequestStatusRecords = new POSRequestStatusRecord[] {};

        /// <summary>
        ///     The tax detail blob.
        /// </summary>
        private string taxRatesBlob;

        /// <summary>
        ///     Member var for <see cref="TaxRates" />.
        /// </summary>
        private TaxRates _lazyTaxRates;

        /// <summary>
        ///     The tax schedule detail blob.
        /// </summary>
        private string taxScheduleDetailsBlob;

        /// <summary>
        ///     Member var for <see cref="TaxScheduleDetails" />.
        /// </summary>
        private TaxScheduleDetails _lazyTaxScheduleDetails;

        /// <summary>
        ///     The customer allowcation records.
        /// </summary>
        private string cusAllocationsBlob;

        /// <summary>
        ///     Member var for <see cref="CusAllocations" />.
        /// </summary>
        private CusAllocations _lazyCusAllocations;
        
        private MyTable<Employee> Employees = new MyTable<Employee>();
        private MyTable<PromoSectionRecord> PromoSectionRecords = new MyTable<PromoSectionRecord>();
        private MyTable<Brand> Brands = new MyTable<Brand>();
        private MyTable<Package> Packages = new MyTable<Package>();
        private MyTable<PaymentTerms> PaymentTermss = new MyTable<PaymentTerms>();
        private MyTable<PromoCode> PromoCodes = new MyTable<PromoCode>();
        private MyTable<Category> Categorys = new MyTable<Category>();
        private MyTable<FamilyMajorAccount> FamilyMajorAccounts = new MyTable<FamilyMajorAccount>();
        private MyTable<SalesChannel> SalesChannels = new MyTable<SalesChannel>();
        private MyTable<HoldCode> HoldCodes = new MyTable<HoldCode>();
        private MyTable<Territory> Territorys = new MyTable<Territory>();
        private MyTable<Truck> Trucks = new MyTable<Truck>();
        private MyTable<Warehouse> Warehouses = new MyTable<Warehouse>();
        private MyTable<SkinnyItem> SkinnyItems = new MyTable<SkinnyItem>();
        private MyTable<SkinnyCustomer> SkinnyCustomers = new MyTable<SkinnyCustomer>();
        private MyTable<TDLinxNeighborhood> TDLinxNeighborhoods = new MyTable<TDLinxNeighborhood>();
        private MyTable<TDLinxFoodType> TDLinxFoodTypes = new MyTable<TDLinxFoodType>();
        private MyTable<TDLinxSubChannel> TDLinxSubChannels = new MyTable<TDLinxSubChannel>();
        private MyTable<TDLinxTradeChannel> TDLinxTradeChannels = new MyTable<TDLinxTradeChannel>();
        private MyTable<ServiceZone> ServiceZones = new MyTable<ServiceZone>();
        private MyTable<SalesBalancingRule> SalesBalancingRules = new MyTable<SalesBalancingRule>();
        private MyTable<WebLinkAudience> WebLinkAudiences = new MyTable<WebLinkAudience>();
        private MyTable<WebLink> WebLinks = new MyTable<WebLink>();
        private Dictionary<int, VAInvoiceNumber> VirginiaInvoiceNumbers = new Dictionary<int, VAInvoiceNumber>();

        /// <summary>
        ///     Every ItemRecord sorted by RecNid.
        /// </summary>
        private RecNidArray<ItemRecord> _AllItemRecordsSorted = new RecNidArray<ItemRecord>();

        /// <summary>
        ///     Member var for <see cref="AllItemRecordsLimitedToHandheldPreseller" />.
        /// </summary>
        private RecNidArray<ItemRecord> _lazyAllItemRecordsLimitedToHandheldPreseller;

        /// <summary>
        ///     Member var for <see cref="HandheldPresellerMaySellBeer" />.
        /// </summary>
        private bool? _lazyHandheldPresellerMaySellBeer;

        /// <summary>
        ///     Member var for <see cref="HandheldPresellerMaySellWine" />.
        /// </summary>
        private bool? _lazyHandheldPresellerMaySellWine;

        /// <summary>
        ///     Member var for <see cref="isLive" />.
        /// </summary>
        private bool? _isLive;

        /// <summary>
        ///     Member var for <see cref="CustomersByCusNid" />.
        /// </summary>
        private Dictionary<int, Customer> _lazyCustomersByCusNid;

        /// <summary>
        ///     Member var for <see cref="MinionEmpNids" />.
        /// </summary>
        private int[] _lazyMinionEmpNids;

        /// <summary>
        ///     Member var for <see cref="StatesByRecKey" />.
        /// </summary>
        private Dictionary<string, State> _lazyStatesByRecKey;
        
        private MyTable<RetailPlanogram> RetailPlanograms = new MyTable<RetailPlanogram>();
        private MyTable<DisplayLocationType> DisplayLocationTypes = new MyTable<DisplayLocationType>();

        /// <summary>
        ///     Prevents a default instance of the <see cref="MobileDownload" /> class from being created.
        /// </summary>
        private MobileDownload(Stream stream, MobileDownloadFormat mobileDownloadFormat)
        {
            // Resets the static password cache before a new file is read, so nothing from an
            // earlier load carries over.
            EmployeePasswordManager.Clear();

            FileFormat = mobileDownloadFormat;

            string where = "";
            try
            {
                where = "Preparing to load database from stream";
                // ZippedUTF8 is a raw Deflate stream of UTF-8 text. Unicode is UTF-16
                // little-endian. Every other format is read as plain UTF-8.
                if (mobileDownloadFormat == MobileDownloadFormat.ZippedUTF8)
                {
                    var uncompressed = new DeflateStream(stream, CompressionMode.Decompress);
                    var reader = new StreamReader(uncompressed, Encoding.UTF8);
                    scanner = new FieldScanner(reader, mobileDownloadFormat);
                }
                else if (mobileDownloadFormat == MobileDownloadFormat.Unicode)
                {
                    var reader = new StreamReader(stream, Encoding.Unicode);
                    scanner = new FieldScanner(reader, mobileDownloadFormat);
                }
                else
                {
                    var reader = new StreamReader(stream, Encoding.UTF8);
                    scanner = new FieldScanner(reader, mobileDownloadFormat);
                }

                where = "Loading download.dat section lengths";
                // The first section must start with the marker text. A file that does not is
                // rejected before any other section is parsed.
                string firstLineOfFile = FetchSection();
                if (firstLineOfFile.StartsWith("SollevikMobileDatabase") == false)
                {
                    throw new Exception("MobileDownload format is too old");
                }

                where = "Loading download.dat header";
                LoadHeader();
                BumpToNextSection();

                where = "Loading download.dat table info";
                OneTable[] allTables = LoadTables();
                BumpToNextSection();

                where = "Loading plus option records";
                // A failure here is wrapped, and the outer catch wraps it again with the "where"
                // text. The caller then sees the step name above the inner message.
                try
                {
                    LoadAllPlusOptionRecords(allTables);
                }
                catch (Exception ex)
                {
                    throw new ApplicationException(ex.Message + "\r\n", ex);
                }

                // Skips three sections this loader does not read. The order of every FetchSection
                // and BumpToNextSection below must match the section order in the file exactly, or
                // every later section is read into the wrong loader.
                BumpToNextSection();
                BumpToNextSection();
                BumpToNextSection();

                where = "Loading tax rates blob";
                // The tax rates, customer allocations and tax schedule text is only kept here. It
                // is parsed later through the lazy properties.
                taxRatesBlob = FetchSection();

                where = "Loading customer AR info";
                LoadCustomerArInfo(FetchSection());

                where = "Loading customer allocations blob";
                cusAllocationsBlob = FetchSection();

                where = "Loading auto bump rules";
                LoadAutoBumpRulesBlob(FetchSection());

                where = "Loading schedule sequences blob";
                LoadScheduleSequencesBlob(FetchSection());

                where = "Loading item transfer blobs";
                string itemTransferBlob = FetchSection();
                // An empty or missing section gives an empty array rather than one empty record,
                // which Split would produce.
                if (String.IsNullOrEmpty(itemTransferBlob))
                {
                    this.itemTransferBlobs = new string[] { };
                }
                else
                {
                    this.itemTransferBlobs = itemTransferBlob.Split('\n');
                }

                where = "Loading purchase blobs";
                string purchaseBlob = FetchSection();
                if (String.IsNullOrEmpty(purchaseBlob))
                {
                    this.purchaseBlobs = new string[] { };
                }
                else
                {
                    this.purchaseBlobs = purchaseBlob.Split('\n');
                }

                where = "Loading retail prices blob";
                LoadRetailPricesBlob(FetchSection());

                where = "Loading inventory tags";
                LoadInventoryTags(FetchSection());

                where = "Loading current tap handles";
                LoadCurrentTapHandles(FetchSection());

                where = "Loading POS requests";
                LoadPOSRequests(FetchSection());

                where = "Loading last truck inspection";
                LoadLastTruckInspection(FetchSection());

                where = "Loading current WBTG";
                LoadCurrentWBTGByMenu(FetchSection());

                where = "Assigning contact records to customers";
                // These two run after the sections above have loaded customers. They sit between
                // the FetchSection calls and read no section themselves.
                AssignContactRecordsToCustomers();

                where = "Assigning surveys to customers";
                AssignSurveysToCustomers();

                where = "Loading tax schedule details";
                taxScheduleDetailsBlob = FetchSection();
                BumpToNextSection();

                where = "Loading C2CSales";
                LoadC2CSales(FetchSection());

                where = "Loading pallet line info";
                LoadPalletLineInfo(FetchSection());

                where = "Loading predicted vend info";
                LoadPredictedVendInfo(FetchSection());

                where = "Loading Order Requests";
                LoadOrderRequests(FetchSection());

                where = "Loading Customer Notes";
                LoadCustomerNotes(FetchSection());

                where = "Loading Company Group Notes";
                LoadCompanyGroupNotes(FetchSection());

                where = "Loading pending replenishment orders";
                LoadReplenishmentOrders(FetchSection());

                where = "Loading additional invoice info";
                LoadVirginiaInvoiceNumbers(FetchSection());

                where = "Loading customer retail planograms";
                LoadCustomerRetailPlanograms(FetchSection());

                where = "Loading display locations";
                LoadDisplayLocations(FetchSection());

                where = "Loading display location surveys";
                LoadDisplayLocationSurveys(FetchSection());

                // The scanner is only used while loading. It is released here, and any later
                // FetchSection would fail.
                TotalInNullableByteArrays = scanner.TotalInNullableByteArrays;
                scanner = null;
            }
            catch (Exception e)
            {
                // Every failure is wrapped with the last step reached, so the message names the
                // section that broke.
                throw new ApplicationException(where + "\r\n" + e.Message + "\r\n", e);
            }
        }

        /// <summary>
        ///     Load the invoice number blob that contains Invoice number
        ///     by cus_nid and removed cus master flag by cusflags.
        ///     Key:
        ///     Used as Prefix at invoice for specific customers for VA.
        ///     W = Wholesaler
        ///     TE = Tax Exempt
        ///     empty = everyting else
        /// </summary>
        /// <param name="sectionBlob"></param>
        private void LoadVirginiaInvoiceNumbers(string sectionBlob)
        {
            // One record per line, with tab-separated fields: cus nid, invoice number, flag. Lines
            // with fewer than three fields, such as a trailing empty line, are skipped. A
            // non-numeric field throws.
            string[] lines = sectionBlob.Split('\n');
            foreach (string line in lines)
            {
                string[] pieces = line.Split('\t');
                if (pieces.Length > 2)
                {
                    int cusNid = int.Parse(pieces[0]);
                    int invoiceNumber = int.Parse(pieces[1]);
                    int removedCusMaster = int.Parse(pieces[2]);
                    string prefix = "";
                    // Flag 1 or 3 gives prefix "W" and flag 4 or 6 gives "TE". Flag 2 or 5 keeps
                    // no prefix but uses the cus nid as the invoice number. Any other flag keeps
                    // the given number with an empty prefix. For example, "17\t900\t5" stores
                    // number 17 with no prefix.
                    switch (removedCusMaster)
                    {
                        case 1:
                        case 3:
                            prefix = "W";
                            break;
                        case 4:
                        case 6:
                            prefix = "TE";
                            break;
                        case 2:
                        case 5:
                            invoiceNumber = cusNid;
                            break;
                    }
                    // A later line for the same cus nid replaces the earlier one.
                    VirginiaInvoiceNumbers[cusNid] = new VAInvoiceNumber { InvoiceNumber = invoiceNumber, Prefix = prefix };
                }
            }
        }

        /// <summary>
        ///     Gets a value indicating whether this is a mobile database.
        /// </summary>
        public bool IsMobileDatabase
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        ///     Gets the <see cref="HandheldRecord" />'s RecKey.
        /// </summary>
        public string HandheldId
        {
            get { return HandheldRecord.RecKey; }
        }

        /// <summary>
        ///     Loads the file into memory.
        /// </summary>
        public static MobileDownload LoadFromZippedOrUnzippedFile(string fileName)
        {
            // The format is found by a separate open of the file before it is read, so the file is
            // opened twice.
            MobileDownloadFormat format = GetMobileDownloadFormat(fileName);

            using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                return new MobileDownload(stream, format);
            }
        }

        public static void UnzipFromZippedUTF8ToUTF8(string FileName, string UnzippedFileName)
        {
            Unzip(FileName, UnzippedFileName, Encoding.UTF8);
        }

        public static void UnzipFromZippedUTF8ToUnicode(string FileName, string UnzippedFileName)
        {
            Unzip(FileName, UnzippedFileName, Encoding.Unicode);
        }

        private static void Unzip(string FileName, string UnzippedFileName, Encoding Encoding)
        {
            using (var zippedStream = new FileStream(FileName, FileMode.Open, FileAccess.Read))
            {
                var uncompressed = new DeflateStream(zippedStream, CompressionMode.Decompress);
                // The compressed content is always decoded as UTF-8. The Encoding argument only
                // chooses how the output file is written.
                using (var reader = new StreamReader(uncompressed, Encoding.UTF8))
                {
                    using (var writer = new StreamWriter(UnzippedFileName, false, Encoding))
                    {
                        var buffer = new char[512];
                        int read;
                        while ((read = reader.ReadBlock(buffer, 0, buffer.Length)) > 0)
                        {
                            writer.Write(buffer, 0, read);
                        }
                    }
                }
            }
        }

        public static MobileDownloadFormat GetMobileDownloadFormat(string FileName)
        {
            using (var fs = File.OpenRead(FileName))
            {
                // The checks run in order: UTF-16 with its byte-order mark, then UTF-8 with its
                // mark, then UTF-8 with no mark. Anything else is assumed to be Deflate-compressed
                // UTF-8. A plain file without the marker text at its start is therefore treated as
                // compressed.
                if (FileMatchesPreamble(fs, Encoding.Unicode.GetPreamble(), Encoding.Unicode.GetBytes("SollevikMobileDatabase")))
                {
                    return MobileDownloadFormat.Unicode;
                }
                else if (FileMatchesPreamble(fs, Encoding.UTF8.GetPreamble(), Encoding.UTF8.GetBytes("SollevikMobileDatabase")))
                {
                    return MobileDownloadFormat.UTF8;
                }
                else if (FileMatchesPreamble(fs, null, Encoding.UTF8.GetBytes("SollevikMobileDatabase")))
                {
                    return MobileDownloadFormat.UTF8;
                }
                return MobileDownloadFormat.ZippedUTF8;
            }
        }

        private static bool FileMatchesPreamble(FileStream fs, byte[] preamble, byte[] eoPreamble)
        {
            // Rewinds for every check, because each check reads from the start of the file.
            // Reaching end of file gives -1, which never equals a byte, so a short file fails the
            // check.
            fs.Position = 0;
            var checker = new List<byte>();
            if (preamble != null)
            {
                checker.AddRange(preamble);
            }
            checker.AddRange(eoPreamble);
            for (int i = 0; i < checker.Count; ++i)
            {
                if (checker[i] != fs.ReadByte())
                {
                    return false;
                }
            }
            return true;
        }

        public void SearchCustomers(string searchPattern, out Customer[] matchingCustomerRecords, out char[] nextPossibleChars, RecNidSet allRecNids)
        {
            // Coop customers are never returned. A null allRecNids means no filter by rec nid. The
            // pattern is upper-cased here, but Search compares ignoring case anyway.
            matchingCustomerRecords = Search(from x in AllCustomers
                                             where
                                             !x.IsCoop &&
                                             (allRecNids == null || allRecNids.Contains(x.RecNid))
                                             select x, searchPattern.ToUpper()).ToArray();
            // Valid only because ToArray above has already run Search to the end.
            nextPossibleChars = nextPossibleCharactersAfterSearchCompletes;
        }

        /// <summary>
        ///     Searches for items.
        /// </summary>
        /// <param name="searchPattern">
        ///     The pattern to search for.
        /// </param>
        /// <param name="matchingItemRecords">
        ///     The items that matched.
        /// </param>
        /// <param name="nextPossibleChars">
        ///     The list of next possible chars.
        /// </param>
        /// <param name="allRecNids">If non-null, only items with these rec nids are searched and returned</param>
        public void SearchItemRecords(string searchPattern, out ItemRecord[] matchingItemRecords, out char[] nextPossibleChars, RecNidSet allRecNids)
        {
            matchingItemRecords = Search(from x in AllItemRecords
                                         where (allRecNids == null || allRecNids.Contains(x.RecNid))
                                         select x, searchPattern.ToUpper()).ToArray();
            nextPossibleChars = nextPossibleCharactersAfterSearchCompletes;
        }

        /// <summary>
        ///     Searches for items and uses the specified item list to search with.
        /// </summary>
        /// <param name="searchPattern">
        ///     The pattern to search for.
        /// </param>
        /// <param name="matchingItemRecords">
        ///     The items that matched.
        /// </param>
        /// <param name="nextPossibleChars">
        ///     The list of next possible chars.
        /// </param>
        /// <param name="allItemRecords">The items to search.</param>
        public void SearchItemRecords(string searchPattern, out ItemRecord[] matchingItemRecords, out char[] nextPossibleChars, IEnumerable<ItemRecord> allItemRecords)
        {
            // Searches only the given records. The hints come from those records alone.
            matchingItemRecords = Search(allItemRecords, searchPattern.ToUpper()).ToArray();
            nextPossibleChars = nextPossibleCharactersAfterSearchCompletes;
        }

        /// <summary>
        ///     A generic search for Customers and Items 
        ///     which both use RecKey as their search key.
        /// </summary>
        /// <typeparam name="T">
        ///     Specifies the type to search.
        /// </typeparam>
        /// <param name="recordsToScan">
        ///     The list of records to search.
        /// </param>
        /// <param name="searchPattern">
        ///     The pattern to searh for.
        /// </param>
        /// <returns>
        ///     The search results.
        /// </returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "It is simple enough, though big.")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "It is simple enough, though big.")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "It is simple enough, though big.")]
        private IEnumerable<T> Search<T>(IEnumerable<T> recordsToScan, string searchPattern) where T : PlusOptionRecord
        {
            // Case-insensitive substring search over RecKey, then RecName, of each record. Every
            // match position adds the character just after it to the next-letter hints. An empty
            // pattern matches every record and seeds the hints with every character of both
            // strings.
            var patternLength = searchPattern.Length;
            // Hint table indexed by the low byte of each character, so two characters that share a
            // low byte overwrite each other and only the later one survives. A zero slot means no
            // hint.
            var nextPossibleCharFlags = new char[256];
            int NbrFound = 0;
            // Remembers the last RecName scanned and whether it matched. Runs of records with the
            // same name then reuse that result instead of searching the name again.
            string priorRecName = null;
            bool priorRecNameWasMatched = false;

            foreach (T record in recordsToScan)
            {
                bool foundNid = false;

                // Pass 0 searches RecKey and pass 1 searches RecName. A record is returned if
                // either one matches.
                for (int i = 0; i < 2; i++)
                {
                    string stringToSearch = i == 0 ? record.RecKey : record.RecName;
                    if (searchPattern.Length == 0)
                    {
                        // user hit search without typing even one character
                        // which means he wants it all!
                        foundNid = true;

                        // seed the next possible char for each record
                        foreach (char c in stringToSearch)
                        {
                            nextPossibleCharFlags[c & 255] = c;
                        }
                    }
                    else if (i == 1 &&
                             priorRecName == stringToSearch)
                    {
                        if (priorRecNameWasMatched)
                        {
                            foundNid = true;                            
                        }
                    }
                    else
                    {
                        int pos = 0;
                        bool matched = false;
                        while (true)
                        {
                            // Each found position resumes the search just past the match, so
                            // overlapping matches are not seen. With pattern "AA" in "AAA" only
                            // position 0 matches and the hint is the final 'A'.
                            pos = stringToSearch.IndexOf(searchPattern, pos, StringComparison.OrdinalIgnoreCase);

                            if (pos < 0)
                            {
                                break;
                            }

                            matched = true;

                            pos += patternLength;

                            // A match at the very end of the string has no following character and
                            // adds no hint.
                            if (pos >= stringToSearch.Length)
                            {
                                break;
                            }

                            nextPossibleCharFlags[stringToSearch[pos] & 255] = stringToSearch[pos];
                        }

                        if (matched)
                        {
                            foundNid = true;
                        }

                        if (i == 1)
                        {
                            priorRecName = stringToSearch;
                            priorRecNameWasMatched = matched;
                        }
                    }
                }

                // Matches past MaxResults are still counted but not yielded. The loop keeps
                // running over every record so the hints cover the whole set, not just the first
                // 1000.
                if (foundNid)
                {
                    NbrFound += 1;

                    if (NbrFound <= MaxResults)
                    {
                        yield return record;
                    }
                }
            }

            // store off the characters that may follow the pattern
            nextPossibleCharactersAfterSearchCompletes = nextPossibleCharFlags
                .Where(x => x != 0)
                .Select(x => x)
                .Distinct()
                .ToArray();
        }

        /// <summary>
        ///     Gets the total in nullable byte arrays.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA1811:AvoidUncalledPrivateCode", Justification = "Used in download from server - MobileDownload.cs.")]
        public int TotalInNullableByteArrays { get; private set; }
        
        /// <summary>
        ///     Loads the POS requests blob.
        /// </summary>
        /// <param name="posRequestsBlob">The blob that contains the POS request status records.</param>
        private void LoadPOSRequests(string posRequestsBlob)
        {
            AllPOSRequestStatusRecords = POSRequestStatusRecords.GetAllPOSRequestStatus(posRequestsBlob).ToArray();
        }

        /// <summary>
        ///     Loads the tap handles blob.
        /// </summary>
        /// <param name="taphandlesBlob">The blob that contains the tap handles info.</param>
        private void LoadCurrentTapHandles(string taphandlesBlob)
        {
            var tapHandles = new TapHandles(taphandlesBlob);
            TapHandlesLocations = tapHandles;
        }

        /// <summary>
        ///     Loads the current WBTG by menu.
        /// </summary>
        /// <param name="blob">The blob that contains the current WBTG info.</param>
        private void LoadCurrentWBTGByMenu(string blob)
        {
            var wbtgByMenus = new WBTGByMenu(blob);
            WBTGByMenus = wbtgByMenus;
        }

        /// <summary>
        ///     Loads the inventory tags.
        /// </summary>
        /// <param name="tagsBlob">The blob that contains the inventory tags info.</param>
        private void LoadInventoryTags(string tagsBlob)
        {
            var tags = new InventoryTags(tagsBlob);
            Tags = tags;
        }

        /// <summary>
        ///     Gets an InventoryTag from the taghandle 
        ///     given the cTagId.
        /// </summary>
        /// <param name="cTagId">The tag id we are looking for</param>
        public InventoryTag GetInventoryTag(string cTagId)
        {
            // null check needed for old download without tags
            if (Tags == null)
            {
                return null;
            }
            return Tags.GetInventoryTag(cTagId);
        }
    }
}
