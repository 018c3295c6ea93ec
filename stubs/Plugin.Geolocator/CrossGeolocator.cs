// Stand-in for Plugin.Geolocator (device stand-in): the app reads only whether location is
// available and enabled. Location counts as switched on when the setting TALNENOR_POSITION
// ("lat,lon", the device position also served by the Xamarin.Essentials stand-in) is set, and as
// switched off otherwise, as on a phone whose location service is off.
using System;

namespace Plugin.Geolocator.Abstractions
{
    public interface IGeolocator
    {
        bool IsGeolocationAvailable { get; }
        bool IsGeolocationEnabled { get; }
    }
}

namespace Plugin.Geolocator
{
    using Plugin.Geolocator.Abstractions;

    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; } = new SettingGeolocator();

        sealed class SettingGeolocator : IGeolocator
        {
            public bool IsGeolocationAvailable => true;
            public bool IsGeolocationEnabled => !string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("TALNENOR_POSITION"));
        }
    }
}
