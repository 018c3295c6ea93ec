/*
 * Extends Json.NET's StringEnumConverter so that an enum value which cannot be read is logged to
 * the console and replaced by a default value, instead of aborting the whole deserialization.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TALNENOR.Models.Entities.Converter
{
    public class CustomStringEnumConverter : Newtonsoft.Json.Converters.StringEnumConverter
    {
        public CustomStringEnumConverter() : base() { }

        /// <summary>
        /// Passing true selects camel-case names, false keeps the declared names. The second base
        /// argument allows integer values in the JSON.
        /// </summary>
        public CustomStringEnumConverter(bool camelCaseText) :
            base(camelCaseText ? new Newtonsoft.Json.Serialization.CamelCaseNamingStrategy() : null, true)
        { }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            try
            {
                return base.ReadJson(reader, objectType, existingValue, serializer);
            }
            catch (Exception exception)
            {
                Console.WriteLine("Error while deserialization so default enum value has been set " + exception.ToString());
                // For an enum type this yields its zero value. The exception is swallowed after it
                // is logged.
                return Activator.CreateInstance(objectType);
            }
        }
    }
}
