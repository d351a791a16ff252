/*
 * Carries one promo section's display data for an order: the quantity on order against the promo's
 * minimum, its descriptions, its end date and its plan. QtyNeeded works out the shortfall, and
 * GoForIt, AddMore and UseIt each return an empty string once the promo is protected or the
 * minimum is met. Per-item quantity lookups and the mix-and-match flag are passed through to the
 * DiscountPromoSection given to the constructor.
 */
using System;
using System.Collections.Generic;


namespace sollevik.PricingLogic
{
    public class PromoInfo
    {
        private Int32 promoSectionNid;
        private String promoDescription;
        private Int32 qtyOnOrder;
        private Int32 minQty;
        private Boolean isProtected;
        private String discountDescription;
        private ShortDate startDate;
        private ShortDate? endDate;
        private ePromoPlan promoPlan;
        private String detailedDescription;
        private DiscountPromoSection _discountPromoSection;
        
        public String DetailedDescription {
            get { return detailedDescription; }
            set { detailedDescription = value; }
        }
            
        
        /// <summary>
        /// Starts empty and only grows through AddAlternateItemNids, which keeps duplicates;
        /// AlternateItemNids hands out this same list, so a caller holding it sees later additions.
        /// </summary>
        private List<Int32> _AlternateItemNids = new List<Int32>();
        
        public IEnumerable<Int32> AlternateItemNids
        {
            get { return _AlternateItemNids; }
        }

        public void AddAlternateItemNids( IEnumerable<Int32> itemNids )
        {
            _AlternateItemNids.AddRange( itemNids );
        }



        /// <summary>
        /// Same empty-string rule as AddMore and UseIt; for example, minQty 10 with 7 on order
        /// gives the padded text "+3 more".
        /// </summary>
        public String GoForIt
        {
            get
            {
                if( this.IsProtected || (this.QtyNeeded == 0) ) return "";
                return "         +" + this.QtyNeeded + " more";
            }
        }

        public String DateRange
        {
            get
            {
                // A null end date stands for a promo with no end; otherwise the date is shown as
                // month/day/two-digit year.
                if( !endDate.HasValue ) return "Permanent";
                return "Ends " + endDate.Value.ToString( "MM/dd/yy" );
            }
        }


        public String AddMore
        {
            get
            {
                if( this.IsProtected || (this.QtyNeeded == 0) ) return "";
                return "Add " + this.QtyNeeded + " more";
            }
        }
        
        
        public String UseIt
        {
            get
            {
                if( this.IsProtected || (this.QtyNeeded == 0) ) return "";
                return "         Force";
            }
        }

        
        /// <summary>
        /// A minimum counts only when it is above one, except that a case-rollup promo also treats
        /// a minimum of exactly one as real; for example, MinQty 1 returns true only when
        /// IsCaseRollupPromo is true, and MinQty 0 always returns false.
        /// </summary>
        public Boolean HasMinimum( bool IsCaseRollupPromo ) {
            
            if( this.MinQty == 0 || (this.MinQty == 1 && IsCaseRollupPromo == false) )
            { return false; }
            else
            {
                return true;
            }

            
        }

        #region Accessors

        public String PromoDescription {
            get { return promoDescription; }
        }

        public String DiscountDescription {
            get { return discountDescription; }
        }

        public Int32 PromoSectionNid {
            get { return promoSectionNid; }
        }

        public Int32 MinQty {
            get { return minQty; }
        }

        public Int32 QtyOnOrder {
            get { return qtyOnOrder; }
        }

        /// <summary>
        /// Never negative: with minQty 5 and qtyOnOrder 8 it returns 0, and with qtyOnOrder 2 it
        /// returns 3.
        /// </summary>
        public Int32 QtyNeeded {
            get {
                if( this.qtyOnOrder >= this.minQty ) return 0;
                return (this.minQty - this.qtyOnOrder);
            }
        }
        
        /// <summary>
        /// Setting this blanks GoForIt, AddMore and UseIt even while the quantity is still short.
        /// </summary>
        public Boolean IsProtected {
            get { return isProtected; }
            set { isProtected = value; }
        }

        public ePromoPlan PromoPlan {
            get { return promoPlan; }
        }

        public Boolean MinQtyIsMet {
            get { return qtyOnOrder >= minQty; }
        }

        public DiscountPromoSection DiscountPromoSection
        {
            get { return _discountPromoSection; }
        }

        /// <summary>
        /// Both overloads read from the DiscountPromoSection given to the constructor and return
        /// double, not the Int32 qtyOnOrder value stored in this object.
        /// </summary>
        public double GetQtyOnOrder(int ItemNid)
        {
            return DiscountPromoSection.GetQtyOnOrder(ItemNid);
        }

        public double GetQtyOnOrder()
        {
            return DiscountPromoSection.GetQtyOnOrder();
        }

        public bool IsMixAndMatch
        {
            get { return DiscountPromoSection.IsMixAndMatch; }
        }
        #endregion // Accessors
   


        internal PromoInfo( DiscountPromoSection DiscountPromoSection,
                          Int32 promoSectionNid, 
                          String promoDescription, 
                          Int32 qtyOnOrder, 
                          Int32 minQty, 
                          String discountDescription,
                          ShortDate startDate,
                          ShortDate? endDate,
                          ePromoPlan promoPlan                          
                          ) {
            this._discountPromoSection = DiscountPromoSection;
            this.promoSectionNid = promoSectionNid;
            this.promoDescription = promoDescription;
            this.qtyOnOrder = qtyOnOrder;
            this.minQty = minQty;
            this.discountDescription = discountDescription;
            this.startDate = startDate;
            this.endDate = endDate;
            this.promoPlan = promoPlan;
        }
    }
}
