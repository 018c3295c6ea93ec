/*
 * Reads the device position and can prompt the user when location is unavailable. LoadUserPosition
 * checks the permission, then the geolocator's availability, then asks Xamarin.Essentials for a
 * fresh fix, falling back to the last known location. It returns (true, coordinates) on success
 * and (false, null) otherwise. With askUserIfNeeded set, it shows ShowDialogGeoloc when location
 * services are off and ShowDialogSetting when permission is missing.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using TALNENOR.Content.Translations;
using TALNENOR.Models.Common;
using MvvmCross;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Xamarin.Essentials;

namespace TALNENOR.ViewModels.Helpers
{
    public static class LocationHandler
    {
        const int _timeBeforeAbortSearchLocation = 2500;

        /// <summary>
        /// Get the user's position when asked.
        /// </summary>
        /// <returns>The user position process.</returns>
        public static async Task<(bool, Coordinates)> LoadUserPosition(bool askUserIfNeeded = false)
        {
            var cancellationTokenSource = new CancellationTokenSource();
            // The 2500 ms countdown starts here. The permission and availability checks run before
            // GetLocationAsync, so the location request only gets whatever time is left.
            cancellationTokenSource.CancelAfter(_timeBeforeAbortSearchLocation);

            (bool, Coordinates) result = (false, null);

            try
            {
                var status = await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>();
                // Disabled is treated like Granted, so the geolocator checks still run for it.
                if (status == Xamarin.Essentials.PermissionStatus.Granted || status == Xamarin.Essentials.PermissionStatus.Disabled)
                {
                    IGeolocator locator = CrossGeolocator.Current;

                    if (locator.IsGeolocationAvailable && locator.IsGeolocationEnabled)
                    {
                        var position = await Geolocation.GetLocationAsync(new GeolocationRequest(), cancellationTokenSource.Token);
                        // A null fresh fix falls back to the last known location. If that is null
                        // too, the result stays (false, null).
                        if (position == null)
                        {
                            position = await Geolocation.GetLastKnownLocationAsync();
                        }

                        if (position != null)
                        {
                            result.Item2 = new Coordinates
                            {
                                Latitude = position.Latitude,
                                Longitude = position.Longitude
                            };
                            result.Item1 = true;
                        }
                    }
                    else if (askUserIfNeeded)
                    {
                        // The alert is not awaited; the method returns (false, null) as soon as
                        // the alert is shown.
                        ShowDialogGeoloc();
                        return result;
                    }
                }
                else if (askUserIfNeeded)
                {
                    // After the settings prompt closes, this call still returns (false, null).
                    // Another call is needed once permission has been granted.
                    await ShowDialogSetting();
                }
            }
            catch (Exception ex)
            {
                // Any exception from the permission, availability or location calls is logged and
                // reported as (false, null).
                Console.WriteLine($"Warning UserLocation {ex} ");
                return result;
            }

            return result;
        }

        /// <summary>
        /// Shows the dialog geoloc.
        /// </summary>
        public static void ShowDialogGeoloc()
        {
            if (Mvx.IoCProvider.TryResolve(out IUserDialogs iUserDialogs))
            {
                var config = new AlertConfig()
                {
                    Message = Resources.Location_PhoneLocationDisabled_Toast,
                };

                iUserDialogs.Alert(config);
            }
        }

        public static async Task ShowDialogSetting()
        {
            // Nothing is shown if no IUserDialogs is registered.
            if (Mvx.IoCProvider.TryResolve(out IUserDialogs iUserDialogs))
            {
                var config = new ConfirmConfig()
                {
                    Title = Resources.Location_NoPermission_Title,
                    Message = Resources.Location_NoPermission_Message,
                    OkText = Resources.Location_NoPermission_Ok,
                    CancelText = Resources.Location_NoPermission_Cancel,
                };

                if (await iUserDialogs.ConfirmAsync(config))
                {
                    try
                    {
                        // Opens the app's system settings page only when the user confirms. Errors
                        // from it are logged and swallowed.
                        AppInfo.ShowSettingsUI();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"Access to settings error {ex}");
                    }
                }
            }
        }
    }
}
