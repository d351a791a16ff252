using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using sollevik;

namespace MobileDatabase.Upload
{
	/// <summary>
	/// Builds one upload record as a run of fields, each field being a one-character token, its
	/// value and a tab. Every blob starts with the Nids field, and Tokens() skips that field when
	/// reading.
	/// </summary>
	public class TokenBlob
	{
		public TokenBlob()
		{
			sb = new StringBuilder();
			// always include the Nids token (token 'N')
			sb.Append(TokenBlob.nidsTokenBlobItem);
		}

		public override string ToString()
		{
			return sb.ToString();
		}

		/// <summary>
		/// Add a string to this blob of tokens.
		/// This will escape any characters that would mess up the scanning, if necessary.
		///
		/// Tab, form feed, carriage return and line feed are escaped as 'ESC' followed by another character. ESC = 8. 
		/// ESC x = \x ... e.g. ESC t = \t
		/// The bad character does not have a backslash.
		/// An escaped string starts with ESC; any ESC already in the value becomes a space.
		/// 
		/// </summary>
		/// <param name="token"></param>
		/// <param name="value"></param>
		public void AddString(char token, string value)
		{
			sb.Append(token);
			sb.Append(GetSafeMobileString(token, value));
			sb.Append(tab);
		}

		private static char[] badChars = new char[] { tab, ff, cr, lf };

		public static string GetSafeMobileString(char token, string value)
		{
			if (value == null) value = "";
			// A value with no tab, form feed, CR or LF goes out as it is, so a plain value never
			// starts with ESC.
			if (value.IndexOfAny(badChars) < 0) return value; // common case of no bad chars, no need to allocate a new string
			// Prefix ESC so the decoder knows the value was escaped. Any ESC already in the value
			// becomes a space first, so the decoder never mistakes it for an escape. For example
			// "a\tb" becomes ESC "a" ESC "t" "b".
			value = vtab + value.Replace(TokenBlob.vtab, ' ');
			value = value.Replace(TokenBlob.strTab, TokenBlob.vtab + "t");
			value = value.Replace(TokenBlob.strFF, TokenBlob.vtab + "f");
			value = value.Replace(TokenBlob.strCR, TokenBlob.vtab + "r");
			value = value.Replace(TokenBlob.strLF, TokenBlob.vtab + "n");
			return value;
		}

		public static string DecodeSafeMobileString(string safeString)
		{
			if (string.IsNullOrEmpty(safeString)) return "";
			// Only a value that starts with ESC was escaped; any other value is returned as it is.
			if (safeString[0] != TokenBlob.vtab) return safeString;
			safeString = safeString.Substring(1);
			// The order of the replacements does not matter, because the encoder turned every
			// stray ESC into a space. After that, every ESC in the value begins one of these four
			// pairs.
			safeString = safeString.Replace(TokenBlob.vtabt, TokenBlob.strTab);
			safeString = safeString.Replace(TokenBlob.vtabf, TokenBlob.strFF);
			safeString = safeString.Replace(TokenBlob.vtabr, TokenBlob.strCR);
			safeString = safeString.Replace(TokenBlob.vtabn, TokenBlob.strLF);
			return safeString;
		}

		/// <summary>
		/// Add a bool to this blob of tokens
		/// </summary>
		/// <param name="token"></param>
		/// <param name="value"></param>
		public void AddBool(char token, bool value)
		{
			sb.Append(token);
			if (value)
				sb.Append("1");
			else
				sb.Append("0");
			sb.Append(tab);
		}

		/// <summary>
		/// Add a Int32 to this blob of tokens
		/// </summary>
		/// <param name="token"></param>
		/// <param name="value"></param>
		public void AddInt(char token, int value)
		{
			sb.Append(token);
			sb.Append(value.ToString(CultureInfo.InvariantCulture));
			sb.Append(tab);
		}

