/*
 * Turns the text of a DEX 895 response into DEXResponse objects and then compares those responses
 * with the orders that were sent, producing a stream of DEXOrderChange records. ParseResponse
 * reads the text one segment at a time and keeps state between segments: ST opens a response, the
 * segments after it fill that response in, and SE hands it back. GetOrderChanges makes three
 * passes in a fixed order. The first reports sent orders that got no reply, the second reports
 * replies that match no sequence map, and the third turns each line-level change of a mapped reply
 * into quantity, price and allowance/charge changes. The third pass rescales and rewrites the
 * parsed DEXChange objects in place when it converts cases to packs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using sollevik;
using sollevik.PricingLogic;

namespace DEXLib
{
    public static class DEXResponseParser
    {
        /// <summary>
        /// Works as a lazy iterator, so no text is parsed until the result is enumerated. A
        /// DEXException or parse exception surfaces at the point of enumeration, and any responses
        /// yielded before it have already been handed out. Content after the last SE is never
        /// yielded.
        /// </summary>
        public static IEnumerable<DEXResponse> ParseResponse(String response)
        {
            // Splits on '\n' and trims, which also strips a trailing '\r'. A line is kept only if
            // something is left after all word characters are removed, so "ST*895*0001" stays,
            // while a blank line or a line made only of letters, digits and underscores is
            // dropped.
            string[] aResponseLines = response.Split('\n').Select(n => n.Trim()).Where(x => !String.IsNullOrEmpty(Regex.Replace(x, "\\w", ""))).ToArray();

            // Holds the response currently being filled. It is replaced at each ST and yielded at
            // SE.
            DEXResponse r = null;
            Boolean bIsAdjustmentLine = false; // a line-level adjustment
            DEXResponse.DEXChange line = null; // the DEXChange we last created -- used adding adjustment lines in the G72 segment to the right object

            foreach (string aResponseLine in aResponseLines)
            {
                // Element 0 is the segment id and is matched without regard to case. The rest are
                // positional elements separated by '*'.
                string[] astrLine = aResponseLine.Split('*');
                switch (astrLine[0].ToUpper())
                {
                    case "ST":
                        // Only transaction set 895 is accepted. Any other value throws and ends
                        // the enumeration.
                        if (astrLine[1] != "895")
                            throw new DEXException(String.Format("Received an unexpected type of transmission. Expected 895, got {0}", astrLine[1]));
                        r = new DEXResponse();
                        break;

                    case "G87":
                        // Reads G87 by position: element 1 "R" marks the response as from the
                        // retailer, element 2 "C" marks a return invoice, element 3 is the order
                        // number and element 5 the adjustment number. Element 4 is not read.
                        // Int32.Parse throws on a non-numeric element 5, and element 6 is
                        // optional.
                        r.IsFromRetailer = (astrLine[1] == "R");
                        r.IsReturnInvoice = (astrLine[2] == "C");
                        r.OrderNumber = astrLine[3];
                        r.AdjustmentNumber = Int32.Parse(astrLine[5]);
                        if (astrLine.Length >= 7)
                            r.RetailerOrderNumber = astrLine[6];
                        break;

                    // G88, G23, G22, LS, G72 and G84 all mark the response as not a plain
                    // acknowledgement. A response with none of them keeps whatever
                    // IsAcknowledgement the DEXResponse constructor gives it.
                    case "G88":
                        r.IsAcknowledgement = false;
                        break;

                    case "G23":
                        r.IsAcknowledgement = false;
                        break;

                    case "G22":
                        r.IsAcknowledgement = false;
                        break;

                    case "LS":
                        r.IsAcknowledgement = false;
                        // From LS until LE, every G72 belongs to the most recent G89 and not to
                        // the invoice.
                        bIsAdjustmentLine = true;
                        break;

                    case "G89":
                        // The change is added to the list before its fields are filled in. Because
                        // the list holds the same object, the assignments below still show up in
                        // it.
                        line = new DEXResponse.DEXChange();
                        r.LineLevelChanges.Add(line);
                        line.SequenceNumber = int.Parse(astrLine[1]);
                        if (astrLine.Length > 2 && !String.IsNullOrEmpty(astrLine[2]))
                        {
                            line.ChangeQtyTo = Int32.Parse(astrLine[2]);
                        }
                        // On a return invoice the quantity is negated, so "5" becomes -5. A
                        // missing quantity stays null.
                        if (r.IsReturnInvoice && line.ChangeQtyTo != null)
                        {
                            line.ChangeQtyTo = line.ChangeQtyTo * -1;
                        }
                        // Fields at positions 3, 4, 7 and 8 are read only when the segment is long
                        // enough, and positions 5 and 6 are skipped. The price is parsed only when
                        // element 8 is not blank.
                        if (astrLine.Length > 3)
                            line.DEXPackName = astrLine[3];
                        if (astrLine.Length > 4)
                            line.RetailUPC = astrLine[4];
                        if (astrLine.Length > 7)
                            line.CaseUPC = astrLine[7];
                        if (astrLine.Length > 8 && !String.IsNullOrEmpty(astrLine[8].Trim()))
                            line.ChangePriceTo = decimal.Parse(astrLine[8]);
                        break;

                    // G72 elements used here are 1 (allowance/charge code), 2 (handling code), 5
                    // (rate) and 6 (quantity). A blank rate becomes null, and a present rate is
                    // stored as its absolute value, so "-0.25" becomes 0.25.
                    case "G72": // allowance or charge
                        r.IsAcknowledgement = false;
                        DEXResponse.DEXChange.DEXAdjustmentChange change;

                        // The code and handling pair 96/12 becomes a "REMOVE" entry with no rate
                        // and no quantity. SetOrderChangeAdjustmentTypeAndNewValue later turns it
                        // into an AdjustmentReset.
                        if (astrLine[1] == "96" && astrLine[2] == "12") // deleted by retailer
                            change = new DEXResponse.DEXChange.DEXAdjustmentChange() { AdjustmentType = "REMOVE" };
                        else
                            change = new DEXResponse.DEXChange.DEXAdjustmentChange()
                            {
                                AdjustmentType = astrLine[1],
                                ChangeAdjustmentTo = string.IsNullOrEmpty(astrLine[5].Trim()) ? default(decimal?) : (Math.Abs(decimal.Parse(astrLine[5]))),
                                ChangeQtyTo = astrLine.Length > 6 && !String.IsNullOrEmpty(astrLine[6].Trim()) ? Int32.Parse(astrLine[6]) : (Int32?)null
                            };

                        // Codes 97, 1 and 499 are flagged as discounts. Only 97 and 499 have a
                        // case in SetOrderChangeAdjustmentTypeAndNewValue, so code 1 ends up as
                        // UnknownAllowanceOrChargeType there.
                        if ((astrLine[1] == "97") || (astrLine[1] == "1") || (astrLine[1] == "499"))
                            change.IsDiscount = true;

                        // Inside an LS/LE loop the entry goes to the last G89's change, and a loop
                        // with no G89 yet throws. Outside a loop the entry goes to an
                        // invoice-level change that is created on first use.
                        if (bIsAdjustmentLine)
                        {
                            if (line == null)
                                throw new DEXException("Got a line level G72 segment without a G89 segment");
                            line.AdjustmentChanges.Add(change);
                        }
                        else
                        {
                            if (r.InvoiceLevelChange == null)
                                r.InvoiceLevelChange = new DEXResponse.DEXChange();
                            r.InvoiceLevelChange.AdjustmentChanges.Add(change);
                        }

                        break;

                    case "LE":
                        // Clearing line means a later LS loop must have its own G89 before any
                        // G72.
                        bIsAdjustmentLine = false;
                        line = null;
                        break;

                    case "G84":
                        r.IsAcknowledgement = false;
                        break;

                    case "G85":
                        // The trimmed integrity value is copied onto each DEXOrderChange built
                        // from this response.
                        r.IntegrityCheckValue = astrLine[1].Trim();
                        break;

                    case "SE":
                        // The flags are not reset here. The next ST replaces r, but
                        // bIsAdjustmentLine and line carry over until an LE.
                        yield return r;
                        break;
                }
            }
        }

        /// <summary>
        /// Adapter overload: it reads the settings and the per-item pack lookups from dexCommInfo
        /// and sends trace text to DexLog. All the work is done by the overload below.
        /// </summary>
        public static IEnumerable<DEXOrderChange> GetOrderChanges(DEXResponse[] Responses, Order[] Orders, DEXSequenceMap[] Map, sollevik.HashSet<int> SentOrderNumbers, DexLog DexLog, IDEXCommInfo dexCommInfo, IDatabaseCache databaseCache)
        {
            return GetOrderChanges(Responses, Orders, Map, SentOrderNumbers, dexCommInfo.ConvertCasesToPacksForEADex,
                dexCommInfo.RefuseDEXPriceChanges, dexCommInfo.RollAdditionalFeesIntoPrice, msg => { DexLog.traceNote(msg); },
                dexCommInfo.GetDexPackNameOrNull,
                itemNid => dexCommInfo.GetIsPrimaryPack(itemNid),
                itemNid => dexCommInfo.GetPacksPerCase(itemNid));
        }

        /// <summary>
        /// Also a lazy iterator. It yields in three phases in this order: orders without a reply,
        /// replies without a sequence map, then changes for mapped replies. Callers see the items
        /// in that order.
        /// </summary>
        public static IEnumerable<DEXOrderChange> GetOrderChanges(DEXResponse[] Responses, Order[] Orders, DEXSequenceMap[] Map, sollevik.HashSet<int> SentOrderNumbers, 
            bool convertCasesToPacksForEADex, bool refuseDEXPriceChanges, bool rollupFeesIntoPrices, Action<String> logTrace,
            Func<int, string> getDexPackName, Func<int, bool> getIsPrimaryPack, Func<int, int> getPacksPerCase)
        {
            foreach (Order o in Orders)
            {
                // Any map entry for the order is enough here, because only its DexOrderNumber is
                // used below.
                DEXSequenceMap map = Map.FirstOrDefault(x => x.OrderNumber == o.OrderNumber);
                // If there is no map there hasn't been any previous exchange of this order with the dex server
                if (map == null)
                {
                    // An order with no map entry is reported only if it appears in
                    // SentOrderNumbers. An order that was never sent produces nothing.
                    if (SentOrderNumbers.Contains(o.OrderNumber))
                        yield return new DEXOrderChange() { AdjustmentType = DEXOrderChange.DEXAdjustmentType.OrderNotRespondedTo, SollevikOrderNumber = o.OrderNumber };
                    continue;
                }
                // Check whether there is a response for this sequence map                
                if (Responses.Any(x => x.OrderNumber == map.DexOrderNumber) || !SentOrderNumbers.Contains(o.OrderNumber))
                    continue;
                yield return new DEXOrderChange() { AdjustmentType = DEXOrderChange.DEXAdjustmentType.OrderNotRespondedTo, SollevikOrderNumber = o.OrderNumber };
            }

            foreach (DEXResponse r in Responses)
            {
                // Second pass: a response whose order number matches no map entry is unexpected.
                // It is reported as needing a response unless it is a plain acknowledgement.
                if (Map.Any(x => x.DexOrderNumber == r.OrderNumber))
                    continue;
                if (!r.IsAcknowledgement)
                    yield return new DEXOrderChange() { AdjustmentType = DEXOrderChange.DEXAdjustmentType.UnexpectedOrderNumberNeedingResponse, IntegrityCheckValue = r.IntegrityCheckValue, OrderNumber = r.OrderNumber };
                else
                    yield return new DEXOrderChange() { AdjustmentType = DEXOrderChange.DEXAdjustmentType.UnexpectedOrderNumberNeedsNoResponse, IntegrityCheckValue = r.IntegrityCheckValue, OrderNumber = r.OrderNumber };
            }


            foreach (DEXResponse r in Responses)
            {
                // Replies without a map were already reported by the loop above.
                if (!Map.Any(x => x.DexOrderNumber == r.OrderNumber))
                    continue;
                // Records whether this response yielded any change, so that the fallback None
                // entry at the end is produced only when nothing else was.
                Boolean bIsHandled = false; // Stores whether we generated something that was handled
                #region Handle changes at the individual line level

                foreach (DEXResponse.DEXChange LineItemDEXChange in r.LineLevelChanges)
                {
                    DEXOrderChange OrderChange = CreateBasicDEXOrderChange(r, LineItemDEXChange);

                    // Fills SollevikOrderNumber and the Old values from the mapped order line.
                    // When the sequence number has no map entry, it returns a blank OrderLine
                    // instead and marks the change as NewItem.
                    OrderLine OrderLine = GetNewOrMatchingOrderline(Orders, Map, logTrace, r, LineItemDEXChange, OrderChange);

                    // Falls back to the item's configured pack name when the G89 segment did not
                    // supply one.
                    OrderChange.DEXPackName = String.IsNullOrEmpty(OrderChange.DEXPackName) ? getDexPackName(OrderLine.ItemNid) : OrderChange.DEXPackName;

                    // When the response gives no quantity, the line's current QtyShipped is used,
                    // so no quantity change results.
                    Int32 converted = LineItemDEXChange.ChangeQtyTo ?? OrderLine.QtyShipped;

                    // Case conversion applies only to "EA" lines, with the configuration flag on,
                    // for the item's primary pack.
                    var isCaseRelevant = OrderChange.DEXPackName == "EA" && convertCasesToPacksForEADex &&
                                         getIsPrimaryPack(OrderLine.ItemNid);
                    var hasCaseAmountRoundDown = false;
                    if (isCaseRelevant)
                    {
                        var packsPerCase = getPacksPerCase(OrderLine.ItemNid);
                        if (LineItemDEXChange.ChangeQtyTo != null)
                        {
                            // The quantity is divided into cases and truncated toward zero. For
                            // example, 25 EA at 12 per case gives 2.083, so converted becomes 2
                            // and the round-down flag is set. 24 EA gives exactly 2 with no flag,
                            // and -25 on a return gives -2.
                            var division = (decimal)converted / packsPerCase;
                            converted = (int)division;
                            hasCaseAmountRoundDown = converted != division;
                        }
                        if (LineItemDEXChange.ChangePriceTo != null)
                        {
                            // The per-pack price becomes a per-case price, for example 1.50 × 12 =
                            // 18.00. This is written back into the parsed DEXChange, so a second
                            // pass over the same Responses would scale it again.
                            LineItemDEXChange.ChangePriceTo *= packsPerCase;
                        }

                        // Entries that have a rate are replaced by scaled copies: rate ×
                        // packsPerCase, and quantity divided by packsPerCase with integer division
                        // (25 / 12 → 2, null stays null). Entries without a rate, such as REMOVE,
                        // are kept unchanged. The list is then refilled in the same order.
                        var converedAdjustmentChanges = new List<DEXResponse.DEXChange.DEXAdjustmentChange>();
                        for (var i = 0; i < LineItemDEXChange.AdjustmentChanges.Count(); i++)
                        {
                            var adjustmentChange = LineItemDEXChange.AdjustmentChanges[i];
                            if (adjustmentChange.ChangeAdjustmentTo != null)
                            {
                                var originalAdjustmentChange = LineItemDEXChange.AdjustmentChanges[i];
                                var newAdjustmentChange = new DEXResponse.DEXChange.DEXAdjustmentChange
                                {
                                    AdjustmentType = originalAdjustmentChange.AdjustmentType,
                                    ChangeAdjustmentTo = originalAdjustmentChange.ChangeAdjustmentTo.Value * packsPerCase,
                                    ChangeQtyTo = originalAdjustmentChange.ChangeQtyTo / packsPerCase,
                                    IsDiscount = originalAdjustmentChange.IsDiscount
                                };
                                converedAdjustmentChanges.Add(newAdjustmentChange);

                            }
                            else
                            {
                                converedAdjustmentChanges.Add(LineItemDEXChange.AdjustmentChanges[i]);
                            }
                        }
                        LineItemDEXChange.AdjustmentChanges.Clear();
                        LineItemDEXChange.AdjustmentChanges.AddRange(converedAdjustmentChanges);
                    }

                    // Sets NewQty to the converted quantity, which also overwrites the NewQty that
                    // GetNewOrMatchingOrderline set for a new item.
                    InitializeDEXOrderChangeFields(OrderChange, OrderLine, converted);

                    /*** Adding new item ***/
                    if (OrderChange.AdjustmentType == DEXOrderChange.DEXAdjustmentType.NewItem)
                    {
                        bIsHandled = true;
                        yield return OrderChange;
                        continue;
                    }

                    /*** QTY change ***/
                    var changeIteration = 0;
                    if (OrderLine.QtyShipped != converted)
                    {
                        if (changeIteration > 0)
                        {
                            OrderChange = OrderChange.GetClone();
                        }
                        OrderChange.AdjustmentType = DEXOrderChange.DEXAdjustmentType.QtyChange;
                        if (isCaseRelevant)
                        {
                            OrderChange.NewQty = converted;
                            // Tells the caller that the converted case quantity was truncated.
                            OrderChange.HasCaseAmountRoundDown = hasCaseAmountRoundDown;
                        }

                        logTrace(String.Format("DEX Line item {0}: Old Qty={1} New Qty={2}\r\n", LineItemDEXChange.SequenceNumber, OrderChange.OldQty, OrderChange.NewQty));
                        changeIteration++;
                        bIsHandled = true;
                        yield return OrderChange;
                    }

                    /*** Base price adjustment ***/
                    if (LineItemDEXChange.ChangePriceTo != null)
                    {
                        // When the price is unchanged and there are no allowances or charges, the
                        // rest of this line is skipped. An unchanged price together with
                        // allowances falls through to the else branch below, and the allowances
                        // are still handled.
                        if (OrderChange.OldPrice == LineItemDEXChange.ChangePriceTo.Value
                            && (LineItemDEXChange.AdjustmentChanges == null ||
                                !LineItemDEXChange.AdjustmentChanges.Any()))
                        {
                            logTrace(String.Format("DEX Line item {0}: adjustment price equals old price. Skipping...\r\n",
                               LineItemDEXChange.SequenceNumber));
                            continue;
                        }
                        if (changeIteration > 0)
                        {
                            OrderChange = OrderChange.GetClone();
                            // The clone's NewQty is reset to OldQty so the price change does not
                            // carry the quantity change again, since that change was already
                            // yielded.
                            OrderChange.NewQty = OrderChange.OldQty;                            
                        }
                        if (OrderChange.OldPrice != LineItemDEXChange.ChangePriceTo.Value)
                        {
                            OrderChange.AdjustmentType = DEXOrderChange.DEXAdjustmentType.PriceChange;
                            OrderChange.NewPrice = LineItemDEXChange.ChangePriceTo.Value;

                            // calculate new price by rolling in additional fee to unit price 
                            // but only if explicitly requested
                            if (rollupFeesIntoPrices)
                            {
                                // Only negative UnitDisc values from associated discount-only
                                // lines are added. For example, a new price of 10.00 with discount
                                // lines of -0.50 and -0.25 gives 9.25.
                                var discountOnlyLines = OrderLine.Parent.GetAssociatedDiscountOnlyLines(OrderLine).Where(x => x.UnitDisc < 0);

                                OrderChange.NewPrice += discountOnlyLines.Sum(x => x.UnitDisc);
                            }

                            logTrace(String.Format("DEX Line item {0}: Old price={1:c} New Price={2:c}\r\n", LineItemDEXChange.SequenceNumber, OrderChange.OldPrice, OrderChange.NewPrice));
                            changeIteration++;
                            bIsHandled = true;
                            yield return OrderChange;
                        }
                        else
                        {
                            logTrace(String.Format("DEX Line item {0}: adjustment price equals old price. Skipping...\r\n",
                                LineItemDEXChange.SequenceNumber));
                        }
                    }

                    if (LineItemDEXChange.AdjustmentChanges != null && LineItemDEXChange.AdjustmentChanges.Count > 0)
                    {
                        foreach (DEXResponse.DEXChange.DEXAdjustmentChange AdjustmentLineItem in LineItemDEXChange.AdjustmentChanges)
                        {
                            // Each clone's NewPrice is reset to OldPrice so an allowance or charge
                            // change does not repeat a price change that was already yielded.
                            if (changeIteration > 0)
                            {
                                OrderChange = OrderChange.GetClone();
                                OrderChange.NewPrice = OrderChange.OldPrice;
                            }
                            SetOrderChangeAdjustmentTypeAndNewValue(AdjustmentLineItem, OrderChange);

                            // A refused pricing change is still yielded, with RejectChange and a
                            // reason set, so the caller can decline it.
                            if (refuseDEXPriceChanges && IsPricingChange(OrderChange.AdjustmentType))
                            {
                                OrderChange.RejectChange = true;
                                OrderChange.RejectReason = "Pricing change refused due to state configuration";
                            }

                            // A skipped entry does not increase changeIteration, so the next entry
                            // may reuse this same object.
                            if (!OrderChange.HasRelevantChange)
                            {
                                logTrace(String.Format("DEX Line item {0}: {1} adjustment equals old value. Skipping...\r\n", LineItemDEXChange.SequenceNumber, OrderChange.AdjustmentType));
                                continue;
                            }
                            OrderChange.IntegrityCheckValue = r.IntegrityCheckValue;

                            // Logging only. UnknownAllowanceOrChargeType and other types pass
                            // through without a trace message.
                            switch (OrderChange.AdjustmentType)
                            {
                                case DEXOrderChange.DEXAdjustmentType.AdjustmentReset:
                                    logTrace(String.Format("DEX Line item {0}: Adjustment reset", LineItemDEXChange.SequenceNumber));
                                    break;
                                case DEXOrderChange.DEXAdjustmentType.DeliveryChargeChange:
                                    logTrace(String.Format("DEX Line item {0}: Old delivery charge {1:c} New delivery charge {2:c}", LineItemDEXChange.SequenceNumber, OrderChange.OldDelivery, OrderChange.NewDelivery));
                                    break;
                                case DEXOrderChange.DEXAdjustmentType.DepositChange:
                                    logTrace(String.Format("DEX Line item {0}: Old deposit {1:c} New deposit {2:c}", LineItemDEXChange.SequenceNumber, OrderChange.OldDeposit, OrderChange.NewDeposit));
                                    break;
                                case DEXOrderChange.DEXAdjustmentType.DiscountChange:
                                    logTrace(String.Format("DEX Line item {0}: Old discount {1:c} New discount {2:c}", LineItemDEXChange.SequenceNumber, OrderChange.OldDiscount, OrderChange.NewDiscount));
                                    break;
                                case DEXOrderChange.DEXAdjustmentType.FreightChargeChange:
                                    logTrace(String.Format("DEX Line item {0}: Old freight charge {1:c} New freight charge {2:c}", LineItemDEXChange.SequenceNumber, OrderChange.OldFreight, OrderChange.NewFreight));
                                    break;
                            }
                            changeIteration++;
                            bIsHandled = true;
                            yield return OrderChange;
                        }
                    } // end foreach adjustment                    
                } // end for loop of individual line item adjustments

                // A non-acknowledgement response that produced no change still yields a None entry
                // carrying its order number and integrity value.
                if (!r.IsAcknowledgement && !bIsHandled)
                {
                    yield return new DEXOrderChange() { AdjustmentType = DEXOrderChange.DEXAdjustmentType.None, IntegrityCheckValue = r.IntegrityCheckValue, OrderNumber = r.OrderNumber };
                    continue;
                }
                #endregion
            } // end for
        }

        /// <summary>
        /// Returns true for the six price-related types, including AdjustmentReset. Quantity
        /// changes, new items and unknown types return false.
        /// </summary>
        private static Boolean IsPricingChange(DEXOrderChange.DEXAdjustmentType adjustmentType)
        {
            switch (adjustmentType) 
            {
                case DEXOrderChange.DEXAdjustmentType.PriceChange:
	            case DEXOrderChange.DEXAdjustmentType.DiscountChange:
	            case DEXOrderChange.DEXAdjustmentType.DepositChange:
	            case DEXOrderChange.DEXAdjustmentType.DeliveryChargeChange:
	            case DEXOrderChange.DEXAdjustmentType.FreightChargeChange:
	            case DEXOrderChange.DEXAdjustmentType.AdjustmentReset:                
                    return true;
                default:
		            return false;
            }
        }

        /// <summary>
        /// A null quantity becomes 0. Each New* value keeps what is already set when its Has* flag
        /// is true, and otherwise comes from the line's X-prefixed unit fields. The Old values set
        /// in GetNewOrMatchingOrderline come from the unprefixed fields instead.
        /// </summary>
        private static void InitializeDEXOrderChangeFields(DEXOrderChange DEXOrderChange, OrderLine OrderLine, Int32? NewQty)
        {
            DEXOrderChange.NewQty = NewQty ?? 0;
            DEXOrderChange.NewDeposit = (DEXOrderChange.HasNewDeposit ? DEXOrderChange.NewDeposit : OrderLine.UnitDeposit);
            DEXOrderChange.NewDiscount = (DEXOrderChange.HasNewDiscount ? DEXOrderChange.NewDiscount : OrderLine.UnitDisc);
            DEXOrderChange.NewCRV = (DEXOrderChange.HasNewCRV ? DEXOrderChange.NewCRV : OrderLine.XUnitCRV);
            DEXOrderChange.NewDelivery = (DEXOrderChange.HasNewDelivery ? DEXOrderChange.NewDelivery : OrderLine.XUnitDeliveryCharge);
            DEXOrderChange.NewFreight = (DEXOrderChange.HasNewFreight ? DEXOrderChange.NewFreight : OrderLine.XUnitFreight);
        }

        /// <summary>
        /// Starts every line change as None and copies the response's order number, integrity value
        /// and the segment's pack name. Later steps overwrite the type.
        /// </summary>
        private static DEXOrderChange CreateBasicDEXOrderChange(DEXResponse Response, DEXResponse.DEXChange DEXResponseChange)
        {
            return new DEXOrderChange() 
                { 
                    AdjustmentType = DEXOrderChange.DEXAdjustmentType.None,
                    OrderNumber = Response.OrderNumber,
                    IntegrityCheckValue = Response.IntegrityCheckValue,
                    DEXPackName = DEXResponseChange.DEXPackName
                };
        }


        /// <summary>
        /// Expects at least one map entry for the response's order number, because First throws
        /// otherwise. The third pass of GetOrderChanges ensures that. The line is found by
        /// DexOrderNumber plus sequence number, then indexed into that order's OrderLines by
        /// NonAutoLineIndex.
        /// </summary>
        private static OrderLine GetNewOrMatchingOrderline(Order[] Orders, DEXSequenceMap[] Map, Action<String> logTrace, DEXResponse Response, DEXResponse.DEXChange DEXResponseChange, DEXOrderChange DEXOrderChange)
        {
            OrderLine OrderLine;
            Int32 OrderNumber = Map.Where(x => x.DexOrderNumber == Response.OrderNumber).First().OrderNumber;
            DEXOrderChange.SollevikOrderNumber = OrderNumber;

            DEXSequenceMap Sequence = Map.Where(x => x.DexOrderNumber == Response.OrderNumber && x.Sequence == DEXResponseChange.SequenceNumber).FirstOrDefault();
            if (Sequence != null)
            {
                OrderLine = Orders.Where(x => x.OrderNumber == Sequence.OrderNumber).First().OrderLines[Sequence.NonAutoLineIndex];

                DEXOrderChange.SequenceMap = Sequence;
                DEXOrderChange.ItemNid = OrderLine.ItemNid;
                DEXOrderChange.OldQty = OrderLine.QtyShipped;
                DEXOrderChange.OldDeposit = OrderLine.UnitDeposit;
                DEXOrderChange.OldDiscount = OrderLine.UnitDisc;
                DEXOrderChange.OldCRV = OrderLine.UnitCRV;
                DEXOrderChange.OldDelivery = OrderLine.UnitDeliveryCharge;
                DEXOrderChange.OldFreight = OrderLine.UnitFreight;
                DEXOrderChange.OldPrice = OrderLine.UnitPrice;
                DEXOrderChange.DexSeqNum = DEXResponseChange.SequenceNumber;
            }
            else
            {
                // When no sequence matches, a blank OrderLine is built from the first order's
                // DatabaseCache, so Orders must not be empty here.
                OrderLine = new OrderLine(Orders.First().DatabaseCache);

                // this means the seqno was modified or missing, 
                // either way, need to ignore the sequence number..
                // this item must not exist on the no-response-needed list yet.
                DEXOrderChange.AdjustmentType = DEXOrderChange.DEXAdjustmentType.NewItem;
                DEXOrderChange.DexSeqNum = DEXResponseChange.SequenceNumber;
                DEXOrderChange.OldQty = 0;
                DEXOrderChange.OldPrice = 0;
                DEXOrderChange.NewQty = DEXResponseChange.ChangeQtyTo ?? 0;
                DEXOrderChange.NewPrice = DEXResponseChange.ChangePriceTo ?? 0;
                DEXOrderChange.RetailUPC = DEXResponseChange.RetailUPC;
                DEXOrderChange.CaseUPC = DEXResponseChange.CaseUPC;

                logTrace(String.Format("DEX New item UPC {0}: \r\n", DEXResponseChange.RetailUPC));
            }
            return OrderLine;
        }

        /// <summary>
        /// An entry with no rate is rejected unless it is REMOVE. Otherwise the code chooses the
        /// field to change, and the rates were made absolute during parsing, so a discount is
        /// stored as a positive amount. For example, "525" with rate 0.10 sets NewDeposit to 0.10
        /// as a DepositChange.
        /// </summary>
        private static void SetOrderChangeAdjustmentTypeAndNewValue(DEXResponse.DEXChange.DEXAdjustmentChange entry, DEXOrderChange orderChange)
        {
            if (entry.ChangeAdjustmentTo == null && entry.AdjustmentType != "REMOVE")
            {
                orderChange.AdjustmentType = DEXOrderChange.DEXAdjustmentType.UnknownAllowanceOrChargeType;
                orderChange.RejectChange = true;
                orderChange.RejectReason = "Unsupported allowance or charge - no per unit rate";
            }
            else
            {
                switch (entry.AdjustmentType)
                {
                    case "REMOVE":
                        orderChange.AdjustmentType = DEXOrderChange.DEXAdjustmentType.AdjustmentReset;
                        break;

                    case "97":
                    case "499":
                        orderChange.NewDiscount = (Decimal)entry.ChangeAdjustmentTo;
                        orderChange.AdjustmentType = DEXOrderChange.DEXAdjustmentType.DiscountChange;
                        break;

                    case "525":
                        orderChange.NewDeposit = (Decimal)entry.ChangeAdjustmentTo;
                        orderChange.AdjustmentType = DEXOrderChange.DEXAdjustmentType.DepositChange;
                        break;

                    case "516":
                        orderChange.NewDelivery = (Decimal)entry.ChangeAdjustmentTo;
                        orderChange.AdjustmentType = DEXOrderChange.DEXAdjustmentType.DeliveryChargeChange;
                        break;

                    case "504":
                        orderChange.NewFreight = (Decimal)entry.ChangeAdjustmentTo;
                        orderChange.AdjustmentType = DEXOrderChange.DEXAdjustmentType.FreightChargeChange;
                        break;

                    // Any other code, including a G72 code 1 that was flagged as a discount, is
                    // rejected with the code in the reason.
                    default:
                        orderChange.AdjustmentType = DEXOrderChange.DEXAdjustmentType.UnknownAllowanceOrChargeType;
                        orderChange.RejectChange = true;
                        orderChange.RejectReason = "Unsupported allowance or charge type: " + entry.AdjustmentType;
                        break;
                }
            }
        }
    }
}
