using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using sollevik.PricingLogic;
using sollevik.VendLib;
using MobileDatabase.Download;
using MobileDatabase.Upload;
using sollevik;
using System.Threading;


namespace MobileDatabase
{
    public partial class MobileCache : IDatabaseCache
    {
        /// <remarks>
        /// The problem with retry is that some of the routines return values (like a Path.Combine)
        /// and the fn.Invoke doesn't handle that.
        /// </remarks>
        public static void ExecWithRetryEvent(object sender,bool IsBackup ,Action fn)
        {
           // A backup call is skipped once either store has failed, so backup work never runs
           // after the primary has been given up on.
           if (IsBackup)
           {
               if (IsFailedBackupStorage || IsFailedPrimaryStorage)
                   return;
           }

           // A primary call is skipped once the primary has failed; the earlier failure was
           // already recorded in FailedPrimaryStorageException.
           if (!IsBackup)
           {
               if (IsFailedPrimaryStorage)
                   return;
           }
            
            
            //Try to wait around a tenth of a second between attempts, may be a better way to do this but don't know it
            int retries=0;
            // First phase: up to five silent attempts, 100 ms apart, so a short storage hiccup
            // costs about half a second and raises no event.
            while (retries < 5)
            {
                try
                {
                    // Any exception counts as a failed attempt, so fn must tolerate being run
                    // again after a partial run.
                    fn();
                }
                catch
                {
                    retries++;
                    Thread.Sleep(100);
                    continue;
                }
                // Success on any attempt leaves at once; reaching the second loop means all five
                // quiet attempts threw.
                return;
            }
            
            // Second phase: each failure is reported to the bct handler, which may ask for another
            // try; with no handler the first failure here is final.
            while (true)
            {
                try
                {
                    // This is the sixth call of fn when the first five all threw.
                    fn();
                }
                catch (Exception ex)
                {
                    if (ErrorHandler != null)
                    {
                        var e = new MobileCacheErrorEventArgs()
                            {
                                IsBackup = IsBackup,
                                Exception = ex
                            };

                        ErrorHandler(sender, e);

                        // The handler sets Retry on the same args object it was given, so the flag
                        // is read after the call returns. A handler that always sets it keeps this
                        // loop running for as long as fn fails.
                        if (e.Retry) continue;

                        // A backup failure is recorded and swallowed; later backup calls are then
                        // skipped by the check at the top.
                        if (IsBackup)
                        {
                            IsFailedBackupStorage = true;
                        }
                        else
                        {
                            // A primary failure is recorded before rethrowing, so later primary
                            // calls return at once instead of retrying.
                            FailedPrimaryStorageException = ex;
                            throw;
                        }
                    }
                    else
                    {
                        // The no-handler path follows the same rules: backup failures are
                        // swallowed, primary failures are recorded and rethrown.
                        if (IsBackup)
                        {
                            IsFailedBackupStorage = true;
                            break;
                        }

                        FailedPrimaryStorageException = ex;
                        throw;
                    }
                }
                // Reached only after fn succeeds, or after a backup failure was recorded through
                // the handler path.
                break;
            }

        }

        public static bool HasMobileDownloadFile(MobileFolders mobileFolders)
        {
            // Only checks that the download file is present; nothing here opens or validates it.
            return System.IO.File.Exists(mobileFolders.MobileDownloadFileName);
            
        }
        
        public static MobileCache LoadFromDisk(MobileFolders mobileFolders)
        {
            return new MobileCache(mobileFolders, true);
        }

        public static void ReplaceGoalsFileWithThis(MobileFolders mobileFolders, string NewGoalsDownloadFileName)
        {
            // Delete first, because File.Move throws if the destination already exists.
            if (System.IO.File.Exists(mobileFolders.GoalsFileName))
            {
                FileSystem.Exec(() => System.IO.File.Delete(mobileFolders.GoalsFileName));
            }
            // The new file is moved, not copied, so it no longer exists at its download path
            // afterward.
            FileSystem.Exec(() => System.IO.File.Move(NewGoalsDownloadFileName, mobileFolders.GoalsFileName));
        }

        public static void ReplaceDriverPreordersFileWithThis(string newDriverPreordersDownloadFileName, string driverPreordersFileName)
        {
            if (System.IO.File.Exists(driverPreordersFileName))
            {
                // Delete first, because File.Move throws if the destination already exists.
                FileSystem.Exec(() => System.IO.File.Delete(driverPreordersFileName));
            }
            FileSystem.Exec(() => System.IO.File.Move(newDriverPreordersDownloadFileName, driverPreordersFileName));
        }

