/*
 * Reads a long that may arrive as a number, a string or null, and gives 0 for anything that cannot
 * be parsed.
 */
using Newtonsoft.Json;
using System;

namespace TALNENOR.Models.Entities.Converter
{
    public class NullLongConverter : JsonConverter<long>
    {
        public override long ReadJson(JsonReader reader, Type objectType, long existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var value = reader.Value;
            // JSON integers come boxed as long. A string "42" parses to 42, while null, a float
            // such as 3.5, or other text all give 0.
            if (value is long)
            {
                return (long)value;
            }
            long number = 0;
            long.TryParse(value?.ToString(), out number);
            return number;
        }

        public override void WriteJson(JsonWriter writer, long value, JsonSerializer serializer)
        {
            writer.WriteValue(value);
        }
    }
}
