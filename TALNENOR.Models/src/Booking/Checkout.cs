/*
 * Holds an identifier with a start date and an end date, both kept as the raw strings received in
 * JSON.
 */
using Newtonsoft.Json;

namespace TALNENOR.Models.Entities.Booking
{
    public class Checkout
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("startDate")]
        public string StartDate { get; set; }

        [JsonProperty("endDate")]
        public string EndDate { get; set; }
    }
}
