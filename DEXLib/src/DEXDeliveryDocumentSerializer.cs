/*
 * Turns pricing-engine orders into DEX delivery and return invoice documents, then writes them out
 * as DEX transmission text. CreateDEXDocumentsFromOrders folds each order's lines into DEX lines.
 * It merges price-tier splits, discount-only lines and free goods into the line they belong to,
 * and sorts the results into delivery and return lists before building one document per order and
 * direction. SerializeToDEXStream and SendToString write a DXS segment, then one ST…SE transaction
 * per document, then a DXE segment; only SerializeToDEXStream also returns a map from DEX line
 * sequence back to order line index. BuildResponseString writes acknowledgement transactions and,
 * for refused changes, G89 and G72 segments that restate the old values. Each transaction's
 * segment count is the sum of the builders' return values and is passed to the SE segment.
 */
namespace DEXLib
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    using sollevik;

    using Order = sollevik.PricingLogic.Order;

    /// <summary>
    /// Has no fields; each method builds its output in its own locals or in the buffer passed to
    /// it.
    /// </summary>
    public static class DEXDeliveryDocumentSerializer
    {
        /// <summary>
        /// Builds the documents and then serializes them, passing the same transmission control
        /// number and signature key to both steps. The result carries the raw text and the line
        /// sequence map.
        /// </summary>
        public static DEXDocument SerializeOrdersToDEXStream(string DEXCommID, IDEXCommInfo DEXCommInfo, Order[] Orders, sollevik.HashSet<int> deliveryOrderNumbers, sollevik.HashSet<int> returnsOrderNumbers, int TransmissionControlNumber, int SigKey)
        {
            DEXDeliveryDocument[] deliveryDocuments = CreateDEXDocumentsFromOrders(DEXCommInfo, Orders, deliveryOrderNumbers, returnsOrderNumbers, TransmissionControlNumber, SigKey);

            DEXDocument queryDocument = SerializeToDEXStream(DEXCommID, DEXCommInfo, deliveryDocuments, TransmissionControlNumber, SigKey);

            return queryDocument;
        }

        /// <summary>
        /// Keeps one pending line per order. Each kept order line either starts it, folds into it
        /// (discount-only, free, or same item at another price), or flushes it and opens a new one
        /// when the item or the delivery/return direction changes. Folding happens only when the
        /// order line has the pending line's ItemNid and direction. Lines flushed in the middle of
        /// an order merge into an earlier list entry for the same item and order if one exists.
        /// </summary>
        public static DEXDeliveryDocument[] CreateDEXDocumentsFromOrders(IDEXCommInfo DEXCommInfo, Order[] Orders, sollevik.HashSet<int> deliveryOrderNumbers, sollevik.HashSet<int> returnsOrderNumbers, int TransmissionControlNumber, int SigKey)
        {
            // These two lists span all orders; each line keeps its OrderIndex and OrderNumber so
            // later steps can pick out one order's lines.
            var deliveries = new List<DEXDeliveryDocument.Line>();
            var returns = new List<DEXDeliveryDocument.Line>();

            // Position in Orders; it is used after the loop to look up each line's order number
            // string.
            int orderIndex = 0;
            foreach (var order in Orders)
            {
                // Every path below that finishes with an order line increments this exactly once,
                // skipped lines included. The index handed to GetFromOrderLine therefore equals
                // the line's position in order.OrderLines.
                int dexOrderLineIndex = 0;
                DEXDeliveryDocument.Line currentLine = null;

                foreach (var orderLine in order.OrderLines)
                {
                    // Only exact zeros are dropped, so negative quantities (returns) still pass.
                    if (orderLine.QtyShipped == 0 && orderLine.QtyDiscounted == 0)
                    {
                        // Lions share of free lines are dummy lines created to simplify the promo engine
                        dexOrderLineIndex++;
                        continue;
                    }

                    // Dunnage and empties are kept only when they carry a price plus deposit; a $0
                    // one is dropped with the same index step as a free line.
                    if (orderLine.IsDunnage || orderLine.IsEmpty)
                    {
                        if (orderLine.UnitPricePlusDeposit == 0M)
                        {
                            // filter out $0 dunnage and bailment lines
                            dexOrderLineIndex++;
                            continue;
                        }
                    }


                    // The pending line is null for the first kept line of each order, because it
                    // is reset after every order.
                    if (currentLine == null)
                    {
                        // starting a new line, no prior line to compare against
                        currentLine = DEXDeliveryDocument.Line.GetFromOrderLine(DEXCommInfo, orderLine, orderIndex, dexOrderLineIndex, order.OrderNumber);
                        // A zero net price is written with no unit discount and a zero discount
                        // quantity; the discount goes into an AddOn entry for QtyDiscounted units
                        // instead, so it still reaches a G72 segment.
                        if (orderLine.UnitPriceLessDisc == 0M)
                        {
                            // free item - dont write out a price!
                            currentLine.UnitDiscount = 0;
                            currentLine.QtyWithUnitDiscountOrFee = 0;
                            currentLine.AddOn.Add(new DEXDeliveryDocument.AddOnDisc { Qty = orderLine.QtyDiscounted, UnitDisc = orderLine.UnitDisc });
                        }
                        dexOrderLineIndex++;
                    }
                    else
                    {
                        // A zero QtyShipped counts as a delivery; only a negative quantity marks a
                        // return.
                        bool isDelivery = orderLine.QtyShipped >= 0;

                        // A change of item or of direction closes the pending line, so one DEX
                        // line never mixes items or deliveries with returns.
                        if (currentLine.ItemNid != orderLine.ItemNid ||
                            currentLine.IsDeliveryLine != isDelivery)
                        {
                            // generating a new line - add out the current line to the list

                            DEXDeliveryDocument.Line prevLine;

                            // Searches only the list matching the pending line's direction, and
                            // only for the same item in the same order.
                            if (!currentLine.IsDeliveryLine)
                            {
                                prevLine = returns.Where(x => x.ItemNid == currentLine.ItemNid && x.OrderNumber == currentLine.OrderNumber).FirstOrDefault();
                            }
                            else
                            {
                                prevLine = deliveries.Where(x => x.ItemNid == currentLine.ItemNid && x.OrderNumber == currentLine.OrderNumber).FirstOrDefault();
                            }

                            // The pending line is not added itself. Its quantity goes onto the
                            // earlier line; e.g. 4 units already listed plus 2 pending gives 6.
                            // When the discount test finds them different, an AddOn entry keeps
                            // the 2 units at the pending discount, and the pending line's own
                            // AddOns are carried over.
                            if (prevLine != null)
                            {
                                // we're dealing with an item that was split due to pricing anomalies, eg: 1$/each 5/$2
                                prevLine.QtyShipped += currentLine.QtyShipped;

                                if (prevLine.UnitDiscount != -currentLine.UnitDiscount)
                                {
                                    prevLine.AddOn.Add(new DEXDeliveryDocument.AddOnDisc { Qty = currentLine.QtyShipped, UnitDisc = currentLine.UnitDiscount });
                                }

                                prevLine.AddOn.AddRange(currentLine.AddOn);
                            }
                            else
                            {
                                AddLine(deliveries, returns, currentLine);
                            }

                            // The order line that caused the flush becomes the new pending line.
                            currentLine = DEXDeliveryDocument.Line.GetFromOrderLine(DEXCommInfo, orderLine, orderIndex, dexOrderLineIndex, order.OrderNumber);
                            dexOrderLineIndex++;
                        }
                        else
                        {
                            // A positive UnitDisc is a discount and lowers UnitDiscount. A zero or
                            // negative value is a surcharge and is added to the price or to the
                            // fee, depending on RollAdditionalFeesIntoPrice. E.g. UnitDisc -0.05
                            // with rolling on turns a UnitPrice of 1.00 into 1.05.
                            if (orderLine.IsDiscountOnlyLine)
                            {
                                if (orderLine.UnitDisc > 0M)
                                {
                                    // discount
                                    currentLine.UnitDiscount -= orderLine.UnitDisc;
                                }
                                else if (DEXCommInfo.RollAdditionalFeesIntoPrice)
                                {
                                    // surcharge tiers create discount only lines with negative values that need to be made positive!
                                    currentLine.UnitPrice -= orderLine.UnitDisc;
                                }
                                else
                                {
                                    // otherwise they're fees, such as bottle redemption zone fees
                                    currentLine.UnitFee -= orderLine.UnitDisc;
                                }

                                // Takes the largest quantity of any discount-only line folded in,
                                // not the sum: discounts covering 3 and then 5 units give 5.
                                currentLine.QtyWithUnitDiscountOrFee = Math.Max(currentLine.QtyWithUnitDiscountOrFee, orderLine.QtyShipped);
                                dexOrderLineIndex++;
                            }
                            else if (orderLine.UnitPriceLessDisc == 0M)
                            {
                                // free line
                                currentLine.QtyShipped += orderLine.QtyShipped;
                                currentLine.AddOn.Add(new DEXDeliveryDocument.AddOnDisc { Qty = orderLine.QtyShipped, UnitDisc = -orderLine.UnitDisc });
                                dexOrderLineIndex++;
                            }
                            else if (orderLine.ItemNid == currentLine.ItemNid)
                            {
                                // same item different price due to qty tier change

                                currentLine.QtyShipped += orderLine.QtyShipped;

                                // Only a discount that differs from the pending line's gets its
                                // own AddOn entry for these units.
                                if (currentLine.UnitDiscount != -orderLine.UnitDisc)
                                {
                                    // ah, the fun is over, track it...
                                    currentLine.AddOn.Add(new DEXDeliveryDocument.AddOnDisc { Qty = orderLine.QtyShipped, UnitDisc = orderLine.UnitDisc });
                                }
                                dexOrderLineIndex++;
                            }
                            else
                            {
                                throw new Exception("Unknown line type (not discount only line, and not free line)");
                            }
                        }
                    }
                }

                // we have another current line
                if (currentLine != null)
                {
                    // The last pending line of each order goes straight to its list through
                    // AddLine, without the same-item lookup used for flushes inside the order.
                    // Resetting it to null makes the next order start fresh.
                    AddLine(deliveries, returns, currentLine);
                    currentLine = null;
                }

                // Kept in step with the foreach, so Orders[line.OrderIndex] below finds the line's
                // own order.
                orderIndex++;
            }

            foreach (var line in deliveries)
            {
                // Order number strings are set only after every order is processed; delivery lines
                // use the plain number.
                line.OrderNumberString = Orders[line.OrderIndex].OrderNumber.ToString();
            }

            foreach (var line in returns)
            {
                // Return lines get a ".1" suffix so the return invoice number differs from the
                // delivery one, e.g. 12345 becomes "12345.1".
                line.OrderNumberString = Orders[line.OrderIndex].OrderNumber.ToString() + ".1";
            }

            var documents = new List<DEXDeliveryDocument>();

            // Documents follow the order of Orders, with the delivery document before the return
            // document. An order can give one, both or neither, depending on the two number sets.
            foreach (var order in Orders)
            {
                if (deliveryOrderNumbers.Contains(order.OrderNumber))
                {
                    // The whole deliveries list, covering all orders, is passed along with the
                    // order.
                    documents.Add(DEXDeliveryDocument.GetFromOrder(DEXCommInfo, order, deliveries, true, SigKey, false));
                }

                if (returnsOrderNumbers.Contains(order.OrderNumber))
                {
                    // The last argument tells whether this order also has delivery lines.
                    documents.Add(DEXDeliveryDocument.GetFromOrder(DEXCommInfo, order, returns, false, SigKey, deliveries.Any(x => x.OrderNumber == order.OrderNumber)));
                }
            }

            return documents.ToArray();
        }

        /// <summary>
        /// Sends a line to the list that matches its IsDeliveryLine flag.
        /// </summary>
        private static void AddLine(List<DEXDeliveryDocument.Line> Deliveries, List<DEXDeliveryDocument.Line> Returns, DEXDeliveryDocument.Line currentLine)
        {
            if (currentLine.IsDeliveryLine)
            {
                Deliveries.Add(currentLine);
            }
            else
            {
                Returns.Add(currentLine);
            }
        }

        /// <summary>
        /// Writes the DXS segment and then one transaction per document: ST, G82, LS, per-line
        /// segments, LE, order-level G72s, G84, G86, G85 and SE. It ends with a DXE segment
        /// carrying the document count. Along the way it records which DEX sequence each order line
        /// received.
        /// </summary>
        public static DEXDocument SerializeToDEXStream(string DEXCommID, IDEXCommInfo DEXCommInfo, DEXDeliveryDocument[] DeliveryDocuments, int TransmissionControlNumber, int SigKey)
        {
            var map = new List<DEXSequenceMap>();

            // One date is taken for the whole run, so every G82 in the transmission carries the
            // same date.
            var n = DateTime.Today;

            StringBuilder rawdocument = new StringBuilder();

            DEXSegment.BuildDXSSegment(rawdocument, DEXCommID, DEXCommInfo, TransmissionControlNumber);

            // Transaction control numbers start at 100 and rise by one per document.
            int headerControlNumber = 100;

            foreach (var d in DeliveryDocuments)
            {
                int segmentCount = 0;
                // The buffer length before ST marks where this transaction's text begins; it is
                // handed to the G85 builder.
                int transactionStartLength = rawdocument.Length;

                segmentCount += DEXSegment.BuildSTSegment(rawdocument, headerControlNumber, false);
                segmentCount += DEXSegment.BuildG82Segment(rawdocument, DEXCommInfo, n, d.OrderNumberString, d.PONumber, d.DistributorLocationNumber, d.IsReturnInvoice, d.DistributorDUNSNumber);
                segmentCount += DEXSegment.BuildLSSegment(rawdocument);

                //Line Details
                int lineIndex = 1;
                // lineIndex numbers only lines that are not discount-only, starting at 1. A
                // discount-only line writes just its G72 segments, which follow the preceding G83
                // and its segments.
                foreach (var li in d.Lines)
                {
                    if (!li.IsDiscountOnlyLine)
                    {
                        // The entry is added before lineIndex is incremented, so Sequence matches
                        // the G83 written next. Lines [item, discount-only, item] get sequences 1
                        // and 2.
                        map.Add(new DEXSequenceMap { OrderNumber = d.OrderNumber, NonAutoLineIndex = li.OrderLineIndex, Sequence = lineIndex, DexOrderNumber = d.OrderNumberString });

                        segmentCount += DEXSegment.BuildG83Segment(rawdocument, DEXCommInfo.RetailerIs4010, lineIndex++, li);
                        segmentCount += DEXSegment.BuildG22Segment(rawdocument, li.RetailPrice);
                        segmentCount += BuildLineDiscountAndChargeSegments(rawdocument, li);
                    }
                    else
                    {
                        segmentCount += BuildLineDiscountAndChargeSegments(rawdocument, li);
                    }
                }

                //Summary

                segmentCount += DEXSegment.BuildLESegment(rawdocument);
                // Order-level charges come after LE, outside the line loop.
                segmentCount += BuildOrderDiscountAndChargeSegments(rawdocument, d);
                segmentCount += DEXSegment.BuildG84Segment(rawdocument, d);
                segmentCount += DEXSegment.BuildG86Segment(rawdocument, SigKey);
                // G85 is the last counted segment; SE's own return value is not added, so the
                // count passed to it covers ST through G85.
                segmentCount += DEXSegment.BuildG85Segment(rawdocument, transactionStartLength);

                // The post-increment gives the next document the next control number.
                DEXSegment.BuildSESegment(rawdocument, segmentCount, headerControlNumber++);
            }

            // The DXE segment gets the number of transactions written, which here is every
            // document.
            DEXSegment.BuildDXESegment(rawdocument, DeliveryDocuments.Length, TransmissionControlNumber);

            var dexDoc = new DEXDocument
            {
                RawDocument = rawdocument.ToString(),
                DEXSequenceMap = map.ToArray()
            };

            return dexDoc;
        }

        /// <summary>
        /// Writes the same segments in the same order as SerializeToDEXStream, but keeps no
        /// sequence map and returns only the text.
        /// </summary>
        public static string SendToString(string DEXCommID, IDEXCommInfo DEXCommInfo, DEXDeliveryDocument[] DeliveryDocuments, int TransmissionControlNumber, int SigKey)
        {
            // One date is used for every G82 in this transmission.
            var n = DateTime.Today;

            StringBuilder rawdocument = new StringBuilder();

            DEXSegment.BuildDXSSegment(rawdocument, DEXCommID, DEXCommInfo, TransmissionControlNumber);

            int headerControlNumber = 100;

            foreach (var d in DeliveryDocuments)
            {
                int segmentCount = 0;
                // The start position of this transaction in the buffer, passed to the G85 builder.
                int transactionStartLength = rawdocument.Length;

                segmentCount += DEXSegment.BuildSTSegment(rawdocument, headerControlNumber, false);
                segmentCount += DEXSegment.BuildG82Segment(rawdocument, DEXCommInfo, n, d.OrderNumberString, d.PONumber, d.DistributorLocationNumber, d.IsReturnInvoice, d.DistributorDUNSNumber);
                segmentCount += DEXSegment.BuildLSSegment(rawdocument);

                //Line Details
                int lineIndex = 1;
                // As in SerializeToDEXStream, only lines that are not discount-only take a
                // sequence number.
                foreach (var li in d.Lines)
                {
                    if (!li.IsDiscountOnlyLine)
                    {
                        segmentCount += DEXSegment.BuildG83Segment(rawdocument, DEXCommInfo.RetailerIs4010, lineIndex++, li);
                        segmentCount += DEXSegment.BuildG22Segment(rawdocument, li.RetailPrice);
                        segmentCount += BuildLineDiscountAndChargeSegments(rawdocument, li);
                    }
                    else
                    {
                        segmentCount += BuildLineDiscountAndChargeSegments(rawdocument, li);
                    }
                }

                //Summary
                segmentCount += DEXSegment.BuildLESegment(rawdocument);
                segmentCount += BuildOrderDiscountAndChargeSegments(rawdocument, d);
                segmentCount += DEXSegment.BuildG84Segment(rawdocument, d);
                segmentCount += DEXSegment.BuildG86Segment(rawdocument, SigKey);
                segmentCount += DEXSegment.BuildG85Segment(rawdocument, transactionStartLength);

                // The SE segment receives the count of segments from ST through G85, then the
                // control number moves on.
                DEXSegment.BuildSESegment(rawdocument, segmentCount, headerControlNumber++);
            }

            // Every document produced one transaction, so the document count is the transaction
            // count.
            DEXSegment.BuildDXESegment(rawdocument, DeliveryDocuments.Length, TransmissionControlNumber);

            return rawdocument.ToString();
        }

        /// <summary>
        /// Writes one acknowledgement transaction for each document whose order number string has
        /// an integrity check value. When any non-"not responded" change was refused, it adds LS,
        /// one G89 per refused line, optional G72 restatements and LE.
        /// </summary>
        public static string BuildResponseString(string DEXCommID, IDEXCommInfo DEXCommInfo, DEXDeliveryDocument[] DeliveryDocuments, IEnumerable<DEXOrderChange> RefusedChanges, int TransmissionControlNumber, bool SendTotalsInFinalAck, int SigKey, int adjustmentNumber, Dictionary<string, string> integrityCheckValuesByOrder)
        {
            StringBuilder rawdocument = new StringBuilder();

            DEXSegment.BuildDXSSegment(rawdocument, DEXCommID, DEXCommInfo, TransmissionControlNumber);

            // The control number and transaction count rise only for documents that are written,
            // so skipped documents leave no gaps.
            int headerControlNumber = 100;
            int transactionCount = 0;

            foreach (var d in DeliveryDocuments)
            {
                int segmentCount = 0;
                string orderNumber = d.OrderNumberString;
                string integrityCheckValue = "";
                // Documents with no integrity check value are skipped entirely: no ST, no count,
                // no control number.
                if (!integrityCheckValuesByOrder.TryGetValue(orderNumber, out integrityCheckValue))
                {
                    continue;
                }

                transactionCount++;
                int transactionStartLength = rawdocument.Length;
                // The true flag selects the acknowledgement form of ST, paired with G87 in place
                // of G82.
                segmentCount += DEXSegment.BuildSTSegment(rawdocument, headerControlNumber, true);
                segmentCount += DEXSegment.BuildG87Segment(rawdocument, orderNumber, d.PONumber, integrityCheckValue, adjustmentNumber, d.IsReturnInvoice, false);

                // Tested across all RefusedChanges, not just this order. Any such refusal anywhere
                // adds LS and LE to every transaction, even one whose own group loop writes
                // nothing.
                var refused = RefusedChanges.Where(x => x.AdjustmentType != DEXOrderChange.DEXAdjustmentType.OrderNotRespondedTo).Count() > 0;

                if (refused)
                {
                    segmentCount += DEXSegment.BuildLSSegment(rawdocument);

                    // Grouping by order number and DEX sequence number gives one G89 per refused
                    // line, whatever number of change records it has.
                    var refusedGrouped = RefusedChanges
                        .Where(x => x.AdjustmentType != DEXOrderChange.DEXAdjustmentType.OrderNotRespondedTo)
                        .GroupBy(x => new { x.OrderNumber, x.DexSeqNum });

                    foreach (var g in refusedGrouped.Where(x => x.Key.OrderNumber == orderNumber))
                    {
                        // A group led by a new item is refused outright, with zero quantity and
                        // price.
                        if (g.First().AdjustmentType == DEXOrderChange.DEXAdjustmentType.NewItem)
                        {
                            //NEW ITEMS WHERE THE PACK NAME CAN'T BE TRANLATED WILL BE REFUSED DUE TO AN INVALID PACK
                            //THIS IS HOW WE GENERATE THOSE REFUSED RESPONSES
                            segmentCount += DEXSegment.BuildG89Segment(rawdocument, g.Key.DexSeqNum, 0, 0);
                        }
                        else
                        {
                            var priceChange = g.FirstOrDefault(x => x.AdjustmentType == DEXOrderChange.DEXAdjustmentType.PriceChange);
                            // A NewItem record later in the group is also treated as the quantity
                            // change.
                            var qtyChange = g.FirstOrDefault(x => x.AdjustmentType == DEXOrderChange.DEXAdjustmentType.QtyChange || x.AdjustmentType == DEXOrderChange.DEXAdjustmentType.NewItem);

                            // A quantity cut to zero by case rounding is refused as a whole, with
                            // zero values, just like a new item.
                            if (qtyChange != null && qtyChange.HasCaseAmountRoundDown && qtyChange.NewQty == 0)
                            {
                                //if adjusting the quantity, and we set it to 0 due to being below the minimum amount, AND the qty change is a result from our case amount rounding
                                //its ok to just refuse the item because we are refusing the item and setting it to 0
                                segmentCount += DEXSegment.BuildG89Segment(rawdocument, g.Key.DexSeqNum, 0, 0);
                            }
                            else
                            {
                                //PACK VALUE FOR PRICE COMPUTATION, PACK VALUE FOR UNIT DISCOUNTS, QTY, and CASE PACK SERVE are DEPENDENT ON THIS
                                var line = d.Lines[g.First().OrderlineIndex];

                                //WE ONLY GET THIS FROM THE FIRST VALUE OF PACK NAME COMING IN THROUGH THE DEXORDERCHANGE (EA OR CS)
                                var packValue = g.First().DEXPackName == "EA" && DEXCommInfo.ConvertCasesToPacksForEADex && DEXCommInfo.GetIsPrimaryPack(line.ItemNid) ? DEXCommInfo.GetPacksPerCase(line.ItemNid) : 1;
                                // The rounding precision follows the MoneyX decimals setting: 2
                                // places or 4.
                                var decimalsConstant = sollevik.MoneyX.Decimals == sollevik.MoneyX.eDecimals.two ? 2 : 4;

                                // Without a price or quantity change record, the line's current
                                // price and shipped quantity are restated.
                                var oldPrice = line.UnitPrice;

                                var qtyChanged = line.QtyShipped;

                                if (priceChange != null)
                                {
                                    // Converts a case price to a per-pack price when EA conversion
                                    // applies. E.g. an old price of 24.00 with 24 packs per case
                                    // gives 1.00; with packValue 1 it is only rounded.
                                    oldPrice = Numbers.Round(priceChange.OldPrice / packValue, decimalsConstant);
                                }

                                // Normally the old quantity is restated; after a case
                                // rounding-down the new, rounded quantity is used instead.
                                if (qtyChange != null && !qtyChange.HasCaseAmountRoundDown)
                                {
                                    qtyChanged = qtyChange.OldQty;
                                }
                                else if (qtyChange != null)
                                {
                                    qtyChanged = qtyChange.NewQty;
                                }

                                // Scales to packs, e.g. 2 cases × 24 = 48.
                                qtyChanged *= packValue;

                                segmentCount += DEXSegment.BuildG89Segment(rawdocument, g.Key.DexSeqNum, qtyChanged, oldPrice);

                                // Only when the group has a relevant change outside price,
                                // quantity and new item does a G72 reset follow, restating the
                                // five charges in a fixed order.
                                if (g.Any(x => x.HasRelevantChange && x.AdjustmentType != DEXOrderChange.DEXAdjustmentType.PriceChange && x.AdjustmentType != DEXOrderChange.DEXAdjustmentType.QtyChange && x.AdjustmentType != DEXOrderChange.DEXAdjustmentType.NewItem))
                                {
                                    segmentCount += DEXSegment.BuildG72ResetSegment(rawdocument);

                                    var crv = g.FirstOrDefault(x => x.AdjustmentType == DEXOrderChange.DEXAdjustmentType.DepositChange && x.HasNewCRV);
                                    var del = g.FirstOrDefault(x => x.AdjustmentType == DEXOrderChange.DEXAdjustmentType.DeliveryChargeChange);
                                    var dpp = g.FirstOrDefault(x => x.AdjustmentType == DEXOrderChange.DEXAdjustmentType.DepositChange && x.HasNewDeposit);
                                    var dct = g.FirstOrDefault(x => x.AdjustmentType == DEXOrderChange.DEXAdjustmentType.DiscountChange);
                                    var frh = g.FirstOrDefault(x => x.AdjustmentType == DEXOrderChange.DEXAdjustmentType.FreightChargeChange);

                                    if (crv != null)
                                    {
                                        // Each restated charge takes the old value from its change
                                        // record when one exists, and otherwise the line's current
                                        // value. The value is divided by packValue and rounded,
                                        // and the quantity is capped at qtyChanged.
                                        segmentCount += DEXSegment.BuildG72Segment(rawdocument, "525", Numbers.Round(crv.OldCRV / packValue, decimalsConstant), Math.Min(qtyChanged, crv.OldQty * packValue), crv.DEXPackName);
                                    }
                                    else
                                    {
                                        segmentCount += DEXSegment.BuildG72Segment(rawdocument, "525", Numbers.Round(line.UnitCRV / packValue, decimalsConstant), Math.Min(qtyChanged, line.QtyShipped * packValue), line.DEXPackName);
                                    }

                                    if (del != null)
                                    {
                                        segmentCount += DEXSegment.BuildG72Segment(rawdocument, "516", Numbers.Round(del.OldDelivery / packValue, decimalsConstant), Math.Min(qtyChanged, del.OldQty * packValue), del.DEXPackName);
                                    }
                                    else
                                    {
                                        segmentCount += DEXSegment.BuildG72Segment(rawdocument, "516", Numbers.Round(line.UnitDeliveryCharge / packValue, decimalsConstant), Math.Min(qtyChanged, line.QtyShipped * packValue), line.DEXPackName);
                                    }

                                    if (dpp != null)
                                    {
                                        segmentCount += DEXSegment.BuildG72Segment(rawdocument, "525", Numbers.Round(dpp.OldDeposit / packValue, decimalsConstant), Math.Min(qtyChanged, dpp.OldQty * packValue), dpp.DEXPackName);
                                    }
                                    else
                                    {
                                        segmentCount += DEXSegment.BuildG72Segment(rawdocument, "525", Numbers.Round(line.UnitDeposit / packValue, decimalsConstant), Math.Min(qtyChanged, line.QtyShipped * packValue), line.DEXPackName);
                                    }

                                    // Code "1" is used when the old discount equals the old price,
                                    // meaning the item was free; otherwise code "97". The discount
                                    // is sign-flipped before it is written.
                                    if (dct != null && dct.OldDiscount == oldPrice)
                                    {
                                        segmentCount += DEXSegment.BuildG72Segment(rawdocument, "1", Numbers.Round(-dct.OldDiscount / packValue, decimalsConstant), Math.Min(qtyChanged, dct.OldQty * packValue), dct.DEXPackName);
                                    }
                                    else if (dct != null)
                                    {
                                        segmentCount += DEXSegment.BuildG72Segment(rawdocument, "97", Numbers.Round(-dct.OldDiscount / packValue, decimalsConstant), Math.Min(qtyChanged, dct.OldQty * packValue), dct.DEXPackName);
                                    }
                                    else if (line.UnitPrice == line.UnitDiscount)
                                    {
                                        // Without a discount change record, the same
                                        // free-versus-partial test is made against the line's
                                        // current price and discount, with quantity capped by
                                        // QtyWithUnitDiscountOrFee.
                                        segmentCount += DEXSegment.BuildG72Segment(rawdocument, "1", Numbers.Round(-line.UnitDiscount / packValue, decimalsConstant), Math.Min(qtyChanged, line.QtyWithUnitDiscountOrFee * packValue), line.DEXPackName);
                                    }
                                    else
                                    {
                                        segmentCount += DEXSegment.BuildG72Segment(rawdocument, "97", Numbers.Round(line.UnitDiscount / packValue, decimalsConstant), Math.Min(qtyChanged, line.QtyWithUnitDiscountOrFee * packValue), line.DEXPackName);
                                    }

                                    if (frh != null)
                                    {
                                        segmentCount += DEXSegment.BuildG72Segment(rawdocument, "504", Numbers.Round(frh.OldFreight / packValue, decimalsConstant), Math.Min(qtyChanged, frh.OldQty * packValue), frh.DEXPackName);
                                    }
                                    else
                                    {
                                        segmentCount += DEXSegment.BuildG72Segment(rawdocument, "504", Numbers.Round(line.UnitFreight / packValue, decimalsConstant), Math.Min(qtyChanged, line.QtyShipped * packValue), line.DEXPackName);
                                    }
                                }
                            }
                        }
                    }

                    segmentCount += DEXSegment.BuildLESegment(rawdocument);
                }

                // G84 totals are written when any change was refused or when the caller asks for
                // totals in the final acknowledgement.
                if (RefusedChanges.Any() || SendTotalsInFinalAck)
                {
                    segmentCount += DEXSegment.BuildG84Segment(rawdocument, d);
                }

                segmentCount += DEXSegment.BuildG86Segment(rawdocument, SigKey);
                segmentCount += DEXSegment.BuildG85Segment(rawdocument, transactionStartLength);

                DEXSegment.BuildSESegment(rawdocument, segmentCount, headerControlNumber++);
            }

            // The count is of transactions actually written, not of documents passed in.
            DEXSegment.BuildDXESegment(rawdocument, transactionCount, TransmissionControlNumber);


            return rawdocument.ToString();
        }

        /// <summary>
        /// Returns the sum of what each G72 builder reports, so the caller's segment count stays
        /// correct. Fee and unit discount segments are written only when they are nonzero. The
        /// discount uses code "1" when it equals the full unit price (e.g. price 2.00, discount
        /// 2.00) and "97" otherwise.
        /// </summary>
        private static int BuildLineDiscountAndChargeSegments(StringBuilder buffer, DEXDeliveryDocument.Line line)
        {
            int l = 0;

            if (line.UnitFee != 0M)
            {
                // Fee and discount segments use the discount quantity, which can be smaller than
                // QtyShipped.
                l += DEXSegment.BuildG72Segment(buffer, "526", line.UnitFee, line.QtyWithUnitDiscountOrFee, line.DEXPackName);
            }

            if (line.UnitDiscount != 0M)
            {
                if (line.UnitDiscount == line.UnitPrice)
                {
                    l += DEXSegment.BuildG72Segment(buffer, "1", line.UnitDiscount, line.QtyWithUnitDiscountOrFee, line.DEXPackName);
                }
                else
                {
                    l += DEXSegment.BuildG72Segment(buffer, "97", line.UnitDiscount, line.QtyWithUnitDiscountOrFee, line.DEXPackName);
                }
            }

            // These charges are requested for every line at the full shipped quantity; whether a
            // zero amount adds a segment is decided by the builder's return value.
            l += DEXSegment.BuildG72Segment(buffer, "97", line.CokeDiscounts, line.QtyShipped, line.DEXPackName);
            l += DEXSegment.BuildG72Segment(buffer, "525", line.UnitDeposit, line.QtyShipped, line.DEXPackName);
            l += DEXSegment.BuildG72Segment(buffer, "525", line.UnitCRV, line.QtyShipped, line.DEXPackName);
            l += DEXSegment.BuildG72Segment(buffer, "516", line.UnitDeliveryCharge, line.QtyShipped, line.DEXPackName);
            l += DEXSegment.BuildG72Segment(buffer, "504", line.UnitFreight, line.QtyShipped, line.DEXPackName);
            l += DEXSegment.BuildG72Segment(buffer, "526", line.UnitTax, line.QtyShipped, line.DEXPackName);

            // Each AddOn entry becomes its own G72, coded "1" when its discount equals the line's
            // unit price and "97" otherwise, for the AddOn's own quantity.
            foreach (var ao in line.AddOn)
            {
                if (ao.UnitDisc == line.UnitPrice)
                {
                    l += DEXSegment.BuildG72Segment(buffer, "1", ao.UnitDisc, ao.Qty, line.DEXPackName);
                }
                else
                {
                    l += DEXSegment.BuildG72Segment(buffer, "97", ao.UnitDisc, ao.Qty, line.DEXPackName);
                }
            }

            return l;
        }

        /// <summary>
        /// Writes the order-level discount, delivery, freight and sales tax through
        /// BuildOrderG72Segment, each with its own code, and returns the total number of segments
        /// written.
        /// </summary>
        private static int BuildOrderDiscountAndChargeSegments(StringBuilder buffer, DEXDeliveryDocument doc)
        {
            int l = 0;
            l += DEXSegment.BuildOrderG72Segment(buffer, "97", doc.OffInvoiceDiscount);
            l += DEXSegment.BuildOrderG72Segment(buffer, "516", doc.DeliveryCharge);
            l += DEXSegment.BuildOrderG72Segment(buffer, "504", doc.FreightCharge);
            l += DEXSegment.BuildOrderG72Segment(buffer, "501", doc.SalesTax);
            return l;
        }
    }
}
