/*
 * Drives the home map screen: it loads parking previews around a chosen point, keeps the selected
 * parking's mini card in step with each new list, and tracks the user's in-progress booking.
 * Search, filters, date changes, camera centering, camera moves and booking completion can each
 * reload pins through ApplyFilter. ApplyFilter builds request parameters from the user or search
 * position, the date picker range and the active filters, calls ParkingLogic and republishes
 * Parkings and CurrentParking. Camera moves go through RegisterCoordinatesOfMapCenterPoint and
 * then RefreshParkingsAfterCameraMovementCommand, which delays a reload with a one-second timer
 * guarded by a cancellation token. CheckAndStartCurrentBookingContext rebuilds booking state and
 * arms a static timer that fires after the booking's end date to check bookings again.
 */
using TALNENOR.Models.Common;
using TALNENOR.Models.ColorPresets;
using TALNENOR.Models.Entities.Booking;
using TALNENOR.Models.Entities.Common;
using TALNENOR.Models.Entities.Parkings;
using TALNENOR.Models.Enum;
using TALNENOR.Models.Extensions;
using TALNENOR.Models.Messages;
using TALNENOR.Models.Places;
using TALNENOR.ViewModels.Extensions;
using TALNENOR.ViewModels.Helpers;
using TALNENOR.ViewModels.Parameters;
using TALNENOR.ViewModels.ViewModels.Base;
using TALNENOR.ViewModels.ViewModels.Bluetooth;
using TALNENOR.ViewModels.ViewModels.Common;
using TALNENOR.ViewModels.ViewModels.Common.Modal;
using TALNENOR.ViewModels.ViewModels.Onboarding;
using TALNENOR.ViewModels.ViewModels.Parkings;
using TALNENOR.ViewModels.ViewModels.Parkings.Filters;
using TALNENOR.Interop.Handlers;
using TALNENOR.Interop.Logics;
using Refit.Insane.PowerPack.Data;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Presenters.Hints;
using MvvmCross.WeakSubscription;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Timer = System.Timers.Timer;
using Microsoft.AppCenter.Crashes;
using TALNENOR.Content.Translations;

namespace TALNENOR.ViewModels.ViewModels.Home
{
    public class MapViewModel : BaseMiniCardViewModel, IExtendBooking
    {
        private bool isMiniCardVisible;
        private float initMapZoom;
        private readonly Coordinates configPosition = new Coordinates
        {
            Latitude = ConfigurationProvider.DefaultMapGeolocationLatitude,
            Longitude = ConfigurationProvider.DefaultMapGeolocationLongitude
        };
        private bool shouldDisplayExtendBookingLayer;
        private List<FilterItemDataContext> currentFilters;
        private MvxAsyncCommand searchCommand;
        private MvxAsyncCommand filtersCommand;
        private MvxAsyncCommand inProgressParkingButtonCommand;
        private MvxAsyncCommand centerCameraCommand;
        private MvxAsyncCommand stopBookingCommand;
        private MvxCommand extendBookingCommand;
        private MvxAsyncCommand refreshPendingBookingIfNeededCommand;
        private MvxAsyncCommand refreshParkingsAfterCameraMovementCommand;
        private MvxCommand<(double, double)> updateCurrentParkingCommand;
        private IUserLogic userLogic;
        private readonly INavigationHandler navigationHandler;
        private List<ParkingPreview> parkings;
        private Coordinates userPosition;
        private Coordinates searchPosition;
        private bool hasUserPosition;
        private bool shouldCenterCamera;
        private bool shouldClearMapPins;
        private bool isFinishLoading;
        private bool isParkingsFinishLoading;
        private bool hasInProgressBooking = false;
        private BookingPreview bookingInfo;
        private string scheduleIndication;
        private string searchText;
        private MvxAsyncCommand goToParkingDetailsCommand;
        /// <summary>
        /// Id of the parking whose mini card was last shown; ApplyFilter uses it to find that
        /// parking in a fresh list when CurrentParking has been cleared.
        /// </summary>
        private string lastCurrentParkingId;
        private MvxNotifyPropertyChangedEventSubscription dateTimeChangedEventSubscription;
        private MvxSubscriptionToken bookingDoneSubscriptionToken;
        /// <summary>
        /// Cancelled by every center registration and replaced on every accepted movement refresh.
        /// A delayed reload only runs if its token is still uncancelled when its timer fires, and
        /// ApplyFilter with ignoreToken false checks it too.
        /// </summary>
        private CancellationTokenSource movementRefreshParkingsCancellationToken = new CancellationTokenSource();
        /// <summary>
        /// Static, so every MapViewModel instance shares it; each accepted camera movement stores a
        /// new one-second timer here.
        /// </summary>
        private static Timer RefreshParkingsTimer = null;
        /// <summary>
        /// Map center at the last accepted movement, or at the last load that passed the token
        /// check; later moves closer than 0.15 in DistanceFrom units are ignored.
        /// </summary>
        private Coordinates previousMovementCoordinates = null;
        private CancellationTokenSource checkBookingEndCancellationToken = new CancellationTokenSource();
        /// <summary>
        /// Static end-of-booking timer shared across instances. PrepareCheckingEndBookingTimer and
        /// ViewDestroy stop and unhook the previous one before dropping it.
        /// </summary>
        private static Timer CheckBookingEndTimer;
        private MvxAsyncCommand refreshColorPresetCommand;
        private Preset currentColorPreset;

