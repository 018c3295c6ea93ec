using System.Collections.Generic;
using Newtonsoft.Json;

namespace TALNENOR.Models.Bluetooth
{
    /// <summary>
    /// Charge records the station sends back after a synchronisation.
    /// </summary>
    public class SynchroResults
    {
        [JsonProperty("resas")]
        public List<SynchroResult> Resas { get; set; }
    }
}
