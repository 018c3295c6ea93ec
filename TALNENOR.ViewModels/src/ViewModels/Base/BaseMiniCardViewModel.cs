/*
 * Base for a small parking card. It holds the shown ParkingPreview, texts derived from it, and
 * commands to toggle favorite, start booking, open the booking screen and launch driving
 * directions. Setting CurrentParking refreshes the derived texts and re-checks whether booking is
 * allowed. Booking takes two steps: BookingCommand checks prerequisites and shows the booking
 * layer, then NavigateToBookingCommand opens BookingViewModel with the parking and a new date
 * context built from the picker's start and end. Favorite toggling changes the UI first and
 * reverts if the server call fails.
 */
using TALNENOR.Models.Entities;
using TALNENOR.Models.Entities.Parkings;
using TALNENOR.ViewModels.Extensions;
using TALNENOR.ViewModels.ViewModels.Common;
using TALNENOR.ViewModels.ViewModels.Common.Modal;
using TALNENOR.ViewModels.Parameters;
using System.Threading.Tasks;
using MvvmCross.Commands;
using TALNENOR.Interop.Logics;
using TALNENOR.Interop.Handlers;
using TALNENOR.ViewModels.Helpers;
using Translations = TALNENOR.Content.Translations.Resources;
using MvvmCross;
using MvvmCross.Core;
using Xamarin.Essentials;
using System;
using TALNENOR.Models.Extensions;

