using Newtonsoft.Json;

namespace TALNENOR.Models.Firebase
{
    /// <summary>
    /// Body of the identity service's sign-in and sign-up calls.
    /// </summary>
    public class LoginRequest
    {
        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("returnSecureToken")]
        public bool ReturnSecureToken { get; set; }
    }
}
