using MvvmCross;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using TALNENOR.Content.Translations;
using TALNENOR.Interop.Logics;
using TALNENOR.Models.Entities.Account;
using TALNENOR.Models.Entities.Booking;
using TALNENOR.Models.Entities.Booking.Parameters;
using TALNENOR.Models.Entities.Cars;
using TALNENOR.Models.Entities.Parkings;
using TALNENOR.Models.Enum;
using TALNENOR.ViewModels.Extensions;
using TALNENOR.ViewModels.Helpers;
using TALNENOR.ViewModels.Parameters;
using TALNENOR.ViewModels.ViewModels.Account;
using TALNENOR.ViewModels.ViewModels.Base;
using TALNENOR.ViewModels.ViewModels.Bluetooth;
using TALNENOR.ViewModels.ViewModels.Booking;
using TALNENOR.ViewModels.ViewModels.Cars;
using TALNENOR.ViewModels.ViewModels.Common;
using TALNENOR.ViewModels.ViewModels.Common.Modal;
using TALNENOR.ViewModels.ViewModels.Home;
using Xunit;

namespace TALNENOR.Tests
{
    /// <summary>
    /// Booking a car park, the bookings tab, a booking's detail, extending, stopping and cancelling
    /// a booking, reporting an issue. Car park 1 has three stations, car park 3 one at 2.20 € an
    /// hour; a booking in progress starts now and is stopped before the test ends, so that it holds
    /// no station for the next ones; upcoming ones take windows of their own, days ahead.
    /// </summary>
    [Collection("app")]
    public class BookingTests
    {
        private readonly ServerFixture server;

        public BookingTests(ServerFixture server) => this.server = server;

        private static IUserLogic UserLogic => Mvx.IoCProvider.Resolve<IUserLogic>();

        private static DateTime Day(int days, int hour) => DateTime.Today.AddDays(days).AddHours(hour);

        private static async Task Until(Func<bool> condition, string what)
        {
            for (var i = 0; i < 300 && !condition(); i++)
                await Task.Delay(50);
            Assert.True(condition(), what);
        }

        /// <summary>
        /// A new account, on the map once it has loaded.
        /// </summary>
        private static async Task<MapViewModel> SignUp(AppSession session)
        {
            var map = await session.SignUp();
            await Until(() => map.IsFinishLoading, "the map did not load");
            return map;
        }

        /// <summary>
        /// The map's window from start for an hour, then a tap on the car park's pin.
        /// </summary>
        private static async Task Choose(AppSession session, string parkingId, DateTime start)
        {
            var map = session.Tabs.Map;
            var before = map.Parkings;
            map.DateTimePickerDataContext.DateFilterStart = start;
            map.DateTimePickerDataContext.DateFilterEnd = start.AddHours(1);
            map.DateTimePickerDataContext.NotifyHourModification();
            await Until(() => !ReferenceEquals(map.Parkings, before) && map.IsNotBusy, "the map did not reload");
            session.Tabs.TapPin(map.Parkings.FindIndex(p => p.Id == parkingId));
        }

        /// <summary>
        /// Fills the first screens the booking's checks open (phone, address, car) and saves them.
        /// </summary>
        private static async Task Complete(AppSession session, int screens)
        {
            if (screens > 0)
            {
                var informations = await session.WaitFor<InformationsViewModel>();
                informations.Phone.TextFieldValue = "0612345678";
                await informations.SaveInfosCommand.ExecuteAsync();
            }
            if (screens > 1)
            {
                var address = await session.WaitFor<AddressViewModel>();
                (address.Street.TextFieldValue, address.PostalCode.TextFieldValue) = ("3 rue de la Paix", "75002");
                (address.City.TextFieldValue, address.Country.TextFieldValue) = ("Paris", "France");
                await address.UpdateAdresseCommand.ExecuteAsync();
            }
            if (screens > 2)
            {
                var car = await session.WaitFor<CarViewModel>();
                (car.Name.TextFieldValue, car.Brand.TextFieldValue, car.CarModel.TextFieldValue) = ("Zoé", "Renault", "Zoe");
                (car.Registration.TextFieldValue, car.Fuel.TextFieldValue, car.Plug.TextFieldValue) = ("AB-123-CD", "Electric", "Type2");
                await car.ValidateCommand.ExecuteAsync();
            }
        }

