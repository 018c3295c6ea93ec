using System.Collections.Generic;
using Newtonsoft.Json;
using TALNENOR.Models.Entities.Common;

namespace TALNENOR.Models.Entities.Account
{
    /// <summary>
    /// Backend profile of a user, also the body that creates or patches it.
    /// </summary>
    public class UserInfo
    {
        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("phoneNumber")]
        public string PhoneNumber { get; set; }

        [JsonProperty("address")]
        public Address Address { get; set; }

        [JsonProperty("paymentWays")]
        public List<PaymentWay> PaymentWays { get; set; }

        /// <summary>
        /// Push notification token; left out of the body when null.
        /// </summary>
        [JsonProperty("fcmToken", NullValueHandling = NullValueHandling.Ignore)]
        public string FcmToken { get; set; }
    }
}
