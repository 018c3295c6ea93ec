/*
 * Pairs a list of ParkingPreview items with the total parking count reported alongside it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TALNENOR.Models.Entities.Parkings
{
    public class ParkingsResult
    {
        [JsonProperty("totalParkings")]
        public long TotalParkings { get; set; }

        [JsonProperty("parkings")]
        public List<ParkingPreview> Parkings { get; set; }
    }
}
