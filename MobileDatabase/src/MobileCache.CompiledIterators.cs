/*
 * Nested helpers of MobileCache produce record sequences lazily, each as a hand-written state
 * machine that implements both IEnumerable and IEnumerator. In each iterator an integer state
 * field records where MoveNext should resume. A positive value marks a paused position, 0 means
 * ready to start, and -1 means finished. In the iterators whose GetEnumerator is defined here,
 * that method copies the saved *Argument fields into the working fields. MoveNext then calls a
 * Next* helper, which advances one step, sets current and stores the state to resume from, while
 * Dispose uses the state to release any inner enumerator. Small closure classes carry values such
 * as a customer nid, a note type or a running counter into LINQ delegates.
 */
namespace MobileDatabase {
    #region Using Directives

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;

    using sollevik;
    using sollevik.PricingLogic;
    using sollevik.VendLib;
    using CommonTypes;
    using Download;

    #endregion

    public partial class MobileCache : IDatabaseCache {

        private sealed partial class PopulateOrderAndGetParsFromVendProductSetIterator : IEnumerable<VendingParAndOrderLine>, IEnumerable, IEnumerator<VendingParAndOrderLine>, IEnumerator, IDisposable {

            /// <summary>
            /// Only the first call (state 0) computes the entries. An order with no lines gets one
            /// new line per entry. An order with exactly as many lines as entries has its lines
            /// paired by position with the entries. Any other line count yields nothing. Any
            /// exception runs Dispose and is then rethrown.
            /// </summary>
            bool IEnumerator.MoveNext() {
                try {
                    switch (this.state) {
                        case 0:
                            // Setting -1 before any work means an early return or an exception
                            // leaves the iterator finished rather than able to restart at 0.
                            this.state = -1;
                            this.closure = new MobileCache.VendProductSetClosure();
                            this.closure.mobileCache = this.mobileCache;
                            // fillInCases comes from the equipment model chosen by
                            // equipmentModelNid, and NextNewLine uses it to decide which item nid
                            // each new order line gets.
                            this.closure.fillInCases = this.mobileCache.MobileDownload.EquipmentModel(this.equipmentModelNid).VendFillsAreInCases;
                            this.productSetNid = this.mobileCache.GetVendProductSetNid(this.order.HostWhseNid);
                            // The alt pack family nid set of the product set is mapped through
                            // closure.ToEntry and stored as an array, so both passes can index it
                            // and compare its Length with the order's line count.
                            this.entries = this.mobileCache.GetProductSetAltPackFamilyNidSet(this.productSetNid, false).Select<int, oc<int, int>>(this.closure.ToEntry).ToArray();
                            if (!this.order.OrderLines.Any()) {
                                // State 1 marks the new-line pass as running, so Dispose treats it
                                // as in progress until EndIteration sets -1.
                                this.state = 1;
                                this.newLineEntries = this.entries;
                                this.newLineIndex = 0;
                                return this.NextNewLine();
                            }
                            // A count mismatch ends the sequence with state -1, and no line is
                            // added or paired. For example, an order with 3 lines against 4
                            // entries yields nothing.
                            if (this.order.OrderLines.Count != this.entries.Length) {
                                return false;
                            }
                            // Pairing is purely positional: existing line i is shown with
                            // entries[i].Par, so it is only correct if the order's lines follow
                            // the same order as the entries.
                            this.existingLineIndex = 0;
                            return this.NextExistingLine();
                        // Resuming after a yielded new line: the index moves past the entry just
                        // used before the next line is added.
                        case 2:
                            this.state = 1;
                            this.newLineIndex++;
                            return this.NextNewLine();
                        // The existing-line pass does not keep a running state between calls.
                        // State is set to -1 here, and NextExistingLine sets 3 again only when it
                        // yields another pair.
                        case 3:
                            this.state = -1;
                            this.existingLineIndex++;
                            return this.NextExistingLine();
                        default:
                            return false;
                    }
                }
                catch {
                    ((IDisposable)this).Dispose();
                    throw;
                }
            }

            /// <summary>
            /// Each call adds at most one line, so lines are appended only as far as the caller
            /// enumerates, and stopping early leaves the order partly populated. When fillInCases
            /// is true the new line uses the AltPackFamilyNid of the entry's item record, otherwise
            /// entry.ItemNid directly. The par text is the entry's Par followed by " units", so a
            /// Par of 12 becomes "12 units".
            /// </summary>
            private bool NextNewLine() {
                if (this.newLineIndex < this.newLineEntries.Length) {
                    this.entry = this.newLineEntries[this.newLineIndex];
                    this.line = this.order.AddOrderLine(this.closure.fillInCases ? this.mobileCache.MobileDownload.ItemRecord(this.entry.ItemNid).AltPackFamilyNid : this.entry.ItemNid, 0, 0);
                    this.newParAndLine = new VendingParAndOrderLine();
                    this.newParAndLine.Line = this.line;
                    this.newParAndLine.Par = string.Format("{0} units", this.entry.Par);
                    this.current = this.newParAndLine;
                    this.state = 2;
                    return true;
                }
                // Past the last entry the pass ends and state becomes -1, so further MoveNext
                // calls return false.
                this.EndIteration();
                return false;
            }

