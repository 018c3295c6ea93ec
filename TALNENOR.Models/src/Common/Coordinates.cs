using Newtonsoft.Json;

namespace TALNENOR.Models.Common
{
    /// <summary>
    /// A position in decimal degrees.
    /// </summary>
    public class Coordinates
    {
        [JsonProperty("latitude")]
        public double Latitude { get; set; }

        [JsonProperty("longitude")]
        public double Longitude { get; set; }

        /// <summary>
        /// A new instance, so later changes to this one do not show in the copy.
        /// </summary>
        public Coordinates Copy()
        {
            return new Coordinates { Latitude = Latitude, Longitude = Longitude };
        }
    }
}
