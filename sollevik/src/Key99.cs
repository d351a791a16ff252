using System;
using System.Collections.Generic;
using System.IO.Compression;

namespace sollevik {
    //V11.13.3.0 My custom string comparison class.  This is necessary for strings like 1 & 12 & 123 which compare in an alphabetic order on
    //  the Trunk server but there's no good way as far as I can tell to utilize an equivalent SqlAnywhere sorting method in FO since 
    //  it is UNICODE-based and sorts very differently from the MS SQL.  This does not account for locales or any expanded characters but as
    //  far as I know those would not be used in our situation - they usually required for culture-sensitive international sortings.
    [Serializable]
    public sealed class Key99 : IComparable, IConvertible {
        private readonly string recKey;
        /// <summary>
        /// Shared empty key that nulls are replaced with in comparisons and the operators, so null
        /// and "" compare equal.
        /// </summary>
        public static Key99 Empty = new Key99("");
        private readonly string encodedRecKey;
        public string EncodedRecKey { get { return encodedRecKey; } }
        public bool IsEmpty { get { return this.recKey == ""; } }

        public static implicit operator Key99(string recKey) {
               return new Key99(recKey);
        }

        public static implicit operator string(Key99 recKey) { 
            // A null key converts to a null string, not "".
            return (object)recKey == null ? null : recKey.ToString();       
        }

        public Key99(string recKey) {
            // Null is stored as "", so ToString never returns null and IsEmpty holds for both.
            if (string.IsNullOrEmpty(recKey)) {
                recKey = "";
            }
            this.recKey = recKey;
            var recKeyEncoded = new List<char>(recKey.Length * 2); //V11.13.3.0 this will contain the encoded text
            int i = 0;
            // Digits are encoded as a run: a lead char 64+digitCount (an uppercase letter, which the
            // lowercased text never holds), the significant digits, then 91+zeroCount, so under
            // ordinal comparison numbers sort before letters and longer numbers after shorter ones.
            // Example: "a12" encodes to "aB12[" and "a3" to "aA3[", so "a3" sorts first.
            while (i < recKey.Length) { //loop through all characters in rec key
                if (char.IsDigit(recKey[i])) {  //convert any digits to their lesser-number equivalents (up to 25 for MS SQL 
                    //find how many zeroes we have in this case (apple00 should convert into 'apple0' as opposed to 'apple00')
                    int zeroCount = 0;
                    // Leading zeros are skipped and only counted; "apple007" and "apple7" encode
                    // the same digits and differ only in the trailing zero-count char, so more
                    // zeros sorts later.
                    while (i < recKey.Length && recKey[i] == '0') {
                        i++;
                        zeroCount++;
                    }
                    //get the digit count                    
                    int digitCount = 0; //get the digit count
                    // At most 26 significant digits go into one run; any further digits start a
                    // new run on the next pass.
                    while (i + digitCount < recKey.Length && char.IsDigit(recKey[i + digitCount]) && digitCount < 26) { //26 is the max for MS SQL ORDER BY
                        digitCount++;
                    }

                    // A run made only of zeros (such as "00") steps back one char so the last zero
                    // is emitted as the single digit, and the zero count drops by one to match.
                    if (digitCount == 0) {
                        i--;
                        zeroCount--;
                        digitCount = 1;
                    }

                    //add starting number equivalent code
                    char numEqStartChar = (char)(64 + digitCount);
                    recKeyEncoded.Add(numEqStartChar);
                    while (--digitCount >= 0) {
                        recKeyEncoded.Add(recKey[i++]);
                    }                    
                    //add the ending number equivalent code
                    char numEqEndChar = (char)(91 + zeroCount);
                    recKeyEncoded.Add(numEqEndChar);
                    continue;
                }
                // Non-digit characters are lowercased, so keys differing only in letter case
                // compare equal under ==, < and CompareTo.
                recKeyEncoded.Add(char.ToLower(recKey[i++]));
            }
            encodedRecKey = new string(recKeyEncoded.ToArray());
        }

        public override string ToString() {
            return recKey;
        }

