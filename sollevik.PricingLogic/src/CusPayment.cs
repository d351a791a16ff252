/*
 * Holds one customer payment record for the ledger and supplies a readable label for it. Each
 * stored value lives in the private Fields struct, and each public property reads from it. Each
 * setter writes to it only when the value differs, then calls NotifyPropertyChanged (or
 * NotifyDisplayPropertyChanged for DRSReview) with the property name. GetFullDescription turns the
 * payment-type flags, numbers and voided state into one label. For a write-off it looks the label
 * up through IDatabaseCache, so callers must pass a usable cache whenever ARWriteoffNid is
 * positive.
 */
using sollevik.Ledger;
using System;

namespace sollevik.PricingLogic
{
    /// <summary>
    /// Implements IDrCrCusPayment from the Ledger namespace over the change-tracked fields below.
    /// HasDrCr and SendToDrCrTable are the only members not backed by the struct.
    /// </summary>
    public class CusPayment : PropertyChangedBaseClass, IDrCrCusPayment
    {
        /// <summary>
        /// All per-record state sits in this one struct field. Setters assign through f.X directly,
        /// so the field is changed in place rather than a copy. A new instance starts with every
        /// member at its default: 0, null, false or DateTime.MinValue.
        /// </summary>
        private Fields f;

        /// <summary>
        /// Leaves every field at its default, including CompanyNid at 0.
        /// </summary>
        public CusPayment() { }

        /// <summary>
        /// Goes through the property setter, so a notification is only made when CompanyNid is not
        /// 0. Passing 0 leaves the default unchanged and makes no call.
        /// </summary>
        public CusPayment(int CompanyNid) { this.CompanyNid = CompanyNid; }

        /// <summary>
        /// Pattern shared by every property below: compare with the stored value, store it, then
        /// notify under the literal property name. Assigning an equal value makes no call. The
        /// string passed must match the property name exactly, or listeners see the wrong name.
        /// </summary>
        public int CusPaymentNid { get { return f.CusPaymentNid; } set { if (f.CusPaymentNid != value) { f.CusPaymentNid = value; NotifyPropertyChanged("CusPaymentNid"); } } }

        /// <summary>
        /// Nullable: setting null when it is already null compares equal under the lifted !=
        /// operator and makes no notification, while null to 5 does notify.
        /// </summary>
        public int? PaymentBatchNid
        {
            get { return f.PaymentBatchNid; }
            set { if (f.PaymentBatchNid != value) { f.PaymentBatchNid = value; NotifyPropertyChanged("PaymentBatchNid"); } }
        }

        /// <summary>
        /// Plain auto-property outside Fields, with no change notification, so listeners are never
        /// told when it flips.
        /// </summary>
        public bool HasDrCr { get; set; }
        /// <summary>
        /// Fixed at true for every instance and has no setter.
        /// </summary>
        public bool SendToDrCrTable { get { return true; } }

        public int LedgerBatchNid { get { return f.LedgerBatchNid; } set { if (f.LedgerBatchNid != value) { f.LedgerBatchNid = value; NotifyPropertyChanged("LedgerBatchNid"); } } }
        /// <summary>
        /// Nullable enum, so null ("no source") and each enum value are separate states. Moving
        /// from null to any value counts as a change.
        /// </summary>
        public eLedgerSource? LedgerSource { get { return f.LedgerSource; } set { if (f.LedgerSource != value) { f.LedgerSource = value; NotifyPropertyChanged("LedgerSource"); } } }

        public int? Dr_Amount { get { return f.Dr_Amount; } set { if (f.Dr_Amount != value) { f.Dr_Amount = value; NotifyPropertyChanged("Dr_Amount"); } } }
        public int? Cr_Amount { get { return f.Cr_Amount; } set { if (f.Cr_Amount != value) { f.Cr_Amount = value; NotifyPropertyChanged("Cr_Amount"); } } }