        #region Commands
        /// <summary>
        /// Each command is created on first read and then reused from its backing field.
        /// </summary>
        public MvxAsyncCommand SearchCommand => searchCommand ?? (searchCommand =
            new MvxAsyncCommand(SearchCommandExecute));

        public MvxAsyncCommand FiltersCommand => filtersCommand ?? (filtersCommand =
            new MvxAsyncCommand(FiltersCommandExecute));

        /// <summary>
        /// The button passes true, so a pending booking opens the BLE pairing screen.
        /// </summary>
        public MvxAsyncCommand InProgressParkingButtonCommand => inProgressParkingButtonCommand ?? (inProgressParkingButtonCommand =
            new MvxAsyncCommand(async () => await CheckAndStartCurrentBookingContext(true)));

        public MvxAsyncCommand CenterCameraCommand => centerCameraCommand ?? (centerCameraCommand =
            new MvxAsyncCommand(CenterCameraCommandExecute));

        /// <summary>
        /// Can run only while the mini card is shown; the IsMiniCardVisible setter raises
        /// CanExecuteChanged so the command follows the card.
        /// </summary>
        public MvxAsyncCommand GoToParkingDetailsCommand => goToParkingDetailsCommand ?? (goToParkingDetailsCommand =
            new MvxAsyncCommand(GoToParkingDetailsCommandExecute, () => IsMiniCardVisible));

        public MvxCommand ExtendBookingCommand => extendBookingCommand ?? (extendBookingCommand =
            new MvxCommand(ExtendBookingCommandExecute));

        public MvxAsyncCommand StopBookingCommand => stopBookingCommand ?? (stopBookingCommand =
            new MvxAsyncCommand(StopCommandExecute));

        public MvxAsyncCommand RefreshPendingBookingIfNeededCommand =>
            refreshPendingBookingIfNeededCommand ?? (refreshPendingBookingIfNeededCommand =
            new MvxAsyncCommand(RefreshPendingBookingIfNeededCommandExecute));

        public MvxAsyncCommand RefreshParkingsAfterCameraMovementCommand =>
            refreshParkingsAfterCameraMovementCommand ?? (refreshParkingsAfterCameraMovementCommand =
            new MvxAsyncCommand(RefreshParkingsAfterCameraMovementCommandExecute));


        /// <summary>
        /// Receives a tapped pin's latitude and longitude as a tuple.
        /// </summary>
        public MvxCommand<(double, double)> UpdateCurrentParkingCommand => updateCurrentParkingCommand ?? (updateCurrentParkingCommand =
            new MvxCommand<(double, double)>(UpdateCurrentParkingCommandExecute));

        public MvxAsyncCommand RefreshColorPresetCommand => refreshColorPresetCommand ?? (refreshColorPresetCommand =
            new MvxAsyncCommand(RefreshColorPresetCommandExecute));
        #endregion

        #region Properties
        public IUserLogic UserLogic
        {
            get => userLogic;
            set => SetProperty(ref userLogic, value);
        }

        public bool IsMiniCardVisible
        {
            get => isMiniCardVisible;
            set
            {
                SetProperty(ref isMiniCardVisible, value);
                GoToParkingDetailsCommand.RaiseCanExecuteChanged();
            }
        }

        public bool HasInProgressBooking
        {
            get => hasInProgressBooking;
            set => SetProperty(ref hasInProgressBooking, value);
        }

        public bool ShouldCenterCamera
        {
            get => shouldCenterCamera;
            // Raises PropertyChanged even when the value is unchanged, unlike SetProperty, so
            // assigning true a second time still notifies the view.
            set
            {
                shouldCenterCamera = value;
                RaisePropertyChanged(() => ShouldCenterCamera);
            }
        }

        public bool ShouldClearMapPins
        {
            get => shouldClearMapPins;
            set => SetProperty(ref shouldClearMapPins, value);
        }

        public List<ParkingPreview> Parkings
        {
            get => parkings;
            set => SetProperty(ref parkings, value);
        }

        public bool HasUserPosition
        {
            get => hasUserPosition;
            set => SetProperty(ref hasUserPosition, value);
        }

        public bool IsFinishLoading
        {
            get => isFinishLoading;
            set => SetProperty(ref isFinishLoading, value);
        }

        public Coordinates UserPosition
        {
            get => userPosition;
            set => SetProperty(ref userPosition, value);
        }

        public Coordinates SearchPosition
        {
            get => searchPosition;
            set => SetProperty(ref searchPosition, value);
        }

        public string SearchText
        {
            get => searchText;
            set => SetProperty(ref searchText, value);
        }

        public string ScheduleIndication
        {
            get => scheduleIndication;
            set => SetProperty(ref scheduleIndication, value);
        }

        /// <summary>
        /// Computed once and cached. Zero doubles as the not-yet-computed marker, so a result of 0
        /// would be recomputed on every read.
        /// </summary>
        public float InitMapZoom =>
            initMapZoom != 0 ? initMapZoom : initMapZoom = GetMapZoomRelatedToSearchRadius();

