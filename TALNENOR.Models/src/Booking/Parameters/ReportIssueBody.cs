using Newtonsoft.Json;

namespace TALNENOR.Models.Entities.Booking.Parameters
{
    /// <summary>
    /// Issue reported on a booking: its type label, a description and a car registration.
    /// </summary>
    public class ReportIssueBody
    {
        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("matriculation")]
        public string Matriculation { get; set; }
    }
}
