namespace sollevik
{
    /// <summary>
    /// One item on a planogram location, in display sequence, with its optional par.
    /// </summary>
    public class RetailPlanogramItem
    {
        public int ItemNid { get; set; }
        public int DisplaySequence { get; set; }
        public decimal? Par { get; set; }

        public RetailPlanogramItem GetClone()
        {
            return (RetailPlanogramItem)this.MemberwiseClone();
        }
    }
}
