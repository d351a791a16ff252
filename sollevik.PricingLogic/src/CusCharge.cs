/*
 * Holds one customer charge record whose stored values all live in one private Fields struct, so
 * Clone can copy the whole record with a single struct assignment. Each property reads and writes
 * its slot in that struct. It raises NotifyPropertyChanged, inherited from
 * PropertyChangedBaseClass, only when the new value differs from the stored one, so assigning an
 * unchanged value is silent. A few properties sit outside the struct, and Clone does not carry
 * them. GetFullDescription turns the note, the write-off link and the type flags into one display
 * label.
 */
namespace sollevik.PricingLogic {
	using System;
	using sollevik.Ledger;
    public class CusCharge : PropertyChangedBaseClass, IDrCrCusCharge {
        /// <summary>
        /// Every value that Clone must carry lives here. A new property that should survive cloning
        /// needs its own slot here and must route its getter and setter through f.
        /// </summary>
        struct Fields
        {
            public int CusChargeNid;
            public int? PaymentTermsNid;
            public ShortDate? DueDate;
            public string BankDepositID { get; set; }
            public DateTime? BankDepositDate { get; set; }
            public int? BankDepositEmpNid { get; set; }
            public DateTime? BankDepositEntryDate { get; set; }
            public int LedgerBatchNid;
            public eLedgerSource? LedgerSource;
            public int? Dr_Amount;
            public int? Cr_Amount;
            public int? Dr_HostWhseNid;
            public int? Cr_HostWhseNid;
            public int CompanyNid;
            public decimal? LegacyBalance;
            public decimal Amount;
            public int? ReconciliationNid;
            public int? ARWriteoffNid;
            public int BatchEmpNid;
            public DateTime BatchEntryDate;
            public int CusNid;
            public int? EnteredByNid;
            public DateTime? EnteredDate;
            public bool IsAPAdjustment;
            public bool IsBadCheck;
            public bool IsBadCheckFee;
            public bool IsEFT;
            public bool IsExported;
            public bool IsFinanceCharge;
            public bool IsMiscCharge;
            public bool IsRent;
            public bool IsVerified;
            public bool IsVoided;
            public bool IsVoidedPaymentEntry;
            public string Note;
            public decimal TotalPaidOff;
            public decimal TotalReceivableRemaining;
            public int? LegacySourceNid;
            public int? ReversesCusPaymentNid;
            public int? ReversedByCusPaymentNid;
            public int? PaymentBatchNid;
            public bool HasError;
        }

		/// <summary>
		/// Because this is a struct, assigning f to another instance copies every slot at once.
		/// String slots end up sharing the same immutable string objects.
		/// </summary>
		Fields f;
        /// <summary>
        /// CompanyNid is set through its property setter, so a nonzero company raises a CompanyNid
        /// change notification during construction.
        /// </summary>
        public CusCharge(int CompanyNid) {
            this.CompanyNid = CompanyNid;
        }

        /// <summary>
        /// The f assignment overwrites the constructor argument at once, so the clone ends up with
        /// exactly this instance's slots. HasDrCr, Balance and CurrentAppliedAmount are not in f,
        /// so on the clone they start at their default values.
        /// </summary>
        public CusCharge Clone() {
            return new CusCharge(CompanyNid) { f = this.f };
        }

		public int CusChargeNid { get { return f.CusChargeNid; }
			set { if (f.CusChargeNid != value) { f.CusChargeNid = value; NotifyPropertyChanged("CusChargeNid"); } } }

		/// <summary>
		/// Null and 0 compare as equal here. If the stored value is null, setting 0 neither stores
		/// nor notifies, and the property still reads null. Going from 5 to null does store the
		/// change and notify.
		/// </summary>
		public int? PaymentBatchNid { get { return f.PaymentBatchNid; }
			set { if ((f.PaymentBatchNid ?? 0) != (value ?? 0)) { f.PaymentBatchNid = value; NotifyPropertyChanged("PaymentBatchNid"); } } }

