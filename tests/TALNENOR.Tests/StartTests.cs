using System.Threading.Tasks;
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
        /// sign in with it. Both end on the main screen.
        /// </summary>
        [Fact]
        public async Task CreateAccountThenSignInEndOnMainScreen()
        {
            var email = AppSession.NewEmail();
            using (var session = new AppSession())
                await session.SignUp(email);
            using (var session = new AppSession())
            {
                await session.Start();
                await (await session.WaitFor<OnboardingViewModel>()).GoToWelcomeScreenCommand.ExecuteAsync();
                await (await session.WaitFor<WelcomeScreenViewModel>()).GoToLoginScreenCommand.ExecuteAsync();
                var login = await session.WaitFor<LoginViewModel>();
                login.EmailText.TextFieldValue = email;
                login.PasswordText.TextFieldValue = Password;
                await login.LoginCommand.ExecuteAsync();
                await session.WaitFor<MainViewModel>(onTop: false);
            }
        }
    }
}
