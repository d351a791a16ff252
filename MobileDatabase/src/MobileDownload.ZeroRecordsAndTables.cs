/*
 * Holds shared default records for many downloaded record types, a generic in-memory table of
 * records keyed by record number, a small table descriptor, an invoice number holder, and two
 * lookups built on the downloaded data. MyTable is filled by handing its constructor a
 * FieldScanner and a per-line parsing function. It is then read by record number, where 0 yields a
 * shared default record, or by exact key. GetCustomerProductTargetingRules filters the downloaded
 * targeting rules by customer and by today's date. GetEmployeeLookup filters employees by
 * warehouse, by supervisor reporting lines and by the role flags of the handheld's route employee.
 */
using System;
using System.IO.Compression;
using sollevik;
using System.Collections.Generic;
using System.Linq;
using MobileDatabase.Download;
using UxField = MobileDatabase.Download.UxField;
using System.CodeDom;

namespace MobileDatabase
{
    public partial class MobileDownload
    {
        // In the original script, item record names were replaced with ItemStdPackQty + ItemDesc2 in some places.
        // To be compatible with item name fix from larger title/customer name fix, we will not do this
        // substitution.
        public static bool FixupCokeItemRecNames = false;

        /// <summary>
        /// Each of these static fields holds one default-constructed record of its type. It is
        /// created once, when the class is first used, and the same object is shared by every
        /// MobileDownload instance.
        /// </summary>
        private static MobileDatabase.Download.ItemRecord ZeroItemRecord = new MobileDatabase.Download.ItemRecord();

        private static Customer ZeroCustomer = new Customer();

        private static AuthorizedItemList ZeroAuthorizedItemList = new AuthorizedItemList();

        private static BrandFamily ZeroBrandFamily = new BrandFamily();

        private static ContactRecord ZeroContactRecord = new ContactRecord();

        private static CusLostReason ZeroCusLostReason = new CusLostReason();

        private static DeliveryCharge ZeroDeliveryCharge = new DeliveryCharge();

        private static DownloadedDeliveryRecord ZeroDownloadedDeliveryRecord = new DownloadedDeliveryRecord();

        private static DownloadedOrderToPick ZeroDownloadedOrderToPick = new DownloadedOrderToPick();

        private static DropPoint ZeroDropPoint = new DropPoint();

        private static MinimumOrderQty ZeroMinimumOrderQty = new MinimumOrderQty();

        private static MobileDatabase.Download.VendPlanogramRecord ZeroVendPlanogramRecord = new MobileDatabase.Download.VendPlanogramRecord();

        private static GeographicArea ZeroGeographicArea = new GeographicArea();

        private static Company ZeroCompany = new Company();

        private static CompanyGroup ZeroCompanyGroup = new CompanyGroup();

        private static InvoiceLogo ZeroInvoiceLogo = new InvoiceLogo();

        private static ItemWriteoffReason ZeroItemWriteoffReason = new ItemWriteoffReason();

        private static MboGoal ZeroMboGoal = new MboGoal();

        private static MboIncentiveProgram ZeroMboIncentiveProgram = new MboIncentiveProgram();

        private static NonServiceReason ZeroNonServiceReason = new NonServiceReason();

        private static Objective ZeroObjective = new Objective();

        private static ObjectiveType ZeroObjectiveType = new ObjectiveType();

        private static OrderType ZeroOrderType = new OrderType();

        private static CreditCalendar ZeroCreditCalendar = new CreditCalendar();

        private static Permit ZeroPermit = new Permit();

        private static AdAlert ZeroAdAlert = new AdAlert();

        private static Plant ZeroPlant = new Plant();

        private static PriceBasisRecord ZeroPriceBasisRecord = new PriceBasisRecord();

        private static PriceBookRecord ZeroPriceBookRecord = new PriceBookRecord();

        private static PriceRule ZeroPriceRule = new PriceRule();

        private static PriceSheetRecord ZeroPriceSheetRecord = new PriceSheetRecord();

        private static ProductClass ZeroProductClass = new ProductClass();

        private static ProductSet ZeroProductSet = new ProductSet();

        private static MobileDatabase.Download.CustomerSet ZeroCustomerSet = new MobileDatabase.Download.CustomerSet();

        private static MobileDatabase.Download.CustomerProductTargetingRule ZeroCustomerProductTargetingRule = new MobileDatabase.Download.CustomerProductTargetingRule();

