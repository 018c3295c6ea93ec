/*
 * Models the summary of a booking shared by BookingList and Booking. It holds the station, its
 * parking, the booking window and the charging and connection timestamps as raw strings. Status
 * goes through CustomStringEnumConverter, so an unreadable status becomes the zero BookingStatus
 * rather than an error. ParkingInfosText is computed for display only and is skipped by Json.NET.
 */
using TALNENOR.Models.Constants;
using TALNENOR.Content.Translations;
using Newtonsoft.Json;
using TALNENOR.Models.Entities.Parkings;
using TALNENOR.Models.Entities.Converter;
using TALNENOR.Models.Enum;

namespace TALNENOR.Models.Entities.Booking
{
    public class BookingPreview
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("station_id")]
        public string StationId { get; set; }

        [JsonProperty("publicId")]
        public string StationPublicId { get; set; }

        [JsonProperty("bookingPublicId")]
        public string BookingPublicId { get; set; }

        [JsonProperty("parking")]
        public ParkingPreview Parking { get; set; }

        [JsonProperty("startDate")]
        public string StartDate { get; set; }

        [JsonProperty("endDate")]
        public string EndDate { get; set; }

        [JsonProperty("status")]
        [JsonConverter(typeof(CustomStringEnumConverter), true)]
        public BookingStatus Status { get; set; }

        [JsonProperty("hardwareId")]
        public string HardwareId { get; set; }

        [JsonProperty("energy")]
        public Energy Energy { get; set; }

        [JsonProperty("allocated_power")]
        public string AllocatedPower { get; set; }

        [JsonProperty("calendarPower")]
        public string CalendarPower { get; set; }

        [JsonProperty("rechargeStartDate")]
        public string RechargeStartDate { get; set; }

        [JsonProperty("rechargeEndDate")]
        public string RechargeEndDate { get; set; }

        [JsonProperty("connectionDate")]
        public string ConnectionDate { get; set; }

        [JsonProperty("disconnectionDate")]
        public string DisconnectionDate { get; set; }

        [JsonProperty("maintenanceInfo")]
        public string MaintenanceInfo { get; set; }

        /// <summary>
        /// MaxPower and MinPower are plain doubles, so a missing key leaves them at 0.
        /// </summary>
        [JsonProperty("maxPower")]
        public double MaxPower { get; set; }

        [JsonProperty("minPower")]
        public double MinPower { get; set; }

        [JsonIgnore]
        public string ParkingInfosText
        {
            get
            {
                // With no parking, the null-conditional gives an empty name, e.g. station "12"
                // yields " / Borne 12". A null StationId leaves the text ending in "Borne ".
                return Parking?.Name + " / Borne " + StationId;
            }
        }
    }
}