        /// <summary>
        /// Signs up, then books the car park for the window from the map's mini card, completing
        /// the profile on the way; returns the booking screen once loaded.
        /// </summary>
        private static async Task<BookingViewModel> OpenBooking(AppSession session, string parkingId, DateTime start)
        {
            await SignUp(session);
            await Choose(session, parkingId, start);
            var checks = session.Tabs.Map.BookingCommand.ExecuteAsync();
            await Complete(session, 3);
            await checks;
            return await session.WaitFor<BookingViewModel>(b => b.UserPayementWay != null);
        }

        /// <summary>
        /// The booking's payment page loaded as the web view does: the address it ends on goes to
        /// the screen.
        /// </summary>
        private static async Task LoadPaymentPage(BookingViewModel booking, string suffix = "")
        {
            using var web = new HttpClient();
            using var page = await web.GetAsync(booking.Url + suffix);
            booking.UpdateUrlCommand.Execute(page.RequestMessage.RequestUri.ToString());
        }

        /// <summary>
        /// A booking of the car park for the window, paid with a new card on the payment page;
        /// returns its id.
        /// </summary>
        private static async Task<string> Paid(string parkingId, DateTime start)
        {
            var body = new BookingBody
            {
                ParkingId = parkingId, Car = new Car { Name = "Zoé" }, PaymentWay = new PaymentWay(),
                StartDate = start.ToLocalDateString(), EndDate = start.AddHours(1).ToLocalDateString()
            };
            var message = (await UserLogic.InitBooking(body.StartDate, body)).Results.Message;
            using var web = new HttpClient();
            (await web.GetAsync(message.MoneyInWeb.RedirectURL)).EnsureSuccessStatusCode();
            return message.BookingId;
        }

        /// <summary>
        /// Ends a booking in progress, so that it holds its station no longer.
        /// </summary>
        private static async Task Release(string bookingId)
        {
            var booking = (await UserLogic.GetDetailBooking(bookingId)).Results;
            if (booking.Status == BookingStatus.InProgress)
                await Mvx.IoCProvider.Resolve<IParkingLogic>().ForceStopSynchro(UserLogic.FBUserToken, booking.Parking.Id,
                    booking.StationId, booking.Id, booking.MinPower, booking.MaxPower, booking.CalendarPower, booking.Energy?.Value ?? 0);
        }

        /// <summary>
        /// The bookings tab, shown and loaded.
        /// </summary>
        private static async Task<ReservationViewModel> ShowBookings(AppSession session, int count)
        {
            session.Tabs.Select(TabPage.Reservation);
            var bookings = session.Tabs.Reservation;
            await Until(() => bookings.ToComeUpBookings?.Count == count && bookings.IsNotBusy, "the bookings tab did not load");
            return bookings;
        }

        private static async Task<BookingDetailViewModel> OpenDetail(AppSession session, ReservationItemViewModel item)
        {
            _ = session.Tabs.Reservation.ClickBookingCommand.ExecuteAsync(item);
            return await session.WaitFor<BookingDetailViewModel>(d => d.Booking != null && d.IsNotBusy);
        }

