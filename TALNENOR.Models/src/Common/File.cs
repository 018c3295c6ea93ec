/*
 * Holds a file reference with its name and status. The file itself is kept as a string under the
 * JSON key "file".
 */
using Newtonsoft.Json;

namespace TALNENOR.Models.Entities.Common
{
    public class File
    {
        [JsonProperty("file")]
        public string FileFile { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }
    }
}
