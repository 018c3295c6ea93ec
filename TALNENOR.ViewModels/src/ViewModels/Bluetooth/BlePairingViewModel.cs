/*
 * Drives the screen that pairs the phone with a charging station over Bluetooth Low Energy for one
 * booking, and turns each station notification into a title, an info text, an animation state and
 * plug-selection flags for the view. Prepare stores the booking. Initialize loads the favourite
 * color preset, the last car's plug type and the wallet IP, which comes from cache when offline
 * and is fetched otherwise. Every ViewAppearing starts a connection attempt. The overridden
 * Station* hooks then move the screen through connection, config, authentication, synchro,
 * animation, plug selection and plug or unplug tracking; synchro results are posted to the parking
 * logic, or queued in cache when there is no internet. Five taps on the title reveal the handler's
 * log and keep it refreshed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using TALNENOR.Content.Translations;
using TALNENOR.Interop.Handlers;
using TALNENOR.Interop.Logics;
using TALNENOR.Logic.Services;
using TALNENOR.Models.Bluetooth;
using TALNENOR.Models.ColorPresets;
using TALNENOR.Models.Entities.Booking;
using TALNENOR.Models.Entities.Common;
using TALNENOR.Models.Enum;
using TALNENOR.Models.Enum.Bluetooth;
using TALNENOR.ViewModels.Extensions;
using TALNENOR.ViewModels.Helpers;
using TALNENOR.ViewModels.ViewModels.Common;
using TALNENOR.ViewModels.ViewModels.Common.Modal;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using MvvmCross.WeakSubscription;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace TALNENOR.ViewModels.ViewModels.Bluetooth
{
    /// <summary>
    /// Takes a BookingPreview as its navigation parameter and closes with a BoolParam that carries
    /// CheckoutDone, so the caller learns whether checkout finished.
    /// </summary>
    public class BlePairingViewModel : BaseBleViewModel, IMvxViewModel<BookingPreview, BoolParam>, IExtendBooking
    {
        #region Public Properties

        /// <summary>
        /// Set by Prepare. Supplies the HardwareId to connect to, the Id matched against synchro
        /// results, and the dates and powers packed into the auth message. Synchro may set its
        /// Status to Terminated.
        /// </summary>
        public BookingPreview BookingInfo { get; set; }

        public Preset CurrentColorPreset
        {
            get => currentColorPreset;
            set => SetProperty(ref currentColorPreset, value);
        }

        /// <summary>
        /// Read straight from the platform handler and null when there is no handler. Bound views
        /// are told of changes only after TapTitleCommandExecute has subscribed OnLogChanged.
        /// </summary>
        public string Log =>
            platform?.Log;

        public MvxAsyncCommand ExtandBookingCommand
            => extandBookingCommand ??
               (extandBookingCommand = new MvxAsyncCommand(ExtendBookingCommandExecute));

        public MvxAsyncCommand RetryCommand
            => retryCommand ??
               (retryCommand = new MvxAsyncCommand(ConnectionCommandExecute));

        public MvxAsyncCommand ProblemCommand
            => problemCommand ??
               (problemCommand = new MvxAsyncCommand(ProblemCommandExecute));

        public MvxAsyncCommand NavigateToBookingCommand
            => navigateToBookingCommand ??
               (navigateToBookingCommand = new MvxAsyncCommand(NavigateToBookingCommandExecute));

        public MvxCommand TapTitleCommand
            => tapTitleCommand ??
               (tapTitleCommand = new MvxCommand(TapTitleCommandExecute));

        /// <summary>
        /// Copies the current handler log to the clipboard, then shows a short confirmation toast.
        /// </summary>
        public MvxAsyncCommand CopyLogCommand
            => new MvxAsyncCommand(
                async () =>
                {
                    await Clipboard.SetTextAsync(platform?.Log);
                    await DialogHelper.ShowToast("Log copié");
                });

        public BleAnimationState AnimState
        {
            get => animState;
            set
            {
                // IsLoading and IsManageBookingButtonVisible are derived from AnimState, so they
                // have to be raised along with it.
                SetProperty(ref animState, value);
                RaisePropertyChanged(() => IsLoading);
                RaisePropertyChanged(() => IsManageBookingButtonVisible);
            }
        }

        public IUserLogic UserLogic
        {
            get => userLogic;
            set => SetProperty(ref userLogic, value);
        }

        public string TitleLabel
        {
            get => titleLabel;
            set => SetProperty(ref titleLabel, value);
        }

        public string TopInfoTextLabel
        {
            get => topInfoTextLabel;
            set => SetProperty(ref topInfoTextLabel, value);
        }

        public string InfoLabel
        {
            get => infoLabel;
            // Each assignment hides the label, stores the text, then shows it again, so
            // IsInfoLabelVisible always ends up true, even for an empty string. If it was already
            // true, a false change and a true change are both raised.
            set
            {
                IsInfoLabelVisible = false;
                SetProperty(ref infoLabel, value);
                IsInfoLabelVisible = true;
            }
        }

        public bool IsInfoLabelVisible
        {
            get => isInfoLabelVisible;
            set => SetProperty(ref isInfoLabelVisible, value);
        }

        public bool IsLoading =>
            AnimState == BleAnimationState.Loading;

        /// <summary>
        /// Shown only once the station has reported a plug state: Plugged, Charging or Unplugged.
        /// Loading, Error, PlugSelection and CheckoutDone hide it.
        /// </summary>
        public bool IsManageBookingButtonVisible =>
            AnimState == BleAnimationState.Plugged || AnimState == BleAnimationState.Charging || AnimState == BleAnimationState.Unplugged;

        public bool ShouldDisplayExtendBookingLayer
        {
            get => shouldDisplayExtendBookingLayer;
            set => SetProperty(ref shouldDisplayExtendBookingLayer, value);
        }

        public bool IsSelectPlugVisible
        {
            get => isSelectPlugVisible;
            set => SetProperty(ref isSelectPlugVisible, value);
        }

        public bool IsAnimationVisible
        {
            get => isAnimationVisible;
            set => SetProperty(ref isAnimationVisible, value);
        }

        /// <summary>
        /// Becomes true on the fifth title tap and stays true, because tapCount is only ever
        /// incremented.
        /// </summary>
        public bool LogIsDisplayed =>
            tapCount >= 5;

        public bool IsLabelSelectionPlugT2Visible
        {
            get => isLabelSelectionPlugT2Visible;
            set => SetProperty(ref isLabelSelectionPlugT2Visible, value);
        }

        public bool IsLabelSelectionPlugTEVisible
        {
            get => isLabelSelectionPlugTEVisible;
            set => SetProperty(ref isLabelSelectionPlugTEVisible, value);
        }

        #endregion

        #region Private Members

        private Preset currentColorPreset;

        private MvxAsyncCommand retryCommand;
        private MvxAsyncCommand problemCommand;
        private MvxAsyncCommand extandBookingCommand;
        private MvxAsyncCommand navigateToBookingCommand;
        private MvxCommand tapTitleCommand;
        private MvxNotifyPropertyChangedEventSubscription logChangedToken;

        /// <summary>
        /// Starts visible so the connection animation shows before any station message arrives.
        /// </summary>
        private bool isAnimationVisible = true;
        /// <summary>
        /// Guards the single automatic reconnect in ConnectionCommandExecute.
        /// </summary>
        private bool isFirstTime = true;
        private bool bleInError;

        private bool isInfoLabelVisible;
        private bool isSelectPlugVisible;
        private bool isLabelSelectionPlugT2Visible;
        private bool isLabelSelectionPlugTEVisible;

        private string titleLabel;
        private string infoLabel;
        /// <summary>
        /// Filled in Initialize and sent in the auth message after ToValidLengthWip.
        /// </summary>
        private string walletIp;
        private string topInfoTextLabel;

        private int tapCount;

        /// <summary>
        /// Last plug notification received. StationPlugged and StationUnplugged change AnimState
        /// only when this holds the opposite state, and StationConnectionErrorReceived resets it to
        /// Unknow.
        /// </summary>
        private BlePlugStatus plugStatus;

        private BleAnimationState animState;

        private IUserLogic userLogic;
        private IPlatformBluetoothBLEHandler platform;
        private IConnectivityHelper connectivityHelper;

        /// <summary>
        /// Ten characters: day, month, two-digit year, hour on the 24-hour clock and minute.
        /// DateFillConst has the same width.
        /// </summary>
        private const string DateFormatConst = "ddMMyyHHmm";
        private const string DateFillConst = "__________";

        private bool shouldDisplayExtendBookingLayer;

        #endregion

        #region Constructor

        /// <summary>
        /// Both services come from the IoC container. The handler is used for logging and for the
        /// log panel, and the connectivity helper chooses the offline paths.
        /// </summary>
        public BlePairingViewModel(IPlatformBluetoothBLEHandler platform, IConnectivityHelper connectivityHelper)
        {
            this.platform = platform;
            this.connectivityHelper = connectivityHelper;
        }

        #endregion

        #region Overrided Methods

        /// <summary>
        /// MvvmCross calls Prepare before Initialize, so BookingInfo is available to every later
        /// step.
        /// </summary>
        public void Prepare(BookingPreview parameter)
        {
            BookingInfo = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // The same preset is later sent to the station by SetAnimation, and its full name
            // fills the top info text until synchro replaces it with parking info.
            CurrentColorPreset = await ColorPresetsHandler.GetFavoriteColorPreset();
            TopInfoTextLabel = CurrentColorPreset.NameComplete;

            if (Mvx.IoCProvider.TryResolve(out IUserCarLogic userCarLogic))
            {
                // Only Type2 and TypeE preselect a plug label. Other plug types leave both labels
                // hidden.
                switch ((await userCarLogic.GetLastCarUsed()).PlugType)
                {
                    case PlugType.Type2:
                        IsLabelSelectionPlugT2Visible = true;
                        break;
                    case PlugType.TypeE:
                        IsLabelSelectionPlugTEVisible = true;
                        break;
                }
            }
            
            // Compared with false rather than negated: a null helper gives null, which is not
            // false, so the public IP is fetched. The cached address is used only when the helper
            // reports no internet.
            if (this.connectivityHelper?.HasInternet == false)
            {
                walletIp = await CacheHandler.Get<string>(CacheKeys.ConnectionIP);
            }
            else
            {
                walletIp = await PublicIPFetcher.GetPublicIP();
            }
        }

        public override void ViewAppearing()
        {
            // Each time the view appears a new connection attempt starts. The returned task is not
            // awaited, so the view appears without waiting for the connection.
            base.ViewAppearing();

            ConnectionCommandExecute();
        }

        /// <summary>
        /// Methode de test permettant de simuler en boucle la sequence d'animations BLE
        /// </summary>
        private async Task PlayScenarioForTest()
        {
            int stepDelay = 10000;

            while (true)
            {
                IsInfoLabelVisible = false;
                IsInfoLabelVisible = true;

                AnimState = BleAnimationState.Loading;
                InfoLabel = Resources.BleColorPresetMessage;
                TitleLabel = Resources.BleTitleConexion;
                await Task.Delay(1000);
                
                IsInfoLabelVisible = false;
                InfoLabel = Resources.BleGeoConfigMessage;
                IsInfoLabelVisible = true;

                await Task.Delay(1000);

                IsInfoLabelVisible = false;
                InfoLabel = Resources.BleAuthentificationMessage;
                IsInfoLabelVisible = true;

                await Task.Delay(1000);

                IsInfoLabelVisible = false;
                InfoLabel = Resources.BleCharacteristicsMessage;
                IsInfoLabelVisible = true;

                AnimState = BleAnimationState.Initializing;
                IsInfoLabelVisible = true;
                TitleLabel = Resources.BleTitleConnected;
                await Task.Delay(stepDelay);

                AnimState = BleAnimationState.Plugged;
                TitleLabel = Resources.BleTitlePluged;
                InfoLabel = string.Empty;

                IsPlugged = true;
                await Task.Delay(stepDelay);

                AnimState = BleAnimationState.Error;
                TitleLabel = Resources.BleTitleError;
                InfoLabel = string.Empty;
                ConnectionError = true;

                plugStatus = BlePlugStatus.Unknow;
                await Task.Delay(stepDelay);

                AnimState = BleAnimationState.Plugged;
                ConnectionError = false;
                TitleLabel = Resources.BleTitlePluged;
                InfoLabel = string.Empty;
                IsPlugged = true;
                await Task.Delay(stepDelay);

                IsInfoLabelVisible = false;
                AnimState = BleAnimationState.Unplugged;
                TitleLabel = Resources.BleTitleUnpluged;
                InfoLabel = string.Empty;
                IsPlugged = false;
                await Task.Delay(stepDelay);

                IsInfoLabelVisible = true;
                AnimState = BleAnimationState.CheckoutDone;
                CheckoutDone = true;
                await Task.Delay(stepDelay);
            }
        }

        /// <summary>
        /// If IsConnected is already true, the call is logged as a rediscovery. Either way the
        /// error and busy flags are cleared and the station config is requested.
        /// </summary>
        protected override void StationConnected()
        {
            if (IsConnected)
            {
                Console.WriteLine("[Bluetooth] Service rediscovered");
                platform?.AddLine("Service rediscovered");
            }

            Console.WriteLine("[Bluetooth] StationConnected");
            platform?.AddLine("StationConnected");

            IsConnected = true;
            ConnectionError = false;
            IsBusy = false;

            InfoLabel = Resources.BleGeoConfigMessage;
            TitleLabel = Resources.BleTitleConexion;

            GetConfigCommandExecute();
        }

        protected override void SearchCaracteristics()
        {
            base.SearchCaracteristics();

            InfoLabel = Resources.BleCharacteristicsMessage;
        }

        /// <summary>
        /// Authentication goes on to SynchroOut only while ConnectionError is false. Otherwise the
        /// screen switches to the error state, and the error title is shown in both labels.
        /// </summary>
        protected override void StationAuthentified(BleInstructionWithResponse response)
        {
            base.StationAuthentified(response);

            if (!ConnectionError)
            {
                InfoLabel = Resources.BleAuthentificationMessage;
                SynchroOut();
            }
            else
            {
                AnimState = BleAnimationState.Error;
                InfoLabel = Resources.BleTitleError;
                TitleLabel = Resources.BleTitleError;
            }
        }

        /// <summary>
        /// Resetting plugStatus to Unknow means the next plug or unplug notification only records
        /// the state and does not animate, because neither transition check matches Unknow.
        /// </summary>
        protected override void StationConnectionErrorReceived()
        {
            base.StationConnectionErrorReceived();
            
            AnimState = BleAnimationState.Error;
            TitleLabel = Resources.BleTitleError;
            InfoLabel = string.Empty;
            plugStatus = BlePlugStatus.Unknow;
        }

        /// <summary>
        /// Hides the plug selector and brings back the animation while the station prepares to
        /// accept a plug.
        /// </summary>
        protected override void StationReadyToPlug()
        {
            base.StationReadyToPlug();

            AnimState = BleAnimationState.Initializing;
            IsSelectPlugVisible = false;
            IsAnimationVisible = true;

            IsInfoLabelVisible = true;
            TitleLabel = Resources.BleTitleConnected;
        }

        /// <summary>
        /// Animates only on an Unplugged to Plugged transition. For example, with plugStatus
        /// Unknow, a first Plugged notification just records Plugged, and a later Unplugged then
        /// Plugged pair animates both times.
        /// </summary>
        protected override void StationPlugged()
        {
            base.StationPlugged();

            if (plugStatus == BlePlugStatus.Unplugged)
            {
                AnimState = BleAnimationState.Plugged;
                TitleLabel = Resources.BleTitlePluged;
            }

            plugStatus = BlePlugStatus.Plugged;
        }

        /// <summary>
        /// Mirrors StationPlugged: the unplugged animation plays only when the previous state was
        /// Plugged, and the info label is hidden for it.
        /// </summary>
        protected override void StationUnplugged()
        {
            base.StationUnplugged();

            if (plugStatus == BlePlugStatus.Plugged)
            {
                IsInfoLabelVisible = false;
                AnimState = BleAnimationState.Unplugged;
                TitleLabel = Resources.BleTitleUnpluged;
            }

            plugStatus = BlePlugStatus.Unplugged;
        }

        /// <summary>
        /// Resets the screen to the searching state and clears ConnectionError before each attempt,
        /// so RetryCommand starts from a clean state.
        /// </summary>
        protected override async Task ConnectionCommandExecute()
        {
            TitleLabel = Resources.BleTitleConexion;
            InfoLabel = Resources.BleSearchMessage;
            AnimState = BleAnimationState.Loading;

            ConnectionError = false;
          
            // A failed Init only shows a toast. The connection attempt still goes ahead.
            if (!await BluetoothBLEHandler.Init())
            {
                DialogHelper.ShowErrorToast("Veuillez vérifier que le Bluetooth est activé sur votre téléphone");
            }

            Console.WriteLine("[Bluetooth] Connection");
            platform?.AddLine("Connection");

            // Set before the attempt, so the notifications that come while Connect is awaited can
            // clear it.
            IsBusy = true;
            // Connects to the station identified by the booking's HardwareId. A successful connect
            // returns here, and progress then arrives through the Station* hooks.
            if (!await BluetoothBLEHandler.Connect(BookingInfo.HardwareId))
            {
                // Only the very first failed connect in this view model's lifetime is retried
                // automatically. isFirstTime is never set back, so a failure after RetryCommand
                // goes straight to the error notification.
                if (isFirstTime)
                {
                    isFirstTime = false;
                    // The retry awaits a full second run of this method, which resets the labels,
                    // state and busy flag again before reconnecting.
                    await ConnectionCommandExecute().ConfigureAwait(false);
                    return;
                }

                // Reports the failure through a BluetoothBLEHandler built by the IoC container,
                // using the same StationConnectionErrorReceived message type that a station error
                // uses.
                Mvx.IoCProvider.IoCConstruct<BluetoothBLEHandler>().NotifyViewModel(BleMessageType.StationConnectionErrorReceived, null);
            }
        }

        /// <summary>
        /// Sends the Config instruction with "T" for a Type 2 plug and hides the animation.
        /// SetPlugE sends "E", and SetNoPlug sends "N".
        /// </summary>
        protected override void SetPlug2()
        {
            Console.WriteLine($"Selected plug : {Resources.Car_PlugType_Type2}");
            BluetoothBLEHandler.FormatAndSendMessage(BleInstruction.Config, "T");
            IsAnimationVisible = false;
        }

        protected override void SetPlugE()
        {
            Console.WriteLine($"Selected plug : {Resources.Car_PlugType_TypeE}");
            BluetoothBLEHandler.FormatAndSendMessage(BleInstruction.Config, "E");
            IsAnimationVisible = false;
        }

        /// <summary>
        /// Unlike the two plug choices, choosing no plug hides the selector and shows the animation
        /// again.
        /// </summary>
        protected override void SetNoPlug()
        {
            Console.WriteLine($"Selected plug : {Resources.Car_PlugType_No}");
            BluetoothBLEHandler.FormatAndSendMessage(BleInstruction.Config, "N");
            IsSelectPlugVisible = false;
            IsAnimationVisible = true;
        }

        /// <summary>
        /// Without a favourite preset the base behaviour is used. With one, its colors are
        /// formatted for BLE and sent as the SetAnimation instruction.
        /// </summary>
        protected override void SetAnimation()
        {
            if (CurrentColorPreset == null)
            {
                base.SetAnimation();
            }
            else
            {
                InfoLabel = Resources.BleColorPresetMessage;
                BluetoothBLEHandler.FormatAndSendMessage(BleInstruction.SetAnimation, ColorPresetsHandler.FormatPresetColorsForBLE(CurrentColorPreset));
            }
        }

        /// <summary>
        /// Holds the PlugSelection state for one second, then swaps the animation for the plug
        /// selector and replaces the preset name with the booking's parking info.
        /// </summary>
        protected override async void SetAnimationReceived()
        {
            base.SetAnimationReceived();

            AnimState = BleAnimationState.PlugSelection;
            await Task.Delay(1000);

            IsAnimationVisible = false;
            IsSelectPlugVisible = true;
           
            InfoLabel = string.Empty;
            TopInfoTextLabel = BookingInfo?.ParkingInfosText;
        }

        /// <summary>
        /// Marks checkout done, then synchronizes again so the station's latest results are read
        /// after checkout.
        /// </summary>
        protected override void StationCheckoutDone()
        {
            base.StationCheckoutDone();

            AnimState = BleAnimationState.CheckoutDone;

            SynchroOut();
        }

        /// <summary>
        /// Only the error case is handled here. A config received without error leaves the screen
        /// unchanged.
        /// </summary>
        protected override void StationConfigReceived()
        {
            base.StationConfigReceived();

            if (ConnectionError)
            {
                AnimState = BleAnimationState.Error;
                InfoLabel = string.Empty;
            }
        }

        protected override async Task StationSynchroReceived(SynchroResults result)
        {
            base.StationSynchroReceived(result);

            // Null when the result or its list is null. Every test below uses ?. or compares
            // Count, so a null list reaches the "No synchro result to send" branch.
            List<SynchroResult> resas = result?.Resas;

            // Matching uses EndsWith, so a station BookingId of "0000042" matches booking Id "42".
            // Only the first match is removed from the list before anything is sent or cached.
            if (resas?.Count > 0 && resas.Any(sb => sb.BookingId != null && sb.BookingId.EndsWith(BookingInfo.Id)))
            {
                SynchroResult synchroResultToRemove =
                    resas.Where(sb => sb.BookingId != null && sb.BookingId.EndsWith(BookingInfo.Id)).FirstOrDefault();
                if (synchroResultToRemove != null)
                {
                    resas.Remove(synchroResultToRemove);
                    
                    var errorMessage = $"[Bluetooth] Current booking {BookingInfo.Id} has been returned by station, excluded before send to API";
                    
                    Console.WriteLine(errorMessage);
                    platform?.AddLine(errorMessage);

                    if (Mvx.IoCProvider.TryResolve(out IDiagnosticsHandler diagnosticsHandler))
                    {
                        diagnosticsHandler.HandleError(new Exception(errorMessage), null);
                    }
                }
            }
            
            // With results and no internet, the results are queued for later sending and the
            // matching bookings are dropped from the cached booking list. The online post below is
            // skipped in that case.
            if (resas?.Count > 0 && this.connectivityHelper?.HasInternet == false)
            {
                var lastResultsContainers = 
                    await CacheHandler.Get<List<OfflineSynchroDataContainer>>(CacheKeys.PendingCheckoutSynchro);
                
                // A missing cache entry starts a new queue, so earlier pending containers are kept
                // and the new one is appended.
                lastResultsContainers ??= new List<OfflineSynchroDataContainer>();
                
                // Each container records the checkout bodies together with the parking and station
                // they belong to, so they can be posted later with the same identifiers as the
                // online branch.
                lastResultsContainers.Add(new OfflineSynchroDataContainer
                {
                    CheckoutBodies = result.ToCheckoutBodies(),
                    ParkingId = BookingInfo.Parking?.Id,
                    StationId = BookingInfo.StationId
                });

                CacheHandler.Save(CacheKeys.PendingCheckoutSynchro, lastResultsContainers);
                
                // Only the cached booking list is edited here. The booking shown on this screen is
                // handled by the status update at the end of the method.
                var cachedBookings =
                    await CacheHandler.Get<List<BookingPreview>>(CacheKeys.UserBookings);

                if (cachedBookings?.Count > 0)
                {
                    List<BookingPreview> bookingPreviewsToRemove = new List<BookingPreview>();

                    // Every cached booking whose Id exactly equals a returned BookingId is
                    // removed. This test is an exact match, unlike the EndsWith test used above.
                    foreach (var bp in cachedBookings)
                    {
                        foreach (var sr in result.Resas)
                        {
                            if (bp.Id == sr.BookingId)
                            {
                                bookingPreviewsToRemove.Add(bp);
                                break;
                            }
                        }
                    }

                    foreach (var bookingPreviewToRemove in bookingPreviewsToRemove)
                    {
                        cachedBookings.Remove(bookingPreviewToRemove);
                    }
                    
                    // The old entry is removed before the filtered list is saved under the same
                    // key.
                    CacheHandler.RemoveCache<List<BookingPreview>>(CacheKeys.UserBookings);
                    
                    await CacheHandler.Save(
                        CacheKeys.UserBookings, cachedBookings);
                }
            }
            else if (resas?.Count > 0
                     && !String.IsNullOrEmpty(BookingInfo?.StationId)
                     && Mvx.IoCProvider.TryResolve(out IParkingLogic parkingLogic)
                     && Mvx.IoCProvider.TryResolve(out userLogic)
                     && UserLogic.IsUserLogged)
            {
                // Reached only with results, a station id, both services resolved and a logged-in
                // user. TryResolve writes userLogic straight into the field, so SetProperty is
                // bypassed and no change is raised.
                parkingLogic.PostSynchroResults(UserLogic.FBUserToken, BookingInfo.Parking?.Id,
                    BookingInfo.StationId, result.ToCheckoutBodies());
            }
            else if (resas == null || resas?.Count == 0)
            {
                // Null and empty result lists both end here and only log.
                Console.WriteLine("[Bluetooth] No synchro result to send");
                platform?.AddLine("No synchro result to send");
            }
            else
            {
                Console.WriteLine("[Bluetooth] Can't send synchro result");
                platform?.AddLine("Can't send synchro result");
            }

            // A synchro that arrives while still Loading is the first one after connecting. The
            // station config then decides between going straight to Plugged or sending the color
            // animation. Any later synchro marks the booking Terminated.
            if (AnimState == BleAnimationState.Loading)
            {
                if (StationConfig != null && StationConfig.IsPlugged)
                {
                    AnimState = BleAnimationState.Plugged;
                    TitleLabel = Resources.BleTitlePluged;
                    InfoLabel = string.Empty;
                    // Called directly after AnimState is already set to Plugged, so plugStatus is
                    // recorded as Plugged and a later unplug can animate.
                    StationPlugged();
                }
                else
                {
                    SetAnimation();
                }
            }
            else
            {
                BookingInfo.Status = BookingStatus.Terminated;
            }
        }

        /// <summary>
        /// Only shows the extend-booking layer. The extension itself is handled through that layer.
        /// </summary>
        protected async Task ExtendBookingCommandExecute()
        {
            ShouldDisplayExtendBookingLayer = true;
        }
        
        protected override async Task CloseViewModelCommandExecute()
        {
            // Passes CheckoutDone back to the caller as the close result.
            await NavigationService.Close(this, new BoolParam(CheckoutDone));
        }

        /// <summary>
        /// A failed date parse is only logged. The matching field then falls back to DateFillConst
        /// below, and authentication still goes ahead.
        /// </summary>
        protected override void AuthCommandExecute()
        {
            if (!DateTime.TryParse(BookingInfo?.StartDate, out DateTime startBookingDate))
            {
                Console.WriteLine("Erreur lors de l'authentification Parsing Booking Start Date KO");
            }

            if (!DateTime.TryParse(BookingInfo?.EndDate, out DateTime endBookingDate))
            {
                Console.WriteLine("Erreur lors de l'authentification Parsing Booking End Date KO");
            }

            if (!DateTime.TryParse(BookingInfo?.RechargeStartDate, out DateTime startEffectivChargeDate))
            {
                Console.WriteLine("Erreur lors de l'authentification Parsing Effective Start Date KO");
            }

            if (!DateTime.TryParse(BookingInfo?.RechargeEndDate, out DateTime endEffectivChargeDate))
            {
                Console.WriteLine("Erreur lors de l'authentification Parsing Effective End Date KO");
            }

            if (!DateTime.TryParse(BookingInfo?.ConnectionDate, out DateTime startUnplugDate))
            {
                Console.WriteLine("Erreur lors de l'authentification Parsing Unplug Start Date KO");
            }

            if (!DateTime.TryParse(BookingInfo?.DisconnectionDate, out DateTime endUnplugDate))
            {
                Console.WriteLine("Erreur lors de l'authentification Parsing Unplug End Date KO");
            }

            // Keeps the first run of digits in CalendarPower, so "12h" gives "12". With no digits
            // the value is an empty string before the length helper.
            string powerCalendarHours = Regex.Match(BookingInfo?.CalendarPower, @"\d+").Value;

            // Failed date parses leave default(DateTime), which is sent as DateFillConst. The ten
            // underscores match the ten characters of the ddMMyyHHmm format, so every date field
            // keeps the same width. Power values lose both '.' and ',' so the result does not
            // depend on the culture's decimal separator; each power is written with one decimal, so
            // "7.4" becomes "74" and 22 "220" before the length helper. MinMaxPower is the max value
            // followed by the min value, so 22 and 7.4 give "220" + "74" before each part's length
            // is fixed.
            AuthMessage authMessage = new AuthMessage
                                       {
                                           BookingId = BookingInfo.Id.ToValidLengthBid(), 
                                           WalletIp = walletIp.ToValidLengthWip(),
                                           DateNow = DateTime.Now.ToString(DateFormatConst),
                                           StartBookingDate =  startBookingDate != default(DateTime) ? startBookingDate.ToString(DateFormatConst) : DateFillConst,
                                           EndBookingDate = endBookingDate != default(DateTime) ? endBookingDate.ToString(DateFormatConst) : DateFillConst, 
                                           StartEffectivChargeDate =
                                               startEffectivChargeDate != default(DateTime) ? startEffectivChargeDate.ToString(DateFormatConst) : DateFillConst, 
                                           EndEffectivChargeDate = endEffectivChargeDate != default(DateTime) ? endEffectivChargeDate.ToString(DateFormatConst) : DateFillConst, 
                                           StartUnplugDate = startUnplugDate != default(DateTime) ? startUnplugDate.ToString(DateFormatConst) : DateFillConst, 
                                           EndUnplugDate = endUnplugDate != default(DateTime) ? endUnplugDate.ToString(DateFormatConst) : DateFillConst, 
                                           PowerCalendarHours = powerCalendarHours.ToValidLengthCalendarHours(), 
                                           CharginPower = BookingInfo?.AllocatedPower.Replace(".", "").Replace(",", "").ToValidLengthCharginPower() ?? "______",
                                           MinMaxPower = $"{BookingInfo?.MaxPower.ToString("0.0").Replace(".", "").Replace(",", "").ToValidLengthMinMaxPower()}{BookingInfo?.MinPower.ToString("0.0").Replace(".", "").Replace(",", "").ToValidLengthMinMaxPower()}"
                                       };

            // Serialization and sending share one try block, so a failure in either shows the
            // authentication error toast and is logged to the console and the handler log.
            try
            {
                var jsonAuth = JsonConvert.SerializeObject(authMessage);
                BluetoothBLEHandler.FormatAndSendMessage(BleInstruction.Auth, jsonAuth);
            }
            catch (Exception ex)
            {
                DialogHelper.ShowErrorToast(Resources.Error_Ble_Authentication);
                Console.WriteLine($"Erreur lors de l'authentification {ex}");
                platform?.AddLine($"Erreur lors de l'authentification {ex}");
            }
        }

        #endregion

        #region Private Methods

        private bool BleCommunicationCanExecute()
        {
            return !IsBusy && IsConnected;
        }

        /// <summary>
        /// Opens the issue report for this booking.
        /// </summary>
        private async Task ProblemCommandExecute()
        {
            await NavigationService?
                .Navigate<ReportIssueViewModel, BookingPreview>(BookingInfo);
        }

        private Task NavigateToBookingCommandExecute()
        {
            // Opens the booking screen for this booking, resolved by type.
            return NavigationService.Navigate(typeof(BookingViewModel), BookingInfo);
        }

        private void TapTitleCommandExecute()
        {
            // LogIsDisplayed is raised on every tap, so the log panel appears on the fifth.
            tapCount++;
            RaisePropertyChanged(() => LogIsDisplayed);

            // Subscribes only once. logChangedToken stays non-null afterwards, so later taps only
            // raise LogIsDisplayed again.
            if (LogIsDisplayed && logChangedToken == null)
            {
                RaisePropertyChanged(() => Log);
                // A weak subscription to the handler's Log property. The token is kept in a field
                // so the subscription stays alive for as long as this view model does.
                logChangedToken =
                    ((INotifyPropertyChanged)platform).WeakSubscribe<string>(nameof(platform.Log), OnLogChanged);
            }
        }

        private void OnLogChanged(object sender, PropertyChangedEventArgs e)
        {
            // Forwards the handler's change so views bound to Log re-read it.
            RaisePropertyChanged(() => Log);
        }

        #endregion
    }
}
