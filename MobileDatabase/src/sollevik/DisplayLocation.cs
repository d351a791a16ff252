namespace sollevik
{
    /// <summary>
    /// A place in a customer's store where product is displayed (an end cap, a cooler door...).
    /// Locations made on the handheld get negative nids until the back office numbers them;
    /// DisplayLocationBlob reads and writes them.
    /// </summary>
    public class DisplayLocation
    {
        public int DisplayLocationNid { get; set; }
        public int DisplayLocationTypeNid { get; set; }
        public int CusNid { get; set; }
        public int Sequence { get; set; }
        public int? FiveStarRating { get; set; }
        public string Description { get; set; }
        public string Note { get; set; }
        public eDisplayLocationStatus Status { get; set; }
    }
}
