namespace MobilePrinting
{
    /// <summary>
    /// What the host platform tells the printing about itself; PrintInfo holds it for the host, and the printing
    /// reads nothing from it.
    /// </summary>
    public class PlatformData
    {
    }
}
