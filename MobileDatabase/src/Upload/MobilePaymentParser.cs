/*
 * Converts a MobilePayment to and from a token blob, where each field is tagged by a single letter
 * taken from the eToken enum. ToBlob writes the fields through TokenBlob, and FromBlob walks
 * TokenBlob.Tokens and matches each letter back to its property, so both sides must use the same
 * letter for a field. Some fields are written only when they hold a value, and FromBlob then
 * leaves those properties at their default or preset value.
 */
using System;
using System.Linq;

namespace MobileDatabase.Upload
{
	public static class MobilePaymentParser
	{
		/// <summary>
		/// The letters are what the blob stores, so changing an existing one makes blobs already
		/// written decode into the wrong field or be skipped.
		/// </summary>
		enum eToken //pick the next letter of alphabet that has not been used so far
		{
			PaymentNumber = 'a',
			CusNid = 'b',
			PaymentAmount = 'c',
			PaymentOrderNumber= 'd',
			PaymentType = 'e',
			SlsEmpNid = 'f',
			EntryTime = 'g',
			PaymentNote = 'h',
			PaymentCheckNumber = 'i',
			IsEarlyPay = 'j',
			VoucherNumber='k',
			ReceiptNumber ='l',
			CouponNumber = 'm',
			DRSReview = 'n',
			CompanyNid = 'o',
			PaymentOrderNumbers = 'p',
			IsFinalized = 'q',
		};

		public static MobilePayment FromBlob(string blob)
		{
			// CompanyNid starts at 1, so a blob without an 'o' token still yields company 1.
			var newMobilePayment = new MobilePayment { CompanyNid = 1 };

			foreach (var field in TokenBlob.Tokens(blob))
			{
				// Letters with no matching case fall through the switch and are ignored; a
				// repeated letter overwrites the earlier value.
				switch ((eToken)field.Token)
				{
					case eToken.PaymentType: //'e'
						newMobilePayment.PaymentType = (ePaymentType)field.IntValue;
						break;
					case eToken.PaymentNumber: //'a'
						newMobilePayment.PaymentNumber = field.IntValue;
						break;
					case eToken.PaymentOrderNumber: //'d'
						newMobilePayment.PaymentOrderNumber = field.IntValue;
						break;
					case eToken.CusNid: //'b'
						newMobilePayment.CusNid = field.GetRecNid();
						break;
					case eToken.SlsEmpNid: //'f'
						newMobilePayment.SlsEmpNid = field.GetRecNid();
						break;
					case eToken.PaymentCheckNumber: //'i'
						newMobilePayment.CheckNumber = field.StringValue;
						break;
					case eToken.EntryTime: //'g'
						newMobilePayment.EntryTime = field.DateTimeValue;
						break;
					case eToken.PaymentAmount: //'c'
						newMobilePayment.PaymentAmount = field.Decimal4Value;
						break;
					case eToken.PaymentNote: //'h'
						newMobilePayment.PaymentNote = field.StringValue;
						break;
					case eToken.IsEarlyPay: //'j'
						newMobilePayment.IsEarlyPay = field.BoolValue;
						break;
					case eToken.VoucherNumber: //'k'
						newMobilePayment.VoucherNumber = field.StringValue;
						break;
					case eToken.ReceiptNumber: //'l'
						newMobilePayment.ReceiptNumber = field.StringValue;
						break;
					case eToken.CouponNumber: //'m'
						newMobilePayment.CouponNumber = field.StringValue;
						break;
					case eToken.DRSReview: //'n'
						newMobilePayment.DRSReview = field.BoolValue;
						break;
					case eToken.CompanyNid: //'o'
						newMobilePayment.CompanyNid = field.IntValue;
						break;
					case eToken.PaymentOrderNumbers:  //'p'
						if (!string.IsNullOrEmpty(field.StringValue))
							newMobilePayment.PaymentOrderNumbers = field.StringValue.Split(',').Select(x => int.Parse(x)).ToList();
						break;
					case eToken.IsFinalized: //'q'
						newMobilePayment.IsFinalized = field.BoolValue;
						break;
				}
			}

			return newMobilePayment;
		}

		public static string ToBlob(MobilePayment mobilePayment)
		{
			var blob = new TokenBlob();
			blob.AddInt((char)eToken.PaymentNumber, mobilePayment.PaymentNumber);
			blob.AddInt((char)eToken.PaymentOrderNumber, mobilePayment.PaymentOrderNumber);
			blob.AddRecNid((char)eToken.CusNid, mobilePayment.CusNid);
			blob.AddRecNid((char)eToken.SlsEmpNid, mobilePayment.SlsEmpNid);
			// An unset entry time is left out of the blob, and FromBlob then leaves EntryTime at
			// its default.
			if (mobilePayment.EntryTime != DateTime.MinValue)
				blob.AddDateTime((char)eToken.EntryTime, mobilePayment.EntryTime);
			blob.AddString((char)eToken.PaymentCheckNumber, mobilePayment.CheckNumber);
			blob.AddDecimal4((char)eToken.PaymentAmount, mobilePayment.PaymentAmount);
			blob.AddInt((char)eToken.PaymentType, (int) mobilePayment.PaymentType);
			blob.AddString((char)eToken.PaymentNote, mobilePayment.PaymentNote);
			blob.AddBool((char)eToken.IsEarlyPay, mobilePayment.IsEarlyPay);
			blob.AddString((char)eToken.VoucherNumber, mobilePayment.VoucherNumber);
			blob.AddString((char)eToken.ReceiptNumber, mobilePayment.ReceiptNumber);
			blob.AddString((char)eToken.CouponNumber, mobilePayment.CouponNumber);
			blob.AddBool((char)eToken.DRSReview, mobilePayment.DRSReview);
			blob.AddInt((char)eToken.CompanyNid, mobilePayment.CompanyNid);

			// Null and empty lists both produce no 'p' token, so after a round trip either one
			// comes back as whatever MobilePayment holds by default.
			if (mobilePayment.PaymentOrderNumbers != null && mobilePayment.PaymentOrderNumbers.Any())
				blob.AddString((char)eToken.PaymentOrderNumbers, string.Join(",", mobilePayment.PaymentOrderNumbers.Select(x => x.ToString()).ToArray()));

			// Only true is written; a missing 'q' token leaves IsFinalized at its default when
			// read back.
			if (mobilePayment.IsFinalized)
				blob.AddBool((char)eToken.IsFinalized, mobilePayment.IsFinalized);

			return blob.ToString();
		}
	}
}
