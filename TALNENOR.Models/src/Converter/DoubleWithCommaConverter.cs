/*
 * Reads doubles that may arrive as JSON numbers or as strings, accepting a comma as the decimal
 * separator. It writes them back as plain numbers.
 */
using Newtonsoft.Json;

namespace TALNENOR.Models.Entities.Converter
{
    public class DoubleWithCommaConverter : JsonConverter<double>
    {

        public override double ReadJson(JsonReader reader, System.Type objectType, double existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var value = reader.Value;
            // Json.NET reports JSON floats as double. Integers come as long and strings as text,
            // and both go through the parse below, e.g. 5 becomes 5 and "12,5" becomes 12.5.
            if(value is double)
            {
                return (double)value;
            }
            double number = 0;
            // Swaps commas for dots before parsing with the invariant culture; a failed parse, or
            // null, gives 0.
            double.TryParse(value?.ToString()?.Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out number);
            return number;
        }

        public override void WriteJson(JsonWriter writer, double value, JsonSerializer serializer)
        {
            writer.WriteValue(value);
        }
    }
}