		/// <summary>
		/// Uses the same null-equals-0 comparison as PaymentBatchNid, so setting 0 over null leaves
		/// the stored value null.
		/// </summary>
		public int? PaymentTermsNid { get { return f.PaymentTermsNid; }
			set { if ((f.PaymentTermsNid ?? 0) != (value ?? 0)) { f.PaymentTermsNid = value; NotifyPropertyChanged("PaymentTermsNid"); } } }

		/// <summary>
		/// Null and ShortDate.MinValue count as the same date. Switching between them keeps the
		/// stored value and raises no notification.
		/// </summary>
		public ShortDate? DueDate { get { return f.DueDate; }
			set { if ((f.DueDate ?? ShortDate.MinValue) != (value ?? ShortDate.MinValue)) { f.DueDate = value; NotifyPropertyChanged("DueDate"); } } }

		/// <summary>
		/// String != compares by value, so assigning an equal string held in a different object
		/// raises nothing.
		/// </summary>
		public string BankDepositID { get { return f.BankDepositID; }
			set { if (f.BankDepositID != value) { f.BankDepositID = value; NotifyPropertyChanged("BankDepositID"); } } }

		/// <summary>
		/// Nullable comparisons are lifted here: null against a value counts as a change, while
		/// null against null does not.
		/// </summary>
		public DateTime? BankDepositDate { get { return f.BankDepositDate; }
			set { if (f.BankDepositDate != value) { f.BankDepositDate = value; NotifyPropertyChanged("BankDepositDate"); } } }

		public int? BankDepositEmpNid { get { return f.BankDepositEmpNid; }
			set { if (f.BankDepositEmpNid != value) { f.BankDepositEmpNid = value; NotifyPropertyChanged("BankDepositEmpNid"); } } }

		public DateTime? BankDepositEntryDate { get { return f.BankDepositEntryDate; }
			set { if (f.BankDepositEntryDate != value) { f.BankDepositEntryDate = value; NotifyPropertyChanged("BankDepositEntryDate"); } } }

		/// <summary>
		/// Not stored in f, so Clone does not copy it, and its setter raises no change
		/// notification.
		/// </summary>
		public bool HasDrCr { get; set; }

		/// <summary>
		/// Returns true for every charge, whatever its flags or amounts.
		/// </summary>
		public bool SendToDrCrTable { get {
			return true;
		} }

		public int LedgerBatchNid { get { return f.LedgerBatchNid; }
			set { if (f.LedgerBatchNid != value) { f.LedgerBatchNid = value; NotifyPropertyChanged("LedgerBatchNid"); } } }

		public eLedgerSource? LedgerSource { get { return f.LedgerSource; }
			set { if (f.LedgerSource != value) { f.LedgerSource = value; NotifyPropertyChanged("LedgerSource"); } } }

		public int? Dr_Amount { get { return f.Dr_Amount; }
			set { if (f.Dr_Amount != value) { f.Dr_Amount = value; NotifyPropertyChanged("Dr_Amount"); } } }

		public int? Cr_Amount { get { return f.Cr_Amount; }
			set { if (f.Cr_Amount != value) { f.Cr_Amount = value; NotifyPropertyChanged("Cr_Amount"); } } }

		public int? Dr_HostWhseNid { get { return f.Dr_HostWhseNid; }
			set { if (f.Dr_HostWhseNid != value) { f.Dr_HostWhseNid = value; NotifyPropertyChanged("Dr_HostWhseNid"); } } }

		public int? Cr_HostWhseNid { get { return f.Cr_HostWhseNid; }
			set { if (f.Cr_HostWhseNid != value) { f.Cr_HostWhseNid = value; NotifyPropertyChanged("Cr_HostWhseNid"); } } }

		public int CompanyNid { get { return f.CompanyNid; }
			set { if (f.CompanyNid != value) { f.CompanyNid = value; NotifyPropertyChanged("CompanyNid"); } } }

