// Stand-in for the Baidu map SDK's Com.Baidu.Mapapi.Model and Com.Baidu.Mapapi.Utils: points and great-circle distance.
using System;

namespace Com.Baidu.Mapapi.Model
{
    /// <summary>
    /// Points print as latitude,longitude to five decimals for the map's descriptions; DistanceUtil
    /// measures on a 6371 km sphere, and Bearing is this stub's own helper for route steps.
    /// </summary>
    public class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }

        public override string ToString() => FormattableString.Invariant($"{Latitude:F5},{Longitude:F5}");
    }
}

namespace Com.Baidu.Mapapi.Utils
{
    using Com.Baidu.Mapapi.Model;

    public static class DistanceUtil
    {
        const double EarthRadius = 6371000; // metres

        /// <summary>Great-circle distance in metres (haversine).</summary>
        public static double GetDistance(LatLng p1, LatLng p2)
        {
            double rad = Math.PI / 180;
            double dLat = (p2.Latitude - p1.Latitude) * rad;
            double dLng = (p2.Longitude - p1.Longitude) * rad;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                       + Math.Cos(p1.Latitude * rad) * Math.Cos(p2.Latitude * rad) * Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
            return 2 * EarthRadius * Math.Asin(Math.Min(1, Math.Sqrt(a)));
        }

        /// <summary>Initial bearing from p1 to p2, degrees clockwise from north, 0..359.</summary>
        internal static int Bearing(LatLng p1, LatLng p2)
        {
            double rad = Math.PI / 180;
            double dLng = (p2.Longitude - p1.Longitude) * rad;
            double y = Math.Sin(dLng) * Math.Cos(p2.Latitude * rad);
            double x = Math.Cos(p1.Latitude * rad) * Math.Sin(p2.Latitude * rad)
                       - Math.Sin(p1.Latitude * rad) * Math.Cos(p2.Latitude * rad) * Math.Cos(dLng);
            return ((int)Math.Round(Math.Atan2(y, x) / rad) + 360) % 360;
        }
    }
}