        public static void ReplaceDatabaseWithThis(MobileFolders mobileFolders, string NewMobileDownloadFileName)
        {
            // blow away the old databases first
            if (System.IO.File.Exists(mobileFolders.MobileDownloadFileName))
            {
                // Delete first, because File.Move throws if the destination already exists.
                FileSystem.Exec(() => System.IO.File.Delete(mobileFolders.MobileDownloadFileName));
            }

            // blow away any old uploads ... otherwise the unzipping process will recreate the old database we are trying
            // to get rid of ...
            foreach (string oldUploadFileName in GetMobileUploadFileNames(mobileFolders.DataFolder))
            {
                // Each upload file is deleted in its own retried call, so a failure partway
                // through leaves some old uploads in place.
                FileSystem.Exec(() => System.IO.File.Delete(oldUploadFileName));
            }

            // copy new database into the data folder
            FileSystem.Exec(() => System.IO.File.Move(NewMobileDownloadFileName, mobileFolders.MobileDownloadFileName));
        }

        /// <summary>
        /// Get the customers that we are scheduled to serve that have presell turned on
        /// So long as we do not have an order or a non-service todo handled for them
        /// This will return a list of customer nids ( RecNid )
        /// </summary>
        public IEnumerable<int> GetUnhandledScheduledPresellCustomers(ShortDate date)
        {
            TodoEntry[] todoEntriesForDate = GetTodoEntries((DateTime)date);
            foreach (TodoEntry todo in todoEntriesForDate.Where(x => x.DoPresell))
            {
                // Lazy: each yielded customer rescans every upload, so the cost grows with
                // customers times uploads.
                if (PresellCustomerHasAnOrderOrNonServiceVisit(todo.Customer.RecNid) == false)
                {
                    yield return todo.Customer.RecNid;
                }
            }
        }

        public bool AllScheduledPresellCustomersHaveBeenServiced()
        {
            // Any() stops at the first unhandled customer, so the full list is never built.
            if (this.GetUnhandledScheduledPresellCustomers(ShortDate.Today).Any()) // evaluate this enumerable to see if there are any unhandled presell customers
            {
                return false; // not done
            }
            return true; // done
        }

        private bool PresellCustomerHasAnOrderOrNonServiceVisit(int cusNid)
        {
            foreach (MobileUpload mobileUpload in AllMobileUploads)
            {
                // Either one order or one non-service visit in any upload is enough for the
                // customer to count as handled.
                if (mobileUpload.GetNumberOfOfOrdersForCustomer(cusNid) > 0) return true;

                if (mobileUpload.GetNumberOfNonserviceVisitsForCustomer(cusNid) > 0) return true;
            }
            return false;
        }

        public IEnumerable<POSRequestStatusRecord> GetAllPOSRequestStatusRecords()
        {
            return mobileDownload.AllPOSRequestStatusRecords;
        }

