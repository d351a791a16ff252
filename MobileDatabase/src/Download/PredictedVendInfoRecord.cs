/*
 * Holds predicted vending figures for one item on one order, read from a tab-separated blob in
 * which the two rates arrive as integers scaled by 100.
 */
using System;

namespace MobileDatabase.Download
{
    public class PredictedVendInfoRecord
    {
        public int OrderNumber { get; private set; }
        public int ItemNid { get; private set; }
        public int QtyToFill { get; private set; }
        public decimal AverageUnitSalesPerDay { get; private set; }
        public decimal FillRatePercent { get; private set; }

        public PredictedVendInfoRecord( int OrderNumber, int ItemNid, int QtyToFill, int AverageUnitSalesPerDayX100, int FillRatePercentX100 )
        {
            this.OrderNumber = OrderNumber;
            this.ItemNid = ItemNid;
            this.QtyToFill = QtyToFill;
            // Casting to decimal before dividing keeps the fraction: 1250 becomes 12.50, where
            // integer division would give 12.
            this.AverageUnitSalesPerDay = (decimal) AverageUnitSalesPerDayX100 / 100;
            this.FillRatePercent = (decimal) FillRatePercentX100 / 100;
        }

        public static PredictedVendInfoRecord FromBlob( string blob )
        {
            string[] parts = blob.Split( '\t' );

            // Fewer than five fields fail at once; fields after the fifth are ignored.
            if( parts.Length < 5 )
            {
                throw new Exception( "Predicted vend info missing field(s). The blob was " + blob );
            }

            try
            {
                int orderNumber = int.Parse(parts[0]);
                int itemNid = int.Parse(parts[1]);
                int qtyToFill = int.Parse(parts[2]);
                int averageUnitSalesPerDayX100 = int.Parse(parts[3]);
                int fillRatePercentX100 = int.Parse(parts[4]);

                return new PredictedVendInfoRecord(orderNumber, itemNid, qtyToFill, averageUnitSalesPerDayX100,
                    fillRatePercentX100);
            }
            catch( Exception e )
            {
                // Any parse failure is rethrown with the blob text and the original exception
                // attached.
                throw new Exception( "Predicted vend info failed to deblob. The blob was " + blob, e );
            }
        }
    }
}
