using Newtonsoft.Json;

namespace TALNENOR.Models.Firebase
{
    /// <summary>
    /// Answer of a password reset request: the address the mail went to.
    /// </summary>
    public class ForgottenPasswordResult
    {
        [JsonProperty("email")]
        public string Email { get; set; }
    }
}
