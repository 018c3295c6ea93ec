/*
 * Request body for creating a booking. It carries the parking, the wallet IP, the car, the
 * requested start and end dates, the payment way and an optional applied Discount.
 */
using Newtonsoft.Json;
using TALNENOR.Models.Entities.Cars;
using TALNENOR.Models.Entities.Account;
using TALNENOR.Models.Entities.Booking;

namespace TALNENOR.Models.Entities.Booking.Parameters
{
    public class BookingBody
    {
        [JsonProperty("parkingId")]
        public string ParkingId { get; set; }

        [JsonProperty("walletIp")]
        public string WalletIp { get; set; }

        [JsonProperty("car")]
        public Car Car { get; set; }

        [JsonProperty("startDate")]
        public string StartDate { get; set; }

        [JsonProperty("endDate")]
        public string EndDate { get; set; }

        /// <summary>
        /// When PaymentWay is null, the "paymentWay" key is left out of the JSON entirely. The
        /// other properties follow the serializer's own null handling.
        /// </summary>
        [JsonProperty("paymentWay", NullValueHandling = NullValueHandling.Ignore)]
        public PaymentWay PaymentWay { get; set; }

        [JsonProperty("appliedDiscount")]
        public Discount AppliedDiscount { get; set; }
    }
}
