/*
 * Builds print requests for invoices, review invoices, pallet tags, pallet breakdowns, truck
 * inventory reports, picklists, receipts and vend recaps, mostly by handing each one to a report
 * generator class. The invoice path prepares the order before generating. It splits buy-X-get-Y
 * lines onto two lines, sums additional fees onto item lines and stores a per-line print sequence
 * on PrintInfo. A format-specific generator then fills a PrintReport, and the buy-X-get-Y lines
 * are put back on one line afterwards. PrintInfo is shared, mutable state: SpoolInvoice writes
 * IsReviewInvoice and OrderLinePrintSequence onto it and leaves them set. Batch methods either
 * merge per-order requests with PrintRequest.Merge or print orders one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using sollevik;
using sollevik.PricingLogic;
using sollevik.VendLib;
using MobileDatabase;

namespace MobilePrinting
{
	public static partial class Spooler
	{
		#region ThermalPalletTag

		/// <summary>
		/// Returns one request per tag, with tagIndex running from 1 to numberToPrint and every
		/// request also given the total. For example, 3 yields tags 1 of 3, 2 of 3 and 3 of 3. A
		/// numberToPrint of zero or less returns an empty list.
		/// </summary>
		public static List<PrintRequest> SpoolPalletTags(
			PrintInfo pi,
			PalletTag palTag,
			int numberToPrint)
		{
			List<PrintRequest> requests = new List<PrintRequest>();
			for (int tagIndex = 1; tagIndex <= numberToPrint; tagIndex++)
			{
				requests.Add(new ThermalPalletTag().Generate(pi, palTag, numberToPrint, tagIndex));
			}

			return requests;
		}
		#endregion //ThermalPalletTag

		#region Logic For Picking Individual print methods from global options and customer settings
		/// <summary>
		/// Checks run in order and the first match wins. An item line with nothing ordered and
		/// nothing shipped is DontPrintMe. Any negative shipped quantity is Pickup. A nonzero
		/// shipped quantity at a zero net unit price is FreeGood, unless the line is dunnage, empty
		/// or gas. Note lines (ItemNid 0) and positive shipments are Delivery. For example, an item
		/// shipping 2 at price 0 is FreeGood, but the same line flagged IsGas is Delivery. An item
		/// ordered 5 with 0 shipped falls through to DontPrintMe.
		/// </summary>
		public static OrderLinePrintInfo.Affinity GetLineAffinity(OrderLine line)
		{
			if (line.ItemNid != 0
				&& line.QtyOrdered == 0
				&& line.QtyShipped == 0)
				return OrderLinePrintInfo.Affinity.DontPrintMe;

			//If we didn't return lets figure out which section to print
			decimal p = line.UnitPriceLessDisc;
			int qtyShipped = line.QtyShipped;
			int qtyDiscounted = line.QtyDiscounted;
			if (qtyShipped < 0)
				return OrderLinePrintInfo.Affinity.Pickup;
			else if (qtyShipped != 0
				&& p == 0
				&& !line.IsDunnage
				&& !line.IsEmpty
				&& !line.IsGas)
				return OrderLinePrintInfo.Affinity.FreeGood;
			else if (line.ItemNid == 0
				|| (line.ItemNid != 0
					&& qtyShipped > 0))
				return OrderLinePrintInfo.Affinity.Delivery;
			else
				return OrderLinePrintInfo.Affinity.DontPrintMe;
		}

		public static Dictionary<int, int> GetItemNidToPrintSequence(PrintInfo pi, Order order)
		{
			bool useItemDeliverySequence = pi.MustUseItemDeliverySequence(order.ToCusNid);
			Dictionary<int, int> itemNidToPrintSequenceDictionary
				= order.OrderLines.Select(
					(orderLine, index)
						=> {
							int itemNid = orderLine.ItemNid;
							int printSequence = (useItemDeliverySequence) ? pi.GetItemDeliverySequence(itemNid) : index;
							var x = new {
								ItemNid = itemNid,
								PrintSequence = printSequence
							};
							return x;
							})
				.GroupBy(
					info => info.ItemNid)
				.ToDictionary(
					infoGroup => infoGroup.Key,
					infoGroup => infoGroup.Min(
						info => info.PrintSequence));
			return itemNidToPrintSequenceDictionary;
		}

		/// <summary>
		/// Produces one entry per order line, in the order's current line order. Each entry records
		/// the line's affinity, its note flag, its index and the sequence it should print under.
		/// </summary>
		public static OrderLinePrintInfo[] GetSortedPrintSequenceInfo(PrintInfo pi, Order order)
		{
			List<OrderLinePrintInfo> printInfo = new List<OrderLinePrintInfo>();
			int noItemSequenceCounter = 99999;

			bool useItemDeliverySequence = pi.MustUseItemDeliverySequence(order.ToCusNid);

			// These starting values are what a note on the very first line inherits: sequence 0
			// and Delivery.
			OrderLinePrintInfo.Affinity priorAffinity = OrderLinePrintInfo.Affinity.Delivery;
			int priorDeliverySequence = 0;
			for (int OLIndex = 0; OLIndex < order.OrderLines.Count; OLIndex++)
			{
				OrderLine line = order.OrderLines[OLIndex];
				OrderLinePrintInfo.Affinity printAffinity = GetLineAffinity(line);
				bool isNote = line.ItemNid == 0;
				int lineSequenceNumber;
				if (useItemDeliverySequence)
				{
					if (isNote)
					{
						lineSequenceNumber = noItemSequenceCounter++;
					}
					else
					{
						lineSequenceNumber = pi.GetItemDeliverySequence(line.ItemNid);
					}
				}
				else
				{
					// Without a delivery sequence, the line index is the sequence, so lines keep
					// their entry order.
					lineSequenceNumber = OLIndex;
				}

				//Now that we've sequenced the line we need to decide what sequence to give the note
				if (isNote)
				{
					// A note takes the sequence and affinity of the line just before it, so it
					// prints next to that line. Consecutive notes all end up with the values of
					// the last item line before them. For example, [item A seq 30, note, item B
					// seq 10] gives 30, 30, 10, and the note carries A's affinity.
					lineSequenceNumber = priorDeliverySequence;
					printAffinity = priorAffinity;
				}

				//and log the sequence of the item/note we just printed
				priorDeliverySequence = lineSequenceNumber;
				priorAffinity = printAffinity;

				// OrderLineIndex is the line's position in o.OrderLines at the time of this call,
				// so it only lines up with the lines in that same arrangement.
				var orderLinePrintInfo = new OrderLinePrintInfo {
					Disposition = printAffinity,
					IsNoteLine = isNote,
					OrderLineIndex = OLIndex,
					PrintSequence = lineSequenceNumber
				};

				printInfo.Add(orderLinePrintInfo);
			}

			return printInfo.ToArray();
		}

		/// <summary>
		/// Sorts the order lines in the specified order based on the item delivery 
		/// sequence, if needed.
		/// </summary>
		/// <param name="mobileDownload">Instance of the mobile download that was initialised with
		/// the allitem option.  Mobile databse uses this to decide how much product data has been
		/// returned.</param>
		/// <param name="order">The order whose lines should be sorted.</param>
		/// <remarks>An item delivery sequence applies to every item so we return lines without item numbers
		/// as the highest sequences so that they stay in order and at the end.  This mirrors the service ticket routing device code but in
		/// our case we have not had to accommodate for the possibility that we won't have full item data to check for ItemDeliverySequence.  Since
		/// all data is loaded we can access it directly.
		/// </remarks>
		static void SortByItemDeliverySequenceIfNeeded(
			MobileDownload mobileDownload,
			Order order)
		{
			// return if not using ItemDeliverySequence
			if (!mobileDownload.HandheldRecord.UseItemDeliverySequence)
			{
				return;
			}
			// set no item line sequences ABOVE any item sequence so they stay together at the bottom
			int noItemSequenceCounter = 99999;

			// make copy of order lines
			List<OrderLine> copiedOrderLines = new List<OrderLine>(order.OrderLines);
			// The copied list holds the same OrderLine objects, so these Seq values are also
			// written onto the lines still held by the order. Note lines get 99999, 100000 and so
			// on, in the order they appear.
			foreach (OrderLine line in copiedOrderLines)
			{
				if (line.ItemNid == 0)
				{
					line.Seq = noItemSequenceCounter++;
				}
				else
				{
					line.Seq = mobileDownload.ItemRecord(line.ItemNid).ItemDeliverySequence;
				}
			}

			// sort by seq
			copiedOrderLines.Sort(
				delegate(
					OrderLine x,
					OrderLine y)
				{
					// Equal sequences are ordered by original position, which makes the result
					// stable even though List.Sort is not. For example, two items that both have
					// sequence 5, at positions 1 and 4, keep that order. IndexOf is a linear
					// search, so each comparison costs more as the line count grows.
					int seqCompare = x.Seq.CompareTo(y.Seq);
					return seqCompare != 0 ? seqCompare : order.OrderLines.IndexOf(x).CompareTo(order.OrderLines.IndexOf(y));
				});
			// The sorted copy replaces the order's lines.
			ResetOrderLines(order, copiedOrderLines);
		}

		/// <summary>
		/// Rebuilds the order's lines in the given order. While doing so, list-changed events are
		/// off, price lookups are suppressed and the order is in its constructing state. The
		/// caller's SuppressLookupPrices value is put back afterwards, but list-changed events are
		/// turned on regardless of how they were set before the call.
		/// </summary>
		private static void ResetOrderLines(Order order, List<OrderLine> lines)
		{
			order.OrderLines.RaiseListChangedEvents = false;
			bool suppressLookupPrices = order.SuppressLookupPrices;
			order.SuppressLookupPrices = true;
			order.SetStateOfConstructionToConstructing();
			order.ClearOrderLines();
			// add them iteratively
			foreach (OrderLine line in lines)
			{
				order.AddOrderLine(line);
			}
			order.EndConstructor(false);
			order.SuppressLookupPrices = suppressLookupPrices;
			order.OrderLines.RaiseListChangedEvents = true;
		}
		#endregion -- Logic For Picking Individual print methods from global options and customer settings

		/// <summary>
		/// Loads all payments once and shares them across every order. Select is deferred, so each
		/// order is spooled only as Merge enumerates the sequence.
		/// </summary>
		public static PrintRequest SpoolReviewInvoices(
			MobileCache mobileCache,
			PrintInfo pi,
			IEnumerable<Order> orders)
		{
			MobilePayment[] allPayments = mobileCache.GetAllPayments().ToArray();
			IEnumerable<PrintRequest> reqs
				= orders.Select(order
					=> SpoolReviewInvoice(
						mobileCache,
						pi,
						order,
						allPayments));

			return PrintRequest.Merge(reqs, pi);
		}

		/// <summary>
		/// Loads the full payment list on every call. For a batch, SpoolReviewInvoices loads it
		/// once instead.
		/// </summary>
		public static PrintRequest SpoolReviewInvoice(
			MobileCache mobileCache,
			PrintInfo printInfo,
			Order order)
		{
			MobilePayment[] allPayments = mobileCache.GetAllPayments().ToArray();
			return SpoolReviewInvoice(
				mobileCache,
				printInfo,
				order,
				allPayments);
		}

		/// <summary>
		/// Finds the payment applies for this order number and derives this order's payment list
		/// from allPayments and those applies, then spools a review invoice with it.
		/// </summary>
		private static PrintRequest SpoolReviewInvoice(
			MobileCache mobileCache,
			PrintInfo printInfo,
			Order order,
			ICollection<MobilePayment> allPayments)
		{
			//IMP These are NOT real payments. Even though we use the MobilePayment object and a list of MobilePayment objects.
			//These are payments that we have pulled out of the the mobile database to cleverly fake out a credit from a payment apply.
			//That credit is for the balance we used in this order. It will have a negative mobile payment number.

			CusPaymentApply[] apps = mobileCache.GetPaymentApplies(new int[]{order.OrderNumber}).ToArray();
			List<MobilePayment> p = GetFakePaymentsForOrder(allPayments, apps).ToList();
			// we don't care here if it IsOff or didn't print so just return the built PrintRequest.
			return SpoolInvoice(
				printInfo,
				order,
				p,
				true);
		}

		/// <summary>
		/// Spools and prints each order straight away, using mobileCache.GetPayments for the order
		/// rather than the payment list the SpoolReviewInvoice path builds. If the first order
		/// fails, its result is returned at once and failedPrints is left untouched. A later
		/// failure adds the order to failedPrints and the loop carries on. The method returns null
		/// when the loop finishes, including for an empty sequence and when some later orders
		/// failed, so callers must also inspect failedPrints.
		/// </summary>
		public static PrintResult PrintReviewInvoices(
			MobileCache mobileCache,
			PrintInfo pi,
			IEnumerable<Order> orders,
			List<Order> failedPrints)
		{
			bool singleOrder = false;
			foreach (Order order in orders)
			{
				List<MobilePayment> payments = mobileCache.GetPayments(order.OrderNumber);
				PrintRequest reviewInvoicePrintRequest
					= SpoolInvoice(pi, order, payments, true);
				PrintResult printStatus = reviewInvoicePrintRequest.Print();
				if (!printStatus.Result)
				{
					if (!singleOrder)
						return printStatus;

					failedPrints.Add(order);
				}
				else
				{
					// The one-second pause happens only after a successful print.
					Thread.Sleep(1000);
				}

				singleOrder = true;
			}

			return null;
		}

		#region ThermalPalletBreakdown Operations

		/// <summary>
		/// Spooling is deferred until PrintRequest.Merge enumerates the requests.
		/// </summary>
		public static PrintRequest SpoolPalletBreakdowns(
			PrintInfo pi,
			IEnumerable<Order> orders)
		{
			IEnumerable<PrintRequest> reqs = orders.Select(order => SpoolPalletBreakdown(pi, order));

			return PrintRequest.Merge(reqs, pi);
		}

		/// <summary>
		/// Same flow as PrintReviewInvoices: a failure on the first order returns its result, later
		/// failures go into failedPrints, and completion returns null.
		/// </summary>
		public static PrintResult PrintPalletBreakdowns(
			PrintInfo pi,
			IEnumerable<Order> orders,
			List<Order> failedPrints)
		{
			bool singleOrder = false;
			foreach (Order order in orders)
			{
				PrintRequest reviewInvoicePrintRequest = SpoolPalletBreakdown(pi, order);
				PrintResult printStatus = reviewInvoicePrintRequest.Print();
				if (!printStatus.Result)
				{
					if (!singleOrder)
						return printStatus;

					failedPrints.Add(order);
				}
				else
				{
					Thread.Sleep(1000);
				}

				singleOrder = true;
			}

			return null;
		}

		#endregion

		/// <summary>
		/// Spools the route card and prints it straight away, returning the printer result.
		/// </summary>
		public static PrintResult PrintRouteCard(MobileCache cache, PrintInfo pi, Order order)
		{
			PrintRequest request = SpoolRouteCard(cache, pi, order);
			PrintResult result = request.Print();
			return result;
		}

		/// <summary>
		/// Clears AdditionalFees on every line. Then, for each shipped item line that is neither
		/// discount-only nor used on a service ticket, it adds UnitDisc × QtyShipped from the
		/// discount-only lines that immediately follow for the same item. Only negative discounts
		/// are added. For example, -0.50 × 4 and -1.00 × 2 give -4.00. Discount-only lines
		/// themselves are left at 0.
		/// </summary>
		public static void SumAdditionalFees(Order o)
		{
			for (int i = 0; i < o.OrderLines.Count; i++)
			{
				var ol = o.OrderLines[i];
				ol.AdditionalFees = 0;

				// don't show additional drum fees on service order lines
				if (ol.ItemNid != 0
					&& !ol.IsDiscountOnlyLine
					&& !ol.IsUsedOnServiceTicket
					&& ol.QtyShipped != 0)
				{
					// The scan stops at the first following line with a different item or one that
					// is not discount-only. A positive-discount line inside the run is skipped but
					// does not end the scan.
					for (int j = o.OrderLines.IndexOf(ol) + 1;
						j < o.OrderLines.Count
						&& o.OrderLines[j].ItemNid == ol.ItemNid
						&& o.OrderLines[j].IsDiscountOnlyLine;
						j++)
					{
						if (o.OrderLines[j].UnitDisc < 0)
						{
							// add not assignment
							ol.AdditionalFees += o.OrderLines[j].UnitDisc * o.OrderLines[j].QtyShipped;
						}
					}
				}
			}
		}

		#region ThermalInvoices

		/// <summary>
		/// Passes no forced format and no forced pallet flag, so both are looked up from settings.
		/// </summary>
		public static PrintRequest SpoolInvoice(
			PrintInfo pi,
			Order order,
			List<MobilePayment> p,
			bool IsReviewInvoice)
		{
			return SpoolInvoice(pi, order, p, IsReviewInvoice, null, null);
		}

		/// <summary>
		/// Pallet info needs three things: the customer setting, a bulk order, and an order that is
		/// not off-truck.
		/// </summary>
		public static bool GetIncludePalletInfoFlag(PrintInfo pi, Order o)
		{
			return pi.MustPrintPalletInfoOnInvoice(o.ToCusNid)
				// on bulk orders only
				&& o.IsBulkOrder
				// not off truck
				&& !o.IsOffTruck;
		}

		public static PrintRequest SpoolInvoice(
			PrintInfo pi,
			Order order,
			List<MobilePayment> p,
			bool IsReviewInvoice,
			eHandheldInvoiceFormat? forcedHandheldInvoiceFormat,
			bool? forcedIncludePalletInfo)
		{
			// When auto-line merging is enabled, the order returned by
			// CloneWithLinesMergingAutoLinesNoRecompute is used from here on. That order, not the
			// one passed in, is the one prepared, generated and attached to the request.
			Order invoiceOrder = pi.PrintMergeAutoLinesOnHandheldInvoices ? Order.CloneWithLinesMergingAutoLinesNoRecompute(order) : order;

			// A non-null forced value overrides the format looked up for the customer and company,
			// and the same applies to the pallet flag below.
			eHandheldInvoiceFormat handheldInvoiceFormat =
				forcedHandheldInvoiceFormat ?? pi.GetHandheldInvoiceFormat(invoiceOrder.ToCusNid, invoiceOrder.CompanyNid);

			bool includePalletInfo =
				forcedIncludePalletInfo ?? GetIncludePalletInfoFlag(pi, invoiceOrder);

			return SpoolInvoice(pi, invoiceOrder, p, IsReviewInvoice, handheldInvoiceFormat, includePalletInfo);
		}

		public static PrintRequest SpoolInvoice(
			PrintInfo pi,
			Order o,
			List<MobilePayment> p,
			bool IsReviewInvoice,
			eHandheldInvoiceFormat invoiceFormat,
			bool includePalletInfo)
		{
			// Written onto the shared PrintInfo before generation and left set after the method
			// returns.
			pi.IsReviewInvoice = IsReviewInvoice;

			o.PutBuyXGetYOnTwoLines();
			// Fees are summed on the line layout produced by the buy-X-get-Y split.
			SumAdditionalFees(o);

			// we need to sort the order lines AND we need to know if we need to print
			// a note or item line based on the affinities of the orderlines and the
			// customer's delivery sequence

			pi.OrderLinePrintSequence = GetSortedPrintSequenceInfo(pi, o);

			if (IsReviewInvoice)
				pi.AddSessionLogEntry("Printing review invoice");
			else
				pi.AddSessionLogEntry("Printing final invoice");

			PrintReport r = new PrintReport(PrintReportType.Invoice);
			PrintRequest req;

			// Several formats share one generator class. Some formats also pass extra arguments,
			// such as the format itself or fixed flags, to that generator.
			switch (invoiceFormat)
			{
				// These two formats use ThermalInvoiceDefaultFormat2. Any format not listed falls
				// to ThermalInvoiceDefaultFormat in the default branch.
				case eHandheldInvoiceFormat.DefaultFormat:	// default
				case eHandheldInvoiceFormat.OCSDefaultFormat:
					new ThermalInvoiceDefaultFormat2().Generate(r, pi, o, p);
					break;
				case eHandheldInvoiceFormat.StoneBrewing:
					new ThermalInvoiceStone().Generate(r, pi, o, p);
					break;
				case eHandheldInvoiceFormat.JBZalriroFormat:
				case eHandheldInvoiceFormat.OCSZalriro:
				case eHandheldInvoiceFormat.OCSZalriroWfcrUpc:
					// Only OCSZalriroWfcrUpc passes true here. The other two Zalriro formats in
					// this case, and TJZalriro below, pass false.
					new ThermalInvoiceZalriroFormat().Generate(r, pi, o, p, invoiceFormat == eHandheldInvoiceFormat.OCSZalriroWfcrUpc);
					break;

				case eHandheldInvoiceFormat.Wash2Line:
					new ThermalInvoiceTwoLineUPC().Generate(r, pi, o, p, invoiceFormat);
					break;

				case eHandheldInvoiceFormat.StoneSingleLine:
					new ThermalInvoiceSingleLineNoUpc().Generate(r, pi, o, p);
					break;

				case eHandheldInvoiceFormat.StoneSLRetailAbove1:
					new ThermalInvoiceSingleLineNoUpcRetailPrice().Generate(r, pi, o, p);
					break;

				case eHandheldInvoiceFormat.MerlinWash2Line:
					new ThermalInvoiceTwoLineDiscountUPC().Generate(r, pi, o, p);
					break;
				case eHandheldInvoiceFormat.ARA2Line:
					new ThermalInvoiceTwoLineDiscountUPC().Generate(r, pi, o, p);
					break;
				case eHandheldInvoiceFormat.LabelledWash2Line:
				case eHandheldInvoiceFormat.LabelledWash2LineNoWFCR:
					new ThermalInvoiceTwoLineDiscountUPC().Generate(r, pi, o, p);
					break;
				case eHandheldInvoiceFormat.ALTALIX:
					new ThermalInvoiceZalriroALTALIX().Generate(r, pi, o, p);
					break;
				case eHandheldInvoiceFormat.Peerless:
					new ThermalInvoicePeerlessFormat().Generate(r, pi, o, p);
					break;
				case eHandheldInvoiceFormat.Ohio:
					ThermalInvoiceOhioFormat.Generate(r, pi, o, p);
					break;
				case eHandheldInvoiceFormat.WashNetNoItem2Line:
					new ThermalInvoiceSingleLineNoItemNoUpcNet().Generate(r, pi, o, p);
					break;
				case eHandheldInvoiceFormat.TJZalriro:
					new ThermalInvoiceZalriroFormat().Generate(r, pi, o, p, false);
					break;
				case eHandheldInvoiceFormat.CSO:
					new ThermalInvoiceNetByClass().Generate(r, pi, o, p);
					break;
				case eHandheldInvoiceFormat.SingleLineUPCByPack:
					new ThermalInvoiceSingleLineUPCByPack().Generate(r, pi, o, p);
					break;
				case eHandheldInvoiceFormat.TwoLineUPCByPack:
					new ThermalInvoiceTwoLineUPCByPack().Generate(r, pi, o, p);
					break;
				case eHandheldInvoiceFormat.TwoLineUPCByPackNoPrice:
					new ThermalInvoiceTwoLineUPCByPackNoPrice().Generate(r, pi, o, p);
					break;
				case eHandheldInvoiceFormat.PackNetSingleLine:
					new ThermalInvoiceSingleLineNoItemNoUpcNetWithBottles().Generate(r, pi, o, p);
					break;
				case eHandheldInvoiceFormat.PackNetTwoLine:
					new ThermalInvoiceTwoLineUPCWithBottles().Generate(r, pi, o, p);
					break;
				case eHandheldInvoiceFormat.TwoLineWfcrUpc:
					new ThermalInvoiceTwoLineUPCByPack().Generate(r, pi, o, p);
					break;
				case eHandheldInvoiceFormat.PackNetOptionUpcOptionItemNum:
					new ThermalInvoicePackNetOptionUpcOptionItemNum().Generate(r, pi, o, p, false);
					break;
				case eHandheldInvoiceFormat.PackNetOptionUpcOptionItemNumNoBtl:
					new ThermalInvoicePackNetOptionUpcOptionItemNum().Generate(r, pi, o, p, true);
					break;
				case eHandheldInvoiceFormat.Evvofen:
					// The three Evvofen formats share one generator and differ only in the two
					// flags passed: (false, false), (true, false) and (false, true).
					new ThermalInvoiceEvvofenFormat().Generate(r, pi, o, p, false, false);
					break;
				case eHandheldInvoiceFormat.EvvofenFormatNoBottle:
					new ThermalInvoiceEvvofenFormat().Generate(r, pi, o, p, true, false);
					break;
				case eHandheldInvoiceFormat.EvvofenFormatUsat:
					new ThermalInvoiceEvvofenFormat().Generate(r, pi, o, p, false, true);
					break;
				case eHandheldInvoiceFormat.Wash2LineTipWfcrql:
					new ThermalInvoiceTwoLineUPC().Generate(r, pi, o, p, invoiceFormat);
					break;
				case eHandheldInvoiceFormat.Wash2LineTipWfcrqlNoWFCR:
					new ThermalInvoiceTwoLineUPC().Generate(r, pi, o, p, invoiceFormat);
					break;
				default:
					new ThermalInvoiceDefaultFormat().Generate(r, pi, o, p);
					break;
			}

			// The bulk and off-truck checks are repeated here, so even a forced true does not add
			// pallet info to non-bulk or off-truck orders.
			if (includePalletInfo
					&& o.IsBulkOrder
					&& !o.IsOffTruck)
				PrintPalletInfo(pi, o, r);

			// The disclaimer is prepended after the body is generated, so it appears ahead of the
			// invoice content.
			if (pi.IsPreDelivery)
				PrependPreDeliveryDisclaimer(r, o);

			req = new PrintRequest(pi, r, "Invoice");
			req.Order = o;
			// The signature is printed only on final invoices, not on review copies.
			req.PrintSignatureOnOrder = !IsReviewInvoice;

			// Undoes the two-line split made at the start, after the report has been built.
			o.PutBuyXGetYOnOneLine();
			return req;
		}

		#endregion //ThermalInvoices

		#region ThermalTruckOS

		public static PrintRequest SpoolInventoryOverShortByCategory(
			int trkNid,
			PrintInfo pi,
			TruckLevels truckLevels,
			TruckLevels.eFilter currentFilter,
			TruckLevels.eSort currentSort,
			bool useSingleLineFormat)
		{
			// The ByCategory and AsDisplayed variants differ only in which generator method they
			// call. Filter, sort and single-line choice are passed through unchanged.
			return new ThermalTruckOS().GenerateByCategory(trkNid, pi, truckLevels, currentFilter, currentSort, useSingleLineFormat);
		}

		public static PrintRequest SpoolInventoryOverShortAsDisplayed(
			int trkNid,
			PrintInfo pi,
			TruckLevels truckLevels,
			TruckLevels.eFilter currentFilter,
			TruckLevels.eSort currentSort,
			bool useSingleLineFormat)
		{
			return new ThermalTruckOS().GenerateAsDisplayed(trkNid, pi, truckLevels, currentFilter, currentSort, useSingleLineFormat);
		}

		#endregion //ThermalTruckOS

		#region ThermalTruckLevel

		public static PrintRequest SpoolInventoryLevelsAsDisplayed(
			int trkNid,
			PrintInfo pi,
			TruckLevels truckLevels,
			TruckLevels.eFilter currentFilter,
			TruckLevels.eSort currentSort,
			bool useSingleLineFormat)
		{
			return new ThermalTruckLevel().GenerateAsDisplayed(trkNid, pi, truckLevels, currentFilter, currentSort, useSingleLineFormat);
		}

		public static PrintRequest SpoolInventoryLevelsByCategory(
			int trkNid,
			PrintInfo pi,
			TruckLevels truckLevels,
			TruckLevels.eFilter currentFilter,
			TruckLevels.eSort currentSort,
			bool useSingleLineFormat)
		{
			return new ThermalTruckLevel().GenerateByCategory(trkNid, pi, truckLevels, currentFilter, currentSort, useSingleLineFormat);
		}

		#endregion //ThermalTruckLevel

		public static PrintRequest SpoolReturnAndAdjustmentReasons(
			PrintInfo pi,
			ICollection<OrderLine> orderLines)
		{
			return new ThermalReturnAndAdjustments().Generate(pi, orderLines);
		}

		public static PrintRequest SpoolThermalPicklists(
			PrintInfo pi,
			IEnumerable<Order> orders)
		{
			var employeeName = pi.CurrentEmployeeRecName;
			// The employee name is read once and shared by every picklist. Generation is deferred
			// until Merge enumerates the sequence.
			var reqs = orders.Select(o => ThermalPickList.Generate(pi, o, employeeName));
			var req = PrintRequest.Merge(reqs, pi);
			return req;
		}

		public static PrintRequest SpoolOrderPicklist(PrintInfo pi, Order o)
		{
			PrintRequest req = ThermalPickList.Generate(pi, o, pi.CurrentEmployeeRecName);
			return req;
		}

		public static PrintRequest SpoolOffInvoiceReceipt(PrintInfo pi, params MobilePayment[] payments)
		{
			// With params, callers may pass any number of payments, including none.
			return new ThermalPaymentReceipt().Generate(pi, payments);
		}

		#region ThermalTruckPreorder

		public static PrintRequest SpoolInventoryPreorder(
			MobileCache cache,
			PrintInfo pi,
			MobileDatabase.Download.Truck truck,
			ItemTransfer t,
			bool PrintSortedByCategories)
		{
			// Maps the flag to a print preference. The operation is always Preorder and the
			// truck's RecNid is cast to int.
			var preference = PrintSortedByCategories
			                 	? MobilePrinting.Common.TruckPreorderPrintPreference.PrintSortedByCategory
			                 	: MobilePrinting.Common.TruckPreorderPrintPreference.PrintAsIs;

			return new ThermalTruckPreorder().Generate(
				cache,
				pi,
				t,
				(int)truck.RecNid,
				eMobileInventoryOperation.Preorder,
				preference);
		}

		#endregion //ThermalTruckPreorder

		#region ThermalTruckCount

		public static PrintRequest SpoolCountWorksheet(
			MobileCache mobileCache,
			PrintInfo pi,
			TruckCount count)
		{
			return new ThermalTruckWorksheet().Generate(mobileCache, pi, count, count.TrkNid);
		}

		public static PrintRequest SpoolCurrentCounts(PrintInfo pi, TruckCount count, bool bIsCheckOutCount)
		{
			// Passes no supervisor employee.
			return SpoolCurrentCounts(pi, count, bIsCheckOutCount, null);
		}

		public static PrintRequest SpoolCurrentCounts(PrintInfo pi, TruckCount count, bool bIsCheckOutCount, int? supervisorEmpNid)
		{
			return new ThermalTruckCount().Generate(pi, count, count.TrkNid, bIsCheckOutCount, supervisorEmpNid);
		}

		#endregion //ThermalTruckCount

		#region ThermalVendRecap

		public static PrintRequest SpoolVendServiceRecap(MobileCache mobileCache, PrintInfo pi, VendTicket[] tickets)
		{
			return new ThermalVendServiceRecap().Generate(mobileCache, pi, tickets);
		}

		/// <summary>
		/// This is an iterator, so nothing is built until it is enumerated. Each request is created
		/// as the caller asks for the next one, and pi.TruckMaterials is read when enumeration
		/// starts. Tickets with no vend fills produce no request.
		/// </summary>
		public static IEnumerable<PrintRequest> SpoolCustomerVendInvoices(PrintInfo pi, VendTicket[] tickets)
		{
			TruckMaterials currentMaterials = pi.TruckMaterials;
			foreach (VendTicket curTicket in tickets)
			{
				if (!curTicket.GetVendFills().Any()) continue;

					PrintReport report = new PrintReport(PrintReportType.VendCustomerInvoice);
					// The logo layout is loaded only when a logo definition is set, using that
					// name plus ".prn".
					if (pi.VendServiceTransactionLogoDef != null)
						report.LoadXml(pi.VendServiceTransactionLogoDef + ".prn");
					report.SubTitleText = Common.GetFormattedDateTime(curTicket.TimeOfService);
					report.CurrentAppendingLine(Common.GetFormattedWidthDataWithExtender("CUSTOMER TICKET COPY", 40));

					// Sections are appended in this fixed order, from general information down to
					// the footer.
					Common.AppendVendTicketGeneralInformation(report, pi, curTicket);
					Common.AppendVendTicketCustomerInformation(report, pi, curTicket);
					Common.AppendVendTicketEquipmentInformation(report, pi, curTicket);
					Common.AppendVendTicketServiceInformation(report, currentMaterials, curTicket);
					Common.AppendVendTicketSignatureInformation(report, curTicket);
					Common.AppendVendTicketFooterInformation(report, pi, curTicket);

					// Each request is rotated 180 degrees.
					PrintRequest req = new PrintRequest(pi, report, "Customer Vend Invoice") { Rotation = PrintConfigCF.Orientation.OneEighty };

					yield return req;
			}
		}

		public static PrintRequest SpoolReceipt(MobileCache mobileCache, PrintInfo pi, ItemTransfer t, eMobileInventoryOperation operation, bool PrintSortedByCategories)
		{
			MobilePrinting.Common.TruckPreorderPrintPreference preference =
				PrintSortedByCategories
				? MobilePrinting.Common.TruckPreorderPrintPreference.PrintSortedByCategory
				: MobilePrinting.Common.TruckPreorderPrintPreference.PrintAsIs;

			// The receipt is stamped with the current time at spooling, not at printing.
			return new ThermalItemTransfer().Generate(mobileCache, pi, t, operation, System.DateTime.Now, preference);
		}

		public static PrintRequest SpoolReceipt(MobileCache mobileCache, PrintInfo pi, ItemTransfer t, eMobileInventoryOperation operation, SignatureVector[] checkerSignature, SignatureVector[] driverSignature, bool printSortedByCategories)
		{
			// The signatures are attached to the request after spooling.
			PrintRequest req = SpoolReceipt(mobileCache, pi, t, operation, printSortedByCategories);
			req.TruckInventoryCheckerSignature = checkerSignature;
			req.TruckInventoryDriverSignature = driverSignature;
			return req;
		}

		public static PrintRequest SpoolCashBags(MobileCache mobileCache, PrintInfo pi, VendTicket[] tickets)
		{
			return new ThermalCashBagRecap().Generate(mobileCache, pi, tickets);
		}

		public static PrintRequest SpoolVendCollectionRecap(MobileCache mobileCache, PrintInfo pi)
		{
			// Vend tickets are gathered from every mobile upload.
			VendTicket[] tickets = mobileCache.AllMobileUploads.SelectMany(x => x.VendTickets).ToArray();

			int ticketCount = 0;
			decimal totalCash = 0, totalCheck = 0, totalCreditCard = 0;
			foreach (MobileUpload upload in mobileCache.AllMobileUploads)
			{
				foreach (OrderBlob order in upload.Orders)
					ticketCount++;

				foreach (MobilePayment payment in upload.RecordedPayments)
				{
					// Cash and check payments have their own totals, and every other payment type
					// goes into the credit card total. For example, cash 10, check 5 and one other
					// payment of 3 give 10, 5 and 3.
					switch (payment.PaymentType)
					{
						case ePaymentType.Cash:
							totalCash += payment.PaymentAmount;
							break;
						case ePaymentType.Check:
							totalCheck += payment.PaymentAmount;
							break;
						default:
							totalCreditCard += payment.PaymentAmount;
							break;
					}
				}
			}

			// The truck number comes from the downloaded handheld record.
			int trkNid = mobileCache.MobileDownload.HandheldRecord.TrkNid;
			PrintRequest req = new ThermalVendCollectionRecap().Generate(trkNid, pi, tickets, ticketCount, totalCash, totalCheck, totalCreditCard);
			return req;
		}

		#endregion //ThermalVendRecap
	}
}