        private static PurchaseCategory ZeroPurchaseCategory = new PurchaseCategory();

        private static RetailPriceList ZeroRetailPriceList = new RetailPriceList();

        private static ShelfSequenceRecord ZeroShelfSequenceRecord = new ShelfSequenceRecord();

        private static Shipper ZeroShipper = new Shipper();

        private static Supplier ZeroSupplier = new Supplier();

        private static SurveyRecord ZeroSurveyRecord = new SurveyRecord();

        private static TapLocation ZeroTapLocation = new TapLocation();

        private static TaxArea ZeroTaxArea = new TaxArea();

        private static TaxClass ZeroTaxClass = new TaxClass();

        private static TICategory ZeroTICategory = new TICategory();

        private static TIItem ZeroTIItem = new TIItem();

        private static WBTGMenu ZeroWBTGMenu = new WBTGMenu();

        private static UxField ZeroUxField = new UxField();

        private static UxSurvey ZeroUxSurvey = new UxSurvey();

        private static UxSurveyLine ZeroUxSurveyLine = new UxSurveyLine();

        private static UxSurveyDownloadAnswer ZeroUxSurveyDownloadAnswer = new UxSurveyDownloadAnswer();

        private static WineAppellation ZeroWineAppellation = new WineAppellation();

        private static WineCharacter ZeroWineCharacter = new WineCharacter();

        private static WineClassification ZeroWineClassification = new WineClassification();

        private static WineColor ZeroWineColor = new WineColor();

        private static Country ZeroCountry = new Country();

        private static WineRegion ZeroWineRegion = new WineRegion();

        private static WineType ZeroWineType = new WineType();

        private static WineVarietal ZeroWineVarietal = new WineVarietal();

        private static CrvContainerType ZeroCrvContainerType = new CrvContainerType();

        private static VoidReason ZeroVoidReason = new VoidReason();

        private static RetailerListType ZeroRetailerListType = new RetailerListType();

        private static BeerAvailability ZeroBeerAvailability = new BeerAvailability();

        private static BeerBrewery ZeroBeerBrewery = new BeerBrewery();

        private static Continent ZeroContinent = new Continent();

        private static BeerCraftCategory ZeroBeerCraftCategory = new BeerCraftCategory();

        private static BeerGlassware ZeroBeerGlassware = new BeerGlassware();

        private static BeerRegionCategory ZeroBeerRegionCategory = new BeerRegionCategory();

        private static BeerStyle ZeroBeerStyle = new BeerStyle();

        private static BeerType ZeroBeerType = new BeerType();

        private static Equipment ZeroEquipment = new Equipment();

        private static EquipmentModel ZeroEquipmentModel = new EquipmentModel();

        private static EquipmentType ZeroEquipmentType = new EquipmentType();

        private static Manufacturer ZeroManufacturer = new Manufacturer();

        private static Coop ZeroCoop = new Coop();

        private static TradingPartner ZeroTradingPartner = new TradingPartner();

        private static ActionItemType ZeroActionItemType = new ActionItemType();

        private static ActionItem ZeroActionItems = new ActionItem();

        private static ComplaintCode ZeroComplaintCode = new ComplaintCode();

        private static SkinnyCustomer ZeroSkinnyCustomer = new SkinnyCustomer();

        private static SkinnyItem ZeroSkinnyItem = new SkinnyItem();

        private static TDLinxNeighborhood ZeroTDLinxNeighborhood = new TDLinxNeighborhood();

        private static TDLinxFoodType ZeroTDLinxFoodType = new TDLinxFoodType();

        private static TDLinxSubChannel ZeroTDLinxSubChannel = new TDLinxSubChannel();

        private static TDLinxTradeChannel ZeroTDLinxTradeChannel = new TDLinxTradeChannel();

        private static County ZeroCounty = new County();

        private static WebLink ZeroWebLink = new WebLink();

        private static WebLinkAudience ZeroWebLinkAudience = new WebLinkAudience();

        /// <summary>
        /// Table of T records stored by RecNid. T must derive from PlusOptionRecord and have a
        /// parameterless constructor, so the table can build its own shared zero record.
        /// </summary>
        private class MyTable<T> : System.Collections.Generic.IEnumerable<T>, System.Collections.IEnumerable where T : PlusOptionRecord, new()
        {
            /// <summary>
            /// The int indexer below treats a null from this array as a record number that was not
            /// downloaded.
            /// </summary>
            public sollevik.RecNidArray<T> Records = new sollevik.RecNidArray<T>();

