/*
 * Holds a postal address with optional coordinates, an access description, an address proof file
 * and a computed one-line form.
 */
using System;
using Newtonsoft.Json;

namespace TALNENOR.Models.Entities.Common
{
    public class Address
    {
        /// <summary>
        /// A null Id is left out of serialized JSON, while the other keys follow the serializer's
        /// settings.
        /// </summary>
        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        public string Id { get; set; }

        [JsonProperty("user_id")]
        public string UserId { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("zipCode")]
        public string ZipCode { get; set; }

        [JsonProperty("street")]
        public string Street { get; set; }

        [JsonProperty("streetNumber")]
        public string StreetNumber { get; set; }

        [JsonProperty("latitude")]
        public Double? Latitude { get; set; }

        [JsonProperty("longitude")]
        public Double? Longitude { get; set; }

        [JsonProperty("accessDescription")]
        public string AccessDescription { get; set; }

        [JsonProperty("addressProofFile")]
        public string AddressProofFile { get; set; }

        /// <summary>
        /// The street number and its trailing space appear only when the number is non-empty. For
        /// example, number "5", street S, zip Z and city C give "5 S Z C". A null street, zip or
        /// city still leaves its separating spaces.
        /// </summary>
        [JsonIgnore]
        public string CompleteAddress => (string.IsNullOrEmpty(StreetNumber) ? "" : StreetNumber + " ") + Street + " " + ZipCode + " " + City;
    }
}
