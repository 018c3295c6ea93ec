/*
 * Lists the logged-in user's favorite parkings for the date window chosen in a shared date/time
 * picker, and opens a parking's details along with its distance from the user. Load subscribes to
 * the picker's change notices and fetches the list. After that, a change of window or a
 * pull-to-refresh calls LoadFavoriteList, which records the window it requests in oldStartDateTime
 * and oldEndDateTime. Setting Favorites keeps HasFavorite in step with the list. A failed
 * favorites request shows a toast and leaves the current list unchanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Acr.UserDialogs;
using TALNENOR.Content.Translations;
using TALNENOR.Interop.Logics;
using TALNENOR.Models.Common;
using TALNENOR.Models.Entities.Parkings;
using TALNENOR.Models.Enum;
using TALNENOR.Models.Messages;
using TALNENOR.ViewModels.Extensions;
using TALNENOR.ViewModels.Helpers;
using TALNENOR.ViewModels.Parameters;
using TALNENOR.ViewModels.ViewModels.Base;
using TALNENOR.ViewModels.ViewModels.Common;
using TALNENOR.ViewModels.ViewModels.Onboarding;
using TALNENOR.ViewModels.ViewModels.Parkings;
using GeoCoordinatePortable;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using Refit.Insane.PowerPack.Data;

namespace TALNENOR.ViewModels.ViewModels.Home
{
    public class FavoritesViewModel : BaseWithDatePickerViewModel, IManualLoadingViewModel
    {
        /// <summary>
        /// Distances above this many meters are shown in kilometers with one decimal place.
        /// </summary>
        private const int MaxDistanceInMeters = 1000;
        private readonly IUserLogic userLogic;
        private readonly IParkingLogic parkingLogic;
        private readonly IUserDialogs userDialogs;
        private MvxAsyncCommand<ParkingPreview> clickFavoriteCommand;
        private MvxCommand noParkingSearchCommand;
        private IMvxAsyncCommand refreshCommand;
        private List<ParkingPreview> favorites;
        /// <summary>
        /// Starts as true, so HasFavorite reads true until Favorites is first assigned.
        /// </summary>
        private bool hasFavorite = true;
        /// <summary>
        /// Window of the last request. It is compared with the picker's current window to tell a
        /// real date change apart from other picker notices.
        /// </summary>
        private DateTime oldStartDateTime;
        private DateTime oldEndDateTime;
        private bool isRefreshing;

        public MvxAsyncCommand<ParkingPreview> ClickFavoriteCommand => clickFavoriteCommand ?? (clickFavoriteCommand = new MvxAsyncCommand<ParkingPreview>(ClickFavoriteCommandExecute));

        public MvxCommand NoParkingSearchCommand => noParkingSearchCommand ?? (noParkingSearchCommand = new MvxCommand(NoParkingSearchCommandExecute));

        public IMvxAsyncCommand RefreshCommand => refreshCommand ?? (refreshCommand = new MvxAsyncCommand(RefreshCommandExecute));

        public virtual bool IsRefreshing
        {
            get => isRefreshing;
            set => SetProperty(ref isRefreshing, value);
        }

        public List<ParkingPreview> Favorites
        {
            get => favorites;
            set
            {
                SetProperty(ref favorites, value);
                // Null and empty lists both give false: the null-conditional yields null, and null
                // > 0 is false.
                if (value?.Count > 0)
                {
                    HasFavorite = true;
                }
                else
                {
                    HasFavorite = false;
                }
            }
        }

        public bool HasFavorite
        {
            get => hasFavorite;
            set => SetProperty(ref hasFavorite, value);
        }

        public FavoritesViewModel(IUserLogic userLogic, IParkingLogic parkingLogic, IUserDialogs userDialogs)
        {
            this.userDialogs = userDialogs;
            this.userLogic = userLogic;
            this.parkingLogic = parkingLogic;

            DateTimePickerDataContext.EditMode = true;
        }

        public async Task Load()
        {
            if (!userLogic.IsUserLogged)
            {
                return;
            }

            // Removing the handler before adding it keeps exactly one handler attached when Load
            // runs more than once.
            DateTimePickerDataContext.PropertyChanged -= DateTimePickerDataContextPropertyChanged;
            DateTimePickerDataContext.PropertyChanged += DateTimePickerDataContextPropertyChanged;

            oldStartDateTime = DateTimePickerDataContext.DateFilterStart;
            oldEndDateTime = DateTimePickerDataContext.DateFilterEnd;

            using (StartBusyContext())
            {
                var favoritesResponse = await userLogic.GetFavorites(DateTimePickerDataContext.DateFilterStart,
                                                                     DateTimePickerDataContext.DateFilterEnd, false);

                // Returning inside the using block still disposes the busy context, so the
                // indicator is cleared on error too.
                if (!favoritesResponse.IsSuccess)
                {
                    DialogHelper.ShowErrorToast(favoritesResponse.FormattedErrorMessages);
                    return;
                }

                Favorites = favoritesResponse.Results;
            }
        }

        private async Task ClickFavoriteCommandExecute(ParkingPreview parkingPreview)
        {
            // Stays "0" when the user position, the parking coordinates or either converted
            // coordinate is missing.
            string distance = "0";
            if (userLogic.UserPosition != null
                && parkingPreview.HasCoordinates())
            {
                GeoCoordinate currentCoordinates = userLogic.UserPosition.ToGeoCoordinate();
                GeoCoordinate parkingCoordinate = parkingPreview.ToCoordinates()?.ToGeoCoordinate();
                if (currentCoordinates != null
                    && parkingCoordinate != null)
                {
                    // GetDistanceTo gives meters. For example, 1234.4 rounds to 1234, which is
                    // above 1000, so 1234 / 1000 = 1.234 rounds to "1.2 km". Exactly 1000 stays
                    // "1000 m".
                    var distanceInMeters = Math.Round(currentCoordinates.GetDistanceTo(parkingCoordinate));
                    distance = distanceInMeters + " m";
                    if (distanceInMeters > MaxDistanceInMeters)
                    {
                        distance = $"{(Math.Round(distanceInMeters / 1000, 1))} km";
                    }
                }
            }

            // The picker context object itself is passed, so the details page receives the same
            // window instance this list uses.
            var parameters = new ParkingDetailsParameters
                             {
                                 DateTimePickerDataContext = DateTimePickerDataContext,
                                 ChoosenParking = parkingPreview,
                                 DistanceFromParking = distance
                             };

            await NavigationService.Navigate<ParkingDetailsViewModel, ParkingDetailsParameters>(parameters);
        }

        private async void DateTimePickerDataContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The picker raises PropertyChanged for every property. Only its DateChanged notice,
            // once both ends are set, with a change to the start or end of the window triggers a
            // reload.
            if (e.PropertyName == nameof(DateTimePickerDataContext.DateChanged)
                && (oldStartDateTime != DateTimePickerDataContext.DateFilterStart
                    || oldEndDateTime != DateTimePickerDataContext.DateFilterEnd))
            {
                using (StartBusyContext())
                {
                    await LoadFavoriteList();
                }
            }
        }

        private void NoParkingSearchCommandExecute()
        {
            // Asks, through the messenger, for the tab bar to switch to the map tab.
            Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new ChangeTabBarPageMessage(this, TabPage.Map));
        }

        private async Task RefreshCommandExecute()
        {
            // IsRefreshing brackets the reload so a bound refresh indicator covers it. Unlike the
            // other reloads, no busy context is used here.
            IsRefreshing = true;
            await LoadFavoriteList();
            IsRefreshing = false;
        }

        private async Task LoadFavoriteList()
        {
            // Recorded before the request, so later notices are compared against the window last
            // requested, whether or not the request succeeds.
            oldStartDateTime = DateTimePickerDataContext.DateFilterStart;
            oldEndDateTime = DateTimePickerDataContext.DateFilterEnd;
            var favoritesResponse = await userLogic.GetFavorites(oldStartDateTime.ToLocalDateString(), oldEndDateTime.ToLocalDateString(), false);

            if (!favoritesResponse.IsSuccess)
            {
                DialogHelper.ShowErrorToast(favoritesResponse.FormattedErrorMessages);
                return;
            }

            Favorites = favoritesResponse.Results;
        }
    }
}