            public MyTable()
            {
            }

            /// <summary>
            /// Reads exactly nrecs lines. For each line, fn parses a record from the scanner's
            /// current position, and a record whose RecNid is already present replaces the earlier
            /// one. Example: with nrecs 3 and fn returning null on the second line, two records are
            /// stored and the scanner still moves past all three lines.
            /// </summary>
            public MyTable(FieldScanner scanner, int nrecs, System.Func<FieldScanner, T> fn)
            {
                for (int i = 0; i < nrecs; i++)
                {
                    T newItem = fn(scanner);
                    // A null from fn leaves the table unchanged for that line.
                    if (newItem != null)
                        this.Records[newItem.RecNid] = newItem;
                    // Advances even when fn returned null, so a rejected line does not shift the
                    // following records onto the wrong lines.
                    scanner.BumpToNextLine();
                }
            }

            /// <summary>
            /// Zero and negative numbers are rejected before the lookup, so 0 is reported invalid
            /// even though the indexer returns a record for it.
            /// </summary>
            public bool IsValidRecNid(int RecNid)
            {
                return RecNid > 0 && this.Records.Contains(RecNid);
            }

            /// <summary>
            /// Being a static field of a generic class, there is one instance per closed type T,
            /// shared by all MyTable&lt;T&gt; objects of that type.
            /// </summary>
            private static T ZeroRecord = new T();

            public T this[int RecNid]
            {
            	get 
                {
                    // Record number 0 gets the shared default record instead of an exception. Any
                    // other number missing from Records throws.
                    if (RecNid == 0)
                        return MyTable<T>.ZeroRecord;
                    var record = this.Records[RecNid];
                    if (record != null)
                        return record;
                    throw new NidNotDownloadedException(typeof(T), RecNid);
                }
            }

            /// <summary>
            /// Linear scan that compares keys character by character with exact, case-sensitive
            /// matching and returns the first record whose key matches. A null argument throws at
            /// RecKey.Length.
            /// </summary>
            public T this[string RecKey]
            {
                get
                {
                    int keyLen = RecKey.Length;
                    foreach (var rec in this.Records)
                    {
                        // Records whose key length differs are skipped without comparing any
                        // characters.
                        if (rec.RecKey.Length == keyLen)
                        {
                            bool allEqual = true;
                            for (int i = 0; i < keyLen; i++)
                            {
                                if (RecKey[i] != rec.RecKey[i])
                                {
                                    allEqual = false;
                                    break;
                                }
                            }
                            if (allEqual)
                                return rec;
                        }
                    }
                    // No match yields null rather than the NidNotDownloadedException thrown by the
                    // int indexer.
                    return null;
                }
            }

            #region IEnumerable<T> Members

            /// <summary>
            /// Enumerates the stored records in whatever order RecNidArray yields them; the zero
            /// record is not included.
            /// </summary>
            public System.Collections.Generic.IEnumerator<T> GetEnumerator()
            {
                return this.Records.GetEnumerator();
            }

            #endregion

            #region IEnumerable Members

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return this.Records.GetEnumerator();
            }

            #endregion
        }

        /// <summary>
        /// Immutable description of one table: its name, its starting index and its record count.
        /// </summary>
        private class OneTable
        {
            private string tableName;
            private int lowIndex;
            private int numberOfRecords;

            // Properties
            public string TableName { get { return tableName; } }
            public int LowIndex { get { return lowIndex; } }
            public int NumberOfRecords { get { return numberOfRecords; } }

            public OneTable(string tableName, int lowIndex, int numberOfRecords)
            {
                this.tableName = tableName;
                this.lowIndex = lowIndex;
                this.numberOfRecords = numberOfRecords;
            }

            public override string ToString()
            {
                // The n0 format adds culture-specific group separators with no decimals. Example:
                // a table named Items with 1234 records gives "Items: records=1,234" under a
                // culture that uses commas.
                return string.Format("{0}: records={1:n0}", tableName, numberOfRecords);
            }
        }


        /// <summary>
        /// Plain holder pairing an invoice number with its prefix.
        /// </summary>
        public class VAInvoiceNumber
        {
            public int InvoiceNumber { get; set; }
            public string Prefix { get; set; }
        }

