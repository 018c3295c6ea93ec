using Newtonsoft.Json;
using TALNENOR.Models.Entities.Converter;
using TALNENOR.Models.Enum;

namespace TALNENOR.Models.Entities.Parkings
{
    /// <summary>
    /// A car park characteristic that the map can be filtered by; its id goes into the Filters
    /// query of the car park search.
    /// </summary>
    public class FilterCharacteristic
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("type")]
        [JsonConverter(typeof(CustomStringEnumConverter), true)]
        public FilterCharacteristicType Type { get; set; }

        [JsonProperty("iconName")]
        [JsonConverter(typeof(CustomStringEnumConverter), true)]
        public FilterImageName IconName { get; set; }
    }
}
