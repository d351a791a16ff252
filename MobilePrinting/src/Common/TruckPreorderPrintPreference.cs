/*
 * Names two ways of printing a truck preorder: sorted by category or as is.
 */
namespace MobilePrinting.Common
{
    internal enum TruckPreorderPrintPreference
    {
        PrintSortedByCategory,
        PrintAsIs
    }
}