        public override bool Equals(object obj) {
            // Null and "" equal only an empty key; any other object is compared by its string
            // form, ordinally and case-sensitive.
            if (obj == null || "".Equals(obj)) {
                return recKey == "";
            }
           var rec = obj as Key99;
            if ((object)rec == null) {
                // Equals is exact on the raw text while == compares the encoded text, so "A1" ==
                // "a1" is true but Equals is false.
                return recKey.Equals(obj.ToString(), StringComparison.Ordinal);
            }
            return recKey.Equals(rec.recKey, StringComparison.Ordinal);
        }

        public override int GetHashCode() {
            // Hash follows the raw text, which is consistent with Equals but not with ==.
            return recKey.GetHashCode();
        }

        public int CompareTo(object obj) {
            if (obj == null)
                obj = Empty;

            Key99 right = obj as Key99;
            if ((object)right == null) {
                // Non-key arguments are encoded from their string form before comparing.
                right = new Key99(obj.ToString());
            }
            // Encoded strings are compared ordinally so the marker chars keep their numeric order.
            return string.CompareOrdinal(encodedRecKey, right.encodedRecKey);
        }

        public static bool operator ==(Key99 x, Key99 y) {
            if ((object)x == null) {
               x= Empty;
            }
            if ((object)y == null) {
                y = Empty;
            } 
            return x.encodedRecKey == y.encodedRecKey;
        }

        public static bool operator !=(Key99 x, Key99 y) {
            if ((object)x == null) {
                x = Empty;
            }
            if ((object)y == null) {
                y = Empty;
            }
            return x.encodedRecKey != y.encodedRecKey;
        }

        public static bool operator <=(Key99 x, Key99 y) {
            if ((object)x == null) {
                x = Empty;
            }
            if ((object)y == null) {
                y = Empty;
            }
            return string.CompareOrdinal(x.encodedRecKey, y.encodedRecKey) <= 0;
        }

        public static bool operator >=(Key99 x, Key99 y) {
            if ((object)x == null) {
                x = Empty;
            }
            if ((object)y == null) {
                y = Empty;
            }
            return string.CompareOrdinal(x.encodedRecKey, y.encodedRecKey) >= 0;
        }

        public static bool operator <(Key99 x, Key99 y) {
            if ((object)x == null) {
                x = Empty;
            }
            if ((object)y == null) {
                y = Empty;
            }
            return string.CompareOrdinal(x.encodedRecKey, y.encodedRecKey) < 0;
        }

        public static bool operator >(Key99 x, Key99 y) {
            if ((object)x == null) {
                x = Empty;
            }
            if ((object)y == null) {
                y = Empty;
            }
            return string.CompareOrdinal(x.encodedRecKey, y.encodedRecKey) > 0;
        }

        #region IConvertible Members

        public ulong ToUInt64(IFormatProvider provider) {
            throw new NotSupportedException();
        }

        public sbyte ToSByte(IFormatProvider provider) {
               throw new NotSupportedException();
        }

        public double ToDouble(IFormatProvider provider) {
            throw new NotSupportedException();
        }

        public DateTime ToDateTime(IFormatProvider provider) {
            throw new NotSupportedException();
              }

        public float ToSingle(IFormatProvider provider) {
            throw new NotSupportedException();
        }

        public bool ToBoolean(IFormatProvider provider) {
            throw new NotSupportedException();
        }

        public int ToInt32(IFormatProvider provider) {
            throw new NotSupportedException();
        }

        public ushort ToUInt16(IFormatProvider provider) {
            throw new NotSupportedException();
        }

        public short ToInt16(IFormatProvider provider) {
            throw new NotSupportedException();
        }

        public byte ToByte(IFormatProvider provider) {
            throw new NotSupportedException();
        }

        public char ToChar(IFormatProvider provider) {
            throw new NotSupportedException();
        }

        public long ToInt64(IFormatProvider provider) {
             throw new NotSupportedException();
        }

        public decimal ToDecimal(IFormatProvider provider) {
            throw new NotSupportedException();
        }

        public uint ToUInt32(IFormatProvider provider) {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Only conversion to Key99 itself is supported; every numeric and date conversion throws.
        /// </summary>
        public object ToType(Type conversionType, IFormatProvider provider) {
            if (conversionType == typeof(Key99)) {
                return this;
            }
            throw new NotSupportedException();
        }

        string IConvertible.ToString(IFormatProvider provider) {
            return this.ToString();
        }

        public TypeCode GetTypeCode() {
            // Reported as a string type code.
            return TypeCode.String;
        }

        #endregion
    }
}