        public TotalsForTickets GetTotalsForTickets()
        {
            var retval = new TotalsForTickets();

            foreach (var mobileUpload in AllMobileUploads)
            {
                // Held orders are left out of the order count.
                int nOrders = mobileUpload.Orders.Count(y => y.HeldStatus == false); // don't count Credmemos, etc...
                int nNonservice = mobileUpload.NbrNonServiceVisits;
                // Purchases with EmailReceipt status are left out.
                int nNonCreditPurchases = mobileUpload.Purchases.Count(n => n.HandheldPurchaseStatus != Purchase.ePurchaseStatus.EmailReceipt);
                int nSurveys = mobileUpload.NbrRecordedSurveys +
                               mobileUpload.NbrRecordedUxSurveys +
                               mobileUpload.NbrPOSSurveys;


                // NewBarcodes adds at most 1 however many barcodes there are. Example: 7 new
                // barcodes add 1 to nOther.
                int nOther = mobileUpload.NbrItemTransfersToUpload +
                             mobileUpload.NbrMboGoalCompletions +
                             mobileUpload.NbrMobileChanges +
                             mobileUpload.NbrModifiedShelfSequences +
                             (mobileUpload.NewBarcodes.Count == 0 ? 0 : 1) +
                             mobileUpload.NbrOfRecordedObjectives +
                             mobileUpload.NbrOfTruckInspections +
                             mobileUpload.NbrPOSPlacementPickups +
                             mobileUpload.NbrPOSRemovals +
                             mobileUpload.NbrPOSRequests +
                             mobileUpload.NbrQualifiedPromos +
                             mobileUpload.NbrRecordedAdAlertComplianceLogEntries +
                             mobileUpload.NbrRecordedPayments +
                             mobileUpload.NbrRecordedRetailPriceOverrides +
                             mobileUpload.NbrSampleRequests +
                             mobileUpload.NbrTapSurveyEntries +
                             mobileUpload.NbrTapSurveyCustomersChanged +
                             mobileUpload.NbrVendTickets +
                             mobileUpload.NbrWarehouseAreaCounts +
                             mobileUpload.NbrWBTGSurveyEntries +
                             mobileUpload.NbrOfVendingDEXErrorLogEntries +
                             mobileUpload.NbrOfVendingMachineDEXDumpEntries +
                             mobileUpload.NbrOfCustomerDEXErrorLogEntries +
                             mobileUpload.NbrOfVendSetupVerificationEntries +
                             mobileUpload.NbrOfActionItemsToUpload +
                             mobileUpload.NbrOfEmptyCountEntriesToUpload +
                             mobileUpload.NbrCusPaymentApplies +
                             mobileUpload.NbrServiceTicketsToUpload;


                int nTotal = nOrders +
                             nNonservice +
                             nSurveys +
                             nOther +
                             nNonCreditPurchases;


                // Open and Closed uploads count as still to send; every other status counts as
                // already uploaded.
                if (mobileUpload.UploadStatus == eMobileUploadStatus.Open ||
                    mobileUpload.UploadStatus == eMobileUploadStatus.Closed)
                {
                    // not ready to upload yet. 
                    retval.nOrdersToUpload += nOrders;
                    retval.nNonServiceTicketsToUpload += nNonservice;
                    retval.nSurveysToUpload += nSurveys;
                    retval.nOtherTransactionsToUpload += nOther;
                    retval.nTotalTransactionsToUpload += nTotal;
                }
                else
                {
                    // already uploaded
                    retval.nOrdersAlreadyUploaded += nOrders;
                    retval.nNonServiceTicketsAlreadyUploaded += nNonservice;
                    retval.nSurveysAlreadyUploaded += nSurveys;
                    retval.nOtherTransactionsAlreadyUploaded += nOther;
                    retval.nTotalTransactionsAlreadyUploaded += nTotal;
                }
            }

            return retval;
        }

        /// <summary>
        /// Get the Todo entries for a particular date
        /// </summary>
        public TodoEntry[] GetTodoEntries(DateTime date)
        {
            __todoEntryDate = (ShortDate)date;
            return _todoEntriesForDate.TodoEntriesForToday;
        }

        public TodoStatus GetTodoStatusForCustomer(int cusNid)
        {
            // Uses whatever date GetTodoEntries last set, not a date passed in here.
            var todoEntry = _todoEntriesForDate.GetTodoEntryForCustomer(this, cusNid);
            var retval = new TodoStatus(this, todoEntry);
            return retval;
        }

        /// <summary>
        /// Combines Downloads and Uploads to return all the item transfers that
        /// should appear in lookups.
        /// </summary>
        public ItemTransfer[] GetAllDownloadedAndUploadedTransfers()
        {
            // Keyed by ticket number, so each transfer appears once. For duplicates, a later
            // upload replaces an earlier one.
            var transfers = new Dictionary<int, ItemTransfer>();

            // Add all the uploaded transfers
            foreach (var upload in AllMobileUploads)
            foreach (var transfer in upload.ItemTransfers)
            {
                transfers[transfer.TicketNumber] = transfer;
            }

            // Add all the downloaded transfers
            foreach (var transfer in MobileDownload.GetItemTransfers(OrderCalculatorCache))
            {
                // Don't want to overwrite something uploaded.
                if (!transfers.ContainsKey(transfer.TicketNumber))
                {
                    // A downloaded copy is added only when no upload already holds that ticket, so
                    // uploaded versions win.
                    transfers[transfer.TicketNumber] = transfer;
                }
            }

            var retval = new List<ItemTransfer>(transfers.Values);
            // The order of the result follows dictionary enumeration, not ticket order.
            return retval.ToArray();
        }

