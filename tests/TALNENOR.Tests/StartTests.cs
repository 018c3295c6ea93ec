using MvvmCross;
using System.Net.Http;
using System.Threading.Tasks;
using TALNENOR.Interop.Handlers;
using TALNENOR.ViewModels.ViewModels.Home;
using TALNENOR.ViewModels.ViewModels.Onboarding;
using Xunit;

namespace TALNENOR.Tests
{
    [Collection("app")]
    public class StartTests
    {
        public const string Password = "Motdepasse1!";

        /// <summary>
        /// From the first start: onboarding, welcome, create an account; then, on a new phone,
        /// sign in with it, where the push subscription fails as offline. Both end on the main screen.
        /// The e-mail has capitals.
        /// </summary>
        [Fact]
        public async Task CreateAccountThenSignInEndOnMainScreen()
        {
            var email = "Claire." + AppSession.NewEmail().Replace("example", "Example");
            using (var session = new AppSession())
                await session.SignUp(email);
            using (var session = new AppSession())
            {
                Mvx.IoCProvider.RegisterSingleton<IPushNotificationsHandler>(new OfflinePushNotifications());
                await session.Start();
                await (await session.WaitFor<OnboardingViewModel>()).GoToWelcomeScreenCommand.ExecuteAsync();
                await (await session.WaitFor<WelcomeScreenViewModel>()).GoToLoginScreenCommand.ExecuteAsync();
                var login = await session.WaitFor<LoginViewModel>();
                login.EmailText.TextFieldValue = email;
                login.PasswordText.TextFieldValue = Password;
                await login.LoginCommand.ExecuteAsync();
                await session.WaitFor<MainViewModel>(onTop: false);
                await session.WaitFor<MapViewModel>();
            }
        }

        private sealed class OfflinePushNotifications : IPushNotificationsHandler
        {
            public Task<bool> Subscribe() => throw new HttpRequestException("offline");

            public void Unsubscribe()
            {
            }

            public string GetFCMToken() => "token";
        }
    }
}
