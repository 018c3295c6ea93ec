/*
 * End-to-end tests of the account tab, run against the app as AppSession hosts it. Each test opens
 * a fresh session, signs up a new account, waits for the map's car parks to load and then switches
 * to the account tab. It drives view-model commands as a user would, waiting with WaitFor for each
 * expected screen to come on top. Results are checked on the screens themselves, or read back from
 * the server through IUserLogic and the booking screen. Sessions are disposed at the end of each
 * test; one test opens a second session on the first one's cache folder to check what survives a
 * restart.
 */
using MvvmCross;
using System;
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
using TALNENOR.Models.Enum;
using TALNENOR.ViewModels.Extensions;
using TALNENOR.ViewModels.Helpers;
using TALNENOR.ViewModels.ViewModels.Account;
using TALNENOR.ViewModels.ViewModels.Cars;
using TALNENOR.ViewModels.ViewModels.Colors;
using TALNENOR.ViewModels.ViewModels.Common;
using TALNENOR.ViewModels.ViewModels.Common.Modal;
using TALNENOR.ViewModels.ViewModels.Home;
using TALNENOR.ViewModels.ViewModels.Onboarding;
using Xunit;

namespace TALNENOR.Tests
{
    /// <summary>
    /// Joining the "app" collection shares the ServerFixture. With parallelization disabled for the
    /// assembly, these tests run one at a time, which the global IoC container and the per-session
    /// environment variables depend on.
    /// </summary>
    [Collection("app")]
    public class AccountTests
    {
        /// <summary>
        /// Resolved anew on every access rather than kept, so each use gets whatever IUserLogic the
        /// container holds at that moment.
        /// </summary>
        private static IUserLogic UserLogic => Mvx.IoCProvider.Resolve<IUserLogic>();

        /// <summary>
        /// The account tab of a new account, once the map has loaded.
        /// </summary>
        private static async Task<AccountViewModel> SignUpToAccountTab(AppSession session, string email = null)
        {
            await session.SignUp(email);
            // Waiting until the map lists at least one car park lets its first load finish before
            // the tab is switched.
            await session.WaitFor<MapViewModel>(m => m.Parkings?.Any() == true);
            session.Tabs.Select(TabPage.Compte);
            // Returns the account tab once it is on top and its IsBusy flag has cleared.
            return await session.WaitFor<AccountViewModel>(a => !a.IsBusy);
        }

        private static async Task<InformationsViewModel> OpenInformations(AppSession session, AccountViewModel account)
        {
            // The command is awaited first, and only then is the informations screen looked for on
            // top.
            await account.MyInfosCommand.ExecuteAsync();
            return await session.WaitFor<InformationsViewModel>();
        }

        [Fact]
        public async Task InformationsLoadThenSavedChangesAreReadBack()
        {
            using var session = new AppSession();
            var account = await SignUpToAccountTab(session);
            var infos = await OpenInformations(session, account);
            // These are the values SignUp typed into the create-account form, so the screen shows
            // the profile as the server returned it.
            Assert.Equal(("Martin", "Claire", session.Email), (infos.Lastname.TextFieldValue, infos.Firstname.TextFieldValue, infos.Mail.TextFieldValue));
            infos.Phone.TextFieldValue = "0601020304";
            // Each command flips a subscription flag. The read-back expects both flags accepted,
            // so they start off for a new account.
            infos.UpdateMailSubscriptionCommand.Execute(null);
            infos.UpdatePartnersMailSubscriptionCommand.Execute(null);
            await infos.SaveInfosCommand.ExecuteAsync();
            // Saving closes the screen back to the account tab; reopening it then loads the saved
            // values again.
            await session.WaitFor<AccountViewModel>();
            var again = await OpenInformations(session, account);
            Assert.Equal("0601020304", again.Phone.TextFieldValue);
            Assert.True(again.IsMailSubscriptionAccepted && again.IsPartnersMailSubscriptionAccepted);
        }

        /// <summary>
        /// An empty field keeps save off; an invalid e-mail is refused on save. Neither is sent.
        /// </summary>
        [Theory]
        [InlineData("", "autre@example.com")]
        [InlineData("Durand", "pas-un-email")]
        public async Task InformationsRefuseEmptyFieldOrInvalidEmail(string lastName, string email)
        {
            using var session = new AppSession();
            var infos = await OpenInformations(session, await SignUpToAccountTab(session));
            infos.Phone.TextFieldValue = "0601020304";
            infos.Lastname.TextFieldValue = lastName;
            infos.Mail.TextFieldValue = email;
            // Only the empty last name disables save. With the invalid e-mail, save stays enabled
            // and the refusal happens when it runs.
            Assert.Equal(lastName != "", infos.SaveInfosCommand.CanExecute(null));
            if (lastName != "")
                await infos.SaveInfosCommand.ExecuteAsync();
            // In both cases the informations screen is still on top, so nothing closed it as a
            // successful save does.
            Assert.Same(infos, session.Top);
            var profile = await UserLogic.GetCurrentUserInfo(true);
            // The server's profile still holds the sign-up last name and e-mail, so neither change
            // was sent.
            Assert.Equal(("Martin", session.Email), (profile.LastName, profile.Email));
        }

