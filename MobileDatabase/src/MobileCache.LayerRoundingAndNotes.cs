using System;
using System.Collections.Generic;
using System.Linq;

using sollevik;
using sollevik.PricingLogic;
using DateCodeItem=sollevik.DateCodeAccumulator.DateCodeQty;
using MobileDatabase.Download;
using MobileDatabase.Upload;
using CommonTypes;

namespace MobileDatabase
{
	public partial class MobileCache : IDatabaseCache
	{
		public OrderLine[] GetOrderLinesForReturnReasonValidation(
			Dictionary<int, Order> pendingEditedOrders,
			int? filterItemNid)
		{
			// Current lines count unless voided, but prior uploads contribute only delivered
			// orders; an edited order still pending is read from pendingEditedOrders instead of
			// its stored blob.
			var interestingOrders =
				MobileUpload.Orders.Where(x => !x.IsVoided).Concat(
					PriorMobileUploads.SelectMany(x => x.Orders.Where(
						y => y.IsDelivered)));
			return GetOrderLinesForReturnReasonValidationCore(
				pendingEditedOrders, filterItemNid, interestingOrders).ToArray();
		}

		IEnumerable<OrderLine> GetOrderLinesForReturnReasonValidationCore(
			Dictionary<int, Order> pendingEditedOrders,
			int? filterItemNid, IEnumerable<OrderBlob> interestingOrders)
		{
			IEnumerable<OrderLine> result = interestingOrders.SelectMany(
				interestingOrder =>
				{
					Order result2;
					// A pending edit replaces the uploaded blob for the same order number, so the
					// check sees unsaved changes.
					if (!pendingEditedOrders.TryGetValue(
						interestingOrder.OrderNumber, out result2))
					{
						result2 = MobileOrderParser.FromBlob(
							this, orderCalculatorCache,
							interestingOrder.Blob);
					}
					return result2.OrderLines.Where(NeedsReturnReasonValidation);
				});

			if (filterItemNid.HasValue)
			{
				// The filter runs lazily on the combined sequence; the caller's ToArray forces
				// parsing of every interesting blob once.
				result = result.Where(
					line => filterItemNid.Value == line.ItemNid);
			}
			return result;
		}

		public bool NeedsReturnReasonValidation(OrderLine line)
		{
			if (!line.IsReturnOrAdjustment()) return false;

			bool useRestockRR = MobileDownload.HandheldRecord.UseRestockReturnReason;
			// With restock return reasons enabled, a writeoff id of 0 counts as set; otherwise
			// only positive ids count, so 0 means no reason was chosen.
			bool writeoffSet = useRestockRR ? 0 <= line.ItemWriteoffNid : 0 < line.ItemWriteoffNid;
			if (!writeoffSet) return false;

			int defaultReturnReason = MobileDownload.ItemRecord(line.ItemNid)
				.DefaultReturnReasonNid;
			// A line still on the item's default return reason needs no check; only a reason the
			// driver changed is validated.
			bool defaultWriteoffUsed = line.ItemWriteoffNid == defaultReturnReason;
			if (defaultWriteoffUsed) return false;

			return true;
		}

		public bool NeedsReturnReasonValidation(OrderBlob.Line line)
		{
			// Blob form of the same rule: negative shipped quantity marks a return, and
			// discount-only and auto free goods lines are excluded, but the writeoff id is not
			// tested for being set.
			if (line.QtyShipped < 0 &&
				!OrderLine.IsDiscountOnly(line.UnitPrice, line.UnitDisc) &&
				!line.AutoFreeGoodsLine)
			{
				if (line.ItemWriteoffNid == MobileDownload.ItemRecord(line.ItemNid)
					.DefaultReturnReasonNid)
				{
					return false;
				}
				return true;
			}
			return false;
		}

