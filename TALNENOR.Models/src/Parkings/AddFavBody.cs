using Newtonsoft.Json;

namespace TALNENOR.Models.Entities.Parkings
{
    /// <summary>
    /// Body that adds a car park to the user's favourites.
    /// </summary>
    public class AddFavBody
    {
        [JsonProperty("parkingId")]
        public string ParkingId { get; set; }
    }
}