        public BookingPreview BookingInfo
        {
            get => bookingInfo;
            set
            {
                SetProperty(ref bookingInfo, value);
                // BorneLabel is derived from BookingInfo, so its notification is raised with each
                // assignment.
                RaisePropertyChanged(() => BorneLabel);
            }
        }

        /// <summary>
        /// With no booking the station id adds nothing and the label ends in a trailing space.
        /// </summary>
        public string BorneLabel => Resources.DetailReservation_Station_Label + " " + BookingInfo?.StationPublicId;

        public Coordinates MapCenterPosition { get; set; }

        public List<FilterItemDataContext> CurrentFilters
        {
            get => currentFilters;
            set
            {
                // A new list raises FiltersCount and HasSetFilter but no CurrentFilters
                // notification; toggling IsActivated inside the existing list raises nothing here.
                currentFilters = value;
                RaisePropertyChanged(() => FiltersCount);
                RaisePropertyChanged(() => HasSetFilter);
            }
        }

        /// <summary>
        /// Counts only activated filters; a null list gives 0, which makes HasSetFilter false.
        /// </summary>
        public int FiltersCount => CurrentFilters?.Where(x => x.IsActivated).Count() ?? 0;

        public bool HasSetFilter => FiltersCount > 0;

        public bool ShouldDisplayExtendBookingLayer
        {
            get => shouldDisplayExtendBookingLayer;
            set => SetProperty(ref shouldDisplayExtendBookingLayer, value);
        }

        public Preset CurrentColorPreset
        {
            get => currentColorPreset;
            set => SetProperty(ref currentColorPreset, value);
        }
        #endregion

        public MapViewModel(IParkingLogic parkingLogic, INavigationHandler navigationHandler, IUserLogic userLogic)
            : base(parkingLogic, navigationHandler, userLogic)
        {
            this.userLogic = userLogic;
            this.navigationHandler = navigationHandler;
            DateTimePickerDataContext.EditMode = true;
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            await Task.Delay(1);
            // subscribe
            var messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            // Kept so ViewDestroy can unsubscribe; a non-null token also marks that teardown has
            // not run yet.
            bookingDoneSubscriptionToken = messenger.Subscribe<BookingDoneMessage>(BookingDoneMessageReceived);

            // The loading screen returns a BoolParam, and a null result or a false value counts as
            // failure. On success LoadingMapEvent is published with this instance and the map
            // starts with the previews ParkingLogic already holds.
            if ((await NavigationService.Navigate<BoolParam>(typeof(LoadingViewModel)))?.Value ?? false)
            {
                Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new LoadingMapEvent(this));
                Parkings = ParkingLogic.ParkingPreviews;
            }
            else
            {
                Parkings = null;
                // With an expired session the map closes itself and opens the welcome screen.
                if (NavigationHandler.ShouldDisplayExpiredSessionMessage)
                {
                    await NavigationService?.ChangePresentation(new MvxClosePresentationHint(this));
                    await NavigationService.Navigate<WelcomeScreenViewModel>();
                }
            }
            // The position is copied only when the user logic has one; otherwise HasUserPosition
            // keeps its default false.
            if (userLogic != null && userLogic.HasUserPosition)
            {
                UserPosition = userLogic.UserPosition;
                HasUserPosition = userLogic.HasUserPosition;
            }
            await Task.Delay(100);
            // Centering is requested after the short delay, once any user position has been set.
            ShouldCenterCamera = true;
            // Weak subscription, held in a field so it stays alive and can be disposed in
            // ViewDestroy.
            dateTimeChangedEventSubscription = DateTimePickerDataContext.WeakSubscribe(OnDateTimePickerDataContextChanged);
            IsFinishLoading = true;

            CurrentColorPreset = await ColorPresetsHandler.GetFavoriteColorPreset();
            // false loads the booking state without opening the BLE pairing screen.
            await CheckAndStartCurrentBookingContext(false);
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            // Only when the screen goes for good: Initialize does not run again for a view that
            // comes back.
            if (viewFinishing && bookingDoneSubscriptionToken != null)
            {
                dateTimeChangedEventSubscription?.Dispose();
                dateTimeChangedEventSubscription = null;
                // unsubscribe
                Mvx.IoCProvider.Resolve<IMvxMessenger>().Unsubscribe<BookingDoneMessage>(bookingDoneSubscriptionToken);
                bookingDoneSubscriptionToken?.Dispose();
                bookingDoneSubscriptionToken = null;
            }
            // The end-of-booking timer would otherwise keep running this destroyed instance.
            if (CheckBookingEndTimer != null)
            {
                CheckBookingEndTimer.Elapsed -= RaiseCheckingEndBookingTimerEvent;
                CheckBookingEndTimer.Stop();
                CheckBookingEndTimer = null;
            }


            base.ViewDestroy(viewFinishing);
        }

        public Task NavigateExtendBookingCommandExecute()
        {
            // Opens the booking screen with the current booking as its navigation parameter.
            return NavigationService.Navigate<BookingPreview>(typeof(BookingViewModel), BookingInfo);
        }

