/*
 * Converts an Order and its OrderLines to and from a compact TokenBlob string, where each field is
 * a one-character token code plus a value and many less common fields are packed as
 * comma-separated commands under the single CommaCommand token. ToBlob writes the order header
 * first, then for each line its changed or optional values followed by the ItemNid token, which
 * closes that line. FromBlob walks the tokens in the same order: it applies header values to the
 * Order and holds per-line values in locals until an ItemNid token builds an OrderLine from them.
 * Some line values are written only when they differ from the previous line, so the parser keeps
 * them until they are replaced; flags and optional values are reset after each line.
 * GetOrderNumber, GetOrderType and ExtractSignatureVectorStrings read single values from a blob
 * without building an Order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using sollevik;
using sollevik.PricingLogic;

namespace MobileDatabase.Upload
{
	/// <summary>
	/// Holds no state of its own: every method works only on its arguments. ToBlob and FromBlob
	/// must agree on each token's code, precision, encoding and position in the stream, so any
	/// change to one side needs the matching change on the other.
	/// </summary>
	public static class MobileOrderParser
	{
		#region ToBlob

		/// <summary>
		/// Appends tokens to one TokenBlob in a fixed order: header fields, then comma commands,
		/// then the lines. Most zero, false, MinValue, null or empty header values are skipped, so
		/// FromBlob's defaults stand in for them. OrderType, the five ship address fields,
		/// IsCoopDeliveryPoint, DeliverySequence, the two SalesTaxState commands and OrderDEXStatus
		/// are always written.
		/// </summary>
		public static string ToBlob(Order order)
		{
			TokenBlob t = new TokenBlob();

			// A zero CompanyNid is not written, and FromBlob then falls back to its default of 1,
			// so a CompanyNid of 0 parses back as 1.
			if(order.CompanyNid != 0)
			{
				t.AddInt((char)eToken.CompanyNid, order.CompanyNid);
			}
			// Order number is unknown so not output unless non zero.
			if(order.OrderNumber != 0)
			{
				t.AddInt((char)eToken.OrderNumber, order.OrderNumber);
			}
			// Record nids are written with AddRecNid and read back with GetRecNid. Plain integers
			// use AddInt and IntValue, and each token must keep using the same pair on both sides.
			if(order.WhseNid != 0)
			{
				t.AddRecNid((char)eToken.WhseNid, order.WhseNid);
			}
			if(order.TrkNid != 0)
			{
				t.AddRecNid((char)eToken.TrkNid, order.TrkNid);
			}
			if(order.ToCusNid != 0)
			{
				t.AddRecNid((char)eToken.CusNid, order.ToCusNid);
			}
			if(order.PushOffDate != DateTime.MinValue)
			{
				// Only the date part survives: FromBlob reads this string back with
				// DateTime.ParseExact using the same yyyy-MM-dd pattern.
				t.AddString((char)eToken.PushOffDate, order.PushOffDate.ToString("yyyy-MM-dd"));
			}
			if(order.PromoDate != null)
			{
				// PromoDate is nullable and is written only when it has a value. FromBlob parses
				// the yyyyMMdd field and casts it to ShortDate.
				t.AddString((char)eToken.CommaCommand, string.Format("PromoDate,{0:yyyyMMdd}", order.PromoDate.Value));
			}
			// Each status timestamp becomes a command made of the name, a yyyyMMdd:HHmmss stamp
			// and the user nid. The colon inside the stamp keeps date and time in one comma field,
			// so the parser finds the stamp in the second field and the nid in the third.
			if(order.AuthenticatedDate != DateTime.MinValue)
			{
				t.AddString((char)eToken.CommaCommand, string.Format("Authenticated,{0:yyyyMMdd:HHmmss},{1}", order.AuthenticatedDate, order.AuthenticatedByNid));
			}
			if(order.DeliveredDate != DateTime.MinValue)
			{
				t.AddString((char)eToken.CommaCommand, string.Format("Delivered,{0:yyyyMMdd:HHmmss},{1}", order.DeliveredDate, order.DeliveredByNid));
			}
			if(order.DeliveryDocumentDate != DateTime.MinValue)
			{
				t.AddString((char)eToken.CommaCommand, string.Format("DeliveryDocument,{0:yyyyMMdd:HHmmss},{1}", order.DeliveryDocumentDate, order.DeliveryDocumentByNid));
			}
			if(order.DispatchedDate != DateTime.MinValue)
			{
				t.AddString((char)eToken.CommaCommand, string.Format("Dispatched,{0:yyyyMMdd:HHmmss},{1}", order.DispatchedDate, order.DispatchedByNid));
			}
			if(order.EdiInvoiceDate != DateTime.MinValue)
			{
				t.AddString((char)eToken.CommaCommand, string.Format("EdiInvoice,{0:yyyyMMdd:HHmmss},{1}", order.EdiInvoiceDate, order.EdiInvoiceByNid));
			}
			if(order.EdiPaymentDate != DateTime.MinValue)
			{
				t.AddString((char)eToken.CommaCommand, string.Format("EdiPayment,{0:yyyyMMdd:HHmmss},{1}", order.EdiPaymentDate, order.EdiPaymentByNid));
			}
			if(order.EdiShipNoticeDate != DateTime.MinValue)
			{
				t.AddString((char)eToken.CommaCommand, string.Format("EdiShipNotice,{0:yyyyMMdd:HHmmss},{1}", order.EdiShipNoticeDate, order.EdiShipNoticeByNid));
			}
			if(order.EnteredDate != DateTime.MinValue)
			{
				t.AddString((char)eToken.CommaCommand, string.Format("Entered,{0:yyyyMMdd:HHmmss},{1}", order.EnteredDate, order.EnteredByNid));
			}
			if(order.FollowupInvoiceDate != DateTime.MinValue)
			{
				t.AddString((char)eToken.CommaCommand, string.Format("FollowupInvoice,{0:yyyyMMdd:HHmmss},{1}", order.FollowupInvoiceDate, order.FollowupInvoiceByNid));
			}
			if(order.LoadedDate != DateTime.MinValue)
			{
				t.AddString((char)eToken.CommaCommand, string.Format("Loaded,{0:yyyyMMdd:HHmmss},{1}", order.LoadedDate, order.LoadedByNid));
			}
			if(order.OrderedDate != DateTime.MinValue)
			{
				// Ordered carries only the stamp and no user nid, and the parser reads only its
				// second field.
				t.AddString((char)eToken.CommaCommand, string.Format("Ordered,{0:yyyyMMdd:HHmmss}", order.OrderedDate));
			}
			if(order.PalletizedDate != DateTime.MinValue)
			{
				t.AddString((char)eToken.CommaCommand, string.Format("Palletized,{0:yyyyMMdd:HHmmss},{1}", order.PalletizedDate, order.PalletizedByNid));
			}
			if(order.PickListDate != DateTime.MinValue)
			{
				t.AddString((char)eToken.CommaCommand, string.Format("PickList,{0:yyyyMMdd:HHmmss},{1}", order.PickListDate, order.PickListByNid));
			}
			if(order.ShippedDate != DateTime.MinValue)
			{
				// Like Ordered, Shipped carries no user nid.
				t.AddString((char)eToken.CommaCommand, string.Format("Shipped,{0:yyyyMMdd:HHmmss}", order.ShippedDate));
			}
			if(order.StagedDate != DateTime.MinValue)
			{
				t.AddString((char)eToken.CommaCommand, string.Format("Staged,{0:yyyyMMdd:HHmmss},{1}", order.StagedDate, order.StagedByNid));
			}
			if(order.VerifiedDate != DateTime.MinValue)
			{
				t.AddString((char)eToken.CommaCommand, string.Format("Verified,{0:yyyyMMdd:HHmmss},{1}", order.VerifiedDate, order.VerifiedByNid));
			}
			if(order.VoidedDate != DateTime.MinValue)
			{
				t.AddString((char)eToken.CommaCommand, string.Format("Voided,{0:yyyyMMdd:HHmmss},{1}", order.VoidedDate, order.VoidedByNid));
			}
			if(order.DoNotOptimizePalletsWithLayerRounding)
			{
				// Written with an explicit field; FromBlob sets the flag only when that field is
				// exactly "1".
				t.AddString((char)eToken.CommaCommand, "DoNotOptimizePalletsWithLayerRounding,1");
			}
			if(order.DrvEmpNid != 0)
			{
				t.AddRecNid((char)eToken.DriverNid, order.DrvEmpNid);
			}
			if(order.SlsEmpNid != 0)
			{
				t.AddRecNid((char)eToken.SlsEmpNid, order.SlsEmpNid);
			}
			if(order.PaymentTermsNid != 0)
			{
				t.AddRecNid((char)eToken.PaymentTermsNid, order.PaymentTermsNid);
			}
			// Boolean header flags are written as int 1 only when true and read back with
			// BoolValue. When the token is missing, the Order keeps its constructor default.
			if(order.IsTaxable)
			{
				t.AddInt((char)eToken.TaxableFlag, 1);
			}
			if(order.UsedCombinedForm)
			{
				t.AddInt((char)eToken.UsedCombinedForm, 1);
			}
			if(order.IsEft)
			{
				t.AddInt((char)eToken.EFTFlag, 1);
			}
			if(order.IsCharge)
			{
				t.AddInt((char)eToken.IsChargeFlag, 1);
			}
			if(order.IsBulkOrder)
			{
				t.AddInt((char)eToken.IsBulkOrderFlag, 1);
			}
			// Free-text header fields are written only when non-empty, so on parse a null and an
			// empty string both leave the Order's own default.
			if(!string.IsNullOrEmpty(order.PoNumber))
			{
				t.AddString((char)eToken.PONum, order.PoNumber);
			}
			if(!string.IsNullOrEmpty(order.TakenFrom))
			{
				t.AddString((char)eToken.PlacedWith, order.TakenFrom);
			}
			if(!string.IsNullOrEmpty(order.InvoiceNote))
			{
				t.AddString((char)eToken.DeliveryNote, order.InvoiceNote);
			}
			if(!string.IsNullOrEmpty(order.PackNote))
			{
				t.AddString((char)eToken.PackNote, order.PackNote);
			}
			if(!string.IsNullOrEmpty(order.SerializedItems))
			{
				t.AddString((char)eToken.SerializedItems, order.SerializedItems);
			}
			if(order.OffInvoiceDiscPct != 0)
			{
				// The discount percent travels as a plain integer and is read back with IntValue.
				t.AddInt((char)eToken.OffInvoiceDiscPct, order.OffInvoiceDiscPct);
			}
			if(order.DiscountAmt != 0)
			{
				// These money amounts use four decimal places, and FromBlob reads each of these
				// tokens with Decimal4Value. Writer and reader must use the same precision for the
				// value to survive the round trip.
				t.AddDecimal4((char)eToken.DiscountAmt, order.DiscountAmt);
			}
			if(order.SalesTax != 0)
			{
				// FromBlob does not assign the tax components as it reads them. It collects them
				// in locals and passes them together to Order.SetSalesTax once all tokens are
				// read.
				t.AddDecimal4((char)eToken.TotalTax, order.SalesTax);
			}
			if(order.SalesTaxCounty != 0)
			{
				t.AddDecimal4((char)eToken.SalesTaxCounty, order.SalesTaxCounty);
			}
			if(order.SalesTaxState != 0)
			{
				t.AddDecimal4((char)eToken.SalesTaxState, order.SalesTaxState);
			}
			if(order.SalesTaxLocal != 0)
			{
				t.AddDecimal4((char)eToken.SalesTaxLocal, order.SalesTaxLocal);
			}
			if(order.SalesTaxCity != 0)
			{
				t.AddDecimal4((char)eToken.SalesTaxCity, order.SalesTaxCity);
			}
			if(order.SalesTaxWholesale != 0)
			{
				t.AddDecimal4((char)eToken.SalesTaxWholesale, order.SalesTaxWholesale);
			}
			if(order.TotalFreight != 0)
			{
				t.AddDecimal4((char)eToken.TotalFreight, order.TotalFreight);
			}
			if(order.IsExistingOrder)
			{
				t.AddInt((char)eToken.IsExistingOrder, 1);
			}
			if(order.PrintedReviewInvoice)
			{
				t.AddInt((char)eToken.PrintedReviewInvoice, 1);
			}
			// OrderType is always written. GetOrderType throws without it, and FromBlob needs it
			// before the first line to choose parent defaults and the presell sell-status check.
			t.AddInt((char)eToken.OrderType, (int)order.OrderType);
			// These status flags come before the lines. FromBlob reads order.IsVoided at every
			// ItemNid, so VoidedStatus must already have been parsed when the lines arrive.
			if(order.HeldStatus)
			{
				t.AddInt((char)eToken.HeldStatus, 1);
			}
			if(order.IsVoided)
			{
				t.AddInt((char)eToken.VoidedStatus, 1);
			}
			if(order.DeliveredStatus)
			{
				t.AddInt((char)eToken.DeliveredStatus, 1);
			}
			if(order.IsHotShot)
			{
				t.AddInt((char)eToken.IsHotShot, 1);
			}
			if(order.IsFromDistributor)
			{
				t.AddInt((char)eToken.IsFromDistributor, 1);
			}
			if(order.IsToDistributor)
			{
				t.AddInt((char)eToken.IsToDistributor, 1);
			}
			if(order.NumberSummarized != 0)
			{
				t.AddInt((char)eToken.NumberSummarized, order.NumberSummarized);
			}
			if(order.SummaryOrderNumber != 0)
			{
				t.AddInt((char)eToken.SummaryOrderNumber, order.SummaryOrderNumber);
			}
			if(order.CoopTicketNumber != 0)
			{
				t.AddInt((char)eToken.CoopTicketNumber, order.CoopTicketNumber);
			}
			// The ship address fields are always written, even when empty, and each replaces the
			// Order's value on parse.
			t.AddString((char)eToken.ShipAdr1, order.ShipAdr1);
			t.AddString((char)eToken.ShipAdr2, order.ShipAdr2);
			t.AddString((char)eToken.ShipCity, order.ShipCity);
			t.AddString((char)eToken.ShipState, order.ShipState);
			t.AddString((char)eToken.ShipZip, order.ShipZip);
			if(!string.IsNullOrEmpty(order.ReceivedBy))
			{
				t.AddString((char)eToken.ReceivedBy, order.ReceivedBy);
			}
			// On parse, PushOffReason and VoidReason both also set SkipReason. VoidReason is
			// written later, so when both are present SkipReason ends up holding the void reason.
			if(!string.IsNullOrEmpty(order.PushOffReason))
			{
				t.AddString((char)eToken.PushOffReason, order.PushOffReason);
			}
			if(!string.IsNullOrEmpty(order.VoidReason))
			{
				t.AddString((char)eToken.VoidReason, order.VoidReason);
			}
			if(order.VoidReasonNid != 0)
			{
				t.AddRecNid((char)eToken.VoidReasonNid, order.VoidReasonNid);
			}
			if(order.IsEarlyPay)
			{
				t.AddInt((char)eToken.IsEarlyPay, 1);
			}
			if(order.EarlyPayDiscountAmt != 0)
			{
				// The early-pay discount uses two decimal places, unlike the four used by the
				// other header amounts, and is read with Decimal2Value.
				t.AddDecimal2((char)eToken.EarlyPayDiscountAmt, order.EarlyPayDiscountAmt);
			}
			if(order.TermDiscountDays != 0)
			{
				t.AddInt((char)eToken.TermDiscountDays, order.TermDiscountDays);
			}
			if(order.TermDiscountPct != 0)
			{
				// The cast to int drops any fraction before writing (2.5 becomes 2), and the
				// parser reads an integer back.
				t.AddInt((char)eToken.TermDiscountPct, (int)order.TermDiscountPct);
			}
			if(order.OrderTypeNid != 0)
			{
				t.AddRecNid((char)eToken.OrderTypeNid, order.OrderTypeNid);
			}
			if(order.IsBillAndHold)
			{
				t.AddInt((char)eToken.IsBillAndHold, 1);
			}
			if(order.DeliveryChargeNid != 0)
			{
				t.AddRecNid((char)eToken.DeliveryChargeNid, order.DeliveryChargeNid);
			}
			if(order.IsAutoDeliveryCharge)
			{
				// Written with AddBool rather than AddInt, which matches FromBlob reading it with
				// BoolValue.
				t.AddBool((char)eToken.IsAutoDeliveryCharge, true);
			}
			if(order.DoNotChargeUnitFreight)
			{
				// Bare-name commands carry no value: the presence of the name alone sets the flag
				// to true on parse.
				t.AddString((char)eToken.CommaCommand, "DoNotChargeUnitFreight");
			}
			if(order.DoNotChargeUnitDeliveryCharge)
			{
				t.AddString((char)eToken.CommaCommand, "DoNotChargeUnitDeliveryCharge");
			}
			if(order.IgnoreDeliveryTruckRestrictions)
			{
				t.AddString((char)eToken.CommaCommand, "IgnoreDeliveryTruckRestrictions");
			}
			if(order.IsOffScheduleDelivery)
			{
				t.AddString((char)eToken.CommaCommand, "IsOffScheduleDelivery");
			}
			if(order.IsSpecialPaymentTerms)
			{
				t.AddString((char)eToken.CommaCommand, "IsSpecialPaymentTerms");
			}
			if(order.SignatureVectors != null)
			{
				// The vectors are serialized by SignatureVector.Serialize. FromBlob deserializes
				// only the second comma field, and ExtractSignatureVectorStrings returns that same
				// field unparsed.
				t.AddString((char)eToken.CommaCommand, string.Format("SignatureVectors,{0}", sollevik.SignatureVector.Serialize(order.SignatureVectors)));
			}
			if(order.DriverSignatureVectors != null)
			{
				t.AddString((char)eToken.CommaCommand, string.Format("DriverSignatureVectors,{0}", sollevik.SignatureVector.Serialize(order.DriverSignatureVectors)));
			}
			if(order.ReturnsValidated)
			{
				t.AddString((char)eToken.CommaCommand, "ReturnsValidated");
			}
			if(order.OrderNumbersForPartitioner.Length > 0)
			{
				// Each number is formatted with the invariant culture and then joined with commas.
				// For example, [101, 102] becomes "PartOrderNumbers,101,102", and the parser reads
				// every field after the name.
				string[] os = new string[order.OrderNumbersForPartitioner.Length];
				for(int i = 0; i < os.Length; i++)
				{
					os[i] = order.OrderNumbersForPartitioner[i].ToString(CultureInfo.InvariantCulture);
				}
				t.AddString((char)eToken.CommaCommand, string.Format("PartOrderNumbers,{0}", string.Join(",", os)));
			}
			if(order.LoadNumber != 0)
			{
				// FromBlob reads this value as an int and casts it to byte.
				t.AddString((char)eToken.CommaCommand, string.Format("LoadNumber,{0}", order.LoadNumber));
			}
			// Output DeliveryInfo
			if(order.DeliveryInfo.Length > 0)
			{
				// Writes one command per entry: "1" or an empty field for the off-schedule flag,
				// then the driver nid, then the delivery date as a yyyyMMdd number. The parser
				// treats only "1" as true and builds a ShortDate from the eight-digit number.
				foreach(var di in order.DeliveryInfo)
				{
					t.AddString((char)eToken.CommaCommand, string.Format("PartDeliveryInfo,{0},{1},{2}", di.IsOffScheduleDelivery ? "1" : "", di.DriverNid, di.DeliveryDate.ToString("yyyyMMdd")));
				}
			}
			if(order.IsVendingReplenishment)
			{
				// These three commands are written together and only for a replenishment.
				// string.Format renders the flag as "True", which bool.Parse in FromBlob accepts.
				t.AddString((char)eToken.CommaCommand, string.Format("ToEquipNid,{0}", order.ToEquipNid));
				t.AddString((char)eToken.CommaCommand, string.Format("IsVendingReplenishment,{0}", order.IsVendingReplenishment));
				t.AddString((char)eToken.CommaCommand, string.Format("ReplenishmentVendTicketNumber,{0}", order.ReplenishmentVendTicketNumber));
			}
			if(order.OrdersCreditInvoiceAppliedTo != null)
			{
				foreach(var inv in order.OrdersCreditInvoiceAppliedTo)
				{
					// The invariant culture fixes '.' as the decimal separator, which matches the
					// invariant decimal.Parse in FromBlob. Each entry becomes its own command, and
					// the parser appends them to one list.
					t.AddString((char)eToken.CommaCommand, string.Format(CultureInfo.InvariantCulture, "OrdersCreditInvoiceAppliedTo,{0},{1},{2}", inv.OrderNumber, inv.ApplyAmount, inv.OrderAmountDue));
				}
			}
			// Always written as 1 or 0; the parser compares the field with "1".
			t.AddString((char)eToken.CommaCommand, string.Format("IsCoopDeliveryPoint,{0}", order.IsCoopDeliveryPoint ? 1 : 0));
			if(order.CoopCusNid != 0)
			{
				t.AddString((char)eToken.CommaCommand, string.Format("CoopCusNid,{0}", order.CoopCusNid));
			}
			if(order.POAAmount != 0)
			{
				// The invariant culture keeps the decimal separator parseable by FromBlob's
				// invariant decimal.Parse.
				t.AddString((char)eToken.CommaCommand, string.Format(CultureInfo.InvariantCulture, "POAAmount,{0}", order.POAAmount));
			}
			if(order.POAExpected != null)
			{
				t.AddString((char)eToken.CommaCommand, string.Format(CultureInfo.InvariantCulture, "POAExpected,{0}", order.POAExpected));
			}
			if(order.IncludeChargeOrderInTotalDue)
			{
				t.AddString((char)eToken.CommaCommand, "IncludeChargeOrderInTotalDue");
			}
			foreach(VerifiedPalletLine v in order.VerifiedPalletLines)
			{
				// Each pallet line and adjustment is embedded as a nested blob from its own
				// ToBlob. FromBlob hands only the second comma field to the matching FromBlob.
				t.AddString((char)eToken.CommaCommand, string.Format("VerifiedPalletLine,{0}", VerifiedPalletLine.ToBlob(v)));
			}
			foreach(DeliveryAdjustment d in order.HandheldDeliveryAdjustments)
			{
				t.AddString((char)eToken.CommaCommand, string.Format("DeliveryAdjustment,{0}", DeliveryAdjustment.ToBlob(d)));
			}
			// These four commands are written on every order, so FromBlob always receives
			// DeliverySequence, the two extra state tax values and the DEX status.
			t.AddString((char)eToken.CommaCommand, string.Format("DeliverySequence,{0}", order.DeliverySequence));
			t.AddString((char)eToken.CommaCommand, string.Format(CultureInfo.InvariantCulture, "SalesTaxStateB,{0}", order.SalesTaxStateB));
			t.AddString((char)eToken.CommaCommand, string.Format(CultureInfo.InvariantCulture, "SalesTaxStateC,{0}", order.SalesTaxStateC));
			// The status is written as its byte value; FromBlob uses byte.Parse and casts the
			// result back to eOrderDEXStatus.
			t.AddString((char)eToken.CommaCommand, "OrderDEXStatus," + (byte)order.OrderDEXStatus);
			if(order.IsForPlanogramReset)
			{
				t.AddString((char)eToken.CommaCommand, "IsForPlanogramReset");
			}
			// These locals are running copies of the line values written last. They start at the
			// same 0 or false defaults as FromBlob's locals. A value equal to the previous line's
			// (or to the default, on the first line) writes nothing, and the parser reuses the
			// value it already holds.
			int promo1Nid = 0;
			decimal unitDisc = 0;
			decimal unitPrice = 0;
			int qtyOrdered = 0;
			int qtyShipped = 0;
			int qtyDriverAdjustment = 0;
			int qtyLayerRoundingAdjustment = 0;
			int crvContainerTypeNid = 0;
			decimal unitFreight = 0;
			decimal unitDeliveryCharge = 0;
			int itemWriteoffNid = 0;
			decimal unitSplitCaseCharge = 0;
			decimal unitDeposit = 0;
			decimal carrierDeposit = 0;
			decimal bagCredit = 0;
			decimal statePickupCredit = 0;
			bool wasDownloaded = false;
			// Every token for a line is written before that line's ItemNid, which FromBlob treats
			// as the end of the line. For example, QtyOrdered values of 5, 5 and 2 produce a
			// QtyOrdered token of 5 before the first ItemNid, none before the second, and a token
			// of 2 before the third.
			for(int i = 0; i < order.OrderLines.Count; i++)
			{
				OrderLine ol = order.OrderLines[i];

				if(ol.QtyOrdered != qtyOrdered)
				{
					qtyOrdered = ol.QtyOrdered;
					t.AddInt((char)eToken.QtyOrdered, qtyOrdered);
				}
				if(ol.QtyShipped != qtyShipped)
				{
					qtyShipped = ol.QtyShipped;
					t.AddInt((char)eToken.QtyShipped, qtyShipped);
				}
				if(ol.QtyDeliveryDriverAdjustment != qtyDriverAdjustment)
				{
					qtyDriverAdjustment = ol.QtyDeliveryDriverAdjustment;
					t.AddInt((char)eToken.QtyDeliveryDriverAdjustment, qtyDriverAdjustment);
				}
				if(ol.QtyLayerRoundingAdjustment != qtyLayerRoundingAdjustment)
				{
					qtyLayerRoundingAdjustment = ol.QtyLayerRoundingAdjustment;
					// A space follows the comma here. int.Parse in FromBlob accepts it, because
					// its default integer style allows leading white space.
					t.AddString((char)eToken.CommaCommand, string.Format("QtyLayerRoundingAdjustment, {0}", qtyLayerRoundingAdjustment));
				}
				if(ol.CrvContainerTypeNid != crvContainerTypeNid)
				{
					crvContainerTypeNid = ol.CrvContainerTypeNid;
					t.AddString((char)eToken.CommaCommand, string.Format("CrvContainerTypeNid, {0}", crvContainerTypeNid));
				}
				// On a discount-only line, price and discount are always written regardless of the
				// running values. The running values are then updated, so the next line is
				// compared against this line's price and discount.
				if(ol.IsDiscountOnlyLine)
				{
					// For DiscountOnlyLines, UnitPrice is the cost of the promo buy item, and UnitDisc is the value of the discount.
					unitPrice = ol.UnitPrice;
					t.AddDecimal4((char)eToken.UnitPrice, unitPrice);
					unitDisc = ol.UnitDisc;
					t.AddDecimal4((char)eToken.UnitDisc, unitDisc);
				}
				else
				{
					if(ol.UnitPrice != unitPrice)
					{
						unitPrice = ol.UnitPrice;
						t.AddDecimal4((char)eToken.UnitPrice, unitPrice);
					}
					if(ol.UnitDisc != unitDisc)
					{
						unitDisc = ol.UnitDisc;
						t.AddDecimal4((char)eToken.UnitDisc, unitDisc);
					}
				}
				// The split-case charge and the two deposits are delta-encoded with four decimals.
				// The parser never resets them between lines.
				if(ol.UnitSplitCaseCharge != unitSplitCaseCharge)
				{
					unitSplitCaseCharge = ol.UnitSplitCaseCharge;
					t.AddDecimal4((char)eToken.UnitSplitCaseCharge, unitSplitCaseCharge);
				}
				if(ol.UnitDeposit != unitDeposit)
				{
					unitDeposit = ol.UnitDeposit;
					t.AddDecimal4((char)eToken.UnitDeposit, unitDeposit);
				}
				if(ol.CarrierDeposit != carrierDeposit)
				{
					carrierDeposit = ol.CarrierDeposit;
					t.AddDecimal4((char)eToken.CarrierDeposit, carrierDeposit);
				}
				// BagCredit and StatePickupCredit are delta-encoded as comma commands with
				// invariant formatting. FromBlob keeps each value for later lines until a new
				// command replaces it.
				if(ol.BagCredit != bagCredit)
				{
					bagCredit = ol.BagCredit;
					t.AddString((char)eToken.CommaCommand, string.Format(CultureInfo.InvariantCulture, "BagCredit,{0}", ol.BagCredit));
				}
				if(ol.StatePickupCredit != statePickupCredit)
				{
					statePickupCredit = ol.StatePickupCredit;
					t.AddString((char)eToken.CommaCommand, string.Format(CultureInfo.InvariantCulture, "StatePickupCredit,{0}", ol.StatePickupCredit));
				}
				// UnitFreight and UnitDeliveryCharge use two decimals. Their token codes equal
				// those of zzz_Promo2Nid and zzz_Promo2Disc, which are the labels FromBlob's cases
				// are written under.
				if(ol.UnitFreight != unitFreight)
				{
					unitFreight = ol.UnitFreight;
					t.AddDecimal2((char)eToken.UnitFreight, unitFreight);
				}
				if(ol.UnitDeliveryCharge != unitDeliveryCharge)
				{
					unitDeliveryCharge = ol.UnitDeliveryCharge;
					t.AddDecimal2((char)eToken.UnitDeliveryCharge, unitDeliveryCharge);
				}
				// Per-line flags are written on every line where they are true and are not
				// delta-encoded. FromBlob clears them after each ItemNid, so a flag never leaks
				// into the next line.
				if(ol.IsCloseDatedInMarket)
				{
					t.AddString((char)eToken.CommaCommand, "IsCloseDatedInMarket");
				}
				if(ol.IsManualDiscount)
				{
					t.AddString((char)eToken.CommaCommand, "IsManualDiscount");
				}
				if(ol.IsManualPrice)
				{
					t.AddString((char)eToken.CommaCommand, "IsManualPrice");
				}
				if(ol.IsManualDeposit)
				{
					t.AddString((char)eToken.CommaCommand, "IsManualDeposit");
				}
				if(ol.IsManualRebate)
				{
					t.AddString((char)eToken.CommaCommand, "IsManualRebate");
				}
				if(ol.BasePricesAndPromosOnQtyOrdered)
				{
					t.AddString((char)eToken.CommaCommand, "BasePricesAndPromosOnQtyOrdered");
				}
				if(ol.PreservePricing)
				{
					t.AddString((char)eToken.CommaCommand, "PreservePricing");
				}
				if(ol.WasAutoCut)
				{
					t.AddString((char)eToken.CommaCommand, "WasAutoCut");
				}
				if(ol.Promo1Nid != promo1Nid)
				{
					// Promo1Nid is delta-encoded: a run of lines on the same promotion writes it
					// only once.
					promo1Nid = ol.Promo1Nid;
					t.AddRecNid((char)eToken.Promo1Nid, ol.Promo1Nid);
				}
				if(ol.QtyBackordered != 0)
				{
					// Backordered quantity is written whenever it is non-zero. FromBlob resets it
					// to 0 after each line.
					t.AddString((char)eToken.CommaCommand, string.Format("QtyBackordered,{0}", ol.QtyBackordered));
				}
				// Written only for a promo line whose discounted quantity differs from QtyShipped;
				// when it is absent, FromBlob uses QtyShipped. For example, shipped 10 with 6
				// discounted writes "QtyDiscounted,6", while 10 discounted writes nothing and
				// parses back as 10.
				if(ol.Promo1Nid != 0 && ol.QtyDiscounted != ol.QtyShipped)
				{
					t.AddString((char)eToken.CommaCommand, string.Format("QtyDiscounted,{0}", ol.QtyDiscounted));
				}
				// Omitted when null or zero. FromBlob then falls back to the line's parsed
				// QtyShipped, which is 0 on a voided order.
				if(ol.OriginalQtyShipped != null && ol.OriginalQtyShipped.Value != 0)
				{
					t.AddString((char)eToken.CommaCommand, string.Format("OriginalQtyShipped,{0}", ol.OriginalQtyShipped));
				}
				// When absent, FromBlob uses the line's ItemWriteoffNid as the original.
				if(ol.OriginalItemWriteoffNid != null)
				{
					t.AddString((char)eToken.CommaCommand, string.Format("OriginalItemWriteoffNid,{0}", ol.OriginalItemWriteoffNid));
				}
				if(ol.Uniqueifier != 0)
				{
					// Written when non-zero; FromBlob resets it to 0 after each line.
					t.AddString((char)eToken.CommaCommand, string.Format("Uniqueifier,{0}", ol.Uniqueifier));
				}
				// Delta-encoded as 0 or 1. FromBlob keeps the last value for later lines.
				if(ol.WasDownloaded != wasDownloaded)
				{
					wasDownloaded = ol.WasDownloaded;
					t.AddString((char)eToken.CommaCommand, string.Format("WasDownloaded,{0}", wasDownloaded ? 1 : 0));
				}
				if(ol.PickAndShipDateCodes != null)
				{
					// The codes may contain commas; FromBlob joins every field after the name back
					// together.
					t.AddString((char)eToken.CommaCommand, string.Format("PickAndShipDateCodes,{0}", ol.PickAndShipDateCodes));
				}
				if(ol.DateCode != null)
				{
					// Written from the ShortDate's yyyyMMdd value and parsed back with the same
					// pattern.
					t.AddString((char)eToken.CommaCommand, string.Format("DateCode,{0}", ol.DateCode.Value.yyyyMMdd.ToString()));
				}
				if(ol.ItemWriteoffNid != itemWriteoffNid)
				{
					// The writeoff nid is delta-encoded, so FromBlob keeps it for later lines
					// until a new token arrives.
					itemWriteoffNid = ol.ItemWriteoffNid;
					t.AddRecNid((char)eToken.ItemWriteoffNid, ol.ItemWriteoffNid);
				}
				if(!string.IsNullOrEmpty(ol.ItemNameOverride))
				{
					// Written only when non-empty; FromBlob clears the override after each line,
					// so an item without it gets null.
					t.AddString((char)eToken.ItemNameOverride, ol.ItemNameOverride);
				}
				// Always written, with -1 standing for null. FromBlob stores the value as a short
				// and sets the line's tag only when it is not -1.
				t.AddInt((char)eToken.MergeSequenceTag, ol.MergeSequenceTag ?? -1);
				// These retail, build-to, count and free-goods values are written on every line.
				// For this reason FromBlob does not need to reset the retail and free-goods locals
				// between lines. The date code uses the yyyy-MM-dd pattern.
				t.AddDecimal2((char)eToken.RetailPrice, ol.RetailPrice);
				t.AddBool((char)eToken.EditedRetailPrice, ol.EditedRetailPrice);
				t.AddString((char)eToken.RetailDateCode, ol.RetailDateCode.ToString("yyyy-MM-dd"));
				t.AddInt((char)eToken.RetailDateCodeQty, ol.RetailDateCodeQty);
				t.AddBool((char)eToken.EditedRetailDateCodeEntry, ol.EditedRetailDateCodeEntry);
				t.AddInt((char)eToken.BuildTo, ol.BuildTo);
				t.AddDecimal2((char)eToken.Count, ol.Count);
				t.AddDecimal2((char)eToken.RouteBookBuildTo, ol.RouteBookBuildTo);
				t.AddBool((char)eToken.AutoFreeGoodsLine, ol.AutoFreeGoodsLine);
				t.AddBool((char)eToken.IsPreferredFreeGoodLine, ol.IsPreferredFreeGoodLine);
				// The parent and opened fields are written only when present. The parser resets
				// qtyShippedWhenOpened and the parent values per line.
				if(ol.ParentOrderedDate != null)
					t.AddDateTime((char)eToken.ParentOrderedDate, ol.ParentOrderedDate.Value);
				if(ol.ParentSlsEmpNid != null)
					t.AddInt((char)eToken.ParentSlsEmpNid, ol.ParentSlsEmpNid.Value);
				if(ol.QtyShippedWhenOpened != null)
					t.AddInt((char)eToken.QtyShippedWhenOpened, ol.QtyShippedWhenOpened.Value);
				// Each of these twelve optional values is written only when it holds a non-zero
				// value. FromBlob resets all twelve to null after each line, so an absent command,
				// including a stored zero, parses back as null.
				if(ol.CMAOnNid != null && (ol.CMAOnNid != 0 || ol.CMAOnNid == null))
				{
					t.AddString((char)eToken.CommaCommand, string.Format("CMAOnNid,{0}", ol.CMAOnNid.ToString()));
				}
				if(ol.CTMOnNid != null && (ol.CTMOnNid != 0 || ol.CTMOnNid == null))
				{
					t.AddString((char)eToken.CommaCommand, string.Format("CTMOnNid,{0}", ol.CTMOnNid.ToString()));
				}
				if(ol.CCFOnNid != null && (ol.CCFOnNid != 0 || ol.CCFOnNid == null))
				{
					t.AddString((char)eToken.CommaCommand, string.Format("CCFOnNid,{0}", ol.CCFOnNid.ToString()));
				}
				if(ol.CMAOffNid != null && (ol.CMAOffNid != 0 || ol.CMAOffNid == null))
				{
					t.AddString((char)eToken.CommaCommand, string.Format("CMAOffNid,{0}", ol.CMAOffNid.ToString()));
				}
				if(ol.CTMOffNid != null && (ol.CTMOffNid != 0 || ol.CTMOffNid == null))
				{
					t.AddString((char)eToken.CommaCommand, string.Format("CTMOffNid,{0}", ol.CTMOffNid.ToString()));
				}
				if(ol.CCFOffNid != null && (ol.CCFOffNid != 0 || ol.CCFOffNid == null))
				{
					t.AddString((char)eToken.CommaCommand, string.Format("CCFOffNid,{0}", ol.CCFOffNid.ToString()));
				}
				if(ol.CMAOnAmt != null && (ol.CMAOnAmt != 0 || ol.CMAOnAmt == null))
				{
					// The amounts are formatted with the invariant culture to match FromBlob's
					// invariant decimal.Parse.
					t.AddString((char)eToken.CommaCommand, string.Format(CultureInfo.InvariantCulture, "CMAOnAmt,{0}", ol.CMAOnAmt));
				}
				if(ol.CTMOnAmt != null && (ol.CTMOnAmt != 0 || ol.CTMOnAmt == null))
				{
					t.AddString((char)eToken.CommaCommand, string.Format(CultureInfo.InvariantCulture, "CTMOnAmt,{0}", ol.CTMOnAmt));
				}
				if(ol.CCFOnAmt != null && (ol.CCFOnAmt != 0 || ol.CCFOnAmt == null))
				{
					t.AddString((char)eToken.CommaCommand, string.Format(CultureInfo.InvariantCulture, "CCFOnAmt,{0}", ol.CCFOnAmt));
				}
				if(ol.CMAOffAmt != null && (ol.CMAOffAmt != 0 || ol.CMAOffAmt == null))
				{
					t.AddString((char)eToken.CommaCommand, string.Format(CultureInfo.InvariantCulture, "CMAOffAmt,{0}", ol.CMAOffAmt));
				}
				if(ol.CTMOffAmt != null && (ol.CTMOffAmt != 0 || ol.CTMOffAmt == null))
				{
					t.AddString((char)eToken.CommaCommand, string.Format(CultureInfo.InvariantCulture, "CTMOffAmt,{0}", ol.CTMOffAmt));
				}
				if(ol.CCFOffAmt != null && (ol.CCFOffAmt != 0 || ol.CCFOffAmt == null))
				{
					t.AddString((char)eToken.CommaCommand, string.Format(CultureInfo.InvariantCulture, "CCFOffAmt,{0}", ol.CCFOffAmt));
				}
				// Both null and zero overrides are omitted and come back as null, because FromBlob
				// resets them after each line.
				if(ol.CommOverrideSlsEmpNid != null)
				{
					if(ol.CommOverrideSlsEmpNid.Value != 0)
						t.AddString((char)eToken.CommaCommand, string.Format("CommOverrideSlsEmpNid,{0}", ol.CommOverrideSlsEmpNid.Value.ToString()));
				}
				if(ol.CommOverrideDrvEmpNid != null)
				{
					if(ol.CommOverrideDrvEmpNid.Value != 0)
						t.AddString((char)eToken.CommaCommand, string.Format("CommOverrideDrvEmpNid,{0}", ol.CommOverrideDrvEmpNid.Value.ToString()));
				}
				// Close-date quantities follow the same rule: omitted when null or zero, and null
				// on parse.
				if(ol.QtyCloseDateRequested != null)
				{
					if(ol.QtyCloseDateRequested.Value != 0)
						t.AddString((char)eToken.CommaCommand, string.Format("QtyCloseDateRequested,{0}", ol.QtyCloseDateRequested.Value.ToString()));
				}
				if(ol.QtyCloseDateShipped != null)
				{
					if(ol.QtyCloseDateShipped.Value != 0)
						t.AddString((char)eToken.CommaCommand, string.Format("QtyCloseDateShipped,{0}", ol.QtyCloseDateShipped.Value.ToString()));
				}
				// Written only on a voided order and only when non-zero. On a voided order
				// FromBlob uses this value, or else the QtyShipped token, as QtyShippedWhenVoided
				// and sets QtyShipped to 0.
				if(order.IsVoided && ol.QtyShippedWhenVoided != 0)
				{
					t.AddString((char)eToken.CommaCommand, string.Format("QtyShippedWhenVoided,{0}", ol.QtyShippedWhenVoided));
				}
				// Written only when positive; FromBlob resets the link to 0 after each line.
				if(ol.NoteLink > 0)
				{
					t.AddString((char)eToken.CommaCommand, string.Format("NoteLink,{0}", ol.NoteLink.ToString()));
				}

				// ItemNid comes last for every line. Its arrival makes FromBlob build the
				// OrderLine from all values gathered so far.
				t.AddRecNid((char)eToken.ItemNid, ol.ItemNid);
			}
			return t.ToString();
		}

		#endregion

		/// <summary>
		/// Returns the IntValue of the first field that TokenBlob.Tokens yields for 'a', the
		/// OrderNumber code. ToBlob omits a zero order number, so 0 is returned both for that case
		/// and when no token is present.
		/// </summary>
		public static int GetOrderNumber(string blob)
		{
			foreach(TokenBlob.Field f in TokenBlob.Tokens(blob, 'a'))
			{
				return f.IntValue;
			}
			return 0;
		}

		/// <summary>
		/// Returns the first OrderType token. If there is none, it throws ApplicationException with
		/// the whole blob in the message. ToBlob always writes this token.
		/// </summary>
		public static eOrderType GetOrderType(string blob)
		{
			foreach(TokenBlob.Field f in TokenBlob.Tokens(blob, (char)eToken.OrderType))
			{
				return (eOrderType)f.IntValue;
			}
			throw new ApplicationException(string.Format("Missing OrderType token: {0}", blob));
		}

		/// <summary>
		/// Scans every token and returns the raw second comma field of the two signature commands,
		/// without deserializing it. Both outputs stay null when the blob is null or lacks the
		/// command, and a later command with the same name overwrites an earlier one.
		/// </summary>
		public static void ExtractSignatureVectorStrings(string blob, out string CustomerSignature, out string DriverSignature)
		{
			CustomerSignature = null;
			DriverSignature = null;
			if(blob != null)
			{
				foreach(TokenBlob.Field f in TokenBlob.Tokens(blob))
				{
					switch((eToken)f.Token)
					{
						case eToken.CommaCommand:
							// Only the field right after the command name is taken, matching how
							// FromBlob deserializes these commands.
							string[] args = f.StringValue.Split(',');
							switch(args[0])
							{
								case "SignatureVectors":
									CustomerSignature = args[1];
									break;
								case "DriverSignatureVectors":
									DriverSignature = args[1];
									break;
							}
							break;
					}
				}
			}
		}

		/// <summary>
		/// Each member's value is the character used as the token code. ToBlob casts members to
		/// char, and FromBlob casts each field's Token back to eToken. Codes must stay as they are
		/// for existing blobs to parse the same way. Members prefixed zzz_ are only read and
		/// discarded.
		/// </summary>
		private enum eToken
		{
			/// <summary>
			/// an int value that is the main ticket number
			/// </summary>
			OrderNumber = 'a',
			/// <summary>
			/// an int value: tbl_Customer.Nid, which cannot be 0
			/// </summary>
			CusNid = 'b',
			/// <summary>
			/// ToBlob does not write this code; FromBlob reads it into Order.DeliveredDate as a
			/// date-only value.
			/// </summary>
			DeliveryDate = 'c',
			DriverNid = 'd',
			TaxableFlag = 'e',
			PONum = 'f',
			PlacedWith = 'g',
			DeliveryNote = 'h',
			DiscountAmt = 'i',
			TotalTax = 'j',
			OrderType = 'k',
			IsExistingOrder = 'l',
			ReceivedBy = 'm',
			IsChargeFlag = 'n',
			PaymentTermsNid = 'o',
			OffInvoiceDiscPct = 'p',
			TotalFreight = 'q',
			TrkNid = 'r',
			SlsEmpNid = 's',
			/// <summary>
			/// FromBlob accepts this code and ignores it.
			/// </summary>
			EntryTime = 't',
			PushOffDate = 'u',
			VoidedStatus = 'v',
			WhseNid = 'w',
			DeliveredStatus = 'x',
			VoidReason = 'y',
			PushOffReason = 'z',
			PackNote = '%',
			ItemNid = 'A',
			QtyOrdered = 'B',
			UnitPrice = 'C',
			UnitDisc = 'D',
			/// <summary>
			/// The backslash is escaped in the char literal; the code itself is a single backslash
			/// character.
			/// </summary>
			UnitSplitCaseCharge = '\\',
			zzz_AutoPrice = 'E',
			Promo1Nid = 'F',
			zzz_Promo1Disc = 'H',
			ItemWriteoffNid = 'J',
			HeldStatus = 'K',
			ItemNameOverride = 'L',
			IsFromDistributor = 'M',
			IsToDistributor = 'N',
			SerializedItems = 'O',
			NumberSummarized = 'P',
			SummaryOrderNumber = 'Q',
			QtyShipped = 'R',
			UnitDeposit = 'S',
			CoopTicketNumber = '0',
			ShipAdr1 = '_',
			ShipAdr2 = '<',
			ShipCity = '>',
			ShipState = '&',
			ShipZip = '=',
			IsHotShot = '\u03c0',
			zzz_Promo2Nid = 'G',
			zzz_Promo2Disc = 'I',
			UnitFreight = 'G', // Shares its value with zzz_Promo2Nid.
			UnitDeliveryCharge = 'I', // Shares its value with zzz_Promo2Disc.
			EFTFlag = 'T',
			BuildTo = 'U',
			Count = 'V',
			RouteBookBuildTo = '{',
			IsEarlyPay = 'W',
			EarlyPayDiscountAmt = 'X',
			TermDiscountDays = 'Y',
			TermDiscountPct = 'Z',
			OrderTypeNid = '@',
			SalesTaxCounty = '1',
			SalesTaxState = '2',
			SalesTaxLocal = '3',
			SalesTaxCity = '4',
			SalesTaxWholesale = '.',
			PrintedReviewInvoice = '?',
			IsBulkOrderFlag = '*',
			/// <summary>
			/// ShelfCount, IsNewBuildTo and IsNewlyAddedItem are read by FromBlob and then
			/// discarded.
			/// </summary>
			ShelfCount = '^',
			IsNewBuildTo = '~',
			IsBillAndHold = '|',
			IsAutoDeliveryCharge = '(',
			DeliveryChargeNid = ')',
			QtyDeliveryDriverAdjustment = '[',
			IsNewlyAddedItem = ']',
			UsedCombinedForm = '#',
			/// <summary>
			/// Written as fixed 2.
			/// </summary>
			RetailPrice = '}',
			EditedRetailPrice = '+',
			/// <summary>
			/// Is a byte, may be -1 when not set.
			/// </summary>
			MergeSequenceTag = '$',
			AutoFreeGoodsLine = '`',
			/// <summary>
			/// yyyy-MM-dd
			/// </summary>
			RetailDateCode = '5',
			RetailDateCodeQty = '6',
			EditedRetailDateCodeEntry = '7',
			CarrierDeposit = '8',
			IsPreferredFreeGoodLine = '9',
			ParentOrderedDate = '!',
			ParentSlsEmpNid = '-',
			VoidReasonNid = ':',
			CompanyNid = ';',
			QtyShippedWhenOpened = '/',
			/// <summary>
			/// The value is a comma-separated string whose first field names the command. FromBlob
			/// splits it on commas and switches on that name, skipping names it does not know.
			/// </summary>
			CommaCommand = ','
		}

		#region Parse

		/// <summary>
		/// Parses the distilled TokenBlob string into it's component Orders and OrderLines returning an Order object.
		/// </summary>
		/// <param name="databaseCache"></param>
		/// <param name="orderCalculatorCache"></param>
		/// <param name="blob"></param>
		/// <returns></returns>
		public static Order FromBlob(IDatabaseCache databaseCache, OrderCalculatorCache orderCalculatorCache, string blob)
		{
			// Passes a null order number, which the other overload treats as a new order.
			return FromBlob(databaseCache, orderCalculatorCache, null, blob);
		}

		/// <summary>
		/// Parses the distilled TokenBlob string into it's component Orders and OrderLines returning an Order object.
		/// </summary>
		/// <param name="databaseCache"></param>
		/// <param name="orderCalculatorCache"></param>
		/// <param name="orderNumber"></param>
		/// <param name="blob"></param>
		/// <remarks>Pass null into <paramref name="orderNumber"/> when this is a new order.</remarks>
		/// <returns></returns>
		public static Order FromBlob(IDatabaseCache databaseCache, OrderCalculatorCache orderCalculatorCache, int? orderNumber, string blob)
		{
			// A null orderNumber creates the Order with number 0 and marks it new. An OrderNumber
			// token in the blob can still overwrite the number later.
			Order order = new Order(orderCalculatorCache, orderNumber ?? 0, orderNumber == null);
			// The flag stays raised for the whole parse and is cleared only after EndConstructor.
			order.IsFromBlobbing = true;

			new OrderLine(databaseCache);
			// These per-line values start at -1. buildTo, count and routeBookBuildTo are reset to
			// -1 after every line, so a line without the token gets -1.
			decimal retailPrice = -1;
			int buildTo = -1;
			decimal count = -1;
			decimal routeBookBuildTo = -1;
			string itemNameOverride = null;
			bool editedRetailPrice = false;
			ShortDate retailDateCode = ShortDate.MinValue;
			int retailDateCodeQty = -1;
			bool editedRetailDateCodeEntry = false;
			int? qtyShippedWhenOpened = null;
			int? qtyShippedWhenVoidedOnlyForEarlyWarning = null;
			// These delta-encoded values start at the same 0 defaults ToBlob compares against and
			// are never reset between lines. This is what lets ToBlob omit a value that equals the
			// previous line's.
			int qtyOrdered = 0;
			int qtyShipped = 0;
			int? qtyDiscounted = null;
			int qtyBackordered = 0;
			int qtyDriverAdjustment = 0;
			decimal unitPrice = 0;
			decimal unitDisc = 0;
			int promo1Nid = 0;
			int itemWriteoffNid = 0;
			int qtyLayerRoundingAdjustment = 0;
			int crvContainerTypeNid = 0;
			decimal unitFreight = 0;
			decimal unitDeliveryCharge = 0;
			string pickAndShipDateCodes = null;
			ShortDate? dateCode = null;
			decimal unitSplitCaseCharge = 0;
			bool haveEditedPrice = false;
			decimal unitDeposit = 0;
			decimal carrierDeposit = 0;
			decimal bagCredit = 0;
			decimal statePickupCredit = 0;
			bool wasAutoCut = false;
			bool wasDownloaded = false;
			bool isCloseDatedInMarket = false;
			bool isManualPrice = false;
			bool isManualDiscount = false;
			bool isManualDeposit = false;
			bool isManualRebate = false;
			bool basePricesAndPromosOnQtyOrdered = false;
			int? originalQtyShipped = null;
			int? originalItemWriteoffNid = null;
			int uniqueifier = 0;
			List<int> orderNumbers = new List<int>();
			List<DeliveryInfoForPartitioning> difp = new List<DeliveryInfoForPartitioning>();

			// Tax components are collected here and applied in a single SetSalesTax call after the
			// loop.
			decimal sfCounty = 0;
			decimal sfState = 0;
			decimal sfCity = 0;
			decimal sfLocal = 0;
			decimal sfWholesale = 0;
			// taxes and bal receive the SalesTaxStateB and SalesTaxStateC commands.
			decimal taxes = 0;
			decimal bal = 0;
			decimal slsTaxIn = 0;
			short mergeSequenceTag = -1;
			bool autoFreeGoodsLine = false;
			bool isPreferredFreeGoodLine = false;

			order.CompanyNid = 1;	// Default to 1 for backward compatibility.  If CompanyNid is in blob, it will override.
			int? parentSlsEmpNid = null;
			DateTime? parentOrderedDate = null;
			int? cMAOnNid = null;
			int? cTMOnNid = null;
			int? cCFOnNid = null;
			int? cMAOffNid = null;
			int? cTMOffNid = null;
			int? cCFOffNid = null;
			decimal? cMAOnAmt = null;
			decimal? cTMOnAmt = null;
			decimal? cCFOnAmt = null;
			decimal? cMAOffAmt = null;
			decimal? cTMOffAmt = null;
			decimal? cCFOffAmt = null;
			int? commOverrideSlsNid = null;
			int? commOverrideDrvNid = null;
			int? qtyCloseDateRequested = null;
			int? qtyCloseDateShipped = null;
			bool preservePricing = false;
			int noteLink = 0;

			// Set when a CusNid token is read. It stays null if none appears and is passed as null
			// to GetItemCRV.
			CachedCustomer customer = null;

			// Tokens are processed in blob order. Header tokens must come before the lines,
			// because building a line reads order.IsVoided, OrderType, SlsEmpNid, OrderedDate and
			// IsVendingReplenishment.
			foreach(TokenBlob.Field f in TokenBlob.Tokens(blob))
			{
				switch((eToken)f.Token)
				{
					#region cases
					#region case eToken.CompanyNid: On Order
					case eToken.CompanyNid:
						// Overrides the default of 1 set above.
						order.CompanyNid = f.IntValue;
						break;
					#endregion
					#region case eToken.DeliveryChargeNid: On Order 
					case eToken.DeliveryChargeNid:
						order.DeliveryChargeNid = f.GetRecNid();
						break;
					#endregion
					#region case eToken.IsAutoDeliveryCharge: On Order
					case eToken.IsAutoDeliveryCharge:
						order.IsAutoDeliveryCharge = f.BoolValue;
						break;
					#endregion
					#region case eToken.IsEarlyPay: On Order 
					case eToken.IsEarlyPay:
						order.IsEarlyPay = f.BoolValue;
						break;
					#endregion
					#region case eToken.EarlyPayDiscountAmt: On Order
					case eToken.EarlyPayDiscountAmt:
						order.EarlyPayDiscountAmt = f.Decimal2Value;
						break;
					#endregion
					#region case eToken.TermDiscountDays: On Order
					case eToken.TermDiscountDays:
						order.TermDiscountDays = f.IntValue;
						break;
					#endregion
					#region case eToken.TermDiscountPct: On Order
					case eToken.TermDiscountPct:
						order.TermDiscountPct = f.IntValue; // as a fixed 0 digit value.
						break;
					#endregion
					#region case eToken.HeldStatus: On Order
					case eToken.HeldStatus:
						order.HeldStatus = f.BoolValue;
						break;
					#endregion
					#region case eToken.VoidedStatus: On Order
					case eToken.VoidedStatus:
						order.IsVoided = f.BoolValue;
						break;
					#endregion
					#region case eToken.DeliveredStatus: On Order
					case eToken.DeliveredStatus:
						order.DeliveredStatus = f.BoolValue;
						break;
					#endregion
					#region case eToken.OrderType: On Order
					case eToken.OrderType:
						// IsNewOrder becomes true only for the two fresh order types,
						// FreshOfftruckOrder and FreshPresellOrder.
						order.OrderType = (eOrderType)f.IntValue;
						order.IsNewOrder = (order.OrderType == eOrderType.FreshOfftruckOrder || order.OrderType == eOrderType.FreshPresellOrder);
						break;
					#endregion
					#region case eToken.IsFromDistributor: Unhappy to Order
					case eToken.IsFromDistributor:
						// The value is read to consume the token and then dropped.
						bool isFromDistributor = f.BoolValue; // Unhappy as order IsFromDistributor field does not exist on the handheld yet.
						break;
					#endregion
					#region case eToken.IsToDistributor: Unhappy to Order
					case eToken.IsToDistributor:
						bool isToDistributor = f.BoolValue; // Unhappy as order IsToDistributor field does not exist on the handheld yet.
						break;
					#endregion
					#region case eToken.IsHotShot: To Order
					case eToken.IsHotShot:
						order.IsHotShot = f.BoolValue;
						break;
					#endregion
					#region case eToken.NumberSummarized: on Order
					case eToken.NumberSummarized:
						order.NumberSummarized = f.IntValue;
						break;
					#endregion
					#region case eToken.SummaryOrderNumber: on Order
					case eToken.SummaryOrderNumber:
						order.SummaryOrderNumber = f.IntValue;
						break;
					#endregion
					#region case eToken.CoopTicketNumber: on Order
					case eToken.CoopTicketNumber:
						order.CoopTicketNumber = f.IntValue;
						break;
					#endregion
					#region case eToken.ShipAdr1: On Order
					case eToken.ShipAdr1:
						order.ShipAdr1 = f.StringValue;
						break;
					#endregion
					#region case eToken.ShipAdr2: On Order
					case eToken.ShipAdr2:
						order.ShipAdr2 = f.StringValue;
						break;
					#endregion
					#region case eToken.ShipCity: On Order
					case eToken.ShipCity:
						order.ShipCity = f.StringValue;
						break;
					#endregion
					#region case eToken.ShipState: On Order
					case eToken.ShipState:
						order.ShipState = f.StringValue;
						break;
					#endregion
					#region case eToken.ShipZip: On Order
					case eToken.ShipZip:
						order.ShipZip = f.StringValue;
						break;
					#endregion
					#region case eToken.OrderNumber: On Order. Should have been set on CTOR before the Blob passed though. This value my be wrong.
					case eToken.OrderNumber:
						// Replaces the number given to the constructor.
						order.OrderNumber = f.IntValue;
						break;
					#endregion
					#region case eToken.WhseNid: On Order
					case eToken.WhseNid:
						order.WhseNid = f.GetRecNid();
						break;
					#endregion
					#region case eToken.TrkNid: On Order
					case eToken.TrkNid:
						order.TrkNid = f.GetRecNid();
						break;
					#endregion
					#region case eToken.CusNid: On Order
					case eToken.CusNid:
						order.ToCusNid = f.GetRecNid();
						// The cached customer is kept for the CRV lookup done on each line after
						// parsing.
						customer = databaseCache.GetCustomerInfo(order.ToCusNid);
						break;
					#endregion
					#region case eToken.CommaCommand: CSV encoded various
					case eToken.CommaCommand:
						// The first field selects the command; the later fields hold its
						// arguments.
						string[] cmds = f.StringValue.Split(',');
						switch(cmds[0])
						{
							#region case "DoNotChargeUnitFreight": On Order
							case "DoNotChargeUnitFreight":
								order.DoNotChargeUnitFreight = true;
								break;
							#endregion
							#region case "DoNotChargeUnitDeliveryCharge": On Order
							case "DoNotChargeUnitDeliveryCharge":
								order.DoNotChargeUnitDeliveryCharge = true;
								break;
							#endregion
							#region case "IgnoreDeliveryTruckRestrictions": On Order
							case "IgnoreDeliveryTruckRestrictions":
								order.IgnoreDeliveryTruckRestrictions = true;
								break;
							#endregion
							#region case "SignatureVectors": On Order
							case "SignatureVectors":
								// Only the second field is deserialized, and the result is stored
								// as an array.
								order.SignatureVectors = SignatureVector.Deserialize(cmds[1]).ToArray();
								break;
							#endregion
							#region case "DriverSignatureVectors": On Order
							case "DriverSignatureVectors":
								order.DriverSignatureVectors = SignatureVector.Deserialize(cmds[1]).ToArray();
								break;
							#endregion
							#region case "PartOrderNumbers": On Order
							case "PartOrderNumbers":
								// Numbers are collected in a list and assigned to the Order after
								// the loop, and only when there is at least one.
								for(int i = 1; i < cmds.Length; i++)
								{
									orderNumbers.Add(int.Parse(cmds[i], CultureInfo.InvariantCulture));
								}
								break;
							#endregion
							#region case "PartDeliveryInfo": On Order
							case "PartDeliveryInfo":
								// The entry is added to a list that replaces Order.DeliveryInfo
								// after the loop, only when non-empty.
								difp.Add(new DeliveryInfoForPartitioning()
								{
									IsOffScheduleDelivery = cmds[1] == "1",
									DriverNid = int.Parse(cmds[2], CultureInfo.InvariantCulture),
									DeliveryDate = new ShortDate(int.Parse(cmds[3], CultureInfo.InvariantCulture))
								});
								break;
							#endregion
							#region case "IsOffScheduleDelivery": On Order
							case "IsOffScheduleDelivery":
								order.IsOffScheduleDelivery = true;
								break;
							#endregion
							#region case "QtyDiscounted": (on OrderLine)
							case "QtyDiscounted":
								// Held for the next ItemNid and reset to null after it, so a line
								// without this command falls back to its QtyShipped.
								qtyDiscounted = int.Parse(cmds[1], CultureInfo.InvariantCulture);
								break;
							#endregion
							#region case "QtyBackordered": (on OrderLine)
							case "QtyBackordered":
								qtyBackordered = int.Parse(cmds[1], CultureInfo.InvariantCulture);
								break;
							#endregion
							#region case "IsCloseDatedInMarket": On OrderLine
							case "IsCloseDatedInMarket":
								// Pending line flags: each one applies to the next ItemNid and is
								// then cleared.
								isCloseDatedInMarket = true;
								break;
							#endregion
							#region case "IsManualPrice": On OrderLine
							case "IsManualPrice":
								isManualPrice = true;
								break;
							#endregion
							#region case "IsManualDiscount": On OrderLine
							case "IsManualDiscount":
								isManualDiscount = true;
								break;
							#endregion
							#region case "IsManualDeposit": On OrderLine
							case "IsManualDeposit":
								isManualDeposit = true;
								break;
							#endregion
							#region case "IsManualRebate": On OrderLine
							case "IsManualRebate":
								isManualRebate = true;
								break;
								#endregion
							#region case "BasePricesAndPromosOnQtyOrdered":
							case "BasePricesAndPromosOnQtyOrdered":
								basePricesAndPromosOnQtyOrdered = true;
								break;
							#endregion
							#region case "WasAutoCut": On OrderLine
							case "WasAutoCut":
								wasAutoCut = true;
								break;
							#endregion
							#region case "OriginalQtyShipped": (on OrderLine)
							case "OriginalQtyShipped":
								// Pending for the next line; when absent, the line uses its own
								// parsed QtyShipped.
								originalQtyShipped = int.Parse(cmds[1], CultureInfo.InvariantCulture);
								break;
							#endregion
							#region case "OriginalItemWriteoffNid":(OrderLine
							case "OriginalItemWriteoffNid":
								originalItemWriteoffNid = int.Parse(cmds[1], CultureInfo.InvariantCulture);
								break;
							#endregion
							#region case "Uniqueifier":(OnOrderLine)
							case "Uniqueifier":
								uniqueifier = int.Parse(cmds[1], CultureInfo.InvariantCulture);
								break;
							#endregion
							#region case "WasDownloaded": (OnOrderLine)
							case "WasDownloaded":
								wasDownloaded = (int.Parse(cmds[1], CultureInfo.InvariantCulture) != 0);
								break;
							#endregion
							#region case "IsSpecialPaymentTerms": On Order Not really used.
							case "IsSpecialPaymentTerms":
								order.IsSpecialPaymentTerms = true;
								break;
							#endregion
							#region case "PromoDate":
							case "PromoDate":
								// ParseExact with a null provider uses the current culture; the
								// pattern matches how ToBlob formats the date.
								order.PromoDate = (ShortDate)DateTime.ParseExact(cmds[1], "yyyyMMdd", null);
								break;
							#endregion
							#region DateTime stuf
							case "Authenticated":
								// Each status command carries the stamp in its second field and
								// the user nid in its third.
								order.AuthenticatedDate = DateTime.ParseExact(cmds[1], "yyyyMMdd:HHmmss", null);
								order.AuthenticatedByNid = int.Parse(cmds[2], CultureInfo.InvariantCulture);
								break;
							case "Delivered":
								order.DeliveredDate = DateTime.ParseExact(cmds[1], "yyyyMMdd:HHmmss", null);
								order.DeliveredByNid = int.Parse(cmds[2], CultureInfo.InvariantCulture);
								break;
							case "DeliveryDocument":
								order.DeliveryDocumentDate = DateTime.ParseExact(cmds[1], "yyyyMMdd:HHmmss", null);
								order.DeliveryDocumentByNid = int.Parse(cmds[2], CultureInfo.InvariantCulture);
								break;
							case "Dispatched":
								order.DispatchedDate = DateTime.ParseExact(cmds[1], "yyyyMMdd:HHmmss", null);
								order.DispatchedByNid = int.Parse(cmds[2], CultureInfo.InvariantCulture);
								break;
							case "EdiInvoice":
								order.EdiInvoiceDate = DateTime.ParseExact(cmds[1], "yyyyMMdd:HHmmss", null);
								order.EdiInvoiceByNid = int.Parse(cmds[2], CultureInfo.InvariantCulture);
								break;
							case "EdiPayment":
								order.EdiPaymentDate = DateTime.ParseExact(cmds[1], "yyyyMMdd:HHmmss", null);
								order.EdiPaymentByNid = int.Parse(cmds[2], CultureInfo.InvariantCulture);
								break;
							case "EdiShipNotice":
								order.EdiShipNoticeDate = DateTime.ParseExact(cmds[1], "yyyyMMdd:HHmmss", null);
								order.EdiShipNoticeByNid = int.Parse(cmds[2], CultureInfo.InvariantCulture);
								break;
							case "Entered":
								order.EnteredDate = DateTime.ParseExact(cmds[1], "yyyyMMdd:HHmmss", null);
								order.EnteredByNid = int.Parse(cmds[2], CultureInfo.InvariantCulture);
								break;
							case "FollowupInvoice":
								order.FollowupInvoiceDate = DateTime.ParseExact(cmds[1], "yyyyMMdd:HHmmss", null);
								order.FollowupInvoiceByNid = int.Parse(cmds[2], CultureInfo.InvariantCulture);
								break;
							case "Loaded":
								order.LoadedDate = DateTime.ParseExact(cmds[1], "yyyyMMdd:HHmmss", null);
								order.LoadedByNid = int.Parse(cmds[2], CultureInfo.InvariantCulture);
								break;
							case "Ordered":
								order.OrderedDate = DateTime.ParseExact(cmds[1], "yyyyMMdd:HHmmss", null);
								// No user nid
								break;
							case "Palletized":
								order.PalletizedDate = DateTime.ParseExact(cmds[1], "yyyyMMdd:HHmmss", null);
								order.PalletizedByNid = int.Parse(cmds[2], CultureInfo.InvariantCulture);
								break;
							case "PickList":
								order.PickListDate = DateTime.ParseExact(cmds[1], "yyyyMMdd:HHmmss", null);
								order.PickListByNid = int.Parse(cmds[2], CultureInfo.InvariantCulture);
								break;
							case "Shipped":
								order.ShippedDate = DateTime.ParseExact(cmds[1], "yyyyMMdd:HHmmss", null);
								// No user nid
								break;
							// Accepted and ignored.
							case "EarlyPayByDate":
								break;
							case "Staged":
								order.StagedDate = DateTime.ParseExact(cmds[1], "yyyyMMdd:HHmmss", null);
								order.StagedByNid = int.Parse(cmds[2], CultureInfo.InvariantCulture);
								break;
							case "Verified":
								order.VerifiedDate = DateTime.ParseExact(cmds[1], "yyyyMMdd:HHmmss", null);
								order.VerifiedByNid = int.Parse(cmds[2], CultureInfo.InvariantCulture);
								break;
							case "Voided":
								order.VoidedDate = DateTime.ParseExact(cmds[1], "yyyyMMdd:HHmmss", null);
								order.VoidedByNid = int.Parse(cmds[2], CultureInfo.InvariantCulture);
								break;
							#endregion
							#region case "DoNotOptimizePalletsWithLayerRounding": On Order
							case "DoNotOptimizePalletsWithLayerRounding":
								order.DoNotOptimizePalletsWithLayerRounding = (cmds[1] == "1");
								break;
							#endregion
							#region case "LoadNumber": On Order
							case "LoadNumber":
								// The parsed int is cast to byte.
								order.LoadNumber = (byte)int.Parse(cmds[1], CultureInfo.InvariantCulture);
								break;
							#endregion
							#region case "PickAndShipDateCodes": On OrderLine
							case "PickAndShipDateCodes":
								// Joins every field after the name back with commas. For example,
								// "PickAndShipDateCodes,A,B" yields "A,B".
								pickAndShipDateCodes = string.Join(",", cmds, 1, cmds.Length - 1);
								break;
							#endregion
							#region case "DateCode": On OrderLine
							case "DateCode":
								dateCode = (ShortDate)DateTime.ParseExact(cmds[1], "yyyyMMdd", null);
								break;
							#endregion
							#region case "BagCredit": on OrderLine
							case "BagCredit":
								// Not reset between lines: the credit stays in effect for later
								// lines until a new command arrives, matching ToBlob's delta
								// encoding.
								bagCredit = decimal.Parse(cmds[1], CultureInfo.InvariantCulture);
								break;
							#endregion
							#region case "StatePickupCredit": on OrderLine
							case "StatePickupCredit":
								statePickupCredit = decimal.Parse(cmds[1], CultureInfo.InvariantCulture);
								break;
							#endregion
							#region case "ToEquipNid": On Order
							case "ToEquipNid":
								order.ToEquipNid = int.Parse(cmds[1], CultureInfo.InvariantCulture);
								break;
							#endregion
							#region case "IsVendingReplenishment": On Order
							case "IsVendingReplenishment":
								// Accepts the "True" text that string.Format produced in ToBlob.
								order.IsVendingReplenishment = bool.Parse(cmds[1]);
								break;
							#endregion
							#region case "ReplenishmentVendTicketNumber": On Order
							case "ReplenishmentVendTicketNumber":
								order.ReplenishmentVendTicketNumber = int.Parse(cmds[1]);
								break;
							#endregion
							#region case "OrdersCreditInvoiceAppliedTo"
							case "OrdersCreditInvoiceAppliedTo":
								// The list is created when the first such command arrives.
								if (order.OrdersCreditInvoiceAppliedTo == null)
									order.OrdersCreditInvoiceAppliedTo = new List<Order.CreditInvoiceApply>();

								// A command with only three fields gets 0 in place of the missing
								// fourth field.
								decimal amount = cmds.Length == 3 ? 0 : decimal.Parse(cmds[3], CultureInfo.InvariantCulture);
								var applyToOrders = new Order.CreditInvoiceApply(int.Parse(cmds[1], CultureInfo.InvariantCulture),
									amount,
									decimal.Parse(cmds[2], CultureInfo.InvariantCulture));
								order.OrdersCreditInvoiceAppliedTo.Add(applyToOrders);
								break;
							#endregion
							#region case "IsCoopDeliveryPoint"
							case "IsCoopDeliveryPoint":
								order.IsCoopDeliveryPoint = cmds[1] == "1";
								break;
							#endregion
							#region case "CoopCusNid"
							case "CoopCusNid":
								order.CoopCusNid = int.Parse(cmds[1], CultureInfo.InvariantCulture);
								break;
							#endregion
							#region case "CMAOnNid" (Line level, this case is after parsing the Order header info)
							case "CMAOnNid":
								// These twelve values are pending for the next line and reset to
								// null after it.
								cMAOnNid = int.Parse(cmds[1], CultureInfo.InvariantCulture);
								break;
							#endregion
							#region case "CTMOnNid" (Line level, this case is after parsing the Order header info)
							case "CTMOnNid":
								cTMOnNid = int.Parse(cmds[1], CultureInfo.InvariantCulture);
								break;
							#endregion
							#region case "CCFOnNid" (Line level, this case is after parsing the Order header info)
							case "CCFOnNid":
								cCFOnNid = int.Parse(cmds[1], CultureInfo.InvariantCulture);
								break;
							#endregion
							#region case "CMAOffNid" (Line level, this case is after parsing the Order header info)
							case "CMAOffNid":
								cMAOffNid = int.Parse(cmds[1], CultureInfo.InvariantCulture);
								break;
							#endregion
							#region case "CTMOffNid" (Line level, this case is after parsing the Order header info)
							case "CTMOffNid":
								cTMOffNid = int.Parse(cmds[1], CultureInfo.InvariantCulture);
								break;
							#endregion
							#region case "CCFOffNid" (Line level, this case is after parsing the Order header info)
							case "CCFOffNid":
								cCFOffNid = int.Parse(cmds[1], CultureInfo.InvariantCulture);
								break;
							#endregion
							#region case "CMAOnAmt" (Line level, this case is after parsing the Order header info)
							case "CMAOnAmt":
								cMAOnAmt = decimal.Parse(cmds[1], CultureInfo.InvariantCulture);
								break;
							#endregion
							#region case "CTMOnAmt" (Line level, this case is after parsing the Order header info)
							case "CTMOnAmt":
								cTMOnAmt = decimal.Parse(cmds[1], CultureInfo.InvariantCulture);
								break;
							#endregion
							#region case "CCFOnAmt" (Line level, this case is after parsing the Order header info)
							case "CCFOnAmt":
								cCFOnAmt = decimal.Parse(cmds[1], CultureInfo.InvariantCulture);
								break;
							#endregion
							#region case "CMAOffAmt" (Line level, this case is after parsing the Order header info)
							case "CMAOffAmt":
								cMAOffAmt = decimal.Parse(cmds[1], CultureInfo.InvariantCulture);
								break;
							#endregion
							#region case "CTMOffAmt" (Line level, this case is after parsing the Order header info)
							case "CTMOffAmt":
								cTMOffAmt = decimal.Parse(cmds[1], CultureInfo.InvariantCulture);
								break;
							#endregion
							#region case "CCFOffAmt" (Line level, this case is after parsing the Order header info)
							case "CCFOffAmt":
								cCFOffAmt = decimal.Parse(cmds[1], CultureInfo.InvariantCulture);
							break;
							#endregion
							#region case "CommOverrideSlsEmpNid" (Line level, this case is after parsing the Order header info)
							case "CommOverrideSlsEmpNid":
								commOverrideSlsNid = int.Parse(cmds[1], CultureInfo.InvariantCulture);
								break;
							#endregion
							#region case "CommOverrideDrvEmpNid" (Line level, this case is after parsing the Order header info)
							case "CommOverrideDrvEmpNid":
								commOverrideDrvNid = int.Parse(cmds[1], CultureInfo.InvariantCulture);
								break;
							#endregion
							#region case "QtyCloseDateRequested" (Line level, this case is after parsing the Order header info)
							case "QtyCloseDateRequested":
								qtyCloseDateRequested = int.Parse(cmds[1], CultureInfo.InvariantCulture);
								break;
							#endregion
							#region case "QtyCloseDateShipped" (Line level, this case is after parsing the Order header info)
							case "QtyCloseDateShipped":
								qtyCloseDateShipped = int.Parse(cmds[1], CultureInfo.InvariantCulture);
								break;
							#endregion
							#region case "PalletLineChange" (CV) (On Order)
							case "PalletLineChange":
								// Adds to the same HandheldDeliveryAdjustments list as the
								// DeliveryAdjustment command, but through
								// FromBlobForPalletLineChange.
								order.HandheldDeliveryAdjustments.Add(DeliveryAdjustment.FromBlobForPalletLineChange(cmds[1]));
								break;
							#endregion
							#region case "ReturnsValidated" (On Order)
							case "ReturnsValidated":
								order.ReturnsValidated = true;
								break;
							#endregion
							#region case "POAAmount" (On Order)
							case "POAAmount":
								order.POAAmount = decimal.Parse(cmds[1], CultureInfo.InvariantCulture);
								break;
							#endregion
							#region case "POAExpected" (On Order)
							case "POAExpected":
								order.POAExpected = decimal.Parse(cmds[1], CultureInfo.InvariantCulture);
								break;
							#endregion
							#region case "IncludeChargeOrderInTotalDue" (On Order)
							case "IncludeChargeOrderInTotalDue":
								order.IncludeChargeOrderInTotalDue = true;
								break;
							#endregion
							#region case "VerifiedPalletLine" (On Order)
							case "VerifiedPalletLine":
								order.VerifiedPalletLines.Add(VerifiedPalletLine.FromBlob(cmds[1]));
								break;
							#endregion
							#region case "DeliveryAdjustment" (On Order)
							case "DeliveryAdjustment":
								order.HandheldDeliveryAdjustments.Add(DeliveryAdjustment.FromBlob(cmds[1]));
								break;
								#endregion
							#region case "QtyLayerRoundingAdjustment" (On OrderLine)
							case "QtyLayerRoundingAdjustment":
								// Layer rounding and CRV container type are delta-encoded and
								// never reset between lines.
								qtyLayerRoundingAdjustment = int.Parse(cmds[1], CultureInfo.InvariantCulture);
								break;
							#endregion
							#region case "CrvContainerTypeNid" (On OrderLine)
							case "CrvContainerTypeNid":
								crvContainerTypeNid = int.Parse(cmds[1], CultureInfo.InvariantCulture);
								break;
							#endregion
							#region case "DeliverySequence" (On Order)
							case "DeliverySequence":
								order.DeliverySequence = int.Parse(cmds[1], CultureInfo.InvariantCulture);
								break;
							#endregion
							#region case "SalesTaxStateB" (On Order)
							case "SalesTaxStateB":
								taxes = decimal.Parse(cmds[1], CultureInfo.InvariantCulture);
								break;
							#endregion
							#region case "SalesTaxStateC" (On Order)
							case "SalesTaxStateC":
								bal = decimal.Parse(cmds[1], CultureInfo.InvariantCulture);
								break;
							#endregion
							#region case "QtyShippedWhenVoided" (on OrderLine)
							case "QtyShippedWhenVoided":
								// Pending for the next line; used only when the order is voided.
								qtyShippedWhenVoidedOnlyForEarlyWarning = int.Parse(cmds[1], CultureInfo.InvariantCulture);
								break;
							#endregion
							#region case "PreservePricing" (On OrderLine)
							case "PreservePricing":
								preservePricing = true;
								break;
							#endregion
							#region case "NoteLink" (On OrderLine)
							case "NoteLink":
								noteLink = int.Parse(cmds[1], CultureInfo.InvariantCulture);
								break;
							#endregion
							#region case "OrderDEXStatus" (On Order)
							case "OrderDEXStatus":
								// byte.Parse here has no culture argument.
								order.OrderDEXStatus = (eOrderDEXStatus)byte.Parse(cmds[1]);
								break;
							#endregion
							#region case "IsForPlanogramReset": On Order
							case "IsForPlanogramReset":
								order.IsForPlanogramReset = true;
								break;
								#endregion
						}
						break;
					#endregion
					#region case eToken.DeliveryDate: On Order
					case eToken.DeliveryDate:
						order.DeliveredDate = f.DateOnlyValue;
						break;
					#endregion
					#region case eToken.PushOffDate: On Order
					case eToken.PushOffDate:
						// Parsed with the same yyyy-MM-dd pattern ToBlob writes.
						order.PushOffDate = DateTime.ParseExact(f.StringValue, "yyyy-MM-dd", null);
						break;
					#endregion
					#region case eToken.DriverNid: On Order
					case eToken.DriverNid:
						order.DrvEmpNid = f.GetRecNid();
						break;
					#endregion
					#region case eToken.SlsEmpNid: On Order
					case eToken.SlsEmpNid:
						order.SlsEmpNid = f.GetRecNid();
						break;
					#endregion
					#region case eToken.OrderTypeNid: On Order
					case eToken.OrderTypeNid:
						order.OrderTypeNid = f.GetRecNid();
						break;
					#endregion
					#region case eToken.IsBillAndHold: On Order
					case eToken.IsBillAndHold:
						order.IsBillAndHold = f.BoolValue;
						break;
					#endregion
					#region case eToken.PaymentTermsNid: On Order
					case eToken.PaymentTermsNid:
						order.PaymentTermsNid = f.GetRecNid();
						break;
					#endregion
					#region case eToken.IsBulkOrderFlag: On Order
					case eToken.IsBulkOrderFlag:
						order.IsBulkOrder = f.BoolValue;
						break;
					#endregion
					#region case eToken.IsChargeFlag: On Order
					case eToken.IsChargeFlag:
						order.IsCharge = f.BoolValue;
						break;
					#endregion
					#region case eToken.TaxableFlag: On Order
					case eToken.TaxableFlag:
						order.IsTaxable = f.BoolValue;
						break;
					#endregion
					#region case eToken.UsedCombinedForm: On Order
					case eToken.UsedCombinedForm:
						order.UsedCombinedForm = f.BoolValue;
						break;
					#endregion
					#region case eToken.EFTFlag: On Order
					case eToken.EFTFlag:
						order.IsEft = f.BoolValue;
						break;
					#endregion
					#region case eToken.PONum: On Order
					case eToken.PONum:
						order.PoNumber = f.StringValue;
						break;
					#endregion
					#region case eToken.PlacedWith: On Order
					case eToken.PlacedWith:
						order.TakenFrom = f.StringValue;
						break;
					#endregion
					#region case eToken.DeliveryNote: On Order
					case eToken.DeliveryNote:
						order.InvoiceNote = f.StringValue;
						break;
					#endregion
					#region case eToken.PackNote: On Order
					case eToken.PackNote:
						order.PackNote = f.StringValue;
						break;
					#endregion
					#region case eToken.SerializedItems: On Order
					case eToken.SerializedItems:
						order.SerializedItems = f.StringValue;
						break;
					#endregion
					#region case eToken.ReceivedBy: On Order
					case eToken.ReceivedBy:
						order.ReceivedBy = f.StringValue;
						break;
					#endregion
					#region case eToken.PushOffReason: On Order
					case eToken.PushOffReason:
						order.PushOffReason = f.StringValue;
						// Both reason tokens also set SkipReason, so the later one wins; ToBlob
						// writes VoidReason after PushOffReason.
						order.SkipReason = f.StringValue;
						break;
					#endregion
					#region case eToken.VoidReason: On Order
					case eToken.VoidReason:
						order.VoidReason = f.StringValue;
						order.SkipReason = f.StringValue;
						break;
					#endregion
					#region case eToken.OffInvoiceDiscPct: On Order
					case eToken.OffInvoiceDiscPct:
						order.OffInvoiceDiscPct = f.IntValue;
						break;
					#endregion
					#region case eToken.DiscountAmt: On Order
					case eToken.DiscountAmt:
						order.DiscountAmt = f.Decimal4Value;
						break;
					#endregion
					#region case eToken.TotalTax: On Order Written as fixed 4
					case eToken.TotalTax:
						// Kept in a local and passed to SetSalesTax as its first argument.
						slsTaxIn = f.Decimal4Value;
						break;
					#endregion
					#region case eToken.SalesTaxCounty: On Order Written as fixed 4
					case eToken.SalesTaxCounty:
						sfCounty = f.Decimal4Value;
						break;
					#endregion
					#region case eToken.SalesTaxState: On Order Written as fixed 4
					case eToken.SalesTaxState:
						sfState = f.Decimal4Value;
						break;
					#endregion
					#region case eToken.SalesTaxLocal: On Order Written as fixed 4
					case eToken.SalesTaxLocal:
						sfLocal = f.Decimal4Value;
						break;
					#endregion
					#region case eToken.SalesTaxCity: On Order Written as fixed 4
					case eToken.SalesTaxCity:
						sfCity = f.Decimal4Value;
						break;
					#endregion
					#region case eToken.SalesTaxWholesale: On Order Written as fixed 4
					case eToken.SalesTaxWholesale:
						sfWholesale = f.Decimal4Value;
						break;
					#endregion
					#region case eToken.TotalFreight: On Order Written as fixed 4
					case eToken.TotalFreight:
						order.TotalFreight = f.Decimal4Value;
						break;
					#endregion
					#region case eToken.IsExistingOrder: On Order
					case eToken.IsExistingOrder:
						order.IsExistingOrder = f.BoolValue;
						break;
					#endregion
					#region case eToken.PrintedReviewInvoice: On Order
					case eToken.PrintedReviewInvoice:
						order.PrintedReviewInvoice = f.BoolValue;
						break;
					#endregion
					#region case eToken.ItemNid: On OrderLine
					case eToken.ItemNid:
					{
						// Builds the OrderLine from all pending and running values, adds it to the
						// order, and then clears the values that must not carry over to the next
						// item.
						int itemNid = f.GetRecNid();
						OrderLine line = new OrderLine(databaseCache);
						line.ItemNid = itemNid;
						line.ItemWriteoffNid = itemWriteoffNid;
						// On a voided order the shipped quantity moves to QtyShippedWhenVoided,
						// taken from the explicit command or else from the running QtyShipped, and
						// QtyShipped becomes 0.
						if (order.IsVoided)
						{
							line.QtyShippedWhenVoided = qtyShippedWhenVoidedOnlyForEarlyWarning ?? qtyShipped;
							line.QtyShipped = 0;
						}
						else
						{
							line.QtyShippedWhenVoided = 0;
							line.QtyShipped = qtyShipped;
						}
						line.QtyOrdered = qtyOrdered;
						line.f.QtyLayerRoundingAdjustment = qtyLayerRoundingAdjustment;
						line.f.CrvContainerTypeNid = crvContainerTypeNid;
						line.QtyDeliveryDriverAdjustment = qtyDriverAdjustment;
						line.ItemNameOverride = itemNameOverride;
						line.UnitDeposit = unitDeposit;
						line.CarrierDeposit = carrierDeposit;
						line.BagCredit = bagCredit;
						line.StatePickupCredit = statePickupCredit;
						line.UnitFreight = unitFreight;
						line.UnitDeliveryCharge = unitDeliveryCharge;
						// Backordered quantity is consumed by this line and reset at once.
						line.QtyBackordered = qtyBackordered;
						qtyBackordered = 0;
						int qtyDiscountedTmp;
						// A line with no promotion or no discount gets 0. Otherwise an explicit
						// QtyDiscounted wins, and failing that the line's QtyShipped is used. For
						// example, promo 7, discount 0.25, shipped 10 and no command gives 10; a
						// voided order gives 0.
						if (promo1Nid == 0 || unitDisc == 0)
						{
							qtyDiscountedTmp = 0;
						}
						else if (qtyDiscounted != null)
						{
							qtyDiscountedTmp = qtyDiscounted.Value;
						}
						else
						{
							qtyDiscountedTmp = line.QtyShipped;
						}
						line.IsCloseDatedInMarket = isCloseDatedInMarket;
						// Has to be set before SetUnitPrice is called to avoid mis-interpretation of manual price
						line.SetUnitPrice(unitPrice, unitSplitCaseCharge, haveEditedPrice, isManualPrice);

						// If we didn't have QtyDiscounted, and this is not a DiscountOnlyLine, and the price is less than the discount, fix the discount value
						// (There is no UnitDisc for DiscountOnlyLines)
						decimal lineUnitDisc = unitDisc;
						// Example: a price of 1.50 and a discount of 2.00 with no QtyDiscounted
						// gives a line discount of 1.50. The unitDisc local itself is left
						// unchanged for following lines.
						if(qtyDiscounted == null && unitDisc > unitPrice && !OrderLine.IsDiscountOnly(unitPrice,unitDisc))
						{
							lineUnitDisc = unitPrice;
						}
						// No driver promo adjustment comes from the blob, so 0 is passed.
						decimal driverPromoAdjust = 0;
						line.SetPromoData(promo1Nid, qtyDiscountedTmp, lineUnitDisc, driverPromoAdjust, isManualDiscount, true);
						line.ForceManualRebate(isManualRebate);
						line.IsManualDeposit = isManualDeposit;
						line.BasePricesAndPromosOnQtyOrdered = basePricesAndPromosOnQtyOrdered;
						line.WasAutoCut = wasAutoCut;
						// -1 means the blob gave no tag, and the line then keeps its own default.
						if(mergeSequenceTag != -1) line.MergeSequenceTag = mergeSequenceTag;
						line.AutoFreeGoodsLine = autoFreeGoodsLine;
						line.IsPreferredFreeGoodLine = isPreferredFreeGoodLine;
						// When no original values were sent, the line's own parsed values are
						// used.
						line.OriginalQtyShipped = originalQtyShipped ?? line.QtyShipped;
						line.OriginalItemWriteoffNid = originalItemWriteoffNid ?? line.ItemWriteoffNid;
						line.Uniqueifier = uniqueifier;
						uniqueifier = 0; // Shouldn't have missing tokens to carry stuff over, but just in case...
						line.WasDownloaded = wasDownloaded;
						isCloseDatedInMarket = false; // Shouldn't have missing tokens to carry stuff over, but just in case...
						qtyDiscounted = null;
						isManualPrice = false;
						isManualDiscount = false;
						isManualDeposit = false;
						isManualRebate = false;
						basePricesAndPromosOnQtyOrdered = false;
						wasAutoCut = false;
						// The retail values are not reset afterwards, because ToBlob writes them
						// for every line.
						line.RetailPrice = retailPrice;
						line.EditedRetailPrice = editedRetailPrice;
						line.RetailDateCode = retailDateCode;
						line.RetailDateCodeQty = retailDateCodeQty;
						line.EditedRetailDateCodeEntry = editedRetailDateCodeEntry;
						line.QtyShippedWhenOpened = qtyShippedWhenOpened;
						qtyShippedWhenOpened = null;
						line.BuildTo = buildTo;
						line.Count = count;
						line.RouteBookBuildTo = routeBookBuildTo;
						// The date-code values are assigned only when present and then consumed.
						if(pickAndShipDateCodes != null)
						{
							line.PickAndShipDateCodes = pickAndShipDateCodes;
							pickAndShipDateCodes = null;
						}
						if(dateCode != null)
						{
							line.DateCode = dateCode;
							dateCode = null;
						}
						// For presell orders and deliveries of downloaded orders, missing parent
						// values default to the order's salesperson and ordered date. Other order
						// types keep null.
						if (order.OrderType == eOrderType.FreshPresellOrder || order.OrderType == eOrderType.DeliveryOfDownloadedOrder)
						{
							line.ParentSlsEmpNid = parentSlsEmpNid ?? order.SlsEmpNid;
							line.ParentOrderedDate = parentOrderedDate ?? order.OrderedDate;
						}
						else
						{
							line.ParentSlsEmpNid = parentSlsEmpNid;
							line.ParentOrderedDate = parentOrderedDate;
						}

						line.CMAOnNid = cMAOnNid;
						line.CTMOnNid = cTMOnNid;
						line.CCFOnNid = cCFOnNid;
						line.CMAOffNid = cMAOffNid;
						line.CTMOffNid = cTMOffNid;
						line.CCFOffNid = cCFOffNid;
						line.CMAOnAmt = cMAOnAmt;
						line.CTMOnAmt = cTMOnAmt;
						line.CCFOnAmt = cCFOnAmt;
						line.CMAOffAmt = cMAOffAmt;
						line.CTMOffAmt = cTMOffAmt;
						line.CCFOffAmt = cCFOffAmt;
						line.CommOverrideSlsEmpNid = commOverrideSlsNid;
						line.CommOverrideDrvEmpNid = commOverrideDrvNid;
						line.QtyCloseDateRequested = qtyCloseDateRequested;
						line.QtyCloseDateShipped = qtyCloseDateShipped;
						line.PreservePricing = preservePricing;
						line.NoteLink = noteLink;

						// On a fresh presell order, an ordered item whose sell status is not OK
						// has its ordered and shipped quantity zeroed; vending replenishments are
						// not checked.
						if (order.OrderType == eOrderType.FreshPresellOrder && !order.IsVendingReplenishment && qtyOrdered > 0 && order.GetSellStatus(itemNid) != AuthorizedItemStatus.OK)
						{
							line.QtyOrderedAndShipped = 0;
						}

						// Seq is zero-based: it equals the number of lines added before this one.
						line.Seq = order.OrderLines.Count;
						order.AddOrderLine(line);

						// Clear per-line control values so a missing token does not carry an old value over to the next item.
						buildTo = -1;
						count = -1;
						routeBookBuildTo = -1;
						itemNameOverride = null;

						cMAOnNid = null;
						cTMOnNid = null;
						cCFOnNid = null;
						cMAOffNid = null;
						cTMOffNid = null;
						cCFOffNid = null;
						cMAOnAmt = null;
						cTMOnAmt = null;
						cCFOnAmt = null;
						cMAOffAmt = null;
						cTMOffAmt = null;
						cCFOffAmt = null;
						commOverrideSlsNid = null;
						commOverrideDrvNid = null;
						qtyCloseDateRequested = null;
						qtyCloseDateShipped = null;
						qtyShippedWhenVoidedOnlyForEarlyWarning = null;
						originalQtyShipped = null;
						originalItemWriteoffNid = null;
						parentSlsEmpNid = null;
						parentOrderedDate = null;

						preservePricing = false;
						noteLink = 0;

						break;
					}
					#endregion
					#region case eToken.QtyOrdered
					case eToken.QtyOrdered:
						qtyOrdered = f.IntValue;
						break;
					#endregion
					#region case eToken.QtyShipped
					case eToken.QtyShipped:
						qtyShipped = f.IntValue;
						break;
					#endregion
					#region case eToken.QtyDeliveryDriverAdjustment
					case eToken.QtyDeliveryDriverAdjustment:
						qtyDriverAdjustment = f.IntValue;
						break;
					#endregion
					#region case eToken.IsNewlyAddedItem: On OrderLine
					case eToken.IsNewlyAddedItem:
						bool isNewlyAddedItem = f.BoolValue;
						break;
					#endregion
					#region case eToken.RetailPrice: On OrderLine Written as fixed 2
					case eToken.RetailPrice:
						retailPrice = f.Decimal2Value;
						break;
					#endregion
					#region case eToken.EditedRetailPrice: On OrderLine
					case eToken.EditedRetailPrice:
						editedRetailPrice = f.BoolValue;
						break;
					#endregion
					#region case eToken.RetailDateCode: On OrderLine
					case eToken.RetailDateCode:
						retailDateCode = new ShortDate(DateTime.ParseExact(f.StringValue, "yyyy-MM-dd", null));
						break;
					#endregion
					#region case eToken.RetailDateCodeQty: On OrderLine
					case eToken.RetailDateCodeQty:
						retailDateCodeQty = f.IntValue;
						break;
					#endregion
					#region case eToken.EditedRetailDateCodeEntry: on OrderLine
					case eToken.EditedRetailDateCodeEntry:
						editedRetailDateCodeEntry = f.BoolValue;
						break;
					#endregion
					#region case eToken.QtyShippedWhenOpened: On OrderLine
					case eToken.QtyShippedWhenOpened:
						qtyShippedWhenOpened = f.IntValue;
						break;
					#endregion
					#region case eToken.UnitPrice: On OrderLine, Written as fixed 4
					case eToken.UnitPrice:
						unitPrice = f.Decimal4Value;
						break;
					#endregion
					#region case eToken.UnitDisc: On OrderLine, Written as fixed 4
					case eToken.UnitDisc:
						unitDisc = f.Decimal4Value;
						break;
					#endregion
					#region case eToken.UnitSplitCaseCharge: On OrderLine, Written as fixed 4
					case eToken.UnitSplitCaseCharge:
						unitSplitCaseCharge = f.Decimal4Value;
						break;
					#endregion
					#region case eToken.UnitDeposit: On OrderLine, Written as fixed 4
					case eToken.UnitDeposit:
						unitDeposit = f.Decimal4Value;
						break;
					#endregion
					#region case eToken.CarrierDeposit: On OrderLine, Written as fixed 4
					case eToken.CarrierDeposit:
						carrierDeposit = f.Decimal4Value;
						break;
					#endregion
					#region case eToken.UnitFreight (same value as zzz_Promo2Nid): On OrderLine, Written as fixed 2
					case eToken.zzz_Promo2Nid:
						unitFreight = f.Decimal2Value;
						break;
					#endregion
					#region case eToken.UnitDeliveryCharge (same value as zzz_Promo2Disc): On OrderLine, Written as fixed 2
					case eToken.zzz_Promo2Disc:
						unitDeliveryCharge = f.Decimal2Value;
						break;
					#endregion
					#region case eToken.zzz_AutoPrice: on OrderLine, Written as fixed 4, but eaten and ignored: Calculated.
					case eToken.zzz_AutoPrice:
						decimal autoPrice = f.Decimal4Value;
						break;
					#endregion
					#region case eToken.Promo1Nid: On OrderLine
					case eToken.Promo1Nid:
						promo1Nid = f.GetRecNid();
						break;
					#endregion
					#region case eToken.zzz_Promo1Disc: on OrderLine, Written as fixed 4, eaten and ignored: Calculated.
					case eToken.zzz_Promo1Disc:
						// eaten and ignored: Calculated
						decimal promo1Disc = f.Decimal4Value;
						break;
					#endregion
					#region case eToken.ItemWriteoffNid: On OrderLine
					case eToken.ItemWriteoffNid:
						itemWriteoffNid = f.GetRecNid();
						break;
					#endregion
					#region case eToken.ItemNameOverride: On OrderLine
					case eToken.ItemNameOverride:
						itemNameOverride = f.StringValue;
						break;
					#endregion
					#region case eToken.BuildTo: On OrderLine
					case eToken.BuildTo:
						buildTo = f.IntValue;
						break;
					#endregion
					#region case eToken.Count: On OrderLine
					case eToken.Count: // Written as fixed 2
						count = f.Decimal2Value; // Written as fixed 2
						break;
					#endregion
					#region case eToken.RouteBookBuildTo: On OrderLine
					case eToken.RouteBookBuildTo: // Written as fixed 2
						routeBookBuildTo = f.Decimal2Value;
						break;
					#endregion
					#region case eToken.ShelfCount: On OrderLine, Written as fixed 2 but eaten and ignored.
					case eToken.ShelfCount: // Written as fixed 2 but eaten and ignored.
						decimal shelfCount = f.Decimal2Value;
						break;
					#endregion
					#region case eToken.IsNewBuildTo: On OrderLine, but eaten and ignored entirely.
					case eToken.IsNewBuildTo:
						bool isNewBuildTo = f.BoolValue;
						break;
					#endregion
					#region case eToken.MergeSequenceTag: On OrderLine
					case eToken.MergeSequenceTag:
						mergeSequenceTag = (short)f.IntValue;
						break;
					#endregion
					#region case eToken.AutoFreeGoodsLine: On OrderLine
					case eToken.AutoFreeGoodsLine:
						autoFreeGoodsLine = f.BoolValue;
						break;
					#endregion
					#region eToken.IsPreferredFreeGoodLine: On OrderLine
					case eToken.IsPreferredFreeGoodLine:
						isPreferredFreeGoodLine = f.BoolValue;
						break;
					#endregion
					#region case eToken.ParentOrderedDate: On OrderLine
					case eToken.ParentOrderedDate:
						parentOrderedDate = f.DateTimeValue;
						break;
					#endregion
					#region case eToken.ParentSlsEmpNid: On OrderLine
					case eToken.ParentSlsEmpNid:
						parentSlsEmpNid = f.IntValue;
						break;
					#endregion
					#region case eToken.VoidReasonNid: On Order
					case eToken.VoidReasonNid:
						order.VoidReasonNid = f.GetRecNid();
						break;
					#endregion
					#region Ignored tokens
					case (eToken)'"':
						break;
					case (eToken)'\'':
						break;
					#endregion
					#region case eToken.EntryTime On Order
					case eToken.EntryTime:
						// EntryTime not supported by desktop.
						break;
					#endregion
					#endregion
				}
			}
			// Applied once, after every tax token has been read, whatever order the tokens came
			// in.
			order.SetSalesTax(slsTaxIn, sfState, taxes, bal, sfCounty, sfCity, sfLocal, sfWholesale);

			// CRV is computed from the cached customer, the item info and the order type nid.
			// Discount-only lines and manual-deposit lines are skipped.
			foreach(OrderLine ol in order.OrderLines)
			{
				if(!ol.IsDiscountOnlyLine && !ol.IsManualDeposit)
				{
					ol.UnitCRV = databaseCache.GetItemCRV(customer, databaseCache.GetItemInfo(ol.ItemNid), order.OrderTypeNid);
				}
			}

			// The partitioner arrays are replaced only when the blob supplied entries.
			if(orderNumbers.Count > 0)
			{
				order.OrderNumbersForPartitioner = orderNumbers.ToArray();
			}
			if(difp.Count > 0)
			{
				order.DeliveryInfo = difp.ToArray();
			}

			// Fixing these values here would apply to ALL adopted order headers, which is not desirable AFAICT.
			switch(order.OrderType)
			{
				// Blob EntryTime tokens are ignored, so a presell order's entry time is the local
				// time at which it is parsed.
				case eOrderType.FreshPresellOrder:
					order.IsPresell = true;
					order.EntryTime = DateTime.Now;
					break;
				case eOrderType.DeliveryOfDownloadedOrder:
					// A downloaded order counts as delivered by the handheld driver unless it is
					// voided or has a push-off date.
					if(!order.IsVoided && (order.PushOffDate == DateTime.MinValue))
					{
						order.DeliveredByHandheld = true;
						order.DeliveredByNid = order.DrvEmpNid;
					}
					break;
				// Off-truck orders are always marked as delivered by the handheld driver.
				case eOrderType.FreshOfftruckOrder:
					order.DeliveredByHandheld = true;
					order.DeliveredByNid = order.DrvEmpNid;
					order.IsOffTruck = true;
					break;
				default:
					break;
			}

			// Called only after every line and header value is in place, and before IsFromBlobbing
			// is cleared.
			order.EndConstructor(false);
			order.IsFromBlobbing = false;
			return order;
		}

		#endregion
	}
}
