/*
 * Extends BookingPreview with the full detail of a booking: the car, the price before discount,
 * the discount reference, and the lists of AdditionalCost and Payment entries. Deserializing a
 * Booking fills the inherited preview fields from the same JSON object.
 */
using TALNENOR.Content.Translations;
using TALNENOR.Models.Entities.Cars;
using TALNENOR.Models.Entities.Converter;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TALNENOR.Models.Entities.Booking
{
    public class Booking : BookingPreview
    {
        [JsonProperty("car_id")]
        public string CarId { get; set; }

        /// <summary>
        /// The single Car is read from the JSON key "cars".
        /// </summary>
        [JsonProperty("cars")]
        public Car Car { get; set; }

        [JsonProperty("bookingDate")]
        public string BookingDate { get; set; }

        [JsonProperty("originalPrice")]
        public string OriginalPrice { get; set; }

        [JsonProperty("discoundID")]
        public string DiscoundID { get; set; }

        [JsonProperty("additionalCosts")]
        public List<AdditionalCost> AdditionalCosts { get; set; }

        [JsonProperty("payments")]
        public List<Payment> Payments { get; set; }
    }
}
