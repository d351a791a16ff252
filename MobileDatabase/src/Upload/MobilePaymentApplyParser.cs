/*
 * Converts a CusPaymentApply to and from a token blob, where each field is stored under a
 * one-letter token from eToken. ToBlob writes the fields through TokenBlob's typed Add methods.
 * FromBlob walks TokenBlob.Tokens and reads each value back with the matching typed getter, so
 * each Add call must stay paired with its reader: AddInt with IntValue, AddDecimal2 with
 * Decimal2Value, AddBool with BoolValue, AddRecNid with GetRecNid, AddDateTime with DateTimeValue.
 * Fields are matched by token, so their order in the blob does not matter.
 */
using sollevik;
using sollevik.PricingLogic;

namespace MobileDatabase.Upload
{
    public static class MobilePaymentApplyParser
    {
        /// <summary>
        /// Each value is the character code of its token letter, so changing a member's value
        /// changes the text format and blobs written with the old value no longer read back.
        /// </summary>
        private enum eToken
        {
            LineItemNid = 97, //a
            FromOrderTicketNumber = 98, //b
            FromCusPaymentNid = 99, //c
            FromCusChargeNid = 100, //d
            ToOrderTicketNumber = 101, //e
            ToCusChargeNid = 102, // f
            ToCusPaymentNid = 103, // g
            IsPOAApply = 104, // h
            BatchEmpNid = 105, // i
            BatchEntryDate = 106, // j
            Amount = 107, // k
            FromCompanyNid = 108, // l
            ToCompanyNid = 109, // m
            FromIsNewTicket = 110, // n
            ToIsNewTicket = 111, // o
            IsFinalized = 112 // p
        }

        public static CusPaymentApply FromBlob(string blob)
        { 
            CusPaymentApply cusPaymentApply = new CusPaymentApply();
            // A token absent from the blob leaves its property as CusPaymentApply constructs it,
            // and a repeated token overwrites the earlier value.
            foreach (var field in TokenBlob.Tokens(blob))
            {
                // A token outside the enum casts without error and matches no case, so it is
                // ignored.
                var eToken = (eToken)field.Token;

                switch (eToken)
                {
                    case eToken.LineItemNid:
                        cusPaymentApply.LineItemNid = field.IntValue;
                        break;
                    case eToken.Amount:
                        cusPaymentApply.Amount = field.Decimal2Value;
                        break;
                    case eToken.FromCompanyNid:
                        cusPaymentApply.FromCompanyNid = field.IntValue;
                        break;
                    case eToken.FromOrderTicketNumber:
                        cusPaymentApply.FromOrderTicketNumber = field.IntValue;
                        break;
                    case eToken.FromCusPaymentNid:
                        cusPaymentApply.FromCusPaymentNid = field.IntValue;
                        break;

                    case eToken.FromCusChargeNid:
                        cusPaymentApply.FromCusChargeNid = field.IntValue;
                        break;

                    case eToken.FromIsNewTicket:
                        cusPaymentApply.FromIsNewTicket = field.BoolValue;
                        break;

                    case eToken.ToCompanyNid:
                        cusPaymentApply.ToCompanyNid = field.IntValue;
                        break;

                    case eToken.ToOrderTicketNumber:
                        cusPaymentApply.ToOrderTicketNumber = field.IntValue;
                        break;

                    case eToken.ToCusChargeNid:
                        cusPaymentApply.ToCusChargeNid = field.IntValue;
                        break;

                    case eToken.ToCusPaymentNid:
                        cusPaymentApply.ToCusPaymentNid = field.IntValue;
                        break;

                    case eToken.ToIsNewTicket:
                        cusPaymentApply.ToIsNewTicket = field.BoolValue;
                        break;

                    case eToken.BatchEmpNid:
                        cusPaymentApply.BatchEmpNid = field.GetRecNid();
                        break;
                    case eToken.BatchEntryDate:
                        cusPaymentApply.BatchEntryDate = field.DateTimeValue;
                        break;
                    case eToken.IsFinalized:
                        cusPaymentApply.IsFinalized = field.BoolValue;
                        break;
                    case eToken.IsPOAApply:
                        cusPaymentApply.IsPOAApply = field.BoolValue;
                        break;
                }
            }

            return cusPaymentApply;
        }

        /// <summary>
        /// Null ids are not written, so FromBlob leaves them at their constructed value. The line
        /// item, amount, both new-ticket flags, batch employee, batch date, finalized flag and POA
        /// flag are always written.
        /// </summary>
        public static string ToBlob(CusPaymentApply mobilePaymentApply)
        {
            TokenBlob tokenBlob = new TokenBlob();

            tokenBlob.AddInt((char)eToken.LineItemNid, (int)mobilePaymentApply.LineItemNid);
            tokenBlob.AddDecimal2((char)eToken.Amount, mobilePaymentApply.Amount);
            if (mobilePaymentApply.FromCompanyNid != null) tokenBlob.AddInt((char)eToken.FromCompanyNid, (int)mobilePaymentApply.FromCompanyNid);
            if (mobilePaymentApply.FromOrderTicketNumber != null) tokenBlob.AddInt((char)eToken.FromOrderTicketNumber, (int)mobilePaymentApply.FromOrderTicketNumber);
            if(mobilePaymentApply.FromCusPaymentNid != null) tokenBlob.AddInt((char)eToken.FromCusPaymentNid, (int)mobilePaymentApply.FromCusPaymentNid);
            if (mobilePaymentApply.FromCusChargeNid != null) tokenBlob.AddInt((char)eToken.FromCusChargeNid, (int)mobilePaymentApply.FromCusChargeNid);
            // The flag is written even when false, so reading it back always sets it from the
            // blob.
            tokenBlob.AddBool((char)eToken.FromIsNewTicket, mobilePaymentApply.FromIsNewTicket);

            if (mobilePaymentApply.ToCompanyNid != null) tokenBlob.AddInt((char)eToken.ToCompanyNid, (int)mobilePaymentApply.ToCompanyNid);
            if (mobilePaymentApply.ToOrderTicketNumber != null) tokenBlob.AddInt((char)eToken.ToOrderTicketNumber, (int)mobilePaymentApply.ToOrderTicketNumber);
            if (mobilePaymentApply.ToCusChargeNid != null) tokenBlob.AddInt((char)eToken.ToCusChargeNid, (int)mobilePaymentApply.ToCusChargeNid);
            if (mobilePaymentApply.ToCusPaymentNid != null) tokenBlob.AddInt((char)eToken.ToCusPaymentNid, (int)mobilePaymentApply.ToCusPaymentNid);
            tokenBlob.AddBool((char)eToken.ToIsNewTicket, mobilePaymentApply.ToIsNewTicket);

            // The batch employee goes through the RecNid pair, not the plain int pair used for the
            // other ids.
            tokenBlob.AddRecNid((char)eToken.BatchEmpNid, mobilePaymentApply.BatchEmpNid);
            tokenBlob.AddDateTime((char)eToken.BatchEntryDate, mobilePaymentApply.BatchEntryDate);
            tokenBlob.AddBool((char)eToken.IsFinalized, mobilePaymentApply.IsFinalized);
            tokenBlob.AddBool((char)eToken.IsPOAApply, mobilePaymentApply.IsPOAApply);

            // This text is what FromBlob takes back.
            return tokenBlob.ToString();
        }
    }
}
