/*
 * Records one application of an amount from a source (a payment, a charge or an order ticket) to a
 * target of the same kinds, with each side tied to a company. Static GetCusPaymentApply overloads
 * build a record from a CusPayment or CusCharge on one side and an ApplyTo target or ApplyFrom
 * source on the other. The batch employee, entry date and payment batch always come from the
 * CusPayment or CusCharge argument. GetReversingCusPaymentApply turns an existing record into its
 * mirror image, and ToString renders the identifying fields as name=value text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace sollevik.PricingLogic
{
    public class CusPaymentApply : IDrCrCusPaymentApply
    {
        /// <summary>
        /// Every factory here leaves this null, and ToString omits it while it stays null.
        /// </summary>
        public int? LineItemNid { get; set; }

        public int? FromCompanyNid { get; set; }
        public int? FromOrderTicketNumber { get; set; }
        public int? FromCusPaymentNid { get; set; }
        public int? FromCusChargeNid { get; set; }
        /// <summary>
        /// No factory here sets either IsNewTicket flag, so both stay false; only the reversing
        /// apply copies them, swapped.
        /// </summary>
        public bool FromIsNewTicket { get; set; }

        public int? ToCompanyNid { get; set; }
        public int? ToOrderTicketNumber { get; set; }
        public int? ToCusChargeNid { get; set; }
        public int? ToCusPaymentNid { get; set; }
        public bool ToIsNewTicket { get; set; }

        /// <summary>
        /// Set only by the two ApplyTo factories; ApplyFrom has no such flag, so records built from
        /// it keep false.
        /// </summary>
        public bool IsPOAApply { get; set; }

        public int BatchEmpNid { get; set; }
        public DateTime BatchEntryDate { get; set; }

        public decimal Amount { get; set; }

        public int? LedgerBatchNid { get; set; }

        /// <summary>
        /// Only GetReversingCusPaymentApply sets this, always to true, because it also fills the
        /// Dr_/Cr_ amounts.
        /// </summary>
        public bool HasDrCr { get; set; }
        /// <summary>
        /// A constant true; no setter, so no instance can opt out.
        /// </summary>
        public bool SendToDrCrTable { get { return true; } }
        /// <summary>
        /// Each Dr_ amount has a Cr_ partner of the same name; the reversing apply swaps every
        /// pair.
        /// </summary>
        public int Dr_TransferInAmount { get; set; }
        public int Cr_TransferInAmount { get; set; }
        public int Dr_TransferOutAmount { get; set; }
        public int Cr_TransferOutAmount { get; set; }
        public int Dr_CreditTransferInAmount { get; set; }
        public int Cr_CreditTransferInAmount { get; set; }
        public int Dr_CreditTransferOutAmount { get; set; }
        public int Cr_CreditTransferOutAmount { get; set; }

        public int? ReversedByCusPaymentApplyLineItemNid { get; set; }
        public bool IsReversingApply { get; set; }
        public int? PaymentBatchNid { get; set; }
        public bool IsFinalized { get; set; }

        /// <summary>
        /// Skips only null values. An int? with no value boxes to null, so absent ids drop out,
        /// while bools, ints, the date and the decimal amount always appear. Example:
        /// FromCompanyNid 12 adds "FromCompanyNid=12"; a null FromCusChargeNid adds nothing.
        /// </summary>
        static void AddPart(List<string> parts, string name, object value)
        {
            if (value != null)
                parts.Add(name + "=" + value.ToString());
        }

        /// <summary>
        /// Covers the fields from LineItemNid through Amount only; the Dr_/Cr_ amounts, ledger
        /// batch, payment batch and reversal fields are not part of the text.
        /// </summary>
        public override string ToString()
        {
            var parts = new List<string>();
            AddPart(parts, "LineItemNid", LineItemNid);
            AddPart(parts, "FromCompanyNid", FromCompanyNid);
            AddPart(parts, "FromOrderTicketNumber", FromOrderTicketNumber);
            AddPart(parts, "FromCusPaymentNid", FromCusPaymentNid);
            AddPart(parts, "FromCusChargeNid", FromCusChargeNid);
            AddPart(parts, "FromIsNewTicket", FromIsNewTicket);
            AddPart(parts, "ToCompanyNid", ToCompanyNid);
            AddPart(parts, "ToOrderTicketNumber", ToOrderTicketNumber);
            AddPart(parts, "ToCusChargeNid", ToCusChargeNid);
            AddPart(parts, "ToCusPaymentNid", ToCusPaymentNid);
            AddPart(parts, "ToIsNewTicket", ToIsNewTicket);
            AddPart(parts, "IsPOAApply", IsPOAApply);
            AddPart(parts, "BatchEmpNid", BatchEmpNid);
            AddPart(parts, "BatchEntryDate", BatchEntryDate);
            AddPart(parts, "Amount", Amount);

            // Parts keep the fixed order of the AddPart calls above, separated by single spaces.
            // Example: "FromCompanyNid=12 FromIsNewTicket=False ToCompanyNid=7 ... Amount=25.00".
            var answer = String.Join(" ", parts.ToArray());
            return answer;
        }

        /// <summary>
        /// The payment is the source: only FromCusPaymentNid and FromCompanyNid come from it, and
        /// the source ticket and charge stay null. Every target id, the amount and both flags come
        /// from SaleOrCharge, and the batch data comes from the payment.
        /// </summary>
        static public CusPaymentApply GetCusPaymentApply(CusPayment CusPayment, ApplyTo SaleOrCharge)
        {
            CusPaymentApply cusPaymentApply = new CusPaymentApply
                                                  {
                                                      FromCusPaymentNid = CusPayment.CusPaymentNid,
                                                      FromOrderTicketNumber = null,
                                                      FromCusChargeNid = null,
                                                      FromCompanyNid = CusPayment.CompanyNid,

                                                      ToCusChargeNid = SaleOrCharge.ToCusChargeNid,
                                                      ToOrderTicketNumber = SaleOrCharge.ToOrderTicketNumber,
                                                      ToCusPaymentNid = SaleOrCharge.ToCusPaymentNid,
                                                      ToCompanyNid = SaleOrCharge.ToCompanyNid,

                                                      Amount = SaleOrCharge.Amount,

                                                      BatchEmpNid = CusPayment.BatchEmpNid,
                                                      BatchEntryDate = CusPayment.BatchEntryDate,
                                                      PaymentBatchNid = CusPayment.PaymentBatchNid,

                                                      IsReversingApply = SaleOrCharge.IsReversingApply,
                                                      IsPOAApply = SaleOrCharge.IsPOAApply,

                                                      LedgerBatchNid = null,
                                                      LineItemNid = null
                                                  };

            return cusPaymentApply;
        }


        /// <summary>
        /// Describes the target of an apply. ToCompanyNid can be set only through a constructor;
        /// the caller fills whichever of the ticket, charge or payment ids applies, and each
        /// factory copies all three as given, nulls included.
        /// </summary>
        public class ApplyTo
        {
            /// <summary>
            /// Same as the two-argument form with IsReversingApply false.
            /// </summary>
            public ApplyTo(int ToCompanyNid)
            {
                this.ToCompanyNid = ToCompanyNid;
                IsReversingApply = false;
            }

            public ApplyTo(int ToCompanyNid, bool IsReversingApply)
            {
                this.ToCompanyNid = ToCompanyNid;
                this.IsReversingApply = IsReversingApply;
            }

            public int ToCompanyNid { get; private set; }
            public int? ToOrderTicketNumber { get; set; }
            public int? ToCusChargeNid { get; set; }
            public int? ToCusPaymentNid { get; set; }
            public decimal Amount { get; set; }
            public bool IsReversingApply { get; set; }
            public bool IsPOAApply { get; set; }
        }

        /// <summary>
        /// Builds the mirror image of this record. Every From field takes the matching To value and
        /// the reverse, IsNewTicket flags included, while Amount keeps the same value, so direction
        /// is carried only by the swapped ends. Each Dr_ amount takes the original's Cr_ amount and
        /// each Cr_ the original's Dr_. Example: original Dr_TransferInAmount 0 and
        /// Cr_TransferInAmount 500 give Dr_TransferInAmount 500 and Cr_TransferInAmount 0 here. The
        /// batch employee and date come from the arguments. The payment batch, ledger batch and
        /// finalized flag carry over, while LineItemNid stays null.
        /// </summary>
        public CusPaymentApply GetReversingCusPaymentApply(int reversedByEmpNid, DateTime batchDate)
        {
            return new CusPaymentApply
                       {
                           PaymentBatchNid = this.PaymentBatchNid,

                           ToCompanyNid = FromCompanyNid,
                           ToCusChargeNid = FromCusChargeNid,
                           ToCusPaymentNid = FromCusPaymentNid,
                           ToOrderTicketNumber = FromOrderTicketNumber,
                           ToIsNewTicket = FromIsNewTicket,

                           FromCompanyNid = ToCompanyNid,
                           FromCusChargeNid = ToCusChargeNid,
                           FromCusPaymentNid = ToCusPaymentNid,
                           FromOrderTicketNumber = ToOrderTicketNumber,
                           FromIsNewTicket = ToIsNewTicket,

                           Amount = this.Amount,

                           BatchEmpNid = reversedByEmpNid,
                           BatchEntryDate = batchDate,

                           IsReversingApply = true,

                           Dr_CreditTransferInAmount = this.Cr_CreditTransferInAmount,
                           Dr_CreditTransferOutAmount = this.Cr_CreditTransferOutAmount,
                           Dr_TransferInAmount = this.Cr_TransferInAmount,
                           Dr_TransferOutAmount = this.Cr_TransferOutAmount,

                           Cr_CreditTransferInAmount = this.Dr_CreditTransferInAmount,
                           Cr_CreditTransferOutAmount = this.Dr_CreditTransferOutAmount,
                           Cr_TransferInAmount = this.Dr_TransferInAmount,
                           Cr_TransferOutAmount = this.Dr_TransferOutAmount,

                           HasDrCr = true,

                           LedgerBatchNid = this.LedgerBatchNid,
                           IsFinalized = this.IsFinalized
                       };
        }

        /// <summary>
        /// Same as the CusPayment/ApplyTo overload, but the charge is the source: FromCusChargeNid
        /// and FromCompanyNid come from it, while the source payment and ticket stay null.
        /// </summary>
        static public CusPaymentApply GetCusPaymentApply(CusCharge CusCharge, ApplyTo SaleOrCharge)
        {
            CusPaymentApply cusPaymentApply = new CusPaymentApply
            {
                FromCusPaymentNid = null,
                FromOrderTicketNumber = null,
                FromCusChargeNid = CusCharge.CusChargeNid,
                FromCompanyNid = CusCharge.CompanyNid,

                ToCusChargeNid = SaleOrCharge.ToCusChargeNid,
                ToOrderTicketNumber = SaleOrCharge.ToOrderTicketNumber,
                ToCusPaymentNid = SaleOrCharge.ToCusPaymentNid,
                ToCompanyNid = SaleOrCharge.ToCompanyNid,

                Amount = SaleOrCharge.Amount,

                BatchEmpNid = CusCharge.BatchEmpNid,
                BatchEntryDate = CusCharge.BatchEntryDate,
                PaymentBatchNid = CusCharge.PaymentBatchNid,

                IsReversingApply = SaleOrCharge.IsReversingApply,
                IsPOAApply = SaleOrCharge.IsPOAApply,

                LedgerBatchNid = null,
                LineItemNid = null
            };

            return cusPaymentApply;
        }

        /// <summary>
        /// The charge is the target here: ToCusChargeNid and ToCompanyNid come from it, and the
        /// target ticket and payment are null. The source ids, amount and reversal flag come from
        /// PaymentOrCredit, but the batch data still comes from the charge.
        /// </summary>
        static public CusPaymentApply GetCusPaymentApply(CusCharge CusCharge, ApplyFrom PaymentOrCredit)
        {
            CusPaymentApply cusPaymentApply = new CusPaymentApply
            {
                FromOrderTicketNumber = PaymentOrCredit.FromOrderTicketNumber,
                FromCusPaymentNid = PaymentOrCredit.FromCusPaymentNid,
                FromCusChargeNid = PaymentOrCredit.FromCusChargeNid,
                FromCompanyNid = PaymentOrCredit.FromCompanyNid,

                ToOrderTicketNumber = null,
                ToCusPaymentNid = null,
                ToCusChargeNid = CusCharge.CusChargeNid,
                ToCompanyNid = CusCharge.CompanyNid,

                Amount = PaymentOrCredit.Amount,

                BatchEmpNid = CusCharge.BatchEmpNid,
                BatchEntryDate = CusCharge.BatchEntryDate,
                PaymentBatchNid = CusCharge.PaymentBatchNid,

                IsReversingApply = PaymentOrCredit.IsReversingApply,

                LedgerBatchNid = null,
                LineItemNid = null
            };

            return cusPaymentApply;
        }

        /// <summary>
        /// Like the overload above with a payment as target: only ToCusPaymentNid and ToCompanyNid
        /// are set on the target side, and the batch data comes from the payment.
        /// </summary>
        static public CusPaymentApply GetCusPaymentApply(CusPayment CusPayment, ApplyFrom PaymentOrCredit)
        {
            CusPaymentApply cusPaymentApply = new CusPaymentApply
            {
                FromOrderTicketNumber = PaymentOrCredit.FromOrderTicketNumber,
                FromCusPaymentNid = PaymentOrCredit.FromCusPaymentNid,
                FromCusChargeNid = PaymentOrCredit.FromCusChargeNid,
                FromCompanyNid = PaymentOrCredit.FromCompanyNid,

                ToOrderTicketNumber = null,
                ToCusPaymentNid = CusPayment.CusPaymentNid,
                ToCusChargeNid = null,
                ToCompanyNid = CusPayment.CompanyNid,

                Amount = PaymentOrCredit.Amount,

                BatchEmpNid = CusPayment.BatchEmpNid,
                BatchEntryDate = CusPayment.BatchEntryDate,
                PaymentBatchNid = CusPayment.PaymentBatchNid,

                IsReversingApply = PaymentOrCredit.IsReversingApply,

                LedgerBatchNid = null,
                LineItemNid = null
            };

            return cusPaymentApply;
        }

        /// <summary>
        /// Describes the source of an apply. FromCompanyNid can be set only through a constructor;
        /// unlike ApplyTo it carries no POA flag.
        /// </summary>
        public class ApplyFrom
        {
            public ApplyFrom(int FromCompanyNid)
            {
                this.FromCompanyNid = FromCompanyNid;
                IsReversingApply = false;
            }

            public ApplyFrom(int FromCompanyNid, bool IsReversingApply)
            {
                this.FromCompanyNid = FromCompanyNid;
                this.IsReversingApply = IsReversingApply;
            }

            public int FromCompanyNid { get; private set; }
            public int? FromCusPaymentNid { get; set; }
            public int? FromOrderTicketNumber { get; set; }
            public int? FromCusChargeNid { get; set; }

            public decimal Amount { get; set; }

            public bool IsReversingApply { get; set; }
        }

    }
}
