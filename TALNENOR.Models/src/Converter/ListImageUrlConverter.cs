/*
 * Reads a JSON array of image URLs into a List<string> and passes each one through
 * ImageUrlConverter.ReplacePlaceHolder. Every return path gives a list rather than null: the list
 * is empty when the token is not an array or its items cannot be read as strings.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TALNENOR.Models.Entities.Converter
{
    public class ListImageUrlConverter : JsonConverter
    {
        /// <summary>
        /// Returns true for any type, so it converts whatever property it is attached to.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return true;
        }
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Loading the whole token consumes the value from the reader, so the reader is past it
            // even when a non-array returns early.
            JToken token = JToken.Load(reader);
            if (token.Type == JTokenType.Array)
            {
                List<string> list;
                try
                {
                    list = token.ToObject<List<string>>();
                }
                catch (System.Exception exception)
                {
                    Console.WriteLine(string.Format("ListImageUrlConverter image array cannot be deserialized {0}", exception));
                    // A failed conversion is logged and gives an empty list rather than partial
                    // results.
                    return new List<string>();
                }
                List<string> fixedUrlList = new List<string>();
                foreach (string url in list)
                {
                    fixedUrlList.Add(ImageUrlConverter.ReplacePlaceHolder(url));
                } 
                return fixedUrlList;
            }

            return new List<string>();
        }

        /// <summary>
        /// Writing hands the value back to the serializer, so URLs are written as stored.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }
    }
}