        /// <summary>
        /// From the map's mini card, with a window from now: phone, address and car asked first,
        /// then the price, the car and the cards; confirmed with a new card, the payment page
        /// pays it and the station shows; the map's banner and the bookings tab show it.
        /// </summary>
        [Fact]
        public async Task BookingPaidOnThePaymentPageShowsItsStation()
        {
            using var session = new AppSession();
            var booking = await OpenBooking(session, "3", DateTime.Now);
            Assert.Equal(("2,20€", "Zoé"), (booking.PriceLabel, booking.CarName));
            Assert.Equal(new[] { Resources.Booking_AddNewPaymentWay }, booking.UserPayementWay.Select(c => c.Name));
            // The map's and the bookings tab's views go and come back: the tabs still follow the booking.
            session.Tabs.Map.ViewDestroy(false);
            session.Tabs.Reservation.ViewDestroy(false);

            await booking.ConfirmCommand.ExecuteAsync();
            await LoadPaymentPage(booking);
            await session.WaitFor<BookingViewModel>(b => b.IsBookingFinish);
            Assert.Equal((Resources.Booking_Layer_Title_Validation, $"{Resources.Booking_Station_Number} 1"), (booking.TitleScreen, booking.TerminalNumber));
            var map = session.Tabs.Map;
            await Until(() => map.HasInProgressBooking, "no banner on the map");
            await Until(() => session.Tabs.Reservation.ToComeUpBookings?.SingleOrDefault()?.Model.Id == map.BookingInfo.Id, "not in the bookings tab");
            await Release(map.BookingInfo.Id);
            booking.BackCommand.Execute(null);
            await session.WaitFor<MapViewModel>();

            // A late car park keeps a chosen end a day and a half hour after the start.
            var late = new BookingLayerParameters { Parking = new ParkingPreview { Id = "3", Status = ParkingStatus.EnRetard, WaitTime = 15 }, Dates = new DateTimePickerDataContext(Day(1, 10), Day(2, 10).AddMinutes(30)) };
            _ = session.Navigation.Navigate<BookingViewModel, BookingLayerParameters>(late);
            Assert.Equal(Day(2, 10).AddMinutes(30), (await session.WaitFor<BookingViewModel>()).DateTimePickerDataContext.DateFilterEnd);
        }

        /// <summary>
        /// Signed out, the must-be-connected alert; a phone, address or car screen left without
        /// saving stops the booking with its toast.
        /// </summary>
        [Theory]
        [InlineData(-1)]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        public async Task BookingStopsAtAMissingPrerequisite(int completed)
        {
            using var session = new AppSession();
            var map = await SignUp(session);
            session.Tabs.TapPin(map.Parkings.FindIndex(p => p.Id == "1"));
            if (completed < 0)
                UserLogic.LogOut();
            var checks = map.BookingCommand.ExecuteAsync();
            if (completed >= 0)
            {
                await Complete(session, completed);
                var screen = await session.WaitFor<BaseViewModel>(v => v is InformationsViewModel || v is AddressViewModel || v is CarViewModel);
                await screen.CloseViewModelCommand.ExecuteAsync();
            }
            await checks;
            var expected = new[] { Resources.Popup_MustBeConnected, Resources.Toast_MustHaveAPhone, Resources.Toast_MustHaveAnAdress, Resources.Toast_MustHaveACar }[completed + 1];
            Assert.Contains(expected, session.Dialogs.ToString());
            Assert.Same(map, session.Top);
        }

        /// <summary>
        /// A card saved on the payment page is offered by the next booking and pays it at once.
        /// </summary>
        [Fact]
        public async Task SavedCardIsOfferedAndPaysTheBooking()
        {
            using var session = new AppSession();
            var booking = await OpenBooking(session, "1", Day(3, 14));
            booking.BackCommand.Execute(null);
            var map = await session.WaitFor<MapViewModel>();
            var saved = await Paid("1", Day(3, 10));
            Assert.True((await UserLogic.CancelToComeUpBooking(new BookingPreview { Id = saved })).IsSuccess);

            await map.BookingCommand.ExecuteAsync();
            booking = await session.WaitFor<BookingViewModel>(b => b.UserPayementWay != null);
            Assert.Equal(Resources.Booking_AddNewPaymentWay, booking.UserPayementWay[1].Name);
            booking.CardSelected = booking.UserPayementWay[0];
            await booking.ConfirmCommand.ExecuteAsync();
            Assert.True(booking.IsBookingFinish);
            Assert.Null(booking.Url);
            var bookings = await ShowBookings(session, 1);
            Assert.Equal(Day(3, 14), DateTime.Parse(bookings.ToComeUpBookings[0].Model.StartDate));
        }