        public int? Dr_HostWhseNid { get { return f.Dr_HostWhseNid; } set { if (f.Dr_HostWhseNid != value) { f.Dr_HostWhseNid = value; NotifyPropertyChanged("Dr_HostWhseNid"); } } }
        public int? Cr_HostWhseNid { get { return f.Cr_HostWhseNid; } set { if (f.Cr_HostWhseNid != value) { f.Cr_HostWhseNid = value; NotifyPropertyChanged("Cr_HostWhseNid"); } } }

        public int CompanyNid { get { return f.CompanyNid; } set { if (f.CompanyNid != value) { f.CompanyNid = value; NotifyPropertyChanged("CompanyNid"); } } }
        /// <summary>
        /// String != compares contents, so assigning a new string with the same characters does not
        /// notify. Null and "" are different values and do notify.
        /// </summary>
        public string BankDepositID { get { return f.BankDepositID; } set { if (f.BankDepositID != value) { f.BankDepositID = value; NotifyPropertyChanged("BankDepositID"); } } }
        public DateTime? BankDepositDate { get { return f.BankDepositDate; } set { if (f.BankDepositDate != value) { f.BankDepositDate = value; NotifyPropertyChanged("BankDepositDate"); } } }
        public int? BankDepositEmpNid { get { return f.BankDepositEmpNid; } set { if (f.BankDepositEmpNid != value) { f.BankDepositEmpNid = value; NotifyPropertyChanged("BankDepositEmpNid"); } } }
        public DateTime? BankDepositEntryDate { get { return f.BankDepositEntryDate; } set { if (f.BankDepositEntryDate != value) { f.BankDepositEntryDate = value; NotifyPropertyChanged("BankDepositEntryDate"); } } }
        public int? ReconciliationNid { get { return f.ReconciliationNid; } set { if (f.ReconciliationNid != value) { f.ReconciliationNid = value; NotifyPropertyChanged("ReconciliationNid"); } } }
        /// <summary>
        /// Decimal equality ignores scale. Changing 1.0m to 1.00m compares equal, so neither the
        /// stored value nor its scale is updated and no notification occurs.
        /// </summary>
        public decimal Amount { get { return f.Amount; } set { if (f.Amount != value) { f.Amount = value; NotifyPropertyChanged("Amount"); } } }
        public int? ARWriteoffNid { get { return f.ARWriteoffNid; } set { if (f.ARWriteoffNid != value) { f.ARWriteoffNid = value; NotifyPropertyChanged("ARWriteoffNid"); } } }
        public int BatchEmpNid { get { return f.BatchEmpNid; } set { if (f.BatchEmpNid != value) { f.BatchEmpNid = value; NotifyPropertyChanged("BatchEmpNid"); } } }
        /// <summary>
        /// Non-nullable, so a record built with either constructor reports DateTime.MinValue here
        /// until it is set.
        /// </summary>
        public DateTime BatchEntryDate { get { return f.BatchEntryDate; } set { if (f.BatchEntryDate != value) { f.BatchEntryDate = value; NotifyPropertyChanged("BatchEntryDate"); } } }
        public string CheckNumber { get { return f.CheckNumber; } set { if (f.CheckNumber != value) { f.CheckNumber = value; NotifyPropertyChanged("CheckNumber"); } } }
        public int CusNid { get { return f.CusNid; } set { if (f.CusNid != value) { f.CusNid = value; NotifyPropertyChanged("CusNid"); } } }
        public int? EnteredByNid { get { return f.EnteredByNid; } set { if (f.EnteredByNid != value) { f.EnteredByNid = value; NotifyPropertyChanged("EnteredByNid"); } } }
        public DateTime? EnteredDate { get { return f.EnteredDate; } set { if (f.EnteredDate != value) { f.EnteredDate = value; NotifyPropertyChanged("EnteredDate"); } } }
        public bool IsCash { get { return f.IsCash; } set { if (f.IsCash != value) { f.IsCash = value; NotifyPropertyChanged("IsCash"); } } }
        public bool IsCheck { get { return f.IsCheck; } set { if (f.IsCheck != value) { f.IsCheck = value; NotifyPropertyChanged("IsCheck"); } } }
        public bool IsCoupon { get { return f.IsCoupon; } set { if (f.IsCoupon != value) { f.IsCoupon = value; NotifyPropertyChanged("IsCoupon"); } } }
        public bool IsCreditCard { get { return f.IsCreditCard; } set { if (f.IsCreditCard != value) { f.IsCreditCard = value; NotifyPropertyChanged("IsCreditCard"); } } }
        public bool IsDistributorCODRepay { get { return f.IsDistributorCODRepay; } set { if (f.IsDistributorCODRepay != value) { f.IsDistributorCODRepay = value; NotifyPropertyChanged("IsDistributorCODRepay"); } } }
        public bool IsEarlyPayDiscountAmt { get { return f.IsEarlyPayDiscountAmt; } set { if (f.IsEarlyPayDiscountAmt != value) { f.IsEarlyPayDiscountAmt = value; NotifyPropertyChanged("IsEarlyPayDiscountAmt"); } } }
        public bool IsEFT { get { return f.IsEFT; } set { if (f.IsEFT != value) { f.IsEFT = value; NotifyPropertyChanged("IsEFT"); } } }
        /// <summary>
        /// Three-state flag: null, false and true are distinct, and null to false raises a
        /// notification.
        /// </summary>
        public bool? IsEscrow { get { return f.IsEscrow; } set { if (f.IsEscrow != value) { f.IsEscrow = value; NotifyPropertyChanged("IsEscrow"); } } }
        public bool IsExported { get { return f.IsExported; } set { if (f.IsExported != value) { f.IsExported = value; NotifyPropertyChanged("IsExported"); } } }
        public bool IsVerified { get { return f.IsVerified; } set { if (f.IsVerified != value) { f.IsVerified = value; NotifyPropertyChanged("IsVerified"); } } }
        public bool IsVoided { get { return f.IsVoided; } set { if (f.IsVoided != value) { f.IsVoided = value; NotifyPropertyChanged("IsVoided"); } } }
        public bool IsVoucher { get { return f.IsVoucher; } set { if (f.IsVoucher != value) { f.IsVoucher = value; NotifyPropertyChanged("IsVoucher"); } } }
        public bool IsVoidedChargeEntry { get { return f.IsVoidedChargeEntry; } set { if (f.IsVoidedChargeEntry != value) { f.IsVoidedChargeEntry = value; NotifyPropertyChanged("IsVoidedChargeEntry"); } } }
        public decimal? LegacyBalance { get { return f.LegacyBalance; } set { if (f.LegacyBalance != value) { f.LegacyBalance = value; NotifyPropertyChanged("LegacyBalance"); } } }
        public string Note { get { return f.Note; } set { if (f.Note != value) { f.Note = value; NotifyPropertyChanged("Note"); } } }
        public decimal TotalCreditRemaining { get { return f.TotalCreditRemaining; } set { if (f.TotalCreditRemaining != value) { f.TotalCreditRemaining = value; NotifyPropertyChanged("TotalCreditRemaining"); } } }
        public decimal TotalCreditUsed { get { return f.TotalCreditUsed; } set { if (f.TotalCreditUsed != value) { f.TotalCreditUsed = value; NotifyPropertyChanged("TotalCreditUsed"); } } }
        public string VoucherNumber { get { return f.VoucherNumber; } set { if (f.VoucherNumber != value) { f.VoucherNumber = value; NotifyPropertyChanged("VoucherNumber"); } } }
        public string ReceiptNumber { get { return f.ReceiptNumber; } set { if (f.ReceiptNumber != value) { f.ReceiptNumber = value; NotifyPropertyChanged("ReceiptNumber"); } } }
        public string CouponNumber { get { return f.CouponNumber; } set { if (f.CouponNumber != value) { f.CouponNumber = value; NotifyPropertyChanged("CouponNumber"); } } }
        public int? LegacySourceNid { get { return f.LegacySourceNid; } set { if (f.LegacySourceNid != value) { f.LegacySourceNid = value; NotifyPropertyChanged("LegacySourceNid"); } } }
        /// <summary>
        /// The only setter that calls NotifyDisplayPropertyChanged instead of
        /// NotifyPropertyChanged. Code listening for the ordinary notification will not see
        /// DRSReview changes through that call.
        /// </summary>
        public bool DRSReview { get { return f.DRSReview; } set { if (f.DRSReview != value) { f.DRSReview = value; NotifyDisplayPropertyChanged("DRSReview"); } } }