        public ItemTransfer GetMostRecentVersionOfTransferOrNull(int transferTicketNumber)
        {
            // Start looking for the most recent version of the transfer. First look through
            // the batch packets in the reverse order.
            foreach (var upload in AllMobileUploads.Reverse())
            {
                // Searching uploads newest first means the first match is the latest edit; the
                // download copy is only a fallback.
                var retval = upload.ItemTransfers.FirstOrDefault(t => t.TicketNumber == transferTicketNumber);
                if (retval != null)
                {
                    return retval;
                }

            }

            // Then check the downloaded transfers
            return MobileDownload.GetItemTransfers(OrderCalculatorCache).FirstOrDefault(t => t.TicketNumber == transferTicketNumber);
        }

#if ORIGINAL_UNBUILT // needs the download's delivery packets and the orders' alternate order and transfer numbers, which exist nowhere
        public IEnumerable<ItemTransfer> GetItemTransfersWaitingToBeReceived()
        {
            var allTransfers = GetAllDownloadedAndUploadedTransfers();
            // Holds transfer tickets tied to deliveries whose alternate order number shows up in a
            // type-2 delivery-packet blob.
            var deliveredTransferNumbers = new sollevik.HashSet<int>();

            // Compute which transfers have been delivered (even though status may
            // not say it - because of manual deliveries)
            int[] altTicketNumbers = mobileDownload.HandheldRecord.DeliveryPackets
                .Select(t => t.Blobs.FirstOrDefault(b => b.BlobType == 2))
                .Where(b => b != null)
                .Select(b => MobileOrderParserHelpers.AttributeValue(b.Blob, "OrderNumber"))
                .Where(s => !String.IsNullOrEmpty(s))
                .Select(Int32.Parse)
                .ToArray();

            // Matching is by AlternateOrderNumber against OrderNumber values parsed from the
            // blobs. Int32.Parse throws on any non-numeric value there.
            foreach (var delivery in DownloadedDeliveries.Where(x => altTicketNumbers.Contains(x.AlternateOrderNumber)))
            {
                foreach (int transferTicket in delivery.TransferNumbers)
                {
                    deliveredTransferNumbers.Add(transferTicket);
                }
            }

            // Uploaded orders count as delivering their transfers too; cusNid 0 means every
            // customer.
            foreach (var delivery in GetAllUploadedOrders(0).Where(x => altTicketNumbers.Contains(x.AlternateOrderNumber)))
            {
                foreach (int transferTicket in delivery.TransferNumbers)
                {
                    deliveredTransferNumbers.Add(transferTicket);
                }
            }

            // Return all transfers that aren't "complete" or can't be received
            foreach (var tr in allTransfers)
            {
                // Waiting means not Complete, coming from the truck, and not listed on any matched
                // delivery.
                if (tr.ItemTransferStatus != eItemTransferStatus.Complete &&
                    tr.IsFromTruck &&
                    !deliveredTransferNumbers.Contains(tr.TicketNumber))
                {
                    yield return tr;
                }
            }
        }
#endif

        public OrderBlob[] GetAllDownloadedAndUploadedOrders()
        {
            // Passing 0 means no customer filter.
            return GetAllDownloadedAndUploadedOrders(0).ToArray();
        }

        public IEnumerable<OrderBlob> GetAllDownloadedAndUploadedOrders(int cusNid)
        {
            var orders = new Dictionary<int, OrderBlob>();

            // Add all the downloaded orders
            foreach (var dlvOrder in DownloadedDeliveries)
            {
                // A cusNid of 0 matches every order.
                if (cusNid == 0 || cusNid == dlvOrder.ToCusNid)
                {
                    orders[dlvOrder.OrderNumber] = dlvOrder;
                }
            }

            // Add all the uploaded orders
            foreach (var orderBlob in GetAllUploadedOrders(cusNid))
            {
                // Added after the downloads so an uploaded blob replaces a downloaded one with the
                // same order number.
                orders[orderBlob.OrderNumber] = orderBlob;
            }

            return orders.Values;
        }

        public IEnumerable<OrderBlob> GetAllUploadedOrders(int cusNid)
        {
            var orders = new Dictionary<int, OrderBlob>();

            foreach (var upload in AllMobileUploads)
            foreach (var orderBlob in upload.Orders)
            {
                if (cusNid == 0 ||
                    cusNid == orderBlob.ToCusNid)
                {
                    // A later upload's blob replaces an earlier one with the same order number.
                    orders[orderBlob.OrderNumber] = orderBlob;
                }
            }

            return orders.Values;
        }

        public IEnumerable<Order> GetAllReturnOrdersForStripTruck()
        {
            // Delivered orders from the current upload come first, then those from prior uploads.
            IEnumerable<OrderBlob> dlvOrders = MobileUpload.Orders.Where(x => x.IsDelivered);
            
            IEnumerable<OrderBlob> upOrders = PriorMobileUploads.SelectMany(x => x.Orders.Where(y => y.IsDelivered));

            foreach (OrderBlob order in dlvOrders.Concat(upOrders))
            {
                // A negative QtyShipped on any line marks a return. Each matching blob is parsed
                // again on every enumeration.
                if (order.Lines.Any(x => x.QtyShipped < 0))
                {
                    yield return MobileOrderParser.FromBlob(this, orderCalculatorCache, order.Blob);
                }
            }
        }

