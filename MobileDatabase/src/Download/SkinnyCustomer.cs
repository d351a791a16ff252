/*
 * A minimal customer download record holding status flags, ship-to coordinates, city and state,
 * market classification codes, and links to sales channel, geographic area, chain and warehouse.
 * The constructor reads these fields in a fixed order from the scanner.
 */
namespace MobileDatabase.Download
{
	public class SkinnyCustomer : PlusOptionRecord
	{
		public readonly bool ActiveFlag;
		public readonly bool IsNonRetail;
        public readonly bool IsOffPremise;
        public readonly bool IsDistributor;
		public readonly double ShipLatitude;
		public readonly double ShipLongitude;
		public readonly string ShipCity;    // user for account defaulting
		public readonly string ShipState;   // user for account defaulting
		public readonly int TDLinxChannel;
		public readonly int TDLinxSubChannel;
		public readonly int TDLinxFoodType;
		public readonly int TDLinxNeighborhood;    
        public readonly int SlsChanNid;
        public readonly int GeoAreaNid;
        public readonly int ChainNid;
        public readonly int WhseNid;

		public SkinnyCustomer() { }

		internal SkinnyCustomer(FieldScanner rr) : base(rr)
		{
            // The packed flags take one character each, with '1' meaning true. Padding to ten
            // characters means a shorter string reads its missing flags as spaces, and so as
            // false, instead of indexing past its end.
            string packedYnnn = rr.FetchField().PadRight(10); // for compatibility with future additions
			int i = 0;
			ActiveFlag = packedYnnn[i++] == '1';
            IsOffPremise = packedYnnn[i++] == '1';
            IsNonRetail = packedYnnn[i++] == '1';
            IsDistributor = packedYnnn[i++] == '1';
            string latitudeString = rr.FetchField();
            string longitudeString = rr.FetchField();
            // The coordinates are parsed with the invariant culture, and only when both are
            // present; otherwise both stay 0.
            if (!string.IsNullOrEmpty(latitudeString) && !string.IsNullOrEmpty(longitudeString))
            {
                ShipLatitude = double.Parse(latitudeString, global::System.Globalization.CultureInfo.InvariantCulture);
                ShipLongitude = double.Parse(longitudeString, global::System.Globalization.CultureInfo.InvariantCulture);
            }
            ShipCity = rr.FetchNullableString();
            ShipState = rr.FetchNullableString();
			TDLinxChannel = rr.FetchInt();
			TDLinxSubChannel= rr.FetchInt();
			TDLinxFoodType= rr.FetchInt();
			TDLinxNeighborhood = rr.FetchInt();
            SlsChanNid = rr.FetchInt();
            GeoAreaNid = rr.FetchInt();
            ChainNid = rr.FetchInt();
            WhseNid = rr.FetchInt();
		}
	}
}
