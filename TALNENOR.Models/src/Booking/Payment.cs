/*
 * Records one payment on a booking as received in JSON. Besides date, price, type and status, it
 * carries LemonWay-prefixed tokens, transaction fields and messages, a bank transaction id and
 * wallet data. Id and BookingId are doubles while the other identifiers are strings. The amount
 * appears both as the double Price and as the string LemonWayTransactionAmount.
 */
using Newtonsoft.Json;
using System;

namespace TALNENOR.Models.Entities.Booking
{
    public class Payment
    {
        [JsonProperty("id")]
        public double Id { get; set; }

        [JsonProperty("booking_id")]
        public double BookingId { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("paymentDate")]
        public string PaymentDate { get; set; }

        [JsonProperty("price")]
        public double Price { get; set; }

        [JsonProperty("paymentwayId")]
        public string PaymentwayId { get; set; }

        [JsonProperty("lemonWayWebKitToken")]
        public string LemonWayWebKitToken { get; set; }

        [JsonProperty("lemonWayWkToken")]
        public string LemonWayWkToken { get; set; }

        [JsonProperty("lemonWayMSG")]
        public string LemonWayMSG { get; set; }

        [JsonProperty("lemonWayTransactionId")]
        public string LemonWayTransactionId { get; set; }

        [JsonProperty("lemonWayTransactionAmount")]
        public string LemonWayTransactionAmount { get; set; }

        [JsonProperty("lemonWayTransactionMessage")]
        public string LemonWayTransactionMessage { get; set; }

        [JsonProperty("banktransactionId")]
        public string BanktransactionId { get; set; }

        /// <summary>
        /// Status stays a raw string rather than an enum, so any value the server sends is kept as
        /// is.
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("wallet_id")]
        public string WalletId { get; set; }

        [JsonProperty("walletIp")]
        public string WalletIp { get; set; }
    }
}
