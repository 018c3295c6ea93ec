using Newtonsoft.Json;

namespace TALNENOR.Models.Entities.Parkings
{
    /// <summary>
    /// Lowest and highest charging power of a car park's stations, in kW.
    /// </summary>
    public class EnergyRange
    {
        [JsonProperty("min")]
        public double Min { get; set; }

        [JsonProperty("max")]
        public double Max { get; set; }
    }
}
