using Newtonsoft.Json;

namespace TALNENOR.Models.Common.ApiResponses
{
    /// <summary>
    /// Text and code of a booking error.
    /// </summary>
    public class BookingApiMessage
    {
        [JsonProperty("msg")]
        public string Msg { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }
    }
}