        public IEnumerable<string> GetUnhandledDeliveries()
        {
            foreach (var deliveryBlob in GetUnhandledDeliveryBlobs())
            {
                string cusName = GetCusRecName(deliveryBlob.ToCusNid);
                string msg = String.Format("Order #{0} ... {1}",
                    deliveryBlob.OrderNumber, cusName);
                yield return msg;
            }
        }

        public IEnumerable<OrderBlob> GetUnhandledDeliveryBlobs()
        {
            var uploadedOrderNumbers = sollevik.IEnumerableExtensions.ToHashSet(AllMobileUploads
                .SelectMany(x => x.Orders)
                .Select(x => x.OrderNumber));

            // Downloaded deliveries whose order number appears in no upload; the array is built at
            // once, not lazily.
            var returnValues = downloadedDeliveries
                .Where(x => !uploadedOrderNumbers.Contains(x.OrderNumber))
                .ToArray();
            return returnValues;
        }

        public eOrderLocation GetOrderLocation(int orderNumber)
        {
            eOrderLocation orderLoc;
            GetMobileOrderBlob(orderNumber, out orderLoc);
            return orderLoc;
        }

        public OrderBlob GetMobileOrderBlob(int orderNumber)
        {
            eOrderLocation whatever;
            return GetMobileOrderBlob(orderNumber, out whatever);
        }

        public OrderBlob GetMobileOrderBlob(int orderNumber, out eOrderLocation orderLocation)
        {
            // Search order sets both priority and location: prior uploads, then the current
            // upload, then downloaded deliveries, then orders to pick.
            if (PriorMobileUploads != null)
            {
                // See if the order came from a batch packet.
                foreach (var upload in PriorMobileUploads)
                    foreach (var blob in upload.Orders)
                    {
                        if (blob.OrderNumber == orderNumber)
                        {
                            orderLocation = eOrderLocation.UploadedAlready;
                            return blob;
                        }
                    }
            }
            // Search current batch packet
            foreach (var blob in MobileUpload.Orders)
            {
                if (blob.OrderNumber == orderNumber)
                {
                    orderLocation = eOrderLocation.ReadyToUpload;
                    return blob;
                }
            }

            // Is it a delivery from the truck?
            foreach (var blob in DownloadedDeliveries)
            {
                if (blob.OrderNumber == orderNumber)
                {
                    orderLocation = eOrderLocation.DownloadedDelivery;
                    return blob;
                }
            }

            // Is it an order to pick on a truck?
            foreach (var blob in DownloadedOrdersToPick)
            {
                if (blob.OrderNumber == orderNumber)
                {
                    orderLocation = eOrderLocation.OrderToPick;
                    return blob;
                }
            }
            // NoOrder always comes with a null return.
            orderLocation = eOrderLocation.NoOrder;
            return null;
        }

        public Order GetMobileOrder(int orderNumber)
        {
            eOrderLocation location;
            return GetMobileOrder(orderNumber, out location);
        }

        public Order GetMobileOrder(int orderNumber, out eOrderLocation orderLocation)
        {
            var blob = GetMobileOrderBlob(orderNumber, out orderLocation);
            if (blob == null) return null;
            return MobileOrderParser.FromBlob(this, OrderCalculatorCache, (int?)null, blob.Blob);
        }

        public Order GetMobileOrder(OrderBlob orderBlob)
        {
            return MobileOrderParser.FromBlob(this, OrderCalculatorCache, (int?)null, orderBlob.Blob);
        }

        public OrderBlob GetOrderForPlanogramResetOrNull(int cusNid)
        {
            var closedOrders = GetAllUploadedOrders(cusNid);

            // Takes the first match in dictionary order if more than one reset order exists.
            var thePogReset = closedOrders
                .FirstOrDefault(order => order.IsForPlanogramReset); // there should only be at most 1 planogram reset ticket per visit

            return thePogReset;
        }

        public PredictedVendInfoRecord[] GetPredictedVendInfo(int orderNumber)
        {
            // The indexer is used directly, so an order number missing from the lookup goes
            // wherever that lookup sends it.
            return MobileDownload.PredictedVendInfoByOrderNumber[orderNumber].ToArray();
        }

        public IEnumerable<MobilePayment> GetAllPayments()
        {

            // Current-upload payments come first, then prior ones; the sequence is lazy.
            IEnumerable<MobilePayment> allPayments =
                MobileUpload.RecordedPayments.
                    Concat(PriorMobileUploads.SelectMany(upload => upload.RecordedPayments));
            return allPayments;
        }

