using System.Collections.Generic;
using Newtonsoft.Json;

namespace TALNENOR.Models.ColorPresets
{
    /// <summary>
    /// The colour presets offered to the user.
    /// </summary>
    public class PresetsContainer
    {
        [JsonProperty("presets")]
        public List<Preset> Presets { get; set; }
    }
}
