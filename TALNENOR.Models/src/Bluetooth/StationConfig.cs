using Newtonsoft.Json;

namespace TALNENOR.Models.Bluetooth
{
    /// <summary>
    /// Configuration JSON the station sends when asked.
    /// </summary>
    public class StationConfig
    {
        [JsonProperty("isPlugged")]
        public bool IsPlugged { get; set; }
    }
}
