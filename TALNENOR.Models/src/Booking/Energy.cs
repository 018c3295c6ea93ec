/*
 * Holds an energy label with an optional value in kW, plus two display strings derived from them
 * that Json.NET skips.
 */
using Newtonsoft.Json;
using System;

namespace TALNENOR.Models.Entities.Booking
{
    public class Energy
    {
        [JsonProperty("label")]
        public string Label { get; set; }

        [JsonProperty("value")]
        public Double? Value { get; set; }

        [JsonIgnore]
        public string RichLabelText
        {
            get
            {
                return "de " + Label;
            }
        }

        [JsonIgnore]
        public string RichValueText
        {
            get
            {
                // A missing value shows as "- kW". Otherwise the number is formatted with the
                // current culture, e.g. 7.4 gives "7.4 kW" or "7,4 kW".
                if(!Value.HasValue)
                {
                    return "- kW";
                }
                else 
                { 
                    return Value.ToString() + " kW";
                }
            }
        }
    }
}
