using System;

namespace sollevik
{
    /// <summary>
    /// A location in a common GPS lat lon format
    /// </summary>
    public struct GpsLocation : IEquatable<GpsLocation>
    {
        /// <summary>
        /// The position on the surface of the Earth, given in 'degrees' (DEG).
        /// The approximate resolution of 'minutes' (DEG:MIN) is 1.111 kilometers.
        /// The approximate resolution of 'seconds' (DEG:MIN:SEC) is 30.87 meters.
        /// </summary>
        public readonly double Latitude;

        /// <summary>
        /// The position on the surface of the Earth, given in 'degrees' (DEG).
        /// The approximate resolution of 'minutes' (DEG:MIN) is 0.6257 kilometers.
        /// The approximate resolution of 'seconds' (DEG:MIN:SEC) is 17.41 meters.
        /// </summary>
        public readonly double Longitude;

        /// <summary>
        /// How accurate the GPS location is given in meters.
        /// Zero is highest accuracy; numbers larger than ~100 indicate that
        /// GPS hardware is missing, turned off, unable to find satellites, or
        /// severely obstructed.
        /// </summary>
        public readonly double Accuracy;

        public bool IsValid()
        {
            // Bounds are inclusive, so the poles and ±180 pass. NaN fails every comparison and
            // yields false. Accuracy is not checked.
            return -90 <= Latitude && Latitude <= 90 && -180 <= Longitude && Longitude <= 180;
        }

        /// <summary>
        /// Ctor where we assume maximum accuracy between GPS system and lat/lon
        /// </summary>
        /// <param name="latitude">Latitude as DEG with minutes in the decimal portion</param>
        /// <param name="longitude">Longitude as DEG with minutes in the decimal portion</param>
        public GpsLocation(double latitude, double longitude)
        {
            this.Latitude = latitude;
            this.Longitude = longitude;
            // Zero is the highest accuracy on the Accuracy scale, so this overload claims an exact
            // fix.
            this.Accuracy = 0;
        }

        /// <summary>
        /// Ctor where the consumer of this object precalculates the accuracy value
        /// </summary>
        /// <param name="latitude">Latitude as DEG with minutes in the decimal portion</param>
        /// <param name="longitude">Longitude as DEG with minutes in the decimal portion</param>
        /// <param name="accuracy">How accurately we know the reported latitude and longitude</param>
        public GpsLocation(double latitude, double longitude, double accuracy)
        {
            this.Latitude = latitude;
            this.Longitude = longitude;
            this.Accuracy = accuracy;
        }

        public override bool Equals(object obj)
        {
            // Null or any other type returns false before the unboxing cast.
            if (!(obj is GpsLocation))
                return false;
            return this.Equals((GpsLocation)obj);
        }

        public bool Equals(GpsLocation other)
        {
            // Exact double comparison with Accuracy included, so the same point at a different
            // accuracy is unequal.
            return other.Accuracy == this.Accuracy
                && other.Latitude == this.Latitude
                && other.Longitude == this.Longitude;
        }

        public override int GetHashCode()
        {
            // Leaving Accuracy out keeps equal locations hashing alike. Swapped coordinates
            // collide: (10, 20) and (20, 10) both sum to 30.
            return (this.Latitude + this.Longitude).GetHashCode();
        }

    }
}
