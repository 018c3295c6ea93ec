using Newtonsoft.Json;

namespace TALNENOR.Models.Entities.Account
{
    /// <summary>
    /// A saved payment card of the user, shown by its name.
    /// </summary>
    public class PaymentWay
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
