using Newtonsoft.Json;

namespace TALNENOR.Models.Entities.Booking.Parameters
{
    /// <summary>
    /// Body that extends a booking by a number of minutes.
    /// </summary>
    public class ExtendBookingParameters
    {
        [JsonProperty("duration")]
        public long Duration { get; set; }
    }
}
