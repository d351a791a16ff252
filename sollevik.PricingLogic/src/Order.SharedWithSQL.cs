/*
 * Builds an order's event timeline and holds several nested data holders used with orders.
 * GetTimelineEntries lazily pulls one candidate entry per event stage from GetTempTimelineEntries,
 * keeps those IsRequiredTimelineEntry accepts based on delivery state, and converts each to
 * TicketTimelineEntry. Each candidate pairs an employee id with a date read from the order's own
 * properties, using DateTime.MinValue or a zero id to mean the step has not happened.
 * ReceivableInfo turns payment totals, terms and dates into a one-line payment description by
 * checking a fixed order of cases. Fields, SqlInfo, CreditInvoiceApply, MinimumOrderQtyNotMetInfo
 * and AssociatedOrder only carry values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.ComponentModel;

namespace sollevik.PricingLogic
{
    public partial class Order : INotifyPropertyChanged, IDrCrOrder
    {
        /// <summary>
        /// DateTime.MinValue marks an unset date, so an order counts as delivered as soon as
        /// DeliveredDate holds any other value. This is independent of DeliveredByNid, which the
        /// Delivered timeline entry uses for its HasInfo flag, so the two checks can disagree.
        /// </summary>
        public bool IsDelivered { get { return DeliveredDate != DateTime.MinValue; } }

        /// <summary>
        /// The returned sequence is lazy: order properties are read when it is enumerated, not when
        /// this method is called, and each new enumeration rebuilds every entry.
        /// commitEmptyInvoices is used only to decide whether the OTL commit entry counts as
        /// needed.
        /// </summary>
        public IEnumerable<TicketTimelineEntry> GetTimelineEntries( bool commitEmptyInvoices )
        {
            var tempEntries = GetTempTimelineEntries( commitEmptyInvoices );

            // Where keeps the fixed order in which GetTempTimelineEntries yields entries, so
            // callers get events in stage order rather than sorted by EventTime.
            var entries = tempEntries.Where( IsRequiredTimelineEntry ).Select( CastToRealEntryType );

            return entries;
        }

        /// <summary>
        /// Entries with HasInfo are kept in both branches, so recorded events always show. Needed
        /// events without info show only before delivery. For example, an undelivered order with
        /// NeedsVerification true and VerifiedByNid 0 keeps a pending Verified entry, but once
        /// DeliveredDate is set that entry is dropped.
        /// </summary>
        private bool IsRequiredTimelineEntry( TempTimelineEntry entry )
        {
            if ( IsDelivered && entry.HasInfo ) return true;

            // Only reached for delivered orders without info or for undelivered orders; an entry
            // neither recorded nor needed falls through to false.
            if ( !IsDelivered )
                if ( entry.HasInfo || entry.IsNeededEvent ) return true;

            return false;
        }

        /// <summary>
        /// Performs no mapping; returning the entry as a TicketTimelineEntry compiles only because
        /// TempTimelineEntry is assignable or implicitly convertible to that type.
        /// </summary>
        private TicketTimelineEntry CastToRealEntryType( TempTimelineEntry entry )
        {
            return entry;
        }

        /// <summary>
        /// Yields sixteen candidate entries in a fixed stage order. The variable numbers do not
        /// follow that order: e10 (staged) comes between pick list and delivery document, e11
        /// (loaded) between delivery document and delivered, and eP (palletized) after voided. Each
        /// entry is built only when the caller advances to it.
        /// </summary>
        IEnumerable<TempTimelineEntry> GetTempTimelineEntries( bool commitEmptyInvoices )
        {
            // The ordered and entered entries take HasInfo from their dates rather than an
            // employee id, and both are always needed. On an undelivered order they therefore
            // appear even when unset. Both credit EnteredByNid as the employee, because no
            // separate id is read for the ordered event.
            var e1 = new TempTimelineEntry
            {
                EmpNid = EnteredByNid,
                EventTime = OrderedDate,
                EventType = TicketTimelineEntry.eEventType.OrderedForVendor,
                HasInfo = ( OrderedDate != DateTime.MinValue ),
                IsNeededEvent = true,
            };
            yield return e1;

            var e2 = new TempTimelineEntry
            {
                EmpNid = EnteredByNid,
                EventTime = EnteredDate,
                EventType = TicketTimelineEntry.eEventType.OrderEntered,
                HasInfo = ( EnteredDate != DateTime.MinValue ),
                IsNeededEvent = true,
            };
            yield return e2;

            // From here on HasInfo tests the employee id, not the date. A nonzero
            // AuthenticatedByNid with AuthenticatedDate still at MinValue is therefore reported as
            // recorded, and its EventTime is MinValue.
            var e3 = new TempTimelineEntry
            {
                EmpNid = AuthenticatedByNid,
                EventTime = AuthenticatedDate,
                EventType = TicketTimelineEntry.eEventType.Authenticated,
                HasInfo = ( AuthenticatedByNid != 0 ),
                IsNeededEvent = NeedsAuthentication,
            };
            yield return e3;

            // Whether verification, pick list, staging, delivery document, loading, delivery
            // confirmation and follow-up invoice are needed comes from the order's matching Needs
            // flags. Clearing a flag hides that pending step on undelivered orders.
            var e4 = new TempTimelineEntry
            {
                EmpNid = VerifiedByNid,
                EventTime = VerifiedDate,
                EventType = TicketTimelineEntry.eEventType.Verified,
                HasInfo = ( VerifiedByNid != 0 ),
                IsNeededEvent = NeedsVerification,
            };
            yield return e4;

            var e5 = new TempTimelineEntry
            {
                EmpNid = PickListByNid,
                EventTime = PickListDate,
                EventType = TicketTimelineEntry.eEventType.PickListed,
                HasInfo = ( PickListByNid != 0 ),
                IsNeededEvent = NeedsPickList,
            };
            yield return e5;

            var e10 = new TempTimelineEntry
            {
                EmpNid = StagedByNid,
                EventTime = StagedDate,
                EventType = TicketTimelineEntry.eEventType.Staged,
                HasInfo = ( StagedByNid != 0 ),
                IsNeededEvent = NeedsToBeStaged,
            };
            yield return e10;

            var e6 = new TempTimelineEntry
            {
                EmpNid = DeliveryDocumentByNid,
                EventTime = DeliveryDocumentDate,
                EventType = TicketTimelineEntry.eEventType.CreatedDeliveryDocument,
                HasInfo = ( DeliveryDocumentByNid != 0 ),
                IsNeededEvent = NeedsDeliveryDocument,
            };
            yield return e6;

            var e11 = new TempTimelineEntry
            {
                EmpNid = LoadedByNid,
                EventTime = LoadedDate,
                EventType = TicketTimelineEntry.eEventType.Loaded,
                HasInfo = ( LoadedByNid != 0 ),
                IsNeededEvent = NeedsToBeLoaded,
            };
            yield return e11;

            var e7 = new TempTimelineEntry
            {
                EmpNid = DeliveredByNid,
                EventTime = DeliveredDate,
                EventType = TicketTimelineEntry.eEventType.Delivered,
                HasInfo = ( DeliveredByNid != 0 ),
                IsNeededEvent = NeedsDeliveryConfirmation,
            };
            yield return e7;

            var e8 = new TempTimelineEntry
            {
                EmpNid = FollowupInvoiceByNid,
                EventTime = FollowupInvoiceDate,
                EventType = TicketTimelineEntry.eEventType.FollowupInvoiced,
                HasInfo = ( FollowupInvoiceByNid != 0 ),
                IsNeededEvent = NeedsFollowupInvoice,
            };
            yield return e8;

            // Voided, palletized, the EDI entries and dispatched are never marked as needed, so
            // IsRequiredTimelineEntry keeps them only once their employee id is nonzero, whatever
            // the delivery state.
            var e9 = new TempTimelineEntry
            {
                EmpNid = VoidedByNid,
                EventTime = VoidedDate,
                EventType = TicketTimelineEntry.eEventType.Voided,
                HasInfo = ( VoidedByNid != 0 ),
                IsNeededEvent = false,
            };
            yield return e9;

            var eP = new TempTimelineEntry
            {
                EmpNid = PalletizedByNid,
                EventTime = PalletizedDate,
                EventType = TicketTimelineEntry.eEventType.Palletized,
                HasInfo = ( PalletizedByNid != 0 ),
                IsNeededEvent = false,
            };
            yield return eP;

            var e12 = new TempTimelineEntry
            {
                EmpNid = EdiShipNoticeByNid,
                EventTime = EdiShipNoticeDate,
                EventType = TicketTimelineEntry.eEventType.EdiShipNotice,
                HasInfo = ( EdiShipNoticeByNid != 0 ),
                IsNeededEvent = false,
            };
            yield return e12;

            var e13 = new TempTimelineEntry
            {
                EmpNid = EdiPaymentByNid,
                EventTime = EdiPaymentDate,
                EventType = TicketTimelineEntry.eEventType.EdiPayment,
                HasInfo = ( EdiPaymentByNid != 0 ),
                IsNeededEvent = false,
            };
            yield return e13;

            var e14 = new TempTimelineEntry
            {
                EmpNid = EdiInvoiceByNid,
                EventTime = EdiInvoiceDate,
                EventType = TicketTimelineEntry.eEventType.EdiInvoice,
                HasInfo = ( EdiInvoiceByNid != 0 ),
                IsNeededEvent = false,
            };
            yield return e14;

            var e15 = new TempTimelineEntry
            {
                EmpNid = DispatchedByNid,
                EventTime = DispatchedDate,
                EventType = TicketTimelineEntry.eEventType.Dispatched,
                HasInfo = ( DispatchedByNid != 0 ),
                IsNeededEvent = false,
            };
            yield return e15;

            // The OTL commit entry is the only one whose needed flag depends on the caller's
            // argument; NeedsOTLCommit receives commitEmptyInvoices unchanged.
            var e16 = new TempTimelineEntry
            {
                EmpNid = OTLCommitByNid,
                EventTime = OTLCommitDate,
                EventType = TicketTimelineEntry.eEventType.OTLCommitted,
                HasInfo = ( OTLCommitByNid != 0 ),
                IsNeededEvent = NeedsOTLCommit( commitEmptyInvoices ),
            };
            yield return e16;
        }


        /// <summary>
        /// Pairs an order with an amount to apply against it. OrderNumber and OrderAmountDue can be
        /// set only through the constructor, while ApplyAmount stays publicly settable so it can be
        /// adjusted after creation.
        /// </summary>
        public class CreditInvoiceApply
        {
            public int OrderNumber { get; private set; }
            public decimal OrderAmountDue { get; private set; }
            public decimal ApplyAmount { get; set; }

            /// <summary>
            /// Parameter names match the property names, so each assignment needs the this
            /// qualifier to target the property rather than the parameter.
            /// </summary>
            public CreditInvoiceApply( int OrderNumber, decimal OrderAmountDue, decimal ApplyAmount )
            {
                this.OrderNumber = OrderNumber;
                this.OrderAmountDue = OrderAmountDue;
                this.ApplyAmount = ApplyAmount;
            }
        }

        /// <summary>
        /// Mutable value type with public fields only, so assigning or passing it copies every
        /// field. Changes made to a copy do not reach the original. Nullable members such as
        /// DueDate, PromoDate and the Comm ids can hold null where the other numeric fields default
        /// to zero.
        /// </summary>
        public struct Fields
        {
            public ShortDate? PromoDate;
            public Int32 OrderNumber;
            public bool IsSaleToPrivateAgent;
            public bool IsSaleViaPrivateAgent;
            public Int32 PrivateAgentsPurchaseTicketNumber;
            public Int32 EnteredByNid;
            public Int32 TrkNid;
            public Int32 HostWhseNid;
            public Int32 CompanyNid;
            public eWMSLocationType WMSLocationType;
            public eOrderDEXStatus OrderDEXStatus;
            public Int32 WMSLocationID;
            public Int32 WhseNid;
            public Int32 DropPointNid;
            public Int32 DrvEmpNid;
            public Int32 SlsEmpNid;
            public Int32? CommDrvEmpNid;
            public Int32? CommSlsEmpNid;
            public Int32 ToCusNid;
            public Int32 ToEquipNid;
            public Int32 FromDistributorNid;
            public Int32 ToDistributorNid;
            public Int32? AutoCODPriorPaymentTermsNid;
            public Int32 PaymentTermsNid;
            public ShortDate? DueDate;
            public Int32 AuthenticatedByNid;
            public Int32 VerifiedByNid;
            public Int32 PickListByNid;
            public Int32 DispatchedByNid;
            public Int32 PalletizedByNid;
            public Int32 EdiShipNoticeByNid;
            public Int32 EdiInvoiceByNid;
            public Int32 EdiPaymentByNid;
            public Int32 OTLCommitByNid;
            public Int32 StagedByNid;
            public Int32 DeliveryDocumentByNid;
            public Int32 LoadedByNid;
            public Int32 DeliveredByNid;
            public Int32 FollowupInvoiceByNid;
            public Int32 VoidedByNid;
            public Int32 ReconciliationNid;
            public Int32? DriverDiscrepancyReconciliationWhseNid;
            public string DriverDiscrepancyBankDepositID;
            public Int32 LedgerBatchNid;
            public Int32 InventoryBatchNid;
            public Int32 OrderTypeNid;
            public Int32 OriginalTicketNumber;
            public Int32 ReplenishmentVendTicketNumber;
            public bool IsPickableOrder;
            public bool IsNonRetail;
            public DateTime OrderedDate;
            public DateTime ShippedDate;
            public DateTime EnteredDate;
            public bool IsAP;
            public bool IsSpecialPaymentTerms;
            public bool IsPresell;
            public bool IsCoop;
            public bool IsCoopDeliveryPoint;
            public Int32 CoopCusNid;
            public bool IsBillAndHold;
            public bool IsTelsell;
            public bool IsOffTruck;
            public bool IsHotShot;
            public bool IsOtc;
            public bool IsVendingReplenishment;
            public bool IsTruckReplenishment;
            public bool IsLegacyTicket;
            public bool IsSkippedDelivery;
            public bool DeliveredByHandheld;
            public bool IsBulkOrder;
            public bool IsShipAddressOverridden;
            public string ShipAdr1;
            public string ShipAdr2;
            public string ShipCity;
            public string ShipState;
            public string ShipZip;
            public Int32 InDistributorPurchaseTicketNumber;
            public Int32 DeliverySequence;
            public string TakenFrom;
            public string PoNumber;
            public string PackNote;
            public string InvoiceNote;
            public string ReceivablesNote;
            public string TaxExemptNum;
            public string SkipReason;
            public bool IsVoided;
            public bool IsExported;
            public decimal TermDiscountPct;
            public Int32 TermDiscountDays;
            public bool IsEarlyPay;
            public decimal EarlyPayDiscountAmt;
            public bool IsCharge;
            public bool IsEft;
            public Int32 OffInvoiceDiscPct;
            public Int32 DaysToPay;
            public decimal? LegacyBalance;
            public bool NeedsAuthentication;
            public bool NeedsVerification;
            public bool NeedsPickList;
            public bool NeedsToBeStaged;
            public bool NeedsDeliveryDocument;
            public bool NeedsToBeLoaded;
            public bool NeedsDeliveryConfirmation;
            public bool NeedsFollowupInvoice;
            public WaitingForWhat WaitingForWhat;
            public DateTime AuthenticatedDate;
            public DateTime VerifiedDate;
            public DateTime PickListDate;
            public DateTime DispatchedDate;
            public DateTime PalletizedDate;
            public DateTime EdiShipNoticeDate;
            public DateTime EdiInvoiceDate;
            public DateTime EdiPaymentDate;
            public DateTime OTLCommitDate;
            public DateTime StagedDate;
            public DateTime DeliveryDocumentDate;
            public DateTime LoadedDate;
            public DateTime DeliveredDate;
            public DateTime FollowupInvoiceDate;
            public DateTime VoidedDate;
            public bool IsReconciled;
            public Int32 OriginalErroneousOrderNumber;
            public Int32 PushedOffCloneOrderNumber;
            public Int32 CoopTicketNumber;
            public Int32 PushedOffCount;
            public bool IsOffScheduleDelivery;
            public bool IsAutoDeliveryCharge;
            public bool ProcessedByOrdersToLoads;
            public Int32 SummaryTransferTicketNumber;
            public Int32 HotShotTransferOutTicketNumber;
            public byte LoadNumber;
            public decimal DiscountAmt;
            public decimal TotalPaidOff;
            public decimal TotalCreditUsed;
            public Int32 DeliveryChargeNid;
            public decimal TotalFreight;
            public bool DoNotChargeUnitFreight;
            public bool DoNotChargeUnitDeliveryCharge;
            public bool IsTaxable;
            public decimal SalesTax;
            public decimal SalesTaxState;
            public decimal SalesTaxStateB;
            public decimal SalesTaxStateC;
            public decimal SalesTaxCounty;
            public decimal SalesTaxCity;
            public decimal SalesTaxLocal;
            public decimal SalesTaxWholesale;
            public Int32 Dr_SalesTax;
            public Int32 Dr_SalesTaxState;
            public Int32 Dr_SalesTaxStateB;
            public Int32 Dr_SalesTaxStateC;
            public Int32 Dr_SalesTaxCounty;
            public Int32 Dr_SalesTaxCity;
            public Int32 Dr_SalesTaxLocal;
            public Int32 Dr_SalesTaxWholesale;
            public Int32 Dr_TotalFreight;
            public Int32 Dr_DiscountAmt;
            public Int32 Cr_SalesTax;
            public Int32 Cr_SalesTaxState;
            public Int32 Cr_SalesTaxStateB;
            public Int32 Cr_SalesTaxStateC;
            public Int32 Cr_SalesTaxCounty;
            public Int32 Cr_SalesTaxCity;
            public Int32 Cr_SalesTaxLocal;
            public Int32 Cr_SalesTaxWholesale;
            public Int32 Cr_TotalFreight;
            public Int32 Cr_DiscountAmt;
            public int? LegacySourceNid;
            public string LegacyOrderNumber;
            public string ReceivedBy;
            public Int32 VoidReasonNid;
            public Int32 ServiceTicketNumber;
            public decimal POAAmount;
            public Int32 BillAndHoldOrderNumber;
            public Int32 BillAndHoldBuddyOrderNumber;
            public eBillAndHoldTransactionType BillAndHoldTransactionType;
            public bool DoNotOptimizePallets;
            public bool IsForPlanogramReset;

            /// <summary>
            /// True only while the order has a positive warehouse id, is undelivered, and has a
            /// pick list or delivery document date. For example, WhseNid 5, DeliveredDate MinValue
            /// and PickListDate set gives true. Setting DeliveredDate or having WhseNid 0 gives
            /// false.
            /// </summary>
            public bool GetIsAlreadyPicked()
            {
                return ( this.WhseNid > 0 && ( this.DeliveredDate == DateTime.MinValue &&
                                               ( this.PickListDate != DateTime.MinValue || this.DeliveryDocumentDate != DateTime.MinValue ) ) );
            }

        }

        /// <summary>
        /// Plain holder for order totals: monetary amounts as decimal, counts, weights, volume and
        /// ten product-class totals as int. There is no logic here, so every field starts at zero
        /// until assigned.
        /// </summary>
        public class SqlInfo
        {
            public decimal TotalSale, TotalUnitFreight, TotalUnitDeliveryCharge, TotalDisc, TotalDepositCollected, TotalDepositCredited, TotalRefunded, TotalCost;
            public int TotalKegs, TotalCases, TotalOther, TotalGrosslbs, TotalVolume;
            public int TotalProductClass1, TotalProductClass2, TotalProductClass3, TotalProductClass4, TotalProductClass5;
            public int TotalProductClass6, TotalProductClass7, TotalProductClass8, TotalProductClass9, TotalProductClass10;
        }

        /// <summary>
        /// Describes an order's payment state as text for display, and ToString returns the same
        /// text. All inputs are settable properties that Description reads each time it is
        /// evaluated, so nothing is cached.
        /// </summary>
        public class ReceivableInfo
        {
            /// <summary>
            /// ZeroInvoiceText is empty so a zero invoice gets a blank description, unlike a
            /// zero-charge order that is not a zero invoice.
            /// </summary>
            static string VoidedText = "Voided", PaidInFullText = "Paid in full", NoChargeText = "No charge", ZeroInvoiceText = "";
            static string CreditFormat = "{0:c2} credit";
            static string CreditWithBalanceFormat = "{0:c2} credit ({1:c2} remaining)";
            /// <summary>
            /// Composite format strings use {0:c2} for currency with two decimals and {1:d} for a
            /// short date, so output follows the current culture's currency and date formats.
            /// </summary>
            static string EFTFormat = "{0:c2} to be paid by EFT on {1:d}";
            static string EFTDiscountFormat = "{0:c2} to be paid by EFT on {1:d} (includes {2:c2} early-pay discount)";
            static string CODFormat = "Pay {0:c2} on receipt (COD)";
            static string ChargeFormat = "Charge {0:c2} on account";
            static string DueByDateFormat = "Pay {0:c2} by {1:d}";
            /// <summary>
            /// Placeholders are the full amount, the normal due date, the discounted amount, the
            /// early-pay date and the saving, in that order; the non-EFT discount branch below
            /// passes its arguments in that sequence.
            /// </summary>
            static string DiscountFormat = "Pay {0:c2} by {1:d}, or pay {2:c2} by {3:d} to save {4:c2}";

            public bool IsVoided { get; set; }
            public bool IsZeroInvoice { get; set; }
            public Money2 TotalCredited { get; set; }
            public Money2 TotalCreditRemaining { get; set; }
            public bool IsEft { get; set; }
            public bool IsCharge { get; set; }
            public int PaymentTermsNid { get; set; }
            public ShortDate SalesHistoryDate { get; set; }
            public ShortDate? DueDate { get; set; }
            public Money2 TotalCharged { get; set; }
            public Money2 TotalReceivableRemaining { get; set; }
            public ShortDate? EarlyPayByDate { get; set; }
            public Money2 EarlyPayDiscountAmtPossible { get; set; }
            public decimal TermDiscountPct { get; set; }

            /// <summary>
            /// Derived on each read by Money2 subtraction. For example, 100.00 remaining with a
            /// 2.00 possible early-pay discount gives 98.00.
            /// </summary>
            public Money2 TotalReceivableRemainingAfterEarlyPayDiscount
            {
                get
                {
                    return TotalReceivableRemaining - EarlyPayDiscountAmtPossible;
                }
            }

            public override string ToString()
            {
                return Description;
            }

            /// <summary>
            /// Cases are checked in priority order: voided, then credit, then zero charge, then
            /// paid in full, then payment terms. An earlier match hides later facts; a voided order
            /// with a credit still reads only "Voided".
            /// </summary>
            public string Description
            {
                get
                {
                    if ( IsVoided )
                        return VoidedText;

                    // A credit takes precedence over any charge. If nothing of the credit has been
                    // used, only the total is shown. For example, 50.00 credited with 20.00
                    // remaining produces the remaining-balance form showing both amounts.
                    if ( TotalCredited > 0 )
                        if ( TotalCreditRemaining == TotalCredited )
                            return String.Format( CreditFormat, TotalCredited );
                        else
                            return String.Format( CreditWithBalanceFormat, TotalCredited, TotalCreditRemaining );

                    // With nothing charged, IsZeroInvoice chooses between blank text and "No
                    // charge".
                    if ( TotalCharged == 0 )
                        return IsZeroInvoice ? ZeroInvoiceText : NoChargeText;

                    // Reached only when something was charged, so a zero remaining balance means
                    // the charge has been fully paid.
                    if ( TotalReceivableRemaining == 0 )
                        return PaidInFullText;

                    // Without an early-pay date, EFT is checked first and falls back to
                    // SalesHistoryDate when DueDate is null. Non-EFT orders use the due date when
                    // present, otherwise charge-on-account text when IsCharge is set, and
                    // otherwise COD text.
                    if ( EarlyPayByDate == null )
                    {
                        if ( IsEft )
                            return String.Format( EFTFormat, TotalReceivableRemaining, DueDate ?? SalesHistoryDate );
                        else
                            if ( DueDate != null )
                                return String.Format( DueByDateFormat, TotalReceivableRemaining, DueDate.Value );
                            else
                                if ( IsCharge )
                                    return String.Format( ChargeFormat, TotalReceivableRemaining );
                                else
                                    return String.Format( CODFormat, TotalReceivableRemaining );
                    }
                    else
                        if ( IsEft )
                            return String.Format( EFTDiscountFormat, TotalReceivableRemainingAfterEarlyPayDiscount, EarlyPayByDate.Value, EarlyPayDiscountAmtPossible );
                        else
                            return String.Format( DiscountFormat, TotalReceivableRemaining, DueDate ?? SalesHistoryDate,
                                TotalReceivableRemainingAfterEarlyPayDiscount, EarlyPayByDate.Value, EarlyPayDiscountAmtPossible );
                }
            }
        }

        /// <summary>
        /// Holds the details for an order minimum that was not met: the OrderMinimum, the alt-pack
        /// family ids involved and the message to show. It has no logic.
        /// </summary>
        public class MinimumOrderQtyNotMetInfo
        {
            public OrderMinimum OrderMinimum { get; set; }
            public IList<Int32> AltPackFamilyNidsInvolved { get; set; }
            public string MessageWhenMinimumNotMet { get; set; }
        }

        /// <summary>
        /// A single empty OrderLine array, held statically so it is shared by all Order instances.
        /// </summary>
        static OrderLine[] zeroOrderLineArray = new OrderLine[] { };

        /// <summary>
        /// yield break makes this an iterator that returns an empty, non-null sequence. Callers can
        /// enumerate it without a null check and get no orders.
        /// </summary>
        public IEnumerable<AssociatedOrder> GetAssociatedOrders()
        {
            yield break;
        }

        /// <summary>
        /// Simple pairing of an order number with a text description.
        /// </summary>
        public class AssociatedOrder
        {
            public int OrderNumber { get; set; }
            public string Description { get; set; }
        }
    }
}
