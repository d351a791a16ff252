/*
 * Immutable pairing of a record name with a decimal tax rate, both fixed at construction.
 */
namespace MobilePrinting
{
    public class CrvContainerInfo
    {
        public readonly string RecName;
        public readonly decimal TaxRate;

        public CrvContainerInfo(string recName, decimal taxRate)
        {
            RecName = recName;
            TaxRate = taxRate;
        }
    }
}