        /// <summary>
        /// Must run before RefreshParkingsAfterCameraMovementCommand, which reads MapCenterPosition
        /// without a null check. The center falls back from the camera coordinates to the user
        /// position, then to the configured default, and the existing Coordinates object is updated
        /// in place.
        /// </summary>
        public void RegisterCoordinatesOfMapCenterPoint(Coordinates cameraCoordinates)
        {
            if (MapCenterPosition == null)
            {
                MapCenterPosition = new Coordinates();
            }

            if (cameraCoordinates != null)
            {
                MapCenterPosition.Latitude = cameraCoordinates.Latitude;
                MapCenterPosition.Longitude = cameraCoordinates.Longitude;
            }
            else
            {
                if (HasUserPosition)
                {
                    MapCenterPosition.Latitude = UserPosition.Latitude;
                    MapCenterPosition.Longitude = UserPosition.Longitude;
                }
                else
                {
                    MapCenterPosition.Latitude = ConfigurationProvider.DefaultMapGeolocationLatitude;
                    MapCenterPosition.Longitude = ConfigurationProvider.DefaultMapGeolocationLongitude;

                }
            }


            // Cancelling here suppresses any one-second reload already waiting, so only a refresh
            // scheduled after the latest registration can load.
            movementRefreshParkingsCancellationToken?.Cancel();
        }

        public async Task RefreshParkingsAfterCameraMovementCommandExecute()
        {
            // Small moves are skipped: when a previous center is stored and the new one is under
            // 0.15 away in DistanceFrom units, no new reload is scheduled.
            if(previousMovementCoordinates!=null && MapCenterPosition.DistanceFrom(previousMovementCoordinates)<0.15)
            {
                return;
            }
            // Stored before the wait, so the next move is measured from this center.
            previousMovementCoordinates = MapCenterPosition.Copy();
            // The old token is cancelled before disposal so a still-pending timer skips its load.
            // The new token goes to a fresh one-second timer, which is not awaited.
            movementRefreshParkingsCancellationToken.Cancel();
            movementRefreshParkingsCancellationToken.Dispose();
            movementRefreshParkingsCancellationToken = new CancellationTokenSource();
            WaitAndRefreshParking(movementRefreshParkingsCancellationToken.Token);
        }

        #region Private Methods Handlers
        /// <summary>
        /// async void handler with no awaiter, so any exception becomes a generic error toast. Pins
        /// reload around the map center first. Then the bookings lists, both caches, the booking
        /// context and the end timer are rebuilt.
        /// </summary>
        private async void BookingDoneMessageReceived(BookingDoneMessage message)
        {
            try
            {
                await ApplyFilter(MapCenterPosition);
                IsMiniCardVisible = false;
                await userLogic.RefreshBookingsLists();
                // Each cache is removed and then saved again from the refreshed pending and coming
                // lists.
                CacheHandler.RemoveCache<List<BookingPreview>>(CacheKeys.UserBookings);
                CacheHandler.RemoveCache<List<BookingPreview>>(CacheKeys.ComingSoonUserBookings);
                await CacheHandler.Save(CacheKeys.UserBookings, userLogic.PendingBookings);
                await CacheHandler.Save(CacheKeys.ComingSoonUserBookings, userLogic.ToComeBookings);
                // false keeps the pairing screen closed; the context check also re-arms the end
                // timer.
                await CheckAndStartCurrentBookingContext(false);
                PrepareCheckingEndBookingTimer();
            }
            catch (Exception ex)
            {
                DialogHelper.ShowErrorToast(Resources.Error_General_Message);
            }
        }

        private async void OnDateTimePickerDataContextChanged(object sender, System.ComponentModel
            .PropertyChangedEventArgs e)
        {
            // Only DateChanged triggers a reload; other picker properties are ignored. Exceptions
            // are caught because this async void handler has no awaiter.
            if (e.PropertyName == nameof(DateTimePickerDataContext.DateChanged))
            {
               
                try
                {
                    await ApplyFilter(MapCenterPosition);
                }
                catch (Exception ex)
                {
                    DialogHelper.ShowErrorToast(Resources.Error_General_Message);
                }
            }
        }
        #endregion

        #region Command Executions
        private async Task SearchCommandExecute()
        {
            // A null result means the search modal was closed without a choice.
            var modalResult = await NavigationService.Navigate<GeolocatedPlaceInfo>(typeof(MapSearchViewModel));
            if (modalResult != null)
            {
                var newSearchPosition = modalResult.ToCoordinates();
                // The reload runs only when latitude and longitude both differ from the map
                // center; a null center counts as different.
                if (!object.Equals(newSearchPosition.Latitude,MapCenterPosition?.Latitude) &&
                        !object.Equals(newSearchPosition.Longitude, MapCenterPosition?.Longitude))
                {
                    await ApplyFilter(new Coordinates { Latitude = newSearchPosition.Latitude, Longitude = newSearchPosition.Longitude });
                }
                // A place other than the user's position moves the search pin; choosing the user's
                // own position re-centres on the user instead.
                if (UserPosition?.Latitude != newSearchPosition.Latitude || UserPosition?.Longitude != newSearchPosition.Longitude)
                {
                    // SetProperty returns false and raises nothing for an equal value, so the
                    // notification is raised by hand and choosing the same place again still
                    // reaches the view.
                    if (!SetProperty(ref searchPosition, newSearchPosition, nameof(SearchPosition)))
                    {
                        RaisePropertyChanged(() => SearchPosition);
                    }
                }
                else
                {
                    await CenterCameraCommandExecute();
                }
                // Set last, so it holds the chosen place's description even when no reload ran.
                SearchText = modalResult.Description;
            }
        }

