using Newtonsoft.Json;

namespace TALNENOR.Models.Common.ApiResponses
{
    /// <summary>
    /// Error body of the booking calls, with the message and code nested in "message".
    /// </summary>
    public class BookingApiResponse
    {
        [JsonProperty("message")]
        public BookingApiMessage Message { get; set; }
    }
}