		/// <summary>
		/// Add an Int64
		/// </summary>
		/// <param name="token"></param>
		/// <param name="value"></param>
		public void AddLong(char token, long value)
		{
			sb.Append(token);
			sb.Append(value.ToString(CultureInfo.InvariantCulture));
			sb.Append(tab);
		}

		public void AddDecimal4(char token, decimal value)
		{
			// Sent as a scaled integer after rounding to 4 places. For example 1.23456 rounds to
			// 1.2346 and is sent as 12346. The cast to long drops any fraction left over.
			long val = (long)(Numbers.Round4(value) * 10000);
			this.AddLong(token, val);
		}

		public void AddDecimal2(char token, decimal value)
		{
			// Sent as an integer count of hundredths. For example 12.345 rounds to 12.35, or to
			// 12.34 depending on how Numbers.Round2 rounds, and is then scaled by 100.
			long val = (long)(Numbers.Round2(value) * 100);
			this.AddLong(token, val);
		}

		public void AddDecimalAsFloatingPoint(char token, decimal value)
		{
			string valStr;
			// Zero is sent as an empty value, which Field reads back as 0 and as IsNull.
			if (value == 0)
			{
				valStr = "";
			}
			else
			{
				// At most 4 decimals with no trailing zeros. For example 2.50 is sent as "2.5".
				valStr = value.ToString("0.####", CultureInfo.InvariantCulture);
			}
			sb.Append(token);
			sb.Append(valStr);
			sb.Append(tab);
		}

		public void AddRecNid(char token, int recNid)
		{
			sb.Append(token);
			sb.Append(recNid);
			sb.Append(tab);
		}

		public void AddDateTime(char token, DateTime value)
		{
			string valStr;
			// MinValue means "no date" and is sent as empty. Field.DateTimeValue reads empty back
			// as MinValue.
			if (value == DateTime.MinValue)
			{
				valStr = "";
			}
			else if (value == DateTime.MaxValue)
			{
				// This format string has no pattern letters except the literal digits, so MaxValue
				// is always written as this fixed text.
				valStr = value.ToString("9999-12-31 23:59:59");
			}
			else
			{
				valStr = value.ToString("yyyy-MM-dd HH:mm:ss");
			}
			this.AddString(token, valStr);
		}

		public void AddDateOnly(char token, DateTime value)
		{
			string valStr;
			if (value == DateTime.MinValue)
			{
				valStr = "";
			}
			else if (value == DateTime.MaxValue)
			{
				// An 8-character value makes Field.DateTimeValue go to DateOnlyValue when reading.
				valStr = "99991231";
			}
			else
			{
				valStr = value.ToString("yyyyMMdd");
			}
			this.AddString(token, valStr);
		}

		public void AddByteArray(char token, byte[] byteArray)
		{
			// Null and an empty array are both sent as empty, and ByteArrayValue reads that back
			// as an empty array, not null.
			if (byteArray == null || byteArray.Length == 0)
			{
				this.AddString(token, String.Empty);
				return; // **** EARLY RETURN ****
			}
			string valStr = Convert.ToBase64String(byteArray, 0, byteArray.Length);
			this.AddString(token, valStr);
		}

		public class Field
		{
			public char Token { get; private set; }
			public string StringValue { get; private set; }
			public Field(char token, string stringValue)
			{
				Token = token;
				StringValue = stringValue;
			}