        public List<MobilePayment> GetPayments(int OrderNumber)
        {
            var allPayments = new List<MobilePayment>();
            foreach (MobilePayment payment in GetAllPayments())
            {
                if (payment.PaymentOrderNumber == OrderNumber)
                    allPayments.Add(payment);
            }
            return allPayments;
        }
        
        public IEnumerable<MobilePayment> GetPaymentsForCustomer(int cusNid)
        {
            // Prior uploads only; GetCurrentUploadPaymentsForCustomer covers the current one.
            return PriorMobileUploads
                .SelectMany(upload => upload.RecordedPayments)
                .Where(y => y.CusNid == cusNid);
        }

        public IEnumerable<MobilePayment> GetCurrentUploadPaymentsForCustomer(int cusNid)
        {
            foreach (var p in MobileUpload.RecordedPayments)
            {
                if (p.CusNid == cusNid)
                {
                    yield return p;
                }
            }
        }

        public IEnumerable<MobilePayment> GetPriorUploadPaymentsForCustomer(int cusNid)
        {
            foreach (MobileUpload upload in PriorMobileUploads)
            {
                foreach (var p in upload.RecordedPayments)
                {
                    if (p.CusNid == cusNid)
                    {
                        yield return p;
                    }
                }
            }
        }

        IEnumerable<MobilePayment> GetAllMobilePayments()
        {
            foreach (MobileUpload mobileUpload in AllMobileUploads)
            {
                foreach (MobilePayment payment in mobileUpload.RecordedPayments)
                {
                    yield return payment;
                }
            }
        }

        public int GetNextWalkaroundKey()
        {
            int LargestWalkaroundKeySoFar = 0;

            // With no walkarounds this returns 1, unlike the other counters, which start at 100.
            foreach (int walkaroundKey in AllMobileUploads.SelectMany(x => x.Walkarounds).Select(x => x.WalkaroundKey))
            {
                if (walkaroundKey > LargestWalkaroundKeySoFar)
                    LargestWalkaroundKeySoFar = walkaroundKey;
            }
            return LargestWalkaroundKeySoFar + 1;
        }

        public int GetNextPaymentNumber()
        {
            int LargestPaymentNumberSoFar = 0;
            foreach (MobilePayment mobilePayment in MobileUpload.RecordedPayments)
            {
                if (mobilePayment.PaymentNumber > LargestPaymentNumberSoFar)
                    LargestPaymentNumberSoFar = mobilePayment.PaymentNumber;
            }
            foreach (MobileUpload mobileUpload in PriorMobileUploads)
            {
                foreach (MobilePayment mobilePayment in mobileUpload.RecordedPayments)
                {
                    if (mobilePayment.PaymentNumber > LargestPaymentNumberSoFar)
                        LargestPaymentNumberSoFar = mobilePayment.PaymentNumber;
                }
            }
            // Numbering starts at 100 when no payments exist yet. Example: with payments 100 and
            // 104 on record, the next is 105, so gaps are never refilled.
            if (LargestPaymentNumberSoFar == 0)
                return 100;
            else
                return LargestPaymentNumberSoFar + 1;

        }

        public int GetNextVendTicketNumber()
        {
            int LargestTicketNumberSoFar = 0;

            foreach (var mobileTicket in MobileUpload.VendTickets)
            {
                if (mobileTicket.TicketNumber > LargestTicketNumberSoFar)
                    LargestTicketNumberSoFar = mobileTicket.TicketNumber;
            }
            foreach (MobileUpload mobileUpload in PriorMobileUploads)
            {
                foreach (VendTicket vendTicket in mobileUpload.VendTickets)
                {
                    if (vendTicket.TicketNumber > LargestTicketNumberSoFar)
                        LargestTicketNumberSoFar = vendTicket.TicketNumber;
                }
            }
            // Same scheme: 100 with no tickets, otherwise the highest ticket plus one.
            if (LargestTicketNumberSoFar == 0)
                return 100;
            else
                return LargestTicketNumberSoFar + 1;
        }


        public int GetNextVisitNumber()
        {
            int LargestVisitNumberSoFar = 0;
            foreach (MobileVisit mobileVisit in MobileUpload.NonServiceVisits)
            {
                if (mobileVisit.VisitNumber > LargestVisitNumberSoFar)
                    LargestVisitNumberSoFar = mobileVisit.VisitNumber;
            }
            foreach (MobileUpload mobileUpload in PriorMobileUploads)
            {
                foreach (MobileVisit mobileVisit in mobileUpload.NonServiceVisits)
                {
                    if (mobileVisit.VisitNumber > LargestVisitNumberSoFar)
                        LargestVisitNumberSoFar = mobileVisit.VisitNumber;
                }
            }
            // Same scheme: 100 with no visits, otherwise the highest visit plus one.
            if (LargestVisitNumberSoFar == 0)
                return 100;
            else
                return LargestVisitNumberSoFar + 1;
        }


