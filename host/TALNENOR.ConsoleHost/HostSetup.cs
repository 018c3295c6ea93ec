using Acr.UserDialogs;
using IxveVik.Droid.Handlers;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using TALNENOR.Interop.Handlers;
using TALNENOR.Models.Constants;
using System.Globalization;
using System.Threading.Tasks;

namespace TALNENOR.ConsoleHost
{
    /// <summary>
    /// Does what the Android host's Setup and MainApplication do: the IoC registrations, the platform
    /// handlers, then App.Initialize and the app start it registered.
    /// </summary>
    public static class HostSetup
    {
        public static MvxNavigationService Initialize(IMvxViewPresenter presenter)
        {
            // The app runs under the phone's culture, French, as its texts and number parsing expect.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentCulture =
                CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo("fr-FR");
            Mvx.IoCProvider = new MvxIoCProvider();
            var navigationService = new MvxNavigationService();
            Mvx.IoCProvider.RegisterSingleton<IMvxNavigationService>(navigationService);
            Mvx.IoCProvider.RegisterSingleton<IMvxMessenger>(new MvxMessenger());
            if (presenter != null)
                Mvx.IoCProvider.RegisterSingleton(presenter);

            Mvx.IoCProvider.RegisterSingleton<IUserDialogs>(() => UserDialogs.Instance);
            Mvx.IoCProvider.RegisterSingleton<IPushNotificationsHandler>(new AndroidPushNotificationsHandler());
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IPlatformBluetoothBLEHandler, ConsoleBluetoothBLEHandler>();

            new App().Initialize();

            // A console has no display density: the phone's usual one stands in.
            SystemConstants.ScreenDensity = 2;
            SystemConstants.DensityToImageSize(SystemConstants.ScreenDensity);
            return navigationService;
        }

        public static Task Start() => Mvx.IoCProvider.Resolve<IMvxAppStart>().StartAsync();
    }
}
