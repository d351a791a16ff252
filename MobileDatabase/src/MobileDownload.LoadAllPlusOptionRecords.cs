using System;
using System.Collections.Generic;
using System.Linq;
using CommonTypes;
using sollevik;
using MobileDatabase.Download;

namespace MobileDatabase
{
    public partial class MobileDownload
    {
        /// <summary>
        /// The order and the NumberOfRecords of each entry in tables must match the file exactly,
        /// because every branch reads from the same scanner. If one table reads more or fewer
        /// records than the file holds, the next table starts on the wrong line and either fails or
        /// fills its fields from the wrong data. Nothing is returned; all results are stored in
        /// fields of this instance.
        /// </summary>
        private void LoadAllPlusOptionRecords(OneTable[] tables)
        {
            // skip the header line in the file
            scanner.BumpToNextLine();

            // Tables are handled strictly in array order. If a name appears twice, the second pass
            // allocates a new collection and replaces the one filled by the first.
            foreach (var t in tables)
            {
                // This count sets both the size of each allocated array and the number of loop
                // passes. A count of zero gives an empty array and reads nothing from the scanner
                // for that table.
                var nMySubRecKeys = t.NumberOfRecords;
                // The counter is reset for every table, so the record number shown by the catch
                // below is a position within the current table and not within the whole file.
                scanner.NumberOfCallsToBumpToNextLine = 0;
                // Each table has its own try, so the catch can name the table that was being read
                // when the error happened.
                try
                {
                    // A switch on a string compares the exact, case-sensitive table name. A name
                    // with a different spelling or case goes to the default branch, and its
                    // records are read past instead of stored.
                    switch (t.TableName)
                    {
                        case "Customers":
                            // This array is in file order only until the end of this method, where
                            // it is shrunk and then replaced by a copy sorted on RecName.
                            this.AllCustomers = new Download.Customer[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllCustomers[i] = new Download.Customer(scanner);
                                // In every array branch, Skip follows each record constructor. The
                                // default branch, which calls only Skip once per record to pass
                                // over a table, shows that this is what moves to the next record.
                                // Without it, the next constructor would start reading part-way
                                // through the same record.
                                Skip();
                            }
                            break;

                        case "CustomerSets":
                            this.AllCustomerSets = new Download.CustomerSet[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllCustomerSets[i] = new Download.CustomerSet(scanner);
                                Skip();
                            }
                            break;

                        case "PriceRules":
                            this.AllPriceRules = new Download.PriceRule[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllPriceRules[i] = new Download.PriceRule(scanner);
                                Skip();
                            }
                            break;

                        case "Permits":
                            this.AllPermits = new Download.Permit[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllPermits[i] = new Download.Permit(scanner);
                                Skip();
                            }
                            break;

                        case "AdAlerts":
                            this.AllAdAlerts = new Download.AdAlert[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllAdAlerts[i] = new Download.AdAlert(scanner);
                                Skip();
                            }
                            break;

                        case "RetailPriceLists":
                            this.AllRetailPriceLists = new Download.RetailPriceList[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllRetailPriceLists[i] = new Download.RetailPriceList(scanner);
                                Skip();
                            }
                            break;

                        case "AuthorizedItemLists":
                            this.AllAuthorizedItemLists = new Download.AuthorizedItemList[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllAuthorizedItemLists[i] = new Download.AuthorizedItemList(scanner);
                                Skip();
                            }
                            break;

                        case "ProductSets":
                            this.AllProductSets = new Download.ProductSet[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllProductSets[i] = new Download.ProductSet(scanner);
                                Skip();
                            }
                            break;

                        // No barcode collection is allocated. Barcode records are only merged into
                        // the item records they point to and are not kept on their own.
                        case "BarCodes":
                            // create barocde records
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                // Each barcode record is read in full first, so its item reference
                                // and its code are both available before the item is changed.
                                var bcRec = new BarCodeRecord(scanner);
                                // The item is looked up by the barcode's ItemNid, and the result
                                // is used without a null check. A barcode whose item cannot be
                                // found throws, and the catch reports it as a failing BarCodes
                                // record.
                                var itemRec = this.ItemRecord(bcRec.ItemNid);
                                // The barcode record's RecKey is the code that is compared with
                                // the item's codes and, if it is new, stored on the item.
                                var upc = bcRec.RecKey;

                                // Example: for a primary-pack item whose RetailUPC equals this
                                // code, nothing is added. For an item whose RecKey equals this
                                // code, nothing is added. Any other code, such as a second code
                                // for the same primary-pack item, falls through to the else branch
                                // and is added to that item's Barcodes list.
                                if (itemRec.IsPrimaryPack && itemRec.RetailUPC == upc)
                                {
                                    // This barcode is the primary pack's UPC, and it's already stored in the item record, so don't re-add it.
                                }
                                else if (itemRec.RecKey == upc)
                                {
                                    // This barcode is one of the primary pack's alt codes, and it's already stored in the item record (in RecKey), so don't re-add it.
                                }
                                else
                                {
                                    // The list is created only when the first extra code arrives,
                                    // with a capacity of 1, so items with no extra barcodes keep a
                                    // null Barcodes field. Code that reads it must allow for null.
                                    if(itemRec.Barcodes == null)
                                        itemRec.Barcodes = new List<NumericStringLong>(1);
                                    // No check is made for codes already in the list. If the same
                                    // code appears twice for one item in this table, it is added
                                    // twice.
                                    itemRec.Barcodes.Add(new NumericStringLong(upc));
                                }

                                // Skip runs for every barcode, whether or not it was stored, so
                                // the scanner advances the same way in all three branches.
                                Skip();
                            }
                            break;

                        case "BrandFamilies":
                            this.AllBrandFamilys = new Download.BrandFamily[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllBrandFamilys[i] = new Download.BrandFamily(scanner);
                                Skip();
                            }
                            break;

                        case "Brands":
                            // For MyTable branches this method makes no Skip call. The factory and
                            // the count are passed to MyTable, so reading each record and moving
                            // past it is left to that class, which must use up exactly
                            // nMySubRecKeys records for the next table to line up.
                            this.Brands = new MyTable<Brand>(scanner, nMySubRecKeys, s => new Download.Brand(s));
                            break;

                        case "Categories":
                            this.Categorys = new MyTable<Category>(scanner, nMySubRecKeys, s => new Download.Category(s));
                            break;

                        case "Contacts":
                            this.AllContactRecords = new Download.ContactRecord[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllContactRecords[i] = new Download.ContactRecord(scanner);
                                Skip();
                            }
                            break;

                        case "CusLostReasons":
                            this.AllCusLostReasons = new Download.CusLostReason[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllCusLostReasons[i] = new Download.CusLostReason(scanner);
                                Skip();
                            }
                            break;

                        case "DeliveryCharges":
                            this.AllDeliveryCharges = new Download.DeliveryCharge[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllDeliveryCharges[i] = new Download.DeliveryCharge(scanner);
                                Skip();
                            }
                            break;

                        case "Deliveries":
                            // The Deliveries table is stored in AllDownloadedDeliveryRecords, so a
                            // search by table name will not find the field.
                            this.AllDownloadedDeliveryRecords = new Download.DownloadedDeliveryRecord[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllDownloadedDeliveryRecords[i] = new Download.DownloadedDeliveryRecord(scanner);
                                Skip();
                            }
                            break;

                        case "OrdersToPick":
                            // The OrdersToPick table is stored in AllDownloadedOrderToPicks.
                            this.AllDownloadedOrderToPicks = new Download.DownloadedOrderToPick[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllDownloadedOrderToPicks[i] = new Download.DownloadedOrderToPick(scanner);
                                Skip();
                            }
                            break;

                        case "DropPoints":
                            this.AllDropPoints = new Download.DropPoint[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllDropPoints[i] = new Download.DropPoint(scanner);
                                Skip();
                            }
                            break;

                        case "Employees":
                            // Employees are kept in a MyTable here. After the loop they are shrunk
                            // and copied into AllEmployees in RecName order.
                            this.Employees = new MyTable<Employee>(scanner, nMySubRecKeys, s => new Employee(s));
                            break;

                        case "FamilyMajorAccounts":
                            this.FamilyMajorAccounts = new MyTable<FamilyMajorAccount>(scanner, nMySubRecKeys, s => new Download.FamilyMajorAccount(s));
                            break;

                        case "GeographicAreas":
                            this.AllGeographicAreas = new Download.GeographicArea[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllGeographicAreas[i] = new Download.GeographicArea(scanner);
                                Skip();
                            }
                            break;

                        case "Handhelds":
                            // The Handhelds table is stored in AllHandheldRecords.
                            this.AllHandheldRecords = new Download.HandheldRecord[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllHandheldRecords[i] = new Download.HandheldRecord(scanner);
                                Skip();
                            }
                            break;

                        case "HoldCodes":
                            this.HoldCodes = new MyTable<HoldCode>(scanner, nMySubRecKeys, s => new Download.HoldCode(s));
                            break;

                        case "Companies":
                            // The CompanyGroups branch reads the RecNids of this array, so it
                            // depends on this array having been filled before CompanyGroups is
                            // reached in the tables order.
                            this.AllCompanies = new Download.Company[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllCompanies[i] = new Download.Company(scanner);
                                Skip();
                            }
                            break;

                        case "Items":
                            // A new collection is created for each Items table, which replaces any
                            // item records loaded before. The BarCodes branch changes item records
                            // in place, so barcodes merged before this point are not carried over.
                            this.ItemsByItemNid = new RecNidArray<ItemRecord>();
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                // The record is read and its PPI possibly replaced before it is
                                // stored, so later items in this table that name it as their pack
                                // family see the value after this step.
                                var ir = new ItemRecord(scanner);
                                ItemRecord packFamilyRecord;
                                // The PPI is copied only when the item names another item as its
                                // pack family and that family record was already read earlier in
                                // this table. Example: item 12 with AltPackFamilyNid 7 takes the
                                // PPI of item 7 if 7 came before it in the file. If 7 comes later,
                                // item 12 keeps its own PPI. An item whose family nid equals its
                                // own ItemNid is left alone.
                                if (ir.AltPackFamilyNid != ir.ItemNid && ItemsByItemNid.TryGetValue(ir.AltPackFamilyNid, out packFamilyRecord))
                                    ir.PPI = packFamilyRecord.PPI;
                                // Because records are stored as they are read, PPI values pass
                                // along chains. If item C is read first, then B with family C,
                                // then A with family B, then B takes C's PPI, and A then takes B's
                                // value, which is C's.
                                this.ItemsByItemNid[ir.RecNid] = ir;
                                // Skip runs after the record is stored, whether or not a PPI was
                                // copied.
                                Skip();
                            }
                            // Shrinking runs once, after all items are read and before the sorted
                            // index is built, so the sorted index is built from the shrunk
                            // collection.
                            Download.ItemRecord.ShrinkItems(this.ItemsByItemNid);

                            // This is a second index over the items, ordered by name, which sits
                            // alongside ItemsByItemNid. It is rebuilt here each time an Items
                            // table is read.
                            this._AllItemRecordsSorted = new RecNidArray<ItemRecord>();
                            {
                                // Sorted positions start at 1 and run without gaps. Example: with
                                // three items, the positions used are 1, 2 and 3.
                                var recordids = 1;
                                // OrderBy is a stable sort, so items with the same RecName keep
                                // the order in which ItemsByItemNid enumerates them. Example:
                                // items named "Cola", "Ale" and "Beer" land at positions 1 = Ale,
                                // 2 = Beer and 3 = Cola.
                                foreach (var ir in ItemsByItemNid.OrderBy(x => x.RecName))
                                    this._AllItemRecordsSorted[recordids++] = ir;
                            }
                            break;

                        case "ItemWriteoffs":
                            // The ItemWriteoffs table is stored in AllItemWriteoffReasons.
                            this.AllItemWriteoffReasons = new Download.ItemWriteoffReason[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllItemWriteoffReasons[i] = new Download.ItemWriteoffReason(scanner);
                                Skip();
                            }
                            break;

                        case "NonServiceReasons":
                            this.AllNonServiceReasons = new Download.NonServiceReason[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllNonServiceReasons[i] = new Download.NonServiceReason(scanner);
                                Skip();
                            }
                            break;

                        case "OrderTypes":
                            this.AllOrderTypes = new Download.OrderType[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllOrderTypes[i] = new Download.OrderType(scanner);
                                Skip();
                            }
                            // The array is replaced by a new one sorted on RecName after all
                            // records have been read, so index positions in AllOrderTypes follow
                            // name order and not file order. Records with equal names keep their
                            // file order, because OrderBy is stable.
                            this.AllOrderTypes = this.AllOrderTypes.OrderBy(x => x.RecName).ToArray();
                            break;

                        case "Packages":
                            this.Packages = new MyTable<Package>(scanner, nMySubRecKeys, s => new Package(s));
                            break;

                        case "PaymentTerms":
                            this.PaymentTermss = new MyTable<Download.PaymentTerms>(scanner, nMySubRecKeys, s => new Download.PaymentTerms(s));
                            break;

                        case "CreditCalendars":
                            this.AllCreditCalendars = new Download.CreditCalendar[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllCreditCalendars[i] = new Download.CreditCalendar(scanner);
                                Skip();
                            }
                            break;

                        case "PriceBasis":
                            this.AllPriceBasisRecords = new PriceBasisRecord[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllPriceBasisRecords[i] = new PriceBasisRecord(scanner);
                                Skip();
                            }
                            break;

                        case "PriceBooks":
                            this.AllPriceBookRecords = new Download.PriceBookRecord[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllPriceBookRecords[i] = new Download.PriceBookRecord(scanner);
                                Skip();
                            }
                            break;

                        case "PriceSheets":
                            this.AllPriceSheetRecords = new Download.PriceSheetRecord[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllPriceSheetRecords[i] = new Download.PriceSheetRecord(scanner);
                                Skip();
                            }
                            break;

                        case "ProductClasses":
                            this.AllProductClasss = new Download.ProductClass[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllProductClasss[i] = new Download.ProductClass(scanner);
                                Skip();
                            }
                            break;

                        case "Promotions":
                            // The record is constructed, and so read from the scanner, before its
                            // key is checked. A promotion with a null or empty RecKey therefore
                            // still moves the scanner past its record, but the factory returns
                            // null instead of the record. How a null result is handled is up to
                            // MyTable.
                            this.PromoSectionRecords = new MyTable<PromoSectionRecord>(scanner, nMySubRecKeys, s =>
                                {
                                    var x = new PromoSectionRecord(s);
                                    if (string.IsNullOrEmpty(x.RecKey))
                                        return null;
                                    return x;
                                });

                            break;

                        case "PromoCodes":
                            this.PromoCodes = new MyTable<PromoCode>(scanner, nMySubRecKeys, s => new Download.PromoCode(s));
                            break;

                        case "SalesChannels":
                            this.SalesChannels = new MyTable<Download.SalesChannel>(scanner, nMySubRecKeys, s => new Download.SalesChannel(s));
                            break;

                        case "ShelfSequences":
                            this.AllShelfSequenceRecords = new Download.ShelfSequenceRecord[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllShelfSequenceRecords[i] = new Download.ShelfSequenceRecord(scanner);
                                Skip();
                            }
                            break;

                        case "TaxAreas":
                            this.AllTaxAreas = new Download.TaxArea[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllTaxAreas[i] = new Download.TaxArea(scanner);
                                Skip();
                            }
                            break;

                        case "CrvContainerTypes":
                            this.AllCrvContainerTypes = new Download.CrvContainerType[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllCrvContainerTypes[i] = new Download.CrvContainerType(scanner);
                                Skip();
                            }
                            break;

                        case "TaxClasses":
                            this.AllTaxClasss = new Download.TaxClass[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllTaxClasss[i] = new Download.TaxClass(scanner);
                                Skip();
                            }
                            break;

                        case "Trucks":
                            this.Trucks = new MyTable<Download.Truck>(scanner, nMySubRecKeys, s => new Download.Truck(s));
                            break;

                        case "Warehouses":
                            this.Warehouses = new MyTable<Download.Warehouse>(scanner, nMySubRecKeys, s => new Download.Warehouse(s));
                            // The flag is true only when two or more warehouses were loaded. With
                            // zero or one it is false. It is set only when a Warehouses table is
                            // present in tables; otherwise it keeps whatever value it had before
                            // this method.
                            this.HasMultiWarehouses = this.Warehouses.Count() > 1;
                            break;

                        case "RetailInitiatives":
                            this.AllRetailInitiatives = new Download.RetailInitiative[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllRetailInitiatives[i] = new Download.RetailInitiative(scanner);
                                Skip();
                            }
                            break;

                        case "Surveys":
                            this.AllSurveyRecords = new Download.SurveyRecord[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllSurveyRecords[i] = new Download.SurveyRecord(scanner);
                                Skip();
                            }
                            break;

                        case "Shippers":
                            this.AllShippers = new Download.Shipper[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllShippers[i] = new Download.Shipper(scanner);
                                Skip();
                            }
                            break;

                        case "States":
                            this.AllStates = new Download.State[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllStates[i] = new Download.State(scanner);
                                Skip();
                            }
                            break;

                        case "Suppliers":
                            this.AllSuppliers = new Download.Supplier[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllSuppliers[i] = new Download.Supplier(scanner);
                                Skip();
                            }
                            break;

                        case "PurchaseCategories":
                            this.AllPurchaseCategorys = new Download.PurchaseCategory[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllPurchaseCategorys[i] = new Download.PurchaseCategory(scanner);
                                Skip();
                            }
                            break;

                        case "Plants":
                            this.AllPlants = new Download.Plant[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllPlants[i] = new Download.Plant(scanner);
                                Skip();
                            }
                            break;

                        case "InvoiceLogos":
                            this.AllInvoiceLogos = new Download.InvoiceLogo[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllInvoiceLogos[i] = new Download.InvoiceLogo(scanner);
                                Skip();
                            }
                            break;

                        case "MboGoals":
                            this.AllMboGoals = new Download.MboGoal[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllMboGoals[i] = new Download.MboGoal(scanner);
                                Skip();
                            }
                            break;

                        case "MboIncentivePrograms":
                            this.AllMboIncentivePrograms = new Download.MboIncentiveProgram[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllMboIncentivePrograms[i] = new Download.MboIncentiveProgram(scanner);
                                Skip();
                            }
                            break;

                        case "TapLocations":
                            this.AllTapLocations = new Download.TapLocation[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllTapLocations[i] = new Download.TapLocation(scanner);
                                Skip();
                            }
                            break;

                        case "WBTGMenus":
                            this.AllWBTGMenus = new Download.WBTGMenu[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllWBTGMenus[i] = new Download.WBTGMenu(scanner);
                                Skip();
                            }
                            break;

                        case "Territories":
                            // Territories are stored in the Territorys MyTable.
                            this.Territorys = new MyTable<Territory>(scanner, nMySubRecKeys, s => new Territory(s));
                            break;

                        case "Messages":
                            this.Messages = new Download.Message[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.Messages[i] = new Download.Message(scanner);
                                Skip();
                            }
                            break;

                        case "TICategories":
                            #pragma warning disable 612
                            // Warning 612 is the warning for using a member marked obsolete. It is
                            // switched off only around this branch, and these records are still
                            // read and stored like the others.
                            this.AllTICategorys = new Download.TICategory[nMySubRecKeys];
                            for(var i=0; i<nMySubRecKeys; ++i)
                            {
                                this.AllTICategorys[i] = new Download.TICategory(scanner);
                                Skip();
                            }
                            #pragma warning restore 612
                            break;

                        case "TIItems":
                            #pragma warning disable 612
                            this.AllTIItems = new Download.TIItem[nMySubRecKeys];
                            for(var i=0; i<nMySubRecKeys; ++i)
                            {
                                this.AllTIItems[i] = new Download.TIItem(scanner);
                                Skip();
                            }
                            #pragma warning restore 612
                            break;

                        case "UxFields":
                            this.AllUxFields = new Download.UxField[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllUxFields[i] = new Download.UxField(scanner);
                                Skip();
                            }
                            break;

                        case "UxSurveys":
                            this.AllUxSurveys = new Download.UxSurvey[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllUxSurveys[i] = new Download.UxSurvey(scanner);
                                Skip();
                            }
                            break;

                        case "UxSurveyLines":
                            this.AllUxSurveyLines = new Download.UxSurveyLine[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllUxSurveyLines[i] = new Download.UxSurveyLine(scanner);
                                Skip();
                            }
                            break;

                        case "UxSurveyDownloadAnswers":
                            this.AllUxSurveyDownloadAnswers = new Download.UxSurveyDownloadAnswer[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllUxSurveyDownloadAnswers[i] = new Download.UxSurveyDownloadAnswer(scanner);
                                Skip();
                            }
                            break;

                        case "EdiPartners":
                            // The EdiPartners table is stored as trading partners. The merge after
                            // the loop looks these partners up by RecNid through TradingPartner,
                            // so supplements can only be applied to partners loaded here.
                            this.AllTradingPartners = new Download.TradingPartner[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllTradingPartners[i] = new Download.TradingPartner(scanner);
                                Skip();
                            }
                            break;

                        case "TradingPartnerSupplements":
                            // Supplements are kept only until the end of the loop. They are then
                            // copied onto their trading partners and the field is set to null.
                            this.AllTradingPartnerSupplements = new Download.TradingPartnerSupplements[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllTradingPartnerSupplements[i] = new Download.TradingPartnerSupplements(scanner);
                                Skip();
                            }
                            break;

                        case "Equipment":
                            this.AllEquipment = new Download.Equipment[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllEquipment[i] = new Download.Equipment(scanner);
                                Skip();
                            }
                            break;

                        case "EquipmentTypes":
                            this.AllEquipmentTypes = new Download.EquipmentType[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllEquipmentTypes[i] = new Download.EquipmentType(scanner);
                                Skip();
                            }
                            break;

                        case "EquipmentModels":
                            this.AllEquipmentModels = new Download.EquipmentModel[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllEquipmentModels[i] = new Download.EquipmentModel(scanner);
                                Skip();
                            }
                            break;

                        case "Manufacturers":
                            this.AllManufacturers = new Download.Manufacturer[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllManufacturers[i] = new Download.Manufacturer(scanner);
                                Skip();
                            }
                            break;

                        case "VendPlanograms":
                            this.AllVendPlanogramRecords = new Download.VendPlanogramRecord[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllVendPlanogramRecords[i] = new Download.VendPlanogramRecord(scanner);
                                Skip();
                            }
                            break;


                        case "WineAppellations":
                            this.AllWineAppellations = new Download.WineAppellation[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllWineAppellations[i] = new Download.WineAppellation(scanner);
                                Skip();
                            }
                            break;

                        case "WineCharacters":
                            this.AllWineCharacters = new Download.WineCharacter[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllWineCharacters[i] = new Download.WineCharacter(scanner);
                                Skip();
                            }
                            break;

                        case "WineClassifications":
                            this.AllWineClassifications = new Download.WineClassification[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllWineClassifications[i] = new Download.WineClassification(scanner);
                                Skip();
                            }
                            break;

                        case "WineColors":
                            this.AllWineColors = new Download.WineColor[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllWineColors[i] = new Download.WineColor(scanner);
                                Skip();
                            }
                            break;

                        case "Countries":
                            this.AllCountries = new Download.Country[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllCountries[i] = new Download.Country(scanner);
                                Skip();
                            }
                            break;

                        case "WineRegions":
                            this.AllWineRegions = new Download.WineRegion[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllWineRegions[i] = new Download.WineRegion(scanner);
                                Skip();
                            }
                            break;

                        case "WineTypes":
                            this.AllWineTypes = new Download.WineType[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllWineTypes[i] = new Download.WineType(scanner);
                                Skip();
                            }
                            break;

                        case "WineVarietals":
                            this.AllWineVarietals = new Download.WineVarietal[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllWineVarietals[i] = new Download.WineVarietal(scanner);
                                Skip();
                            }
                            break;

                        case "BeerAvailabilities":
                            this.AllBeerAvailabilities = new Download.BeerAvailability[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllBeerAvailabilities[i] = new Download.BeerAvailability(scanner);
                                Skip();
                            }
                            break;

                        case "BeerBreweries":
                            this.AllBeerBreweries = new Download.BeerBrewery[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllBeerBreweries[i] = new Download.BeerBrewery(scanner);
                                Skip();
                            }
                            break;

                        case "Continents":
                            this.AllContinents = new Download.Continent[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllContinents[i] = new Download.Continent(scanner);
                                Skip();
                            }
                            break;

                        case "BeerCraftCategories":
                            this.AllBeerCraftCategories = new Download.BeerCraftCategory[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllBeerCraftCategories[i] = new Download.BeerCraftCategory(scanner);
                                Skip();
                            }
                            break;

                        case "BeerGlasswares":
                            this.AllBeerGlasswares = new Download.BeerGlassware[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllBeerGlasswares[i] = new Download.BeerGlassware(scanner);
                                Skip();
                            }
                            break;

                        case "BeerRegionCategories":
                            this.AllBeerRegionCategories = new Download.BeerRegionCategory[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllBeerRegionCategories[i] = new Download.BeerRegionCategory(scanner);
                                Skip();
                            }
                            break;

                        case "BeerStyles":
                            this.AllBeerStyles = new Download.BeerStyle[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllBeerStyles[i] = new Download.BeerStyle(scanner);
                                Skip();
                            }
                            break;

                        case "BeerTypes":
                            this.AllBeerTypes = new Download.BeerType[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllBeerTypes[i] = new Download.BeerType(scanner);
                                Skip();
                            }
                            break;

                        case "SplitCaseCharges":
                            this.AllSplitCaseCharges = new Download.SplitCaseCharge[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllSplitCaseCharges[i] = new Download.SplitCaseCharge(scanner);
                                Skip();
                            }
                            break;

                        case "Containers":
                            this.AllContainers = new Download.Container[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllContainers[i] = new Download.Container(scanner);
                                Skip();
                            }
                            break;

                        case "ObjectiveTypes":
                            AllObjectiveTypes = new Download.ObjectiveType[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                AllObjectiveTypes[i] = new Download.ObjectiveType(scanner);
                                Skip();
                            }
                            break;

                        case "Objectives":
                            AllObjectives = new Objective[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                AllObjectives[i] = new Objective(scanner);
                                Skip();
                            }
                            break;

                        case "VoidReasons":
                            AllVoidReasons = new Download.VoidReason[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                AllVoidReasons[i] = new Download.VoidReason(scanner);
                                Skip();
                            }
                            break;

                        case "RetailerListTypes":
                            AllRetailerListTypes = new Download.RetailerListType[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                AllRetailerListTypes[i] = new Download.RetailerListType(scanner);
                                Skip();
                            }
                            break;

                        case "BackorderRequests":
                            AllBackorderRequests = new Download.BackorderRequest[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                AllBackorderRequests[i] = new Download.BackorderRequest(scanner);
                                Skip();
                            }
                            break;


                        case "CustomerProductTargetingRules":
                            AllCustomerProductTargetingRules = new Download.CustomerProductTargetingRule[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                AllCustomerProductTargetingRules[i] = new Download.CustomerProductTargetingRule(scanner);
                                Skip();
                            }
                            break;

                        case "Coops":
                            AllCoops = new Download.Coop[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                AllCoops[i] = new Download.Coop(scanner);
                                Skip();
                            }
                            break;

                        case "ActionItemTypes":
                            AllActionItemTypes = new Download.ActionItemType[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                AllActionItemTypes[i] = new Download.ActionItemType(scanner);
                                Skip();
                            }
                            break;

                        case "ActionItems":
                            #pragma warning disable 612
                            AllActionItems = new ActionItem[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                AllActionItems[i] = new ActionItem(scanner);
                                Skip();
                            }
                            #pragma warning restore 612
                            break;
                            
                        case "MinimumOrderQtys":
                            AllMinimumOrderQtys = new Download.MinimumOrderQty[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                AllMinimumOrderQtys[i] = new Download.MinimumOrderQty(scanner);
                                Skip();
                            }
                            break;

                        case "SkinnyCustomers":
                            // This MyTable is filled separately from the Customers array. Nothing
                            // in this method links the two collections.
                            this.SkinnyCustomers = new MyTable<Download.SkinnyCustomer>(scanner, nMySubRecKeys,
                                                                                           s => new Download.SkinnyCustomer
                                                                                                    (s));
                            break;

                        case "SkinnyItems":
                            this.SkinnyItems = new MyTable<Download.SkinnyItem>(scanner, nMySubRecKeys,
                                                                                         s => new Download.SkinnyItem(s));
                            break;

                        case "TDLinxNeighborhoods":
                            this.TDLinxNeighborhoods = new MyTable<Download.TDLinxNeighborhood>(scanner,
                                                                                               nMySubRecKeys,
                                                                                               s => new Download.
                                                                                                        TDLinxNeighborhood
                                                                                                        (s));
                            break;

                        case "TDLinxFoodTypes":
                            this.TDLinxFoodTypes = new MyTable<Download.TDLinxFoodType>(scanner, nMySubRecKeys,
                                                                                     s => new Download.TDLinxFoodType(s));
                            break;

                        case "TDLinxSubChannels":
                            this.TDLinxSubChannels =
                                new MyTable<Download.TDLinxSubChannel>(scanner, nMySubRecKeys,
                                                                                s => new Download.TDLinxSubChannel(s));
                            break;

                        case "TDLinxTradeChannels":
                            this.TDLinxTradeChannels =
                                new MyTable<Download.TDLinxTradeChannel>(scanner, nMySubRecKeys,
                                                                                  s => new Download.TDLinxTradeChannel(s));
                            break;

                        case "ServiceZones":
                            this.ServiceZones = new MyTable<Download.ServiceZone>(scanner, nMySubRecKeys,
                                                                                           s => new Download.ServiceZone(s));
                            break;

                        case "Counties":
                            this.AllCounties = new Download.County[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllCounties[i] = new Download.County(scanner);
                                Skip();
                            }
                            break;

                        case "CompanyGroups":
                            this.AllCompanyGroups = new CompanyGroup[nMySubRecKeys];

                            // The RecNids are taken from whatever AllCompanies holds at this
                            // point, so companies must already have been read. If AllCompanies is
                            // null here, Select throws an ArgumentNullException, which the catch
                            // reports as a CompanyGroups failure on record #1. The same array is
                            // handed to every group constructor.
                            int[] allCompanyCurNids = this.AllCompanies.Select(c => c.RecNid).ToArray();

                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                // Each group gets both the scanner to read its own fields and the
                                // full list of company RecNids.
                                this.AllCompanyGroups[i] = new CompanyGroup(scanner, allCompanyCurNids);
                                Skip();
                            }
                            break;


                        case "SalesBalancingRules":
                            this.SalesBalancingRules =
                                new MyTable<Download.SalesBalancingRule>(scanner, nMySubRecKeys,
                                                                                  s => new Download.SalesBalancingRule(s));
                            break;

                        case "ComplaintCodes":
                            this.AllComplaintCodes = new Download.ComplaintCode[nMySubRecKeys];
                            for (var i = 0; i < nMySubRecKeys; i++)
                            {
                                this.AllComplaintCodes[i] = new Download.ComplaintCode(scanner);
                                Skip();
                            }
                            break;

                        case "WebLinks":
                            this.WebLinks = new MyTable<Download.WebLink>(scanner, nMySubRecKeys,
                                                                                           s => new Download.WebLink(s));
                               break;

                        case "WebLinkAudiences":
                            this.WebLinkAudiences = new MyTable<Download.WebLinkAudience>(scanner, nMySubRecKeys,
                                                                                            s => new Download.WebLinkAudience(s));
                            break;
                    


                        case "RetailPlanograms":
                            this.RetailPlanograms = new MyTable<Download.RetailPlanogram>(scanner, nMySubRecKeys,
                                                                                                   s => new Download.RetailPlanogram(s));
                            break;

                        case "DisplayLocationTypes":
                            this.DisplayLocationTypes = new MyTable<DisplayLocationType>(scanner, nMySubRecKeys,
                                                                                         s =>
                                                                                         new DisplayLocationType(s));
                            break;
							

                        // RetailerItemNoteCodes is named but shares the default body, so its
                        // records are read past and not stored, the same as for any name not
                        // listed.
                        case "RetailerItemNoteCodes":
                        default:
                            // The count must still be correct for a skipped table, because these
                            // Skip calls are what move the scanner to the next table. A count of
                            // zero skips nothing.
                            for (var i = 0; i < nMySubRecKeys; i++)
                                Skip();
                            break;
                    }

