/*
 * Runs DEX exchanges over a serial port between the handheld and a retailer or vending machine for
 * one customer's orders. DexInterfaceData gathers the customer, the trading partner and the
 * customer's DEX-eligible orders, split into delivery and returns sets. The usual sequence is
 * Send, then Receive, then Respond. Send serializes the orders and keeps the resulting document.
 * Receive parses the retailer's adjustments against that document's sequence map. Respond
 * transmits the final acknowledgement. Each call opens its own DexDataComm, held in a field so
 * CancelOperation can interrupt it. In a finally block each call closes it, writes the trace to an
 * audit file and clears it, and failures are logged and rethrown.
 */
using MobileDatabase;
using MobileDatabase.Download;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DEXLib
{
    public class DexInterface
    {
        #region Constants
        public static readonly int BaudRate = 9600;
        #endregion

        #region Class(es)
        /// <summary>
        /// Holds the customer, partner and order data a session works from; only SentOrderNumbers
        /// and DEXCommPort can change after construction.
        /// </summary>
        public class DexInterfaceData
        {
            public MobileCache MobileCache { get { return _mobileCache; } }
            private MobileCache _mobileCache;

            public sollevik.PricingLogic.Order[] Orders { get; private set; }
            public sollevik.HashSet<int> DeliveryOrderNumbers { get; private set; }
            public sollevik.HashSet<int> ReturnsOrderNumbers { get; private set; }

            /// <summary>
            /// Has a public setter because Send and Respond replace it: Send with every order in
            /// the sent document, Respond with the orders of changes that were not applied.
            /// </summary>
            public sollevik.HashSet<int> SentOrderNumbers { get; set; }

            public Customer CurrentCustomer { get; private set; }
            /// <summary>
            /// Zero when no customer is set, which also makes the order filter below keep only
            /// orders whose ToCusNid is zero.
            /// </summary>
            public int CusNid { get { return CurrentCustomer == null ? 0 : CurrentCustomer.RecNid; } }
            public string CusRecName { get { return CurrentCustomer == null ? string.Empty : CurrentCustomer.RecName; } }
            public IDEXCommInfo DEXCommInfo { get; private set; }
            public string DEXCommPort { get; set; }

            public int SigKey { get; private set; }
            public string MobileUploadGUID { get { return MobileCache.MobileUpload.MobileUploadGUID; } }
            public TradingPartner TradingPartner { get; private set; }

            /// <summary>
            /// Read straight from TradingPartner, which is null when no customer was given, so
            /// these two need a customer to be set.
            /// </summary>
            public bool IsDEX4010 { get { return TradingPartner.IsDEX4010; } }

            public bool SendTotalsInFinalAck { get { return TradingPartner.SendTotalsInFinalDEXAck; } }

            public DexInterfaceData(MobileCache mobileCache, System.Collections.Generic.IEnumerable<sollevik.PricingLogic.Order> orders, Customer currentCustomer, IDEXCommInfo dexCommInfo, string dexCommPort, int sigKey)
            {
                _mobileCache = mobileCache;

                // Must be assigned before Orders is filtered, because the filter compares against
                // CusNid, which reads CurrentCustomer.
                CurrentCustomer = currentCustomer;
                TradingPartner = currentCustomer == null ? null : mobileCache.MobileDownload.TradingPartner(currentCustomer.EdiPartnerNid);

                // With no orders, Orders becomes an empty array and the delivery and returns sets
                // are left null.
                if (orders == null)
                    Orders = new sollevik.PricingLogic.Order[0];
                else
                {
                    // Keeps only orders addressed to this customer that the cache accepts for DEX;
                    // ToArray fixes the list so every later query sees the same orders.
                    Orders = orders
                        .Where(order => order.ToCusNid == this.CusNid && MobileCache.OrderCanBeUsedForDEX(order))
                        .ToArray();

                    // An order counts as a delivery if any line ships a positive quantity, and as
                    // a return if any line is negative. An order with lines of +3 and -1 lands in
                    // both sets, and one with only zero quantities lands in neither.
                    DeliveryOrderNumbers = new sollevik.HashSet<int>(Orders
                        .Where(x => x.OrderLines.Any(y => y.QtyShipped > 0))
                        .Select(x => x.OrderNumber));

                    ReturnsOrderNumbers = new sollevik.HashSet<int>(Orders
                        .Where(x => x.OrderLines.Any(y => y.QtyShipped < 0))
                        .Select(x => x.OrderNumber));
                }

                DEXCommInfo = dexCommInfo;
                DEXCommPort = dexCommPort;
                SigKey = sigKey;
            }
        }
        #endregion

        #region Fields
        /// <summary>
        /// Live connection for the current call only. It is set at the start of each transfer
        /// method and nulled in its finally block, so CancelOperation does nothing between calls.
        /// </summary>
        private DexDataComm ddc;
        private DexInterfaceData DID;
        /// <summary>
        /// Document produced by the last Send; Receive reads its sequence map, so Send has to run
        /// first on the same instance.
        /// </summary>
        private DEXDocument Doc;

        private ISerialPort _serialPort = null;

        /// <summary>
        /// Adjustment round number passed to the final acknowledgement. Send resets it to 0, each
        /// receive bumps it, and Receive then overwrites it from the retailer's reply.
        /// </summary>
        private int AdjustmentCount;
        /// <summary>
        /// Post-incremented by each Send and Respond, so successive transmissions from one instance
        /// carry consecutive numbers counting up from the constructor value.
        /// </summary>
        private int TransmissionControlNumber;
        #endregion

        #region Constructors
        public DexInterface(DexInterfaceData DexInterfaceData, int TransmissionControlNumber, ISerialPort serialPort)
        {
            this.DID = DexInterfaceData;
            this.TransmissionControlNumber = TransmissionControlNumber;
            this._serialPort = serialPort;
        }
        #endregion

        #region Exception & Special Condition Handling
        /// <summary>
        /// Session logging is skipped silently when the cache or its upload record is missing.
        /// </summary>
        private void AddSessionLogEntry(string Description)
        {
            if (DID.MobileCache != null && DID.MobileCache.MobileUpload != null)
                DID.MobileCache.MobileUpload.AddSessionLogEntry(Description);
        }
        /// <summary>
        /// Records the error in the session log and in the DEX trace, then rethrows it, so callers
        /// still see every failure, cancellation included.
        /// </summary>
        private void HandleException(Exception ex, DexLog DexLog)
        {
            AddSessionLogEntry(ex.Message);
            if (DexLog != null)
                DexLog.traceError(ex);
            throw ex;
        }
        /// <summary>
        /// Appends the formatted trace to a per-upload file named from the upload GUID, so all
        /// exchanges of one upload accumulate in one file. Without a DexLog, for example when its
        /// constructor failed, there is nothing to write. Write errors go to the session log
        /// instead of propagating, so this call from a finally block never replaces the exception
        /// being thrown.
        /// </summary>
        private void WriteToAudit(MobileFolders mobileFolders, DexLog DexLog)
        {
            if (DexLog == null) return;
            string OutFile = Path.Combine(mobileFolders.DataFolder, string.Format("DEX Log {0}.txt", DID.MobileUploadGUID));
            try
            {
                DexDump DexDump = new DexDump(DexLog.TraceBuffer);
                DexLog.Echo.echoDexDump(DexDump);
                using (StreamWriter sw = File.AppendText(OutFile))
                {
                    sw.Write(DexDump.Detail);
                    sw.Write("\r\n\r\n");
                }
            }
            catch (Exception ex)
            {
                AddSessionLogEntry(string.Format("Failed to write to dex log '{0}' - {1}", OutFile, ex.Message));
            }
        }
        #endregion

        #region Utility
        /// <summary>
        /// Resolves the item for each NewItem change from its retail UPC and leaves other
        /// adjustment types alone. Changes that cannot be resolved are marked rejected with a
        /// reason rather than throwing, which makes Respond count them as unsent.
        /// </summary>
        private void LookupRequiredItemNidsByRetailUPC(DEXOrderChange[] Changes)
        {
            foreach (var change in Changes.Where(x => x.AdjustmentType == DEXOrderChange.DEXAdjustmentType.NewItem))
            {
                var upc = new sollevik.UPC(change.RetailUPC);
                if (!upc.IsValid)
                {
                    change.RejectChange = true;
                    change.RejectReason = string.Format("DEX Line item {0}: An item with a retail upc of {1} is not a valid UPC", change.DexSeqNum, change.RetailUPC);
                    continue;
                }

                // The lookup uses the UPC-12 formatted form of the code rather than the raw string
                // received.
                string upc12 = upc.ToStringUPC12Formatted();
                int[] itemNids = DID.MobileCache.GetBarcodeItemNidsOrDefault(upc12);
                if (itemNids == null)
                {
                    change.RejectChange = true;
                    change.RejectReason = string.Format("DEX Line item {0}: An item with a retail upc of {1} could not be found, DEXing cannot continue", change.DexSeqNum, change.RetailUPC);
                    continue;
                }
                // When a barcode maps to several items the first one is used; an empty array
                // yields 0 and is rejected like a missing barcode.
                int itemNid = itemNids.FirstOrDefault();
                if (itemNid == 0)
                {
                    change.RejectChange = true;
                    change.RejectReason = string.Format("DEX Line item {0}: An item with a retail upc of {1} could not be found, DEXing cannot continue", change.DexSeqNum, change.RetailUPC);
                    continue;
                }
                change.ItemNid = itemNid;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Has an effect only while a transfer holds ddc; a transfer that then returns CANCELLED is
        /// turned into DEXCancellationException by the calling method.
        /// </summary>
        public void CancelOperation()
        {
            if (ddc != null)
                ddc.Cancel();
        }
        public void Send(string DEXCommID, DexEcho DexEcho)
        {
            DexLog DexLog = null;
            // Starts a new adjustment round for this delivery; Receive counts up from here.
            AdjustmentCount = 0;
            try
            {
                DexLog = new DexLog(DexEcho);
                // Comma-joined order numbers for the trace header; orders 101 and 102 give
                // "101,102".
                string orderList = string.Join(",", DID.Orders.Select(x => x.OrderNumber.ToString()).ToArray());
                DexLog.traceNote(string.Format("@L@C{0}@R{1}@D{2:g}@EVerbose DEX audit for {3} orders {1}\r\n", DID.CusNid, orderList, DateTime.Now, DID.CusRecName));
                DexLog.traceNote("Initializing DEX on " + DID.DEXCommPort);
                AddSessionLogEntry("Sending invoice via DEX");
                ddc = new DexDataComm(DEXCommID, DexLog, this._serialPort);
                // Builds the outgoing document with the current control number, then increments
                // it, and keeps the document in Doc for the following Receive.
                this.Doc = DEXDeliveryDocumentSerializer.SerializeOrdersToDEXStream(DEXCommID, DID.DEXCommInfo, DID.Orders, DID.DeliveryOrderNumbers, DID.ReturnsOrderNumbers, this.TransmissionControlNumber++, DID.SigKey);
                // Records which orders actually went out, taken from the document's sequence map;
                // Receive uses this set to match the retailer's adjustments.
                DID.SentOrderNumbers = new sollevik.HashSet<int>(this.Doc.DEXSequenceMap.Select(x => x.OrderNumber));
                DexLog.traceNote("DEX data to send:\r\n" + Doc.RawDocument + "\r\n");
                DexLog.traceNote("Sending DEX data");
                var retVal = ddc.dex_initiate_transmit(Doc.RawDocument);
                // Cancellation is checked before the general failure test, so it surfaces as its
                // own exception type rather than as a DEXException.
                if (retVal == RS232Error.CANCELLED)
                    throw new DEXCancellationException();
                if (retVal != RS232Error.DEX_SUCCEEDED)
                    throw new DEXException(string.Format("DEX failure {0}", retVal), retVal);
                else
                    DexLog.traceNote("DEX data sent OK");
            }
            catch (Exception ex)
            {
                this.HandleException(ex, DexLog);
            }
            finally
            {
                // Runs on success and failure alike, so the port is closed and the trace written
                // before any exception leaves the method.
                if (ddc != null)
                    ddc.Close();
                WriteToAudit(DID.MobileCache.MobileFolders, DexLog);
                ddc = null;
            }
        }
        public DEXOrderChange[] Receive(string DEXCommID, DexEcho DexEcho)
        {
            DexLog DexLog = null;
            // Counts this receive as a further adjustment round; after a successful parse the
            // value is replaced by the retailer's own number.
            AdjustmentCount++;
            try
            {
                DexLog = new DexLog(DexEcho);
                string orderList = string.Join(",", DID.Orders.Select(x => x.OrderNumber.ToString()).ToArray());
                DexLog.traceNote(string.Format("@L@C{0}@R{1}@D{2:g}@EVerbose DEX audit for {3} orders {1} [Receive]\r\n", DID.CusNid, orderList, DateTime.Now, DID.CusRecName));
                DexLog.traceNote("Initializing DEX on " + DID.DEXCommPort);
                AddSessionLogEntry("Receiving DEX transmission from retailer");
                ddc = new DexDataComm(DEXCommID, DexLog, this._serialPort);
                // Collects every received byte; the bytes are decoded as UTF-8 only after the
                // transfer reports success.
                BufferAccumulator BufferAccumulator = new BufferAccumulator();
                DexLog.traceNote("Receiving DEX data");
                RS232Error retVal = ddc.dex_initiate_receive(BufferAccumulator);
                if (retVal == RS232Error.CANCELLED)
                    throw new DEXCancellationException();
                if (retVal != RS232Error.DEX_SUCCEEDED)
                    throw new DEXException(string.Format("DEX failure {0}", retVal), retVal);
                else
                    DexLog.traceNote("DEX data received OK");
                string ReceivedData = BufferAccumulator.GetString();
                DEXResponse[] Responses = DEXResponseParser.ParseResponse(ReceivedData).ToArray();
                DexLog.traceNote("DEX data received:\r\n" + ReceivedData);
                // Maps the parsed responses back to the orders through the sequence map saved by
                // Send and the set of orders Send recorded as sent.
                DEXOrderChange[] Changes = DEXResponseParser.GetOrderChanges(Responses, DID.Orders, Doc.DEXSequenceMap, DID.SentOrderNumbers, DexLog, DID.DEXCommInfo, DID.MobileCache).ToArray();
                // Resolves item ids for new-item lines before the changes are summarized and
                // returned, so rejected lines already carry their reason.
                LookupRequiredItemNidsByRetailUPC(Changes);
                string AdjustmentSummary = DEXOrderChange.GetAdjustmentSummary(DID.MobileCache, Changes);
                DexLog.traceNote(string.Format("DEX Adjustment Summary:\r\n{0}", AdjustmentSummary));
                // The next round follows the retailer's first response: if it reports adjustment
                // 2, AdjustmentCount becomes 3 for Respond. An empty response list makes First
                // throw, which is handled like any other failure.
                AdjustmentCount = Responses.First().AdjustmentNumber + 1;
                return Changes;
            }
            catch (Exception ex)
            {
                this.HandleException(ex, DexLog);
                // HandleException always rethrows, so this return is there only because the
                // compiler requires every path to return a value.
                return new DEXOrderChange[0];
            }
            finally
            {
                if (ddc != null)
                    ddc.Close();
                WriteToAudit(DID.MobileCache.MobileFolders, DexLog);
                ddc = null;
            }
        }
        /// <summary>
        /// Reads a vending machine's transmission and returns it as text, without parsing it or
        /// matching it to orders.
        /// </summary>
        public string ReceiveVendingMachineString(DexEcho DexEcho)
        {
            DexLog DexLog = null;
            AdjustmentCount++;
            try
            {
                DexLog = new DexLog(DexEcho);
                DexLog.traceNote(string.Format("@L@C{0}@D{1:g}@EVerbose DEX audit for {2} from vending machine [Receive]\r\n", DID.CusNid, DateTime.Now, DID.CusRecName));
                DexLog.traceNote("Initializing DEX on " + DID.DEXCommPort);
                AddSessionLogEntry("Receiving DEX transmission from vending machine");
                // Uses a fixed communication ID of ten zeros instead of a caller-supplied one.
                ddc = new DexDataComm("0000000000", DexLog,
                    this._serialPort);
                BufferAccumulator BufferAccumulator = new BufferAccumulator();
                DexLog.traceNote("Receiving DEX data");
                RS232Error retVal = ddc.dex_initiate_receive(BufferAccumulator);
                if (retVal == RS232Error.CANCELLED)
                    throw new DEXCancellationException();
                if (retVal != RS232Error.DEX_SUCCEEDED)
                    throw new DEXException(string.Format("DEX failure {0}", retVal), retVal);
                else
                    DexLog.traceNote("DEX data received OK");
                string ReceivedData = BufferAccumulator.GetString();
                return ReceivedData;
            }
            catch (Exception ex)
            {
                this.HandleException(ex, DexLog);
                return "";
            }
            finally
            {
                if (ddc != null)
                    ddc.Close();
                WriteToAudit(DID.MobileCache.MobileFolders, DexLog);
                ddc = null;
            }
        }
        /// <summary>
        /// Sends the final 895 acknowledgement for the received changes. Returns true when totals
        /// are sent, that is, when some changes were not applied or the trading partner always
        /// wants totals in the final acknowledgement.
        /// </summary>
        public bool Respond(string DEXCommID, DEXOrderChange[] ChangesToSend, DexEcho DexEcho)
        {
            // && binds tighter than ||, so a change is unsent if it was rejected, or if it is a
            // quantity change with a case round-down. The query is deferred and is evaluated again
            // at each use below.
            IEnumerable<DEXOrderChange> UnsentChanges = ChangesToSend.Where(x => x.RejectChange || x.HasCaseAmountRoundDown && x.AdjustmentType == DEXOrderChange.DEXAdjustmentType.QtyChange);

            // Keeps one integrity check value per order: the first non-null one among that order's
            // changes.
            Dictionary<string, string> RCANumbers = ChangesToSend
                .Where(x => x.IntegrityCheckValue != null)
                .GroupBy(x => x.OrderNumber)
                .ToDictionary(x => x.Key, x => x.First().IntegrityCheckValue);

            bool SendTotals = UnsentChanges.Count() > 0 || DID.SendTotalsInFinalAck; // If there are unsent changes, then we need to respond
            DexLog DexLog = null;

            this.AddSessionLogEntry("Sending DEX 895 response");
            try
            {
                DexLog = new DexLog(DexEcho);
                DexLog.traceNote("Starting transaction to send 895 response");
                string orderList = string.Join(",", DID.Orders.Select(x => x.OrderNumber.ToString()).ToArray());
                DexLog.traceNote(string.Format("@L@C{0}@R{1}@D{2:g}@ADEX audit for {3} orders {1}\r\n", DID.CusNid, orderList, DateTime.Now, DID.CusRecName));
                ddc = new DexDataComm(DEXCommID, DexLog, this._serialPort);
                DexLog.traceNote("Initialization Succeeded");
                // Rebuilds the delivery documents from all orders with the current control number;
                // the number is not incremented here.
                DEXDeliveryDocument[] Docs = DEXDeliveryDocumentSerializer.CreateDEXDocumentsFromOrders(DID.DEXCommInfo, DID.Orders, DID.DeliveryOrderNumbers, DID.ReturnsOrderNumbers,
                    TransmissionControlNumber, DID.SigKey).ToArray();

                // The response carries the same control number as those documents and then
                // increments it. It also carries the adjustment round left by the last Receive and
                // the per-order integrity values.
                string ResponseString = DEXDeliveryDocumentSerializer.BuildResponseString(DEXCommID, DID.DEXCommInfo, Docs, UnsentChanges, TransmissionControlNumber: this.TransmissionControlNumber++,
                    SendTotalsInFinalAck: DID.SendTotalsInFinalAck, SigKey: DID.SigKey,
                    adjustmentNumber: AdjustmentCount, integrityCheckValuesByOrder: RCANumbers);
                // After responding, the sent set holds only the orders whose changes were not
                // applied.
                DID.SentOrderNumbers = new sollevik.HashSet<int>(UnsentChanges.Select(x => x.SollevikOrderNumber));
                DexLog.traceNote("DEX data to send:\r\n" + ResponseString + "\r\n");
                DexLog.traceNote("Sending DEX data");
                var retVal = ddc.dex_initiate_transmit(ResponseString);
                if (retVal == RS232Error.CANCELLED)
                    throw new DEXCancellationException();
                if (retVal != RS232Error.DEX_SUCCEEDED)
                    throw new DEXException(string.Format("DEX failure {0}", retVal), retVal);
                else
                    DexLog.traceNote("Sent response!");
            }
            catch (Exception ex)
            {
                this.HandleException(ex, DexLog);
            }
            finally
            {
                if (ddc != null)
                    ddc.Close();
                WriteToAudit(DID.MobileCache.MobileFolders, DexLog);
                ddc = null;
            }
            // Reached only when the transmission succeeded, because HandleException rethrows every
            // failure.
            return SendTotals;
        }
        #endregion
    }
}
