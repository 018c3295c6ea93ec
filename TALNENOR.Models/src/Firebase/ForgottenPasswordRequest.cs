using Newtonsoft.Json;

namespace TALNENOR.Models.Firebase
{
    /// <summary>
    /// Body asking the identity service to mail a code, "PASSWORD_RESET" for a new password.
    /// </summary>
    public class ForgottenPasswordRequest
    {
        [JsonProperty("requestType")]
        public string RequestType { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }
    }
}
