// The data file of the server stand-in (seed.json): car parks with their hours, prices and
// stations, the characteristics list and the owners. Read once at start; the state then lives in
// memory.
using Newtonsoft.Json;
using TALNENOR.Models.Entities.Common;

namespace ParkingApi
{
    public class Seed
    {
        [JsonProperty("timeZone")]
        public string TimeZone { get; set; }

        [JsonProperty("characteristics")]
        public List<SeedCharacteristic> Characteristics { get; set; } = new();

        [JsonProperty("parkings")]
        public List<SeedParking> Parkings { get; set; } = new();

        /// <summary>
        /// E-mails of the accounts that the owner portal has made owners; their profiles say so.
        /// </summary>
        [JsonProperty("owners")]
        public List<string> Owners { get; set; } = new();

        public static Seed Load(string path) => JsonConvert.DeserializeObject<Seed>(System.IO.File.ReadAllText(path));
    }

    public class SeedCharacteristic
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// A FilterCharacteristicType member name.
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// A FilterImageName member name.
        /// </summary>
        [JsonProperty("icon")]
        public string Icon { get; set; }
    }

    public class SeedParking
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("picture")]
        public string Picture { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }

        /// <summary>
        /// Highest vehicle allowed, in metres; null means no limit.
        /// </summary>
        [JsonProperty("maxHeight")]
        public double? MaxHeight { get; set; }

        [JsonProperty("isPrivilege")]
        public bool IsPrivilege { get; set; }

        /// <summary>
        /// Unix seconds as a string; a car park whose opening is still ahead is "coming soon".
        /// </summary>
        [JsonProperty("openingDate")]
        public string OpeningDate { get; set; }

        [JsonProperty("characteristics")]
        public List<string> Characteristics { get; set; } = new();

        [JsonProperty("address")]
        public Address Address { get; set; }

        [JsonProperty("publicHours")]
        public List<SeedHours> PublicHours { get; set; } = new();

        [JsonProperty("stations")]
        public List<SeedStation> Stations { get; set; } = new();
    }

    /// <summary>
    /// Opening slots of some weekdays, in the car park's local time; a slot whose end is not after
    /// its start ends on the next day ("00:00"-"00:00" is the whole day). Price is per hour.
    /// </summary>
    public class SeedHours
    {
        [JsonProperty("label")]
        public string Label { get; set; }

        [JsonProperty("days")]
        public List<DayOfWeek> Days { get; set; } = new();

        [JsonProperty("slots")]
        public List<SeedSlot> Slots { get; set; } = new();
    }

    public class SeedSlot
    {
        [JsonProperty("startDate")]
        public string StartDate { get; set; }

        [JsonProperty("endDate")]
        public string EndDate { get; set; }

        [JsonProperty("price")]
        public double Price { get; set; }
    }

    /// <summary>
    /// A charging station; the app scans for "WP_" + the last six hex digits of hardwareId.
    /// </summary>
    public class SeedStation
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("publicId")]
        public string PublicId { get; set; }

        [JsonProperty("hardwareId")]
        public string HardwareId { get; set; }

        /// <summary>
        /// Power allocated to a booking, in kW.
        /// </summary>
        [JsonProperty("power")]
        public double Power { get; set; }

        [JsonProperty("minPower")]
        public double MinPower { get; set; }

        [JsonProperty("maxPower")]
        public double MaxPower { get; set; }

        [JsonProperty("outOfService")]
        public bool OutOfService { get; set; }
    }
}