		[Obsolete("Replaced by StripTruckValidateViewControl")]
		public void UpdateTransferToInferDateCodesFromReturns(
			ItemTransfer currentTransfer)
		{
			currentTransfer.BeginLoad();

			IEnumerable<OrderBlob> interestingBlobs =
				MobileUpload.Orders.Where(x => x.IsDelivered)
				.Concat(
				PriorMobileUploads.SelectMany(x => x.Orders.Where(
						y => y.IsDelivered)));

			IEnumerable<OrderLine> deliveredLines =
				interestingBlobs.SelectMany(x =>
					MobileOrderParser.FromBlob(this, orderCalculatorCache, x.Blob).OrderLines)
					.Where(y => y.QtyShipped < 0 && !y.IsDiscountOnlyLine && !y.AutoFreeGoodsLine);

			var dateCodeAccumulator = new DateCodeAccumulator(
				itemNid => {
					var itemRecord = this.MobileDownload.ItemRecord(itemNid);
					var result = new ItemAltPackAccumulator.MyAltPackConversion(
						itemRecord.AltPackFamilyNid, itemNid, new AltPackConversion(
							itemRecord.AltPackCasecount,
							itemRecord.AltPackIsFractionOfPrimaryPack)
						);
					return result;
			});

			foreach (OrderLine line in deliveredLines.Where(x => x.DateCode.HasValue))
			{
				// Return quantities are negative on the order, so they are negated to add positive
				// stock per date code.
				dateCodeAccumulator.Add(line.ItemNid, -line.QtyShipped, line.DateCode);
			}

			var newLines = new System.Collections.Generic.List<ItemTransferLine>();
			foreach (ItemTransferLine line in currentTransfer.Lines)
			{
				IEnumerable<DateCodeItem> takenDates =
					dateCodeAccumulator.TakeOldestDates(line.ItemNid, line.QtyShipped);
				foreach (DateCodeItem dateCodeItem in takenDates)
				{
					// A date bucket matching the whole line quantity stamps the line itself and
					// stops; otherwise each bucket is split off into a new line and the original
					// keeps the shrinking remainder.
					if (dateCodeItem.Qty == line.QtyShipped)
					{
						line.DateCode = dateCodeItem.DateCode;
						break;
					}
					ItemTransferLine newLine = SplitTransferLine(line, dateCodeItem.Qty);
					newLine.DateCode = dateCodeItem.DateCode;
					newLines.Add(newLine);
				}
			}

			// New lines are added only after the loop, since adding while enumerating
			// currentTransfer.Lines would change the collection being read.
			foreach (ItemTransferLine newLine in newLines)
			{
				currentTransfer.AddLine(newLine);
			}

			currentTransfer.EndLoad();
		}

		// called by MobileCache.UpdateTransferToInferDateCodesFromReturns
		private ItemTransferLine SplitTransferLine(
			ItemTransferLine line, int qtyShipped)
		{
			ItemTransferLine newLine =
				line.Clone(this);

			newLine.QtyShipped = qtyShipped;
			// The original line loses exactly what the clone takes, so the total quantity across
			// both lines is unchanged.
			line.QtyShipped = line.QtyShipped - qtyShipped;

			return newLine;
		}

		public IEnumerable<Request> GetAllMobileOrderRequests()
		{
			// Requests already answered in a prior upload are hidden, so each request is offered
			// once per download.
			var priorUploadedOrderRequestNids =
				new System.Collections.Generic.HashSet<int>(priorMobileUploads.SelectMany(x =>
					x.OrderRequestDeltas).Select(x => x.RequestNid));

			return MobileDownload.AllOrderRequests.Where(
				x => !priorUploadedOrderRequestNids.Contains(x.RequestNid));
		}

		public IEnumerable<Request> GetMobileOrderRequestsForCusNid(int recNid)
		{
			return GetAllMobileOrderRequests()
				.Where(oR => oR.CusNid == recNid);
		}

		public IEnumerable<PalletOptimizationLayerPickItem> GetLayerRoundingPickItemsForWarehouse(int whseNid)
		{
			return MobileDownload.Warehouse(whseNid).PalletOptimizationCoreItems;
		}

		public IEnumerable<PalletOptimizationLayerFillerItem> GetLayerRoundingPackageFillItemsForWarehouse(int whseNid)
		{
			return MobileDownload.Warehouse(whseNid).PalletOptimizationLayerFillerItems;
		}

		public RecNidSet GetLayerRoundingPercentCompleteItems(int whseNid)
		{
			return MobileDownload.Warehouse(whseNid).PalletOptimizationPercentCompleteLayerRoundingItems;
		}

		public decimal GetLayerRoundingPercentCompleteMinimum(int whseNid)
		{
			// Stored as hundredths; for example 8550 gives 85.50.
			return MobileDownload.Warehouse(whseNid).LayerRoundingPercentCompleteMinimumX100 / 100m;
		}

