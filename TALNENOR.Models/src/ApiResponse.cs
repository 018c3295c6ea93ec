using Newtonsoft.Json;

namespace TALNENOR.Models.Entities
{
    /// <summary>
    /// Plain answer of the backend: a message and a code, also the body of its errors.
    /// </summary>
    public class ApiResponse
    {
        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("code")]
        public int Code { get; set; }
    }
}
