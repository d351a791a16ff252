namespace MobilePrinting
{
    /// <summary>
    /// The items a truck carries, as the printing names them: through the item lookups of the print information.
    /// </summary>
    public class TruckMaterials
    {
        internal readonly PrintInfo PrintInfo;

        internal TruckMaterials(PrintInfo printInfo)
        {
            PrintInfo = printInfo;
        }
    }
}