		public decimal GetLayerRoundingPackageFillPercentMinimum(int whseNid)
		{
			return MobileDownload.Warehouse(whseNid).LayerRoundingPackageFillPercentMinimumX100 / 100m;
		}

		public bool CustomerAllowsLayerRounding(int cusNid)
		{
			Customer customer = MobileDownload.Customer(cusNid);
			return customer.IsBulkOrderFlag && !customer.DoNotOptimizePallets;
		}

		public int GetCasesPerLayerForCustomerPallet(int cusNid, int itemNid)
		{
			int defaultCasesPerLayer = GetItemInfo(itemNid).CasesPerLayer;

			// Pallet size 0 means the customer has none, so the item's own cases per layer is
			// used.
			int palletSizeNid = MobileDownload.Customer(cusNid).BulkPalletSizeNid;
			if (palletSizeNid == 0) return defaultCasesPerLayer;

			int result;
			// Lookup order is alt-pack family item, then the primary package, then the item
			// default; the first match for the pallet size wins.
			int familyNid = GetAltPackFamilyNid(itemNid);
			if (MobileDownload.ItemRecord(familyNid)
				.CasesPerLayerByPalletSizeNid.TryGetValue(palletSizeNid, out result))
			{
				return result;
			}

			int packageNid = MobileDownload.ItemRecord(itemNid).PrimaryPack.PackageNid;
			if (packageNid != 0 &&
				MobileDownload.Package(packageNid).CasesPerLayerByPalletSizeNid.TryGetValue(palletSizeNid, out result))
			{
				return result;
			}

			return defaultCasesPerLayer;
		}

		public bool WarehouseUsesLayerPickLayerRounding(int whseNid)
		{
			return MobileDownload.Warehouse(whseNid).PalletOptimizationUseLayerPickRounding;
		}

		public bool WarehouseUsesPercentCompleteLayerRounding(int whseNid)
		{
			return MobileDownload.Warehouse(whseNid).PalletOptimizationUsePercentCompleteLayerRounding;
		}

		public bool WarehouseUsesPackageFillLayerRounding(int whseNid)
		{
			return MobileDownload.Warehouse(whseNid).PalletOptimizationUsePackageFillLayerRounding;
		}

		public string GetDEXLocationOverride(int cusNid, int companyNid, int catNid)
		{
			TradingPartner tradingPartner =
				MobileDownload.TradingPartner(MobileDownload.Customer(cusNid).EdiPartnerNid);

			IEnumerable<DEXLocationOverride> applicableOverrides =
				tradingPartner.DEXLocationOverrides.Where(x =>
					x.CatNid == catNid && (x.CompanyNid == 0 || x.CompanyNid == companyNid));

			// A company-specific override wins over a company 0 override for the category.
			// SingleOrDefault throws if two overrides match at the same level.
			DEXLocationOverride matching =
				applicableOverrides.SingleOrDefault(x => x.CompanyNid == companyNid) ??
				applicableOverrides.SingleOrDefault(x => x.CompanyNid == 0);

			if (matching != null) return matching.LocationOverride;

			return null;
		}

		public IEnumerable<CompanyGroupNote> GetCompanyGroupNotes(
			int cusNid, int whseNid, CompanyGroupNoteType noteType,
			IEnumerable<int> itemNidsFromRelevantCompanies)
		{
			// Each item maps to its company in this warehouse; a group is included if it holds any
			// of those companies.
			int[] companyNids = itemNidsFromRelevantCompanies
				.Select(x => GetItemCompanyNid(whseNid, x)).Distinct().ToArray();

			IEnumerable<int> companyGroupNids = MobileDownload.AllCompanyGroups
				.Where(x => companyNids.Any(y => x.CompanyNidsInGroup.Contains(y)))
				.Select(x => x.RecNid);

			return GetCompanyGroupNotes(cusNid, noteType, companyGroupNids);
		}

		public IEnumerable<CompanyGroupNote> GetCompanyGroupNotes(
			int companyNid, int cusNid, CompanyGroupNoteType noteType)
		{
			IEnumerable<int> companyGroupNids = MobileDownload.AllCompanyGroups
				.Where(x => x.CompanyNidsInGroup.Contains(companyNid))
				.Select(x => x.RecNid);
			return GetCompanyGroupNotes(cusNid, noteType, companyGroupNids);
		}

