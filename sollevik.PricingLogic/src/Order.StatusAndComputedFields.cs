/*
 * Exposes an order's status flags, workflow dates, tax amounts and payment-terms choice as
 * change-notifying properties, along with a few order-line helpers. Each setter writes the
 * same-named member of f only when the new value differs, then raises a change notification. Some
 * setters go on to rerun AccumulateComputedFields, Recompute or a charge or tax recomputation.
 * Tax, payment-terms and sell-status work goes through the shared orderCalculatorCache, whose
 * customer, ship date and salesperson must be set before it is queried. Some methods restore the
 * cache's customer afterwards and others leave it changed, so the order of calls matters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;

namespace sollevik.PricingLogic
{
    public partial class Order : INotifyPropertyChanged, IDrCrOrder
    {
        #region Properties

        /// <summary>
        /// Sets the pattern every settable property below follows: compare with the stored value,
        /// and only on a difference store it and notify. Assigning the current value again raises
        /// no event and triggers no recomputation.
        /// </summary>
        public bool IsAP
        {
            get
            {
                return f.IsAP;
            }
            set
            {
                if (value != f.IsAP)
                {
                    f.IsAP = value;
                    NotifyPropertyChanged("IsAP");
                }
            }
        }

        /// <summary>
        /// Unlike TermDiscountDays just below, a change here only notifies and does not rerun
        /// AccumulateComputedFields.
        /// </summary>
        public Decimal TermDiscountPct
        {
            get
            {
                return f.TermDiscountPct;
            }
            set
            {
                if (value != f.TermDiscountPct)
                {
                    f.TermDiscountPct = value;
                    NotifyPropertyChanged("TermDiscountPct");
                }
            }
        }

        /// <summary>
        /// A change to the number of days both notifies and reruns AccumulateComputedFields, so
        /// anything accumulated from the term days is refreshed at once.
        /// </summary>
        public Int32 TermDiscountDays
        {
            get
            {
                return f.TermDiscountDays;
            }
            set
            {
                if (value != f.TermDiscountDays)
                {
                    f.TermDiscountDays = value;
                    NotifyPropertyChanged("TermDiscountDays");
                    AccumulateComputedFields();
                }
            }
        }

        public Boolean IsEarlyPay
        {
            get
            {
                return f.IsEarlyPay;
            }
            set
            {
                if (value != f.IsEarlyPay)
                {
                    f.IsEarlyPay = value;
                    NotifyPropertyChanged("IsEarlyPay");
                }
            }
        }

        public Decimal EarlyPayDiscountAmt
        {
            get
            {
                return f.EarlyPayDiscountAmt;
            }
            set
            {
                if (value != f.EarlyPayDiscountAmt)
                {
                    f.EarlyPayDiscountAmt = value;
                    NotifyPropertyChanged("EarlyPayDiscountAmt");
                }
            }
        }

        /// <summary>
        /// Setting IsCharge, IsEft, IsSpecialPaymentTerms, IsBulkOrder or OffInvoiceDiscPct to a
        /// new value reruns AccumulateComputedFields after the notification.
        /// </summary>
        public bool IsCharge
        {
            get
            {
                return f.IsCharge;
            }
            set
            {
                if (value != f.IsCharge)
                {
                    f.IsCharge = value;
                    NotifyPropertyChanged("IsCharge");
                    AccumulateComputedFields();
                }
            }
        }

        public bool IsEft
        {
            get
            {
                return f.IsEft;
            }
            set
            {
                if (value != f.IsEft)
                {
                    f.IsEft = value;
                    NotifyPropertyChanged("IsEft");
                    AccumulateComputedFields();
                }
            }

        }

        /// <summary>
        /// LookupPaymentTerms returns at once while this flag is true, so manually chosen terms are
        /// not overwritten by the lookup.
        /// </summary>
        public bool IsSpecialPaymentTerms
        {
            get
            {
                return f.IsSpecialPaymentTerms;
            }
            set
            {
                if (value != f.IsSpecialPaymentTerms)
                {
                    f.IsSpecialPaymentTerms = value;
                    NotifyPropertyChanged("IsSpecialPaymentTerms");
                    AccumulateComputedFields();
                }
            }

        }

        public bool IsBulkOrder
        {
            get
            {
                return f.IsBulkOrder;
            }
            set
            {
                if (value != f.IsBulkOrder)
                {
                    f.IsBulkOrder = value;
                    NotifyPropertyChanged("IsBulkOrder");
                    AccumulateComputedFields();
                }
            }
        }

        /// <summary>
        /// Typed as Int32, so the off-invoice percentage can only hold whole numbers, such as 5 but
        /// not 2.5.
        /// </summary>
        public Int32 OffInvoiceDiscPct
        {
            get
            {
                return f.OffInvoiceDiscPct;
            }
            set
            {
                if (value != f.OffInvoiceDiscPct)
                {
                    f.OffInvoiceDiscPct = value;
                    NotifyPropertyChanged("OffInvoiceDiscPct");
                    AccumulateComputedFields();
                }
            }
        }


        public Decimal TotalPaidOff
        {
            get
            {
                return f.TotalPaidOff;
            }
            set
            {
                if (value != f.TotalPaidOff)
                {
                    f.TotalPaidOff = value;
                    NotifyPropertyChanged("TotalPaidOff");
                }
            }
        }
        public Decimal TotalCreditUsed
        {
            get
            {
                return f.TotalCreditUsed;
            }
            set
            {
                if (value != f.TotalCreditUsed)
                {
                    f.TotalCreditUsed = value;
                    NotifyPropertyChanged("TotalCreditUsed");
                }
            }
        }
        public Decimal DiscountAmt
        {
            get
            {
                return f.DiscountAmt;
            }
            set
            {
                if (value != f.DiscountAmt)
                {
                    f.DiscountAmt = value;
                    NotifyPropertyChanged("DiscountAmt");
                }
            }
        }
        public int DaysToPay
        {
            get
            {
                return f.DaysToPay;
            }
            set
            {
                if (value != f.DaysToPay)
                {
                    f.DaysToPay = value;
                    NotifyPropertyChanged("DaysToPay");
                }
            }
        }

        /// <summary>
        /// The lifted != on Decimal? treats null and 0 as different values, so changing from null
        /// to 0 notifies and accumulates, while null to null does nothing.
        /// </summary>
        public Decimal? LegacyBalance
        {
            get
            {
                return f.LegacyBalance;
            }
            set
            {
                if (value != f.LegacyBalance)
                {
                    f.LegacyBalance = value;
                    NotifyPropertyChanged("LegacyBalance");
                    AccumulateComputedFields();
                }
            }
        }

        public bool NeedsAuthentication
        {
            get
            {
                return f.NeedsAuthentication;
            }
            set
            {
                if (value != f.NeedsAuthentication)
                {
                    f.NeedsAuthentication = value;
                    NotifyPropertyChanged("NeedsAuthentication");
                }
            }
        }

        public bool NeedsVerification
        {
            get
            {
                return f.NeedsVerification;
            }
            set
            {
                if (value != f.NeedsVerification)
                {
                    f.NeedsVerification = value;
                    NotifyPropertyChanged("NeedsVerification");
                }
            }
        }

        public bool NeedsPickList
        {
            get
            {
                return f.NeedsPickList;
            }
            set
            {
                if (value != f.NeedsPickList)
                {
                    f.NeedsPickList = value;
                    NotifyPropertyChanged("NeedsPickList");
                }
            }
        }

        public bool NeedsToBeStaged
        {
            get
            {
                return f.NeedsToBeStaged;
            }
            set
            {
                if (value != f.NeedsToBeStaged)
                {
                    f.NeedsToBeStaged = value;
                    NotifyPropertyChanged("NeedsToBeStaged");
                }
            }
        }

        public bool NeedsDeliveryDocument
        {
            get
            {
                return f.NeedsDeliveryDocument;
            }
            set
            {
                if (value != f.NeedsDeliveryDocument)
                {
                    f.NeedsDeliveryDocument = value;
                    NotifyPropertyChanged("NeedsDeliveryDocument");
                }
            }
        }

        public bool NeedsToBeLoaded
        {
            get
            {
                return f.NeedsToBeLoaded;
            }
            set
            {
                if (value != f.NeedsToBeLoaded)
                {
                    f.NeedsToBeLoaded = value;
                    NotifyPropertyChanged("NeedsToBeLoaded");
                }
            }
        }

        public bool NeedsDeliveryConfirmation
        {
            get
            {
                return f.NeedsDeliveryConfirmation;
            }
            set
            {
                if (value != f.NeedsDeliveryConfirmation)
                {
                    f.NeedsDeliveryConfirmation = value;
                    NotifyPropertyChanged("NeedsDeliveryConfirmation");
                    AccumulateComputedFields();
                }
            }
        }

        public bool NeedsFollowupInvoice
        {
            get
            {
                return f.NeedsFollowupInvoice;
            }
            set
            {
                if (value != f.NeedsFollowupInvoice)
                {
                    f.NeedsFollowupInvoice = value;
                    NotifyPropertyChanged("NeedsFollowupInvoice");
                }
            }
        }

        /// <summary>
        /// A new WaitingForWhat value reruns AccumulateComputedFields, like
        /// NeedsDeliveryConfirmation above it.
        /// </summary>
        public WaitingForWhat WaitingForWhat
        {
            get
            {
                return f.WaitingForWhat;
            }
            set
            {
                if (value != f.WaitingForWhat)
                {
                    f.WaitingForWhat = value;
                    NotifyPropertyChanged("WaitingForWhat");
                    AccumulateComputedFields();
                }
            }
        }

        public DateTime AuthenticatedDate
        {
            get
            {
                return f.AuthenticatedDate;
            }
            set
            {
                if (value != f.AuthenticatedDate)
                {
                    f.AuthenticatedDate = value;
                    NotifyPropertyChanged("AuthenticatedDate");
                }
            }
        }

        public DateTime VerifiedDate
        {
            get
            {
                return f.VerifiedDate;
            }
            set
            {
                if (value != f.VerifiedDate)
                {
                    f.VerifiedDate = value;
                    NotifyPropertyChanged("VerifiedDate");
                }
            }
        }

        /// <summary>
        /// The stored promo date can change without changing the date that takes effect, because a
        /// null promo date falls back to the shipped date.
        /// </summary>
        public ShortDate? PromoDate
        {
            get
            {
                return f.PromoDate;
            }
            set
            {
                if (value != f.PromoDate)
                {
                    // Both the old and the new effective dates are worked out before f.PromoDate
                    // is overwritten, so the old one still reads the previous value.
                    DateTime oldPromoDate = f.PromoDate ?? f.ShippedDate;
                    DateTime newPromoDate = value ?? f.ShippedDate;
                    f.PromoDate = value;
                    NotifyPropertyChanged("PromoDate");
                    // Recompute runs only when the effective date moves. Example: PromoDate is
                    // null and ShippedDate is the 10th, then PromoDate is set to the 10th. The
                    // stored value changes and a notification fires, but both effective dates are
                    // the 10th, so there is no Recompute.
                    if (oldPromoDate != newPromoDate)
                    {
                        Recompute();
                    }
                }
            }
        }

        /// <summary>
        /// A new pick-list date reruns AccumulateComputedFields, as does a new DeliveryDocumentDate
        /// below.
        /// </summary>
        public DateTime PickListDate
        {
            get
            {
                return f.PickListDate;
            }
            set
            {
                if (value != f.PickListDate)
                {
                    f.PickListDate = value;
                    NotifyPropertyChanged("PickListDate");
                    AccumulateComputedFields();
                }
            }
        }

        public DateTime DispatchedDate
        {
            get
            {
                return f.DispatchedDate;
            }
            set
            {
                if (value != f.DispatchedDate)
                {
                    f.DispatchedDate = value;
                    NotifyPropertyChanged("DispatchedDate");
                }
            }
        }

        public DateTime PalletizedDate
        {
            get
            {
                return f.PalletizedDate;
            }
            set
            {
                if (value != f.PalletizedDate)
                {
                    f.PalletizedDate = value;
                    NotifyPropertyChanged("PalletizedDate");
                }
            }
        }

        public DateTime EdiShipNoticeDate
        {
            get
            {
                return f.EdiShipNoticeDate;
            }
            set
            {
                if (value != f.EdiShipNoticeDate)
                {
                    f.EdiShipNoticeDate = value;
                    NotifyPropertyChanged("EdiShipNoticeDate");
                }
            }
        }

        public DateTime EdiInvoiceDate
        {
            get
            {
                return f.EdiInvoiceDate;
            }
            set
            {
                if (value != f.EdiInvoiceDate)
                {
                    f.EdiInvoiceDate = value;
                    NotifyPropertyChanged("EdiInvoiceDate");
                }
            }
        }

        public DateTime EdiPaymentDate
        {
            get
            {
                return f.EdiPaymentDate;
            }
            set
            {
                if (value != f.EdiPaymentDate)
                {
                    f.EdiPaymentDate = value;
                    NotifyPropertyChanged("EdiPaymentDate");
                }
            }
        }

        #region ProcessedByOrdersToLoads

        public DateTime OTLCommitDate
        {
            get
            {
                return f.OTLCommitDate;
            }
            set
            {
                if (value != f.OTLCommitDate)
                {
                    f.OTLCommitDate = value;
                    NotifyPropertyChanged("OTLCommitDate");
                }
            }
        }

        public DateTime StagedDate
        {
            get
            {
                return f.StagedDate;
            }
            set
            {
                if (value != f.StagedDate)
                {
                    f.StagedDate = value;
                    NotifyPropertyChanged("StagedDate");
                }
            }
        }

        public DateTime DeliveryDocumentDate
        {
            get
            {
                return f.DeliveryDocumentDate;
            }
            set
            {
                if (value != f.DeliveryDocumentDate)
                {
                    f.DeliveryDocumentDate = value;
                    NotifyPropertyChanged("DeliveryDocumentDate");
                    AccumulateComputedFields();
                }
            }
        }

        public DateTime LoadedDate
        {
            get
            {
                return f.LoadedDate;
            }
            set
            {
                if (value != f.LoadedDate)
                {
                    f.LoadedDate = value;
                    NotifyPropertyChanged("LoadedDate");
                }
            }
        }

        #endregion

        /// <summary>
        /// Besides accumulating, a new delivered date calls
        /// InvalidateDueDateAndReceivableDescription, so the due date and receivable description
        /// are marked for rework after the change.
        /// </summary>
        public DateTime DeliveredDate
        {
            get
            {
                return f.DeliveredDate;
            }
            set
            {
                if (value != f.DeliveredDate)
                {
                    f.DeliveredDate = value;
                    NotifyPropertyChanged("DeliveredDate");
                    AccumulateComputedFields();
                    InvalidateDueDateAndReceivableDescription();
                }
            }
        }

        public DateTime FollowupInvoiceDate
        {
            get
            {
                return f.FollowupInvoiceDate;
            }
            set
            {
                if (value != f.FollowupInvoiceDate)
                {
                    f.FollowupInvoiceDate = value;
                    NotifyPropertyChanged("FollowupInvoiceDate");
                }
            }
        }

        public DateTime VoidedDate
        {
            get
            {
                return f.VoidedDate;
            }
            set
            {
                if (value != f.VoidedDate)
                {
                    f.VoidedDate = value;
                    NotifyPropertyChanged("VoidedDate");
                }
            }
        }

        public bool IsReconciled
        {
            get
            {
                return f.IsReconciled;
            }
            set
            {
                if (value != f.IsReconciled)
                {
                    f.IsReconciled = value;
                    NotifyPropertyChanged("IsReconciled");
                }
            }
        }

        public bool ProcessedByOrdersToLoads
        {
            get
            {
                return f.ProcessedByOrdersToLoads;
            }
            set
            {
                if (value != f.ProcessedByOrdersToLoads)
                {
                    f.ProcessedByOrdersToLoads = value;
                    NotifyPropertyChanged("ProcessedByOrdersToLoads");
                }
            }
        }

        /// <summary>
        /// Commit employee and date are assigned before the flag, so anything reacting to the
        /// ProcessedByOrdersToLoads notification sees them already filled in.
        /// </summary>
        public void SetAsProcessedByOrdersToLoads(int empNid, DateTime commitDate)
        {
            OTLCommitByNid = empNid;
            OTLCommitDate = commitDate;
            ProcessedByOrdersToLoads = true;
        }

        /// <summary>
        /// Undoes SetAsProcessedByOrdersToLoads in the reverse order: the flag is cleared first,
        /// then the employee is reset to 0 and the date to DateTime.MinValue as the cleared values.
        /// </summary>
        public void ResetProcessedByOrdersToLoads()
        {
            ProcessedByOrdersToLoads = false;
            OTLCommitByNid = 0;
            OTLCommitDate = DateTime.MinValue;

        }

        public int SummaryTransferTicketNumber
        {
            get
            {
                return f.SummaryTransferTicketNumber;
            }
            set
            {
                if (value != f.SummaryTransferTicketNumber)
                {
                    f.SummaryTransferTicketNumber = value;
                    NotifyPropertyChanged("SummaryTransferTicketNumber");
                }
            }
        }

        public int HotShotTransferOutTicketNumber
        {
            get
            {
                return f.HotShotTransferOutTicketNumber;
            }
            set
            {
                if (value != f.HotShotTransferOutTicketNumber)
                {
                    f.HotShotTransferOutTicketNumber = value;
                    NotifyPropertyChanged("HotShotTransferOutTicketNumber");
                }
            }
        }

        /// <summary>
        /// A byte, so load numbers range from 0 to 255.
        /// </summary>
        public byte LoadNumber
        {
            get
            {
                return f.LoadNumber;
            }
            set
            {
                if (value != f.LoadNumber)
                {
                    f.LoadNumber = value;
                    NotifyPropertyChanged("LoadNumber");
                }
            }
        }

        /// <summary>
        /// String != compares text, so assigning an equal string from another source raises no
        /// notification.
        /// </summary>
        public string ReceivedBy
        {
            get
            {
                return f.ReceivedBy;
            }
            set
            {
                if (value != f.ReceivedBy)
                {
                    f.ReceivedBy = value;
                    NotifyPropertyChanged("ReceivedBy");
                }
            }
        }

        public decimal POAAmount
        {
            get
            {
                return f.POAAmount;
            }
            set
            {
                if (value != f.POAAmount)
                {
                    f.POAAmount = value;
                    NotifyPropertyChanged("POAAmount");
                }
            }
        }


        public int BillAndHoldOrderNumber
        {
            get
            {
                return f.BillAndHoldOrderNumber;
            }
            set
            {
                if (value != f.BillAndHoldOrderNumber)
                {
                    f.BillAndHoldOrderNumber = value;
                    NotifyPropertyChanged("BillAndHoldOrderNumber");
                }
            }
        }

        public int BillAndHoldBuddyOrderNumber
        {
            get
            {
                return f.BillAndHoldBuddyOrderNumber;
            }
            set
            {
                if (value != f.BillAndHoldBuddyOrderNumber)
                {
                    f.BillAndHoldBuddyOrderNumber = value;
                    NotifyPropertyChanged("BillAndHoldBuddyOrderNumber");
                }
            }
        }

        public eBillAndHoldTransactionType BillAndHoldTransactionType
        {
            get
            {
                return f.BillAndHoldTransactionType;
            }
            set
            {
                if (value != f.BillAndHoldTransactionType)
                {
                    f.BillAndHoldTransactionType = value;
                    NotifyPropertyChanged("BillAndHoldTransactionType");
                }
            }
        }


        #endregion

        #region Computed Fields

        /// <summary>
        /// Sold minus returned, so the total goes negative when returns exceed sales. For example,
        /// 10 sold and 12 returned gives -2. TotalKegs and TotalOther work the same way.
        /// </summary>
        public int TotalCases
        {
            get
            {
                return c.XSoldCasesQty - c.XReturnedCasesQty;
            }
        }

        public int TotalKegs
        {
            get
            {
                return c.XSoldKegsQty - c.XReturnedKegsQty;
            }
        }

        public int TotalOther
        {
            get
            {
                return c.XSoldOtherQty - c.XReturnedOtherQty;
            }
        }

        /// <summary>
        /// Reflects only the most recent SetSalesTax call; a later call with identical amounts sets
        /// it back to false.
        /// </summary>
        public bool IsSalesTaxChanged { get { return isSalesTaxChanged; } }

        public decimal SalesTax { get { return f.SalesTax; } }

        public decimal SalesTaxState { get { return f.SalesTaxState; } }

        public decimal SalesTaxStateB { get { return f.SalesTaxStateB; } }

        public decimal SalesTaxStateC { get { return f.SalesTaxStateC; } }

        public decimal SalesTaxCounty { get { return f.SalesTaxCounty; } }

        public decimal SalesTaxCity { get { return f.SalesTaxCity; } }

        public decimal SalesTaxLocal { get { return f.SalesTaxLocal; } }

        public decimal SalesTaxWholesale { get { return f.SalesTaxWholesale; } }

        /// <summary>
        /// Uses the state's own label for tax group B when one is set, otherwise the fixed text
        /// passed in.
        /// </summary>
        public string SalesTaxStateBDescription
        {
            get
            {
                return GetSalesTaxStateDescription(eStateTaxGroup.GroupB, "State Tax B");
            }
        }

        public string SalesTaxStateCDescription
        {
            get
            {
                return GetSalesTaxStateDescription(eStateTaxGroup.GroupC, "State Tax C");
            }
        }

        /// <summary>
        /// Looks up the state record for ShipState. A missing record or an empty group description
        /// both fall back to fallbackDescription, so the result is never null or empty.
        /// </summary>
        private string GetSalesTaxStateDescription(eStateTaxGroup taxGroup, string fallbackDescription)
        {
            StateRecord stateRec = _databaseCache.GetStateRecord(ShipState);
            string description = stateRec == null ? null : stateRec.GetTaxGroup(taxGroup).Description;
            if (String.IsNullOrEmpty(description))
            {
                description = fallbackDescription;
            }

            return description;
        }

        /// <summary>
        /// The parameters share the property names, so each comparison pits the incoming argument
        /// against the stored f member. Every component that differs is written and notified on its
        /// own.
        /// </summary>
        public void SetSalesTax(decimal SalesTax, decimal SalesTaxState, decimal SalesTaxStateB, decimal SalesTaxStateC, decimal SalesTaxCounty, decimal SalesTaxCity, decimal SalesTaxLocal, decimal SalesTaxWholesale)
        {
            bool changedAnything = false;
            if (SalesTax != f.SalesTax) { f.SalesTax = SalesTax; NotifyPropertyChanged("SalesTax"); changedAnything = true; }
            if (SalesTaxState != f.SalesTaxState) { f.SalesTaxState = SalesTaxState; NotifyPropertyChanged("SalesTaxState"); changedAnything = true; }
            if (SalesTaxStateB != f.SalesTaxStateB) { f.SalesTaxStateB = SalesTaxStateB; NotifyPropertyChanged("SalesTaxStateB"); changedAnything = true; }
            if (SalesTaxStateC != f.SalesTaxStateC) { f.SalesTaxStateC = SalesTaxStateC; NotifyPropertyChanged("SalesTaxStateC"); changedAnything = true; }
            if (SalesTaxCounty != f.SalesTaxCounty) { f.SalesTaxCounty = SalesTaxCounty; NotifyPropertyChanged("SalesTaxCounty"); changedAnything = true; }
            if (SalesTaxCity != f.SalesTaxCity) { f.SalesTaxCity = SalesTaxCity; NotifyPropertyChanged("SalesTaxCity"); changedAnything = true; }
            if (SalesTaxLocal != f.SalesTaxLocal) { f.SalesTaxLocal = SalesTaxLocal; NotifyPropertyChanged("SalesTaxLocal"); changedAnything = true; }
            if (SalesTaxWholesale != f.SalesTaxWholesale) { f.SalesTaxWholesale = SalesTaxWholesale; NotifyPropertyChanged("SalesTaxWholesale"); changedAnything = true; }
            // The IsSalesTaxChanged notification is raised only when the flag flips, not on every
            // call.
            if (changedAnything != isSalesTaxChanged)
            {
                isSalesTaxChanged = changedAnything;
                NotifyPropertyChangedOnly("IsSalesTaxChanged");
            }
            // Runs even when no component changed, so each SetSalesTax call, including
            // ComputeSalesTax's zeroing path, reaccumulates.
            AccumulateComputedFields();
        }

        /// <summary>
        /// Delivery and freight charges are recomputed before AccumulateComputedFields runs, and
        /// DoNotChargeUnitDeliveryCharge below uses the same order.
        /// </summary>
        public bool DoNotChargeUnitFreight
        {
            get
            {
                return f.DoNotChargeUnitFreight;
            }
            set
            {
                if (value != f.DoNotChargeUnitFreight)
                {
                    f.DoNotChargeUnitFreight = value;
                    NotifyPropertyChanged("DoNotChargeUnitFreight");
                    RecomputeDeliveryAndFreightCharges();
                    AccumulateComputedFields();
                }
            }
        }

        public bool DoNotChargeUnitDeliveryCharge
        {
            get
            {
                return f.DoNotChargeUnitDeliveryCharge;
            }
            set
            {
                if (value != f.DoNotChargeUnitDeliveryCharge)
                {
                    f.DoNotChargeUnitDeliveryCharge = value;
                    NotifyPropertyChanged("DoNotChargeUnitDeliveryCharge");
                    RecomputeDeliveryAndFreightCharges();
                    AccumulateComputedFields();
                }
            }
        }

        /// <summary>
        /// ComputeSalesTax always ends in SetSalesTax, which itself calls AccumulateComputedFields,
        /// so a change here accumulates twice: once inside ComputeSalesTax and once on the next
        /// line.
        /// </summary>
        public bool IsTaxable
        {
            get
            {
                return f.IsTaxable;
            }
            set
            {
                if (value != f.IsTaxable)
                {
                    f.IsTaxable = value;
                    NotifyPropertyChanged("IsTaxable");
                    ComputeSalesTax();
                    AccumulateComputedFields();
                }
            }
        }

        /// <summary>
        /// Fills the cache with the order's ship date and customer, feeds every order line between
        /// SalesTaxBegin and SalesTaxEnd, then reads seven components from SalesTaxDue and stores
        /// them through SetSalesTax.
        /// </summary>
        public void ComputeSalesTax()
        {
            // A non-taxable order, or one with no lines, zeroes all eight amounts without touching
            // the cache.
            if (!f.IsTaxable || orderLines.Count == 0)
            {
                SetSalesTax(0M, 0M, 0M, 0M, 0M, 0M, 0M, 0M);
                return;
            }

            // The cache must hold this order's ship date and customer before SalesTaxBegin,
            // because other methods here point it at other customers.
            orderCalculatorCache.ShipDate = (ShortDate)f.ShippedDate;
            orderCalculatorCache.CusNid = f.ToCusNid;

            orderCalculatorCache.SalesTaxBegin();

            foreach (OrderLine orderLine in orderLines)
            {
                orderCalculatorCache.SalesTaxAddLine(orderLine);
            }

            orderCalculatorCache.SalesTaxEnd();

            Decimal SalesTaxState = orderCalculatorCache.SalesTaxDue.StateTax;
            Decimal SalesTaxStateB = orderCalculatorCache.SalesTaxDue.StateTaxB;
            Decimal SalesTaxStateC = orderCalculatorCache.SalesTaxDue.StateTaxC;
            Decimal SalesTaxCounty = orderCalculatorCache.SalesTaxDue.CountyTax;
            Decimal SalesTaxCity = orderCalculatorCache.SalesTaxDue.CityTax;
            Decimal SalesTaxLocal = orderCalculatorCache.SalesTaxDue.LocalTax;
            Decimal SalesTaxWholesale = orderCalculatorCache.SalesTaxDue.WholesaleTax;
            // The total is the plain sum of the seven parts. For example, state 1.20, county 0.30,
            // city 0.50 and the rest 0 give 2.00.
            Decimal SalesTax = SalesTaxCity + SalesTaxCounty + SalesTaxLocal + SalesTaxState + SalesTaxStateB + SalesTaxStateC + SalesTaxWholesale;

            SetSalesTax(SalesTax, SalesTaxState, SalesTaxStateB, SalesTaxStateC, SalesTaxCounty, SalesTaxCity, SalesTaxLocal, SalesTaxWholesale);
        }

        /// <summary>
        /// Runs the same begin/add/end sequence over one partition's lines, skipping entries with
        /// no OrderLine. It sets neither ShipDate nor CusNid, so the tax reflects whatever the
        /// cache last held.
        /// </summary>
        private TaxDue GetTaxDue(OrderPartition partition)
        {
            orderCalculatorCache.SalesTaxBegin();

            foreach (var line in partition.Lines.Where(line => line.OrderLine != null))
            {
                orderCalculatorCache.SalesTaxAddLine(line.OrderLine);
            }

            orderCalculatorCache.SalesTaxEnd();

            return orderCalculatorCache.SalesTaxDue;
        }

        /// <summary>
        /// Assigns the result only when it is positive, so a 0 from GetApplicablePaymentTermsNid
        /// leaves PaymentTermsNid as it was.
        /// </summary>
        public void LookupPaymentTerms()
        {
            if (IsSpecialPaymentTerms)
            {
                return;
            }

            int newPaymentTermsNid = GetApplicablePaymentTermsNid();

            if (newPaymentTermsNid > 0)
            {
                PaymentTermsNid = newPaymentTermsNid;
            }
        }

        /// <summary>
        /// Chooses terms in order of priority: the ship state's alcohol-compliance terms if this
        /// customer is listed, then a single special-terms partition if every counted line fits
        /// one, otherwise the customer's default terms.
        /// </summary>
        public int GetApplicablePaymentTermsNid()
        {
            // check for an alcohol compliance payment term (if applicable)
            StateRecord toCusState = DatabaseCache.GetStateRecord(DatabaseCache.GetCusShipState(ToCusNid));
            // Needs a state record, a compliance terms id and this customer in the state's
            // compliance list; if any is missing, the special-terms partitioning runs.
            if (toCusState != null && toCusState.AlcoholCompliancePaymentTermsNid != null && toCusState.AlcoholComplianceCusNids.Contains(ToCusNid))
            {
                // && binds tighter than ||, so with the flag set this reads:
                // applies-to-alcohol-only and some line is alcohol, or not alcohol-only. A null
                // flag skips compliance terms entirely.
                if (toCusState.AlcoholCompliancePaymentTermsApplyToAlcoholOnly != null && (toCusState.AlcoholCompliancePaymentTermsApplyToAlcoholOnly.Value && orderLines.Any(x => x.IsAlcohol) || !toCusState.AlcoholCompliancePaymentTermsApplyToAlcoholOnly.Value))
                {
                    return toCusState.AlcoholCompliancePaymentTermsNid.Value;
                }
            }
            // Partition the orderLines on all your special terms.
            // In the event that a line matches more than one terms, it goes in the first.
            // If every line falls in some partition, use the terms of the first partition with something in it.
            // Otherwise use the default terms.
            SpecialPaymentTerms[] terms = orderCalculatorCache.CachedCustomer.SpecialPaymentTerms;
            // The first counter holds the lines that take part, the array holds matches per
            // special term by index, and the third holds the lines that matched no term.
            int nonBillingCodeLineCount = 0;
            int[] nonBillingCodeLineCountForTerm = new int[terms.Length];
            int linesNotInAnySpecialTerms = 0;

            foreach (OrderLine orderLine in orderLines)
            {
                // Lines with no item, with zero shipped quantity, or that are billing codes while
                // DatabaseCache.IncludeBillingCodesInTermsPartitioning is false are left out of
                // every count.
                if (orderLine.ItemNid == 0 || (orderLine.IsBillingCode && !DatabaseCache.IncludeBillingCodesInTermsPartitioning) || orderLine.QtyShipped == 0)
                {
                    continue;   // ignore zero-qty lines, dummy lines, and (through environment) default billing codes
                }
                nonBillingCodeLineCount++;
                // Each counted line starts out unmatched and is taken back off that count when a
                // term's product set contains its alt-pack family. The break credits it only to
                // the first matching term.
                linesNotInAnySpecialTerms++;
                for (int i = 0; i < nonBillingCodeLineCountForTerm.Length; i++)
                {
                    if (orderCalculatorCache.ProductSetContainsAltPackFamilyNid(terms[i].ProductSetNid, orderLine.AltPackFamilyNid))
                    {
                        linesNotInAnySpecialTerms--;
                        nonBillingCodeLineCountForTerm[i]++;
                        break;
                    }
                }
            }


            // Example: three counted lines, two in term 0's product set and one in none, leave one
            // unmatched line, so the default terms apply. With no counted lines at all the default
            // also applies.
            if (nonBillingCodeLineCount == 0 || linesNotInAnySpecialTerms > 0)
            {
                // not all lines in partitions
                return orderCalculatorCache.CachedCustomer.PaymentTermsNid;
            }

            // When every line matched, the lowest-indexed term with any match wins, not the one
            // with the most lines. Two lines in term 1 and one in term 0 give term 0.
            for (int i = 0; i < nonBillingCodeLineCountForTerm.Length; i++)
            {
                if (nonBillingCodeLineCountForTerm[i] > 0)
                {
                    return terms[i].PaymentTermsNid;
                }
            }

            return 0;
        }

        /// <summary>
        /// Points the cache at the proposed customer only for the read. The finally block restores
        /// the order's own customer even if the lookup throws.
        /// </summary>
        public bool GetIsPartitionedOnPaymentTerms(int proposedCusNid)
        {
            try
            {
                orderCalculatorCache.CusNid = proposedCusNid;
                return orderCalculatorCache.CachedCustomer.IsPartitionedOnPaymentTerms;
            }
            finally
            {
                orderCalculatorCache.CusNid = f.ToCusNid;
            }
        }

        /// <summary>
        /// Result slots line up with itemNids by index, and an empty list gives an empty array. The
        /// cache keeps the proposed customer after this returns, until a method that sets CusNid
        /// runs.
        /// </summary>
        public AuthorizedItemStatus[] GetSellStatuses(int proposedCusNid, IList<int> itemNids)
        {
            orderCalculatorCache.CusNid = proposedCusNid;
            orderCalculatorCache.ShipDate = (ShortDate)f.ShippedDate;
            AuthorizedItemStatus[] result = new AuthorizedItemStatus[itemNids.Count];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = orderCalculatorCache.GetSellStatus(itemNids[i]);
            }
            return result;
        }

        /// <summary>
        /// Sets ship date, customer and salesperson from the order before each lookup, so any
        /// earlier repointing of the cache is undone.
        /// </summary>
        public AuthorizedItemStatus GetSellStatus(int itemNid)
        {
            orderCalculatorCache.ShipDate = (ShortDate)f.ShippedDate;
            orderCalculatorCache.CusNid = f.ToCusNid;
            orderCalculatorCache.SlsEmpNid = f.SlsEmpNid;
            return orderCalculatorCache.GetSellStatus(itemNid);
        }

        /// <summary>
        /// Looks up the status for a co-op member customer, then sets CusNid back to the order's
        /// customer. This restore is not in a finally block, so an exception from GetSellStatus
        /// leaves the member customer set.
        /// </summary>
        public AuthorizedItemStatus GetSellStatusForCoopCustomer(int coopMemberCusNid, int itemNid, bool CheckLiquorLicenseAndPermitRestrictions)
        {
            orderCalculatorCache.ShipDate = (ShortDate)f.ShippedDate;
            orderCalculatorCache.CusNid = coopMemberCusNid;
            orderCalculatorCache.SlsEmpNid = f.SlsEmpNid;
            AuthorizedItemStatus sellStatus = orderCalculatorCache.GetSellStatus(itemNid, CheckLiquorLicenseAndPermitRestrictions);
            orderCalculatorCache.CusNid = f.ToCusNid;
            return sellStatus;
        }

        public AuthorizedItemStatus GetSellStatus(int itemNid, bool CheckLiquorLicenseAndPermitRestrictions)
        {
            orderCalculatorCache.ShipDate = (ShortDate)f.ShippedDate;
            orderCalculatorCache.CusNid = f.ToCusNid;
            orderCalculatorCache.SlsEmpNid = f.SlsEmpNid;
            return orderCalculatorCache.GetSellStatus(itemNid, CheckLiquorLicenseAndPermitRestrictions);
        }

        /// <summary>
        /// Uses the cache exactly as passed in and sets none of its customer, date or salesperson.
        /// </summary>
        public static AuthorizedItemStatus GetSellStatus(OrderCalculatorCache orderCalculatorCache, int itemNid, bool CheckLiquorLicenseAndPermitRestrictions)
        {
            return orderCalculatorCache.GetSellStatus(itemNid, CheckLiquorLicenseAndPermitRestrictions);
        }

        public static string GetSellStatusMessage(AuthorizedItemStatus sellStatus)
        {
            return sollevik.PricingLogic.OrderCalculatorCache.GetSellStatusMessage(sellStatus);
        }

        /// <summary>
        /// Stops at the first item that has a promo section with a non-zero discount for it. An
        /// empty sequence returns false.
        /// </summary>
        public bool HasPossibleDiscount(IEnumerable<int> ItemNids)
        {
            foreach (int itemNid in ItemNids)
            {
                DiscountPromoSection[] sections = GetItemPromoSections(itemNid);
                if (sections.Any(x => x.GetNonZeroDiscount(itemNid) != null))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// This and the following forwarding methods set none of the cache's customer, ship date or
        /// salesperson first.
        /// </summary>
        public DiscountPromoSection[] GetItemPromoSections(int itemNid)
        {
            return orderCalculatorCache.GetItemPromoSections(itemNid);
        }

        public PromoInfo[] GetPromoInfo(int itemNid, int protectedPromoSectionNid)
        {
            return orderCalculatorCache.GetPromoInfo(itemNid, protectedPromoSectionNid);
        }

        public bool HasPossibleDiscountOrIsTriggerItem(int itemNid)
        {
            return orderCalculatorCache.HasPossibleDiscountOrIsTriggerItem(itemNid);
        }

        public bool HasPossibleDiscount(int itemNid)
        {
            return orderCalculatorCache.HasPossibleDiscount(itemNid);
        }

        public bool IsTriggerItem(int itemNid)
        {
            return orderCalculatorCache.IsTriggerItem(itemNid);
        }

        public IEnumerable<int> GetItemNidsWithDiscounts()
        {
            return orderCalculatorCache.GetItemNidsWithDiscounts();
        }

        public bool SuppressLookupPrices { get; set; }
        public bool SuppressLookupDiscounts { get; set; }
        public bool ForceRecomputeOfAutoCODPaymentTerms { get; set; }

        /// <summary>
        /// The private setter stores an empty array when given null, so assignments through it
        /// never leave null behind.
        /// </summary>
        public UnusedFreebie[] UnusedFreebies
        {
            get
            {
                return _UnusedFreebies;
            }
            private set
            {
                _UnusedFreebies = value ?? new UnusedFreebie[0];
            }
        }

        /// <summary>
        /// A HostWhseNid of 0 falls back to the cached customer's warehouse when the whole cache
        /// chain is present. For example, host 0 with customer warehouse 7 gives 7, while host 3
        /// gives 3 regardless. With the chain missing, 0 is returned.
        /// </summary>
        public int ShipFromWhseNidForFrontlinePrices
        {
            get
            {
                if (f.HostWhseNid == 0 && null != orderCalculatorCache && null != orderCalculatorCache.CustomerPrices && null != orderCalculatorCache.CustomerPrices.CachedCustomer)
                {
                    return orderCalculatorCache.CustomerPrices.CachedCustomer.WhseNid;
                }
                return f.HostWhseNid;
            }
        }


        #endregion

        #region Private Auto Free Goods methods

        /// <summary>
        /// Replaces the discount-only lines tied to originalLine with one new line per freebie.
        /// ManipulatingLinesForAutoFreeGoods stays true throughout, and an empty collection only
        /// removes the old lines.
        /// </summary>
        internal void AddDiscountOnlyLines(
            ICollection<FreebieNeedingNewOrderLine> autoFreeGoodsLines, 
            OrderLine originalLine)
        {
            bool oldManipAutoFreeGoods = ManipulatingLinesForAutoFreeGoods;
            ManipulatingLinesForAutoFreeGoods = true;
            // Removal runs first, so calling this again for the same original line replaces its
            // discount-only lines rather than adding a second set.
            RemoveAssociatedDiscountOnlyLines(originalLine);

            foreach (FreebieNeedingNewOrderLine freeGood in autoFreeGoodsLines)
            {
                int qty = freeGood.QtyDiscounted;
                OrderLine prizedLine = freeGood.OrderLine;

                // The prized line is given a group tag if it needs one, and that same tag is
                // passed to the new discount-only line so the two share it.
                short grpTag = StampGroupTagOnLineIfNeeded(prizedLine);

                OrderLine discOnlyLine =
                    OrderLine.GetDiscountOnlyOrderLine(
                        _databaseCache,
                        prizedLine.ItemNid,
                        qty,
                        freeGood.PromoSectionNid,
                        freeGood.UnitDisc,
                        freeGood.RebateAmount,
                        true,
                        grpTag);

                // Forced to false after construction, whatever GetDiscountOnlyOrderLine set.
                discOnlyLine.AutoFreeGoodsLine = false;

                // Added with the prized line passed alongside the discount-only line.
                AddOrderLine(discOnlyLine, prizedLine);
            }

            // Restores the value saved on entry rather than false, so an outer caller that had
            // already set the flag keeps it. An exception before this line leaves the flag true.
            ManipulatingLinesForAutoFreeGoods = oldManipAutoFreeGoods;
        }

        #endregion
    }
}
