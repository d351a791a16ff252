/*
 * Pairs a numeric record id with a Key99 key; records are identified by the id but sorted and
 * displayed by the key.
 */
using System;
using System.Collections.Generic;

namespace sollevik
  {
  [Serializable]
  public class RecNidAndRecKey : IComparable, IComparable<RecNidAndRecKey>, IEquatable<RecNidAndRecKey>, IRecNid, IExcelAutoFormat
    {
    public int RecNid { get; private set; }
    public Key99 RecKey { get; private set; }

    public RecNidAndRecKey(int RecNid, Key99 RecKey)
      {
      this.RecNid = RecNid;
      this.RecKey = RecKey;
      }

    public override string ToString()
      {
      return (RecKey == null) ? "" : RecKey.ToString();
      }

    /// <summary>
    /// Hashes by RecNid alone, matching Equals, so instances with the same RecNid but different
    /// keys count as equal.
    /// </summary>
    public override int GetHashCode()
      {
      return RecNid;
      }

    public int CompareTo(object obj)
    {
      return CompareTo(obj as RecNidAndRecKey);
    }

    /// <summary>
    /// Orders by RecKey only, using the default Key99 comparer; any instance sorts after null, so
    /// CompareTo and Equals can disagree.
    /// </summary>
    public int CompareTo(RecNidAndRecKey other)
    {
      if (other == null) { return 1; }
      return Comparer<Key99>.Default.Compare(RecKey, other.RecKey);
    }

    public override bool Equals(object obj)
    {
      return Equals(obj as RecNidAndRecKey);
    }

    public bool Equals(RecNidAndRecKey other)
    {
      return other != null && RecNid == other.RecNid;
    }

    public object GetExcelAutoFormattedValue()
      {
      return ToString();
      }
    }
  }
