using MvvmCross;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using TALNENOR.ConsoleHost;
using TALNENOR.Content.Translations;
using TALNENOR.Interop.Logics;
using TALNENOR.Models.Enum;
using TALNENOR.ViewModels.Extensions;
using TALNENOR.ViewModels.ViewModels.Common;
using TALNENOR.ViewModels.ViewModels.Common.Modal;
using TALNENOR.ViewModels.ViewModels.Home;
using TALNENOR.ViewModels.ViewModels.Parkings;
using Xunit;

namespace TALNENOR.Tests
{
    /// <summary>
    /// The map after sign-in: first load, moving and pins, place search, filters, dates, car park
    /// details, directions and favourites.
    /// </summary>
    [Collection("app")]
    public class MapTests
    {
        private readonly ServerFixture server;

        public MapTests(ServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// Ten in the morning on a Sunday three weeks ahead: Bastille is closed, Porte Maillot not
        /// yet open, the others free.
        /// </summary>
        private static readonly DateTime Sunday = DateTime.Today.AddDays(21 + (7 - (int)DateTime.Today.DayOfWeek) % 7).AddHours(10);

        private int FavoriteCalls() => server.Requests("/favorites").Count();

        private string LastParkingsQuery() => server.Requests("/api/parkings?").Last();

        /// <summary>
        /// Runs the action and waits until the map holds a new list of car parks.
        /// </summary>
        private static async Task Reload(MapViewModel map, Func<Task> action)
        {
            var before = map.Parkings;
            await action();
            for (var i = 0; i < 200 && (ReferenceEquals(map.Parkings, before) || map.IsBusy); i++)
                await Task.Delay(50);
            Assert.False(ReferenceEquals(map.Parkings, before), "the car parks were not reloaded");
        }

        private static Task OnSunday(MapViewModel map) => Reload(map, () =>
        {
            map.DateTimePickerDataContext.DateFilterStart = Sunday;
            map.DateTimePickerDataContext.DateFilterEnd = Sunday.AddHours(1);
            map.DateTimePickerDataContext.NotifyHourModification();
            return Task.CompletedTask;
        });

        private static void Tap(AppSession session, string parkingId) =>
            session.Tabs.TapPin(session.Tabs.Map.Parkings.FindIndex(p => p.Id == parkingId));

        /// <summary>
        /// Signs up with the phone at that position, up to the map once its first load is done.
        /// </summary>
        private static async Task<MapViewModel> SignUpAt(AppSession session, string position = null)
        {
            Environment.SetEnvironmentVariable("TALNENOR_POSITION", position);
            try
            {
                await session.SignUp();
                return await session.WaitFor<MapViewModel>(m => m.IsFinishLoading);
            }
            finally
            {
                Environment.SetEnvironmentVariable("TALNENOR_POSITION", null);
            }
        }

        /// <summary>
        /// The loading screen fetches the characteristics and the car parks around the phone, or
        /// around the configured default when the position is unknown; the map then shows them.
        /// </summary>
        [Theory]
        [InlineData("48.8443,2.3744", "3")]
        [InlineData(null, "1")]
        public async Task FirstLoadShowsTheCarParksAroundThePosition(string position, string nearest)
        {
            using var session = new AppSession();
            var map = await SignUpAt(session, position);
            var parkingLogic = Mvx.IoCProvider.Resolve<IParkingLogic>();
            Assert.Same(parkingLogic.ParkingPreviews, map.Parkings);
            Assert.Equal(nearest, map.Parkings.First().Id);
            Assert.NotEmpty(parkingLogic.FilterCharacteristics);
        }

        /// <summary>
        /// Moving far away reloads there (none in Lyon), moving back reloads Paris; a pin opens
        /// its mini card with address, price for the window and distance.
        /// </summary>
        [Fact]
        public async Task MovingTheMapReloadsAndAPinOpensItsMiniCard()
        {
            using var session = new AppSession();
            var map = await SignUpAt(session, "48.8530,2.3690");
            // A move overtaken within the second: its timer stops once it has fired.
            await session.Tabs.MoveMap(47.0, 3.0);
            var overtaken = (System.Timers.Timer)typeof(MapViewModel).GetField("RefreshParkingsTimer", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            await Reload(map, () => session.Tabs.MoveMap(45.7578, 4.832));
            Assert.False(overtaken.Enabled);
            Assert.Empty(map.Parkings);
            await Reload(map, () => session.Tabs.MoveMap(48.8566, 2.3522));
            Tap(session, "1");
            Assert.True(map.IsMiniCardVisible);
            Assert.Equal("1 rue de Rivoli", map.AddressStreet);
            Assert.Equal(map.Parkings.Single(p => p.Id == "1").LabelPrice, map.Price);
            Assert.Equal("1,3 km", map.DistanceFromParking);
        }

        /// <summary>
        /// A move shorter than 0.15° from the last load keeps the list; a longer one reloads.
        /// </summary>
        [Theory]
        [InlineData(0.1, false)]
        [InlineData(0.2, true)]
        public async Task OnlyAMoveFarEnoughReloads(double degrees, bool reloads)
        {
            using var session = new AppSession();
            var map = await SignUpAt(session);
            await Reload(map, () => session.Tabs.MoveMap(48.8566, 2.3522));
            var before = map.Parkings;
            await session.Tabs.MoveMap(48.8566 + degrees, 2.3522);
            await Task.Delay(1800);
            Assert.Equal(reloads, !ReferenceEquals(before, map.Parkings));
        }

        /// <summary>
        /// Booking is offered for a free car park, not for a closed one or one not yet open.
        /// </summary>
        [Theory]
        [InlineData("1", true)]
        [InlineData("2", false)]
        [InlineData("5", false)]
        public async Task BookingIsOfferedOnlyForABookableStatus(string parkingId, bool offered)
        {
            using var session = new AppSession();
            var map = await SignUpAt(session);
            await OnSunday(map);
            Tap(session, parkingId);
            Assert.Equal(offered, map.BookingCommand.CanExecute(null));
        }

        /// <summary>
        /// A place found by the search recentres the map and reloads there; it is offered again
        /// the next time the search opens.
        /// </summary>
        [Fact]
        public async Task ChosenPlaceReloadsThereAndIsOfferedAgain()
        {
            using var session = new AppSession();
            var map = await SignUpAt(session);
            var searching = map.SearchCommand.ExecuteAsync();
            var search = await session.WaitFor<MapSearchViewModel>();
            search.SetItems(Places.Search("bellecour"));
            await search.SelectedItemSearchChangedCommand.ExecuteAsync(search.ResultItems[1]);
            await searching;
            Assert.Empty(map.Parkings);
            Assert.Equal("Place Bellecour, Lyon", map.SearchText);
            Assert.Equal(45.7578, map.MapCenterPosition.Latitude);

            searching = map.SearchCommand.ExecuteAsync();
            search = await session.WaitFor<MapSearchViewModel>();
            Assert.Equal("bellecour", search.ResultItems.Single().Model.PlaceId);
            await search.CloseViewModelCommand.ExecuteAsync();
            await searching;
        }

        /// <summary>
        /// "My position" recentres the map on the phone and reloads there, with no search marker.
        /// </summary>
        [Fact]
        public async Task MyPositionRecentresOnThePhone()
        {
            using var session = new AppSession();
            var map = await SignUpAt(session, "48.8530,2.3690");
            await Reload(map, () => session.Tabs.MoveMap(45.7578, 4.832));
            Environment.SetEnvironmentVariable("TALNENOR_POSITION", "48.8530,2.3690");
            try
            {
                var searching = map.SearchCommand.ExecuteAsync();
                var search = await session.WaitFor<MapSearchViewModel>();
                search.SetItems(Places.Search("paris"));
                await search.SelectedItemSearchChangedCommand.ExecuteAsync(search.ResultItems[0]);
                await searching;
            }
            finally
            {
                Environment.SetEnvironmentVariable("TALNENOR_POSITION", null);
            }
            Assert.NotEmpty(map.Parkings);
            Assert.Null(map.SearchPosition);
            Assert.Equal(48.853, map.MapCenterPosition.Latitude);
        }

        private static async Task<MapFiltersViewModel> OpenFilters(AppSession session, Func<MapFiltersViewModel, Task> close)
        {
            var filtering = session.Tabs.Map.FiltersCommand.ExecuteAsync();
            var filters = await session.WaitFor<MapFiltersViewModel>();
            await close(filters);
            await filtering;
            return filters;
        }

        /// <summary>
        /// A characteristic, a maximum height and a waiting time reach the car park request and
        /// the list keeps only the car parks that meet them.
        /// </summary>
        [Fact]
        public async Task FiltersReachTheRequestAndNarrowTheList()
        {
            using var session = new AppSession();
            var map = await SignUpAt(session);
            await OnSunday(map);
            await OpenFilters(session, filters =>
            {
                filters.ItemClickCommand.Execute(filters.Types.Single(f => f.Characteristic.Id == "2"));
                filters.HeightSlider = 200;
                filters.UpdateMaxHeightFilterCommand.Execute();
                filters.TimeSlider = 30;
                filters.UpdateBusyFilterCommand.Execute();
                return filters.ValidateCommand.ExecuteAsync();
            });
            Assert.Contains("&Filters=%5B2%5D&MaxHeight=2&TimeToWait=30&", LastParkingsQuery());
            Assert.Equal(new[] { "3", "4" }, map.Parkings.Select(p => p.Id).OrderBy(id => id));
        }

        /// <summary>
        /// With a filter set, a change then reset brings back the defaults; a change then closing
        /// without validating keeps the filter set before.
        /// </summary>
        [Theory]
        [InlineData(true, new string[0])]
        [InlineData(false, new[] { "2" })]
        public async Task ResetRestoresTheDefaultsAndClosingKeepsTheFilters(bool reset, string[] kept)
        {
            using var session = new AppSession();
            var map = await SignUpAt(session);
            await OpenFilters(session, filters =>
            {
                filters.ItemClickCommand.Execute(filters.Types.Single(f => f.Characteristic.Id == "2"));
                return filters.ValidateCommand.ExecuteAsync();
            });
            await OpenFilters(session, filters =>
            {
                filters.ItemClickCommand.Execute(filters.Types.Single(f => f.Characteristic.Id == "1"));
                return reset ? filters.ResetCommand.ExecuteAsync() : filters.CloseViewModelCommand.ExecuteAsync();
            });
            Assert.Equal(kept, map.CurrentFilters.Where(f => f.IsActivated).Select(f => f.Characteristic.Id));
            Assert.Equal(kept.Length, map.FiltersCount);
        }

        private static async Task Pick(AppSession session, DateTimePickerDataContext dates, bool end, DateTime time)
        {
            var picking = (end ? dates.EndDatePickerCommand : dates.StartDatePickerCommand).ExecuteAsync();
            var picker = await session.WaitFor<DatePickerViewModel>();
            picker.ChoosenTime = time;
            await picker.ValidateCommand.ExecuteAsync();
            await picking;
        }

        /// <summary>
        /// A start chosen on the picker moves the window and the map reloads for it.
        /// </summary>
        [Fact]
        public async Task ChosenStartReloadsTheMapForTheNewWindow()
        {
            using var session = new AppSession();
            var map = await SignUpAt(session);
            await Reload(map, () => Pick(session, map.DateTimePickerDataContext, false, Sunday));
            Assert.Contains($"StartDate={Uri.EscapeDataString(Sunday.ToString("yyyy-MM-ddTHH:mm", CultureInfo.InvariantCulture))}", LastParkingsQuery());
            Assert.Equal(ParkingStatus.Closed, map.Parkings.Single(p => p.Id == "2").Status);
        }

        /// <summary>
        /// A start chosen past the end pushes the end on; then an end chosen too close to the start
        /// pulls the start back: the window keeps its minimum length on the minute grid.
        /// </summary>
        [Theory]
        [InlineData(false, 0)]
        [InlineData(true, 15)]
        public async Task ChosenDateKeepsTheMinimumGap(bool end, int minutes)
        {
            using var session = new AppSession();
            var dates = (await SignUpAt(session)).DateTimePickerDataContext;
            await Pick(session, dates, false, Sunday);
            if (end)
                await Pick(session, dates, true, Sunday.AddMinutes(minutes));
            Assert.Equal(Sunday.AddMinutes(minutes), end ? dates.DateFilterEnd : dates.DateFilterStart);
            Assert.Equal(TimeSpan.FromMinutes(60), dates.DateFilterEnd - dates.DateFilterStart);
            Assert.Equal(0, dates.DateFilterStart.Minute % 15);
        }

        /// <summary>
        /// From the mini card: details, characteristics, access text and price for the window; a
        /// longer window picked there updates the price; the prices, energy and privilege screens
        /// open.
        /// </summary>
        [Fact]
        public async Task DetailsShowThePriceForTheWindowAndOpenTheirScreens()
        {
            using var session = new AppSession();
            var map = await SignUpAt(session);
            Tap(session, "3");
            await map.GoToParkingDetailsCommand.ExecuteAsync();
            var details = await session.WaitFor<ParkingDetailsViewModel>();
            Assert.Equal(3, details.CharacteristicsDataContexts.Count);
            Assert.Equal(Resources.ParkingDetail_Default_Access_Description, details.CurrentParkingDetails.Address.AccessDescription);
            Assert.Equal(2.2, details.CurrentParking.CalculedPrice);

            await Pick(session, details.DateTimePickerDataContext, true, details.DateTimePickerDataContext.DateFilterStart.AddHours(3));
            await session.WaitFor<ParkingDetailsViewModel>(d => d.CurrentParking.CalculedPrice == 6.6 && !d.IsBusy);

            await details.GoToPricesCommand.ExecuteAsync();
            Assert.NotEmpty((await session.WaitFor<ParkingsPricesViewModel>()).PublicHourItems);
            await session.Navigation.Close(session.Top);
            await details.GoToEnergyCommand.ExecuteAsync();
            await session.Navigation.Close(await session.WaitFor<ParkingsEnergyViewModel>());
            await details.GoToPrivilegeCommand.ExecuteAsync();
            await session.WaitFor<ParkingsPrivilegeViewModel>();
        }

        /// <summary>
        /// A car park the server does not know: the details error, and no prices screen.
        /// </summary>
        [Fact]
        public async Task UnknownCarParkShowsTheDetailsError()
        {
            using var session = new AppSession();
            var map = await SignUpAt(session);
            Tap(session, "1");
            map.CurrentParking.Id = "404";
            await map.GoToParkingDetailsCommand.ExecuteAsync();
            var details = await session.WaitFor<ParkingDetailsViewModel>();
            await details.GoToPricesCommand.ExecuteAsync();
            Assert.Contains(Resources.Error_No_Parking_Detail, session.Dialogs.ToString());
            Assert.Contains(Resources.Error_No_Prices_Parking_Detail, session.Dialogs.ToString());
            Assert.Same(details, session.Top);
        }

        /// <summary>
        /// The mini card's directions open the maps app at the car park; without coordinates the
        /// itinerary error shows instead.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task DirectionsOpenTheMapsAppAtTheCarPark(bool withCoordinates)
        {
            using var session = new AppSession();
            var map = await SignUpAt(session);
            Tap(session, "3");
            if (!withCoordinates)
                map.CurrentParking.Address.Latitude = null;
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                map.DistanceNavigationCommand.Execute(null);
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Equal(withCoordinates, output.ToString().Contains("[maps] Parking Gare de Lyon at 48.8443,2.3744 (Driving)"));
            Assert.Equal(!withCoordinates, session.Dialogs.ToString().Contains("[toast] " + Resources.ItineraryError));
        }

        /// <summary>
        /// The heart adds the car park on the server; the favourites tab lists it, reloads it once
        /// for a start moved past the end, and opens its details, whose heart removes it.
        /// </summary>
        [Fact]
        public async Task HeartAddsTheCarParkToTheFavouritesTab()
        {
            using var session = new AppSession();
            var map = await SignUpAt(session);
            Tap(session, "3");
            await map.ClickOnFavoriteCommand.ExecuteAsync();
            session.Tabs.Select(TabPage.Favorites);
            var favorites = await session.WaitFor<FavoritesViewModel>(f => f.Favorites?.Count == 1 && !f.IsBusy);
            Assert.Equal("3", favorites.Favorites[0].Id);
            var (before, calls) = (favorites.Favorites, FavoriteCalls());
            await Pick(session, favorites.DateTimePickerDataContext, false, Sunday);
            await session.WaitFor<FavoritesViewModel>(f => !ReferenceEquals(f.Favorites, before) && !f.IsBusy);
            await Task.Delay(500);
            Assert.Equal((1, calls + 1), (favorites.Favorites.Count, FavoriteCalls()));

            await favorites.ClickFavoriteCommand.ExecuteAsync(favorites.Favorites[0]);
            var details = await session.WaitFor<ParkingDetailsViewModel>();
            Assert.True(details.CurrentParking.IsFavorite);
            await details.ClickOnFavoriteCommand.ExecuteAsync();
            await session.Navigation.Close(details);
            await favorites.RefreshCommand.ExecuteAsync();
            Assert.Empty(favorites.Favorites);

            // A refused refresh keeps the list and says so.
            var userLogic = Mvx.IoCProvider.Resolve<IUserLogic>();
            var uid = userLogic.FBUserId;
            userLogic.FBUserId = "someone-else";
            await favorites.RefreshCommand.ExecuteAsync();
            userLogic.FBUserId = uid;
            Assert.NotNull(favorites.Favorites);
            Assert.Contains("403", session.Dialogs.ToString());
        }

        /// <summary>
        /// Signed out, the heart shows the discovery pop-up and calls nothing; refused by the
        /// server, it turns back off with a toast.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task HeartStaysOffWhenSignedOutOrRefused(bool signedOut)
        {
            using var session = new AppSession();
            var map = await SignUpAt(session);
            Tap(session, "3");
            if (signedOut)
                Mvx.IoCProvider.Resolve<IUserLogic>().LogOut();
            else
                map.CurrentParking.Id = "404";
            session.Answer("n");
            var calls = FavoriteCalls();
            await map.ClickOnFavoriteCommand.ExecuteAsync();
            await Task.Delay(300);
            Assert.False(map.CurrentParking.IsFavorite);
            Assert.Equal(signedOut, session.Dialogs.ToString().Contains(Resources.DiscoveryModeTitle));
            Assert.Equal(!signedOut, FavoriteCalls() > calls);
        }
    }
}
