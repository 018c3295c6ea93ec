/*
 * Wraps the BookingMessage found under the JSON key "message".
 */
using Newtonsoft.Json;

namespace TALNENOR.Models.Entities.Booking
{
    public class BookingInit
    {
        [JsonProperty("message")]
        public BookingMessage Message { get; set; }
    }
}
