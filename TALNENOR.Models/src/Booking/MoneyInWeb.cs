/*
 * Holds the payment session data inside a BookingMessage: a token, an identifier, the Card and a
 * redirect URL. The first three are read from uppercase JSON keys.
 */
using Newtonsoft.Json;

namespace TALNENOR.Models.Entities.Booking
{
    public class MoneyInWeb
    {
        [JsonProperty("TOKEN")]
        public string Token { get; set; }

        [JsonProperty("ID")]
        public string Id { get; set; }

        [JsonProperty("CARD")]
        public Card Card { get; set; }

        [JsonProperty("redirectURL")]
        public string RedirectURL { get; set; }
        
    }
}