        public int? ReversesCusChargeNid { get { return f.ReversesCusChargeNid; } set { if (f.ReversesCusChargeNid != value) { f.ReversesCusChargeNid = value; NotifyPropertyChanged("ReversesCusChargeNid"); } } }
        public int? ReversedByCusChargeNid { get { return f.ReversedByCusChargeNid; } set { if (f.ReversedByCusChargeNid != value) { f.ReversedByCusChargeNid = value; NotifyPropertyChanged("ReversedByCusChargeNid"); } } }
        public int? OriginalErroneousCusPaymentNid { get { return f.OriginalErroneousCusPaymentNid; } set { if (f.OriginalErroneousCusPaymentNid != value) { f.OriginalErroneousCusPaymentNid = value; NotifyPropertyChanged("OriginalErroneousCusPaymentNid"); } } }
        public int? HandheldSessionNid { get { return f.HandheldSessionNid; } set { if (f.HandheldSessionNid != value) { f.HandheldSessionNid = value; NotifyPropertyChanged("HandheldSessionNid"); } } }

        /// <summary>
        /// Private value type that stores the data behind every property except HasDrCr and
        /// SendToDrCrTable. Adding a property means adding its member here and wiring both
        /// accessors to it.
        /// </summary>
        struct Fields
        {
            public int CusPaymentNid;
            public int LedgerBatchNid;
            public eLedgerSource? LedgerSource;
            public int? Dr_Amount;
            public int? Cr_Amount;
            public int? Dr_HostWhseNid;
            public int? Cr_HostWhseNid;
            public int CompanyNid;
            /// <summary>
            /// These four are auto-properties inside the struct rather than fields. Setting them
            /// through f still works because f is a field, not a copy returned by a property.
            /// </summary>
            public string BankDepositID { get; set; }
            public DateTime? BankDepositDate { get; set; }
            public int? BankDepositEmpNid { get; set; }
            public DateTime? BankDepositEntryDate { get; set; }
            public int? LegacySourceNid;
            public decimal? LegacyBalance;
            public decimal Amount;
            public int? ReconciliationNid;
            public int? ARWriteoffNid;
            public int BatchEmpNid;
            public DateTime BatchEntryDate;
            public string CheckNumber;
            public int CusNid;
            public int? EnteredByNid;
            public DateTime? EnteredDate;
            public bool IsCash;
            public bool IsCheck;
            public bool IsCoupon;
            public bool IsCreditCard;
            public bool IsDistributorCODRepay;
            public bool IsEarlyPayDiscountAmt;
            public bool IsEFT;
            public bool? IsEscrow;
            public bool IsExported;
            public bool IsVerified;
            public bool IsVoided;
            public bool IsVoucher;
            public bool IsVoidedChargeEntry;
            public string Note;
            public decimal TotalCreditRemaining;
            public decimal TotalCreditUsed;
            public string VoucherNumber;
            public string ReceiptNumber;
            public string CouponNumber;
            public bool DRSReview;
            public int? ReversesCusChargeNid;
            public int? ReversedByCusChargeNid;
            public int? PaymentBatchNid;
            public int? OriginalErroneousCusPaymentNid;
            public int? HandheldSessionNid;
        }

