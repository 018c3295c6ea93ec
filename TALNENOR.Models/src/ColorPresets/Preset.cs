using System.Collections.Generic;
using Newtonsoft.Json;

namespace TALNENOR.Models.ColorPresets
{
    /// <summary>
    /// A colour preset for the station lights: its name and the colours of its gradient.
    /// </summary>
    public class Preset
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("nameComplete")]
        public string NameComplete { get; set; }

        /// <summary>
        /// Colours in gradient order, as hex text such as "#0BE37B".
        /// </summary>
        [JsonProperty("colors")]
        public List<string> Colors { get; set; }
    }
}
