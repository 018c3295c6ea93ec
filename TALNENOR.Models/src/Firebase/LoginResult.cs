using Newtonsoft.Json;

namespace TALNENOR.Models.Firebase
{
    /// <summary>
    /// Session given by the identity service: the id token sent to the backend, the user id and
    /// the refresh token.
    /// </summary>
    public class LoginResult
    {
        [JsonProperty("idToken")]
        public string IdToken { get; set; }

        [JsonProperty("localId")]
        public string LocalId { get; set; }

        [JsonProperty("refreshToken")]
        public string RefreshToken { get; set; }
    }
}
