/*
 * Holds the card identifier read from the uppercase JSON key "ID" inside MoneyInWeb.
 */
using Newtonsoft.Json;

namespace TALNENOR.Models.Entities.Booking
{
    public class Card
    {
        [JsonProperty("ID")]
        public string Id { get; set; }
    }
}
