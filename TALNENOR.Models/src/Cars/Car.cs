/*
 * Describes a car for JSON exchange: its identity, brand, model, year, Immat, country and picture.
 * Plug and fuel types are mapped to enums through CustomStringEnumConverter.
 */
using TALNENOR.Models.Entities.Converter;
using TALNENOR.Models.Enum;
using Newtonsoft.Json;

namespace TALNENOR.Models.Entities.Cars
{
    public class Car
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("brand")]
        public string Brand { get; set; }

        [JsonProperty("model")]
        public string Model { get; set; }

        [JsonProperty("year")]
        public string Year { get; set; }

        /// <summary>
        /// Passing false keeps enum names as declared instead of camel-casing them. An unreadable
        /// value becomes the zero PlugType, and FuelType below is treated the same way.
        /// </summary>
        [JsonProperty("plugType")]
        [JsonConverter(typeof(CustomStringEnumConverter), false)]
        public PlugType PlugType { get; set; }

        [JsonProperty("fuelType")]
        [JsonConverter(typeof(CustomStringEnumConverter), false)]
        public FuelType FuelType { get; set; }

        [JsonProperty("immat")]
        public string Immat { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }

        [JsonProperty("picture")]
        public string Picture { get; set; }
    }
}
