/*
 * Exposes a ticket line's settable item identifiers and its read-only database cache.
 */
namespace sollevik.PricingLogic
{
    public interface ITicketLine
    {
        long LineItemNid { get; set; }
        int ItemNid { get; set; }
        IDatabaseCache DatabaseCache { get; }
    }
}
