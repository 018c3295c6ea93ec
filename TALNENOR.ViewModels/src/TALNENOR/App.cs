/*
 * Sets up the MvvmCross container at startup and then launches the splash screen. Every creatable
 * type ending in "Logic" from UserLogic's assembly is registered under its interfaces as a lazy
 * singleton. A REST service, navigation, connectivity and diagnostics handlers are registered as
 * well.
 */
using Akavache;
using TALNENOR.Interop.Handlers;
using TALNENOR.Logic.User;
using TALNENOR.ViewModels.Helpers;
using TALNENOR.ViewModels.ViewModels.Onboarding;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.ViewModels;
using Refit.Insane.PowerPack.Services;
using System.Reflection;

namespace TALNENOR
{
    public class App : MvxApplication
    {
        public override void Initialize()
        {
            CreatableTypes(typeof(UserLogic).GetTypeInfo().Assembly)
                .EndingWith("Logic")
                .AsInterfaces()
                .RegisterAsLazySingleton();

            // A factory registration builds a new caching, auto-retrying REST service each time
            // IRestService is resolved.
            Mvx.IoCProvider.RegisterType<IRestService>(() => new RestServiceBuilder()
                                                                    .WithCaching(true)
                                                                    .WithAutoRetry(true)
                                                                    .BuildRestService(typeof(App).GetTypeInfo().Assembly));

            // Akavache uses this name for its cache storage, so it has to be set before the cache
            // is used.
            BlobCache.ApplicationName = "WattPark";
            Mvx.IoCProvider.ConstructAndRegisterSingleton<INavigationHandler, NavigationHandler>();
            Mvx.IoCProvider.ConstructAndRegisterSingleton<IConnectivityHelper, ConnectivityHelper>();
            // Unlike the two singletons above, this one is constructed only when it is first
            // resolved.
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IDiagnosticsHandler, AppCenterHandler>();

            RegisterAppStart<SplashscreenViewModel>();
        }
    }
}
