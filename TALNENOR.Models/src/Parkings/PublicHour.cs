/*
 * Groups a labelled list of Slot entries under an identifier, with each slot carrying its own
 * dates and price.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TALNENOR.Models.Entities.Parkings
{
    public class PublicHour
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("label")]
        public string Label { get; set; }

        [JsonProperty("slots")]
        public List<Slot> Slots { get; set; }
    }
}
