/*
 * Backs the account tab: it shows the favorite color preset, the name of the last car used and
 * whether the user is an owner, and it exposes commands that open the account sub-pages.
 * Initialize sets defaults without checking login. Load, called on its own, refreshes the preset,
 * car label and owner flag only when a user is logged in. The car label and HasCurrentCar both
 * come from the currentSelectedCar field, which GetLastCarUsed sets during Load and again after
 * the cars page closes. Color choice takes whatever preset the presets page returns.
 */
using System;
using System.Threading.Tasks;
using TALNENOR.Content.Translations;
using TALNENOR.Interop.Logics;
using TALNENOR.Models.ColorPresets;
using TALNENOR.Models.Entities.Account;
using TALNENOR.Models.Enum;
using TALNENOR.ViewModels.Extensions;
using TALNENOR.ViewModels.Helpers;
using TALNENOR.ViewModels.ViewModels.Account;
using TALNENOR.ViewModels.ViewModels.Base;
using TALNENOR.ViewModels.ViewModels.Cars;
using TALNENOR.ViewModels.ViewModels.Colors;
using TALNENOR.ViewModels.ViewModels.Common;
using TALNENOR.ViewModels.ViewModels.Onboarding;
using MvvmCross;
using MvvmCross.Commands;
using Xamarin.Essentials;

namespace TALNENOR.ViewModels.ViewModels.Home
{
    public class AccountViewModel : BaseViewModel, IManualLoadingViewModel
    {
        private Preset currentColorPreset;
        private bool isUserOwner;
        private bool presetNameDisplayed;
        private string labelCar;
        /// <summary>
        /// Last car returned by carLogic. Null means there is no car, which makes HasCurrentCar
        /// false and sets LabelCar back to the generic my-cars text.
        /// </summary>
        private Models.Entities.Cars.Car currentSelectedCar;
        private readonly IUserLogic userLogic;
        private readonly IUserCarLogic carLogic;

        private MvxAsyncCommand myAddressCommand;
        private MvxAsyncCommand myInfosCommand;
        private MvxAsyncCommand myCarsCommand;
        private MvxAsyncCommand paymentCommand;
        private MvxAsyncCommand becomeOwnerCommand;
        private MvxAsyncCommand aboutCommand;
        private MvxAsyncCommand bleCommand;
        private MvxAsyncCommand colorChoiceCommand;

        public Preset CurrentColorPreset
        {
            get => currentColorPreset;
            set => SetProperty(ref currentColorPreset, value);
        }

        public bool PresetNameDisplayed
        {
            get => presetNameDisplayed;
            set => SetProperty(ref presetNameDisplayed, value);
        }

        public bool IsUserOwner
        {
            get => isUserOwner;
            set => SetProperty(ref isUserOwner, value);
        }

        /// <summary>
        /// Computed from a field rather than stored with SetProperty, so it raises no change notice
        /// by itself; GetLastCarUsed raises one after each lookup.
        /// </summary>
        public bool HasCurrentCar => currentSelectedCar != null;

        public string LabelCar
        {
            get => labelCar;
            set => SetProperty(ref labelCar, value);
        }

        /// <summary>
        /// Each command is built on first read and cached in its field, so every binding gets the
        /// same instance.
        /// </summary>
        public MvxAsyncCommand MyAddressCommand => myAddressCommand ?? (myAddressCommand = new MvxAsyncCommand(MyAddressCommandExecute));

        public MvxAsyncCommand MyInfosCommand => myInfosCommand ?? (myInfosCommand = new MvxAsyncCommand(MyInfosCommandExecute));

        public MvxAsyncCommand MyCarsCommand => myCarsCommand ?? (myCarsCommand = new MvxAsyncCommand(MyCarsCommandExecute));

        public MvxAsyncCommand PaymentCommand => paymentCommand ?? (paymentCommand = new MvxAsyncCommand(PaymentCommandExecute));