		public int? ReconciliationNid { get { return f.ReconciliationNid; }
			set { if (f.ReconciliationNid != value) { f.ReconciliationNid = value; NotifyPropertyChanged("ReconciliationNid"); } } }

		public decimal? LegacyBalance { get { return f.LegacyBalance; }
			set { if (f.LegacyBalance != value) { f.LegacyBalance = value; NotifyPropertyChanged("LegacyBalance"); } } }

		/// <summary>
		/// Decimal equality ignores trailing zeros, so setting 10.00 over 10.0 raises no
		/// notification.
		/// </summary>
		public decimal Amount { get { return f.Amount; }
			set { if (f.Amount != value) { f.Amount = value; NotifyPropertyChanged("Amount"); } } }

		public int? ARWriteoffNid { get { return f.ARWriteoffNid; }
			set { if (f.ARWriteoffNid != value) { f.ARWriteoffNid = value; NotifyPropertyChanged("ARWriteoffNid"); } } }

		public int BatchEmpNid { get { return f.BatchEmpNid; }
			set { if (f.BatchEmpNid != value) { f.BatchEmpNid = value; NotifyPropertyChanged("BatchEmpNid"); } } }

		public DateTime BatchEntryDate { get { return f.BatchEntryDate; }
			set { if (f.BatchEntryDate != value) { f.BatchEntryDate = value; NotifyPropertyChanged("BatchEntryDate"); } } }

		public int CusNid { get { return f.CusNid; }
			set { if (f.CusNid != value) { f.CusNid = value; NotifyPropertyChanged("CusNid"); } } }

		public int? EnteredByNid { get { return f.EnteredByNid; }
			set { if (f.EnteredByNid != value) { f.EnteredByNid = value; NotifyPropertyChanged("EnteredByNid"); } } }

		public DateTime? EnteredDate { get { return f.EnteredDate; }
			set { if (f.EnteredDate != value) { f.EnteredDate = value; NotifyPropertyChanged("EnteredDate"); } } }

		public bool IsAPAdjustment { get { return f.IsAPAdjustment; }
			set { if (f.IsAPAdjustment != value) { f.IsAPAdjustment = value; NotifyPropertyChanged("IsAPAdjustment"); } } }

		public bool IsBadCheck { get { return f.IsBadCheck; }
			set { if (f.IsBadCheck != value) { f.IsBadCheck = value; NotifyPropertyChanged("IsBadCheck"); } } }

		public bool IsBadCheckFee { get { return f.IsBadCheckFee; }
			set { if (f.IsBadCheckFee != value) { f.IsBadCheckFee = value; NotifyPropertyChanged("IsBadCheckFee"); } } }

		public bool IsEFT { get { return f.IsEFT; }
			set { if (f.IsEFT != value) { f.IsEFT = value; NotifyPropertyChanged("IsEFT"); } } }

		public bool IsExported { get { return f.IsExported; }
			set { if (f.IsExported != value) { f.IsExported = value; NotifyPropertyChanged("IsExported"); } } }

		public bool IsFinanceCharge { get { return f.IsFinanceCharge; }
			set { if (f.IsFinanceCharge != value) { f.IsFinanceCharge = value; NotifyPropertyChanged("IsFinanceCharge"); } } }

		public bool IsMiscCharge { get { return f.IsMiscCharge; }
			set { if (f.IsMiscCharge != value) { f.IsMiscCharge = value; NotifyPropertyChanged("IsMiscCharge"); } } }

		public bool IsRent { get { return f.IsRent; }
			set { if (f.IsRent != value) { f.IsRent = value; NotifyPropertyChanged("IsRent"); } } }

		public bool IsVerified { get { return f.IsVerified; }
			set { if (f.IsVerified != value) { f.IsVerified = value; NotifyPropertyChanged("IsVerified"); } } }

		public bool IsVoided { get { return f.IsVoided; }
			set { if (f.IsVoided != value) { f.IsVoided = value; NotifyPropertyChanged("IsVoided"); } } }

