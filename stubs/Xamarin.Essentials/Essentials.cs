// Stand-in for Xamarin.Essentials (device stand-in for a plain .NET host): permissions are granted;
// the position comes from the setting TALNENOR_POSITION ("lat,lon", none when unset); the network
// from TALNENOR_CONNECTIVITY ("none"/"offline" → no access, else Internet; online when unset), read
// on each access; maps, browser, clipboard and settings calls are written to standard output;
// MainThread runs its work inline; AppInfo comes from the entry assembly.
using System;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }

    public static class Permissions
    {
        public abstract class BasePermission { }
        public class LocationWhenInUse : BasePermission { }

        /// <summary>
        /// Always Granted and never asks anyone, unlike Xamarin.Essentials, where the status
        /// follows the platform's permission state and the user's answer.
        /// </summary>
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() =>
            Task.FromResult(PermissionStatus.Granted);

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() =>
            Task.FromResult(PermissionStatus.Granted);
    }

    public class Location
    {
        public Location() { }
        public Location(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public override string ToString() => FormattableString.Invariant($"{Latitude},{Longitude}");
    }

    public class GeolocationRequest { }

    public static class Geolocation
    {
        /// <summary>
        /// The request is ignored and the answer comes at once from TALNENOR_POSITION, unlike
        /// Xamarin.Essentials, which asks the device's location service.
        /// </summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
        {
            cancelToken.ThrowIfCancellationRequested();
            return Task.FromResult(ReadPosition());
        }

        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(ReadPosition());

        /// <summary>TALNENOR_POSITION as "lat,lon" (or "lat;lon"), invariant culture; null when unset.</summary>
        static Location ReadPosition()
        {
            var setting = Environment.GetEnvironmentVariable("TALNENOR_POSITION");
            if (string.IsNullOrWhiteSpace(setting)) return null;
            var parts = setting.Split(new[] { ',', ';' });
            if (parts.Length == 2
                && double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
                && double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var lon))
                return new Location(lat, lon);
            throw new FormatException($"TALNENOR_POSITION must read \"latitude,longitude\", not \"{setting}\".");
        }
    }

    public enum NavigationMode { None, Default, Bicycling, Driving, Transit, Walking }

    public class MapLaunchOptions
    {
        public string Name { get; set; }
        public NavigationMode NavigationMode { get; set; }
    }

    public static class Map
    {
        public static Task OpenAsync(Location location, MapLaunchOptions options)
        {
            Console.WriteLine($"[maps] {options?.Name} at {location} ({options?.NavigationMode ?? NavigationMode.None})");
            return Task.CompletedTask;
        }
    }

    public enum BrowserLaunchMode { SystemPreferred, External }

    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            Console.WriteLine($"[browser] {uri}");
            return Task.CompletedTask;
        }
    }

    public static class Clipboard
    {
        public static Task SetTextAsync(string text)
        {
            Console.WriteLine($"[clipboard] {text}");
            return Task.CompletedTask;
        }
    }

    public static class MainThread
    {
        /// <summary>
        /// The action runs at once on the calling thread, even a background one, where
        /// Xamarin.Essentials moves it to the UI thread.
        /// </summary>
        public static void BeginInvokeOnMainThread(Action action) => action();

        public static Task InvokeOnMainThreadAsync(Action action)
        {
            try
            {
                action();
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                return Task.FromException(e);
            }
        }
    }

    public static class AppInfo
    {
        /// <summary>
        /// With no entry assembly this gives 1.0.0 and "0"; a version of fewer than four parts has
        /// Revision -1, which BuildString shows as "0".
        /// </summary>
        static Version Version => Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(1, 0, 0, 0);

        /// <summary>Major.Minor.Build of the entry assembly.</summary>
        public static string VersionString => Version.ToString(3);

        /// <summary>Revision of the entry assembly.</summary>
        public static string BuildString => Math.Max(0, Version.Revision).ToString(CultureInfo.InvariantCulture);

        public static void ShowSettingsUI() => Console.WriteLine("[settings] app settings page");
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string name;
        DevicePlatform(string name) => this.name = name;

        public static DevicePlatform Unknown { get; } = new DevicePlatform("Unknown");
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public bool Equals(DevicePlatform other) => string.Equals(name ?? "Unknown", other.name ?? "Unknown");
        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);
        public override int GetHashCode() => (name ?? "Unknown").GetHashCode();
        public override string ToString() => name ?? "Unknown";
        public static bool operator ==(DevicePlatform a, DevicePlatform b) => a.Equals(b);
        public static bool operator !=(DevicePlatform a, DevicePlatform b) => !a.Equals(b);
    }

    public static class DeviceInfo
    {
        /// <summary>A console host is no phone platform.</summary>
        public static DevicePlatform Platform => DevicePlatform.Unknown;
    }

    public static class ColorConverters
    {
        /// <summary>"#RGB", "#ARGB", "#RRGGBB" or "#AARRGGBB" (the '#' is optional).</summary>
        public static Color FromHex(string hex)
        {
            var h = (hex ?? "").Trim().TrimStart('#');
            if (h.Length == 3 || h.Length == 4)
                h = string.Concat(Array.ConvertAll(h.ToCharArray(), c => new string(c, 2)));
            if (h.Length == 6) h = "FF" + h;
            if (h.Length != 8 || !uint.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var argb))
                throw new FormatException($"\"{hex}\" is not a hex colour.");
            return Color.FromArgb(unchecked((int)argb));
        }
    }

    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access) => NetworkAccess = access;
        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        /// <summary>TALNENOR_CONNECTIVITY read on each access: a NetworkAccess name or "offline"; Internet when unset or unknown.</summary>
        public static NetworkAccess NetworkAccess
        {
            get
            {
                var setting = Environment.GetEnvironmentVariable("TALNENOR_CONNECTIVITY")?.Trim();
                if (string.IsNullOrEmpty(setting)) return NetworkAccess.Internet;
                if (setting.Equals("offline", StringComparison.OrdinalIgnoreCase)) return NetworkAccess.None;
                return Enum.TryParse(setting, true, out NetworkAccess access) && Enum.IsDefined(access) ? access : NetworkAccess.Internet;
            }
        }

        /// <summary>
        /// Raised only by RaiseConnectivityChanged and never when the setting alone changes, unlike
        /// Xamarin.Essentials, which raises it on the platform's own network changes.
        /// </summary>
        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        /// <summary>For a host or test that has changed TALNENOR_CONNECTIVITY: tells the listeners.</summary>
        public static void RaiseConnectivityChanged() =>
            ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(NetworkAccess));
    }
}
