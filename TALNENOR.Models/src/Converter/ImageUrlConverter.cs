/*
 * Resolves the "{size}" placeholder in image URLs to a size letter chosen from
 * SystemConstants.ScreenDensity. It does this when reading JSON strings and also when
 * ListImageUrlConverter calls ReplacePlaceHolder directly. Writing emits the URL as currently
 * stored.
 */
using System;
using System.Linq;
using TALNENOR.Models.Constants;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TALNENOR.Models.Entities.Converter
{
    public class ImageUrlConverter : JsonConverter<string>
    {
        private const string SizePlaceHolder = "{size}";
        private const string Low = "l";
        private const string Medium = "m";
        private const string High = "h";

        /// <summary>
        /// Every "{size}" is replaced by the low letter below density 2, the medium letter at
        /// exactly 2 and the high letter above 2. For example, "a_{size}.jpg" at density 3 gives
        /// "a_h.jpg". Null, empty or placeholder-free URLs come back unchanged.
        /// </summary>
        public static string ReplacePlaceHolder(string url, string low = Low, string medium = Medium, string high = High)
        {
            if(!string.IsNullOrEmpty(url) && url.Contains(SizePlaceHolder))
            {
                if (SystemConstants.ScreenDensity < 2)
                {
                    url = url.Replace(SizePlaceHolder, low);
                }
                else if (SystemConstants.ScreenDensity <= 2)
                {
                    url = url.Replace(SizePlaceHolder, medium);
                }
                else
                { 
                    url = url.Replace(SizePlaceHolder, high);
                }
            }

            return url;
        }

        public override string ReadJson(JsonReader reader, Type objectType, string existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // A non-string token, such as a number, gives null.
            return ReplacePlaceHolder(reader.Value as string);
        }

        public override void WriteJson(JsonWriter writer, string value, JsonSerializer serializer)
        {
            writer.WriteValue(value);
        }
    }
}
