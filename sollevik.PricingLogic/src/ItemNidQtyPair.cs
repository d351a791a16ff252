using System;
using System.Collections.Generic;
namespace sollevik.PricingLogic
{
  /// <summary>
  ///   Contains the ItemNid of an item and the quantity of it. This struct is used in creation of a PricingLevel, the clean information.
  /// </summary>
  public struct ItemNidQtyPair : IEquatable<ItemNidQtyPair>
  {
    /// This is the itemMasterNid of an item that is used in the Quote.  
    public readonly int ItemNid;

    /// The quantity of an item in the quote.
    public readonly int Qty;

    /// <summary> Constructor 
    /// Initialize an instance of <see cref="ItemNidQtyPair" />.
    /// </summary>
    /// <param name="itemNid">An item's Nid.</param>
    /// <param name="qty">quantity of the item.</param>
    public ItemNidQtyPair(int itemNid, int qty)
    {
      this.ItemNid = itemNid;
      this.Qty = qty;
    }

    public ItemNidQtyPair(KeyValuePair<int, int> level)
    {
      // Key becomes the item and Value the quantity. Neither is checked, so zero or negative
      // quantities pass through.
      this.ItemNid = level.Key;
      this.Qty = level.Value;
    }


    #region <Equality Members>

    /// <summary> Indicates whether the current object is equal to another object of the same type. </summary>
    /// <returns> true if the current object is equal to the other parameter; otherwise, false.</returns>
    /// <param name="other">An object to compare with this object.</param>
    public bool Equals(ItemNidQtyPair other)
    {
      // The same item with a different quantity is a different pair.
      return ItemNid == other.ItemNid && Qty == other.Qty;
    }

    /// <summary> Indicates whether the current struct is equal to another object of the same type. </summary>
    /// <returns> true if the current object is equal to the other parameter; otherwise, false.</returns>
    /// <param name="obj">An object to compare with this object.</param>
    public override bool Equals(object obj)
    {
      // Null or any other boxed type yields false, and the cast runs only after the type test
      // passes, so it never throws.
      return obj is ItemNidQtyPair && Equals((ItemNidQtyPair)obj);
    }

    /// <summary> This method overrides the hash code of the <see cref="ItemNidQtyPair"/>. </summary>
    /// <returns> The hash code for the current object. </returns>
    public override int GetHashCode()
    {
      // Hashes on ItemNid alone, which stays consistent with Equals because equal pairs always
      // share ItemNid. The same item at different quantities shares a hash, e.g. (5,1) and (5,10)
      // both give 5.
      return ItemNid;
    }

    /// <summary> 
    /// Determines whether the specified <see cref="ItemNidQtyPair" /> are equal. 
    /// </summary>
    /// <param name="left">The first pair to compare.</param>
    /// <param name="right">The second pair to compare.</param>
    /// <returns>
    ///   <c>true</c> if the specified <see cref="ItemNidQtyPair" /> are equal; otherwise, <c>false</c>.
    /// </returns>
    public static bool operator ==(ItemNidQtyPair left, ItemNidQtyPair right)
    {
      return left.Equals(right);
    }

    /// <summary> 
    /// Determines whether the specified <see cref="ItemNidQtyPair" /> are not equal. 
    /// </summary>
    public static bool operator !=(ItemNidQtyPair left, ItemNidQtyPair right)
    {
      return !left.Equals(right);
    }
    #endregion
  }
}
