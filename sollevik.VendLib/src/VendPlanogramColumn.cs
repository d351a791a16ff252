/*
 * Planogram entry for one column; item, vend price and par may each be unset.
 */
namespace sollevik.VendLib
{
    public class VendPlanogramColumn
    {
        public string ColumnID { get; set; }
        public int? ItemNid { get; set; }
        public Money2? VendPrice { get; set; }
        public int? Par { get; set; }
    }
}
