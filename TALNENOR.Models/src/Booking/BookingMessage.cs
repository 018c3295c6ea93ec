/*
 * Carries a booking response payload. It holds a type tag read from "__type", MoneyInWeb payment
 * data, station and booking identifiers, and an Energy reading. Keys missing from the JSON leave
 * their properties null.
 */
using Newtonsoft.Json;
using System;

namespace TALNENOR.Models.Entities.Booking
{
    public class BookingMessage
    {
        [JsonProperty("__type")]
        public string Type { get; set; }

        [JsonProperty("MONEYINWEB")]
        public MoneyInWeb MoneyInWeb { get; set; }

        [JsonProperty("E")]
        public string E { get; set; }

        [JsonProperty("station_id")]
        public string StationId { get; set; }

        [JsonProperty("publicId")]
        public string StationPublicId { get; set; }

        [JsonProperty("booking_id")]
        public string BookingId { get; set; }

        [JsonProperty("energy")]
        public Energy Energy { get; set; }
    }
}