        public MvxAsyncCommand BecomeOwnerCommand => becomeOwnerCommand ?? (becomeOwnerCommand = new MvxAsyncCommand(BecomeOwnerCommandExecute));

        public MvxAsyncCommand AboutCommand => aboutCommand ?? (aboutCommand = new MvxAsyncCommand(AboutCommandExecute));

        public MvxAsyncCommand BleCommand => bleCommand ?? (bleCommand = new MvxAsyncCommand(BleCommandExecute));

        public MvxAsyncCommand ColorChoiceCommand => colorChoiceCommand ?? (colorChoiceCommand = new MvxAsyncCommand(ColorChoiceCommandExecute));

        public AccountViewModel(IUserLogic userLogic, IUserCarLogic carLogic)
        {
            this.userLogic = userLogic;
            this.carLogic = carLogic;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // The default label is set before any car lookup, so the view has text before Load
            // runs. Load replaces it when a logged-in user has a last car.
            LabelCar = Resources.Account_MyCars;
            CurrentColorPreset = await ColorPresetsHandler.GetFavoriteColorPreset();
        }

        public async Task Load()
        {
            if (userLogic.IsUserLogged)
            {
                // The busy indicator covers the preset read and the car lookup, but not the owner
                // lookup below.
                using (StartBusyContext())
                {
                    CurrentColorPreset = await ColorPresetsHandler.GetFavoriteColorPreset();
                    PresetNameDisplayed = false;

                    await GetLastCarUsed();
                }

                UserInfoWithToggle userInfoWithToggle = await userLogic.GetCurrentUserInfo(false);
                // Missing user info counts as not being an owner, so IsUserOwner stays false when
                // the lookup returns nothing.
                IsUserOwner = userInfoWithToggle != null
                              && userInfoWithToggle.UserType == UserType.Owner;
            }
        }

        private async Task GetLastCarUsed()
        {
            currentSelectedCar = await carLogic.GetLastCarUsed();
            if (currentSelectedCar != null)
            {
                LabelCar = currentSelectedCar.Name;
            }
            else
            {
                LabelCar = Resources.Account_MyCars;
            }

            // Needed because HasCurrentCar has no setter; without this call, bindings keep the
            // value from before the lookup.
            RaisePropertyChanged(() => HasCurrentCar);
        }

        private Task MyInfosCommandExecute() => NavigationService.Navigate<InformationsViewModel>();

        private Task MyAddressCommandExecute() => NavigationService.Navigate<AddressViewModel>();

        private async Task MyCarsCommandExecute()
        {
            // Waits for the cars page to close. Its Car result is discarded and the last used car
            // is read again, so the label shows whatever carLogic reports after the page returns.
            await NavigationService.Navigate<MyCarsViewModel, bool, Models.Entities.Cars.Car>(false);
            using (StartBusyContext())
            {
                await GetLastCarUsed();
            }
        }

        private Task PaymentCommandExecute() => NavigationService.Navigate<PaymentModeViewModel>();

        /// <summary>
        /// Opens an external web page in the browser mode the system prefers, rather than
        /// navigating to a view model.
        /// </summary>
        private async Task BecomeOwnerCommandExecute() => await Browser.OpenAsync("https://app.parking-portal.example/", BrowserLaunchMode.SystemPreferred);

        private Task AboutCommandExecute() => NavigationService.Navigate<AboutViewModel>();

        private Task BleCommandExecute() => NavigationService.Navigate<BleViewModel>();

        private async Task ColorChoiceCommandExecute()
        {
            var preset = await NavigationService.Navigate<ColorPresetsViewModel, Preset>();
            // A null result means no preset came back. On iOS the default preset is shown instead;
            // on other platforms the current preset is kept.
            if (preset == null)
            {
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    CurrentColorPreset = ColorPresetsHandler.GetDefaultPreset();
                    PresetNameDisplayed = false;
                }

                return;
            }

            CurrentColorPreset = preset;
            PresetNameDisplayed = false;
        }
    }
}