        /// <summary>
        /// A payment page that ends on "cancel" or "error" closes the booking screen, the error
        /// with its toast, and leaves no booking.
        /// </summary>
        [Theory]
        [InlineData("?cancel=1", false)]
        [InlineData("0", true)]
        public async Task PaymentPageEndingUnpaidClosesTheBooking(string page, bool error)
        {
            using var session = new AppSession();
            var booking = await OpenBooking(session, "1", Day(7, error ? 12 : 10));
            await booking.ConfirmCommand.ExecuteAsync();
            await LoadPaymentPage(booking, page);
            await session.WaitFor<MapViewModel>();
            Assert.Equal(error, session.Dialogs.ToString().Contains(Resources.Error_Booking_During_Transaction));
            Assert.Empty((await ShowBookings(session, 0)).ToComeUpBookings);
        }

        /// <summary>
        /// Shown again, the bookings tab lists the booking in progress, then the upcoming ones, a
        /// page of twenty with their date and hours, and loads the next page below them, the one
        /// in progress still first; an item of that page extends and cancels. Refreshed, the past
        /// tab lists the past ones, and keeps them when it loads more.
        /// </summary>
        [Fact]
        public async Task BookingsTabListsAndPagesTheBookings()
        {
            using var session = new AppSession();
            await SignUp(session);
            await ShowBookings(session, 0);
            session.Tabs.Select(TabPage.Map);
            for (var hour = 0; hour < 21; hour++)
                await Paid("3", Day(2, hour));
            var inProgress = await Paid("1", DateTime.Now);

            var bookings = await ShowBookings(session, 21);
            var first = bookings.ToComeUpBookings[1];
            var french = CultureInfo.GetCultureInfo("fr-FR");
            Assert.Equal((Day(2, 0).ToString("D", french), string.Format(Resources.Booking_Cell_Hours, "00:00", "01:00")), (first.DateLabel, first.HoursLabel));
            Assert.True(first.IsToComeUpBooking);
            await bookings.LoadMoreItemsCommand.ExecuteAsync();
            var items = bookings.ToComeUpBookings;
            Assert.Equal((22, inProgress, Day(2, 20)), (items.Count, items[0].Model.Id, DateTime.Parse(items.Last().Model.StartDate)));
            items[21].ExtendCommand.Execute();
            (await session.WaitFor<BookingViewModel>(b => b.IsExtendContext && b.UserPayementWay != null)).BackCommand.Execute(null);
            await items[21].CancelCommand.ExecuteAsync();
            await Until(() => bookings.ToComeUpBookings.Count == 21 && bookings.ToComeUpBookings.All(i => i.Model.Id != items[21].Model.Id), "the cancelled booking stayed");
            await Release(inProgress);
            bookings.PassedCommand.Execute();
            await bookings.RefreshOldCommand.ExecuteAsync();
            await bookings.LoadMoreItemsCommand.ExecuteAsync();
            Assert.Equal(BookingStatus.Terminated, bookings.PassedBookings.Single().Model.Status);
            Assert.True(bookings.HasReservation);
        }

