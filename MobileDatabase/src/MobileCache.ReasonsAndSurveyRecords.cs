/*
 * Answers mobile-device lookups by reading the downloaded data in mobileDownload and, for vend
 * ticket status, the uploads in the cache. Its jobs are: pairing order lines with vending pars,
 * ordering order lines by pallet position, filtering write-off reasons into delivery-adjustment,
 * return and write-off lists, choosing one alt-pack item per family, and mapping survey table
 * names to record keys and names. SaveOneStopDeliveryCheckin changes orders in a fixed order. It
 * first undoes earlier check-in state, then applies the cuts, then attaches verified pallets and
 * mis-picks to the first order, and last drops zero-quantity adjustments.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using sollevik;
using sollevik.PricingLogic;
using MobileDatabase.Download;
using CommonTypes;
using sollevik.VendLib;

namespace MobileDatabase
{
    public partial class MobileCache : IDatabaseCache
    {
        /// <summary>
        /// Returns one entry per order line, pairing it with a par text such as "12 units" taken
        /// from a VendEntryController built for the equipment. Which lines are returned depends on
        /// whether the order is empty, has exactly one line per item controller, or neither. The
        /// case flag comes from EquipmentModelNid, not from the equipment record read below.
        /// </summary>
        public IEnumerable<VendingParAndOrderLine> PopulateOrderFromVendPlanogram(Order order, int EquipmentNid, int EquipmentModelNid)
        {
            var Planogram = GetDownloadedVendPlanogramOrPlanogramFromVendSetupLines(EquipmentNid);
            if (Planogram != null)
            {
                // Planogram is read-only (at start of upload session), so make 
                // a writable copy and work on that (shares lists of lines,
                // but not the list itself since we'll have to add stuff to it)
                Planogram = new VendPlanogram
                {
                    PlanogramFromDate = Planogram.PlanogramFromDate,
                    PlanogramThruDate = Planogram.PlanogramThruDate,
                    VendInventory = Planogram.VendInventory
                };
            }

            var Equip = mobileDownload.EquipmentRecord(EquipmentNid);
            var EquipModel = mobileDownload.EquipmentModel(Equip.EquipModelNid);

            // The controller gets the machine's inventory without the vend ticket in the current
            // upload, plus the planogram copy (or null). Its ItemControllers supply the item and
            // old par for every branch below.
            var Controller = new VendEntryController(this,
                GetVendInventoryExcludingVendTicketInCurrentMobileUpload(EquipmentNid),
                Planogram, null);

            // Add the order lines to the order
            bool fillInCases = mobileDownload.EquipmentModel(EquipmentModelNid).VendFillsAreInCases;
            // This is a deferred query, so each enumeration runs again over
            // Controller.ItemControllers. A null OldPar becomes a par of 0.
            var VPInfo = from x in Controller.ItemControllers
                         select new { ItemNid = x.ItemNid, Par = x.OldPar ?? 0 };

            // With an empty order, one line is added per item controller, with both numeric
            // arguments 0. When fills are in cases, the line gets the item's AltPackFamilyNid
            // instead of the ItemNid. ToArray runs AddOrderLine right away rather than when the
            // caller enumerates.
            if (!order.OrderLines.Any())
            {
                // No order lines created when no order generated
                return VPInfo.Select(x => new VendingParAndOrderLine {
                    Line = order.AddOrderLine(fillInCases ? mobileDownload.ItemRecord(x.ItemNid).AltPackFamilyNid : x.ItemNid, 0, 0),
                    Par = String.Format("{0} units", x.Par) }).ToArray();
            }
            else if (order.OrderLines.Count == VPInfo.Count())
            {
                // Don't replace order lines 
                var Results = new List<VendingParAndOrderLine>();
                // Pairing here is by position: the i-th order line gets the i-th controller's par,
                // and ItemNid is never compared.
                VPInfo = VPInfo.ToArray();  // Make sure that order is fixed
                for (int i = 0; i < order.OrderLines.Count; i++)
                {
                    Results.Add(new VendingParAndOrderLine { Line = order.OrderLines[i],
                                                             Par = String.Format("{0} units", VPInfo.ElementAt(i).Par) });
                }
                return Results;
            }
            else
            {
                var Results = new List<VendingParAndOrderLine>();
                // When the counts differ, each line is matched on ItemNid to the first controller
                // with that item. For example, a line for item 42 with no controller for 42 gets
                // the par text "n/a".
                foreach (var line in order.OrderLines)
                {
                    var vpx = VPInfo.FirstOrDefault(x => x.ItemNid == line.ItemNid);
                    Results.Add(new VendingParAndOrderLine { Line = line,
                        Par = vpx != null ? String.Format("{0} units", vpx.Par) : "n/a" });
                }
                return Results;
            }

        }

        /// <summary>
        /// Looks among the active members of the item's alt-pack family that are fractions of the
        /// primary pack and returns the one with the highest AltPackCasecount. If no member
        /// qualifies, itemNid itself is returned.
        /// </summary>
        private int FindSmallestAltPack(int itemNid)
        {
            var afNid = mobileDownload.ItemRecord(itemNid).AltPackFamilyNid;
            var FamilyMembers = from x in mobileDownload.AllItemRecords
                                where x.AltPackFamilyNid == afNid
                                where x.ActiveFlag
                                where x.AltPackIsFractionOfPrimaryPack
                                orderby x.AltPackCasecount descending
                                select x;

            var itemRecord = FamilyMembers.FirstOrDefault();
            if (itemRecord == null) return itemNid;
            return itemRecord.ItemNid;
        }

        public static void SortOrderByPalletSequence(MobileDownload mobileDownload, Order order)
        {
            // Buy-X-get-Y lines are merged before sequencing, so this happens even when the early
            // return below leaves the order otherwise unsorted.
            order.PutBuyXGetYOnOneLine();
            var palletLines = mobileDownload.PalletLineInfoByOrderNumber[order.OrderNumber];
            // With no pallet data for this order number, Seq values and line order stay as they
            // are.
            if (palletLines == null || !palletLines.Any()) return;

            int seq = 0;
            // Keeps one pallet row per item, the one with the largest Qty. An item with 3 units on
            // pallet A and 10 on pallet B is placed by pallet B.
            var baseItemOrder = from x in palletLines
                                group x by x.ItemNid into g
                                select g.OrderByDescending(x => x.Qty).First();
            // Rows are ordered by trailer location, then pallet ID, both compared as Key99, and
            // then by CompletionSeq from high to low.
            var sortedPallets = from x in baseItemOrder
                                orderby new Key99(x.TrailerLocation) ascending,
                                    new Key99(x.PalletID) ascending,
                                    x.CompletionSeq descending
                                select x;

            // seq is captured by the lambda and incremented as Select runs. ToDictionary forces a
            // single pass, giving 0, 1, 2… in sorted order. Keys are unique because rows were
            // grouped by ItemNid.
            var seqByItem = sortedPallets.Select(x => new {
                x.ItemNid,
                Seq = seq++
            }).ToDictionary(x => x.ItemNid, x => x.Seq);

            int extraSeq = 0;
            foreach (var line in order.OrderLines)
            {
                int n = 0;
                // Lines whose item is on no pallet, and lines with negative QtyShipped, go after
                // every pallet item. They keep their existing relative order: two such lines get
                // 9999 and 10000.
                if (!seqByItem.TryGetValue(line.ItemNid, out n) || line.QtyShipped < 0)
                {
                    // Base things go first, in order of pallets.
                    // Anything not based on a pallet (may have come from jukebox)
                    // go at the end
                    n = 9999 + extraSeq++;
                }
                line.Seq = n;
            }

            ((IBindingList)order.OrderLines).ApplySort(TypeDescriptor.GetProperties(typeof(OrderLine))["Seq"], ListSortDirection.Ascending);
            // Runs after the sort so that it works on the new line order.
            order.ResetSequences();
        }

        /// <summary>
        /// Keeps only flagged delivery-adjustment reasons. It drops the two reasons the handheld
        /// record reserves for delivery adjustments and any reason not meant for mobile devices.
        /// The query is deferred, so HandheldRecord is read when the caller enumerates. With no
        /// download, the result is empty.
        /// </summary>
        public IEnumerable<ItemWriteoffReason> GetDeliveryAdjustmentReasons()
        {
            if (mobileDownload == null) return new ItemWriteoffReason[0];

            return mobileDownload.AllItemWriteoffReasons.Where(x =>
                x != null &&
                x.IsDeliveryAdjustmentReasonFlag &&
                x.RecNid != mobileDownload.HandheldRecord.OTLDeliveryAdjustmentNid &&
                x.RecNid != mobileDownload.HandheldRecord.SofteonDeliveryAdjustmentReasonNid &&
                !x.NotForUseOnMobileDevices);
        }

        public IEnumerable<ItemWriteoffReason> GetReturnReasons()
        {
            // Passes 0 for both the alt-pack family and the customer. How
            // IsValidReturnReasonForItemAndCustomer treats 0 is decided there.
            return GetReturnReasons(0, 0);
        }

        public IEnumerable<int> GetReturnReasonNidsForVendingPulls()
        {
            // Distinct drops repeats. For example, if the damaged reason is 7 and the out-of-date
            // reason is 0, the result is {0, 7}.
            return new List<int>
            {
                0,
                mobileDownload.HandheldRecord.VendReturnDamagedItemWriteoffNid,
                mobileDownload.HandheldRecord.VendReturnOutOfDateItemWriteoffNid
            }.Distinct();
        }

        /// <summary>
        /// IsReturnReasonFlag is not tested here. Whether a reason is valid for this item and
        /// customer is left to IsValidReturnReasonForItemAndCustomer, and the result is sorted by
        /// RecName.
        /// </summary>
        public IEnumerable<ItemWriteoffReason> GetReturnReasons(int altPackFamilyNid, int cusNid)
        {
            if (mobileDownload == null) return new ItemWriteoffReason[0];

            return mobileDownload.AllItemWriteoffReasons.Where(x =>
                x != null &&
                x.RecNid != mobileDownload.HandheldRecord.OTLDeliveryAdjustmentNid &&
                x.RecNid != mobileDownload.HandheldRecord.SofteonDeliveryAdjustmentReasonNid &&
                !x.NotForUseOnMobileDevices &&
                x.IsValidReturnReasonForItemAndCustomer(this, altPackFamilyNid, cusNid))
                .OrderBy(x => x.RecName);
        }

        /// <summary>
        /// Returns true only for a non-null return-flagged reason that is neither of the two
        /// reserved delivery-adjustment reasons and is allowed on mobile devices.
        /// </summary>
        private bool IsReturnReason(ItemWriteoffReason reason)
        {
            // Keep from showing the Delivery Adjustments
            if (reason == null) return false;
            if (!reason.IsReturnReasonFlag) return false;
            if (reason.RecNid == mobileDownload.HandheldRecord.OTLDeliveryAdjustmentNid) return false;
            if (reason.RecNid == mobileDownload.HandheldRecord.SofteonDeliveryAdjustmentReasonNid) return false;
            if (reason.NotForUseOnMobileDevices) return false;

            return true;
        }

        /// <summary>
        /// A reason flagged as a delivery adjustment or as a return never appears here. The same
        /// reserved reasons and mobile restriction are also excluded.
        /// </summary>
        public IEnumerable<ItemWriteoffReason> GetWriteoffReasons()
        {
            if (mobileDownload == null) return new ItemWriteoffReason[0];

            return mobileDownload.AllItemWriteoffReasons.Where(x =>
                x != null &&
                !x.IsDeliveryAdjustmentReasonFlag &&
                !x.IsReturnReasonFlag &&
                x.RecNid != mobileDownload.HandheldRecord.OTLDeliveryAdjustmentNid &&
                x.RecNid != mobileDownload.HandheldRecord.SofteonDeliveryAdjustmentReasonNid &&
                !x.NotForUseOnMobileDevices);
        }

        /// <summary>
        /// Picks one item per alt-pack family in the vend product set: the active, fractional
        /// member with the highest AltPackCasecount. On a tie the first record seen stays, because
        /// the comparison is strict. A product set nid of 0 gives an empty set.
        /// </summary>
        public RecNidSet GetVendingRecNidSet(int WhseNid)
        {
            int ProdSetNid = GetVendProductSetNid(WhseNid);

            if (ProdSetNid != 0)
            {
                ProductSet ps = mobileDownload.ProductSet(ProdSetNid);
                Dictionary<int, ItemRecord> d = new Dictionary<int, ItemRecord>();

                foreach (var item in mobileDownload.AllItemRecords)
                {
                    if (item.AltPackIsFractionOfPrimaryPack &&
                        item.ActiveFlag &&
                        ps.AltPackFamilyNidSet.Contains(item.AltPackFamilyNid))
                    {
                        if (!d.ContainsKey(item.AltPackFamilyNid))
                        {
                            d[item.AltPackFamilyNid] = item;
                        }
                        else if (item.AltPackCasecount > d[item.AltPackFamilyNid].AltPackCasecount)
                        {
                            d[item.AltPackFamilyNid] = item;
                        }
                    }
                }

                return new RecNidSet(from x in d.Values select x.ItemNid);
            }
            
            return new RecNidSet();
        }

        public int GetSmallestAltPackNid(int ItemNid, bool needsToBeSellable)
        {
            ItemRecord smallestRecord = null;

            // Same rule as GetVendingRecNidSet, but only over this item's alt-pack nids. When
            // needsToBeSellable is set, members that cannot be sold are also skipped. On equal
            // AltPackCasecount the earlier record is kept.
            foreach (int itemNid in GetAltPackNids(ItemNid))
            {
                var it = mobileDownload.ItemRecord(itemNid);

                if (it.AltPackIsFractionOfPrimaryPack)
                {
                    if (!needsToBeSellable || it.CanSell)
                    {
                        if (smallestRecord == null)
                        {
                            smallestRecord = it;
                        }
                        else if (it.AltPackCasecount > smallestRecord.AltPackCasecount)
                        {
                            smallestRecord = it;
                        }
                    }
                }
            }

            // if no AltPacks found, the set will be empty and will use ItemNid
            if (smallestRecord != null)
            {
                return smallestRecord.RecNid;
            }

            return ItemNid;
        }

        public int GetSmallestAltPackNid(int ItemNid)
        {
            // Same selection with no requirement that the chosen pack be sellable.
            return GetSmallestAltPackNid(ItemNid, false);
        }

        /// <summary>
        /// Maps a survey table name to the matching download lookup and returns that record's
        /// RecKey. "Chains" is looked up as a family major account. An unknown name returns the
        /// Key99 converted from an empty string.
        /// </summary>
        public Key99 GetUxSurveyRecordRecKey(string TableName, int RecNid)
        {
            switch (TableName)
            {
                case "Brands":
                    return mobileDownload.Brand(RecNid).RecKey;
                case "Packages":
                    return mobileDownload.Package(RecNid).RecKey;
                case "Items":
                    return mobileDownload.ItemRecord(RecNid).RecKey;
                case "Employees":
                    return mobileDownload.Employee(RecNid).RecKey;
                case "Categories":
                    return mobileDownload.Category(RecNid).RecKey;
                case "Manufacturers":
                    return mobileDownload.Manufacturer(RecNid).RecKey;
                case "EquipmentTypes":
                    return mobileDownload.EquipmentType(RecNid).RecKey;
                case "EquipmentModels":
                    return mobileDownload.EquipmentModel(RecNid).RecKey;
                case "Equipment":
                    return mobileDownload.EquipmentRecord(RecNid).RecKey;
                case "Chains":
                    return mobileDownload.FamilyMajorAccount(RecNid).RecKey;
                case "SalesChannels":
                    return mobileDownload.SalesChannel(RecNid).RecKey;
                case "GeographicAreas":
                    return mobileDownload.GeographicArea(RecNid).RecKey;
                default:
                    return "";
            }

        }

        /// <summary>
        /// Only "Brands" yields choices; any other table name filters every row out and gives an
        /// empty sequence. Only family brands are listed, ordered by name. A brand counts as
        /// selected when its own nid or its BrandFamilyNid is in SelectedNids.
        /// </summary>
        public IEnumerable<RecNidAndRecName> GetUxSurveyRecordChoices(string TableName, RecNidSet SelectedNids)
        {
            return from x in mobileDownload.AllBrands
                   where TableName == "Brands"
                   where x.FamilyBrandFlag
                   orderby x.RecName
                   let selected = SelectedNids.Contains(x.RecNid) || SelectedNids.Contains(x.BrandFamilyNid)
                   select new RecNidAndRecName(x.RecNid, x.RecName)
                   {
                       RecLabel = x.RecName,
                       IsSelected = selected,
                       IsCheck = true
                   };
        }

        /// <summary>
        /// Accepts the same table names as GetUxSurveyRecordRecKey, but gives the display name.
        /// Unknown names give an empty string.
        /// </summary>
        public string GetUxSurveyRecordName(string TableName, int RecNid)
        {
            string RecName = "";

            switch (TableName)
            {
                case "Brands":
                    RecName = GetBrandRecName(RecNid);
                    break;
                case "Items":
                    RecName = GetItemRecName(RecNid);
                    break;
                case "Packages":
                    RecName = GetPackageRecName(RecNid);
                    break;
                case "Employees":
                    RecName = GetEmpRecName(RecNid);
                    break;
                case "Categories":
                    RecName = GetCategoryRecName(RecNid);
                    break;
                case "Manufacturers":
                    RecName = GetManufacturerRecName(RecNid);
                    break;
                case "EquipmentTypes":
                    RecName = GetEquipmentTypeRecName(RecNid);
                    break;
                case "EquipmentModels":
                    RecName = GetEquipmentModelRecName(RecNid);
                    break;
                case "Equipment":
                    RecName = GetEquipRecName(RecNid);
                    break;
                case "Chains":
                    RecName = GetChainRecName(RecNid);
                    break;
                case "SalesChannels":
                    RecName = GetSalesChannelRecName(RecNid);
                    break;
                case "GeographicAreas":
                    RecName = GetGeographicAreaRecName(RecNid);
                    break;
                default:
                    RecName = "";
                    break;
            }

            return RecName;
        }

        public OneStopDelivery GetOneStopDeliveryCheckin(IEnumerable<Order> currentStopOrders)
        {
            // Combines the stop's orders with the downloaded pallet lines for each order number.
            return OneStopDelivery.BuildFromOrders(currentStopOrders, mobileDownload.PalletLineInfoByOrderNumber);
        }

        public void SaveOneStopDeliveryCheckin(OneStopDelivery oneStopDelivery, IEnumerable<Order> currentStopOrders)
        {
            // We need to reload the pallets and reset things to initial state so that the
            // OneStopDelivery checkin results can be accurately applied to things

            // Generally speaking, we could simply call ResetDeliveryCorrections() on the order, since
            // the operator would only be doing things to OTL if it is the only thing they have to deal with.
            // However, due to logic put in place to make "mis-picks" more flexible in the pallet checkin
            // session, the operator could have made changes in pallet checkin that would need to be
            // completely undone at this point
            foreach (var order in currentStopOrders)
            {
                // Remove all verified pallets
                order.VerifiedPalletLines.Clear();

                // Remove all "mis-pick" adjustments
                order.HandheldDeliveryAdjustments.Clear();

                // Restore to the originally delivered quantities
                foreach (var line in order.OrderLines.Where(x => x.ItemWriteoffNid == mobileDownload.HandheldRecord.DefaultMisPickAdjustmentReasonNid))
                {
                    // A line with no recorded original quantity goes back to 0 shipped.
                    line.QtyShipped = line.OriginalQtyShipped ?? 0;
                    // Clearing the reason takes the line out of the mis-pick set, so an earlier
                    // check-in's adjustment does not carry into the results applied below.
                    line.ItemWriteoffNid = 0;
                }
            }

            // Verified pallets and mis-picks are all attached to this order. First throws if
            // currentStopOrders is empty, so at least one order is required.
            var firstOrder = currentStopOrders.First();
            var Results = oneStopDelivery.GetResults();

            // Now, add back only the pallets that contain the items "based on" a physical pallet
            // Also, add the missing quantity to the order lines that were missed by the pallet
            // checker

            var cutsByOrder = from x in Results.Cuts
                              group x by x.OrderNumber;

            // Cuts are handled per order number. Cuts for orders not at this stop are ignored.
            foreach (var OrderCuts in cutsByOrder)
            {
                var order = currentStopOrders.FirstOrDefault(x => x.OrderNumber == OrderCuts.Key);
                if (order != null)
                {
                    foreach (var Cut in OrderCuts)
                    {
                        int shortage = Cut.NewQty; // How much is on this pallet but is not delivered 
                        var itemOrderLines = order.OrderLines.Where(x => x.ItemNid == Cut.ItemNid && x.HasInventoryImpact).ToArray();
                        var totalDeliveredItemsOnThisPallet = itemOrderLines.Sum(x => x.QtyShipped);

                        // Only acts when more was delivered than the cut allows. Example: lines of
                        // 4 and 6 with a shortage of 5. The first line (4 ≤ 5, more than one line)
                        // is kept, and the shortage drops to 1. The second is capped to Min(6, 1)
                        // = 1 and marked as a mis-pick, so 5 are delivered in total. A single line
                        // of 8 would simply be capped to 5.
                        if (totalDeliveredItemsOnThisPallet > shortage)
                        {
                            // This means that the operator scanned partial quantities from each order line,
                            // attempting to verify the pallet correctly.   They messed up somehow..
                            foreach (OrderLine line in itemOrderLines)
                            {
                                if (line.QtyShipped <= shortage && itemOrderLines.Length > 1)
                                {
                                    shortage -= line.QtyShipped;
                                }
                                else
                                {
                                    line.QtyShipped = Math.Min(line.QtyShipped, shortage);
                                    line.SetDeliveryAdjustmentReason(mobileDownload.HandheldRecord.DefaultMisPickAdjustmentReasonNid);
                                }
                            }
                        }
                    }
                }
            }

            firstOrder.VerifiedPalletLines.AddRange(Results.CorrectPalletLines);
            // Each mis-pick becomes one adjustment under the first of its order numbers, with the
            // default mis-pick reason. All of them are stored on firstOrder.
            var missPicks = Results.MisPicks.Select(x => new DeliveryAdjustment(x.OrderNumbers.First(), x.PalletID, x.ItemNid, x.QtyMisPicked, mobileDownload.HandheldRecord.DefaultMisPickAdjustmentReasonNid)).ToArray();

            firstOrder.HandheldDeliveryAdjustments.AddRange(missPicks);

            // Now, for all the orders in this route stop, make sure there are no
            // delivery adjustments with zero quantity on them -- from confusion
            // during this checkin session
            foreach (var order in currentStopOrders)
            {
                // Runs over every order at the stop, not just firstOrder, because zero-quantity
                // adjustments may be left on any of them.
                order.HandheldDeliveryAdjustments.RemoveAll(x => x.QtyAdjusted == 0);
            }
        }

        public int GetVendProductSetNid(int WhseNid)
        {
            // The warehouse's own vend product set is used; when it is 0, the handheld record's
            // set is used instead.
            int WhseProductSetNid = mobileDownload.Warehouse(WhseNid).VendProductSetNid;

            if (WhseProductSetNid == 0)
            {
                return mobileDownload.HandheldRecord.VendProductSetNid;
            }
            return WhseProductSetNid;
        }

        public VendMachineTicketStatus GetVendMachineTicketStatus(int equipNid)
        {
            bool isCompleted = false;
            bool hasTickets = false;

            // Walks the uploads from the last one back. The first upload with any vend tickets for
            // this equipment decides the result, and earlier uploads are ignored. The ticket is
            // completed if any of that upload's tickets has at least one fill.
            foreach (var upload in AllMobileUploads.Reverse())
            {
                var vendTickets = upload.GetVendTicketsByEquipNid(equipNid);
                hasTickets = (vendTickets.Length > 0);
                if (hasTickets)
                {
                    isCompleted = vendTickets.Any(vt => vt.GetVendFills().Any());
                    break;
                }
            }

            return new VendMachineTicketStatus()
            {
                HasTickets = hasTickets,
                HasCompletedTicket = isCompleted
            };
        }

        public bool PromoIsAdditionFeeIgnoresHistoryForReturns(int PromoSectionNid)
        {
            // A section nid of 0 means no promo section, so the answer is false. Otherwise the
            // section's promo code supplies the flag.
            if (PromoSectionNid == 0)
                return false;

            var PromoCodeNid = mobileDownload.PromoSectionRecord(PromoSectionNid).PromoCodeNid;
            return mobileDownload.PromoCode(PromoCodeNid).AdditionalFeePromo_IgnoreHistoryForReturns;
        }
    }
}
