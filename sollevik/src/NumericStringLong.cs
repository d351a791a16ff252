using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace sollevik
{

  /// <summary>
  /// A product code kept as a number plus a leading-zero count when it is up to 16 digits,
  /// otherwise as the text itself.
  /// </summary>
  public struct NumericStringLong : IComparable<NumericStringLong>, IEquatable<NumericStringLong>
  {
    public bool IsNumeric
    { get { return StringValue == null && HasNumericValue; } }

    public bool IsEmpty
    { get { return StringValue == null && !HasNumericValue; } }

    // 64 bits total.
    // Least significant bit is wether it is a numeric string or a regular string.
    // Next 4 bits are number of leading zeroes.
    // All remaining bits to left contain the numeric value, which is almost always just a UPC.  But leading zeroes was really tough part.

    // string, if not numberic.  Otherwise, null.
    private string StringValue;

    // numberic value, if successfully parsed as a number.  Otherwise, null.
    private ulong NumericValueRaw;

    private ulong NumericValue => NumericValueRaw >> 5;

    private int LeadingZeroes => (int)((NumericValueRaw & 0x1f) >> 1);

    private bool HasNumericValue => (NumericValueRaw & 1) == 1;

    private string PaddedNumericValue => LeadingZeroes == 0
      ? NumericValue.ToString()
        : string.Empty.PadLeft(LeadingZeroes, '0') + NumericValue.ToString(CultureInfo.InvariantCulture)
      ;

    public string Value => IsEmpty ? null : StringValue ?? PaddedNumericValue;

    public NumericStringLong(string value)
    {
      // Sixteen digits stay below 2^59, so the value still fits after shifting left by 5, and at
      // most 15 leading zeroes fit the 4-bit count.
      if (!string.IsNullOrEmpty(value) && value.Length <= 16 && value.All(c => char.IsDigit(c)))
      {
        ulong newVal = ulong.Parse(value);
        StringValue = null;
        ulong firstCharNonZeroes;
        // An all-zero code keeps no zero count, so "000" reads back as "0".
        if (newVal == 0)
          firstCharNonZeroes = 0;
        else
          firstCharNonZeroes = (ulong)value.TakeWhile(c => c == '0').Count();

        // For "00123": (123 << 5) + (2 << 1) + 1 = 3941.
        NumericValueRaw = (newVal << 5) + (firstCharNonZeroes << 1) + 1;
      }
      else
      {
        // Null becomes the empty value with a null Value; "" keeps its text, so the two are not
        // equal.
        StringValue = value;
        NumericValueRaw = 0;
      }
    }


    public static bool operator ==(NumericStringLong a, NumericStringLong b)
      => a.Equals(b);
    public static bool operator !=(NumericStringLong a, NumericStringLong b)
      => !a.Equals(b);

    public static implicit operator string(NumericStringLong x)
    {
      return x.Value;
    }

    public static explicit operator NumericStringLong(string x)
    {
      return new NumericStringLong(x);
    }

    public override string ToString() => Value;

    /// <summary>
    /// Follows Equals: numeric codes hash their packed bits, text codes hash their string.
    /// </summary>
    public override int GetHashCode()
    {
      if (IsEmpty)
        return 0;

      if (!HasNumericValue)
        return StringValue.GetHashCode();

      return NumericValueRaw.GetHashCode();
    }

    public override bool Equals(object obj)
    {
      if (!(obj is NumericStringLong))
        return false;

      return Equals((NumericStringLong)obj);
    }

    public bool Equals(NumericStringLong other)
    {
      return (NumericValueRaw == other.NumericValueRaw && StringValue == other.StringValue);
    }

    /// <summary>
    /// Comparison is by text, so "10" sorts before "9".
    /// </summary>
    public int CompareTo(NumericStringLong other)
    {
      return string.Compare(Value, other.Value);
    }


    public bool MatchesAny(ICollection<NumericStringLong> candidates)
    {
      foreach (var candidate in candidates)
        if (candidate.Equals(this))
          return true;

      return false;
    }

  }
}
