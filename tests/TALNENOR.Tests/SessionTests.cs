/*
 * Drives the app through its view models against a shared test server to check the account and
 * session life cycle, from first start to account deletion. Each test opens one or more AppSession
 * instances, and opening a new one on a kept cache folder models restarting the app on the same
 * phone. StartToWelcome, OpenLogin and OpenCreateAccount build on each other, so every screen is
 * reached through the path the app itself takes. Server request counts read before and after an
 * action show whether the app made a call. Sign-in state is read through the IoC container.
 */
using MvvmCross;
using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using TALNENOR.Content.Translations;
using TALNENOR.Interop.Logics;
using TALNENOR.Models.Entities.Account;
using TALNENOR.Models.Entities.Booking.Parameters;
using TALNENOR.Models.Entities.Cars;
using TALNENOR.Models.Enum;
using TALNENOR.ViewModels.Helpers;
using TALNENOR.ViewModels.ViewModels.Account;
using TALNENOR.ViewModels.ViewModels.Home;
using TALNENOR.ViewModels.ViewModels.Onboarding;
using Xamarin.Essentials;
using Xunit;

namespace TALNENOR.Tests
{
    /// <summary>
    /// First run, sign-up, sign-in, password reset, the session at start, an expired session,
    /// offline use, log-out and account deletion.
    /// </summary>
    [Collection("app")]
    public class SessionTests
    {
        /// <summary>
        /// SignedIn signs in with this value after StartTests' SignUp made the account, so both
        /// must use the same password.
        /// </summary>
        private const string Password = StartTests.Password;
        /// <summary>
        /// xUnit injects one fixture for the whole "app" collection, so its request log grows
        /// across tests; checks therefore compare against a count taken first, never against zero.
        /// </summary>
        private readonly ServerFixture server;