        [Fact]
        public async Task AddressIsCreatedThenUpdated()
        {
            using var session = new AppSession();
            var account = await SignUpToAccountTab(session);
            // The first pass creates the address and the second updates it. This is why the city
            // starts empty the first time and reads "Paris" the second time.
            foreach (var city in new[] { "Paris", "Lyon" })
            {
                await account.MyAddressCommand.ExecuteAsync();
                var address = await session.WaitFor<AddressViewModel>();
                Assert.Equal(city == "Lyon" ? "Paris" : null, address.City.TextFieldValue);
                address.Street.TextFieldValue = "3 rue des Lilas";
                address.PostalCode.TextFieldValue = "75019";
                address.City.TextFieldValue = city;
                // With the country empty, the form cannot be saved even though every other field
                // is filled.
                address.Country.TextFieldValue = "";
                Assert.False(address.UpdateAdresseCommand.CanExecute(null));
                address.Country.TextFieldValue = "France";
                await address.UpdateAdresseCommand.ExecuteAsync();
                await session.WaitFor<AccountViewModel>();
            }
            // A third opening reads back what the second pass saved, so the update replaced the
            // created address.
            await account.MyAddressCommand.ExecuteAsync();
            var read = await session.WaitFor<AddressViewModel>();
            Assert.Equal(("3 rue des Lilas", "Lyon", "France"), (read.Street.TextFieldValue, read.City.TextFieldValue, read.Country.TextFieldValue));
        }

        /// <summary>
        /// Adds a car through the list's last entry. The fuel and plug arguments are indexes into
        /// the dropdowns. For example, the calls below with plug 1 and with fuel 3 give
        /// PlugType.Type2 and FuelType.Diesel, as the booking checks later assert.
        /// </summary>
        private static async Task AddCar(AppSession session, MyCarsViewModel cars, string name, int fuel, int plug)
        {
            // The click's task is not awaited; the test waits for the car screen instead and
            // carries on while the command runs.
            _ = cars.ItemClickCommand.ExecuteAsync(cars.Items.Last());
            var car = await session.WaitFor<CarViewModel>();
            car.Name.TextFieldValue = name;
            car.Brand.TextFieldValue = "Renault";
            car.CarModel.TextFieldValue = name;
            car.Registration.TextFieldValue = "AB-123-CD";
            // Every entry of both lists converts back to itself.
            Assert.Equal(car.FuelSelectionDropdown.Concat(car.PlugSelectionDropdown),
                car.FuelSelectionDropdown.Select(t => t.FuelTextToType().FuelTypeToText()).Concat(car.PlugSelectionDropdown.Select(t => t.PlugTextToType().PlugTypeToText())));
            // No fuel or plug has been chosen yet, so validation is off.
            Assert.False(car.ValidateCommand.CanExecute(null));
            // Before a choice the labels are empty; a choice updates them.
            Assert.Equal((null, null), (car.FuelLabel, car.PlugLabel));
            // Every raised property name is appended with a trailing space, so the check only
            // needs a substring search.
            var raised = "";
            car.PropertyChanged += (s, e) => raised += e.PropertyName + " ";
            car.FuelSelectedCommand.Execute(car.FuelSelectionDropdown[fuel]);
            car.PlugSelectedCommand.Execute(car.PlugSelectionDropdown[plug]);
            Assert.Equal((true, true), (raised.Contains("FuelLabel"), raised.Contains("PlugLabel")));
            await car.ValidateCommand.ExecuteAsync();
            // Validation returns to the list, and the wait ends once an item carries the new car's
            // name.
            await session.WaitFor<MyCarsViewModel>(c => c.Items.Any(i => i.Model?.Name == name));
        }

