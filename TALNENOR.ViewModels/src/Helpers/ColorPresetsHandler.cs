using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TALNENOR.Models.ColorPresets;
using TALNENOR.Models.Enum;
using Newtonsoft.Json;

namespace TALNENOR.ViewModels.Helpers
{
    /// <summary>
    /// Colour presets of the station lights. The presets ship with the app in
    /// Configuration/presets.json, embedded in this assembly; the chosen favourite is cached.
    /// </summary>
    public static class ColorPresetsHandler
    {
        private const string ResourceName = "TALNENOR.ViewModels.Configuration.presets.json";

        private static PresetsContainer shippedPresets;

        /// <summary>
        /// Fills the cached presets when they are missing, then returns the cached favourite, or
        /// the default preset when none was chosen.
        /// </summary>
        public static async Task<Preset> GetFavoriteColorPreset()
        {
            PresetsContainer presets = await CacheHandler.Get<PresetsContainer>(CacheKeys.ColorPresets);
            if (!(presets?.Presets?.Count > 0))
            {
                await CacheHandler.Save(CacheKeys.ColorPresets, GetShippedPresets());
            }

            return await CacheHandler.Get<Preset>(CacheKeys.FavoriteColorPreset) ?? GetDefaultPreset();
        }

        /// <summary>
        /// The first shipped preset.
        /// </summary>
        public static Preset GetDefaultPreset() => GetShippedPresets().Presets?.FirstOrDefault();

        /// <summary>
        /// The preset colours as hex digits without '#', followed by "00", the layout of the
        /// default animation data.
        /// </summary>
        public static string FormatPresetColorsForBLE(Preset preset) =>
            string.Concat(preset?.Colors?.Select(c => c.TrimStart('#')) ?? Enumerable.Empty<string>()) + "00";

        private static PresetsContainer GetShippedPresets()
        {
            if (shippedPresets == null)
            {
                using (Stream stream = typeof(ColorPresetsHandler).Assembly.GetManifestResourceStream(ResourceName))
                using (var reader = new StreamReader(stream))
                {
                    shippedPresets = JsonConvert.DeserializeObject<PresetsContainer>(reader.ReadToEnd());
                }
            }

            return shippedPresets;
        }
    }
}
