using Newtonsoft.Json;

namespace TALNENOR.Models.Bluetooth
{
    /// <summary>
    /// One charge record of the station. Fields are fixed-width text padded on the left with '_';
    /// dates are ddMMyyHHmm.
    /// </summary>
    public class SynchroResult
    {
        [JsonProperty("bookingId")]
        public string BookingId { get; set; }

        [JsonProperty("walletIp")]
        public string WalletIp { get; set; }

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

        /// <summary>
        /// Min then max power, four characters each; the last digit is the decimal part.
        /// </summary>
        [JsonProperty("minMaxPower")]
        public string MinMaxPower { get; set; }

        [JsonProperty("charginPower")]
        public string CharginPower { get; set; }
    }
}
