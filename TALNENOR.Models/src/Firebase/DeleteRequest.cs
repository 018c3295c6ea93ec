using Newtonsoft.Json;

namespace TALNENOR.Models.Firebase
{
    /// <summary>
    /// Body that deletes the account signed in with this id token.
    /// </summary>
    public class DeleteRequest
    {
        [JsonProperty("idToken")]
        public string IdToken { get; set; }
    }
}
