namespace sollevik.PricingLogic
{
  /// <summary>
  /// Unit sales taxes that apply to a line item.
  /// A typical LineItem can have zero or more of these taxes.  The sum of all of them is the
  /// sales tax the customer is charged on the LineItem.
  /// </summary>
  public class UnitSalesTaxes
  {
    public int    ItemNid     { get; set; }
    /// <summary>
    /// Unit Sales Tax at the State Level
    /// </summary>
    public decimal State       { get; set; }
    /// <summary>
    /// Unit Sales Tax at the County Level
    /// </summary>
    public decimal County      { get; set; }
    /// <summary>
    /// Unit Sales Tax at the City Level
    /// </summary>
    public decimal City        { get; set; }
    /// <summary>
    /// Unit Sales Tax at some local tax entity level.
    /// </summary>
    public decimal Local       { get; set; }
    /// <summary>
    /// Unit sales tax levied at the wholesale level.
    /// </summary>
    public decimal Wholesale   { get; set; }

    /// <summary>
    /// Sum of all of the unit taxes.
    /// </summary>
    public virtual decimal Total 
    { 
      get
      {
        // The total is the sum of the five levels, e.g. 0.10 + 0.05 + 0.02 + 0 + 0 = 0.17.
        return this.State + this.County + this.City + this.Local + this.Wholesale;
      }
    }
  }

  /// <summary>
  /// Unit sales taxes with additional state level components.
  /// </summary>
  public class DetailedUnitSalesTaxes : UnitSalesTaxes
  {
    public decimal StateB { get; set; }
    public decimal StateC { get; set; }

    public override decimal Total
    {
      get
      {
        // StateB and StateC are added on top of the base levels, so this total is always the base
        // total plus those two.
        return this.State + this.StateB + this.StateC + this.County + this.City + this.Local + this.Wholesale;
      }
    }
  }
}