            /// <summary>
            /// Yields the existing line at existingLineIndex with the par of the entry at the same
            /// index. When the index reaches the line count it returns false and leaves state at
            /// -1.
            /// </summary>
            private bool NextExistingLine() {
                if (this.existingLineIndex < this.order.OrderLines.Count) {
                    this.existingParAndLine = new VendingParAndOrderLine();
                    this.existingParAndLine.Line = this.order.OrderLines[this.existingLineIndex];
                    this.existingParAndLine.Par = string.Format("{0} units", this.entries[this.existingLineIndex].Par);
                    this.current = this.existingParAndLine;
                    this.state = 3;
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Returns the pair from the last successful MoveNext. Before the first call it is
            /// null.
            /// </summary>
            VendingParAndOrderLine IEnumerator<VendingParAndOrderLine>.Current {
                [DebuggerHidden()]
                get {
                    return this.current;
                }
            }

            /// <summary>
            /// Restarting is not supported. Callers that need a second pass must get a new
            /// enumerator.
            /// </summary>
            [DebuggerHidden()]
            void IEnumerator.Reset() {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Only states 1 and 2 (the new-line pass) need ending, and EndIteration only sets -1.
            /// The existing-line pass and finished states hold no inner enumerator to release.
            /// </summary>
            void IDisposable.Dispose() {
                switch (this.state) {
                    case 1:
                    case 2:
                        this.EndIteration();
                        break;
                }
            }

            object IEnumerator.Current {
                [DebuggerHidden()]
                get {
                    return this.current;
                }
            }

            /// <summary>
            /// Stores the starting state and the id of the creating thread, which is later compared
            /// against the calling thread to decide whether this instance may be reused as its own
            /// enumerator.
            /// </summary>
            [DebuggerHidden()]
            public PopulateOrderAndGetParsFromVendProductSetIterator(int state) {
                this.state = state;
                this.initialThreadId = Thread.CurrentThread.ManagedThreadId;
            }

            /// <summary>
            /// Marks the iteration finished. Every later MoveNext reaches the default branch and
            /// returns false.
            /// </summary>
            private void EndIteration() {
                this.state = -1;
            }
        }

        /// <summary>
        /// Carries a counter into a delegate so that each record it maps gets the next sequence
        /// number.
        /// </summary>
        private sealed class PalletSequenceClosure {
            public int seq;

            public PalletSequenceClosure() {
            }

            /// <summary>
            /// Post-increment pairs the record with the current seq and then bumps it. Starting
            /// from seq 0, three records get 0, 1 and 2, and mapping more records later continues
            /// from 3 because seq is a field.
            /// </summary>
            public oi<int, int> ToItemAndSequence(PalletLineInfoRecord x) {
                return new oi<int, int>(x.ItemNid, this.seq++);
            }
        }

        /// <summary>
        /// Lists the RecNid and RecName of every record in the download table named by TableName,
        /// skipping records not in SelectedNids when a set is given. A table name that matches no
        /// case yields nothing.
        /// </summary>
        private sealed class GetUxSurveyRecordChoicesIterator : IEnumerable<RecNidAndRecName>, IEnumerable, IEnumerator<RecNidAndRecName>, IEnumerator, IDisposable {
            private RecNidAndRecName current;
            /// <summary>
            /// Odd values 1 to 23 mean one table's walk is running. Each even value one higher
            /// means a record of that table was just yielded, and MoveNext resumes from it.
            /// </summary>
            private int state;
            private int initialThreadId;
            public MobileCache mobileCache;
            public string TableName;
            /// <summary>
            /// The *Argument fields keep the values given at creation, and GetEnumerator copies
            /// them into TableName and SelectedNids, so every enumerator starts from those values.
            /// </summary>
            public string tableNameArgument;
            public RecNidSet SelectedNids;
            public RecNidSet selectedNidsArgument;
            public MobileDatabase.Download.Brand brand;
            public Package package;
            public MobileDatabase.Download.ItemRecord item;
            public MobileDatabase.Download.Employee employee;
            public MobileDatabase.Download.Category category;
            public MobileDatabase.Download.Manufacturer manufacturer;
            public MobileDatabase.Download.EquipmentType equipmentType;
            public MobileDatabase.Download.EquipmentModel equipmentModel;
            public MobileDatabase.Download.Equipment equipment;
            public MobileDatabase.Download.FamilyMajorAccount chain;
            public MobileDatabase.Download.SalesChannel salesChannel;
            public MobileDatabase.Download.GeographicArea geographicArea;
            /// <summary>
            /// Download tables exposed as sequences are walked through an enumerator that must be
            /// disposed. The table fields that are arrays are walked by an index field instead.
            /// </summary>
            public IEnumerator<MobileDatabase.Download.Brand> brandEnumerator;
            public IEnumerator<Package> packageEnumerator;
            public IEnumerator<MobileDatabase.Download.ItemRecord> itemEnumerator;
            public IEnumerator<MobileDatabase.Download.Employee> employeeEnumerator;
            public IEnumerator<MobileDatabase.Download.Category> categoryEnumerator;
            public MobileDatabase.Download.Manufacturer[] manufacturers;
            public int manufacturerIndex;
            public MobileDatabase.Download.EquipmentType[] equipmentTypes;
            public int equipmentTypeIndex;
            public MobileDatabase.Download.EquipmentModel[] equipmentModels;
            public int equipmentModelIndex;
            public MobileDatabase.Download.Equipment[] equipmentList;
            public int equipmentIndex;
            public IEnumerator<MobileDatabase.Download.FamilyMajorAccount> chainEnumerator;
            public IEnumerator<MobileDatabase.Download.SalesChannel> salesChannelEnumerator;
            public MobileDatabase.Download.GeographicArea[] geographicAreas;
            public int geographicAreaIndex;

            /// <summary>
            /// On the creating thread, an instance still in state -2 hands out itself. Any other
            /// call gets a new instance that shares mobileCache. Both receive the table name and
            /// selection from the argument fields.
            /// </summary>
            [DebuggerHidden()]
            IEnumerator<RecNidAndRecName> IEnumerable<RecNidAndRecName>.GetEnumerator() {
                MobileCache.GetUxSurveyRecordChoicesIterator enumerator;
                if (Thread.CurrentThread.ManagedThreadId == this.initialThreadId && this.state == -2) {
                    this.state = 0;
                    enumerator = this;
                }
                else {
                    enumerator = new MobileCache.GetUxSurveyRecordChoicesIterator(0);
                    enumerator.mobileCache = this.mobileCache;
                }
                enumerator.TableName = this.tableNameArgument;
                enumerator.SelectedNids = this.selectedNidsArgument;
                return enumerator;
            }

            [DebuggerHidden()]
            IEnumerator IEnumerable.GetEnumerator() {
                return ((IEnumerable<RecNidAndRecName>)this).GetEnumerator();
            }

            /// <summary>
            /// State 0 chooses the table by an exact, case-sensitive comparison of TableName. Each
            /// even state resumes the walk of its table by switching back to the matching odd
            /// state. An exception runs Dispose for the current state and is then rethrown.
            /// </summary>
            bool IEnumerator.MoveNext() {
                try {
                    switch (this.state) {
                        case 0:
                            // Set before choosing a table, so an unknown name or an exception
                            // while opening a source leaves the iterator finished with nothing to
                            // release.
                            this.state = -1;
                            switch (this.TableName) {
                                case "Brands":
                                    this.brandEnumerator = this.mobileCache.MobileDownload.AllBrands.GetEnumerator();
                                    // The state is set only after GetEnumerator has returned, so
                                    // Dispose never tries to release a brand enumerator that was
                                    // never created.
                                    this.state = 1;
                                    return this.NextBrand();
                                case "Packages":
                                    this.packageEnumerator = this.mobileCache.MobileDownload.AllPackages.GetEnumerator();
                                    this.state = 3;
                                    return this.NextPackage();
                                case "Items":
                                    this.itemEnumerator = this.mobileCache.MobileDownload.AllItemRecords.GetEnumerator();
                                    this.state = 5;
                                    return this.NextItem();
                                case "Employees":
                                    this.employeeEnumerator = this.mobileCache.MobileDownload.AllEmployees.GetEnumerator();
                                    this.state = 7;
                                    return this.NextEmployee();
                                case "Categories":
                                    this.categoryEnumerator = this.mobileCache.MobileDownload.AllCategories.GetEnumerator();
                                    this.state = 9;
                                    return this.NextCategory();
                                case "Manufacturers":
                                    // Array-based tables set their state first because there is no
                                    // enumerator to protect. The index starts at 0 before the
                                    // first record is checked.
                                    this.state = 11;
                                    this.manufacturers = this.mobileCache.MobileDownload.AllManufacturers;
                                    this.manufacturerIndex = 0;
                                    return this.NextManufacturer();
                                case "EquipmentTypes":
                                    this.state = 13;
                                    this.equipmentTypes = this.mobileCache.MobileDownload.AllEquipmentTypes;
                                    this.equipmentTypeIndex = 0;
                                    return this.NextEquipmentType();
                                case "EquipmentModels":
                                    this.state = 15;
                                    this.equipmentModels = this.mobileCache.MobileDownload.AllEquipmentModels;
                                    this.equipmentModelIndex = 0;
                                    return this.NextEquipmentModel();
                                case "Equipment":
                                    this.state = 17;
                                    this.equipmentList = this.mobileCache.MobileDownload.AllEquipment;
                                    this.equipmentIndex = 0;
                                    return this.NextEquipment();
                                case "Chains":
                                    this.chainEnumerator = this.mobileCache.MobileDownload.AllFamilyMajorAccounts.GetEnumerator();
                                    this.state = 19;
                                    return this.NextChain();
                                case "SalesChannels":
                                    this.salesChannelEnumerator = this.mobileCache.MobileDownload.AllSalesChannels.GetEnumerator();
                                    this.state = 21;
                                    return this.NextSalesChannel();
                                case "GeographicAreas":
                                    this.state = 23;
                                    this.geographicAreas = this.mobileCache.MobileDownload.AllGeographicAreas;
                                    this.geographicAreaIndex = 0;
                                    return this.NextGeographicArea();
                                // Unrecognised table names end the sequence at once with state -1.
                                default:
                                    return false;
                            }
                        // The brand enumerator already sits on the record just yielded, so
                        // NextBrand's MoveNext continues with the following one.
                        case 2:
                            this.state = 1;
                            return this.NextBrand();
                        case 4:
                            this.state = 3;
                            return this.NextPackage();
                        case 6:
                            this.state = 5;
                            return this.NextItem();
                        case 8:
                            this.state = 7;
                            return this.NextEmployee();
                        case 10:
                            this.state = 9;
                            return this.NextCategory();
                        // Array walks leave the index on the record just yielded, so it is
                        // advanced here. For example, after yielding index 2 the walk resumes by
                        // checking index 3.
                        case 12:
                            this.state = 11;
                            this.manufacturerIndex++;
                            return this.NextManufacturer();
                        case 14:
                            this.state = 13;
                            this.equipmentTypeIndex++;
                            return this.NextEquipmentType();
                        case 16:
                            this.state = 15;
                            this.equipmentModelIndex++;
                            return this.NextEquipmentModel();
                        case 18:
                            this.state = 17;
                            this.equipmentIndex++;
                            return this.NextEquipment();
                        case 20:
                            this.state = 19;
                            return this.NextChain();
                        case 22:
                            this.state = 21;
                            return this.NextSalesChannel();
                        case 24:
                            this.state = 23;
                            this.geographicAreaIndex++;
                            return this.NextGeographicArea();
                        default:
                            return false;
                    }
                }
                catch {
                    ((IDisposable)this).Dispose();
                    throw;
                }
            }

            /// <summary>
            /// A null SelectedNids means no filter, and every record passes. ReferenceEquals
            /// compares the reference directly, unaffected by any == operator RecNidSet may define.
            /// </summary>
            private bool IsSelected(int recNid) {
                return ReferenceEquals(this.SelectedNids, null) || this.SelectedNids.Contains(recNid);
            }

            /// <summary>
            /// Skips brands that are not selected and yields the first selected one, storing state
            /// 2 for the resume. When the source runs out it disposes the brand enumerator, which
            /// also sets -1.
            /// </summary>
            private bool NextBrand() {
                while (this.brandEnumerator.MoveNext()) {
                    this.brand = this.brandEnumerator.Current;
                    if (this.IsSelected(this.brand.RecNid)) {
                        this.current = new RecNidAndRecName(this.brand.RecNid, this.brand.RecName);
                        this.state = 2;
                        return true;
                    }
                }
                this.DisposeBrandEnumerator();
                return false;
            }

            /// <summary>
            /// Same walk as NextBrand over packages, resuming from state 4 and disposing the
            /// package enumerator at the end.
            /// </summary>
            private bool NextPackage() {
                while (this.packageEnumerator.MoveNext()) {
                    this.package = this.packageEnumerator.Current;
                    if (this.IsSelected(this.package.RecNid)) {
                        this.current = new RecNidAndRecName(this.package.RecNid, this.package.RecName);
                        this.state = 4;
                        return true;
                    }
                }
                this.DisposePackageEnumerator();
                return false;
            }

            /// <summary>
            /// Only items whose RecNid equals their AltPackFamilyNid are offered. For example, item
            /// 10 in family 10 is listed, but item 11 in family 10 is not.
            /// </summary>
            private bool NextItem() {
                while (this.itemEnumerator.MoveNext()) {
                    this.item = this.itemEnumerator.Current;
                    if (this.item.RecNid == this.item.AltPackFamilyNid && this.IsSelected(this.item.RecNid)) {
                        this.current = new RecNidAndRecName(this.item.RecNid, this.item.RecName);
                        this.state = 6;
                        return true;
                    }
                }
                this.DisposeItemEnumerator();
                return false;
            }

            /// <summary>
            /// Same walk as NextBrand over employees, resuming from state 8.
            /// </summary>
            private bool NextEmployee() {
                while (this.employeeEnumerator.MoveNext()) {
                    this.employee = this.employeeEnumerator.Current;
                    if (this.IsSelected(this.employee.RecNid)) {
                        this.current = new RecNidAndRecName(this.employee.RecNid, this.employee.RecName);
                        this.state = 8;
                        return true;
                    }
                }
                this.DisposeEmployeeEnumerator();
                return false;
            }

            /// <summary>
            /// Same walk as NextBrand over categories, resuming from state 10.
            /// </summary>
            private bool NextCategory() {
                while (this.categoryEnumerator.MoveNext()) {
                    this.category = this.categoryEnumerator.Current;
                    if (this.IsSelected(this.category.RecNid)) {
                        this.current = new RecNidAndRecName(this.category.RecNid, this.category.RecName);
                        this.state = 10;
                        return true;
                    }
                }
                this.DisposeCategoryEnumerator();
                return false;
            }

            /// <summary>
            /// The index moves forward inside the loop only for skipped records. A yielded record
            /// keeps its index until the state-12 branch advances it.
            /// </summary>
            private bool NextManufacturer() {
                while (this.manufacturerIndex < this.manufacturers.Length) {
                    this.manufacturer = this.manufacturers[this.manufacturerIndex];
                    if (this.IsSelected(this.manufacturer.RecNid)) {
                        this.current = new RecNidAndRecName(this.manufacturer.RecNid, this.manufacturer.RecName);
                        this.state = 12;
                        return true;
                    }
                    this.manufacturerIndex++;
                }
                // Arrays need no release, so reaching the end only sets -1.
                this.EndManufacturers();
                return false;
            }

            /// <summary>
            /// Index-based walk like NextManufacturer over equipment types, resuming from state 14.
            /// </summary>
            private bool NextEquipmentType() {
                while (this.equipmentTypeIndex < this.equipmentTypes.Length) {
                    this.equipmentType = this.equipmentTypes[this.equipmentTypeIndex];
                    if (this.IsSelected(this.equipmentType.RecNid)) {
                        this.current = new RecNidAndRecName(this.equipmentType.RecNid, this.equipmentType.RecName);
                        this.state = 14;
                        return true;
                    }
                    this.equipmentTypeIndex++;
                }
                this.EndEquipmentTypes();
                return false;
            }

            /// <summary>
            /// Index-based walk like NextManufacturer over equipment models, resuming from state
            /// 16.
            /// </summary>
            private bool NextEquipmentModel() {
                while (this.equipmentModelIndex < this.equipmentModels.Length) {
                    this.equipmentModel = this.equipmentModels[this.equipmentModelIndex];
                    if (this.IsSelected(this.equipmentModel.RecNid)) {
                        this.current = new RecNidAndRecName(this.equipmentModel.RecNid, this.equipmentModel.RecName);
                        this.state = 16;
                        return true;
                    }
                    this.equipmentModelIndex++;
                }
                this.EndEquipmentModels();
                return false;
            }

            /// <summary>
            /// Index-based walk like NextManufacturer over the equipment list, resuming from state
            /// 18.
            /// </summary>
            private bool NextEquipment() {
                while (this.equipmentIndex < this.equipmentList.Length) {
                    this.equipment = this.equipmentList[this.equipmentIndex];
                    if (this.IsSelected(this.equipment.RecNid)) {
                        this.current = new RecNidAndRecName(this.equipment.RecNid, this.equipment.RecName);
                        this.state = 18;
                        return true;
                    }
                    this.equipmentIndex++;
                }
                this.EndEquipment();
                return false;
            }

            /// <summary>
            /// Enumerator walk like NextBrand over family major accounts, resuming from state 20.
            /// </summary>
            private bool NextChain() {
                while (this.chainEnumerator.MoveNext()) {
                    this.chain = this.chainEnumerator.Current;
                    if (this.IsSelected(this.chain.RecNid)) {
                        this.current = new RecNidAndRecName(this.chain.RecNid, this.chain.RecName);
                        this.state = 20;
                        return true;
                    }
                }
                this.DisposeChainEnumerator();
                return false;
            }

            /// <summary>
            /// Enumerator walk like NextBrand over sales channels, resuming from state 22.
            /// </summary>
            private bool NextSalesChannel() {
                while (this.salesChannelEnumerator.MoveNext()) {
                    this.salesChannel = this.salesChannelEnumerator.Current;
                    if (this.IsSelected(this.salesChannel.RecNid)) {
                        this.current = new RecNidAndRecName(this.salesChannel.RecNid, this.salesChannel.RecName);
                        this.state = 22;
                        return true;
                    }
                }
                this.DisposeSalesChannelEnumerator();
                return false;
            }

            /// <summary>
            /// Index-based walk like NextManufacturer over geographic areas, resuming from state
            /// 24.
            /// </summary>
            private bool NextGeographicArea() {
                while (this.geographicAreaIndex < this.geographicAreas.Length) {
                    this.geographicArea = this.geographicAreas[this.geographicAreaIndex];
                    if (this.IsSelected(this.geographicArea.RecNid)) {
                        this.current = new RecNidAndRecName(this.geographicArea.RecNid, this.geographicArea.RecName);
                        this.state = 24;
                        return true;
                    }
                    this.geographicAreaIndex++;
                }
                this.EndGeographicAreas();
                return false;
            }

            /// <summary>
            /// Returns the pair from the last successful MoveNext.
            /// </summary>
            RecNidAndRecName IEnumerator<RecNidAndRecName>.Current {
                [DebuggerHidden()]
                get {
                    return this.current;
                }
            }

            [DebuggerHidden()]
            void IEnumerator.Reset() {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Each odd/even state pair maps to its own table's cleanup. Enumerator-based tables
            /// dispose their enumerator, while array-based ones only set -1. States 0, -1 and -2
            /// need nothing.
            /// </summary>
            void IDisposable.Dispose() {
                switch (this.state) {
                    case 1:
                    case 2:
                        this.DisposeBrandEnumerator();
                        break;
                    case 3:
                    case 4:
                        this.DisposePackageEnumerator();
                        break;
                    case 5:
                    case 6:
                        this.DisposeItemEnumerator();
                        break;
                    case 7:
                    case 8:
                        this.DisposeEmployeeEnumerator();
                        break;
                    case 9:
                    case 10:
                        this.DisposeCategoryEnumerator();
                        break;
                    case 11:
                    case 12:
                        this.EndManufacturers();
                        break;
                    case 13:
                    case 14:
                        this.EndEquipmentTypes();
                        break;
                    case 15:
                    case 16:
                        this.EndEquipmentModels();
                        break;
                    case 17:
                    case 18:
                        this.EndEquipment();
                        break;
                    case 19:
                    case 20:
                        this.DisposeChainEnumerator();
                        break;
                    case 21:
                    case 22:
                        this.DisposeSalesChannelEnumerator();
                        break;
                    case 23:
                    case 24:
                        this.EndGeographicAreas();
                        break;
                }
            }

            object IEnumerator.Current {
                [DebuggerHidden()]
                get {
                    return this.current;
                }
            }

            [DebuggerHidden()]
            public GetUxSurveyRecordChoicesIterator(int state) {
                this.state = state;
                this.initialThreadId = Thread.CurrentThread.ManagedThreadId;
            }

            /// <summary>
            /// State goes to -1 before the enumerator is disposed, so even if Dispose throws, later
            /// MoveNext calls return false. The same pattern is repeated for each enumerator-based
            /// table below.
            /// </summary>
            private void DisposeBrandEnumerator() {
                this.state = -1;
                if (this.brandEnumerator != null) {
                    this.brandEnumerator.Dispose();
                }
            }

            private void DisposePackageEnumerator() {
                this.state = -1;
                if (this.packageEnumerator != null) {
                    this.packageEnumerator.Dispose();
                }
            }

            private void DisposeItemEnumerator() {
                this.state = -1;
                if (this.itemEnumerator != null) {
                    this.itemEnumerator.Dispose();
                }
            }

            private void DisposeEmployeeEnumerator() {
                this.state = -1;
                if (this.employeeEnumerator != null) {
                    this.employeeEnumerator.Dispose();
                }
            }

            private void DisposeCategoryEnumerator() {
                this.state = -1;
                if (this.categoryEnumerator != null) {
                    this.categoryEnumerator.Dispose();
                }
            }

            /// <summary>
            /// Array walks hold no resource, so ending one only sets -1. The three End* methods
            /// that follow work the same way.
            /// </summary>
            private void EndManufacturers() {
                this.state = -1;
            }

            private void EndEquipmentTypes() {
                this.state = -1;
            }

            private void EndEquipmentModels() {
                this.state = -1;
            }

            private void EndEquipment() {
                this.state = -1;
            }

            private void DisposeChainEnumerator() {
                this.state = -1;
                if (this.chainEnumerator != null) {
                    this.chainEnumerator.Dispose();
                }
            }

            private void DisposeSalesChannelEnumerator() {
                this.state = -1;
                if (this.salesChannelEnumerator != null) {
                    this.salesChannelEnumerator.Dispose();
                }
            }

            private void EndGeographicAreas() {
                this.state = -1;
            }
        }

        /// <summary>
        /// Holds one customer nid and note type. NotesFor picks the matching notes out of one
        /// upload, and Matches tests a single note by the same condition.
        /// </summary>
        private sealed class CustomerNoteFilter {
            public int cusNid;
            public CompanyGroupNoteType noteType;

            public CustomerNoteFilter() {
            }

            public IEnumerable<CompanyGroupNote> NotesFor(MobileUpload x) {
                // Where is deferred, so the fields are read when the result is enumerated rather
                // than when NotesFor is called.
                return x.CompanyGroupNotes.Where(y => y.CusNid == this.cusNid && y.NoteType == this.noteType);
            }

            public bool Matches(CompanyGroupNote x) {
                return x.CusNid == this.cusNid && x.NoteType == this.noteType;
            }
        }

        /// <summary>
        /// For each requested company group nid, yields the note for that group: the latest
        /// uploaded note first, then the downloaded note, otherwise a new note with empty text.
        /// After all groups it may yield one more note built from the customer's default note.
        /// </summary>
        private sealed class GetCompanyGroupNotesIterator : IEnumerable<CompanyGroupNote>, IEnumerable, IEnumerator<CompanyGroupNote>, IEnumerator, IDisposable {
            private CompanyGroupNote current;
            private int state;
            private int initialThreadId;
            public MobileCache mobileCache;
            public int cusNid;
            public int cusNidArgument;
            public CompanyGroupNoteType noteType;
            public CompanyGroupNoteType noteTypeArgument;
            public IEnumerable<int> companyGroupNids;
            public IEnumerable<int> companyGroupNidsArgument;
            /// <summary>
            /// Keyed by CompanyGroupNid and built once on the first MoveNext. Later lookups read
            /// these dictionaries rather than rescanning uploads or the download.
            /// </summary>
            public Dictionary<int, CompanyGroupNote> uploadedNotes;
            public Dictionary<int, CompanyGroupNote> downloadedNotes;
            public int companyGroupNid;
            public CompanyGroupNote note;
            public string defaultNote;
            public CustomerNoteFilter filter;
            public IEnumerator<int> companyGroupNidEnumerator;

            [DebuggerHidden()]
            IEnumerator<CompanyGroupNote> IEnumerable<CompanyGroupNote>.GetEnumerator() {
                MobileCache.GetCompanyGroupNotesIterator enumerator;
                if (Thread.CurrentThread.ManagedThreadId == this.initialThreadId && this.state == -2) {
                    this.state = 0;
                    enumerator = this;
                }
                else {
                    enumerator = new MobileCache.GetCompanyGroupNotesIterator(0);
                    enumerator.mobileCache = this.mobileCache;
                }
                enumerator.cusNid = this.cusNidArgument;
                enumerator.noteType = this.noteTypeArgument;
                enumerator.companyGroupNids = this.companyGroupNidsArgument;
                return enumerator;
            }

            [DebuggerHidden()]
            IEnumerator IEnumerable.GetEnumerator() {
                return ((IEnumerable<CompanyGroupNote>)this).GetEnumerator();
            }

            /// <summary>
            /// States 2, 3 and 4 all resume the same way; they only record whether the last note
            /// came from uploads, the download or a new blank note. State 5 means the default note
            /// has been yielded.
            /// </summary>
            bool IEnumerator.MoveNext() {
                try {
                    switch (this.state) {
                        case 0:
                            this.state = -1;
                            this.filter = new CustomerNoteFilter();
                            this.filter.cusNid = this.cusNid;
                            this.filter.noteType = this.noteType;
                            // GroupBy keeps the notes of each group in source order, so Last()
                            // picks the final occurrence across AllMobileUploads. For example, if
                            // uploads A then B both hold a note for group 7, B's note wins.
                            this.uploadedNotes = this.mobileCache.AllMobileUploads.SelectMany<MobileUpload, CompanyGroupNote>(this.filter.NotesFor).GroupBy(x => x.CompanyGroupNid).Select(y => y.Last()).ToDictionary(x => x.CompanyGroupNid);
                            // Unlike the upload notes, these are not grouped first, so two
                            // matching downloaded notes with the same CompanyGroupNid make
                            // ToDictionary throw an ArgumentException. That exception passes
                            // through the catch, where Dispose finds state -1.
                            this.downloadedNotes = this.mobileCache.MobileDownload.CompanyGroupNotes.Where(this.filter.Matches).ToDictionary(x => x.CompanyGroupNid);
                            // The group nid sequence is enumerated only here and only once per
                            // enumerator.
                            this.companyGroupNidEnumerator = this.companyGroupNids.GetEnumerator();
                            this.state = 1;
                            return this.NextNote();
                        case 2:
                        case 3:
                        case 4:
                            this.state = 1;
                            return this.NextNote();
                        case 5:
                            this.state = -1;
                            return false;
                        default:
                            return false;
                    }
                }
                catch {
                    ((IDisposable)this).Dispose();
                    throw;
                }
            }

            /// <summary>
            /// Lookup order is uploaded, then downloaded, then a blank CompanyGroupNote for this
            /// customer, group and type. A group nid listed twice yields the same dictionary note
            /// twice.
            /// </summary>
            private bool NextNote() {
                if (this.companyGroupNidEnumerator.MoveNext()) {
                    this.companyGroupNid = this.companyGroupNidEnumerator.Current;
                    this.note = null;
                    if (this.uploadedNotes.TryGetValue(this.companyGroupNid, out this.note)) {
                        this.current = this.note;
                        this.state = 2;
                        return true;
                    }
                    if (this.downloadedNotes.TryGetValue(this.companyGroupNid, out this.note)) {
                        this.current = this.note;
                        this.state = 3;
                        return true;
                    }
                    this.current = new CompanyGroupNote(this.filter.cusNid, "", this.companyGroupNid, this.filter.noteType);
                    this.state = 4;
                    return true;
                }
                // The group enumerator is released and the state set to -1 before the default note
                // is looked up, so a failing lookup leaves nothing open.
                this.DisposeCompanyGroupNidEnumerator();
                // Delivery instructions take the customer's CusDeliveryInstruction from the
                // download. Every other note type takes the order note from the updatable customer
                // record.
                if (this.filter.noteType == CompanyGroupNoteType.DeliveryInstruction) {
                    this.defaultNote = this.mobileCache.MobileDownload.Customer(this.filter.cusNid).CusDeliveryInstruction;
                }
                else {
                    this.defaultNote = this.mobileCache.UpdatableCustomerRecord.GetOrderNote(this.filter.cusNid);
                }
                // A null or empty default note ends the sequence with nothing more yielded.
                if (string.IsNullOrEmpty(this.defaultNote)) {
                    return false;
                }
                this.current = CompanyGroupNote.GetCompanyGroupNoteForDefaultNote(this.filter.cusNid, this.filter.noteType, this.defaultNote);
                // State 5 makes the next MoveNext return false after this last note.
                this.state = 5;
                return true;
            }

            CompanyGroupNote IEnumerator<CompanyGroupNote>.Current {
                [DebuggerHidden()]
                get {
                    return this.current;
                }
            }

            [DebuggerHidden()]
            void IEnumerator.Reset() {
                throw new NotSupportedException();
            }

            /// <summary>
            /// States 1 to 4 still hold the group nid enumerator. State 5 and the finished states
            /// have already released it.
            /// </summary>
            void IDisposable.Dispose() {
                switch (this.state) {
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                        this.DisposeCompanyGroupNidEnumerator();
                        break;
                }
            }

            object IEnumerator.Current {
                [DebuggerHidden()]
                get {
                    return this.current;
                }
            }

            [DebuggerHidden()]
            public GetCompanyGroupNotesIterator(int state) {
                this.state = state;
                this.initialThreadId = Thread.CurrentThread.ManagedThreadId;
            }

            private void DisposeCompanyGroupNidEnumerator() {
                this.state = -1;
                if (this.companyGroupNidEnumerator != null) {
                    this.companyGroupNidEnumerator.Dispose();
                }
            }
        }

        private sealed partial class GetPaymentAppliesIterator : IEnumerable<CusPaymentApply>, IEnumerable, IEnumerator<CusPaymentApply>, IEnumerator, IDisposable {
            private CusPaymentApply current;
            private int state;
            private int initialThreadId;
            public MobileCache mobileCache;
            public MobileUpload esc;
            public bool esd;
            public CusPaymentApply ese;
            /// <summary>
            /// uploads is read by uploadIndex, and applyEnumerator holds the sequence currently
            /// being read.
            /// </summary>
            public MobileUpload[] uploads;
            public int uploadIndex;
            public IEnumerator<CusPaymentApply> applyEnumerator;

            /// <summary>
            /// On the creating thread, an unstarted instance returns itself. Otherwise a new
            /// instance is made, and only mobileCache is carried over to it.
            /// </summary>
            [DebuggerHidden()]
            IEnumerator<CusPaymentApply> IEnumerable<CusPaymentApply>.GetEnumerator() {
                MobileCache.GetPaymentAppliesIterator enumerator;
                if (Thread.CurrentThread.ManagedThreadId == this.initialThreadId && this.state == -2) {
                    this.state = 0;
                    enumerator = this;
                }
                else {
                    enumerator = new MobileCache.GetPaymentAppliesIterator(0);
                    enumerator.mobileCache = this.mobileCache;
                }
                // Both paths hand back an enumerator in state 0: the reused instance was switched
                // to 0 above, and a new one is constructed with 0.
                return enumerator;
            }

            [DebuggerHidden()]
            IEnumerator IEnumerable.GetEnumerator() {
                return ((IEnumerable<CusPaymentApply>)this).GetEnumerator();
            }
        }
    }
}
