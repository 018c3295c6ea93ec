/*
 * Holds one slot with its start and end dates kept as strings and a numeric price with its
 * currency. A missing price key reads as 0.
 */
using Newtonsoft.Json;

namespace TALNENOR.Models.Entities.Parkings
{
    public class Slot
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("startDate")]
        public string StartDate { get; set; }

        [JsonProperty("endDate")]
        public string EndDate { get; set; }

        [JsonProperty("price")]
        public double Price { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }
    }
}
