/*
 * Carries a delivery's off-schedule flag, driver number and date as settable properties.
 */
namespace sollevik.PricingLogic
{
    public class DeliveryInfoForPartitioning
    {
        public bool IsOffScheduleDelivery { get; set; }

        public int DriverNid { get; set; }

        public ShortDate DeliveryDate { get; set; }

    }
}
