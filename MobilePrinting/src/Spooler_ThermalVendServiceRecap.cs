namespace MobilePrinting
{
    public static partial class Spooler
    {
        private partial class ThermalVendServiceRecap
        {
        }
    }
}