        private async Task CenterCameraCommandExecute()
        {
            // The busy context covers only the location lookup; ApplyFilter opens its own.
            using (StartBusyContext())
            {
                if (userLogic != null)
                {
                    // On failure the old position is kept, HasUserPosition is read again from the
                    // user logic and centering is not requested.
                    var (successfull, position) = await LocationHandler.LoadUserPosition(true);
                    if (successfull)
                    {
                        userLogic.UserPosition = position;
                        UserPosition = position;
                    }

                    HasUserPosition = userLogic.HasUserPosition;
                    ShouldCenterCamera = successfull;
                }
            }
            // Without coordinates ApplyFilter searches around the user position, or around the
            // configured default when there is none.
            await ApplyFilter();
        }

        private async Task FiltersCommandExecute()
        {
            // The filters screen always receives a list, empty on first use.
            if (CurrentFilters == null)
            {
                CurrentFilters = new List<FilterItemDataContext>();
            }

            var result = await NavigationService
                .Navigate<MapFiltersViewModel, List<FilterItemDataContext>, List<FilterItemDataContext>>(CurrentFilters);
            // A null result means the filters screen was closed without applying.
            if (result != null)
            {
                CurrentFilters = result;
                // With ignoreToken false, a camera move that cancelled the movement token in the
                // meantime stops CurrentParking from being re-announced and leaves the movement
                // baseline unchanged.
                await ApplyFilter(MapCenterPosition, false);
            }
        }

        /// <summary>
        /// Reloads parkings for one position, the picker's date range and the active filters,
        /// holding the busy context for the whole request. searchCoordinnates replaces the default
        /// origin. ignoreToken true makes the final CurrentParking notification unconditional;
        /// false ties it to the movement token still being uncancelled.
        /// </summary>
        private async Task ApplyFilter(Coordinates searchCoordinnates = null, bool ignoreToken = true)
        { 
            using (StartBusyContext())
            {


                // The radius always comes from configuration; the dates are the picker's filter
                // bounds as local date strings.
                var parameters = new GetParkingsParameters
                {
                    //  We erased the UserPosition->MapCenterPosition for research
                    //  We keep the hypothesis that if there is a userPostion then it will be used for research if we don't have any research coordinnate
                    Latitude = userLogic.HasUserPosition ? userLogic.UserPosition.Latitude : ConfigurationProvider.DefaultMapGeolocationLatitude,
                    Longitude = userLogic.HasUserPosition ? userLogic.UserPosition.Longitude : ConfigurationProvider.DefaultMapGeolocationLongitude,
                    StartDate = DateHelper.ToLocalDateString(DateTimePickerDataContext.DateFilterStart),
                    EndDate = DateHelper.ToLocalDateString(DateTimePickerDataContext.DateFilterEnd),
                    Radius = ConfigurationProvider.MapParkingsRadius
                };

                if (searchCoordinnates != null)
                {
                    parameters.Latitude = searchCoordinnates.Latitude;
                    parameters.Longitude = searchCoordinnates.Longitude;
                }

                if (CurrentFilters != null)
                {
                    // Characteristics
                    string filterString = string.Empty;

                    // Collects the ids of activated characteristics: ids 3 and 7 give "3,7,", the
                    // trailing comma is removed and the value is sent as "[3,7]". With no active
                    // characteristic, Filters stays null.
                    CurrentFilters
                        .Where(f => f.FilterType == ParkingFilter.Characteristic)
                        ?.ForEachItem(f =>
                        {
                            filterString += f.IsActivated ? $"{f.Characteristic.Id}," : string.Empty;
                        });

                    var heightSliderDataContext =
                        CurrentFilters.FirstOrDefault(f => f.FilterType == ParkingFilter.MaxHeight) as
                            SliderFilterItemDataContext;

                    var timeSliderDataContext =
                        CurrentFilters.FirstOrDefault(f => f.FilterType == ParkingFilter.Availability) as
                            SliderFilterItemDataContext;

                    if (filterString.EndsWith(",", StringComparison.InvariantCulture))
                    {
                        filterString = filterString.Remove(filterString.Length - 1);
                    }

                    // enclosing characteristics in another => string.Format("[{0}]" => this is work around
                    parameters.Filters = string.IsNullOrEmpty(filterString) ? null : $"[{filterString}]";
                    // The height slider value is divided by 100, so 210 is sent as 2.1; the time
                    // slider value is sent unchanged. An inactive or missing slider sends null.
                    parameters.MaxHeight = heightSliderDataContext?.IsActivated == true ? heightSliderDataContext.SliderValue / 100d : (double?)null;
                    parameters.TimeToWait = timeSliderDataContext?.IsActivated == true ? timeSliderDataContext.SliderValue : (int?)null;

                }

                // The current list is emptied in place before the request.
                Parkings?.Clear();
                isParkingsFinishLoading = false;
                // Both the success and the error branch set the flag, so each call sends one
                // request.
                while (!isParkingsFinishLoading)
                {

                    var result = await ParkingLogic.GetParkings(parameters, userLogic?.FBUserId);

                    if (result.IsSuccess)
                    {
                        ShouldClearMapPins = true;
                        // The new previews are kept on ParkingLogic, which Initialize reads when
                        // the map opens.
                        ParkingLogic.ParkingPreviews = result.Results?.Parkings;
                        // without this the ShouldClearMapPins doesn't work
                        if (Parkings == null)
                        {
                            Parkings = new List<ParkingPreview>();
                            Console.WriteLine("Warning Parkings null");
                        }
                        // A null result list leaves Parkings as the emptied or newly created list.
                        // Otherwise the clear flag is raised again and 100 ms pass before the new
                        // list is assigned.
                        if (ParkingLogic.ParkingPreviews != null)
                        {
                            ShouldClearMapPins = true;
                            await Task.Delay(100);
                            Parkings = ParkingLogic.ParkingPreviews;
                        }

                        // we need to check that the current parking is still in parkings to keep details view
                        if (IsMiniCardVisible)
                        {
                            ParkingPreview currentParking = null;
                            // When CurrentParking has been cleared, the remembered id finds the
                            // parking again. SingleOrDefault throws if two parkings share the id.
                            if (CurrentParking == null && lastCurrentParkingId != null)
                            {
                                currentParking = Parkings?.SingleOrDefault(p => p.Id == lastCurrentParkingId);
                            }
                            else
                            {
                                currentParking = Parkings?.SingleOrDefault(p => p.Id == CurrentParking.Id);
                            }

                            // A parking missing from the new list closes the card and forgets the
                            // remembered id.
                            if (currentParking != null)
                            {
                                CurrentParking = currentParking;
                                lastCurrentParkingId = CurrentParking.Id;
                            }
                            else
                            {
                                IsMiniCardVisible = false;
                                lastCurrentParkingId = null;
                            }
                        }
                        else
                        {
                            // Without a visible card the selection is dropped, but
                            // lastCurrentParkingId is kept.
                            CurrentParking = null;
                        }

                        if (ignoreToken || movementRefreshParkingsCancellationToken?.IsCancellationRequested == false)
                        {
                            RaisePropertyChanged(() => CurrentParking);
                            previousMovementCoordinates = MapCenterPosition.Copy();
                        }
                        isParkingsFinishLoading = true;
                    }
                    else
                    {
                        isParkingsFinishLoading = true;
                        // On failure the pins are replaced by an empty list, the generic error
                        // handling runs and a toast is shown.
                        result.HandleGenericErrors();
                        ShouldClearMapPins = true;
                        Parkings = new List<ParkingPreview>();
                        RaisePropertyChanged(() => CurrentParking);
                        DialogHelper.ShowErrorToast(Resources.Error_General_Message);
                    }

                }
            }
        }

