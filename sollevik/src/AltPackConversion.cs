/*
 * Stores a pack conversion ratio in one signed int: zero means one-to-one, a negative value N
 * means the alternate pack is 1/|N| of the primary, and a positive value means N. The properties,
 * constructors, parsing and formatting all read or write that encoding, while ordering converts to
 * decimal.
 */
using System;
using System.Globalization;

namespace sollevik
{
  public struct  AltPackConversion : IEquatable<AltPackConversion>, IComparable<AltPackConversion>
  {
    /// <summary>
    /// A default-constructed value holds zero, so it equals OneToOne.
    /// </summary>
    private int rawValue;

    public bool IsCasecountOne
    { get {  return rawValue == 0; } }

    public bool AltPackIsFractionOfPrimaryPack
    { get { return rawValue < 0; }
      set
      {
        // When rawValue is zero the sign flip has no effect, so a one-to-one value never reports
        // itself as fractional.
        if (value)
          rawValue = -Math.Abs(rawValue);
        else
          rawValue = Math.Abs(rawValue);
      }
    }

    public  int AltPackCasecount
    { get { return rawValue != 0 ? Math.Abs(rawValue) : 1; }
      set
      {
        // The fraction flag is read before the write, so setting 6 on "1/4" gives -6; setting 1
        // resets to zero and drops the flag.
        if (value == 1)
          rawValue = 0;
        else if (AltPackIsFractionOfPrimaryPack)
          rawValue = -value;
        else
          rawValue = value;
      }
    }

    /// <summary>
    /// A count of 1 stores zero, so the true flag here is discarded.
    /// </summary>
    public  static readonly AltPackConversion OneToOne = new AltPackConversion(1, true);

    public AltPackConversion(int altPackCasecount, bool altPackIsFractionOfPrimaryPack)
    {
      if (altPackCasecount == 1)
        rawValue = 0;
      else if (altPackIsFractionOfPrimaryPack)
        rawValue = -altPackCasecount;
      else
        rawValue = altPackCasecount;
    }

    public AltPackConversion(string val)
    {
      if (string.IsNullOrEmpty(val) || val == "1")
        rawValue = 0;
      else if (val.StartsWith("1/", StringComparison.InvariantCulture))
        rawValue = -int.Parse(val.Substring(2));
      else
        rawValue = int.Parse(val);
    }

    public override string ToString()
      => AltPackIsFractionOfPrimaryPack ? "1/" + AltPackCasecount.ToString(CultureInfo.InvariantCulture) : AltPackCasecount.ToString(CultureInfo.InvariantCulture);

    public  static explicit operator double(AltPackConversion apc)
    {
      // A stored -4 yields 1/4 = 0.25.
      return apc.AltPackIsFractionOfPrimaryPack ? 1.0 / apc.AltPackCasecount : apc.AltPackCasecount;
    }
    public  static explicit operator decimal(AltPackConversion apc)
    {
      return apc.AltPackIsFractionOfPrimaryPack ? 1.0m / apc.AltPackCasecount : apc.AltPackCasecount;
    }
    public static bool operator ==(AltPackConversion x, AltPackConversion y)
      => x.Equals(y);
    public static bool operator !=(AltPackConversion x, AltPackConversion y)
      => !x.Equals(y);

    /// <summary>
    /// Orders by the decimal ratio, so 1/2 sorts below one-to-one, which sorts below 2.
    /// </summary>
    public static bool operator <(AltPackConversion x, AltPackConversion y)
      =>  (decimal)x < (decimal)y;
    public static bool operator >(AltPackConversion x, AltPackConversion y)
      => (decimal)x > (decimal)y;

    public static bool operator <=(AltPackConversion x, AltPackConversion y)
      => (decimal)x <= (decimal)y;
    public static bool operator >=(AltPackConversion x, AltPackConversion y)
      => (decimal)x >= (decimal)y;

    public override bool Equals(object obj)
      => obj is AltPackConversion && Equals((AltPackConversion)obj);

    public bool Equals(AltPackConversion other)
      => rawValue == other.rawValue;
    public int CompareTo(AltPackConversion other)
      => ((decimal)this).CompareTo((decimal)other);

    public override int GetHashCode()
      => rawValue;

  }
}