        public int GetNextSurveyTicketNumber()
        {
            int LargestTicketNumberSoFar = 0;
            foreach (MobileSurvey resultRecord in MobileUpload.RecordedSurveys)
            {
                if (resultRecord.TicketNumber > LargestTicketNumberSoFar)
                    LargestTicketNumberSoFar = resultRecord.TicketNumber;
            }
            foreach (MobileUpload mobileUpload in PriorMobileUploads)
            {
                foreach (MobileSurvey resultRecord in mobileUpload.RecordedSurveys)
                {
                    if (resultRecord.TicketNumber > LargestTicketNumberSoFar)
                        LargestTicketNumberSoFar = resultRecord.TicketNumber;
                }
            }
            // Same scheme: 100 with no surveys, otherwise the highest ticket plus one.
            if (LargestTicketNumberSoFar == 0)
                return 100;
            else
                return LargestTicketNumberSoFar + 1;
    
        }

        public int GetNextUxSurveyTicketNumber(int UxSurveyNid, int CusNid)
        {
            MobileUxSurveyResults currentUpload = MobileUpload.GetMostRecentUxSurveyResultsForCustomer(UxSurveyNid, CusNid);

            // A survey the customer already has in the current upload reuses its ticket number, so
            // editing it does not take a new one.
            if (null != currentUpload)
                return currentUpload.TicketNumber;

            int LargestTicketNumberSoFar = 0;

            foreach (MobileUxSurveyResults resultRecord in MobileUpload.RecordedUxSurveys)
            {
                if (resultRecord.TicketNumber > LargestTicketNumberSoFar)
                    LargestTicketNumberSoFar = resultRecord.TicketNumber;
            }
            foreach (MobileUpload mobileUpload in PriorMobileUploads)
            {
                foreach (MobileUxSurveyResults resultRecord in mobileUpload.RecordedUxSurveys)
                {
                    if (resultRecord.TicketNumber > LargestTicketNumberSoFar)
                        LargestTicketNumberSoFar = resultRecord.TicketNumber;
                }
            }
            // Otherwise the highest ticket plus one, or 100 when there are none.
            if (LargestTicketNumberSoFar == 0)
                return 100;
            else
                return LargestTicketNumberSoFar + 1;

        }

        public int GetNextWarehouseAreaCountTicketNumber()
        {
            int LargestTicketNumberSoFar = 0;
            foreach (var record in MobileUpload.WarehouseAreaCounts)
            {
                if (record.TicketNumber > LargestTicketNumberSoFar)
                    LargestTicketNumberSoFar = record.TicketNumber;
            }
            foreach (var mobileUpload in PriorMobileUploads)
            foreach (var record in mobileUpload.WarehouseAreaCounts)
            {
                if (record.TicketNumber > LargestTicketNumberSoFar)
                    LargestTicketNumberSoFar = record.TicketNumber;
            }
            // Same scheme: 100 with no counts, otherwise the highest ticket plus one.
            if (LargestTicketNumberSoFar == 0)
                return 100;
            else
                return LargestTicketNumberSoFar + 1;

        }

        public int[] GetNextAvailableOrderNumbers(int orderToIgnore, int nNeeded, bool temporaryOrderNumbersAreAcceptable)
        {
            // A value of 0 means nothing to ignore.
            return GetNextAvailableOrderNumbers(orderToIgnore == 0 ? new int[0] : new int[] { orderToIgnore },
                nNeeded, temporaryOrderNumbersAreAcceptable);
        }

