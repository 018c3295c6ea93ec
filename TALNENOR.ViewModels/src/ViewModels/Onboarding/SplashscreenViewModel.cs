/*
 * Decides where the app starts. It restores cached FB credentials, loads configuration and the
 * onboarding flag, then refreshes the id token when a user is logged in. After that it routes to
 * Onboarding, Welcome or Main. Initialize fires the load without awaiting it. OnLoadFinished runs
 * either at the end of a successful load or from the fault continuation, so routing happens once
 * on either path using whatever flags were set before any failure.
 */
using TALNENOR.Interop.Handlers;
using TALNENOR.Interop.Logics;
using TALNENOR.Models.Enum;
using TALNENOR.ViewModels.Helpers;
using TALNENOR.ViewModels.ViewModels.Home;
using MvvmCross;
using MvvmCross.Presenters.Hints;
using System.Threading.Tasks;

namespace TALNENOR.ViewModels.ViewModels.Onboarding
{
    public class SplashscreenViewModel : Base.BaseViewModel
    {
        private bool isUserLog;
        private bool haveSeenOnboarding;
        /// <summary>
        /// Set when no user is logged in; it forces the Welcome route even if isUserLog was set.
        /// </summary>
        private bool hasError;

        private readonly IUserLogic userLogic;

        public bool IsUserLog => isUserLog;

        public SplashscreenViewModel(IUserLogic userLogic)
        {
            this.userLogic = userLogic;
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            // Not awaited, so the splash shows while loading; a failed load still routes on.
            LoadContent().ContinueWith(t => this.OnLoadFinished(), TaskContinuationOptions.OnlyOnFaulted);
        }

        private async Task LoadContent()
        {

            // Cached credentials are only read when no FB user id is already held in memory.
            if (string.IsNullOrEmpty(userLogic.FBUserId))
            {
                userLogic.FBUserId = await CacheHandler.Get<string>(CacheKeys.FBId);
                userLogic.FBUserToken = await CacheHandler.Get<string>(CacheKeys.FBAccessToken);
                userLogic.FBRefreshToken = await CacheHandler.Get<string>(CacheKeys.FBRefreshToken);
            }

            await ConfigurationProvider.Load();

            // Read before the login check, so OnLoadFinished can route to onboarding regardless of
            // login state.
            haveSeenOnboarding = await CacheHandler.Get<bool>(CacheKeys.HasSeenOnboarding);
            hasError = false;
            if (userLogic.IsUserLogged)
            {
                // The stored refresh token is exchanged for a new id token. On success all three
                // credential values are replaced by the response.
                Refit.Insane.PowerPack.Data.Response<Models.Firebase.RefreshTokenResult> refreshTokenResult = await userLogic.RefreshToken(userLogic.FBRefreshToken);
                if (refreshTokenResult.IsSuccess)
                {
                    userLogic.FBUserToken = refreshTokenResult.Results.IdToken;
                    userLogic.FBUserId = refreshTokenResult.Results.UserId;
                    userLogic.FBRefreshToken = refreshTokenResult.Results.RefreshToken;
                   
                    // NOTE : need to wait for Id to be correct before fetching cache data
                    CacheHandler.UserIdentifier = userLogic.FBUserId;

                    isUserLog = true;
                }
                else
                {
                    // A failed refresh drops the user and leaves isUserLog false, so routing goes
                    // to Welcome.
                    userLogic.ClearCurrentUser();
                    System.Console.WriteLine("[Error] SpashscreenViewModel LoadContent failed to get id token");
                }
            }
            else
            {
                hasError = true;
                System.Console.WriteLine("[Warning] SpashscreenViewModel LoadContent AuthHandler user not logged in");
            }

            // Runs only when every step above completed. A thrown exception skips it and the
            // OnlyOnFaulted continuation calls it instead.
            await this.OnLoadFinished();
        }

        private async Task OnLoadFinished()
        {
            // Connectivity wins over everything else: with no internet the user lands on Welcome,
            // even if onboarding was never seen. If no helper is registered, this check is
            // skipped.
            if (Mvx.IoCProvider.TryResolve(out IConnectivityHelper connectivityHelper) && !connectivityHelper.HasInternet)
            {
                // No internet => Welcome
                await NavigationService?.ChangePresentation(new MvxClosePresentationHint(this));
                await NavigationService?.Navigate<WelcomeScreenViewModel>();
                return;
            }

            // Show Onboarding if haven't see it yet
            if (!haveSeenOnboarding)
            {
                // Each route first closes the splash through MvxClosePresentationHint, so it is
                // not left under the next screen.
                await NavigationService?.ChangePresentation(new MvxClosePresentationHint(this));
                await NavigationService?.Navigate<OnboardingViewModel>();
            }
            // goto welcome screen if the user is not logged in
            else if (!isUserLog || hasError)
            {
                // WelcomeScreenViewModel handle message if session expire 
                await NavigationService?.ChangePresentation(new MvxClosePresentationHint(this));
                await NavigationService?.Navigate<WelcomeScreenViewModel>();
            }
            // Go to main screen if user is log
            else if (IsUserLog)
            {
                await NavigationService?.ChangePresentation(new MvxClosePresentationHint(this));
                await NavigationService?.Navigate<MainViewModel>();
            }
        }
    }
}
