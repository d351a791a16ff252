/*
 * Tracks one handheld's accounts-receivable entries in a dictionary keyed by order number, charge
 * id and payment id, together with the payments and payment applies created on the device. Each
 * entry holds its record and two apply lists: money moved out of it and money moved into it. Its
 * balance is derived from those lists. The CreateOrModifyApply overloads first drop any earlier
 * apply between the same source and target. They then validate or compute an amount against
 * balances and pass it to CreateOrModifyApplyCore, which records the apply in NewApplies and in
 * both entries. Most lookups index the map directly, so records must first be added through a
 * constructor, AddAR, AddOrderAR or AddOrModifyPayment. PostChangesToUpload copies the new
 * payments and applies out and clears both lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sollevik.PricingLogic;

namespace MobileDatabase
{
    /// <summary>
    /// This class represents the A/R at a given handheld.
    /// </summary>
    public class MobileAR
    {
        /// <summary>
        /// Key for an AR entry built from its three nullable ids. Two keys are equal only when all
        /// three ids match, with null matching null.
        /// </summary>
        internal class MobileARKey
        {
            public int? OrderNumber { get; private set; }
            public int? CusChargeNid { get; private set; }
            public int? CusPaymentNid { get; private set; }

            public MobileARKey(MobileDatabase.Download.ArInfoRecord record)
            {
                this.OrderNumber = record.OrderNumber;
                this.CusChargeNid = record.CusChargeNid;
                this.CusPaymentNid = record.CusPaymentNid;
            }

            /// <summary>
            /// Builds a key from the From or To id triple of an apply, which is how RemovePayment
            /// and ClearApply find both ends of an apply.
            /// </summary>
            public MobileARKey(int? orderNumber, int? cusChargeNid, int? cusPaymentNid)
            {
                this.OrderNumber = orderNumber;
                this.CusChargeNid = cusChargeNid;
                this.CusPaymentNid = cusPaymentNid;
            }

            public override bool Equals(object obj)
            {
                var orderToCompareTo = obj as MobileARKey;
                if (orderToCompareTo == null) return false;
                // Lifted nullable comparison: two nulls are equal, while a null and a value are
                // not.
                if (this.OrderNumber == orderToCompareTo.OrderNumber &&
                    this.CusChargeNid == orderToCompareTo.CusChargeNid &&
                    this.CusPaymentNid == orderToCompareTo.CusPaymentNid)
                    return true;

                return false;
            }

            public override int GetHashCode()
            {
                // Hashes on the first non-null id, so equal keys always hash alike, as Dictionary
                // needs. For example, (5, null, 7) and (5, 9, null) both hash to 5 and are then
                // told apart by Equals.
                return this.OrderNumber ?? this.CusChargeNid ?? this.CusPaymentNid ?? 0;
            }
        }

        /// <summary>
        /// Per-entry state: the record, the applies that move money out of it (AppliesFrom), the
        /// applies that move money into it (AppliesTo), and two flags fixed at construction.
        /// </summary>
        internal class MobileARInfo
        {
            public MobileDatabase.Download.ArInfoRecord ARRecord { get; set; }
            public List<CusPaymentApply> AppliesFrom { get; set; }
            public List<CusPaymentApply> AppliesTo { get; set; }
            public bool IsScheduledDeliveryOrder { get; private set; }
            public bool IsExistingARRecord { get; private set; }

            /// <summary>
            /// When the record carries open credit, the balance is the credit not yet applied
            /// elsewhere; otherwise it is what is owed minus what has been applied to it. Example:
            /// OpenCredit 50 with applies out of 20 and 10 gives 20. OpenCredit 0 and TotalOwed 80
            /// with 30 applied in gives 50. Applies in the direction not used are ignored.
            /// </summary>
            public decimal Balance
            {
                get
                {
                    if (this.ARRecord.OpenCredit > 0.0M)
                    {
                        return this.ARRecord.OpenCredit - this.AmountAppliedToOtherAR;
                    }

                    return this.ARRecord.TotalOwed - this.AmountAppliedToThisAR;
                }
            }

            public decimal AmountAppliedToOtherAR
            {
                get
                {
                    // Summing an empty list yields 0, so a fresh entry's balance is its raw credit
                    // or amount owed.
                    return AppliesFrom.Sum(x => x.Amount);
                }
            }

            public decimal AmountAppliedToThisAR
            {
                get
                {
                    return AppliesTo.Sum(x => x.Amount);
                }
            }

            public MobileARInfo(MobileDatabase.Download.ArInfoRecord record, bool isExistingARRecord, bool isScheduledDeliveryOrder)
            {
                this.ARRecord = record;
                this.IsExistingARRecord = isExistingARRecord;
                this.IsScheduledDeliveryOrder = isScheduledDeliveryOrder;
                // Both lists start empty; AddOrModifyPayment swaps in the old entry's lists so
                // applies survive a payment edit.
                AppliesFrom = new List<CusPaymentApply>();
                AppliesTo = new List<CusPaymentApply>();
            }
        }

        /// <summary>
        /// All AR info records.
        /// </summary>
        public IEnumerable<MobileDatabase.Download.ArInfoRecord> AllArInfoRecords
        {
            // Includes every map entry, among them payments entered on the device, because
            // AddOrModifyPayment adds those to the map.
            get { return ArInfoMap.Select(x => x.Value.ARRecord); }
        }

        /// <summary>
        /// All new AR info records.
        /// </summary>
        public IEnumerable<MobileDatabase.Download.ArInfoRecord> NewArInfoRecords
        {
            // Entries flagged not existing: payments added here, records created inside
            // CreateOrModifyApplyCore, orders from AddOrderAR, and new orders from the order-list
            // constructor.
            get { return ArInfoMap.Where(x => x.Value.IsExistingARRecord == false).Select(y => y.Value.ARRecord); }
        }

        /// <summary>
        /// All existing AR info records.
        /// </summary>
        public IEnumerable<MobileDatabase.Download.ArInfoRecord> ExistingArInfoRecords
        {
            get 
            {
                // Scheduled delivery orders are excluded even when flagged existing.
                return ArInfoMap.Where(x => x.Value.IsExistingARRecord == true && x.Value.IsScheduledDeliveryOrder == false)
                    .Select(y => y.Value.ARRecord);
            }
        }

        public IEnumerable<MobileDatabase.Download.ArInfoRecord> ExistingPayableArInfoRecords
        {
            get
            {
                // Filters on the record's downloaded TotalOwed, not on Balance;
                // CreateAppliesForCoveringPayment checks Balance separately.
                return this.ExistingArInfoRecords.Where(x => x.TotalOwed > 0.0M);
            }
        }

        /// <summary>
        /// All existing AR info records that have existing applies.
        /// </summary>
        public IEnumerable<MobileDatabase.Download.ArInfoRecord> ExistingArInfoRecordsWithApplies
        {
            get
            {
                // Same filter as ExistingArInfoRecords, plus at least one apply in either
                // direction.
                return ArInfoMap.Where(x => x.Value.IsExistingARRecord == true && x.Value.IsScheduledDeliveryOrder == false &&
                    (x.Value.AppliesFrom.Count > 0 || x.Value.AppliesTo.Count > 0))
                    .Select(x => x.Value.ARRecord);
            }
        }

        public IEnumerable<MobileDatabase.Download.ArInfoRecord> ManualAddInfoRecords
        {
            get {
                // Selected only by the record's own flag, whatever the existing and scheduled
                // flags are.
                return ArInfoMap.Where(x => x.Value.ARRecord.IsManualAddition).Select(x => x.Value.ARRecord);
            }
        }

        /// <summary>
        /// The total amount paid on all new applies.
        /// </summary>
        public decimal TotalPaid
        {
            get
            {
                // Sums the applies made since the last PostChangesToUpload, whatever their source.
                return NewApplies.Sum(x => x.Amount);
            }
        }

        /// <summary>
        /// The total amount of all new payments.
        /// </summary>
        public decimal TotalNewPayments
        {
            get
            {
                return NewPayments.Sum(x => x.PaymentAmount);
            }
        }

        public decimal ExistingARTotalOwed
        {
            get
            {
                // Uses the downloaded amounts and ignores applies made on the device.
                return ExistingArInfoRecords.Sum(x => x.TotalOwed);
            }
        }

        public decimal ExistingAROpenCredit
        {
            get
            {
                return ExistingArInfoRecords.Sum(x => x.OpenCredit);
            }
        }

        /// <summary>
        /// Most lookup methods index this map directly and throw KeyNotFoundException for a record
        /// that was never added.
        /// </summary>
        private Dictionary<MobileARKey, MobileARInfo> ArInfoMap = new Dictionary<MobileARKey, MobileARInfo>();
        /// <summary>
        /// Payments and applies created since the last PostChangesToUpload; both are cleared there
        /// after being copied to the upload.
        /// </summary>
        private List<MobilePayment> NewPayments = new List<MobilePayment>();
        private List<CusPaymentApply> NewApplies = new List<CusPaymentApply>();

        /// <summary>
        /// Set by the first payment flagged as covering in AddOrModifyPayment, replaced when that
        /// same payment number is modified, and cleared by RemovePayment.
        /// </summary>
        public MobilePayment OneStopCoveringPayment { get; private set; }

        public List<MobilePayment> AllOneStopPayments
        {
            // Returns the live list, so changes a caller makes alter this object's state.
            get { return this.NewPayments; }
        }

        public List<CusPaymentApply> AllApplies
        {
            get
            {
                return this.NewApplies;
            }
        }

        public CusPaymentApply[] ScheduledDeliveryPayments
        {
            get
            {
                // Order numbers of scheduled deliveries that still owe by TotalOwed; .Value relies
                // on such records carrying an order number.
                var deliveries = this.ArInfoMap.Where(x => x.Value.IsScheduledDeliveryOrder && x.Value.ARRecord.TotalOwed > 0.0M)
                    .Select(y => y.Value.ARRecord.OrderNumber.Value).ToArray();

                // New applies whose target is one of those delivery orders.
                return this.NewApplies.Where(x => x.ToOrderTicketNumber != null && deliveries.Contains(x.ToOrderTicketNumber.Value)).ToArray();
            }
        }

        public IEnumerable<MobilePayment> SingleInvoicePayments
        {
            get
            {
                // Payments made here other than the covering payment, matched by payment number.
                return this.NewPayments.Where(x => x.PaymentNumber != this.OneStopCoveringPayment.PaymentNumber);
            }
        }

        /// <summary>
        /// Loads the customer's downloaded AR as existing, non-scheduled entries; a later record
        /// with the same key replaces an earlier one.
        /// </summary>
        public MobileAR(MobileCache mobileCache, MobileDatabase.Download.Customer Customer, bool includeCurrentRouteAR)
        {
            foreach (var ar in Customer.ArInfoRecords)
            {
                MobileARKey arkey = new MobileARKey(ar);
                MobileARInfo arinfo = new MobileARInfo(ar, true, false);
                this.ArInfoMap[arkey] = arinfo;
            }
        }

        /// <summary>
        /// Builds entries from orders as scheduled deliveries; an order is flagged existing when it
        /// is not a new order.
        /// </summary>
        public MobileAR(IList<Order> Orders)
        {
            foreach (var o in Orders)
            {
                var record = new MobileDatabase.Download.ArInfoRecord(o);
                var key = new MobileARKey(record);

                var info = new MobileARInfo(record, !o.IsNewOrder, true);
                this.ArInfoMap[key] = info;
            }
        }

        public void AddOrModifyPayment(MobilePayment Payment, bool isCoveringPayment)
        {
            // Removing any payment with the same number first keeps each payment number at most
            // once in NewPayments.
            var existingPayment = this.GetExistingPayment(Payment.PaymentNumber);
            if (existingPayment != null)
            {
                this.NewPayments.Remove(existingPayment);
            }

            this.NewPayments.Add(Payment);

            // The payment is also held as an AR entry, keyed by whatever ids the ArInfoRecord
            // payment constructor fills in.
            var record = new MobileDatabase.Download.ArInfoRecord(Payment);
            var arinfo = new MobileARInfo(record, false, false);

            MobileARInfo oldInfo;
            if (this.ArInfoMap.TryGetValue(new MobileARKey(record), out oldInfo))
            {
                arinfo.AppliesFrom = oldInfo.AppliesFrom;
                arinfo.AppliesTo = oldInfo.AppliesTo;
            }

            // Replaces the map entry for this payment number, so a modified amount takes effect;
            // the apply lists held by the old entry are carried over to the new one.
            this.ArInfoMap[new MobileARKey(record)] = arinfo;

            // Only the first covering payment is kept; flagging a second, different payment as
            // covering leaves the current one in place.
            if (isCoveringPayment && this.OneStopCoveringPayment == null)
            {
                // This is the first time we are creating a covering payment.
                this.OneStopCoveringPayment = Payment;
            }
                // This is not the first time we are creating a covering payment, and we are modifying the covering payment.
            else if(this.OneStopCoveringPayment != null && this.OneStopCoveringPayment.PaymentNumber == Payment.PaymentNumber)
            {
                this.OneStopCoveringPayment = Payment;
            }
        }

        /// <summary>
        /// Removes the payment's map entry, the payment itself, the covering reference when the
        /// numbers match, and every new apply drawn from this payment, including its place in the
        /// target entries' AppliesTo lists.
        /// </summary>
        public void RemovePayment(MobilePayment Payment)
        {
            var record = new MobileDatabase.Download.ArInfoRecord(Payment);
            this.ArInfoMap.Remove(new MobileARKey(record));

            this.NewPayments.Remove(Payment);

            if (this.OneStopCoveringPayment != null && Payment.PaymentNumber == this.OneStopCoveringPayment.PaymentNumber)
            {
                this.OneStopCoveringPayment = null;
            }

            // ToArray takes a snapshot so NewApplies can be changed inside the loop.
            var appliesFromPayment = this.NewApplies.Where(x => x.FromCusPaymentNid == Payment.PaymentNumber).ToArray();
            foreach (var apply in appliesFromPayment)
            {
                var toKey = new MobileARKey(apply.ToOrderTicketNumber, apply.ToCusChargeNid, apply.ToCusPaymentNid);
                // Indexes the target entry directly, so it must still be in the map.
                this.ArInfoMap[toKey].AppliesTo.Remove(apply);

                this.NewApplies.Remove(apply);
            }
        }

        public MobilePayment GetExistingPayment(int cusPaymentNid)
        {
            // Searches only payments made here, not downloaded ones.
            var existingPayment = this.NewPayments.FirstOrDefault(x => x.PaymentNumber == cusPaymentNid);
            return existingPayment;
        }

        public void CreateOrModifyApply(MobilePayment fromAr, MobileDatabase.Download.ArInfoRecord toAr, int empNid, decimal amount)
        {
            // This first check uses the raw payment amount and the record's TotalOwed, before any
            // applies are counted.
            if (amount == 0.0M || amount > fromAr.PaymentAmount || amount > toAr.TotalOwed)
            {
                throw new Exception(string.Format("Amount error. The amount attempted to apply was either 0, greater than the provided payment amount, or greater than the provided total owed. Amount: {0}, Payment Amount: {1}, Total Owed: {2}", amount, fromAr.PaymentAmount, toAr.TotalOwed));
            }

            MobileDatabase.Download.ArInfoRecord paymentAR;
            MobileARInfo fromInfo;

            // Removes any earlier apply from this payment to this record first, so the balance
            // check below sees the amount that apply had used. Example: owed 100 with a prior
            // apply of 40; re-applying 60 is checked against 100, not 60.
            var toInfo = this.PrepPaymentAndArInfoForApply(fromAr, toAr, out paymentAR, out fromInfo);

            // fromInfo is null when the payment has no map entry; only the target balance is
            // checked then.
            if ((fromInfo != null && amount > fromInfo.Balance) || amount > toInfo.Balance)
            {
                throw new Exception(string.Format("Amount error. The amount attempted to apply was either greater than the fromRecord balance or greater than the toRecord balance. Amount: {0}, fromRecord balance: {1}, toRecord balance: {2}", amount, fromInfo != null ? fromInfo.Balance : 0.0M, toInfo.Balance));
            }

            this.CreateOrModifyApplyCore(paymentAR, toAr, amount, empNid);
        }

        public void CreateOrModifyApply(MobilePayment fromAr, MobileDatabase.Download.ArInfoRecord toAr, int empNid)
        {
            // Applies as much as both the payment balance and the target balance allow.
            this.CreateOrModifyApply(fromAr, toAr, empNid, true);
        }

        public void CreateOrModifyApply(MobilePayment fromAr, MobileDatabase.Download.ArInfoRecord toAr, int empNid, bool considerToRecordBalance)
        { 
            MobileDatabase.Download.ArInfoRecord paymentAR;
            MobileARInfo fromInfo;

            var toInfo = this.PrepPaymentAndArInfoForApply(fromAr, toAr, out paymentAR, out fromInfo);

            // Without a map entry for the payment, its full amount counts as available.
            decimal paymentBalance = fromInfo != null ? fromInfo.Balance : fromAr.PaymentAmount;

            // Example: a payment balance of 120 and a record balance of 75 gives 75 when the
            // target balance is considered, and 120 when it is not. A zero amount creates no
            // apply.
            var amount = considerToRecordBalance ? Math.Min(paymentBalance, toInfo.Balance) : paymentBalance;
            if (amount != 0.0M)
            {
                this.CreateOrModifyApplyCore(paymentAR, toAr, amount, empNid);
            }
        }

        /// <summary>
        /// Shared setup for applies from a device payment. It finds the target entry, converts the
        /// payment to an AR record, and looks up the payment's entry, leaving it null if absent. It
        /// then removes any existing new apply from this payment to the target from all three
        /// places that hold it.
        /// </summary>
        private MobileARInfo PrepPaymentAndArInfoForApply(MobilePayment fromAr, MobileDatabase.Download.ArInfoRecord toAr, out MobileDatabase.Download.ArInfoRecord paymentAR, out MobileARInfo fromRecord)
        {
            var toKey = new MobileARKey(toAr);
            var toInfo = this.ArInfoMap[toKey];

            paymentAR = new MobileDatabase.Download.ArInfoRecord(fromAr);

            var fromKey = new MobileARKey(paymentAR);
            fromRecord = null;
            if (this.ArInfoMap.ContainsKey(fromKey))
            {
                fromRecord = this.ArInfoMap[fromKey];
            }

            // Searches only applies funded by payments in NewPayments, matched by payment number.
            var existingApply = this.GetNewMobilePaymentAppliesToThisAR(toInfo.ARRecord).FirstOrDefault(x => x.FromCusPaymentNid == fromAr.PaymentNumber);
            if (existingApply == null)
            {
                return toInfo;
            }

            toInfo.AppliesTo.Remove(existingApply);
            fromRecord.AppliesFrom.Remove(existingApply);
            this.NewApplies.Remove(existingApply);

            return toInfo;
        }

        /// <summary>
        /// Apply between two entries already in the map, for the smaller of their balances. A prior
        /// apply between the same pair, if it was not funded by a device payment, is removed first.
        /// </summary>
        public void CreateOrModifyApply(MobileDatabase.Download.ArInfoRecord fromAr, MobileDatabase.Download.ArInfoRecord toAr, int empNid)
        {
            var toKey = new MobileARKey(toAr);
            var toInfo = this.ArInfoMap[toKey];

            var fromKey = new MobileARKey(fromAr);
            var fromRecord = this.ArInfoMap[fromKey];

            // All three From ids must match, so at most one such apply per source and target pair
            // is replaced.
            var existingApply = this.GetNonNewMobilePaymentAppliesToThisAR(toInfo.ARRecord).FirstOrDefault(x =>
                x.FromOrderTicketNumber == fromAr.OrderNumber && x.FromCusChargeNid == fromAr.CusChargeNid && x.FromCusPaymentNid == fromAr.CusPaymentNid);
            if (existingApply != null)
            {
                toInfo.AppliesTo.Remove(existingApply);
                fromRecord.AppliesFrom.Remove(existingApply);
                this.NewApplies.Remove(existingApply);
            }

            decimal amount = Math.Min(fromRecord.Balance, toInfo.Balance);
            if (amount != 0.0M)
            {
                this.CreateOrModifyApplyCore(fromAr, toAr, amount, empNid);
            }
        }

        /// <summary>
        /// Creates missing entries as new and non-scheduled, then records a single apply object in
        /// NewApplies and in both entries' lists. Because it is the same object in all three lists,
        /// Remove by reference clears it everywhere.
        /// </summary>
        private void CreateOrModifyApplyCore(MobileDatabase.Download.ArInfoRecord FromAR, MobileDatabase.Download.ArInfoRecord ToAR, decimal amount, int empNid)
        {
            var fromKey = new MobileARKey(FromAR);
            var toKey = new MobileARKey(ToAR);
            if (!this.ArInfoMap.ContainsKey(fromKey))
            {
                this.ArInfoMap[fromKey] = new MobileARInfo(FromAR, false, false);
            }
            if (!this.ArInfoMap.ContainsKey(toKey))
            {
                this.ArInfoMap[toKey] = new MobileARInfo(ToAR, false, false);
            }

            var fromInfo = this.ArInfoMap[fromKey];
            var toInfo = this.ArInfoMap[toKey];

            // The ticket flags come from the entries' existing flags, so an entry created just
            // above is marked as a new ticket.
            var apply = new CusPaymentApply()
            {
                FromOrderTicketNumber = FromAR.OrderNumber,
                FromCusPaymentNid = FromAR.CusPaymentNid,
                FromCusChargeNid = FromAR.CusChargeNid,
                ToOrderTicketNumber = ToAR.OrderNumber,
                ToCusPaymentNid = ToAR.CusPaymentNid,
                ToCusChargeNid = ToAR.CusChargeNid,
                BatchEmpNid = empNid,
                BatchEntryDate = DateTime.Now,
                Amount = amount,
                FromCompanyNid = FromAR.CompanyNid,
                ToCompanyNid = ToAR.CompanyNid,
                FromIsNewTicket = !fromInfo.IsExistingARRecord,
                ToIsNewTicket = !toInfo.IsExistingARRecord
            };

            this.NewApplies.Add(apply);

            fromInfo.AppliesFrom.Add(apply);
            toInfo.AppliesTo.Add(apply);
        }

        /// <summary>
        /// Removes the apply by reference from all three lists; both of its ends must still be in
        /// the map.
        /// </summary>
        public void ClearApply(CusPaymentApply apply)
        {
            var fromKey = new MobileARKey(apply.FromOrderTicketNumber, apply.FromCusChargeNid, apply.FromCusPaymentNid);
            var toKey = new MobileARKey(apply.ToOrderTicketNumber, apply.ToCusChargeNid, apply.ToCusPaymentNid);
            this.NewApplies.Remove(apply);
            this.ArInfoMap[fromKey].AppliesFrom.Remove(apply);
            this.ArInfoMap[toKey].AppliesTo.Remove(apply);
        }

        /// <summary>
        /// Adds a downloaded record as existing and non-scheduled; if the record is already
        /// present, its entry, applies and flags are kept.
        /// </summary>
        public void AddAR(MobileDatabase.Download.ArInfoRecord record)
        {
            var key = new MobileARKey(record);
            if (this.ArInfoMap.ContainsKey(key))
            {
                return;
            }

            this.ArInfoMap[key] = new MobileARInfo(record, true, false);
        }

        public void RemoveAR(MobileDatabase.Download.ArInfoRecord record)
        {
            var key = new MobileARKey(record);
            this.ArInfoMap.Remove(key);
        }

        public bool ARExistsInMobileAR(MobileDatabase.Download.ArInfoRecord record)
        {
            var key = new MobileARKey(record);
            return this.ArInfoMap.ContainsKey(key);
        }

        /// <summary>
        /// An order counts as paid in full when its balance, less the early-pay discount still
        /// possible, is zero or below. For example, a balance of 10 with a possible discount of 10
        /// counts as paid. An order not in the map counts as unpaid.
        /// </summary>
        public bool IsPaidInFull(Order order)
        {
            var record = new MobileDatabase.Download.ArInfoRecord(order);
            var key = new MobileARKey(record);
            if (!this.ArInfoMap.ContainsKey(key))
            {
                return false;
            }

            return this.ArInfoMap[key].Balance - order.EarlyPayDiscountAmtPossible <= 0.0M;
        }

        /// <summary>
        /// Adds the order as a new scheduled delivery; unlike the order-list constructor, it is
        /// always flagged new.
        /// </summary>
        public void AddOrderAR(Order order)
        {
            var record = new MobileDatabase.Download.ArInfoRecord(order);
            var key = new MobileARKey(record);
            if (this.ArInfoMap.ContainsKey(key))
            {
                return;
            }

            this.ArInfoMap[key] = new MobileARInfo(record, false, true);
        }

        public void RemoveOrderAR(Order order)
        {
            var record = new MobileDatabase.Download.ArInfoRecord(order);
            var key = new MobileARKey(record);
            this.ArInfoMap.Remove(key);
        }

        /// <summary>
        /// Replaces only the record, so applies and flags stay and Balance is recomputed from the
        /// new amounts. Throws if the order was never added.
        /// </summary>
        public void UpdateOrderARAmount(Order order)
        {
            var record = new MobileDatabase.Download.ArInfoRecord(order);
            var key = new MobileARKey(record);
            this.ArInfoMap[key].ARRecord = record;
        }

        /// <summary>
        /// Each apply gets a fresh line item id from the upload before being added to it. Both
        /// lists are then cleared, so afterward these payments no longer count as new in queries.
        /// Map entries and their apply lists are left as they are.
        /// </summary>
        public void PostChangesToUpload(MobileUpload MobileUpload)
        {
            if (this.NewPayments.Count > 0)
            {
                foreach (var payment in NewPayments)
                {
                    MobileUpload.AddOrReplaceMobilePayment(payment);
                }
            }

            if (this.NewApplies.Count > 0)
            {
                foreach (var apply in this.NewApplies)
                {
                    apply.LineItemNid = MobileUpload.GetNextUniqueCusPaymentApplyLineItemNid();
                    MobileUpload.AddOrReplaceCusPaymentApply(apply);
                }
            }

            this.NewPayments.Clear();
            this.NewApplies.Clear();
        }

        public decimal GetAmountAppliedToOtherAR(MobileDatabase.Download.ArInfoRecord record)
        {
            var key = new MobileARKey(record);
            return this.ArInfoMap[key].AmountAppliedToOtherAR;
        }

        public decimal GetAmountAppliedToThisAR(MobileDatabase.Download.ArInfoRecord record)
        {
            var key = new MobileARKey(record);
            return this.ArInfoMap[key].AmountAppliedToThisAR;
        }

        public decimal GetBalance(MobileDatabase.Download.ArInfoRecord record)
        {
            var key = new MobileARKey(record);
            return this.ArInfoMap[key].Balance;
        }

        /// <summary>
        /// Applies into the record that are funded by a payment made here; returns an empty array
        /// without touching the map when there are none.
        /// </summary>
        public CusPaymentApply[] GetNewMobilePaymentAppliesToThisAR(MobileDatabase.Download.ArInfoRecord record)
        {
            if (!this.NewPayments.Any())
            {
                return new CusPaymentApply[0];
            }

            var newPaymentNids = this.NewPayments.Select(x => x.PaymentNumber).ToArray();
            return this.ArInfoMap[new MobileARKey(record)].AppliesTo.Where(x => x.FromCusPaymentNid != null && newPaymentNids.Contains(x.FromCusPaymentNid.Value)).ToArray();
        }

        /// <summary>
        /// Complement of GetNewMobilePaymentAppliesToThisAR: applies with no source payment id, or
        /// funded by a payment not made here.
        /// </summary>
        public CusPaymentApply[] GetNonNewMobilePaymentAppliesToThisAR(MobileDatabase.Download.ArInfoRecord record)
        {
            if (!this.NewPayments.Any())
            {
                return this.ArInfoMap[new MobileARKey(record)].AppliesTo.ToArray();
            }

            var newPaymentNids = this.NewPayments.Select(x => x.PaymentNumber).ToArray();
            return this.ArInfoMap[new MobileARKey(record)].AppliesTo.Where(x => x.FromCusPaymentNid == null || !newPaymentNids.Contains(x.FromCusPaymentNid.Value)).ToArray();
        }

        public CusPaymentApply[] GetAppliesToOtherAR(MobileDatabase.Download.ArInfoRecord record)
        {
            // Returns a copied array, so callers cannot change the entry's list through it.
            return this.ArInfoMap[new MobileARKey(record)].AppliesFrom.ToArray();
        }

        /// <summary>
        /// Returns one above the largest payment number recorded in the upload or held here, and
        /// never less than 101. Example: a recorded 105 and a new 103 give 106.
        /// </summary>
        public int GetNextPaymentNumber(MobileUpload MobileUpload)
        {
            int max = 100;
            foreach (var payment in MobileUpload.RecordedPayments)
            {
                if (payment.PaymentNumber > max)
                {
                    max = payment.PaymentNumber;
                }
            }

            foreach (var payment in this.NewPayments)
            {
                if (payment.PaymentNumber > max)
                {
                    max = payment.PaymentNumber;
                }
            }

            return max + 1;
        }

        public MobilePayment[] GetMobilePaymentsForThisAR(MobileDatabase.Download.ArInfoRecord record)
        {
            // Distinct payment numbers that fund new applies into this record.
            var applyPaymentNumbers = this.GetNewMobilePaymentAppliesToThisAR(record).Select(x => x.FromCusPaymentNid).Distinct();
            return this.NewPayments.Where(x => applyPaymentNumbers.Contains(x.PaymentNumber)).ToArray();
        }

        public bool OneStopCoveringPaymentPaysThisAR(MobileDatabase.Download.ArInfoRecord record)
        {
            if (this.OneStopCoveringPayment == null)
            {
                return false;
            }

            var applyPaymentNumbers = this.GetNewMobilePaymentAppliesToThisAR(record).Select(x => x.FromCusPaymentNid).Distinct();
            // True when the covering payment funds at least one new apply to this record.
            return applyPaymentNumbers.Contains(this.OneStopCoveringPayment.PaymentNumber);
        }

        public bool IsExistingARRecord(MobileDatabase.Download.ArInfoRecord record)
        {
            var key = new MobileARKey(record);
            return this.ArInfoMap[key].IsExistingARRecord;
        }

        public bool IsScheduledDeliveryOrder(MobileDatabase.Download.ArInfoRecord record)
        {
            var key = new MobileARKey(record);
            return this.ArInfoMap[key].IsScheduledDeliveryOrder;
        }

        public bool IsNewMobilePayment(MobileDatabase.Download.ArInfoRecord record)
        {
            // Records without a payment id never count as new payments.
            if (!record.CusPaymentNid.HasValue)
            {
                return false;
            }

            return NewPayments.Any(x => x.PaymentNumber == record.CusPaymentNid);
        }

        public string GetPaymentStatusString(decimal amount, int cusPaymentNid)
        {
            string status = "";
            // First() throws when no payment made here has that number.
            var ptype = this.NewPayments.Where(x => x.PaymentNumber == cusPaymentNid).First().PaymentType;

            switch (ptype)
            {
                case ePaymentType.Cash: status = " cash"; break;
                case ePaymentType.Check: status = " check"; break;
                case ePaymentType.Voucher: status = " voucher"; break;
                case ePaymentType.Coupon: status = " coupon"; break;
                case ePaymentType.EFT: status = " EFT"; break;
                default: status = " unknown"; break;
            }
            // Uses the current culture's currency format, followed by the payment type word.
            return amount.ToString("C") + status;
        }

        /// <summary>
        /// Applies a covering payment to the current stop's qualifying orders first, then to
        /// existing payable AR. Each apply goes through the overload that caps the amount by both
        /// balances, and targets with no remaining balance are skipped.
        /// </summary>
        public void CreateAppliesForCoveringPayment(MobileCache mobileCache, MobilePayment payment, IEnumerable<Order> currentStopOrders)
        {
            foreach (var order in currentStopOrders)
            {
                var terms = mobileCache.GetPaymentTermsInfo(order.PaymentTermsNid);
                // Skips orders with a negative total, and charge or EFT orders that are not
                // included in the total due.
                if (order.TotalChargedOrCredited < 0.0M ||
                    (terms.IsCharge || terms.IsEFT) && order.IncludeChargeOrderInTotalDue == false)
                {
                    // This is a credit order. Applies will be created when the user adds this Order as an AR on their own.
                    continue;
                }

                var record = new MobileDatabase.Download.ArInfoRecord(order);
                // GetBalance indexes the map, so each qualifying order must already have been
                // added.
                if (this.GetBalance(record) <= 0.0M)
                    continue;

                this.CreateOrModifyApply(payment, record, mobileCache.MobileDownload.HandheldRecord.ActualEmpNid);
            }

            // ToList takes a snapshot because CreateOrModifyApplyCore may add map entries, and
            // adding while enumerating the dictionary would throw.
            foreach (var record in this.ExistingPayableArInfoRecords.ToList())
            {
                if (this.GetBalance(record) <= 0.0M)
                    continue;

                this.CreateOrModifyApply(payment, record, mobileCache.MobileDownload.HandheldRecord.ActualEmpNid);
            }
        }
    }
}
