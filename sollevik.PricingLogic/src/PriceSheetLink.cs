/*
 * Holds one link between a ship-from warehouse and a price sheet, with its price level, two flags
 * and a date window. All values are set once in the constructor, and IsActive is the only member
 * that computes anything.
 */
using System;


namespace sollevik.PricingLogic
{
    public class PriceSheetLink
    {

        public int ShipFromWhseNid { get; private set; }
        public int PriceSheetNid { get; private set; }
        public int PriceLevel { get; private set; }
        public bool CanUseAutomaticColumns { get; private set; }
        public ShortDate FromDate { get; private set; }
        public ShortDate ThruDate { get; private set; }
        public bool IsDepositSchedule { get; private set; }

        /// <summary>
        /// Both bounds are inclusive, so a link whose FromDate equals its ThruDate is active on
        /// that one day; if FromDate is later than ThruDate, no date passes.
        /// </summary>
        public Boolean IsActive( ShortDate date ) {
            return ((date >= this.FromDate) && (date <= this.ThruDate));
        }

        public PriceSheetLink( int ShipFromWhseNid,
                 int PriceSheetNid,
                 int PriceLevel,
                 bool CanUseAutomaticColumns,
                 ShortDate FromDate,
                 ShortDate ThruDate,
                 bool IsDepositSchedule
            ) {
            this.ShipFromWhseNid = ShipFromWhseNid;
            this.PriceSheetNid = PriceSheetNid;
            this.PriceLevel = PriceLevel;
            this.CanUseAutomaticColumns = CanUseAutomaticColumns;
            this.FromDate = FromDate;
            this.ThruDate = ThruDate;
            this.IsDepositSchedule = IsDepositSchedule;
        }
    }

}
