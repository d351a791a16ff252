
/*
 * Holds an employee's id, default truck, warehouse and truck-inventory flag, all fixed by the
 * constructor, plus one settable keg-route flag.
 */
namespace sollevik.PricingLogic
{
    public class CachedEmployee
    {
        int empNid;
        int defaultTruckNid;
        int whseNid;
        bool deliveriesUseTruckInventory;

        public int EmpNid { get { return empNid; } }
        public int DefaultTruckNid { get { return defaultTruckNid; } }
        public bool DeliveriesUseTruckInventory { get { return deliveriesUseTruckInventory; } }
        public int WhseNid { get { return whseNid; } }
        /// <summary>
        /// The only member that can change after construction; the constructor does not set it, so
        /// it starts false.
        /// </summary>
        public bool IsKegRoute { get; set; }

        public CachedEmployee(int empNid, int defaultTruckNid, int whseNid, bool deliveriesUseTruckInventory)
        {
            this.empNid = empNid;
            this.defaultTruckNid = defaultTruckNid;
            this.whseNid = whseNid;
            this.deliveriesUseTruckInventory = deliveriesUseTruckInventory;
        }
    }
}