        /// <summary>
        /// The detail of a booking extended by an hour: title and section by status, station, and
        /// a total of the booking and its extension.
        /// </summary>
        [Theory]
        [InlineData(BookingStatus.ToComeUp)]
        [InlineData(BookingStatus.InProgress)]
        [InlineData(BookingStatus.Terminated)]
        public async Task DetailShowsTitleStationAndTotalByStatus(BookingStatus status)
        {
            using var session = new AppSession();
            await SignUp(session);
            var id = await Paid("3", status == BookingStatus.ToComeUp ? Day(6, 10) : DateTime.Now);
            Assert.True((await UserLogic.PostExtendBooking(id, 60)).IsSuccess);
            if (status == BookingStatus.Terminated)
                await Release(id);

            var bookings = await ShowBookings(session, status == BookingStatus.Terminated ? 0 : 1);
            var detail = await OpenDetail(session, status == BookingStatus.Terminated ? bookings.PassedBookings[0] : bookings.ToComeUpBookings[0]);
            var title = status switch
            {
                BookingStatus.ToComeUp => Resources.DetailReservation_ToComeUp_Title,
                BookingStatus.InProgress => Resources.DetailReservation_InProgress_Title,
                _ => Resources.DetailReservation_Passed_Title
            };
            Assert.Equal((title, status == BookingStatus.ToComeUp, status == BookingStatus.InProgress), (detail.PageTitle, detail.IsToComeUpVisible, detail.IsInProgressVisible));
            Assert.Equal(($"{Resources.DetailReservation_Station_Label} 1", "2,20€", $"{Resources.DetailReservation_Prolongation} +1h", "2,20€", "4,40€"),
                (detail.StationId, detail.AdditionalBookingPrice, detail.AdditionalProlongationWording, detail.AdditionalProlongationPrice, detail.TotalCost));
            // A detail the server cannot give says so.
            _ = session.Navigation.Navigate<BookingDetailViewModel, string, Models.Entities.Common.BoolParam>("0");
            await session.WaitFor<BookingDetailViewModel>(d => d != detail && d.IsNotBusy);
            Assert.Contains("Booking not found", session.Dialogs.ToString());
            await Release(id);
        }

        /// <summary>
        /// Extended by an hour from the map's banner, a bookings tab item or the detail: the price
        /// of the added hour, then the new end, which the server's booking has too.
        /// </summary>
        [Theory]
        [InlineData("map")]
        [InlineData("list")]
        [InlineData("detail")]
        public async Task ExtendedBookingEndsLater(string from)
        {
            using var session = new AppSession();
            var map = await SignUp(session);
            var id = await Paid("3", from == "map" ? DateTime.Now : Day(4, from == "list" ? 10 : 14));
            if (from == "map")
            {
                await map.RefreshPendingBookingIfNeededCommand.ExecuteAsync();
                map.ExtendBookingCommand.Execute();
            }
            else if (from == "list")
                (await ShowBookings(session, 1)).ToComeUpBookings[0].ExtendCommand.Execute();
            else
                _ = (await OpenDetail(session, (await ShowBookings(session, 1)).ToComeUpBookings[0])).NavigateToBookingCommand.ExecuteAsync();
            var booking = await session.WaitFor<BookingViewModel>(b => b.IsExtendContext && b.UserPayementWay != null);
            var end = booking.DateTimePickerDataContext.DateFilterEnd;

            booking.ExtendTime = 60;
            await booking.UpdatePriceCommand.ExecuteAsync();
            Assert.Equal("+2,20€", booking.ExtendPriceLabel);
            await booking.ConfirmCommand.ExecuteAsync();
            Assert.Equal((true, end.AddHours(1)), (booking.IsBookingFinish, booking.DateTimePickerDataContext.DateFilterEnd));
            Assert.Equal(end.AddHours(1), DateTime.Parse((await UserLogic.GetDetailBooking(id)).Results.EndDate));
            await Release(id);
        }

