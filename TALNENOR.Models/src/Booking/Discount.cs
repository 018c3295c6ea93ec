/*
 * Holds a discount code with its identifier and amount, and is what BookingBody sends as
 * AppliedDiscount. The amount, under the key "ammont", stays a string.
 */
using Newtonsoft.Json;

namespace TALNENOR.Models.Entities.Booking
{
    public class Discount
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("ammont")]
        public string Ammont { get; set; }
        
    }
}
