/*
 * Pairs a list of BookingPreview items, read from the key "parkings", with a total count held as a
 * double.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TALNENOR.Models.Entities.Booking
{
    public class BookingList
    {
        [JsonProperty("totalBookings")]
        public double TotalBookings { get; set; }

        [JsonProperty("parkings")]
        public List<BookingPreview> Parkings { get; set; }
    }
}