        /// <summary>
        /// Handles a pin tap matched by exact latitude and longitude. Tapping the current parking's
        /// pin toggles the card. Another pin selects its parking, remembers the id, computes the
        /// distance and shows the card. Coordinates with no match hide it.
        /// </summary>
        private void UpdateCurrentParkingCommandExecute((double, double) position)
        {
            if (Equals(CurrentParking?.Address?.Latitude, position.Item1) &&
               Equals(CurrentParking?.Address?.Longitude, position.Item2))
            {
                IsMiniCardVisible = !IsMiniCardVisible;
            }
            else
            {
                CurrentParking = Parkings?.FirstOrDefault(p => Equals(p?.Address?.Latitude, position.Item1) &&
                                                     Equals(p?.Address?.Longitude, position.Item2));
                if (CurrentParking != null)
                {
                    lastCurrentParkingId = CurrentParking.Id;
                    RaisePropertyChanged(() => CurrentParking);
                    UpdateMiniCardDistance();
                    IsMiniCardVisible = true;
                }
                else
                {
                    IsMiniCardVisible = false;
                }
            }
        }

        /// <summary>
        /// Without a user position or parking coordinates, a fixed label is shown instead of a
        /// distance. Otherwise the distance is rounded to whole meters, and above 1000 it is shown
        /// in km with one decimal. For example, 1234 becomes "1.2 km", while exactly 1000 stays
        /// "1000 m".
        /// </summary>
        private void UpdateMiniCardDistance()
        {
            var parkingloc = CurrentParking?.ToCoordinates()?.ToGeoCoordinate();
            var userLoc = HasUserPosition ? UserPosition.ToGeoCoordinate() : configPosition.ToGeoCoordinate();
            if (!HasUserPosition || parkingloc == null)
            {
                DistanceFromParking = "Itinéraire";
            }
            else
            {
                var distanceTo = System.Math.Round(userLoc.GetDistanceTo(parkingloc));
                DistanceFromParking = distanceTo + " m";
                if (distanceTo > 1000)
                {
                    DistanceFromParking = System.Math.Round(distanceTo / 1000, 1) + " km";
                }
            }
        }