        public int[] GetNextAvailableOrderNumbers(int[] ordersToIgnore, int nNeeded, bool temporaryOrderNumbersAreAcceptable)
        {
            // Returns early, so nothing is scanned when no numbers are needed.
            if (nNeeded == 0)
            {
                return new int[0];
            }

            var usedNumbers = new sollevik.HashSet<int>();
            foreach (var order in GetAllDownloadedAndUploadedOrders())
            {
                // An ignored order does not reserve its own number or its partitioner numbers, so
                // the order being renumbered can keep its current ones.
                if (ordersToIgnore == null ||
                    ordersToIgnore.Length == 0 ||
                    !ordersToIgnore.Contains(order.OrderNumber))
                {
                    usedNumbers.Add(order.OrderNumber);
                    foreach(Int32 partitionerOrderNumber in order.OrderNumbersForPartitioner)
                        usedNumbers.Add(partitionerOrderNumber);
                }
            }

            var result = new List<int>(nNeeded);
            var availableOrderNumbers = mobileDownload.HandheldRecord.AvailableOrderNumbers;

            foreach (int num in availableOrderNumbers)
            {
                // Numbers come only from the downloaded pool, in pool order, skipping any used or
                // ignored number.
                if ((ordersToIgnore == null || !ordersToIgnore.Contains(num)) && !usedNumbers.Contains(num))
                {
                    result.Add(num);
                    if (result.Count == nNeeded)
                    {
                        break;
                    }
                }
            }

            if (temporaryOrderNumbersAreAcceptable)
            {
                // Once the pool runs out, temporary numbers count up from 1000, skipping used
                // ones. Example: if 1000 and 1001 are used and two are needed, the result ends
                // with 1002 and 1003.
                int temporaryOrderNumber = 1000;
                while (result.Count < nNeeded)
                {
                    if (!usedNumbers.Contains(temporaryOrderNumber)) result.Add(temporaryOrderNumber);
                    temporaryOrderNumber++;
                }
            }
            else
            {
                while (result.Count < nNeeded)
                {
                    // Each slot the pool could not fill holds 0, so callers must check for 0.
                    result.Add(0);
                }
            }

            return result.ToArray();
        }

        public string GetMessageWhenNoMoreAvailableOrderNumbers() 
        {
            bool temporaryOrderNumbersAreAcceptable = false;
            // A 0 in the only slot means the pool is used up, because temporary numbers were
            // turned off.
            int[] shouldContainOnlyOne = GetNextAvailableOrderNumbers(0, 1, temporaryOrderNumbersAreAcceptable);

            if(shouldContainOnlyOne[0]!=0) 
                return null;

            string msg = eoLocale.Format("Full-sync to get more order numbers (all {0} used)", mobileDownload.HandheldRecord.AvailableOrderNumbers.Length);
            return msg;
        }

        public int GetNextAvailableOrderNumber(bool temporaryOrderNumbersAreAcceptable)
        {
            var retval = GetNextAvailableOrderNumbers(0, 1, temporaryOrderNumbersAreAcceptable)[0];
            // A 0 can only come back when temporary numbers were not accepted.
            if (retval == 0)
            {
                throw new ApplicationException(NoOrderNumbersMessage);
            }
            return retval;
        }

        public int[] GetNextAvailableTransferNumbers(int transferToIgnore, int nNeeded)
        {
            var result = new List<int>(nNeeded);
            if (nNeeded == 0)
            {
                return result.ToArray();
            }

            var usedNumbers = new Dictionary<int, bool>();
            foreach (var transfer in GetAllDownloadedAndUploadedTransfers())
            {
                // Zero means nothing to ignore. The ignored transfer's number stays free so it can
                // be handed back.
                if (transferToIgnore == 0 ||
                    transfer.TicketNumber != transferToIgnore)
                {
                    usedNumbers[transfer.TicketNumber] = true;
                }
            }
           
            var availableNumbers = mobileDownload.HandheldRecord.AvailableItemTransferNumbers;

            foreach (int num in availableNumbers)
            {
                // Unlike order numbers, transfers have no temporary fallback; slots that cannot be
                // filled hold 0.
                if (num != transferToIgnore && !usedNumbers.ContainsKey(num))
                {
                    result.Add(num);
                    if (result.Count == nNeeded)
                        break;
                }
            }

            while (result.Count < nNeeded)
            {
                result.Add(0);
            }

            return result.ToArray();
        }

        public int GetNextAvailableTransferNumber()
        {
            // A 0 here means the pool is used up, which is turned into an exception.
            var retval = GetNextAvailableTransferNumbers(0, 1)[0];
            if (retval == 0)
            {
                throw new ApplicationException("No more transfer numbers available");
            }
            return retval;
        }

        public int GetRemainingAvailableTransferNumberCount()
        {
            var trans = GetAllDownloadedAndUploadedTransfers();
            var usedNumbers = trans.ToHashSet(transfer => transfer.TicketNumber);

            // Counts the downloaded transfer numbers not taken by any downloaded or uploaded
            // transfer.
            var count = mobileDownload.HandheldRecord.AvailableItemTransferNumbers.Count(transferNumber => !usedNumbers.Contains(transferNumber));

            return count;
        }
    }
}