        /// <summary>
        /// Two cars added, one edited and chosen: the account tab and the booking screen show it,
        /// and the booking's picker returns the other one.
        /// </summary>
        [Fact]
        public async Task CarsAddedEditedAndChosenReachTheBooking()
        {
            using var session = new AppSession();
            var account = await SignUpToAccountTab(session);
            // Without a car, the booking's picker left without a choice leaves no car.
            var empty = await OpenBooking(session);
            // The change-car task finishes only after its picker closes, so it is awaited after
            // the picker is closed.
            var change = empty.ChangeCarCommand.ExecuteAsync();
            await (await session.WaitFor<MyCarsViewModel>()).CloseViewModelCommand.ExecuteAsync();
            await change;
            Assert.Null(empty.CarName);
            empty.BackCommand.Execute(null);
            // The car list's task is kept and awaited only after the list is closed, at which
            // point the account label is refreshed.
            var closed = account.MyCarsCommand.ExecuteAsync();
            var cars = await session.WaitFor<MyCarsViewModel>();
            await AddCar(session, cars, "Zoe", 0, 1);
            await AddCar(session, cars, "Kangoo", 3, 0);
            // Items[0] is the first car added, as the wait for the name "Zoe" confirms. Its edit
            // screen is opened without awaiting.
            _ = cars.Items[0].UpdateCommand.ExecuteAsync();
            var edit = await session.WaitFor<CarViewModel>(c => c.Name.TextFieldValue == "Zoe");
            edit.Name.TextFieldValue = "Zoe bleue";
            await edit.ValidateCommand.ExecuteAsync();
            await session.WaitFor<MyCarsViewModel>();
            // Clicking the edited car checks it and unchecks the other car.
            await cars.ItemClickCommand.ExecuteAsync(cars.Items[0]);
            Assert.Equal(new[] { true, false }, cars.Items.Take(2).Select(i => i.IsChecked));
            await cars.CloseViewModelCommand.ExecuteAsync();
            await closed;
            Assert.Equal("Zoe bleue", account.LabelCar);

            var booking = await OpenBooking(session);
            Assert.Equal(("Zoe bleue", PlugType.Type2), (booking.CarName, booking.Car.PlugType));
            _ = booking.ChangeCarCommand.ExecuteAsync();
            var picker = await session.WaitFor<MyCarsViewModel>();
            // Picking the second car in the picker sends the booking screen back with that car and
            // its fuel type.
            await picker.ItemClickCommand.ExecuteAsync(picker.Items[1]);
            await session.WaitFor<BookingViewModel>(b => b.CarName == "Kangoo" && b.Car.FuelType == FuelType.Diesel);
        }

        /// <summary>
        /// The booking screen on the map's first car park, as the map opens it.
        /// </summary>
        private static async Task<BookingViewModel> OpenBooking(AppSession session)
        {
            session.Tabs.Select(TabPage.Map);
            // TapPin(0) selects the first car park, and the map's booking command opens on that
            // park.
            session.Tabs.TapPin(0);
            _ = session.Tabs.Map.NavigateToBookingCommand.ExecuteAsync();
            return await session.WaitFor<BookingViewModel>();
        }

        /// <summary>
        /// A card saved by the server's payment page, as a booking without a saved card does; the
        /// booking is then cancelled so that it holds no station.
        /// </summary>
        private static async Task SaveCard()
        {
            // The booking runs from 10:00 to 11:00, 300 days from today.
            var start = DateTime.Today.AddDays(300).AddHours(10);
            var body = new BookingBody { ParkingId = "1", Car = new Car { Name = "Zoe" }, StartDate = start.ToLocalDateString(), EndDate = start.AddHours(1).ToLocalDateString(), PaymentWay = new PaymentWay() };
            var message = (await UserLogic.InitBooking(body.EndDate, body)).Results.Message;
            using var web = new HttpClient();
            (await web.GetAsync(message.MoneyInWeb.RedirectURL)).EnsureSuccessStatusCode();
            // Cancelling the booking leaves the saved card behind and frees the station.
            Assert.True((await UserLogic.CancelToComeUpBooking(new BookingPreview { Id = message.BookingId })).IsSuccess);
        }

        [Fact]
        public async Task ChosenCardIsTheOneTheBookingPreselects()
        {
            using var session = new AppSession();
            var account = await SignUpToAccountTab(session);
            await SaveCard();
            await SaveCard();
            await account.PaymentCommand.ExecuteAsync();
            var payment = await session.WaitFor<PaymentModeViewModel>();
            var names = payment.Items.Select(i => i.Model.Name).ToList();
            // The two payment pages saved two distinct cards.
            Assert.Equal(2, names.Distinct().Count());
            // Before any choice, the second listed card is the checked one.
            Assert.Equal(new[] { false, true }, payment.Items.Select(i => i.IsChecked));
            await payment.ItemClickCommand.ExecuteAsync(payment.Items[0]);
            Assert.Equal(new[] { true, false }, payment.Items.Select(i => i.IsChecked));
            await payment.CloseViewModelCommand.ExecuteAsync();
            var booking = await OpenBooking(session);
            // After the first card is chosen, the booking both preselects it and lists it first.
            Assert.Equal((names[0], names[0]), (booking.CardSelected.Name, booking.UserPayementWay[0].Name));
        }

