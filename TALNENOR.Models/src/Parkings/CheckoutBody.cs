/*
 * Holds one station charge record to be posted as JSON. Newtonsoft.Json maps each property to the
 * camelCase name in its attribute.
 */
using Newtonsoft.Json;

namespace TALNENOR.Models.Entities.Parkings
{
    /// <summary>
    /// One charge record of a station as posted to the backend; dates are ISO 8601 text.
    /// </summary>
    public class CheckoutBody
    {
        [JsonProperty("bookingId")]
        public string BookingId { get; set; }

        [JsonProperty("walletIp")]
        public string WalletIp { get; set; }

        /// <summary>
        /// Dates are strings, so the serializer writes them exactly as they were set and applies no
        /// date format of its own.
        /// </summary>
        [JsonProperty("startDate")]
        public string StartDate { get; set; }

        [JsonProperty("endDate")]
        public string EndDate { get; set; }

        [JsonProperty("rechargeStartDate")]
        public string RechargeStartDate { get; set; }

        [JsonProperty("rechargeEndDate")]
        public string RechargeEndDate { get; set; }

        [JsonProperty("connectionDate")]
        public string ConnectionDate { get; set; }

        [JsonProperty("disconnectionDate")]
        public string DisconnectionDate { get; set; }

        /// <summary>
        /// The power and energy values are written as JSON numbers, while CalendarPower below is
        /// written as text.
        /// </summary>
        [JsonProperty("minPower")]
        public double MinPower { get; set; }

        [JsonProperty("maxPower")]
        public double MaxPower { get; set; }

        [JsonProperty("calendarPower")]
        public string CalendarPower { get; set; }

        [JsonProperty("energy")]
        public double Energy { get; set; }
    }
}
