using MvvmCross;
using MvvmCross.Plugin.Messenger;
using Plugin.BluetoothLE;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using TALNENOR.Interop.Logics;
using TALNENOR.Models.Bluetooth;
using TALNENOR.Models.Entities.Account;
using TALNENOR.Models.Entities.Booking;
using TALNENOR.Models.Entities.Booking.Parameters;
using TALNENOR.Models.Entities.Cars;
using TALNENOR.Models.Enum;
using TALNENOR.Models.Messages;
using TALNENOR.ViewModels.Helpers;
using TALNENOR.ViewModels.ViewModels.Account;
using TALNENOR.ViewModels.ViewModels.Bluetooth;
using TALNENOR.ViewModels.ViewModels.Colors;
using TALNENOR.ViewModels.ViewModels.Home;
using TALNENOR.ViewModels.ViewModels.Onboarding;
using Xamarin.Essentials;
using Xunit;

namespace TALNENOR.Tests
{
    /// <summary>
    /// Pairing with the charging station and charging, offline too; the Bluetooth test screen of the
    /// account tab; no station in range, and a station answering a bad token.
    /// </summary>
    [Collection("app")]
    public class BluetoothTests : IDisposable
    {
        private readonly ServerFixture server;
        private BookingPreview booked;

        public BluetoothTests(ServerFixture server)
        {
            this.server = server;
            SimulatedStation.PlugDelay = TimeSpan.FromMilliseconds(300);
            SimulatedStation.UnplugDelay = TimeSpan.FromMilliseconds(300);
            SimulatedStation.CheckoutDelay = TimeSpan.FromMilliseconds(100);
        }

        /// <summary>
        /// The booking is stopped, as the map's stop command does, so that its station is free again.
        /// </summary>
        public void Dispose()
        {
            SimulatedStation.Place(null);
            if (booked != null)
                Mvx.IoCProvider.Resolve<IParkingLogic>().ForceStopSynchro(Mvx.IoCProvider.Resolve<IUserLogic>().FBUserToken,
                    booked.Parking.Id, booked.StationId, booked.Id, 0, 0, booked.CalendarPower, 0).GetAwaiter().GetResult();
        }

        private int CheckoutPosts() => server.Requests("/checkouts").Count(l => l.Contains("POST"));

        /// <summary>
        /// Signs up; then a car and a booking of car park 1 from now for an hour, paid on the payment
        /// page, as BookingViewModel makes it; the map then shows its in-progress banner. The
        /// booking's station is in range and remembers one earlier charge.
        /// </summary>
        private async Task<SimulatedStation> SignUpAndBook(AppSession session)
        {
            await session.SignUp();
            await session.WaitFor<MapViewModel>(m => m.Parkings?.Any() == true);
            var userLogic = Mvx.IoCProvider.Resolve<IUserLogic>();
            var car = (await userLogic.CreateOrUpdateCar(new Car
            {
                Name = "Zoe", Brand = "Renault", Model = "Zoe", Immat = "AB-123-CD", PlugType = PlugType.Type2, FuelType = FuelType.Electric
            })).Results;
            var body = new BookingBody
            {
                ParkingId = "1", Car = car, PaymentWay = new PaymentWay(),
                StartDate = DateTime.Now.ToLocalDateString(), EndDate = DateTime.Now.AddHours(1).ToLocalDateString()
            };
            var init = await userLogic.InitBooking(body.EndDate, body);
            using (var web = new HttpClient())
                (await web.GetAsync(init.Results.Message.MoneyInWeb.RedirectURL)).EnsureSuccessStatusCode();
            Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new BookingDoneMessage(this));
            booked = (await session.WaitFor<MapViewModel>(m => m.HasInProgressBooking)).BookingInfo;
            return SimulatedStation.Place(booked.HardwareId, 1);
        }

