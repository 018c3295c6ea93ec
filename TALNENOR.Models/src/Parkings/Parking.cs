using System.Collections.Generic;
using Newtonsoft.Json;

namespace TALNENOR.Models.Entities.Parkings
{
    /// <summary>
    /// Full detail of one car park: the preview fields plus its public hours and characteristics.
    /// </summary>
    public class Parking : ParkingPreview
    {
        [JsonProperty("publicHours")]
        public List<PublicHour> PublicHours { get; set; }

        [JsonProperty("characteristics")]
        public List<FilterCharacteristic> Characteristics { get; set; }
    }
}
