namespace MobileDatabase
{
    /// <summary>
    ///	This class stores the information for a retail price override.
    /// </summary>
    public class RetailPriceOverride
    {
        private int cusNid;
        private int itemNid;
        private decimal retailPrice;
        
    /// <summary>
    /// The get/set method for the CusNid variable.
    /// </summary>
        public int CusNid
        {
            get { return this.cusNid; }
            set { this.cusNid = value; }
        }
        
    /// <summary>
    /// The get/set method for the ItemNid variable.
    /// </summary>
        public int ItemNid
        {
            get { return this.itemNid; }
            set { this.itemNid = value; }
        }
        
    /// <summary>
    /// The get/set method for the RetailPrice variable.
    /// </summary>
        public decimal RetailPrice
        {
            get { return this.retailPrice; }
            set { this.retailPrice = value; }
        }
        
    /// <summary>
    /// The constructor sets the variables to default values.
    /// </summary>
        public RetailPriceOverride()
        {
            this.cusNid = 0;
            this.itemNid = 0;
            this.retailPrice = 0;
        }
        
    /// <summary>
    /// This constructor is used when specifying the variables at time of construction rather than calling the get/set methods.
    /// </summary>
    /// <param name="cusNid">The customer number.</param>
    /// <param name="itemNid">The item number.</param>
    /// <param name="retailPrice">The retail price for this override.</param>
        public RetailPriceOverride(int cusNid, int itemNid, decimal retailPrice)
        {
            this.cusNid = cusNid;
            this.itemNid = itemNid;
            this.retailPrice = retailPrice;
        }
    }
}