		public IEnumerable<CompanyGroupNote> GetCompanyGroupNotes(
			int cusNid, CompanyGroupNoteType noteType,
			IEnumerable<int> companyGroupNids)
		{
			// A group listed twice yields its notes twice; notes with CusNid 0 apply to every
			// customer.
			foreach (int companyGroupNid in companyGroupNids)
			{
				foreach (CompanyGroupNote companyGroupNote in
					MobileDownload.CompanyGroupNotes
					.Where(x => x.CompanyGroupNid == companyGroupNid &&
						(x.CusNid == 0 || x.CusNid == cusNid) &&
						x.NoteType == noteType))
				{
					yield return companyGroupNote;
				}
			}
		}

		public bool OrderCanBeUsedForDEX(
			sollevik.PricingLogic.Order orderToCheck)
		{
			Customer cus = MobileDownload.Customer(orderToCheck.ToCusNid);
			if (!cus.IsDEXCustomer) return false;

			TradingPartner part = MobileDownload.TradingPartner(cus.EdiPartnerNid);
			// With this partner flag, any order that credits money is kept off DEX.
			if (part.NeverDEXCreditInvoices && 0 < orderToCheck.TotalCredited)
				return false;

			OrderType ord = MobileDownload.OrderType(orderToCheck.OrderTypeNid);
			if (ord.DoNotDEX) return false;

			if (part.NeverDEXSwapOrders && ord.IsSwap) return false;

			// An order where every line ships zero has nothing to invoice.
			if (!orderToCheck.OrderLines.Any(x => x.QtyShipped != 0))
				return false;

			return true;
		}

		public IEnumerable<CustomerNote> GetAllCustomerNotes(int cusNid)
		{
			System.Collections.Generic.HashSet<int> usedCustomerNoteNids = new System.Collections.Generic.HashSet<int>();
			// Uploaded notes follow the downloaded ones and later uploads follow earlier ones, so
			// reversing puts the newest copy first; only the first copy of each RecNid is
			// returned.
			var allNotesNewestToOldest = MobileDownload.CustomerNotes.Concat(
				AllMobileUploads.SelectMany(upload => upload.RecordedCustomerNotes)).Reverse();
			foreach (CustomerNote customerNote in allNotesNewestToOldest)
			{
				if (customerNote.CusNid != cusNid) continue;
				bool firstOccurence = usedCustomerNoteNids.Add(customerNote.RecNid);
				if (firstOccurence) yield return customerNote;
			}
		}

		public int GetNextTemporaryCustomerNoteNid()
		{
			// Temporary notes count down from -1 below the lowest recorded id; for example with
			// ids -1 and -3 the next is -4. If no recorded id is negative, the result is -1.
			var usedNids = AllMobileUploads.SelectMany(upload =>
				upload.RecordedCustomerNotes,
				(upload, note) => note.RecNid).ToArray();
			if (!usedNids.Any()) return -1;
			var foundNegative = Math.Min(0, usedNids.Min());
			return foundNegative - 1;
		}

		public RecNidSet GetCountyBlacklistedBrands(int countyNid)
		{
			// A county may borrow another county's blacklist; without that link its own list is
			// used.
			int? blacklistCountyNid = MobileDownload.County(countyNid)
				.BlacklistLikeCountyNid;
			return MobileDownload.County(blacklistCountyNid ?? countyNid)
				.BlacklistedBrands;
		}

		public void PushOffOrder(
			Order currentOrder, string pushOffNote, DateTime pushOffDate)
		{
			// The log entry is written before the order fields change, and the order is then
			// stored as a non-delivery so it is not delivered in this session.
			MobileUpload.AddSessionLogEntry(
				currentOrder.ToCusNid, currentOrder.OrderNumber,
				"Pushed off delivery to " + pushOffDate.ToString("MM/dd/yy"));

			// Clearing the hold lets the pushed-off order be handled later rather than stay held.
			currentOrder.HeldStatus = false;
			currentOrder.PushOffDate = pushOffDate;
			currentOrder.PushOffReason = pushOffNote;
			currentOrder.SkipReason = pushOffNote;
			currentOrder.OrderType = eOrderType.NotDelivery;

			MobileUpload.AddOrReplaceOrder(
				new OrderBlob(this, currentOrder, null));
		}