        private Task GoToParkingDetailsCommandExecute()
        {
            // The details screen gets the shared date picker, the selected parking and the
            // distance text already shown on the card.
            var navigationParameters = new ParkingDetailsParameters
            {
                DateTimePickerDataContext = DateTimePickerDataContext,
                ChoosenParking = CurrentParking,
                DistanceFromParking = DistanceFromParking,
                CustomAnimation = true
            };

            return NavigationService.Navigate<ParkingDetailsViewModel, ParkingDetailsParameters>(navigationParameters);
        }

        /// <summary>
        /// Rebuilds booking state from the user logic, and the last pending booking becomes
        /// BookingInfo. With navigateToBlePairing, a true result from the pairing screen refetches
        /// pending bookings: a successful non-null list marks the booking in progress, anything
        /// else clears it. Without pairing, or when it returns false or null, a pending booking
        /// counts as in progress. The end timer is re-armed on every call.
        /// </summary>
        private async Task CheckAndStartCurrentBookingContext(bool navigateToBlePairing = true)
        {
            // Saved so that a switch from in progress to not in progress can trigger a parking
            // reload at the end.
            var previousCurrentBookingState = HasInProgressBooking;
            // Lists are refreshed only for a logged user; otherwise the PendingBookings already
            // held are used.
            if(userLogic.IsUserLogged)
            {
                await userLogic.RefreshBookingsLists();
            }
            var pendingBookings = userLogic?.PendingBookings;
            if (pendingBookings?.Count > 0)
            {
                // Cleared first, so it stays false while the pairing screen is open.
                HasInProgressBooking = false;
                BookingInfo = pendingBookings.Last();
                if (navigateToBlePairing && ((await NavigationService.Navigate<BlePairingViewModel, BookingPreview, BoolParam>(BookingInfo))?.Value ?? false))
                {
                    // On met à jour la réservation en cours avec le résultat de l'appel à l'API. Si 0 réponse, la réservation cesse d'être en cours
                    var response = await userLogic.GetPendingBookings();
                    if (response.IsSuccess && response?.Results?.Parkings != null)
                    {
                        userLogic.PendingBookings = response.Results.Parkings;
                        HasInProgressBooking = true;
                    }
                    else
                    {
                        userLogic.PendingBookings = null;
                        BookingInfo = null;
                        HasInProgressBooking = false;
                    }
                }
                else
                {
                    HasInProgressBooking = true;
                }

            }
            else
            {
                HasInProgressBooking = false;
                BookingInfo = null;
            }
            PrepareCheckingEndBookingTimer();
            if (!HasInProgressBooking && previousCurrentBookingState)
            {
                Console.WriteLine("CheckAndStartCurrentBookingContext Call ApplyFilter");
                await ApplyFilter(MapCenterPosition);
            }
        }

        /// <summary>
        /// Force-stops the current booking through ParkingLogic, with the busy context around that
        /// call only. Missing powers are sent as 0 and a missing energy value as its default.
        /// </summary>
        private async Task StopCommandExecute()
        {
            Response response = null;
            if (BookingInfo != null)
            {
                
                using (StartBusyContext())
                {
                    response = await ParkingLogic.ForceStopSynchro(UserLogic.FBUserToken,
                            BookingInfo?.Parking?.Id,
                            BookingInfo?.StationId,
                            BookingInfo?.Id,
                            BookingInfo?.MinPower ?? 0,
                            BookingInfo?.MaxPower ?? 0,
                            BookingInfo?.CalendarPower,
                            (BookingInfo?.Energy?.Value).GetValueOrDefault());
                }
                // On success the lists and caches are rebuilt and the context is checked again,
                // which reloads pins if the booking is no longer in progress. On failure the
                // response's formatted messages are shown.
                if (response.IsSuccess)
                {
                    await userLogic.RefreshBookingsLists();
                    CacheHandler.RemoveCache<List<BookingPreview>>(CacheKeys.UserBookings);
                    CacheHandler.RemoveCache<List<BookingPreview>>(CacheKeys.ComingSoonUserBookings);
                    await CacheHandler.Save(CacheKeys.UserBookings, userLogic.PendingBookings);
                    await CacheHandler.Save(CacheKeys.ComingSoonUserBookings, userLogic.ToComeBookings);
                    await CheckAndStartCurrentBookingContext(false);
                }
                else
                {
                    DialogHelper.ShowErrorToast(response.FormattedErrorMessages);
                }
            }
            else
            {
                // With no booking details nothing is sent and only the in-progress flag is
                // cleared.
                Console.WriteLine("Error StopCommandExecute BookingInfo is null");
                HasInProgressBooking = false;
            }
        }

        private void ExtendBookingCommandExecute()
        {
            // Only shows the extend layer; navigation to the booking screen happens in
            // NavigateExtendBookingCommandExecute.
            ShouldDisplayExtendBookingLayer = true;
        }
        #endregion

