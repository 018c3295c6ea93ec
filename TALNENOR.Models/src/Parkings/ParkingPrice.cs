/*
 * Pairs a computed parking price with its list of PublicHour entries, each of which carries its
 * own priced Slot list.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TALNENOR.Models.Entities.Parkings
{
    public class ParkingPrice
    {
        [JsonProperty("calculedPrice")]
        public double CalculedPrice { get; set; }

        [JsonProperty("publicHours")]
        public List<PublicHour> PublicHours { get; set; }
    }
}