			/// <summary>
			/// An empty value and an absent value are treated the same. The numeric getters return
			/// 0, BoolValue returns false and DateTimeValue returns MinValue.
			/// </summary>
			public bool IsNull => String.IsNullOrEmpty(StringValue);
			public int GetRecNid() => this.IntValue;
			public int IntValue
			{
				get
				{
					if (string.IsNullOrEmpty(StringValue))
						return 0;
					return Int32.Parse(StringValue, CultureInfo.InvariantCulture);
				}
			}
			public long LongValue
			{
				get
				{
					if (string.IsNullOrEmpty(StringValue))
						return 0;
					return Int64.Parse(StringValue, NumberStyles.Number, CultureInfo.InvariantCulture);
				}
			}
			public decimal Decimal2Value
			{
				get
				{
					if (string.IsNullOrEmpty(StringValue))
						return 0;
					return (decimal)Int64.Parse(StringValue, NumberStyles.Number, CultureInfo.InvariantCulture) / 100;
				}
			}
			public decimal Decimal4Value
			{
				get
				{
					if (string.IsNullOrEmpty(StringValue))
						return 0;
					return (decimal)Int64.Parse(StringValue, NumberStyles.Number) / 10000;
				}
			}
			public bool BoolValue
			{
				get
				{
					if (string.IsNullOrEmpty(StringValue))
						return false;
					return Int32.Parse(StringValue, CultureInfo.InvariantCulture) != 0;
				}
			}
			public DateTime DateTimeValue
			{
				get
				{
					if (string.IsNullOrEmpty(StringValue))
						return DateTime.MinValue;
					// Values written by AddDateOnly are exactly 8 characters long. Values written
					// by AddDateTime are longer.
					if (StringValue.Length == 8)
						return DateOnlyValue;
					return DateTime.Parse(StringValue, CultureInfo.InvariantCulture);
				}
			}

			public DateTime DateOnlyValue
			{
				get
				{
					// Unlike the other getters, this one has no empty check, so it must only be
					// called when the value is present.
					return DateTime.ParseExact(StringValue, "yyyyMMdd", null);
				}
			}

			public byte[] ByteArrayValue
			{
				get
				{
					if (string.IsNullOrEmpty(StringValue))
						return new byte[0];

					byte[] retVal = Convert.FromBase64String(StringValue);
					return retVal;
				}
			}
		}

		/// <summary>
		/// Split the blob string into fields of character tokens.
		/// The "Nids" token is not included in the tokens enumerated.
		/// Only return the token that matches tokenToFind, if it's not null.
		/// </summary>
		/// <param name="blob"></param>
		public static IEnumerable<Field> Tokens(string blob, char? tokenToFind = null)
		{
			// split the blob into fields using tab as the delimiter
			string[] fields = blob.Split(new char[] { tab });
			for (int i = 0; i < fields.Length; i++)
			{
				string field = fields[i];
				// Blobs end with a tab, so splitting leaves an empty last field, which is skipped
				// here.
				if (string.IsNullOrEmpty(field)) continue;
				if (field == TokenBlob.nidsToken) continue;
				string valStr = field.Substring(1);
				char token = field[0];
				if (tokenToFind.HasValue && token != tokenToFind.Value) continue;
				valStr = TokenBlob.DecodeSafeMobileString(valStr);
				Field fieldObj = new Field(field[0], valStr);
				yield return fieldObj;
				// With a token to find, only the first matching field is returned.
				if (tokenToFind.HasValue) break; // must have found it
			}
		}

		#region constants
		public const char tab = '\t';

		const char ff = '\f';

		const char cr = '\r';

		const char lf = '\n';

		const string strTab = "\t";

		const string strFF = "\f";

		const string strCR = "\r";

		const string strLF = "\n";

		StringBuilder sb;

		const string nidsToken = "Nids";

		const string nidsTokenBlobItem = nidsToken + "\t";  // handle the Nids token offline

		/// <summary>
		/// Escape character
		/// </summary>
		public const char vtab = '\x8';

		/// <summary>
		/// TAB character that was escaped
		/// </summary>
		public const string vtabt = "\u0008t";

		/// <summary>
		/// Form feed character that was escaped.
		/// ff = form feed character.
		/// </summary>
		public const string vtabf = "\u0008f";

		/// <summary>
		/// Carriage return character that was escaped.
		/// </summary>
		const string vtabr = "\u0008r";

		/// <summary>
		/// Line feed character that was escaped.
		/// </summary>
		const string vtabn = "\u0008n";

		#endregion

		#region RecNid and key handling for saving a session log record
		public delegate int GetXXXRecNid(string recKey);
		#endregion

	}
}