        /// <summary>
        /// The preset saved is the favourite that the account tab shows, also at the next start,
        /// and that the map and the station pairing read.
        /// </summary>
        [Fact]
        public async Task ChosenPresetIsTheFavouriteAtTheNextStart()
        {
            // Declared outside the first session so the second session can reuse the cache folder,
            // the e-mail and the chosen id.
            string folder, email;
            long chosen;
            using (var session = new AppSession())
            {
                var account = await SignUpToAccountTab(session);
                (folder, email) = (session.CacheFolder, session.Email);
                var closed = account.ColorChoiceCommand.ExecuteAsync();
                var presets = await session.WaitFor<ColorPresetsViewModel>();
                Assert.True(presets.PresetItems[0].IsSelected);
                // Save stays off while the selection is still the first preset.
                Assert.False(presets.SaveCommand.CanExecute(null));
                presets.PresetItems[2].NotifyItemSelectionCommand.Execute(null);
                await presets.SaveCommand.ExecuteAsync();
                await presets.CloseViewModelCommand.ExecuteAsync();
                await closed;
                chosen = presets.PresetItems[2].Model.Id;
                Assert.Equal(chosen, account.CurrentColorPreset.Id);
            }
            // Passing the earlier folder makes this start reuse the first session's cache instead
            // of a new folder.
            using (var session = new AppSession(folder))
            {
                await session.Start();
                // The restart may land on the welcome screen or go straight to the map, so both
                // are accepted, and the login form is filled only in the welcome case.
                await session.WaitFor<object>(v => v is WelcomeScreenViewModel || v is MapViewModel);
                if (session.Top is WelcomeScreenViewModel welcome)
                {
                    await welcome.GoToLoginScreenCommand.ExecuteAsync();
                    var login = await session.WaitFor<LoginViewModel>();
                    login.EmailText.TextFieldValue = email;
                    login.PasswordText.TextFieldValue = StartTests.Password;
                    await login.LoginCommand.ExecuteAsync();
                }
                // The map must read the same preset id that was saved before the restart.
                await session.WaitFor<MapViewModel>(m => m.CurrentColorPreset?.Id == chosen);
                session.Tabs.Select(TabPage.Compte);
                var account = await session.WaitFor<AccountViewModel>(a => !a.IsBusy);
                Assert.Equal(chosen, account.CurrentColorPreset.Id);
            }
        }

        [Fact]
        public async Task BecomeOwnerOpensThePortalAndTheTabShowsTheOwner()
        {
            using var session = new AppSession();
            // Signs up with a fixed address, which GetOwnerInfos is then expected to return.
            var account = await SignUpToAccountTab(session, "owner@example.com");
            // The owner flag is waited for because the tab may show it after its first load.
            await session.WaitFor<AccountViewModel>(a => a.IsUserOwner);
            var owner = await Mvx.IoCProvider.Resolve<IUserLogic>().GetOwnerInfos();
            Assert.Empty(owner.ErrorMessages);
            Assert.Equal("owner@example.com", owner.Results.Email);
            // Console output is captured while the command runs and restored in the finally block,
            // so later tests write to the real console even if the command throws.
            var output = new StringWriter();
            var standardOutput = Console.Out;
            Console.SetOut(output);
            try
            {
                await account.BecomeOwnerCommand.ExecuteAsync();
            }
            finally
            {
                Console.SetOut(standardOutput);
            }
            // The console host writes the browser opening as a "[browser]" line, so finding it
            // shows that the owner portal was opened.
            Assert.Contains("[browser] https://app.parking-portal.example/", output.ToString());
        }

        [Fact]
        public async Task AboutPageOpensInTheWebScreenAndClosesOnRequest()
        {
            using var session = new AppSession();
            await (await SignUpToAccountTab(session)).AboutCommand.ExecuteAsync();
            var about = await session.WaitFor<AboutViewModel>();
            // The build version must be the resource prefix followed by dotted numbers, e.g. the
            // prefix and then "1.2.3".
            Assert.Matches(@"^" + Resources.Account_About_Version + @"\d+(\.\d+)+$", about.BuildVersion);
            about.GoToFaqCommand.Execute(null);
            var web = await session.WaitFor<InAppWebViewModel>();
            Assert.Equal(("https://app.company.example/faq", Resources.Account_About_FAQ), (web.Url, web.Title));
            // Appending the "#close_webview" marker to the current address makes the web screen
            // close, which brings the about screen back on top.
            web.UpdateUrlCommand.Execute(web.Url + "#close_webview");
            await session.WaitFor<AboutViewModel>();
        }
    }
}
