// Stand-in for GeoCoordinatePortable: a latitude/longitude pair and the great-circle distance
// between two of them in metres (haversine formula).
using System;

namespace GeoCoordinatePortable
{
    public class GeoCoordinate
    {
        // Earth radius in metres: 6376500 m, the mean radius used by the desktop .NET GeoCoordinate
        // that this package ports, so distances match that API.
        const double EarthRadius = 6376500.0;

        public GeoCoordinate(double latitude, double longitude)
        {
            if (double.IsNaN(latitude) || latitude < -90 || latitude > 90)
                throw new ArgumentOutOfRangeException(nameof(latitude), "Latitude must be between -90 and 90.");
            if (double.IsNaN(longitude) || longitude < -180 || longitude > 180)
                throw new ArgumentOutOfRangeException(nameof(longitude), "Longitude must be between -180 and 180.");
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }

        public double GetDistanceTo(GeoCoordinate other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            double Rad(double degrees) => degrees * Math.PI / 180.0;
            var dLat = Rad(other.Latitude - Latitude);
            var dLon = Rad(other.Longitude - Longitude);
            var h = Math.Pow(Math.Sin(dLat / 2), 2)
                  + Math.Cos(Rad(Latitude)) * Math.Cos(Rad(other.Latitude)) * Math.Pow(Math.Sin(dLon / 2), 2);
            return 2 * EarthRadius * Math.Asin(Math.Min(1.0, Math.Sqrt(h)));
        }

        public override string ToString() => FormattableString.Invariant($"{Latitude}, {Longitude}");
    }
}
