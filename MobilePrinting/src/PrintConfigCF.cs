namespace MobilePrinting
{
    public static class PrintConfigCF
    {
        /// <summary>
        /// How a printout is turned on the paper.
        /// </summary>
        public enum Orientation
        {
            Normal,
            OneEighty
        }
    }
}