        /// <summary>
        /// Chooses a label by checking the flags in a fixed order, and the first match wins. The
        /// order is write-off, check, voucher, cash, EFT, credit card, coupon, then early-pay
        /// discount; anything else is "Misc credit". With both IsCheck and IsCash true, the result
        /// is a check label. For IsCheck = true, CheckNumber = "1042" and not voided, the result is
        /// "Check 1042"; the voided form is "Voided Check 1042".
        /// </summary>
        public static string GetFullDescription(IDatabaseCache databaseCache, bool IsVoided, string CheckNumber, string VoucherNumber, int? ArWriteoffNid, bool IsCheck, bool IsVoucher, bool IsCash, bool IsEFT, bool IsCreditCard, bool IsCoupon, bool IsEarlyPayDiscountAmt, string ReceiptNumber, string CouponNumber)
        {
            // A null ArWriteoffNid makes the lifted > comparison false, so the cast below only
            // runs for a positive value. Zero and negative ids fall through to the flag checks.
            if (ArWriteoffNid > 0)
            {
                // The only branch that uses databaseCache. A null cache is only reached here, when
                // the write-off id is positive.
                var ArWriteoff = databaseCache.GetARWriteoffRecName((int)ArWriteoffNid);
                return IsVoided ? "Voided " + ArWriteoff : ArWriteoff;
            }
            else if (IsCheck)
            {
                // A null or empty number gives the "(no nbr)" form. For example, a voided check
                // with no number yields "Voided Check (no nbr)".
                if (String.IsNullOrEmpty(CheckNumber))
                    return IsVoided ? "Voided Check (no nbr)" : "Check (no nbr)";
                else
                    return IsVoided ? "Voided Check " + CheckNumber : "Check " + CheckNumber;
            }
            else if (IsVoucher)
            {
                // Same split as checks, but with no placeholder text: no number gives just
                // "Voucher".
                if (String.IsNullOrEmpty(VoucherNumber))
                    return IsVoided ? "Voided Voucher" : "Voucher";
                else
                    return IsVoided ? "Voided Voucher " + VoucherNumber : "Voucher " + VoucherNumber;
            }
            else if (IsCash)
            {
                // A cash payment is labelled by ReceiptNumber, not CheckNumber. For example,
                // ReceiptNumber "R7" gives "Cash pmt R7".
                if (String.IsNullOrEmpty(ReceiptNumber))
                    return IsVoided ? "Voided Cash pmt" : "Cash pmt";
                else
                    return IsVoided ? "Voided Cash pmt " + ReceiptNumber : "Cash pmt " + ReceiptNumber;
            }
            else if (IsEFT)
            {
                // EFT and credit-card labels never include a number, since neither has a number
                // parameter.
                return IsVoided ? "Voided EFT pmt" : "EFT pmt";
            }
            else if (IsCreditCard)
            {
                return (IsVoided ? "Voided Credit card pmt" : "Credit card pmt");
            }
            else if (IsCoupon)
            {
                // When voided, the label begins with "Voided coupon" whether or not a number
                // exists. When not voided, the text is "coupon" without a number and "Coupon "
                // plus the number with one.
                if (String.IsNullOrEmpty(CouponNumber))
                    return IsVoided ? "Voided coupon" : "coupon";
                else
                    return IsVoided ? "Voided coupon " + CouponNumber : "Coupon " + CouponNumber;
            }
            else if (IsEarlyPayDiscountAmt)
                return IsVoided ? "Voided Early-pay discount" : "Early-pay discount";
            else
                return IsVoided ? "Voided Misc credit" : "Misc credit";
        }

        /// <summary>
        /// Instance overload that feeds this record's own values into the static method. Label
        /// logic lives in one place.
        /// </summary>
        public string GetFullDescription(IDatabaseCache databaseCache)
        {
            // Null ARWriteoffNid is mapped to 0, which fails the > 0 test. A record without a
            // write-off is then labelled by its payment-type flags.
            return GetFullDescription(databaseCache, IsVoided, CheckNumber, VoucherNumber, ARWriteoffNid ?? 0, IsCheck, IsVoucher, IsCash, IsEFT, IsCreditCard, IsCoupon, IsEarlyPayDiscountAmt, ReceiptNumber, CouponNumber);
        }
    }
}
