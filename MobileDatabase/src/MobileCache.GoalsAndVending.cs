/*
 * Answers lookup questions from the downloaded mobile data: names, keys and nids for reference
 * tables, truck and employee details, and display names for equipment. It also fetches live goals
 * and driver preorders from the dordera web service, writes each download to the temp folder and
 * then moves it over the local goals or preorders file. Goal progress is read lazily from a
 * Deflate-compressed goals file and kept in _cachedGoalProgress, and vending machines are grouped
 * by customer once and kept in _CachedVendingMachinesByCusNid. A machine's vend inventory is
 * rebuilt by replaying vend tickets from all uploads, in ticket-number order, over the inventory
 * blob on the downloaded equipment record. Available credit combines the customer's downloaded
 * balances with charges on orders and with mobile payments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.IO;
using sollevik;
using sollevik.PricingLogic;
using sollevik.VendLib;
using MobileDatabase.Download;
using System.Xml.Linq;
using MobileDatabase.Upload;

namespace MobileDatabase
{
    public partial class MobileCache : IDatabaseCache
    {
        // mobile-specific table loads
        public string GetEquipRecName(int recNid)
        {
            return mobileDownload.EquipmentRecord(recNid).RecName;
        }
        /// <summary>
        /// Builds a display name as "Model (Type)" when both names are present, otherwise from
        /// whichever one is non-empty. A recNid of 0 returns an empty string before any record
        /// lookup. Example: model "X100", type "Cooler", RecKey "55" and includeRecKey true give
        /// "X100 (Cooler) #55", and false gives "X100 (Cooler)".
        /// </summary>
        public string GetEquipFullName(int recNid, bool includeRecKey)
        {
            if (recNid == 0)
            {
                return "";
            }
            var equipRecord = mobileDownload.EquipmentRecord(recNid);
            var modelName = GetEquipmentModelRecName(equipRecord.EquipModelNid);
            var typeName = GetEquipmentTypeRecName(equipRecord.EquipTypeNid);
            string fullName;
            if (!string.IsNullOrEmpty(modelName))
            {
                if (!string.IsNullOrEmpty(typeName))
                {
                    fullName = string.Format("{0} ({1})", modelName, typeName);
                }
                else
                {
                    fullName = modelName;
                }
            }
            else
            {
                fullName = typeName;
            }
            // When both the model and the type name are empty, only "#" plus the key is returned,
            // and includeRecKey is ignored; with key "55" the result is "#55" either way.
            if (string.IsNullOrEmpty(fullName))
            {
                return "#" + equipRecord.RecKey;
            }
            if (includeRecKey)
            {
                return string.Format("{0} #{1}", fullName, equipRecord.RecKey);
            }
            return fullName;
        }
        /// <summary>
        /// Every RecName/RecKey/RecNid accessor from here on follows the same pattern: it looks up
        /// one downloaded record by nid or by key and returns one field. The lookups by key turn a
        /// key back into its nid. None of them checks for a zero nid or an unknown key.
        /// </summary>
        public string GetCategoryRecName(int recNid)
        {
            return mobileDownload.Category(recNid).RecName;
        }
        public string GetCategoryRecKey(int recNid)
        {
            return mobileDownload.Category(recNid).RecKey;
        }
        public int GetCategoryRecNid(string recKey)
        {
            return mobileDownload.Category(recKey).RecNid;
        }
        public string GetManufacturerRecName(int recNid)
        {
            return mobileDownload.Manufacturer(recNid).RecName;
        }
        public string GetManufacturerRecKey(int recNid)
        {
            return mobileDownload.Manufacturer(recNid).RecKey;
        }
        public int GetManufacturerRecNid(string recKey)
        {
            return mobileDownload.Manufacturer(recKey).RecNid;
        }
        public string GetEquipmentTypeRecName(int recNid)
        {
            return mobileDownload.EquipmentType(recNid).RecName;
        }
        public string GetEquipmentTypeRecKey(int recNid)
        {
            return mobileDownload.EquipmentType(recNid).RecKey;
        }
        public int GetEquipmentTypeRecNid(string recKey)
        {
            return mobileDownload.EquipmentType(recKey).RecNid;
        }
        public string GetEquipmentModelRecName(int recNid)
        {
            return mobileDownload.EquipmentModel(recNid).RecName;
        }
        public string GetEquipmentModelRecKey(int recNid)
        {
            return mobileDownload.EquipmentModel(recNid).RecKey;
        }
        public int GetEquipmentModelRecNid(string recKey)
        {
            return mobileDownload.EquipmentModel(recKey).RecNid;
        }
        /// <summary>
        /// Chain names, keys and nids are all read from the FamilyMajorAccount table.
        /// </summary>
        public string GetChainRecName(int recNid)
        {
            return mobileDownload.FamilyMajorAccount(recNid).RecName;
        }
        public string GetChainRecKey(int recNid)
        {
            return mobileDownload.FamilyMajorAccount(recNid).RecKey;
        }
        public int GetChainRecNid(string recKey)
        {
            return mobileDownload.FamilyMajorAccount(recKey).RecNid;
        }
        public string GetSalesChannelRecName(int recNid)
        {
            return mobileDownload.SalesChannel(recNid).RecName;
        }
        public string GetSalesChannelRecKey(int recNid)
        {
            return mobileDownload.SalesChannel(recNid).RecKey;
        }
        public int GetSalesChannelRecNid(string recKey)
        {
            return mobileDownload.SalesChannel(recKey).RecNid;
        }
        public string GetGeographicAreaRecName(int recNid)
        {
            return mobileDownload.GeographicArea(recNid).RecName;
        }
        public string GetGeographicAreaRecKey(int recNid)
        {
            return mobileDownload.GeographicArea(recNid).RecKey;
        }
        public int GetGeographicAreaRecNid(string recKey)
        {
            return mobileDownload.GeographicArea(recKey).RecNid;
        }
        /// <summary>
        /// Copies the truck's ten product class bits into a CachedTruck in order, 1 through 10, so
        /// the order of the constructor arguments must stay matched to the bit numbers.
        /// </summary>
        public CachedTruck GetTruckInfo(int truckNid)
        {
            var truck = mobileDownload.Truck(truckNid);
            return new CachedTruck(truckNid,
                truck.ProductClassBit1,
                truck.ProductClassBit2,
                truck.ProductClassBit3,
                truck.ProductClassBit4,
                truck.ProductClassBit5,
                truck.ProductClassBit6,
                truck.ProductClassBit7,
                truck.ProductClassBit8,
                truck.ProductClassBit9,
                truck.ProductClassBit10);
        }
        public CachedEmployee GetEmpInfo(int empNid)
        {
            var emp = mobileDownload.Employee(empNid);
            // IsKegRoute is set through the initializer because the constructor does not take it;
            // the truck, the warehouse and the flag for using truck inventory on deliveries are
            // passed as arguments.
            return new CachedEmployee(empNid, emp.TrkNid, emp.WhseNid, emp.DeliveriesUseTruckInventory)
                       {
                           IsKegRoute = emp.IsKegRoute
                       };
        }
        public IEnumerable<RebateItem> GetRebateItems(int primarySupNid)
        {
            throw new NotSupportedException("The method or operation is not implemented.");
        }
        public bool IsInStateSale(int whseNid, int cusNid)
        {
            // The warehouse's ship state is compared with the customer's without regard to case,
            // so "mn" and "MN" count as an in-state sale. If both states are null, string.Equals
            // returns true.
            var whStateProvince = this.MobileDownload.Warehouse(whseNid).ShipState;
            var cusStateProvince = GetCusShipState(cusNid);
            return string.Equals(whStateProvince, cusStateProvince, StringComparison.OrdinalIgnoreCase);
        }
        public decimal GetItemCogs(int whseNid, int itemNid, DateTime shipDate)
        {
            return 0.0M;
        }
        public decimal GetCostForWholesalerPrice(int whseNid, int itemNid, DateTime shipDate)
        {
            return 0.0M;
        }
        public string GetLiveDriverPreorder(Config mobileConfig)
        {
            // Get the Driver Preorder id from what is in the driverpreorder.dat file
            _driverPreorderFromDriverPreordersFile = GetDriverPreorderFromDriverPreordersFile();
            // now call the dordera to see if it has a newer one

            // Build the URL to the dordera webervice 
            var dorderaUrl = H3.GetLoginConnectionString(mobileConfig, null);
            // build the value parameter for the service call
            var loginParameters = string.Format("{0}&DriverNid={1}", 
                                    dorderaUrl,
                                    this.mobileDownload.HandheldRecord.RouteEmpNid);
            // Now call the service
            const string wsMethod = "GetLatestDriverPeorders";
            var sendGoalsResult = string.Empty;
            try
            {
                // The route employee from the handheld record is passed as DriverNid in the
                // parameters built above; a failure during the call is turned into a message by
                // the handler below and is not thrown to the caller.
                sendGoalsResult = H3.h3(mobileConfig, wsMethod, loginParameters, 15, this._mobileFolders.TempFolder);
            }
            catch (Exception ex)
            {
                // A WebException that carries a response has its body read so that a server
                // without GetLatestDriverPeorders can be recognised by its method-not-valid text.
                // In that case the version notice is returned together with the body. Every other
                // exception returns its own message.
                if ((ex is WebException) && ((ex as WebException).Response != null))
                {
                    using (var streamReader = new StreamReader((ex as WebException).Response.GetResponseStream()))
                    {
                        var respMsg = streamReader.ReadToEnd();

                        const string NotSupportedMsg = "Sorry, your dordera must be version 15.4.21.0 or newer to use the sync as user feature.\r\n";

                        if (respMsg.Contains("System.InvalidOperationException: GetLatestDriverPeorders Web Service method name is not valid."))
                        {
                            return string.Format("Could not get new driver preorder data, the server may be inaccessible: {0}", NotSupportedMsg + respMsg);
                        } 
                    }
                }

                return string.Format(
                    "Could not get new driver preorder data, the server may be inaccessible: {0}", ex.Message);
            }

            // now parse the XML and see if there is a new driver date string
            var unencodedNotice = sendGoalsResult.Replace("&gt;", ">").Replace("&lt;", "<");
            // Replacing &gt; and &lt; turns the escaped payload back into markup before parsing.
            // The root element must be named Preorder, and its text is taken as the download link;
            // any other root returns the unexpected-value message.
            var xRespMsg = XElement.Parse(unencodedNotice, LoadOptions.PreserveWhitespace);
            var newPreorderLink = string.Empty;
            if (xRespMsg.Name.LocalName.Equals("Preorder"))
            {
                newPreorderLink = xRespMsg.Value;
            }
            else
            {
                return "Could not get new driver preorder data, the server returned an unexpected value.";
            }

            string tmpPathFilename;
            // If there is a file, try and download it 
            if (!string.IsNullOrEmpty(newPreorderLink))
            {
                // compute the new filename
                tmpPathFilename = Path.Combine(_mobileFolders.TempFolder,
                                               Path.GetFileName(this._mobileFolders.DriverPreordersFileName));
                // The download goes to the temp folder under the same file name as the preorders
                // file. The file is moved into place and the cached text reloaded only if it
                // exists afterwards, so an exception during the download leaves the existing file
                // as it was.
                try
                {
                    H3.DownloadFileUrl(newPreorderLink, 
                        tmpPathFilename, 
                        mobileConfig, 
                        null);
                    // if we got a file, now we need to replace the driverpreorders.dat file with the newly
                    // downloaded file.  
                    if (File.Exists(tmpPathFilename))
                    {
                        ReplaceDriverPreordersFileWithThis(tmpPathFilename, 
                            this._mobileFolders.DriverPreordersFileName);
                        // lastly, refresh the in memory value
                        _driverPreorderFromDriverPreordersFile = GetDriverPreorderFromDriverPreordersFile();
                    }
                }
                catch (Exception ex)
                {
                    return "Could not download the new driver preorder data\r\n" + ex.Message;
                }
            }

            return "";
        }

        /// <summary>
        /// Returns the whole text of the preorders file. A missing file and an empty file both give
        /// null, so callers see one null value for "no preorder" in either case.
        /// </summary>
        private string GetDriverPreorderFromDriverPreordersFile()
        {
            // Check if the file exists already
            if (File.Exists(this._mobileFolders.DriverPreordersFileName))
            {
                // Read the file in 
                using (FileStream fs = File.OpenRead(this._mobileFolders.DriverPreordersFileName))
                    using (var reader = new StreamReader(fs))
                    {
                        var driverPreordersFileText = reader.ReadToEnd();
                        if (driverPreordersFileText == "")
                        {
                            return null;
                        }
                        return driverPreordersFileText;
                    }
            }
            else
            {
                return null;
            }
        }

        public string CollectExtraDeliveriesForGoalTransmission()
        {
            // Picks the upload orders that are not voided, have no push-off date, are not held and
            // are not delivered. Each line of those orders becomes one UnsentOrder string, and the
            // strings are joined in order. With no pending orders the result is an empty string.
            // Example: two pending orders with 3 and 2 lines give five strings joined one after
            // another.
            var pendingDeliveries = new List<OrderBlob> {};
            foreach (var o in MobileUpload.Orders)
            {
                if (o.IsVoided) continue;
                if (!o.PushOffDate.HasValue && !o.HeldStatus & !o.IsDelivered)
                {
                    pendingDeliveries.Add(o);
                }
            }
            var pendingOrdersCytchSb = new StringBuilder();
            foreach (var currPendingOrderBlob in pendingDeliveries)
            {
                foreach (var o in currPendingOrderBlob.Lines)
                {
                    // The ordered quantity is sent as the shipped quantity, the discounted
                    // quantity is always 0, and the unit price and unit discount are cast to
                    // Money4Long.
                    var unsentOrderCytch = new UnsentOrder
                    {
                        CusNid = currPendingOrderBlob.ToCusNid,
                        ShippedDate = currPendingOrderBlob.ShippedDate,
                        SlsEmpNid = currPendingOrderBlob.SlsEmpNid,
                        ItemNid = o.ItemNid,
                        QtyShipped = o.QtyOrdered,
                        QtyDiscounted = 0,
                        UnitDisc = (Money4Long)o.UnitDisc,
                        UnitPrice = (Money4Long)o.UnitPrice
                    };
                    var currLine = UnsentOrder.ToStringForWebTransmission(unsentOrderCytch);
                    // Nothing is added between the lines here, so any separator has to come from
                    // ToStringForWebTransmission.
                    pendingOrdersCytchSb.Append(currLine);
                }
            }
            return pendingOrdersCytchSb.ToString();

        }

        /// <summary>
        /// Sends the pending deliveries and RouteEmpNid to GetGoalsForEmpNid and maps the root
        /// element of the reply. Goal gives a link to download, Status returns a Message result
        /// with its text, Fault returns a Fault with its text, and any other root returns a Fault
        /// saying "Unable to contact server". This method does not reset _cachedGoalProgress, so
        /// the goals in memory reflect a new file only after CachedGoalProgress is set again.
        /// </summary>
        public AsyncGoalsFetchResults GetLiveGoals(Config config, H3.CheckForThreadCancellationFn CheckForCancelFunction, int RouteEmpNid)
        {

            // Build the URL to the dordera webervice with context from the configuration so we know where to ask
            var dorderaUrl = H3.GetLoginConnectionString(config, null);

            // Collect the current order blobs that aren't delivered and aren't held or voided 
            // so we can send them to the server to get back goals including those authored deliveries
            var ExtraPendingDeliveries = CollectExtraDeliveriesForGoalTransmission();
            

            // build the value parameter for the service call
            var loginParameters = string.Format("{0}&ExtraPendingDeliveries={1}&RouteEmpNid={2}",
                                                     dorderaUrl, 
                                                     ExtraPendingDeliveries,
                                                     RouteEmpNid);
            // Now call the service
            const string wsMethod = "GetGoalsForEmpNid";
            var ticketResult = string.Empty;
            try
            {
                ticketResult = H3.h3(config, wsMethod, loginParameters, this._mobileFolders.TempFolder);
            }
            catch (Exception ex)
            {
                // As in the preorder call, a response body containing the method-not-valid text
                // returns the version notice plus the body, and every other exception returns its
                // message; both are reported as Fault.
                if ((ex is WebException) && ((ex as WebException).Response != null))
                {
                    using (var streamReader = new StreamReader((ex as WebException).Response.GetResponseStream()))
                    {
                        var respMsg = streamReader.ReadToEnd();
                        if (respMsg.Contains("System.InvalidOperationException: GetGoalsForEmpNid Web Service method name is not valid."))
                        {
                            return new AsyncGoalsFetchResults()
                            {
                                FetchResult = AsyncGoalsFetchResults.Result.Fault,
                                Message = string.Format("Could not get new goals data, the server may be inaccessible:{0}",
                                      "Sorry, your dordera must be version 11.3.24.0 or newer to use the sync as user feature.\r\n" + respMsg)
                            };
                        }
                    }
                }
                return new AsyncGoalsFetchResults()
                {
                    FetchResult = AsyncGoalsFetchResults.Result.Fault,
                    Message = string.Format("Could not get new goals data, the server may be inaccessible:{0}", ex.Message)
                };
            }

            // now parse the XML and see if there are new goals
            var unencodedNotice = ticketResult.Replace("&gt;", ">").Replace("&lt;", "<");
            // The &gt; and &lt; entities are turned back into markup before parsing, so the
            // element text can be read as XML.
            var xRespMsg = XElement.Parse(unencodedNotice, LoadOptions.PreserveWhitespace);
            var newGoalLink = string.Empty;
            if (xRespMsg.Name.LocalName.Equals("Goal"))
            {
                newGoalLink = xRespMsg.Value;
            }
            else if (xRespMsg.Name.LocalName.Equals("Status"))
            {
                var statusMsg = xRespMsg.Value;
                return new AsyncGoalsFetchResults() { FetchResult = AsyncGoalsFetchResults.Result.Message, Message = statusMsg };
            }
            else if (xRespMsg.Name.LocalName.Equals("Fault"))
            {
                var faultMsg = xRespMsg.Value;
                return new AsyncGoalsFetchResults() { FetchResult = AsyncGoalsFetchResults.Result.Fault, Message = faultMsg };
            }
            else
            {
                return new AsyncGoalsFetchResults() { FetchResult = AsyncGoalsFetchResults.Result.Fault, Message = "Unable to contact server" };
            }
            string tmpPathFilename;
            // If there is a file, try and download it 
            if (!string.IsNullOrEmpty(newGoalLink))
            {
                // compute the new filename
                tmpPathFilename = Path.Combine(_mobileFolders.TempFolder,
                                               Path.GetFileName(_mobileFolders.GoalsFileName));
                try
                {
                    // The cancellation callback is passed through to the download. The file is
                    // moved into the goals location only if it exists in the temp folder
                    // afterwards.
                    H3.DownloadFileUrl(newGoalLink, tmpPathFilename, config,CheckForCancelFunction);
                    // if we got a file, now we need to replace the goals.dat file with the newly
                    // downloaded file.  
                    if (File.Exists(tmpPathFilename))
                    {
                        ReplaceGoalsFileWithThis(_mobileFolders, tmpPathFilename);
                    }
                }
                catch (Exception ex)
                {
                    return new AsyncGoalsFetchResults() { FetchResult = AsyncGoalsFetchResults.Result.Fault, Message = "Could not download the specified goals\r\n" + ex.Message };
                }
            }
            // Downloaded is reported both after a file is replaced and when the link was empty, so
            // it does not by itself prove that a new file arrived.
            return new AsyncGoalsFetchResults() {FetchResult = AsyncGoalsFetchResults.Result.Downloaded, Message = string.Empty };
            
        }

        public IEnumerable<GoalProgress.Goal> GetGoalsForCustomer(int cusNid)
        {
            // Reads through CachedGoalProgress, so the first call can load the goals file from
            // disk.
            return CachedGoalProgress.GetGoalsForCustomer(cusNid);
        }
        public bool HasGoals
        {
            // Reads through CachedGoalProgress, so it also loads the file on first use; when there
            // is no goals file it asks GoalProgress.Zero.
            get { return CachedGoalProgress.Goals.Any(); }
        }
        /// <summary>
        /// Loads lazily on the first get. A missing file yields null, which is replaced with
        /// GoalProgress.Zero, so the getter does not return null. If the setter stores null, the
        /// next get reloads from the file.
        /// </summary>
        public GoalProgress CachedGoalProgress
        {
            get
            {
                if (_cachedGoalProgress == null)
                {
                    _cachedGoalProgress = GetGoalProgress() ?? GoalProgress.Zero;
                }
                return _cachedGoalProgress;
            }
            set { _cachedGoalProgress = value; }
        }
        // NOTE:  May return null.
        public GoalProgress GetGoalProgress()
        {
            if (!File.Exists(_mobileFolders.GoalsFileName))
            {
                return null;
            }
            using (var inputStream = new FileStream(_mobileFolders.GoalsFileName, FileMode.Open, FileAccess.Read))
            using (var decompressionStream = new System.IO.Compression.DeflateStream(inputStream, System.IO.Compression.CompressionMode.Decompress))
            using (var textReader = new StreamReader(decompressionStream, Encoding.UTF8))
            {
                return GoalProgress.Deserialize(textReader);
            }
        }

        public Download.Message[] GetEmployeeMessages(int empNid, bool unreadOnly)
        {
            // A missing download returns an empty array instead of throwing; unreadOnly chooses
            // the list of unread messages instead of all messages.
            if (MobileDownload == null)
            {
                return new Download.Message[0];
            }
            if (unreadOnly)
            {
                return MobileDownload.GetEmployeeUnreadMessages(empNid);
            }
            return MobileDownload.GetEmployeeMessages(empNid);
        }
        public void MarkMessageReadForEmployee(int msgNid, int empNid)
        {
            // First throws InvalidOperationException when no downloaded message has this msgNid.
            MobileDownload.Messages.First(x=>x.RecNid==msgNid).MarkAsReadForEmployee(empNid);
        }

        /// <summary>
        /// Built once from all equipment that has a nonzero CusNid and is flagged as a vending
        /// machine, and keyed by customer. The ILookup indexer returns an empty sequence for a
        /// customer with no machines, so the methods below give 0 or empty results instead of
        /// throwing. Changes to the equipment made after the first use are not seen.
        /// </summary>
        private ILookup<int, Download.Equipment> CachedVendingMachinesByCusNid
        {
            get
            {
                if (_CachedVendingMachinesByCusNid == null)
                {
                    _CachedVendingMachinesByCusNid =
                        mobileDownload.AllEquipment.Where(
                            x => x.CusNid != 0 && x.IsVendingMachine).ToLookup(x => x.CusNid);
                }
                return _CachedVendingMachinesByCusNid;
            }
        }
        public bool IncludeBillingCodesInTermsPartitioning
        {
            get { return this.MobileDownload.HandheldRecord.IncludeBillingCodesInTermsPartitioning; }
        }
        public bool AllowSupplierRebatesOnSamples
        {
            get { throw new NotSupportedException("The method or operation is not implemented."); }
        }
        public int NumberOfVendingMachinesAtCustomer(int CusNid)
        {
            // Count is 0 for a customer that has no vending machines in the lookup.
            return CachedVendingMachinesByCusNid[CusNid].Count();
        }
        public IEnumerable<Download.Equipment> GetVendingMachinesForCusNid(int cusNid)
        {
            return CachedVendingMachinesByCusNid[cusNid];
        }
        public IEnumerable<VendMachinePlacement> GetPlacementsAndVendingMachinesForCusNid(int CusNid)
        {
            // Makes one VendMachinePlacement for each distinct Placement value, holding the
            // customer's machines at that placement.
            return CachedVendingMachinesByCusNid[CusNid].GroupBy(x => x.Placement).Select(x => new VendMachinePlacement(x.Key, x.ToList()));
        }
        public IEnumerable<string> GetVendPlanogramTodo(VendInventory newVI)
        {
            // Equipment without a planogram (VendPlanogramNid 0) returns an empty list. Otherwise
            // the new inventory is compared with the planogram's inventory. The last argument is
            // true only when today lies between the planogram's from and thru dates; both ends
            // count, so on the thru date itself it is still true.
            var equipRecord = this.MobileDownload.EquipmentRecord(newVI.EquipNid);
            if (equipRecord.VendPlanogramNid == 0)
            {
                return new List<string>();
            }
            var planogramRecord = this.MobileDownload.VendPlanogramRecord(equipRecord.VendPlanogramNid);
            return VendPlanogram.GetChanges(
                this, 
                newVI, 
                planogramRecord.VendInventory,
                DateTime.Today >= planogramRecord.PlanogramFromDate && DateTime.Today <= planogramRecord.PlanogramThruDate);
        }
        /// <summary>
        /// Vend setup lines come first: if any exist, a setup planogram with no dates and no single
        /// vend price is built from them. Otherwise the downloaded planogram record is used. Null
        /// is returned when there are no setup lines and the equipment has no planogram nid.
        /// </summary>
        public VendPlanogram GetDownloadedVendPlanogramOrPlanogramFromVendSetupLines(int EquipNid)
        {
            var equipVendSetupLines = GetVendSetupLines(EquipNid);
            if (equipVendSetupLines != null && equipVendSetupLines.Length > 0)
            {
                var planogramVendInventory = new VendInventory(EquipNid, equipVendSetupLines);
                return new VendPlanogram
                           {
                               IsVendSetupPlanogram = true,
                               PlanogramFromDate = null,
                               PlanogramThruDate = null,
                               SingleVendPrice = null,
                               VendInventory = planogramVendInventory,
                           };
            }
            var equipRecord = this.MobileDownload.EquipmentRecord(EquipNid);
            if (equipRecord.VendPlanogramNid == 0)
            {
                return null;
            }
            var vendPlanogramRecord = this.MobileDownload.VendPlanogramRecord(equipRecord.VendPlanogramNid);
            return new VendPlanogram
            {
                IsVendSetupPlanogram = false,
                PlanogramFromDate = vendPlanogramRecord.PlanogramFromDate,
                PlanogramThruDate = vendPlanogramRecord.PlanogramThruDate,
                SingleVendPrice = null,
                VendInventory = vendPlanogramRecord.VendInventory,
            };
        }
        public IEnumerable<VendTicketLine> GetAutomaticPlanogramChanges(VendInventory newVI)
        {
            var planogram = GetDownloadedVendPlanogramOrPlanogramFromVendSetupLines(newVI.EquipNid);
            // The dates of a setup planogram are null. Lifted comparisons against null give false,
            // so a setup planogram is never rejected by date; a downloaded planogram outside its
            // date range returns no changes.
            if (planogram == null || DateTime.Today < planogram.PlanogramFromDate ||
                DateTime.Today > planogram.PlanogramThruDate)
            {
                return new VendTicketLine[0];
            }
            return VendPlanogram.GetAutomaticPlanogramChanges(
                this,
                newVI,
                planogram.VendInventory,
                planogram.IsVendSetupPlanogram);
        }
        public VendSetupLine[] GetVendSetupLines(int EquipNid)
        {
            VendSetupVerification vendSetupVerification = null;
            // Every upload is scanned, and the last non-null verification found in the order of
            // AllMobileUploads wins. When no upload has one, the lines on the downloaded equipment
            // record are used, and these may be null, which the planogram code above checks.
            foreach (var existingUpload in AllMobileUploads)
            {
                var verification = existingUpload.GetVendSetupVerification(EquipNid);
                if (verification != null)
                {
                    vendSetupVerification = verification;
                }
            }
            if (vendSetupVerification != null)
            {
                return vendSetupVerification.VendSetupLines;
            }
            return mobileDownload.EquipmentRecord(EquipNid).VendSetupLines;
        }
        public bool NeedsVendSetup(int EquipNid)
        {
            // True only when the equipment record asks for vend setup and no upload yet holds a
            // verification for this equipment; a single verification in any upload is enough to
            // return false.
            var equipmentRecord = mobileDownload.EquipmentRecord(EquipNid);
            if (!equipmentRecord.NeedsVendSetup)
            {
                return false;
            }
            foreach (var existingUpload in AllMobileUploads)
            {
                var verification = existingUpload.GetVendSetupVerification(EquipNid);
                if (verification != null)
                {
                    return false;
                }
            }
            return true;
        }
        public void ValidateUndoTicket(VendInventory reverseAppliedInventory, VendTicket vendTicket)
        {
        }
        public VendInventory GetVendInventoryExcludingVendTicketInCurrentMobileUpload(int equipNid)
        {
            // Tickets come in ticket-number order. When there is no latest ticket, or it is a
            // legacy ticket, or it already belongs to a prior upload, all tickets are replayed.
            // Otherwise the latest ticket belongs to the current upload and only the tickets
            // before it are replayed. Example: with tickets 1, 2 and 3, where 3 belongs to the
            // current upload, the inventory is built from 1 and 2.
            var allTickets = GetAllVendTickets(equipNid).ToArray();
            var latestTicket = allTickets.LastOrDefault();
            if (latestTicket == null ||
                latestTicket.IsLegacyTicket || 
                (latestTicket != null && PriorMobileUploads.SelectMany(x => x.VendTickets).Contains(latestTicket)))
            {
                return GetVendInventory(equipNid, allTickets);
            }
            return GetVendInventory(equipNid, GetAllVendTicketsUpTo(latestTicket));
        }
        public VendInventory GetVendInventory(int equipNid)
        {
            return GetVendInventory(equipNid, GetAllVendTickets(equipNid));
        }

        /// <summary>
        /// Parses the inventory blob from the downloaded equipment record, then applies each ticket
        /// to the result of the one before. Order matters, so callers pass tickets sorted by
        /// number; with no tickets the parsed blob is returned as it is.
        /// </summary>
        private VendInventory GetVendInventory(int equipNid, IEnumerable<VendTicket> tickets)
        {
            var vi = MobileVendInventoryParser.FromBlob(this.mobileDownload.EquipmentRecord(equipNid).VendInventoryBlob);
            foreach (var vendTicket in tickets)
            {
                vi = VendCalculator.ApplyVendTicket(vi, vendTicket);
            }
            return vi;
        }
        public bool IsTicketEditable(VendTicket ticket)
        {
            // Only a non-legacy ticket that is held in the current MobileUpload can be edited;
            // tickets in other uploads cannot.
            return (!ticket.IsLegacyTicket && MobileUpload.GetVendTicketsByEquipNid(ticket.EquipNid).Contains(ticket));
        }
        public IEnumerable<VendTicket> GetAllVendTickets(int equipNid)
        {
            // Gathers this equipment's tickets from every upload and sorts them by TicketNumber.
            // OrderBy is a stable sort, so tickets with equal numbers keep their upload order.
            return AllMobileUploads.SelectMany(x => x.GetVendTicketsByEquipNid(equipNid)).OrderBy(x => x.TicketNumber);
        }
        public IEnumerable<VendTicket> GetAllVendTicketsUpTo(VendTicket currentTicket)
        {
            if (currentTicket == null)
            {
                return new VendTicket[0];
            }
            // TakeWhile stops at the first ticket equal to currentTicket, so that ticket and every
            // ticket after it are left out. If currentTicket is not in the sequence, all tickets
            // are returned; a null ticket returns an empty array.
            return AllMobileUploads.SelectMany(x => x.GetVendTicketsByEquipNid(currentTicket.EquipNid)).OrderBy(x => x.TicketNumber).TakeWhile(x => x != currentTicket);
        }


        public AvailableCreditInfo GetAvailableCreditInfo(int CusNid, int OrderNumberToIgnore, decimal TotalChargedOnAccountForTheOrderBeingIgnored, decimal NewPaymentsOrCredits)
        {
            var cus = this.mobileDownload.Customer(CusNid);

            // Start with the CC/AR Balance
            decimal arBalance = cus.ARBalance;

            // The value of the pending credit orders
            decimal pendingOrderCreditBalance = cus.PendingOrderCreditBalance;

            // Total the downloaded deliveries for this customer that are charges
            decimal downloadedCharges = 0;
            // Only downloaded deliveries for this customer whose parsed order is a charge count
            // here, each adding its invoice total. Every blob is parsed fully, so the cost grows
            // with the number of orders.
            foreach (OrderBlob o in DownloadedDeliveries.Where(x => x.ToCusNid == CusNid))
            {
                var availableCreditOrder = MobileOrderParser.FromBlob(this, orderCalculatorCache, o.Blob);
                if (availableCreditOrder.IsCharge)
                {
                    downloadedCharges += availableCreditOrder.InvoiceTotal;
                }
            }

            decimal existingChargesOnAccount = 0;
            // The order numbered OrderNumberToIgnore is left out of the existing charges; its
            // amount enters the result only through TotalChargedOnAccountForTheOrderBeingIgnored
            // below.
            foreach (var o in GetAllDownloadedAndUploadedOrders(CusNid))
            {
                if (o.OrderNumber != OrderNumberToIgnore)
                {
                    var order = MobileOrderParser.FromBlob(this, orderCalculatorCache, o.Blob);
                    existingChargesOnAccount += order.GetTotalChargedOnAccount();
                }
            }

            // The Mobile Payments that have been given to this customer
            var payments = GetAllMobilePayments().Where(x => x.CusNid == CusNid);
            var paymentsTotal = payments.Sum(x => x.PaymentAmount);

            // Prior balance is AR balance plus (pending credit minus downloaded charges) plus
            // existing charges minus payments. Example: AR 500, pending credit 50, downloaded
            // charges 120, existing charges 200, payments 80 give an adjustment of -70 and a prior
            // balance of 500 - 70 + 200 - 80 = 550.
            var pendingAdjustment = pendingOrderCreditBalance - downloadedCharges;
            decimal priorBalance = arBalance + pendingAdjustment + existingChargesOnAccount - paymentsTotal;

            // take into consideration TotalChargedOnAccountForTheOrderBeingIgnored
            decimal newCharges = 0;
            // A positive amount for the ignored order becomes NewCharges. Zero or a negative
            // amount leaves NewCharges at 0 and is added as a positive credit: -30 with 10 already
            // in NewPaymentsOrCredits gives 40.
            if (TotalChargedOnAccountForTheOrderBeingIgnored > 0)
            {
                newCharges = TotalChargedOnAccountForTheOrderBeingIgnored;
            }
            else
            {
                NewPaymentsOrCredits += -(TotalChargedOnAccountForTheOrderBeingIgnored);
            }
            return new AvailableCreditInfo
                       {
                           CusNid = CusNid,
                           OrderNumberToIgnore = OrderNumberToIgnore,
                           CreditLimit = cus.CreditLimit,
                           PriorBalance = priorBalance,
                           NewCharges = newCharges,
                           NewPaymentsOrCredits = NewPaymentsOrCredits,
                       };
        }
        public IEnumerable<OrderMinimum> GetMinimumOrderQuantities(int CusNid)
        {
            // With no download, or no minimum-quantity table, the result is an empty array.
            if (this.MobileDownload == null || this.MobileDownload.AllMinimumOrderQtys == null)
            {
                return new OrderMinimum[0];
            }
            // Every minimum-quantity record is projected into an OrderMinimum, and only those
            // whose customer set contains CusNid are kept. The query is lazy, so it runs, and
            // builds its RecNidSets again, each time the result is enumerated.
            return
                this.MobileDownload.AllMinimumOrderQtys.Select(x => new OrderMinimum
                {
                    MinimumOrderQtyNid = x.RecNid,
                    CustomerSetNid = x.CustomerSetNid,
                    ProductSetNid = x.ProductSetNid,
                    MinQty = x.MinQty,
                    EffectiveDate = x.EffectiveDate,
                    CusNids = x.CusNids,
                    Customers = new RecNidSet(x.CusNids),
                    AltPackFamilyNids = x.AltPackFamilyNids,
                    Products = new RecNidSet(x.AltPackFamilyNids),
                    Note = x.Note,
                }).Where(x => x.Customers.Contains(CusNid));
        }
    }
}
