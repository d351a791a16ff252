/*
 * Builds a read-only customer contact from a FieldScanner stream. The internal constructor lets
 * the base record read its own fields first, then reads this record's values in a fixed order and
 * unpacks a flag string into six booleans. Text values are kept as raw UTF-8 bytes and are decoded
 * into strings only when a property is read. The public parameterless constructor leaves every
 * field at its default.
 */
using sollevik;
using sollevik.VendLib;

namespace MobileDatabase.Download
{
	public class ContactRecord : PlusOptionRecord
	{
		int cusNid;
		short sequence;
		byte[] contactTitle;
		byte[] contactNote; 
		byte[] phoneNumber;
		byte phoneType;
		byte[] phoneNumber2;
		byte phoneType2;
		byte[] email;
		byte emailType;
		bool ordersFlag;
		bool paymentsFlag;
		bool decisionMakerFlag;
		bool serviceFlag;
		bool autoFaxFlag;
		bool autoEmailFlag;
		bool visible;
		int empNid;

		public ContactRecord() { }

		public int CusNid
		{
			get
			{
				return cusNid;
			}
		}

		public string ContactName
		{
			get
			{
				return RecName;
			}
		}

		public short Sequence
		{
			get
			{
				return sequence;
			}
		}

		public string ContactTitle
		{
			get
			{
				return FieldScanner.GetStringFromNullableUtf8Bytes(contactTitle);
			}
		}

		public string ContactNote
		{
			get
			{
				return FieldScanner.GetStringFromNullableUtf8Bytes(contactNote);
			}
		}

		public string PhoneNumber
		{
			get
			{
				return FieldScanner.GetStringFromNullableUtf8Bytes(phoneNumber);
			}
		}

		public int PhoneType
		{
			get
			{
				return phoneType;
			}
		}

		public string PhoneNumber2
		{
			get
			{
				return FieldScanner.GetStringFromNullableUtf8Bytes(phoneNumber2);
			}
		}

		public int PhoneType2
		{
			get
			{
				return phoneType2;
			}
		}

		public string Email
		{
			get
			{				
				return FieldScanner.GetStringFromNullableUtf8Bytes(email);
			}
		}

		public int EmailType
		{
			get
			{
				return emailType;
			}
		}

		public bool OrdersFlag
		{
			get
			{
				return ordersFlag;
			}
		}

		public bool PaymentsFlag
		{
			get
			{
				return paymentsFlag;
			}
		}

		public bool DecisionMakerFlag
		{
			get
			{
				return decisionMakerFlag;
			}
		}

		public bool ServiceFlag
		{
			get
			{
				return serviceFlag;
			}
		}

		public bool AutoFaxFlag
		{
			get
			{
				return autoFaxFlag;
			}
		}

		public bool AutoEmailFlag
		{
			get
			{
				return autoEmailFlag;
			}
		}

		/// <summary>
		/// Whether the contact is shown on the handheld (MobileCache.GetMobileContacts).
		/// </summary>
		public bool Visible
		{
			get
			{
				return visible;
			}
		}

		/// <summary>
		/// The employee this contact is, or 0 when it is not one of the distributor's employees.
		/// </summary>
		public int EmpNid
		{
			get
			{
				return empNid;
			}
		}

		/// <summary>
		/// Each Fetch call consumes the next field, so this order must match the order of the
		/// downloaded data; reordering or adding a read shifts every later value.
		/// </summary>
		internal ContactRecord(FieldScanner rr)
			: base(rr)
		{
			cusNid = rr.FetchInt();
			ParseFlags(rr.FetchField());
			contactTitle = rr.FetchNullableUtf8String();
			contactNote = rr.FetchNullableUtf8String();
			phoneNumber = rr.FetchNullableUtf8String();
			// The type codes are read as ints and narrowed to a byte here, then widened back to
			// int by the PhoneType, PhoneType2 and EmailType properties.
			phoneType = (byte)rr.FetchInt();
			phoneNumber2 = rr.FetchNullableUtf8String();
			phoneType2 = (byte)rr.FetchInt();
			email = rr.FetchNullableUtf8String();
			emailType = (byte)rr.FetchInt();
			sequence =(short) rr.FetchInt();
			visible = rr.FetchBool();
			empNid = rr.FetchInt();
		}

		void ParseFlags(string flags)
		{
			// Padding guarantees at least six characters, so a short or empty flag string reads as
			// all false instead of throwing; for example "101" sets OrdersFlag and
			// DecisionMakerFlag and clears the other four.
			flags = flags.PadRight(20);
			int i = 0;
			// Only the character '1' means true; any other character, including the padding space,
			// gives false.
			ordersFlag = flags[i++] == '1';
			paymentsFlag = flags[i++] == '1';
			decisionMakerFlag = flags[i++] == '1';
			serviceFlag = flags[i++] == '1';
			autoFaxFlag = flags[i++] == '1';
			autoEmailFlag = flags[i++] == '1';
		}
	}//class ContactRecord
}
