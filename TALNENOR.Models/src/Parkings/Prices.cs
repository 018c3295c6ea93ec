/*
 * Holds a labelled price with its currency. The price is kept as a string, exactly as received.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TALNENOR.Models.Entities.Parkings
{
    public class Prices
    {
        [JsonProperty("label")]
        public string Label { get; set; }

        [JsonProperty("price")]
        public string Price { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }
    }

}