        public SessionTests(ServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// Resolved on every access rather than stored, so it reads whatever IUserLogic the
        /// container holds at that moment.
        /// </summary>
        private static IUserLogic UserLogic => Mvx.IoCProvider.Resolve<IUserLogic>();

        /// <summary>
        /// How many requests to that route the server has logged.
        /// </summary>
        private int Calls(string route) => server.Requests(route).Count();

        /// <summary>
        /// Expects the onboarding screen, so it suits a session whose cache has not yet recorded
        /// onboarding as seen, such as a fresh AppSession.
        /// </summary>
        private static async Task<WelcomeScreenViewModel> StartToWelcome(AppSession session)
        {
            await session.Start();
            // This command jumps straight to the welcome screen instead of paging through
            // onboarding with each page's OK command as the first test does.
            await (await session.WaitFor<OnboardingViewModel>()).GoToWelcomeScreenCommand.ExecuteAsync();
            return await session.WaitFor<WelcomeScreenViewModel>();
        }

        private static async Task<LoginViewModel> OpenLogin(AppSession session)
        {
            await (await StartToWelcome(session)).GoToLoginScreenCommand.ExecuteAsync();
            return await session.WaitFor<LoginViewModel>();
        }

        /// <summary>
        /// The first-name field always gets a fixed value, so only name, e-mail, password and terms
        /// vary between cases.
        /// </summary>
        private static async Task<CreateAccountViewModel> OpenCreateAccount(AppSession session, string name, string email, string password, bool terms)
        {
            await (await StartToWelcome(session)).GoToCreateAccountCommand.ExecuteAsync();
            var createAccount = await session.WaitFor<CreateAccountViewModel>();
            createAccount.NameText.TextFieldValue = name;
            createAccount.FirstnameText.TextFieldValue = "Claire";
            createAccount.EmailText.TextFieldValue = email;
            createAccount.PasswordText.TextFieldValue = password;
            // The terms command runs once, and only when terms is true, so the false case leaves
            // the form as it opened.
            if (terms)
                createAccount.UpdateCGUCommand.Execute(null);
            return createAccount;
        }

        /// <summary>
        /// An account made on another phone, then a sign-in on this one (its cache folder kept).
        /// </summary>
        private static async Task<AppSession> SignedIn(Func<Task> withAccount = null)
        {
            // A new address per call keeps accounts apart on the shared server.
            var email = AppSession.NewEmail();
            using (var first = new AppSession())
            {
                await first.SignUp(email);
                // Runs while the first session is still open and signed in, so any setup it does
                // belongs to the new account.
                if (withAccount != null)
                    await withAccount();
            }
            // No cache folder is given, so OpenLogin starts from onboarding as it expects.
            var session = new AppSession();
            var login = await OpenLogin(session);
            login.EmailText.TextFieldValue = email;
            login.PasswordText.TextFieldValue = Password;
            await login.LoginCommand.ExecuteAsync();
            // onTop: false lets the wait succeed while another view still covers the main screen.
            await session.WaitFor<MainViewModel>(onTop: false);
            return session;
        }

        [Fact]
        public async Task FirstStartShowsOnboardingThenWelcomeAndNextStartSkipsIt()
        {
            string cache;
            using (var session = new AppSession())
            {
                cache = session.CacheFolder;
                await session.Start();
                var onboarding = await session.WaitFor<OnboardingViewModel>();
                // Each page must be current before its OK runs, which checks that the pages
                // advance in the listed order and that the last one leads to the welcome screen.
                foreach (var page in onboarding.Pages)
                {
                    Assert.Equal(page.Type, onboarding.CurrentPage);
                    page.OkCommand.Execute();
                }
                await session.WaitFor<WelcomeScreenViewModel>();
            }
            // Same folder, so the stored onboarding flag is read back; the stack check also rules
            // out onboarding being pushed and then replaced.
            using (var session = new AppSession(cache))
            {
                await session.Start();
                await session.WaitFor<WelcomeScreenViewModel>();
                Assert.DoesNotContain(session.Navigation.Stack, v => v is OnboardingViewModel);
            }
            // A damaged cache entry does not keep the start on the splash screen.
            System.IO.File.WriteAllText(System.IO.Path.Combine(cache, "LocalMachine", nameof(CacheKeys.HasSeenOnboarding)), "{");
            // The unreadable flag counts as not seen, so onboarding shows again instead of the
            // start stalling.
            using (var session = new AppSession(cache))
            {
                await session.Start();
                await session.WaitFor<OnboardingViewModel>();
            }
        }

        /// <summary>
        /// The first two cases lack a name or the terms, so the command cannot run; the last two
        /// can run but fail local validation on the named field.
        /// </summary>
        [Theory]
        [InlineData("", "claire@example.com", Password, true, null, null)]
        [InlineData("Martin", "claire@example.com", Password, false, null, null)]
        [InlineData("Martin", "claire@example", Password, true, "EmailText", "Erreur email invalide")]
        [InlineData("Martin", "claire@example.com", "motdepasse1", true, "PasswordText", "Erreur mot de passe invalide")]
        public async Task CreateAccountRefusesBadInputWithoutSending(string name, string email, string password, bool terms, string field, string error)
        {
            using var session = new AppSession();
            var createAccount = await OpenCreateAccount(session, name, email, password, terms);
            // field == null means CanExecute must be false; for the empty-name case, field is
            // null, so the command is expected to be disabled.
            Assert.Equal(field == null, !createAccount.CreateAccountCommand.CanExecute());
            var calls = Calls("accounts:signUp");
            // Executed even when disabled, to show that neither path sends a sign-up request.
            await createAccount.CreateAccountCommand.ExecuteAsync();
            // The field name selects the view-model property by reflection, and its error label is
            // compared with the expected text.
            if (field != null)
                Assert.Equal(error, ((TALNENOR.ViewModels.Common.TextFieldChecker)createAccount.GetType().GetProperty(field).GetValue(createAccount)).ErrorLabel);
            Assert.Equal(calls, Calls("accounts:signUp"));
            Assert.Same(createAccount, session.Top);
        }

        [Fact]
        public async Task CreateAccountWithUsedEmailMarksEmailField()
        {
            // The first session registers the address, so the second session's sign-up with it
            // must be refused by the server.
            var email = AppSession.NewEmail();
            using (var session = new AppSession())
                await session.SignUp(email);
            using (var session = new AppSession())
            {
                var createAccount = await OpenCreateAccount(session, "Martin", email, Password, true);
                await createAccount.CreateAccountCommand.ExecuteAsync();
                Assert.Equal(Resources.CreateAccountAlreadyUsedEmailError, createAccount.EmailText.ErrorLabel);
                Assert.Same(createAccount, session.Top);
            }
        }

        /// <summary>
        /// The server refuses a blank name: the identity account is removed again, so the same
        /// e-mail can then sign up.
        /// </summary>
        [Fact]
        public async Task RefusedProfileRollsBackIdentityAccount()
        {
            using var session = new AppSession();
            // A single space gets past the local checks, so the request reaches the server, which
            // refuses it.
            var createAccount = await OpenCreateAccount(session, " ", AppSession.NewEmail(), Password, true);
            await createAccount.CreateAccountCommand.ExecuteAsync();
            Assert.Contains("First and last names are required", session.Dialogs.ToString());
            Assert.Same(createAccount, session.Top);
            // Retrying with the same address only reaches the main screen if the earlier identity
            // account was removed.
            createAccount.NameText.TextFieldValue = "Martin";
            await createAccount.CreateAccountCommand.ExecuteAsync();
            await session.WaitFor<MainViewModel>(onTop: false);
        }

        /// <summary>
        /// An empty or invalid e-mail is refused before any call; a wrong password shows the error
        /// toast.
        /// </summary>
        [Fact]
        public async Task SignInRefusesBadEmailBeforeCallingAndWrongPassword()
        {
            var email = AppSession.NewEmail();
            using (var session = new AppSession())
                await session.SignUp(email);
            using (var session = new AppSession())
            {
                var login = await OpenLogin(session);
                // Baseline for the sign-in request count.
                var calls = Calls("accounts:signInWithPassword");
                login.PasswordText.TextFieldValue = "Faux1234";
                // With no e-mail entered, the command stays disabled even though a password is
                // set.
                Assert.False(login.LoginCommand.CanExecute());
                login.EmailText.TextFieldValue = "claire@example";
                await login.LoginCommand.ExecuteAsync();
                Assert.Equal("Erreur email invalide", login.EmailText.ErrorLabel);
                Assert.Equal(calls, Calls("accounts:signInWithPassword"));
                login.EmailText.TextFieldValue = email;
                // A registered address with the wrong password does reach the server; the failure
                // leaves no user id and keeps the login screen on top.
                await login.LoginCommand.ExecuteAsync();
                Assert.Contains("[toast] " + Resources.UserGenericError, session.Dialogs.ToString());
                Assert.Null(UserLogic.FBUserId);
                Assert.Same(login, session.Top);
            }
        }

        [Fact]
        public async Task ResetPasswordRefusesInvalidAddressAndAcceptsKnownOne()
        {
            var email = AppSession.NewEmail();
            using (var session = new AppSession())
                await session.SignUp(email);
            using (var session = new AppSession())
            {
                var login = await OpenLogin(session);
                // Runs until the reset screen closes.
                var forgotPassword = login.ForgotPasswordCommand.ExecuteAsync();
                var reset = await session.WaitFor<ResetPasswordViewModel>();
                reset.EmailText.TextFieldValue = "claire@example";
                await reset.ResetPasswordCommand.ExecuteAsync();
                Assert.Equal("Erreur email invalide", reset.EmailText.ErrorLabel);
                Assert.Same(reset, session.Top);
                reset.EmailText.TextFieldValue = email;
                await reset.ResetPasswordCommand.ExecuteAsync();
                // The 15-second bound makes a reset screen that never closes fail the test instead
                // of hanging it.
                await forgotPassword.WaitAsync(TimeSpan.FromSeconds(15));
                await session.WaitFor<LoginViewModel>();
                Assert.Contains(Resources.Toast_ResetPassword_Ok, session.Dialogs.ToString());
            }
        }

        /// <summary>
        /// After a sign-in, the next start refreshes the kept token and opens the main screen; a
        /// refresh token that the server no longer knows leads to the welcome screen.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task NextStartRestoresSignInOnlyWithKnownRefreshToken(bool known)
        {
            string cache, token;
            using (var session = await SignedIn())
            {
                cache = session.CacheFolder;
                // Captured so the token after restart can be compared with it.
                token = UserLogic.FBUserToken;
                if (!known)
                    await CacheHandler.Save(CacheKeys.FBRefreshToken, "unknown");
            }
            using (var next = new AppSession(cache))
            {
                await next.Start();
                if (known)
                {
                    await next.WaitFor<MainViewModel>(onTop: false);
                    // A different token shows the restart refreshed it rather than reusing the
                    // stored one.
                    Assert.NotEqual(token, UserLogic.FBUserToken);
                }
                else
                {
                    await next.WaitFor<WelcomeScreenViewModel>();
                    // A short pause, then the welcome screen must still be on top, which would
                    // catch a late automatic sign-in.
                    await Task.Delay(500);
                    Assert.IsType<WelcomeScreenViewModel>(next.Top);
                    Assert.False(UserLogic.IsUserLogged);
                }
            }
        }

        [Fact]
        public async Task ExpiredSessionShowsMessageAndReturnsToWelcome()
        {
            using var session = new AppSession();
            await session.SignUp();
            await session.Navigation.Navigate<InformationsViewModel>();
            var informations = await session.WaitFor<InformationsViewModel>();
            // A changed phone number gives the save command something to send.
            informations.Phone.TextFieldValue = "0612345678";
            // Both tokens are invalid, so the request fails and the refresh attempt fails too.
            UserLogic.FBUserToken = "expired";
            UserLogic.FBRefreshToken = "unknown";
            await informations.SaveInfosCommand.ExecuteAsync();
            // The predicate also requires the expired-session message among the dialogs before the
            // wait ends.
            await session.WaitFor<WelcomeScreenViewModel>(_ => session.Dialogs.ToString().Contains(Resources.ExpiredToken_Toast_Message));
            Assert.False(UserLogic.IsUserLogged);
        }

        /// <summary>
        /// A booking to come, loaded with the main screen; offline, the main screen and the next
        /// start go to the welcome screen, which shows it with its French date and retries on request.
        /// </summary>
        [Fact]
        public async Task OfflineWelcomeShowsKeptBookingAndRetries()
        {
            string bookingId = null;
            // Starting one hour ahead makes the booking one still to come.
            var start = DateTime.Now.AddHours(1);
            var session = await SignedIn(async () =>
            {
                // The end is one hour after the start, in round-trip "o" format like the start
                // date.
                var end = start.AddHours(1).ToString("o");
                var init = await Mvx.IoCProvider.Resolve<IUserBookingsLogic>().InitBooking(end, new BookingBody
                {
                    ParkingId = "1",
                    Car = new Car { Name = "Zoé" },
                    StartDate = start.ToString("o"),
                    EndDate = end,
                    PaymentWay = new PaymentWay()
                });
                bookingId = init.Results.Message.BookingId;
                using var web = new HttpClient();
                // Visits the payment redirect outside the app, the way a browser would.
                await web.GetAsync(init.Results.Message.MoneyInWeb.RedirectURL);
            });
            try
            {
                // Setting the variable and raising the change event takes the app offline.
                Environment.SetEnvironmentVariable("TALNENOR_CONNECTIVITY", "none");
                Connectivity.RaiseConnectivityChanged();
                var welcome = await session.WaitFor<WelcomeScreenViewModel>(w => w.CurrentBooking != null);
                Assert.Equal(bookingId, welcome.CurrentBooking.Id);
                // The label must match the long date pattern of the fr-FR culture.
                Assert.Equal(start.ToString("D", CultureInfo.GetCultureInfo("fr-FR")), welcome.DateLabel);
                Assert.True(welcome.ShowNoInternetBookingView);
                // Disposed here so the next session has the cache folder to itself; the finally
                // block disposes it again in case an earlier assert throws.
                session.Dispose();
                using (var next = new AppSession(session.CacheFolder))
                {
                    await next.Start();
                    welcome = await next.WaitFor<WelcomeScreenViewModel>(w => w.CurrentBooking != null);
                    Assert.Equal(bookingId, welcome.CurrentBooking.Id);
                    // Connectivity is restored before the retry, so the reload can reach the main
                    // screen.
                    Environment.SetEnvironmentVariable("TALNENOR_CONNECTIVITY", null);
                    Connectivity.RaiseConnectivityChanged();
                    await welcome.GoToReloadCheckInternetCommand.ExecuteAsync();
                    await next.WaitFor<MainViewModel>(onTop: false);
                }
            }
            finally
            {
                // Cleared in every case, so later tests in the collection do not run offline.
                Environment.SetEnvironmentVariable("TALNENOR_CONNECTIVITY", null);
                session.Dispose();
            }
        }

        [Fact]
        public async Task LogOutForgetsSessionAndNextStartDoesNotSignIn()
        {
            string cache;
            using (var session = await SignedIn())
            {
                cache = session.CacheFolder;
                await session.Navigation.Navigate<InformationsViewModel>();
                await (await session.WaitFor<InformationsViewModel>()).LogoutCommand.ExecuteAsync();
                await session.WaitFor<WelcomeScreenViewModel>();
                Assert.False(UserLogic.IsUserLogged);
                // Log-out removes the refresh token from the cache, which is why the next start
                // cannot sign in.
                Assert.Null(await CacheHandler.Get<string>(CacheKeys.FBRefreshToken));
            }
            using (var next = new AppSession(cache))
            {
                await next.Start();
                await next.WaitFor<WelcomeScreenViewModel>();
                // Same pause-and-check as the unknown-token case: no automatic sign-in may replace
                // the welcome screen.
                await Task.Delay(500);
                Assert.IsType<WelcomeScreenViewModel>(next.Top);
            }
        }

        /// <summary>
        /// Declining the confirmation keeps the session; confirming sends the request and logs out.
        /// </summary>
        [Fact]
        public async Task DeleteAccountAfterConfirmationOnly()
        {
            using var session = new AppSession();
            await session.SignUp();
            // Captured before deletion so the server's log line can be matched afterwards.
            var userId = UserLogic.FBUserId;
            await session.Navigation.Navigate<InformationsViewModel>();
            var informations = await session.WaitFor<InformationsViewModel>();
            // Sets the reply to the coming confirmation; declining must leave the screen, the
            // session and the server log unchanged.
            session.Answer("n");
            await informations.RequestDeletionCommand.ExecuteAsync();
            Assert.Same(informations, session.Top);
            Assert.True(UserLogic.IsUserLogged);
            Assert.DoesNotContain($"account deletion requested for {userId}", server.Output);
            // Accepting sends the request and logs out.
            session.Answer("o");
            await informations.RequestDeletionCommand.ExecuteAsync();
            await session.WaitFor<WelcomeScreenViewModel>();
            Assert.False(UserLogic.IsUserLogged);
            Assert.Contains($"account deletion requested for {userId}", server.Output);
        }
    }
}
