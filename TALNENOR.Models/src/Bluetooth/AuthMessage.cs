using Newtonsoft.Json;

namespace TALNENOR.Models.Bluetooth
{
    /// <summary>
    /// Booking data sent to the station to authenticate; the same fixed-width fields as a charge
    /// record, plus the current date.
    /// </summary>
    public class AuthMessage
    {
        [JsonProperty("bookingId")]
        public string BookingId { get; set; }

        [JsonProperty("walletIp")]
        public string WalletIp { get; set; }

        [JsonProperty("dateNow")]
        public string DateNow { get; set; }

        [JsonProperty("startBookingDate")]
        public string StartBookingDate { get; set; }

        [JsonProperty("endBookingDate")]
        public string EndBookingDate { get; set; }

        [JsonProperty("startEffectivChargeDate")]
        public string StartEffectivChargeDate { get; set; }

        [JsonProperty("endEffectivChargeDate")]
        public string EndEffectivChargeDate { get; set; }

        [JsonProperty("startUnplugDate")]
        public string StartUnplugDate { get; set; }

        [JsonProperty("endUnplugDate")]
        public string EndUnplugDate { get; set; }

        [JsonProperty("powerCalendarHours")]
        public string PowerCalendarHours { get; set; }

        [JsonProperty("charginPower")]
        public string CharginPower { get; set; }

        /// <summary>
        /// Max then min power, four characters each.
        /// </summary>
        [JsonProperty("minMaxPower")]
        public string MinMaxPower { get; set; }
    }
}
