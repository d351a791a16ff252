/*
 * Computes great-circle distances between two latitude/longitude points in miles or kilometres,
 * and converts between miles and meters rounded to two decimals.
 */
using System;

namespace CommonTypes
{
    public static class Miles
    {
        private const double OneMileInMeters = 1609.344;		// http://physics.nist.gov/Pubs/SP811/appenB9.html
        private const double EarthRadiusInMiles = 3956.0; // Radius of earth in miles   // http://en.wikipedia.org/wiki/Earth_mean_radius_%28miles%29 
        private const double EarthRadiusInKilometers = 6367.0; // Radius of earth in kilometers // http://en.wikipedia.org/wiki/File:EarthMeanRadius.png

        private static Double ToRadian(Double val) { return val * (Math.PI / 180.0); }
        /// <summary>
        /// Returns val2 minus val1 in radians; the sign does not matter because the result is only
        /// used inside a squared sine.
        /// </summary>
        private static Double DiffRadian(Double val1, Double val2) { return ToRadian(val2) - ToRadian(val1); }

        public static Double GetDistanceInKilometers(Double lat1, Double lng1, Double lat2, Double lng2)
        {
            return CalcDistance(lat1, lng1, lat2, lng2, EarthRadiusInKilometers);
        }

        public static Double GetDistanceInMiles(Double lat1, Double lng1, Double lat2, Double lng2)
        {
            return CalcDistance(lat1, lng1, lat2, lng2, EarthRadiusInMiles);
        }

        /// <summary>
        /// Haversine formula; Math.Min(1, ...) caps rounding overshoot that would make Asin return
        /// NaN. From (0,0) to (0,1) this gives 6367 × π/180 ≈ 111.13 km.
        /// </summary>
        private static Double CalcDistance(Double lat1, Double lng1, Double lat2, Double lng2, double radius)
        {
            var result = radius * 2
                        * Math.Asin(Math.Min(1, Math.Sqrt(
                            (Math.Pow(Math.Sin(DiffRadian(lat1, lat2) / 2.0), 2.0)
                             + Math.Cos(ToRadian(lat1))
                             * Math.Cos(ToRadian(lat2))
                             * Math.Pow(Math.Sin(DiffRadian(lng1, lng2) / 2.0), 2.0)
                             ))));

            return result;
        }

        // http://en.wikipedia.org/wiki/Mile
        // 1 mile = 1,609.344 meters
        static public Double? MilesFromMeters(Double? meters)
        {
            // Null passes through as null; 3218.688 meters gives 2.00.
            if (meters == null)
                return null;
            else
                return Math.Round((Double)meters / OneMileInMeters, 2);
        }

        static public Double? MetersFromMiles(Double? miles)
        {
            if (miles == null)
                return null;
            else
                return Math.Round((Double)miles * OneMileInMeters, 2);
        }
    }
}