        /// <summary>
        /// Stopped from the map's banner, a bookings tab item or the detail: the booking is over
        /// on the server, leaves the in-progress list and the map's banner clears.
        /// </summary>
        [Theory]
        [InlineData("map")]
        [InlineData("list")]
        [InlineData("detail")]
        public async Task StoppedBookingLeavesTheInProgressList(string from)
        {
            using var session = new AppSession();
            var map = await SignUp(session);
            var id = await Paid("1", DateTime.Now);
            await map.RefreshPendingBookingIfNeededCommand.ExecuteAsync();
            Assert.True(map.HasInProgressBooking);
            if (from == "map")
                await map.StopBookingCommand.ExecuteAsync();
            else if (from == "list")
                await (await ShowBookings(session, 1)).ToComeUpBookings[0].StopCommand.ExecuteAsync();
            else
                await (await OpenDetail(session, (await ShowBookings(session, 1)).ToComeUpBookings[0])).StopBookingCommand.ExecuteAsync();

            await Until(() => !map.HasInProgressBooking && map.BookingInfo == null, "the map's banner stayed");
            Assert.Equal(BookingStatus.Terminated, (await UserLogic.GetDetailBooking(id)).Results.Status);
            Assert.Empty((await ShowBookings(session, 0)).ToComeUpBookings);
        }

        /// <summary>
        /// Cancelled from a bookings tab item or the detail, an upcoming booking leaves the list.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task CancelledBookingLeavesTheUpcomingList(bool fromDetail)
        {
            using var session = new AppSession();
            await SignUp(session);
            await Paid("1", Day(5, fromDetail ? 12 : 10));
            var item = (await ShowBookings(session, 1)).ToComeUpBookings[0];
            if (fromDetail)
                await (await OpenDetail(session, item)).CancelCommand.ExecuteAsync();
            else
                await item.CancelCommand.ExecuteAsync();
            await session.WaitFor<ReservationViewModel>();
            Assert.Empty((await ShowBookings(session, 0)).ToComeUpBookings);
        }

        /// <summary>
        /// From the pairing screen of the booking in progress: the chosen type and the comment
        /// reach the server; a photo and a picked file are collected as attachments.
        /// </summary>
        [Fact]
        public async Task ReportedIssueReachesTheServer()
        {
            using var session = new AppSession();
            var map = await SignUp(session);
            var id = await Paid("1", DateTime.Now);
            await map.RefreshPendingBookingIfNeededCommand.ExecuteAsync();
            _ = map.InProgressParkingButtonCommand.ExecuteAsync();
            _ = (await session.WaitFor<BlePairingViewModel>()).ProblemCommand.ExecuteAsync();
            var report = await session.WaitFor<ReportIssueViewModel>();
            report.IssueTypeSelectionCommand.Execute(report.IssuesTypes[1]);
            report.Comment = "La borne ne charge pas";
            await report.AddAttachmentCommand.ExecuteAsync();
            var file = Path.GetTempFileName();
            File.WriteAllBytes(file, new byte[2_500_000]);
            report.HandleFile(file);
            File.Delete(file);
            Assert.Equal(2, report.AttachmentItems.Count);

            await report.ValidateCommand.ExecuteAsync();
            Assert.Contains(Resources.ReportIssue_Toast_Ok, session.Dialogs.ToString());
            await session.WaitFor<BlePairingViewModel>();
            await Until(() => server.Output.Contains($"issue on booking {id}: {Resources.ReportIssue_Type_Entry_DoesNotWork}: La borne ne charge pas"), "the server got no such issue");
            await Release(id);
        }

        /// <summary>
        /// Without a booking, the report stops at the missing-information toast.
        /// </summary>
        [Fact]
        public async Task ReportWithoutABookingShowsTheMissingInformationToast()
        {
            using var session = new AppSession();
            await SignUp(session);
            _ = session.Navigation.Navigate<ReportIssueViewModel, BookingPreview>(null);
            var report = await session.WaitFor<ReportIssueViewModel>();
            await report.ValidateCommand.ExecuteAsync();
            Assert.Contains(Resources.ReportIssue_Toast_Error_Missing_Infos, session.Dialogs.ToString());
            Assert.Same(report, session.Top);
        }
    }
}
