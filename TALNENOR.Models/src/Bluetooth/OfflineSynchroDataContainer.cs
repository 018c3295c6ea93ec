using System.Collections.Generic;
using Newtonsoft.Json;
using TALNENOR.Models.Entities.Parkings;

namespace TALNENOR.Models.Bluetooth
{
    /// <summary>
    /// Checkouts read from a station while offline, kept until they can be posted for that
    /// station.
    /// </summary>
    public class OfflineSynchroDataContainer
    {
        [JsonProperty("checkoutBodies")]
        public List<CheckoutBody> CheckoutBodies { get; set; }

        [JsonProperty("parkingId")]
        public string ParkingId { get; set; }

        [JsonProperty("stationId")]
        public string StationId { get; set; }
    }
}
