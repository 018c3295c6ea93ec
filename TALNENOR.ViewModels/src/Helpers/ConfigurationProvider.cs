using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace TALNENOR.ViewModels.Helpers
{
    /// <summary>
    /// App settings read by Load from Configuration/configuration.json, embedded in this assembly.
    /// Until Load succeeds, and for any value the file leaves out, the defaults below apply.
    /// </summary>
    public static class ConfigurationProvider
    {
        private const string ResourceName = "TALNENOR.ViewModels.Configuration.configuration.json";

        private static Settings settings = new Settings();

        public static bool HasConfiguration { get; private set; }

        public static double DefaultMapGeolocationLatitude => settings.DefaultMapGeolocationLatitude;

        public static double DefaultMapGeolocationLongitude => settings.DefaultMapGeolocationLongitude;

        /// <summary>
        /// Search radius of the parkings around the map centre, in kilometres.
        /// </summary>
        public static double MapParkingsRadius => settings.MapParkingsRadius;

        /// <summary>
        /// Step of the date pickers, in minutes.
        /// </summary>
        public static long MapPickerMinutesGapBetweenTwoDates => settings.MapPickerMinutesGapBetweenTwoDates;

        /// <summary>
        /// Default length of a booking, in minutes.
        /// </summary>
        public static long MapPickerEndTimeOffsetFromStartTime => settings.MapPickerEndTimeOffsetFromStartTime;

        /// <summary>
        /// How far ahead a date can be picked, in days.
        /// </summary>
        public static long MapPickerUpperLimit => settings.MapPickerUpperLimit;

        /// <summary>
        /// Bluetooth scan timeout, in milliseconds.
        /// </summary>
        public static long Timeout_Ble_Scan => settings.Timeout_Ble_Scan;

        public static async Task Load()
        {
            try
            {
                using (Stream stream = typeof(ConfigurationProvider).Assembly.GetManifestResourceStream(ResourceName))
                using (var reader = new StreamReader(stream))
                {
                    settings = JsonConvert.DeserializeObject<Settings>(await reader.ReadToEndAsync()) ?? new Settings();
                    HasConfiguration = true;
                }
            }
            catch (Exception ex)
            {
                // The defaults stay in place.
                Console.WriteLine($"[ConfigurationProvider] Load failed {ex.Message}");
            }
        }

        private class Settings
        {
            public double DefaultMapGeolocationLatitude { get; set; } = 48.8566;
            public double DefaultMapGeolocationLongitude { get; set; } = 2.3522;
            public double MapParkingsRadius { get; set; } = 10;
            public long MapPickerMinutesGapBetweenTwoDates { get; set; } = 15;
            public long MapPickerEndTimeOffsetFromStartTime { get; set; } = 60;
            public long MapPickerUpperLimit { get; set; } = 30;
            public long Timeout_Ble_Scan { get; set; } = 10000;
        }
    }
}