        /// <summary>
        /// Yields the rules that target cusNid and are in force today, with both date bounds
        /// inclusive and a missing bound treated as open. Example: a rule whose ThruDate is today
        /// is included, but one whose FromDate is tomorrow is not. If
        /// AllCustomerProductTargetingRules is null, the sequence is empty.
        /// </summary>
        public IEnumerable<CustomerProductTargetingRule> GetCustomerProductTargetingRules(int cusNid)
        {
            if (this.AllCustomerProductTargetingRules != null)
            {
                // Today's date is read once, when enumeration starts, so every rule in one pass is
                // compared against the same date.
                sollevik.ShortDate today = (sollevik.ShortDate)DateTime.Today;
                foreach (var rule in this.AllCustomerProductTargetingRules)
                {
                    // A rule with null TargetCustomers matches no customer.
                    if (rule.TargetCustomers != null && rule.TargetCustomers.Contains(cusNid) && (!rule.FromDate.HasValue || rule.FromDate <= today) && (!rule.ThruDate.HasValue || rule.ThruDate >= today))
                        yield return rule;
                }
            }
        }

        /// <summary>
        /// Being an iterator, nothing here runs until the result is enumerated, so HandheldRecord
        /// and AllEmployees are read at that moment. The starting pool is employees in the
        /// handheld's warehouse, plus any employee not restricted to an assigned warehouse.
        /// </summary>
        public IEnumerable<Employee> GetEmployeeLookup(bool ShowAllWarehouses)
        {
            var handheldWhseNid = this.HandheldRecord.RouteWhseNid;
            var employeesInWarehouse = this.AllEmployees.Where(x => x.WhseNid == handheldWhseNid || !x.IsRestrictedToAssignedWarehouse);
            // On a warehouse handheld, only warehouse managers are offered. When ShowAllWarehouses
            // is false, they must also belong to the handheld's warehouse; when it is true,
            // unrestricted managers from other warehouses also appear, because the starting pool
            // already excludes restricted ones.
            if (this.HandheldRecord.IsWarehouse)
            {
                foreach (var whse in employeesInWarehouse)
                {
                    // Employee RecNid 1 is left out here and in the route branch.
                    if (whse.RecNid != 1 && whse.WhseManagerFlag && (whse.WhseNid == this.HandheldRecord.RouteWhseNid || ShowAllWarehouses)) {
                        yield return whse;
                    }
                }
            }
            else
            {
                // On a route handheld, the route employee's role flags decide which roles are
                // offered.
                var routeDriver = this.Employee(this.HandheldRecord.RouteEmpNid);
                // The handheld's own employee decides the supervisor filter. Both Employee lookups
                // happen once, at the start of enumeration.
                var iAmSupervisor = this.Employee(this.HandheldRecord.HandheldEmpNid).SupervisorFlag;
                foreach (var emp in employeesInWarehouse)
                {
                    if (emp.RecNid == 1)
                        continue;

                    // A supervisor sees only employees listed in ReportsToEmpNids.
                    if (iAmSupervisor &&
                        !this.HandheldRecord.ReportsToEmpNids.Contains(emp.RecNid))
                        continue;

                    // The branches are tested in order and the first match wins. A route employee
                    // with ServiceTechFlag sees only service techs, whatever other flags they
                    // hold.
                    if (routeDriver.ServiceTechFlag)
                    {
                        if (emp.ServiceTechFlag)
                        {
                            yield return emp;
                        }
                    }
                    else if (routeDriver.PresellerFlag && routeDriver.DriverFlag)
                    {
                        // Example: a route employee who is both preseller and driver sees
                        // presellers, drivers and warehouse managers.
                        if (emp.PresellerFlag || emp.DriverFlag || emp.WhseManagerFlag)
                        {
                            yield return emp;
                        }
                    }
                    else if (routeDriver.PresellerFlag)
                    {
                        if (emp.PresellerFlag)
                        {
                            yield return emp;
                        }
                    }
                    else if (routeDriver.DriverFlag || routeDriver.WhseManagerFlag)
                    {
                        // A route employee who is a driver or warehouse manager, but not a
                        // preseller, sees drivers and warehouse managers.
                        if (emp.DriverFlag || emp.WhseManagerFlag)
                        {
                            yield return emp;
                        }
                    }
                    else
                    {
                        // A route employee with none of the tested role flags sees every employee
                        // who passed the earlier filters.
                        yield return emp;
                    }

                }
            }
        }
    }
}
