/*
 * Holds one extra charge on a booking as read from JSON. The dates stay raw strings, the price is
 * a double and the duration an int. The type is mapped to CostType through
 * CustomStringEnumConverter.
 */
using TALNENOR.Models.Entities.Converter;
using TALNENOR.Models.Enum;
using Newtonsoft.Json;
using System;

namespace TALNENOR.Models.Entities.Booking
{
    public class AdditionalCost
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("date")]
        public string Date { get; set; }

        /// <summary>
        /// Camel-case names are matched. An unreadable value falls back to the zero CostType member
        /// instead of failing the whole booking.
        /// </summary>
        [JsonProperty("type")]
        [JsonConverter(typeof(CustomStringEnumConverter), true)]
        public CostType Type { get; set; }

        [JsonProperty("startDate")]
        public string StartDate { get; set; }

        [JsonProperty("endDate")]
        public string EndDate { get; set; }

        [JsonProperty("price")]
        public double Price { get; set; }

        [JsonProperty("duration")]
        public int Duration { get; set; }
    }
}
