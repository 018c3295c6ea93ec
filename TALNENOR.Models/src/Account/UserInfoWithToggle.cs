using Newtonsoft.Json;
using TALNENOR.Models.Entities.Converter;
using TALNENOR.Models.Enum;

namespace TALNENOR.Models.Entities.Account
{
    /// <summary>
    /// Profile as read back, with the mail and terms toggles and the kind of account.
    /// </summary>
    public class UserInfoWithToggle : UserInfo
    {
        [JsonProperty("optinMailNortaTo")]
        public bool OptinMailNortaTo { get; set; }

        [JsonProperty("optinMailPartenaires")]
        public bool OptinMailPartenaires { get; set; }

        [JsonProperty("optinCGV")]
        public bool OptinCGV { get; set; }

        /// <summary>
        /// Set by the backend; a patch body carries it too.
        /// </summary>
        [JsonProperty("userType")]
        [JsonConverter(typeof(CustomStringEnumConverter), true)]
        public UserType UserType { get; set; }
    }
}