        /// <summary>
        /// With a colour preset chosen, the map's banner opens the pairing: the station is found,
        /// configured and authenticated (max power 22 and min 3.7 as "_220__37"), its charge record
        /// is posted, the preset's colours and the plug go out, and plugging and unplugging lead to
        /// the end of the booking; a second pairing posts the other records only.
        /// </summary>
        [Fact]
        public async Task PairingFromTheMapChargesToTheEnd()
        {
            using var session = new AppSession();
            var station = await SignUpAndBook(session);
            session.Tabs.Select(TabPage.Compte);
            var choosing = (await session.WaitFor<AccountViewModel>(a => !a.IsBusy)).ColorChoiceCommand.ExecuteAsync();
            var presets = await session.WaitFor<ColorPresetsViewModel>(p => p.PresetItems?.Count > 1);
            presets.SelectItemCommand.Execute(presets.PresetItems[1]);
            await presets.SaveCommand.ExecuteAsync();
            await presets.CloseViewModelCommand.ExecuteAsync();
            await choosing;
            session.Tabs.Select(TabPage.Map);
            var posts = CheckoutPosts();

            var banner = session.Tabs.Map.InProgressParkingButtonCommand.ExecuteAsync();
            var pairing = await session.WaitFor<BlePairingViewModel>(p => p.IsSelectPlugVisible);
            Assert.Contains("\"minMaxPower\":\"_220__37\"", pairing.Log);
            Assert.Equal("FF5E00FFD20000", station.Colors);
            Assert.Equal(posts + 1, CheckoutPosts());
            var states = new List<BleAnimationState>();
            pairing.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(pairing.AnimState)) states.Add(pairing.AnimState); };
            var manageVisible = new List<bool>();
            pairing.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(pairing.IsManageBookingButtonVisible)) manageVisible.Add(pairing.IsManageBookingButtonVisible); };
            pairing.SetPlugType2Command.Execute(null);
            await session.WaitFor<BlePairingViewModel>(p => p.BookingInfo.Status == BookingStatus.Terminated);
            Assert.Equal(new[] { BleAnimationState.Initializing, BleAnimationState.Plugged, BleAnimationState.Unplugged, BleAnimationState.CheckoutDone }, states);
            Assert.Equal(new[] { false, true, true, false }, manageVisible);
            await pairing.CloseViewModelCommand.ExecuteAsync();
            await banner;

            // Paired again, the station's one record of the booking is left out, and the booking
            // gets no empty charge.
            _ = session.Tabs.Map.InProgressParkingButtonCommand.ExecuteAsync();
            await session.WaitFor<BlePairingViewModel>(p => p != pairing && p.IsSelectPlugVisible);
            Assert.Equal(posts + 3, CheckoutPosts());
            Assert.Null((await Mvx.IoCProvider.Resolve<IUserLogic>().GetDetailBooking(booked.Id)).Results.RechargeStartDate);

            // A dot-decimal phone reads the powers alike, and a power of padding only as 0.
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
            try
            {
                var bodies = TALNENOR.ViewModels.Extensions.SynchroResultsExtension.ToCheckoutBodies(new SynchroResults { Resas = new List<SynchroResult>
                    { new SynchroResult { MinMaxPower = "__14_220" }, new SynchroResult { MinMaxPower = "_____220" } } });
                Assert.Equal(new[] { (1.4, 22.0), (0.0, 22.0) }, bodies.Select(b => (b.MinPower, b.MaxPower)));
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// The network goes: the welcome screen pairs with the kept booking and the station's record
        /// waits in the cache; the network comes back: the reload sends it, and keeps it while refused.
        /// </summary>
        [Fact]
        public async Task OfflinePairingQueuesTheRecordUntilTheNextLoad()
        {
            using var session = new AppSession();
            await SignUpAndBook(session);
            try
            {
                Environment.SetEnvironmentVariable("TALNENOR_CONNECTIVITY", "none");
                Connectivity.RaiseConnectivityChanged();
                var welcome = await session.WaitFor<WelcomeScreenViewModel>(w => w.CurrentBooking != null);
                await welcome.GoToConnectToBornCommand.ExecuteAsync();
                var pairing = await session.WaitFor<BlePairingViewModel>(p => p.AnimState == BleAnimationState.PlugSelection);
                var queued = await CacheHandler.Get<List<OfflineSynchroDataContainer>>(CacheKeys.PendingCheckoutSynchro);
                var record = queued.Single().CheckoutBodies.Single();
                Assert.Equal(("SIM0001", 1.4, 7.4), (record.BookingId, record.MinPower, record.MaxPower));
                await pairing.CloseViewModelCommand.ExecuteAsync();
                var posts = CheckoutPosts();
                Environment.SetEnvironmentVariable("TALNENOR_CONNECTIVITY", null);
                Connectivity.RaiseConnectivityChanged();
                await (await session.WaitFor<WelcomeScreenViewModel>()).GoToReloadCheckInternetCommand.ExecuteAsync();
                await session.WaitFor<MapViewModel>(m => m.Parkings?.Any() == true);
                Assert.Equal(posts + 1, CheckoutPosts());
                // The server knows no booking SIM0001 and refuses the record: it stays queued.
                Assert.Equal("SIM0001", (await CacheHandler.Get<List<OfflineSynchroDataContainer>>(CacheKeys.PendingCheckoutSynchro)).Single().CheckoutBodies.Single().BookingId);
            }
            finally
            {
                Environment.SetEnvironmentVariable("TALNENOR_CONNECTIVITY", null);
            }
        }

        /// <summary>
        /// The account tab's Bluetooth entry opens the test screen: connect, ping, authenticate,
        /// keep-alive and version each get the station's answer; after a disconnect it connects again.
        /// </summary>
        [Fact]
        public async Task AccountBluetoothEntryOpensTheTestScreen()
        {
            var station = SimulatedStation.Place("D8:80:39:F4:0B:BE");
            using var session = new AppSession();
            await session.SignUp();
            await session.WaitFor<MapViewModel>(m => m.Parkings?.Any() == true);
            session.Tabs.Select(TabPage.Compte);
            await (await session.WaitFor<AccountViewModel>(a => !a.IsBusy)).BleCommand.ExecuteAsync();
            var screen = await session.WaitFor<BleViewModel>();
            async Task<string> Answer(ICommand command)
            {
                command.Execute(null);
                var sent = BluetoothBLEHandler.InstructionsSentStack.First();
                await session.WaitFor<BleViewModel>(b => sent.HasResponse && b.PingCommand.CanExecute(null));
                return sent.Content;
            }

            await screen.ConnectionCommand.ExecuteAsync();
            await session.WaitFor<BleViewModel>(b => b.PingCommand.CanExecute(null));
            Assert.Equal("<v002000=\r", await Answer(screen.PingCommand));
            Assert.StartsWith("<v004", await Answer(screen.AuthCommand));
            Assert.Equal("<v005000=\r", await Answer(screen.KeepAliveCommandCommand));
            Assert.Equal("<v006000=" + station.Version + "\r", await Answer(screen.GetVersionCommand));
            screen.DisconnectCommand.Execute(null);
            Assert.False(screen.PingCommand.CanExecute(null));
            await screen.ConnectionCommand.ExecuteAsync();
            await session.WaitFor<BleViewModel>(b => b.PingCommand.CanExecute(null));
        }

        /// <summary>
        /// No station in range: once the scans time out the screen shows the retry state. A retry
        /// finds the station, which first answers a bad token: the instruction goes again a second
        /// later, and the pairing goes on.
        /// </summary>
        [Fact]
        public async Task NoStationShowsRetryAndABadTokenIsAskedAgain()
        {
            using var session = new AppSession();
            var station = await SignUpAndBook(session);
            SimulatedStation.Place(null);

            _ = session.Tabs.Map.InProgressParkingButtonCommand.ExecuteAsync();
            var pairing = await session.WaitFor<BlePairingViewModel>(p => p.AnimState == BleAnimationState.Error, milliseconds: 60000);
            SimulatedStation.InRange = station;
            station.Token = "0000";
            _ = Task.Delay(1500).ContinueWith(_ => station.Token = "1234");
            await pairing.RetryCommand.ExecuteAsync();
            await session.WaitFor<BlePairingViewModel>(p => p.AnimState == BleAnimationState.PlugSelection);
        }
    }
}
