/*
 * Converts the app's Coordinates to GeoCoordinate and measures a planar distance between two
 * coordinates.
 */
using TALNENOR.Models.Common;
using GeoCoordinatePortable;

namespace TALNENOR.ViewModels.Extensions
{
    public static class CoordinatesExtension
    {
        /// <summary>
        /// Converts a coordinates entity to a GeoCoordinate entity
        /// </summary>
        /// <returns>The GeoCoordinate entity</returns>
        public static GeoCoordinate ToGeoCoordinate(this Coordinates coordinates)
        {
            // A null input gives null instead of a GeoCoordinate.
            if (coordinates == null)
                return null;

            return new GeoCoordinate(coordinates.Latitude, coordinates.Longitude);
        }

        public static double DistanceFrom(this Coordinates coordinates, Coordinates originCoordinates)
        {
            // Applies Pythagoras to the raw degree differences, so the result is in degrees, not
            // metres. Points 3 apart in latitude and 4 apart in longitude give 5.
            return System.Math.Sqrt(System.Math.Pow(coordinates.Latitude - originCoordinates.Latitude, 2) + System.Math.Pow(coordinates.Longitude - originCoordinates.Longitude, 2));
        }
    }
}
