/*
 * Tracks internet connectivity for the main view. When the connection stays lost for five seconds,
 * it closes this view and navigates to the welcome screen. Initialize resolves an optional
 * connectivity helper and weakly subscribes to its HasInternet. OnConnectivityChanged mirrors that
 * value and starts ShowWelcomePage, and ViewDestroy drops the subscription.
 */
using System.Threading.Tasks;
using Acr.UserDialogs;
using TALNENOR.Interop.Handlers;
using TALNENOR.Interop.Logics;
using TALNENOR.ViewModels.ViewModels.Base;
using TALNENOR.ViewModels.ViewModels.Onboarding;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Presenters.Hints;
using MvvmCross.ViewModels;
using MvvmCross.WeakSubscription;

namespace TALNENOR.ViewModels.ViewModels.Home
{
    public class MainViewModel : BaseViewModel
    {
        /// <summary>
        /// Grace period, in milliseconds, before a lost connection leads to the welcome screen.
        /// </summary>
        private const int TimerForCheckInternet = 5000;
        private readonly IUserDialogs userDialogs;
        private readonly INavigationHandler navigationHandler;
        private IConnectivityHelper connectivityHelper;
        private bool hasInternet;
        /// <summary>
        /// True while a delayed check is pending, so repeated loss notices start only one check.
        /// </summary>
        private bool timerNoInternetInProgress;
        private MvxNotifyPropertyChangedEventSubscription connectivityChangedToken;

        public IUserLogic UserLogic { get; }

        public bool HasInternet
        {
            get => hasInternet;
            set => SetProperty(ref hasInternet, value);
        }

        public MainViewModel(IUserLogic userLogic, IUserDialogs userDialogs, INavigationHandler navigationHandler)
        {
            UserLogic = userLogic;
            this.userDialogs = userDialogs;
            this.navigationHandler = navigationHandler;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // When no helper is registered, HasInternet stays false and no change is ever
            // reported.
            if (Mvx.IoCProvider.TryResolve(out IConnectivityHelper connectivityHelper))
            {
                this.connectivityHelper = connectivityHelper;
                HasInternet = connectivityHelper.HasInternet;
                connectivityChangedToken = connectivityHelper.WeakSubscribe(() => connectivityHelper.HasInternet, OnConnectivityChanged);
            }
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            // Disposing the token ends the weak subscription. It is then set to null so a later
            // ViewDestroy has nothing left to dispose.
            connectivityChangedToken?.Dispose();
            connectivityChangedToken = null;
            base.ViewDestroy(viewFinishing);
        }

        private void OnConnectivityChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            System.Console.WriteLine($"MainViewModel OnConnectivityChanged HasInternet {connectivityHelper.HasInternet}");
            HasInternet = connectivityHelper.HasInternet;

            // Example: a loss at 0 s starts the wait. If the connection returns at 3 s,
            // HasInternet is true at 5 s and no navigation happens.
            if (!HasInternet
                && !timerNoInternetInProgress)
            {
                timerNoInternetInProgress = true;
                ShowWelcomePage();
            }
        }

        private async Task ShowWelcomePage()
        {
            await Task.Delay(TimerForCheckInternet);
            if (!HasInternet)
            {
                await NavigationService?.ChangePresentation(new MvxClosePresentationHint(this));
                await NavigationService?.Navigate<WelcomeScreenViewModel>();
            }

            // Cleared in both outcomes so that a later loss can start a new check.
            timerNoInternetInProgress = false;
        }
    }
}