		public void UnpushOffOrder(Order currentOrder)
		{
			// DateTime.MinValue marks an order that was never pushed off, so nothing is logged or
			// rewritten.
			if (currentOrder.PushOffDate == DateTime.MinValue) return;

			MobileUpload.AddSessionLogEntry(
				currentOrder.ToCusNid, currentOrder.OrderNumber,
				"Un-did push off of delivery");

			currentOrder.PushOffDate = DateTime.MinValue;
			currentOrder.PushOffReason = null;
			currentOrder.SkipReason = null;
			// Un-pushing always restores the order type to Sold, whatever it was before the push
			// off.
			currentOrder.OrderType = eOrderType.DeliveryOfDownloadedOrder;

			MobileUpload.AddOrReplaceOrder(
				new OrderBlob(this, currentOrder, null));
		}

		public string ValidateBeforePushingOffOrder(Order order,
			IList<MobilePayment> mobilePayments)
		{
			int payCount = mobilePayments.Count;
			// Signatures are reported before payments; either one blocks the push off until
			// voided. Null means the push off may proceed.
			if (0 < payCount || order.SignatureVectors != null)
			{
				if (order.SignatureVectors != null)
				{
					if (MobileDownload.HandheldRecord.RequireDriverSignature)
					{
						return "Signatures recorded!" +
							"\r\nYou can't push off this order unless you void the signatures.";
					}
					return "Signature recorded!" +
						"\r\nYou can't push off this order unless you void the signature.";
				}

				if (payCount == 1)
				{
					return "Payment recorded!" +
						"\r\nYou can't push off this order open unless you void the payment.";
				}
				return eoLocale.Format("{0} payments recorded!" +
					"\r\nYou can't push off this order open unless you void the payments.",
					payCount);
			}
			return null;
		}

		public IEnumerable<CusPaymentApply> GetPaymentApplies(
			IEnumerable<int> toOrderNumbers)
		{
			System.Collections.Generic.HashSet<int> orderNumbers = new System.Collections.Generic.HashSet<int>(toOrderNumbers);
			return GetPaymentApplies().Where(x =>
				x.ToOrderTicketNumber != null &&
				orderNumbers.Contains(x.ToOrderTicketNumber.Value));
		}

		public IEnumerable<CusPaymentApply> GetPaymentApplies(int cusPaymentNid)
		{
			// ToArray materializes all applies before filtering.
			return GetPaymentApplies().ToArray().Where(x => x.FromCusPaymentNid == cusPaymentNid);
		}

		public IEnumerable<CusPaymentApply> GetPaymentApplies(
			int toCusNid, IEnumerable<int> toOrderNumbers)
		{
			System.Collections.Generic.HashSet<int> orderNumbers = new System.Collections.Generic.HashSet<int>(toOrderNumbers);

			List<ArInfoRecord> cusArInfoRecords =
				MobileDownload.Customer(toCusNid).ArInfoRecords;
			// Only AR records with a charge id give charges; an apply matches by charge id or by
			// order ticket number.
			int?[] cusChargeNids =
				cusArInfoRecords.Where(x => x.CusChargeNid != null)
				.Select(x => x.CusChargeNid).ToArray();

			return GetPaymentApplies().ToArray().Where(x =>
				(x.ToCusChargeNid != null &&
				cusChargeNids.Contains(x.ToCusChargeNid)) ||
				(x.ToOrderTicketNumber != null &&
				orderNumbers.Contains(x.ToOrderTicketNumber.Value)));
		}

#if ORIGINAL_UNBUILT // reads applies from AR records with apply fields that neither ArInfoRecord nor CusPaymentApply has; the built copy follows (MobileCache.CompiledIterators.cs's compiled form)
		public IEnumerable<CusPaymentApply> GetPaymentApplies()
		{
			return MobileDownload.AllArInfoRecords.Select(arInfo =>
				new CusPaymentApply()
				{
					FromCusPaymentNid = arInfo.CusPaymentNid,
					ForRecNid = arInfo.RecNid,
					ToCusChargeNid = arInfo.CusChargeNid ?? 0,
					ToOrderTicketNumber = arInfo.OrderTicketNumber,
					ToInvoiceNumber = arInfo.InvoiceNumber,
					PaymentApply = arInfo.CusPayment,
					CreditMemoApply = arInfo.CusCredit,
					CreditMemoApplyDisc = arInfo.CusCredDisc,
					PaymentApplyDisc = arInfo.CusPmtDisc,
					CreditMemoApplyTax = arInfo.CorrectedTaxTotal,
					PaymentApplyTax = 0,
				});
		}
#endif

