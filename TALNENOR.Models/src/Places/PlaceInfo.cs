using Newtonsoft.Json;

namespace TALNENOR.Models.Places
{
    /// <summary>
    /// A place found by the map search, known by its description and place id.
    /// </summary>
    public class PlaceInfo
    {
        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("placeId")]
        public string PlaceId { get; set; }
    }
}
