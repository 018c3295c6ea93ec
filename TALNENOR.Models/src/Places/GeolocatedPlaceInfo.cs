using TALNENOR.Models.Common;

namespace TALNENOR.Models.Places
{
    /// <summary>
    /// A place chosen on the map search, with its position.
    /// </summary>
    public class GeolocatedPlaceInfo : PlaceInfo
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public Coordinates ToCoordinates()
        {
            return new Coordinates { Latitude = Latitude, Longitude = Longitude };
        }
    }
}