		/// <summary>
		/// The applies recorded in the uploads, oldest upload first (as MobileCache.CompiledIterators.cs's
		/// compiled form of this method reads them).
		/// </summary>
		public IEnumerable<CusPaymentApply> GetPaymentApplies()
		{
			foreach (MobileUpload upload in AllMobileUploads)
				foreach (CusPaymentApply apply in upload.RecordedCusPaymentApplies)
					yield return apply;
		}

		public IEnumerable<Order> GetUploadVendingPresells(
			int cusNid, int equipNid)
		{
			IEnumerable<OrderBlob> blobs = GetUploadVendingPresellBlobs(
				cusNid, equipNid);
			var result = blobs.Select(blob =>
				MobileOrderParser.FromBlob(
					this, OrderCalculatorCache, blob.Blob));
			return result;
		}

		public IEnumerable<OrderBlob> GetUploadVendingPresellBlobs(
			int cusNid, int equipNid)
		{
			System.Collections.Generic.HashSet<int> orderNumbersAlreadyFound = new System.Collections.Generic.HashSet<int>();
			// Uploads are read newest first so the latest blob for each order number is the one
			// returned; older copies are skipped.
			foreach (MobileUpload upload in AllMobileUploads.Reverse())
			{
				foreach (OrderBlob orderBlob in upload.Orders)
				{
					if (orderBlob.ToCusNid != cusNid) continue;
					if (orderBlob.ToEquipNid != equipNid) continue;

					bool firstOccurence =
						orderNumbersAlreadyFound.Add(orderBlob.OrderNumber);
					if (firstOccurence) yield return orderBlob;
				}
			}
		}

		public IEnumerable<OvercommittedQuantityInfo>
			GetOvercommittedQuantities()
		{
			foreach (MobileUpload upload in AllMobileUploads)
			{
				foreach (OvercommittedQuantityInfo overcommittedQuantityInfo
					in upload.OvercommittedQtyInfos)
				{
					yield return overcommittedQuantityInfo;
				}
			}
		}

		public eAutoPutaway GetStripTruckAutoPutawayForReturnReason(
			int itemWriteoffReasonNid)
		{
			// Ids of 0 or below mean no writeoff reason and give the default auto-putaway value 0.
			if (0 < itemWriteoffReasonNid)
			{
				return MobileDownload
					.ItemWriteoffReason(itemWriteoffReasonNid).AutoPutaway;
			}
			return 0;
		}

		public InMarketInventory GetInMarketInventory(int empNid)
		{
			Employee employee = MobileDownload.Employee(empNid);
			return new InMarketInventory(this, employee);
		}

		public int? GetWarehouseSellableItemsProductSetNid(int whseNid)
		{
			return MobileDownload.Warehouse(whseNid).SellableItemsProductSetNid;
		}

		public bool IsCustomerInStateCompliance(int cusNid)
		{
			string state = MobileDownload.Customer(cusNid).ShipState;
			State stateRecord = MobileDownload.State(state);
			// A ship state with no state record counts as out of compliance.
			if (stateRecord == null) return false;
			return stateRecord.AlcoholComplianceCusNids.Contains(cusNid);
		}

		public bool HoldCodeIsNoSell(int? holdCodeNid)
		{
			// No hold code means the customer is not on a no-sell hold.
			if (!holdCodeNid.HasValue) return false;
			return MobileDownload.HoldCode(holdCodeNid.Value).NoSellFlag;
		}

		public bool PromoCodeIsIncludedInSalesTax(int? promoSectionNid)
		{
			if (!promoSectionNid.HasValue) return false;
			int promoCodeNid = MobileDownload.PromoSectionRecord(promoSectionNid.Value).PromoCodeNid;
			return MobileDownload.PromoCode(promoCodeNid).IncludeInCalculationsOfSalesTax;
		}
	}
}