namespace TALNENOR.ViewModels.ViewModels.Base
{
    public abstract class BaseMiniCardViewModel 
        : BaseWithDatePickerViewModel
        , IBooking
        , IWithDatePicker
    {
        private readonly IUserFavoritesLogic favoritesLogic;

        protected BaseMiniCardViewModel(
            IParkingLogic parkingLogic,
            INavigationHandler navigationHandler,
            IUserFavoritesLogic favoritesLogic)
        {
            ParkingLogic = parkingLogic;
            NavigationHandler = navigationHandler;
            this.favoritesLogic = favoritesLogic;
        }

        protected IParkingLogic ParkingLogic { get; private set; }

        protected INavigationHandler NavigationHandler { get; private set; }

        private MvxCommand distanceNavigationCommand;
        public MvxCommand DistanceNavigationCommand => distanceNavigationCommand ?? (distanceNavigationCommand = new MvxCommand(DistanceNavigationCommandExecute));

        private MvxAsyncCommand bookingCommand;
        public MvxAsyncCommand BookingCommand => bookingCommand ?? (bookingCommand = new MvxAsyncCommand(BookingCommandExecute, BookingCommandCanExecute));

        private MvxAsyncCommand clickOnFavoriteCommand;
        public MvxAsyncCommand ClickOnFavoriteCommand => clickOnFavoriteCommand ?? (clickOnFavoriteCommand = new MvxAsyncCommand(ClickOnFavoriteCommandExecute));

        private MvxAsyncCommand navigateToBookingCommand;
        public MvxAsyncCommand NavigateToBookingCommand => navigateToBookingCommand ?? (navigateToBookingCommand = new MvxAsyncCommand(NavigateToBookingCommandExecute));



        /// <summary>
        /// These return an empty string when no parking is set, so bound labels never receive null.
        /// </summary>
        public string AddressStreet => CurrentParking?.AddressStreet ?? "";
        public string AddressCity => CurrentParking?.AddressCity ?? "";
        public string Price => CurrentParking?.LabelPrice ?? "";

        private ParkingPreview currentParking;
        public ParkingPreview CurrentParking
        {
            get => currentParking;
            set
            {
                // The derived texts have no backing fields, so their changes are raised by hand
                // whenever the parking changes.
                SetProperty(ref currentParking, value);
                RaisePropertyChanged(() => Price);
                RaisePropertyChanged(() => AddressCity);
                RaisePropertyChanged(() => AddressStreet);
                // Booking availability depends on the parking and its status, so the command is
                // re-evaluated with it.
                BookingCommand.RaiseCanExecuteChanged();
            }
        }

        private string distanceFromParking;
        public string DistanceFromParking
        {
            get => distanceFromParking;
            set => SetProperty(ref distanceFromParking, value);
        }

        private bool shouldDisplayBookingLayer = false;
        public bool ShouldDisplayBookingLayer
        {
            get => shouldDisplayBookingLayer;
            set => SetProperty(ref shouldDisplayBookingLayer, value);
        }

        protected virtual async Task ClickOnFavoriteCommandExecute()
        {
            // The user logic is resolved on each click; when it is missing or nobody is logged in,
            // the discovery-mode popup is shown and the favorite is left unchanged.
            IUserLogic userDiscoveryModeLogic = Mvx.IoCProvider.Resolve<IUserLogic>();
            if (userDiscoveryModeLogic == null || userDiscoveryModeLogic.IsUserLogged == false)
            {
                NavigationHandler.ShowDiscoveryModePopUp();
                return;
            }

            // The flag is toggled before the server call so the card updates at once;
            // CurrentParking must not be null here.
            CurrentParking.IsFavorite = !CurrentParking.IsFavorite;

            // The parking reference itself is unchanged, so a change on CurrentParking is raised
            // by hand to make bindings re-read IsFavorite.
            await RaisePropertyChanged(() => CurrentParking);

            Refit.Insane.PowerPack.Data.Response<ApiResponse> patchFavoriteResponse
                = await favoritesLogic.UpdateFavoriteParking(CurrentParking.Id, CurrentParking.IsFavorite);

            if (patchFavoriteResponse.IsSuccess == false)
            {
                //Get the previous state because it hasn't been updated on ws side
                CurrentParking.IsFavorite = !CurrentParking.IsFavorite;

                await RaisePropertyChanged(() => CurrentParking);

                DialogHelper.ShowErrorToast(patchFavoriteResponse.FormattedErrorMessages);
            }
        }

        protected async Task BookingCommandExecute()
        {
            // Disposing the busy context at the end of the block ends the busy state even when the
            // check throws.
            using (StartBusyContext())
            {
                // Only a true result shows the booking layer; a false result leaves it hidden.
                if (await NavigationHandler.CheckBookingPrerequisitesProcess() == true)
                    ShouldDisplayBookingLayer = true;
            }
        }

        protected bool BookingCommandCanExecute()
        {
            // Booking is disabled with no parking or with a status that is not bookable.
            return CurrentParking != null && CurrentParking.Status.IsBookable();
        }

        protected async Task NavigateToBookingCommandExecute()
        {

            // The start and end are copied into a new context, so the booking screen does not get
            // the picker's own context object.
            var selectedDateModel = new DateTimePickerDataContext(
                DateTimePickerDataContext?.DateFilterStart,
                DateTimePickerDataContext?.DateFilterEnd);

            var bookingLayerParameters = new BookingLayerParameters
            {
                Parking = CurrentParking,
                Dates = selectedDateModel
            };

            await Task.Delay(10);

            await NavigationService.Navigate<BookingViewModel, BookingLayerParameters>(bookingLayerParameters);
        }

        protected virtual void DistanceNavigationCommandExecute()
        {
            // Directions need both an address and coordinates; otherwise only an error toast is
            // shown.
            if (CurrentParking?.Address != null && CurrentParking.HasCoordinates())
            {
                var parkingLocation = new Location
                {
                    Latitude = (double)CurrentParking.Address.Latitude,
                    Longitude = (double)CurrentParking.Address.Longitude
                };

                var mapOptions = new MapLaunchOptions
                {
                    NavigationMode = NavigationMode.Driving,
                    Name = CurrentParking.Name
                };

                // A registered platform handler is tried first, taking longitude before latitude;
                // Map.OpenAsync is used when no handler is registered or TryOpenMap returns false.
                if (Mvx.IoCProvider.TryResolve(out IPlatformMapNavigationHandler platformMapNavigationHandler) == true)
                {
					if (platformMapNavigationHandler.TryOpenMap(parkingLocation.Longitude, parkingLocation.Latitude) == false)
					{
						Map.OpenAsync(parkingLocation, mapOptions);
					}
                }
                else
				{
					Map.OpenAsync(parkingLocation, mapOptions);
				}
            }
            else
            {
                DialogHelper.ShowErrorToast(Translations.ItineraryError);
            }
        }
    }
}
