using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MvvmCross.WeakSubscription;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using TALNENOR.Models.Common;
using TALNENOR.Models.Enum;
using TALNENOR.Models.Messages;
using TALNENOR.ViewModels.ViewModels.Common;
using TALNENOR.ViewModels.ViewModels.Home;

namespace TALNENOR.ConsoleHost
{
    /// <summary>
    /// The main screen's tab bar as the Android MainActivity and its tab fragments build it: the four
    /// tab view models live with the main screen, a tab loads when it shows, and the view joints of
    /// the map and bookings tabs (booking and extend layers, camera, pins) and the closing of the
    /// booking bottom sheet are done here.
    /// </summary>
    public class MainTabs
    {
        private readonly List<IDisposable> subscriptions = new List<IDisposable>();
        private readonly bool[] loaded = new bool[4];
        private MvxSubscriptionToken tabToken;
        private MvxSubscriptionToken bottomSheetToken;

        public IMvxViewModel[] ViewModels { get; } =
        {
            Mvx.IoCProvider.IoCConstruct<MapViewModel>(),
            Mvx.IoCProvider.IoCConstruct<FavoritesViewModel>(),
            Mvx.IoCProvider.IoCConstruct<ReservationViewModel>(),
            Mvx.IoCProvider.IoCConstruct<AccountViewModel>(),
        };

        public TabPage Selected { get; private set; }

        public IMvxViewModel Current => ViewModels[(int)Selected];

        public MapViewModel Map => (MapViewModel)ViewModels[0];

        public ReservationViewModel Reservation => (ReservationViewModel)ViewModels[2];

        public Task Open()
        {
            tabToken = Mvx.IoCProvider.Resolve<IMvxMessenger>().Subscribe<ChangeTabBarPageMessage>(m =>
            {
                // As MainActivity: a message for the map never changes the tab.
                if (m.DestinationPage != TabPage.Map)
                    Select(m.DestinationPage);
            });
            // The booking screen is the main screen's bottom sheet: it closes when it asks to.
            bottomSheetToken = Mvx.IoCProvider.Resolve<IMvxMessenger>().Subscribe<CloseBottomSheetMessage>(m =>
                Mvx.IoCProvider.Resolve<IMvxNavigationService>().Close((IMvxViewModel)m.Sender));
            subscriptions.Add(Map.WeakSubscribe(OnMapPropertyChanged));
            subscriptions.Add(Reservation.WeakSubscribe(OnReservationPropertyChanged));
            foreach (var viewModel in ViewModels)
                viewModel.Prepare();
            var opened = Task.WhenAll(ViewModels.Select(async viewModel =>
            {
                await viewModel.Initialize();
                viewModel.ViewCreated();
                viewModel.ViewAppearing();
                viewModel.ViewAppeared();
            }));
            Select(TabPage.Map);
            return opened;
        }

        /// <summary>
        /// Shows a tab: the account tab loads on its first showing; favourites load, and the map and
        /// bookings tabs check their pending booking, each time they show (as their fragments do).
        /// </summary>
        public void Select(TabPage page)
        {
            Selected = page;
            if (page != TabPage.Compte || !loaded[(int)page])
            {
                loaded[(int)page] = true;
                if (page == TabPage.Map)
                {
                    Map.RefreshPendingBookingIfNeededCommand.Execute();
                    Map.RefreshColorPresetCommand.Execute();
                }
                else if (page == TabPage.Reservation)
                    Reservation.RefreshPendingBookingIfNeededCommand.Execute();
                else
                    (Current as IManualLoadingViewModel)?.Load();
            }
        }

        /// <summary>
        /// The map's camera stops on a new centre, moved by the user.
        /// </summary>
        public Task MoveMap(double latitude, double longitude)
        {
            Map.RegisterCoordinatesOfMapCenterPoint(new Coordinates { Latitude = latitude, Longitude = longitude });
            return Map.RefreshParkingsAfterCameraMovementCommand.IsRunning ? Task.CompletedTask : Map.RefreshParkingsAfterCameraMovementCommandExecute();
        }

        /// <summary>
        /// A tap on the pin of one of the map's car parks.
        /// </summary>
        public void TapPin(int index)
        {
            var parking = Map.Parkings.ElementAt(index);
            Map.UpdateCurrentParkingCommand.Execute(((double)parking.Address.Latitude, (double)parking.Address.Longitude));
        }

        private void OnMapPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MapViewModel.ShouldDisplayBookingLayer) && Map.ShouldDisplayBookingLayer)
            {
                Map.ShouldDisplayBookingLayer = false;
                Map.NavigateToBookingCommand.Execute();
            }
            else if (e.PropertyName == nameof(MapViewModel.ShouldDisplayExtendBookingLayer) && Map.ShouldDisplayExtendBookingLayer)
            {
                Map.ShouldDisplayExtendBookingLayer = false;
                Map.NavigateExtendBookingCommandExecute();
            }
            else if (e.PropertyName == nameof(MapViewModel.ShouldCenterCamera) && Map.ShouldCenterCamera)
            {
                // As MapFragment: the camera moves to the user's position (or the default one) and
                // its new centre is registered.
                Map.ShouldCenterCamera = false;
                Map.RegisterCoordinatesOfMapCenterPoint(null);
            }
            else if (e.PropertyName == nameof(MapViewModel.ShouldClearMapPins) && Map.ShouldClearMapPins)
                Map.ShouldClearMapPins = false;
            else if (e.PropertyName == nameof(MapViewModel.SearchPosition))
                Map.RegisterCoordinatesOfMapCenterPoint(Map.SearchPosition); // the camera moves to the place found
        }

        private void OnReservationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ReservationViewModel.ExtendBookingContext) && Reservation.ExtendBookingContext != null)
                Reservation.ExtendBookingCommand.Execute();
        }

        public void Close()
        {
            tabToken?.Dispose();
            bottomSheetToken?.Dispose();
            subscriptions.ForEach(s => s.Dispose());
            foreach (var viewModel in ViewModels)
            {
                viewModel.ViewDisappearing();
                viewModel.ViewDisappeared();
                viewModel.ViewDestroy(true);
            }
        }
    }
}
