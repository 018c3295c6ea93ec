/*
 * Runs the app's startup load when the view appears, then closes itself and hands the caller a
 * BoolParam. ViewAppeared first gets the push token and subscribes if a push handler is
 * registered. It then loads the user position and refreshes the token and bookings for a logged
 * user. It also loads the filter characteristics, the nearest parkings and the last car used, and
 * finally retries offline checkout synchronisations. Only the nearest-parkings load decides the
 * value returned. Other failures are left to each step's own error handling, and any exception
 * closes with false.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TALNENOR.Content.Translations;
using TALNENOR.Interop.Handlers;
using TALNENOR.Interop.Logics;
using TALNENOR.Logic.Services;
using TALNENOR.Models.Common;
using TALNENOR.Models.Diagnostics;
using TALNENOR.Models.Entities.Common;
using TALNENOR.Models.Entities.Parkings;
using TALNENOR.Models.Enum;
using TALNENOR.ViewModels.Extensions;
using TALNENOR.ViewModels.Helpers;
using TALNENOR.ViewModels.ViewModels.Base;

namespace TALNENOR.ViewModels.ViewModels.Common
{
    /// <summary>
    /// The caller receives the BoolParam passed to NavigationService.Close, which is true only when
    /// the parkings list loaded.
    /// </summary>
    public class LoadingViewModel : BaseViewModel, MvvmCross.ViewModels.IMvxViewModelResult<BoolParam>
    {
        /// <summary>
        /// Receives ParkingPreviews from LoadNearestParkings, so later screens read the list
        /// fetched here.
        /// </summary>
        private readonly IParkingLogic parkingLogic;
        private readonly IUserLogic userLogic;

        public LoadingViewModel(IUserLogic userLogic, IParkingLogic parkingLogic)
        {
            this.parkingLogic = parkingLogic;
            this.userLogic = userLogic;
        }

        /// <summary>
        /// async void: the exception handler below is the only thing that catches failures in this
        /// chain, the push token lookup included.
        /// </summary>
        public override async void ViewAppeared()
        {
            base.ViewAppeared();
            // Stays null when no push handler is registered or it returns no token. A logged-in
            // user still gets UpdateFCMToken called, with null.
            string fcmToken = null;
            try
            {
                if (MvvmCross.Mvx.IoCProvider.TryResolve<IPushNotificationsHandler>(out IPushNotificationsHandler pushNotificationsHandler))
                {
                    fcmToken = pushNotificationsHandler.GetFCMToken();
                    Console.WriteLine("[Firebase] FCM Token " + (fcmToken != null ? "received" : "missing"));
                    if (fcmToken != null)
                    {
                        await pushNotificationsHandler.Subscribe();
                    }
                }

                using (DebugProcessTimer processTimer = new DebugProcessTimer("Loading Total ellapsed time"))
                {
                    bool parkingsResult = false;
                    // Must run before LoadNearestParkings, because it sets the UserPosition that
                    // centres the parkings query.
                    await LoadUserPosition();

                    bool result = userLogic.IsUserLogged ? await UpdateFCMToken(fcmToken) : true;

                    bool getFilterCharacteristic =
                        (await parkingLogic.GetFilterCharacteristic()).IsSuccess;

                    // IsUserLogged is read again here, after UpdateFCMToken may have called LogOut
                    // on a 401.
                    result = userLogic.IsUserLogged ? await LoadBookings() : true;

                    // parkingsResult is taken only from this call, so booking or token failures do
                    // not change what the caller receives.
                    result = await LoadNearestParkings();
                    parkingsResult = result;
                    await userLogic.GetLastCarUsed();
                    await HandlePendingCheckoutCase();
                    await Task.Delay(100);

                    await NavigationService.Close(this, new BoolParam(parkingsResult));
                    return;
                }
            }
            catch (Exception ex)
            {
                // Any exception ends here, including one from the token lookup or Subscribe.
                // Closing with false still gives the waiting caller a result.
                await NavigationService.Close(this, new BoolParam(false));
            }
        }

        /// <summary>
        /// Keeps the previous UserPosition when the location call reports failure. It passes false
        /// to LocationHandler.LoadUserPosition.
        /// </summary>
        private async Task<bool> LoadUserPosition()
        {
            (bool locationStatus, Coordinates coordinates)
                = await LocationHandler.LoadUserPosition(false);

            if (locationStatus)
            {
                userLogic.UserPosition = coordinates;
            }

            return locationStatus;
        }

        /// <summary>
        /// Centres the query on the user when a position is known, else on the configured default
        /// map point. It queries the default start–end window, converted to local date strings,
        /// within the configured radius.
        /// </summary>
        private async Task<bool> LoadNearestParkings()
        {
            double latitude = userLogic.HasUserPosition ? userLogic.UserPosition.Latitude : ConfigurationProvider.DefaultMapGeolocationLatitude;
            double longitude = userLogic.HasUserPosition ? userLogic.UserPosition.Longitude : ConfigurationProvider.DefaultMapGeolocationLongitude;

            var startDate = DateHelper.ToLocalDateString(DateHelper.GetDefaultStartDateTime());
            var endDate = DateHelper.ToLocalDateString(DateHelper.GetDefaultEndDateTime());

            GetParkingsParameters parameters = new GetParkingsParameters
            {

                Latitude = latitude,
                Longitude = longitude,
                StartDate = startDate,
                EndDate = endDate,
                Radius = ConfigurationProvider.MapParkingsRadius
            };

            var response = await parkingLogic.GetParkings(parameters, userLogic?.FBUserId);
            if (response.IsSuccess)
            {
                // If Results is null, ParkingPreviews becomes null even though the call succeeded.
                parkingLogic.ParkingPreviews = response.Results?.Parkings;
                return true;
            }
            else
            {
                // On failure the generic error handling runs and a general error toast is also
                // shown.
                response.HandleGenericErrors();
                DialogHelper.ShowErrorToast(Resources.Error_General_Message);
                return false;
            }
        }

        /// <summary>
        /// Asks for favourites over the default start–end window with true as the third argument.
        /// The result reports success only and no list is stored here.
        /// </summary>
        private async Task<bool> LoadFavorites()
        {
            var result = await userLogic.GetFavorites(DateHelper.GetDefaultStartDateTime(),
                    DateHelper.GetDefaultEndDateTime(), true);
            if (result.IsSuccess)
            {
                return true;
            }
            else
            {
                result.HandleGenericErrors();
                return false;
            }
        }

        private async Task<bool> LoadBookings()
        {
            var pendingResult = await userLogic.GetPendingBookings();
            var toComeResult = await userLogic.GetNearestToComeBookings();
            // Each list, and its cache entry, is replaced only when its call succeeded, so a failed
            // call keeps the one stored before. The old entry is removed before saving so the cache
            // holds only this load's list.
            if (pendingResult.IsSuccess)
            {
                userLogic.PendingBookings = pendingResult.Results?.Parkings;
                CacheHandler.RemoveCache<List<TALNENOR.Models.Entities.Booking.BookingPreview>>(CacheKeys.UserBookings);
                await CacheHandler.Save(CacheKeys.UserBookings, userLogic.PendingBookings);
            }
            else
            {
                pendingResult.HandleGenericErrors();
            }

            if (toComeResult.IsSuccess)
            {
                userLogic.ToComeBookings = toComeResult.Results?.Parkings;
                CacheHandler.RemoveCache<List<TALNENOR.Models.Entities.Booking.BookingPreview>>(CacheKeys.ComingSoonUserBookings);
                await CacheHandler.Save(CacheKeys.ComingSoonUserBookings, userLogic.ToComeBookings);
            }
            else
            {
                toComeResult.HandleGenericErrors();
            }

            return pendingResult.IsSuccess && toComeResult.IsSuccess;
        }

        /// <summary>
        /// Patches the token and returns the call's success flag. A failure whose result code is
        /// 401 logs the user out and shows the expired-token toast.
        /// </summary>
        private async Task<bool> UpdateFCMToken(string fcmToken)
        {
            var response = await userLogic.PatchFCMToken(fcmToken);
            if (!response.IsSuccess && response != null)
            {
                if (response.Results?.Code == 401)
                {
                    Console.WriteLine("UpdateFCMToken Log out user");
                    userLogic.LogOut();
                    DialogHelper.ShowErrorToast(Resources.ExpiredToken_Toast_Message);
                }
            }
            return response.IsSuccess;
        }

        /// <summary>
        /// First saves the public IP to the cache when one was fetched. It then tries to upload
        /// each cached offline checkout container.
        /// </summary>
        private async Task HandlePendingCheckoutCase()
        {
            var ip =
                await PublicIPFetcher.GetPublicIP();

            if (!string.IsNullOrEmpty(ip))
            {
                await CacheHandler.Save<string>(CacheKeys.ConnectionIP, ip);
            }

            var cache = await CacheHandler.Get<List<Models.Bluetooth.OfflineSynchroDataContainer>>(CacheKeys.PendingCheckoutSynchro);
            if (cache?.Count > 0)
            {
                // Resolves IParkingLogic from the IoC container instead of using the field. If
                // resolution fails or no user is logged in, the cached list is left as it was.
                if (MvvmCross.Mvx.IoCProvider.TryResolve<IParkingLogic>(out IParkingLogic parkingLogic))
                {
                    if (userLogic.IsUserLogged)
                    {
                        var failed = new List<Models.Bluetooth.OfflineSynchroDataContainer>();
                        foreach (var container in cache)
                        {
                            var response = await parkingLogic.PostSynchroResults(userLogic.FBUserToken,
                                container.ParkingId, container.StationId, container.CheckoutBodies);

                            // Failed uploads are logged and kept in the cache below, so the next
                            // load retries them.
                            if (!response.IsSuccess)
                            {
                                Console.WriteLine(response.FormattedErrorMessages);
                                failed.Add(container);
                            }
                        }

                        // For example, with three cached containers and one failed upload, the
                        // cache is overwritten with a list of just that one. If all three succeed,
                        // the key is removed.
                        if (failed.Count > 0)
                        {
                            await CacheHandler.Save(CacheKeys.PendingCheckoutSynchro, failed);
                        }
                        else
                        {
                            await CacheHandler.RemoveCache<List<Models.Bluetooth.OfflineSynchroDataContainer>>(CacheKeys.PendingCheckoutSynchro);
                        }
                    }
                }

            }
        }
    }
}