        #region Helper method
        /// <summary>
        /// Logs the zoom it returns; InitMapZoom caches that value.
        /// </summary>
        private int GetMapZoomRelatedToSearchRadius()
        {
            var ratio = ConfigurationProvider.MapParkingsRadius / 5d;
            var zoomLevel = (int)(16f - System.Math.Log(ratio) / System.Math.Log(2));
            zoomLevel = 10;
            Console.WriteLine($"[MapViewModel] GetMapZoomRelatedToSearchRadius -> Result : { zoomLevel}f ");
            return zoomLevel;
        }

        /// <summary>
        /// Refreshes lists and caches when any of these hold: the user logic asks for a refresh of
        /// coming bookings; the in-progress booking's end date parses and has passed; the flag is
        /// off while pending bookings exist; the flag is on while the pending list is empty, which
        /// a null list does not match. The booking context is checked in every case.
        /// </summary>
        private async Task RefreshPendingBookingIfNeededCommandExecute()
        {
            if ((UserLogic != null && UserLogic.NeedRefreshToComeBookings()) ||
                    (HasInProgressBooking && DateTime.TryParse(BookingInfo.EndDate, out DateTime eDate) && eDate < DateTime.Now) ||
                        (!HasInProgressBooking && UserLogic.PendingBookings?.Count > 0) ||
                        (HasInProgressBooking && UserLogic.PendingBookings?.Count == 0))
            {
                Console.WriteLine($"MapViewModel RefreshPendingBookingIfNeededCommandExecute RefreshBookingsLists");
                await userLogic.RefreshBookingsLists();
                CacheHandler.RemoveCache<List<BookingPreview>>(CacheKeys.UserBookings);
                CacheHandler.RemoveCache<List<BookingPreview>>(CacheKeys.ComingSoonUserBookings);
                await CacheHandler.Save(CacheKeys.UserBookings, userLogic.PendingBookings);
                await CacheHandler.Save(CacheKeys.ComingSoonUserBookings, userLogic.ToComeBookings);
            }
            await CheckAndStartCurrentBookingContext(false);
        }

        /// <summary>
        /// Each call stores a new one-second timer in the static field. System.Timers.Timer raises
        /// Elapsed on a thread-pool thread when no synchronizing object is set, so ApplyFilter runs
        /// from there.
        /// </summary>
        private void WaitAndRefreshParking(CancellationToken cancellationToken)
        {
            RefreshParkingsTimer = new Timer(1000);
            RefreshParkingsTimer.Elapsed += async (s, e) =>
            {
                // The token is checked when the timer fires, not when it is created. A movement
                // during the one-second wait therefore suppresses this load; the timer stops
                // either way.
                (s as Timer).Stop();
                (s as Timer).Dispose();
                if (!cancellationToken.IsCancellationRequested)
                {
                    Console.WriteLine("WaitAndRefresh Call ApplyFilter");
                    await ApplyFilter(MapCenterPosition);
                }
            };
            RefreshParkingsTimer.Start();
        }

        /// <summary>
        /// Any armed end timer is stopped and dropped first, so each call leaves at most one. A new
        /// one is armed only for an in-progress booking whose end date parses as local time and has
        /// not passed. Its interval is the remaining time plus five seconds, so a booking ending in
        /// ten minutes gets 605000 ms.
        /// </summary>
        private void PrepareCheckingEndBookingTimer()
        {
            DateTime eDate = default;
            if (CheckBookingEndTimer != null)
            {
                CheckBookingEndTimer.Elapsed -= RaiseCheckingEndBookingTimerEvent;
                CheckBookingEndTimer.Stop();
                CheckBookingEndTimer = null;
                Console.WriteLine($"MapViewModel CheckBookingEndTimer stopped");
            }
            if (!HasInProgressBooking || BookingInfo == null ||
                    !DateHelper.TryParseDateTimeLocalKind(BookingInfo.EndDate, out eDate)) return;
            var deltaTimeSpan = eDate.Subtract(DateTime.Now);
            if (deltaTimeSpan.TotalMilliseconds < 0d)
            {
                Console.WriteLine($"PrepareCheckingEndBookingTimer negative delta {deltaTimeSpan.TotalMilliseconds}");
                return;
            }

            // Its handler leads through RefreshPendingBookingIfNeededCommand to
            // CheckAndStartCurrentBookingContext, which calls this method again and replaces the
            // timer.
            CheckBookingEndTimer = new Timer(deltaTimeSpan.TotalMilliseconds + 5000);
            CheckBookingEndTimer.Elapsed += RaiseCheckingEndBookingTimerEvent;
            CheckBookingEndTimer.Start();
            Console.WriteLine($"MapViewModel CheckBookingEndTimer started for booking {BookingInfo.Id} ending at {BookingInfo.EndDate}");

        }

        /// <summary>
        /// Runs on the timer's thread; Execute starts the async command without waiting for it.
        /// </summary>
        private void RaiseCheckingEndBookingTimerEvent(object source, EventArgs e)
        {
            Console.WriteLine($"RaiseCheckingEndBookingTimerEvent {DateTime.Now}");
            RefreshPendingBookingIfNeededCommand.Execute();
        }

        private async Task RefreshColorPresetCommandExecute()
        {
            // Reads the favorite preset again, in the same way Initialize sets it.
            CurrentColorPreset = await ColorPresetsHandler.GetFavoriteColorPreset();
        }
        #endregion
    }
}