		public bool IsVoidedPaymentEntry { get { return f.IsVoidedPaymentEntry; }
			set { if (f.IsVoidedPaymentEntry != value) { f.IsVoidedPaymentEntry = value; NotifyPropertyChanged("IsVoidedPaymentEntry"); } } }

		public string Note { get { return f.Note; }
			set { if (f.Note != value) { f.Note = value; NotifyPropertyChanged("Note"); } } }

		public decimal TotalPaidOff { get { return f.TotalPaidOff; }
			set { if (f.TotalPaidOff != value) { f.TotalPaidOff = value; NotifyPropertyChanged("TotalPaidOff"); } } }

		public decimal TotalReceivableRemaining { get { return f.TotalReceivableRemaining; }
			set { if (f.TotalReceivableRemaining != value) { f.TotalReceivableRemaining = value; NotifyPropertyChanged("TotalReceivableRemaining"); } } }

		public int? LegacySourceNid { get { return f.LegacySourceNid; }
			set { if (f.LegacySourceNid != value) { f.LegacySourceNid = value; NotifyPropertyChanged("LegacySourceNid"); } } }

		public int? ReversesCusPaymentNid { get { return f.ReversesCusPaymentNid; }
			set { if (f.ReversesCusPaymentNid != value) { f.ReversesCusPaymentNid = value; NotifyPropertyChanged("ReversesCusPaymentNid"); } } }

		public int? ReversedByCusPaymentNid { get { return f.ReversedByCusPaymentNid; }
			set { if (f.ReversedByCusPaymentNid != value) { f.ReversedByCusPaymentNid = value; NotifyPropertyChanged("ReversedByCusPaymentNid"); } } }

		public bool HasError { get { return f.HasError; }
			set { if (f.HasError != value) { f.HasError = value; NotifyPropertyChanged("HasError"); } } }

		/// <summary>
		/// Balance and CurrentAppliedAmount are plain auto-properties outside f. They raise no
		/// change notification, and Clone leaves them at their defaults.
		/// </summary>
		public decimal Balance { get; set; }
		public decimal CurrentAppliedAmount { get; set; }
        /// <summary>
        /// Picks one label by a fixed priority. A non-empty note wins first. Next comes a positive
        /// write-off id, looked up through the cache. After that the flags are checked in the order
        /// tested. For example, a record with no note, no write-off, and both IsBadCheck and
        /// IsBadCheckFee set reads "Bad-check fee". Any record that reaches the end reads "Misc
        /// charge", whether IsMiscCharge is set or not.
        /// </summary>
        public static string GetFullDescription(IDatabaseCache databaseCache,
            string           Note, bool IsVoidedPaymentEntry, int? ArWriteoffNid, bool IsBadCheckFee
          , bool IsBadCheck, bool IsRent, bool IsFinanceCharge, bool IsAPAdjustment) {
            if (!string.IsNullOrEmpty(Note)) {
                return Note;
            } else if (ArWriteoffNid.GetValueOrDefault() > 0) {
                return databaseCache.GetARWriteoffRecName(ArWriteoffNid.Value);
            } else if (IsVoidedPaymentEntry) {
                return "Voided payment";
            } else if (IsBadCheckFee) {
                return "Bad-check fee";
            } else if (IsBadCheck) {
                return "Bad check";
            } else if (IsRent) {
                return "Rent or lease";
            } else if (IsFinanceCharge) {
                return "Finance charge";
            } else if (IsAPAdjustment) {
                return "AP adjustment";
            } else {
                return "Misc charge";
            }
        }

        /// <summary>
        /// Passes this record's own stored values, so the label follows the same priority as the
        /// static overload.
        /// </summary>
        public string GetFullDescription(IDatabaseCache databaseCache) {
            return GetFullDescription(databaseCache
                , Note           , IsVoidedPaymentEntry, ARWriteoffNid, IsBadCheckFee
                , IsBadCheck     , IsRent, IsFinanceCharge, IsAPAdjustment);
        }
    }
}