                    continue;

                }
                catch (Exception ex)
                {
                    // The record number is the counter plus one. Example: if the counter reads 2
                    // when an error is caught, the message says record #3. Since the counter was
                    // reset for this table, the number is a position within this table.
                    var numberOfCallsToBumpToNextLine = scanner.NumberOfCallsToBumpToNextLine;
                    // The RecNid, RecKey and RecName come from static fields on PlusOptionRecord,
                    // not from the table entry t. They show the values most recently scanned when
                    // the error happened.
                    var msg = string.Format("Could not load record #{0} in table: {1}\r\nRecNid = {2}\r\nRecKey= {3}\r\nRecName = {4}\r\nError = {5}",
                        numberOfCallsToBumpToNextLine + 1, t.TableName, PlusOptionRecord.lastScannedRecNid, PlusOptionRecord.lastScannedRecKey, PlusOptionRecord.lastScannedRecName, ex.Message);
                    // The original exception is kept as the inner exception. Throwing here ends
                    // the whole method, so later tables are not read and none of the steps after
                    // the loop run. Collections already assigned for earlier tables stay as they
                    // are.
                    throw new System.ApplicationException(msg, ex);
                }

            }

            // The foreach below reads AllTradingPartnerSupplements without a null check, so by
            // this point that field must be non-null, whether it was filled by its table branch or
            // by this call.
            EnsureNonNullCollections();

            // Each supplement is matched to the trading partner with the same RecNid, and its
            // seven values overwrite that partner's values. This code runs outside the per-table
            // try, so any failure here reaches the caller without table or record details.
            foreach (var tps in AllTradingPartnerSupplements)
            {
                // The partner returned is used without a null check. A supplement with no matching
                // partner throws here.
                var tp = TradingPartner(tps.RecNid);
                tp.IsDEX4010 = tps.IsDEX4010;
                tp.SendTotalsInFinalDEXAck = tps.SendTotalsInFinalDEXAck;
                tp.NeverDEXSwapOrders = tps.NeverDEXSwapOrders;
                tp.NeverDEXCreditInvoices = tps.NeverDEXCreditInvoices;
                tp.PackSizeOverrides = tps.PackSizeOverrides;
                tp.DEXLocationOverrides = tps.DEXLocationOverrides;
                tp.ConvertCasesToPacksForEADex = tps.ConvertCasesToPacksForEADex;
            }
            // Any code run after this method that reads this field gets null.
            AllTradingPartnerSupplements = null; // so the garbage collection can clean it up.

            {
                // Employees get their own try, so a failure is wrapped with a message that names
                // the employee step.
                try
                {
                    // Shrinking runs on the MyTable first, so AllEmployees is built from the
                    // shrunk contents. If no Employees table was read and Employees is null, the
                    // failure is wrapped with the message below.
                    Download.Employee.ShrinkEmployees(this.Employees);
                    // AllEmployees is a new array sorted on RecName. The Employees MyTable keeps
                    // its own order.
                    AllEmployees = Employees.OrderBy(x => x.RecName).ToArray();
                }
                catch (Exception ex) { throw new ApplicationException("Could not shrink employees: " + ex.Message, ex); }
            }
            // Customers are shrunk while still in file order, before the sort below replaces the
            // array.
            try { Download.Customer.ShrinkCustomers(this.AllCustomers); } catch (Exception ex) { throw new ApplicationException("Could not shrink customers: " + ex.Message, ex); }

            {
                // The sort is outside the try above, so an exception here is not wrapped. OrderBy
                // is stable, so customers with the same RecName keep the order they had after
                // shrinking.
                AllCustomers = AllCustomers.OrderBy(x => x.RecName).ToArray();
            }

            // The territory step runs last, on AllTerritorys, and is wrapped the same way as the
            // other shrink steps.
            try { Download.Territory.ShrinkTerritories(this.AllTerritorys); } catch (Exception ex) { throw new ApplicationException("Could not shrink territories: " + ex.Message, ex); }
        }
    }
}
