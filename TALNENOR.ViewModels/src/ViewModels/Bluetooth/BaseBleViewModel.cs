/*
 * Bridges Bluetooth LE station messages to bindable connection state for a view. ViewAppearing
 * subscribes to BleReceivedMessage notifications, and BleMessageReceived routes each message type
 * to an overridable hook. BleStationMessageReceived then branches on the instruction a station
 * answer belongs to. The usual sequence is GetConfigCommandExecute, then the config answer is
 * parsed and AuthCommandExecute sends Auth, then the Auth answer sets IsAuthentified.
 * ViewDisappeared undoes the subscription, disconnects and clears the flags, so each appearance
 * starts from a fresh connection.
 */
using System;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using TALNENOR.Logic;
using TALNENOR.Models.Messages;
using TALNENOR.ViewModels.Helpers;
using Xamarin.Essentials;
using TALNENOR.Models.Bluetooth;
using Newtonsoft.Json;
using TALNENOR.Models.Enum;
using TALNENOR.Models.Enum.Bluetooth;
using TALNENOR.Interop.Handlers;
using System.Linq;
using System.Collections.Generic;
using TALNENOR.ViewModels.ViewModels.Base;
using TALNENOR.Content.Translations;

namespace TALNENOR.ViewModels.ViewModels.Bluetooth
{
    /// <summary>
    /// Base for Bluetooth view models; the protected virtual hooks are meant to be overridden, and
    /// several do nothing here, so behaviour for plugs, animation and synchro results comes from
    /// subclasses.
    /// </summary>
    public class BaseBleViewModel : BaseViewModel
    {
        #region Ble
        #region Private
        /// <summary>
        /// Token from the ViewAppearing subscription; ViewDisappeared needs this same token to
        /// unsubscribe, otherwise the view model keeps receiving station messages after it is
        /// hidden.
        /// </summary>
        private MvxSubscriptionToken bleNotifMessageSubscriptionToken;
        private string bleMessageInProgress = string.Empty;
        private BleDataAnswerType expectedAnswerType;
        #endregion

        #region Properties
        protected string BleVersion { get; set; }
        /// <summary>
        /// Text of the last GetConfig answer; StationConfigReceived overwrites it with the part
        /// starting at the first '{', and the synchro error report attaches it as an extra.
        /// </summary>
        protected string StationConfigRaw { get; set; }
        protected StationConfig StationConfig { get; set; }

        #region Commands
        private MvxCommand setPlugType2Command;
        /// <summary>
        /// Each command is created on the first read and reused afterwards, so bindings always see
        /// the same instance.
        /// </summary>
        public MvxCommand SetPlugType2Command => setPlugType2Command ?? (setPlugType2Command = new MvxCommand(SetPlug2));

        private MvxCommand setPlugTypeECommand;
        public MvxCommand SetPlugTypeECommand => setPlugTypeECommand ?? (setPlugTypeECommand = new MvxCommand(SetPlugE));

        private MvxCommand setNoPlugCommand;
        public MvxCommand SetNoPlugCommand => setNoPlugCommand ?? (setNoPlugCommand = new MvxCommand(SetNoPlug));

        #endregion
        #endregion
        #endregion
        #region public
        /// <summary>
        /// The flags below use SetProperty, which raises change notifications only when the value
        /// actually changes.
        /// </summary>
        private bool isConnected;
        public bool IsConnected
        {
            get { return isConnected; }
            set
            {
                SetProperty(ref isConnected, value);
            }
        }
        private bool isAuthentified;
        public bool IsAuthentified
        {
            get { return isAuthentified; }
            set
            {
                SetProperty(ref isAuthentified, value);
            }
        }
        private bool isPlugged;
        public bool IsPlugged
        {
            get { return isPlugged; }
            set
            {
                SetProperty(ref isPlugged, value);
            }
        }
        
        private bool connectionError;
        public bool ConnectionError
        {
            get { return connectionError; }
            set
            {
                SetProperty(ref connectionError, value);
            }
        }

        /// <summary>
        /// An auto-property with no change notification, so a binding only sees a new value if it
        /// reads the property again.
        /// </summary>
        public bool CheckoutDone { get; set; }
        #endregion

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            var messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            bleNotifMessageSubscriptionToken = messenger.Subscribe<BleReceivedMessage>(BleMessageReceived);
        }

        #region Station management
        /// <summary>
        /// Station connection is ok but not yet authentified.
        /// </summary>
        protected virtual void StationConnected()
        {
            // If IsConnected is already true, only an extra log line is written; the flags below
            // are still reset every time.
            if (IsConnected)
                //service already discovered because this methot is called only once.
                System.Console.WriteLine("[Bluetooth] Service rediscovered");

            System.Console.WriteLine("[Bluetooth] StationConnected");
            IsConnected = true;
            ConnectionError = false;
            IsBusy = false;
        }

        /// <summary>
        /// Station Service is discovered, feel free to read/write characteritics around here
        /// </summary>
        protected virtual void SearchCaracteristics()
        {
        }

        /// <summary>
        /// Station disconnected
        /// </summary>
        protected virtual void StationDisconnected()
        {
            System.Console.WriteLine("[Bluetooth] StationDisconnected");
            IsConnected = false;
            IsBusy = false;
        }

        /// <summary>
        /// Start configuration and send message to the station
        /// </summary>
        protected virtual void StationConfigReceived()
        {
            System.Console.WriteLine("[Bluetooth] Config Received, trying to deserialize it");
            try
            {
                System.Console.WriteLine(StationConfigRaw);
                // Worked example: for "AB{\"k\":1}" IndexOf returns 2 and Substring(2) keeps
                // "{\"k\":1}". With no '{', IndexOf gives -1, Substring throws and the catch below
                // handles it, as it does for a null StationConfigRaw.
                var startIndex = StationConfigRaw.IndexOf("{", StringComparison.InvariantCulture);
                //remove <v003xx7= or equivalent before the beginning of the json
                StationConfigRaw = StationConfigRaw.Substring(startIndex);
                StationConfig = JsonConvert.DeserializeObject<StationConfig>(StationConfigRaw);
                ConnectionError = false;
            }
            catch (Exception e)
            {
                System.Console.WriteLine($"[Bluetooth] StationConfigReceived Deserialization {e}");
                DialogHelper.ShowErrorToast(Resources.Error_Ble_Reading_Configuration);
                ConnectionError = true;
                // The error is reported only if both services resolve; the wrapped exception
                // carries the platform handler's log and keeps the original as inner exception.
                if (Mvx.IoCProvider.TryResolve(out IPlatformBluetoothBLEHandler plateformHandlerService) && Mvx.IoCProvider.TryResolve(out IDiagnosticsHandler diagnosticService))
                {
                    var exceptionToReport = new Exception($"Error config : {plateformHandlerService.Log}", e);
                    diagnosticService.HandleError(exceptionToReport);
                }                
            }

            // Authentication starts only after a config that parses; a failed parse leaves the
            // station unauthenticated and ConnectionError set.
            if (!ConnectionError)
                AuthCommandExecute();
        }

        protected virtual void StationAuthentified(BleInstructionWithResponse response)
        {
            // Success and failure both come through the same Auth answer; only IsErrorResponse
            // decides which flags change.
            if (!response.IsErrorResponse)
            {
                System.Console.WriteLine("[Bluetooth] StationAuthentified");
                IsAuthentified = true;
                ConnectionError = false;
            }
            else
            {
                System.Console.WriteLine("[Bluetooth] Station Not Authentified");
                ConnectionError = true;
            }
        }

        protected virtual void StationConnectionErrorReceived()
        {
            System.Console.WriteLine("[Bluetooth] StationConnectionErrorReceived");
            // The flag change is queued onto the main thread, so it can land after the Disconnect
            // call below has already run.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                ConnectionError = true;
            });
            //Disconnect if connection lost so that the userDialogs doesn't reconnect automatically.
            BluetoothBLEHandler.Disconnect();
        }

        protected virtual void StationPlugged()
        {
            System.Console.WriteLine("[Bluetooth] StationPlugged");
            IsPlugged = true;
        }

        protected virtual void StationUnplugged()
        {
            System.Console.WriteLine("[Bluetooth] StationUnplugged");
            IsPlugged = false;
        }

        protected virtual void StationReadyToPlug()
        {
            System.Console.WriteLine("[Bluetooth] Station ready to plug in");
        }

        protected virtual void StationCheckoutDone()
        {
            System.Console.WriteLine("[Bluetooth] Checkout done");
            CheckoutDone = true;
        }

        /// <summary>
        /// BleStationMessageReceived calls this without awaiting, and also passes null when the
        /// synchro answer cannot be parsed, so overrides must accept a null result.
        /// </summary>
        protected virtual async Task StationSynchroReceived(SynchroResults result)
        {
            System.Console.WriteLine("[Bluetooth] Synchro Out list received");
            //Called only on the chargingloader view otherwise should be override. 
        }

        #endregion

        #region Bluetooth commands
        /// <summary>
        /// Message types with no case here are ignored; StationFound leads to SearchCaracteristics
        /// and DeviceReady to StationConnected.
        /// </summary>
        protected void BleMessageReceived(BleReceivedMessage message)
        {
            switch (message.Type)
            {
                case BleMessageType.DeviceReady:
                    StationConnected();
                    break;

                case BleMessageType.StationDisconnected:
                    StationDisconnected();
                    break;

                case BleMessageType.StationConnectionErrorReceived:
                    StationConnectionErrorReceived();
                    break;

                case BleMessageType.Response:
                    BleStationMessageReceived(message);
                    break;

                case BleMessageType.StationFound:
                    SearchCaracteristics();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Treat and decode the chunks from the station.
        /// Continue to append the chunks until the message is fully read.
        /// </summary>
        /// <param name="message"></param>
        protected void BleStationMessageReceived(BleReceivedMessage message)
        {
            // Filled only by the GetPlugStatus branch, through GetResponse(ref bleResponse).
            var bleResponse = default(BleResponse);
            //Response of from the station can be chucked in several messages
            if (message?.Response != null)
            {                    
                var response = message.Response;
                // Any station answer, including error answers and instructions with no case,
                // clears the busy flag set by the Get commands and by ConnectionCommandExecute.
                IsBusy = false;
                switch (response.InstructionKind)
                {
                    case BleInstruction.Ping:
                    case BleInstruction.Checkin:
                    case BleInstruction.Authentification:
                        break;

                    case BleInstruction.GetVersion:
                        // Content is stored as is, without checking IsErrorResponse.
                        BleVersion = response.Content;
                        break;

                    case BleInstruction.GetConfig:
                        // The config is read through GetResponse rather than Content, and
                        // StationConfigReceived is called right after it is stored.
                        response.GetResponse(out string config);
                        StationConfigRaw = config;
                        System.Console.WriteLine($"[Bluetooth] Config {StationConfigRaw}");
                        StationConfigReceived();
                        break;

                    case BleInstruction.Auth:
                        StationAuthentified(response);
                        break;

                        case BleInstruction.SetAnimation:
                        SetAnimationReceived();
                        break;
                    // Only called on the preparation view.
                    case BleInstruction.Config:
                        // An error answer here shows a toast but leaves ConnectionError unchanged.
                        if (!response.IsErrorResponse)
                            StationReadyToPlug();
                        else
                        {
                            DialogHelper.ShowErrorToast(Resources.Error_Ble_Station_Not_Allow_Connection);
                        }
                        break;

                    case BleInstruction.CheckOut:
                        // An error answer to CheckOut is ignored, so CheckoutDone stays false.
                        if (!response.IsErrorResponse)
                        {
                            StationCheckoutDone();
                        }
                        break;

                    case BleInstruction.SynchroOut:
                        if (!response.IsErrorResponse)
                        {
                            System.Console.WriteLine($"[Bluetooth] SynchroOut {response.Content}");
                            try
                            {
                                string synchroRaw;
                                // When HasMissingContent is true the text comes from GetResponse,
                                // otherwise from Content; either way it is cut at the first '{'
                                // before parsing, as in StationConfigReceived.
                                if (response.HasMissingContent())
                                {
                                    response.GetResponse(out synchroRaw);
                                }
                                else
                                {
                                    synchroRaw = response.Content;
                                }

                                //remove <v003xx7= or equivalent before the beginning of the json
                                synchroRaw = synchroRaw.Substring(synchroRaw.IndexOf("{", StringComparison.InvariantCulture));
                                var synchroResults = JsonConvert.DeserializeObject<SynchroResults>(synchroRaw);
                                // The returned task is not awaited, so this method goes on before
                                // an async override finishes.
                                StationSynchroReceived(synchroResults);
                            }
                            catch (Exception e)
                            {
                                System.Console.WriteLine($"[Bluetooth] Can't deserialize synchro results {e}");
                                DialogHelper.ShowErrorToast(Resources.Error_Ble_Reading_Sync_message);
                                if (Mvx.IoCProvider.TryResolve(out IPlatformBluetoothBLEHandler plateformHandlerService) && Mvx.IoCProvider.TryResolve(out IDiagnosticsHandler diagnosticService))
                                {
                                    var exceptionToReport = new Exception($"Error synchro : {plateformHandlerService.Log}", e);
                                    var extrasToLog = new Dictionary<string, string>
                                    {
                                        ["StationConfigRaw"] = StationConfigRaw
                                    };
                                    // Unlike the config error report, this one also sends
                                    // StationConfigRaw as an extra value.
                                    diagnosticService.HandleError(exceptionToReport, extrasToLog);
                                }
                                // Overrides are still notified after a failed parse, with null, so
                                // a waiting view can leave its loading state.
                                StationSynchroReceived(null);
                            }
                        }
                        break;
                    case BleInstruction.GetPlugStatus:
                        // All three conditions must hold: the first GetResponse must succeed, its
                        // kind must be PlugStatus, and the text must be read; otherwise nothing
                        // happens.
                        if (response.GetResponse(ref bleResponse) && bleResponse == BleResponse.PlugStatus && response.GetResponse(out string plugged))
                        {
                            // Contains matches the marker anywhere in the text, and "000P" is
                            // tested first, so a text with both markers counts as plugged.
                            if (plugged.Contains("000P"))
                                StationPlugged();
                            else if (plugged.Contains("000U"))
                                StationUnplugged();
                            else
                                System.Console.WriteLine("[Bluetooth] Error unknown plug status ");
                        }

                        break;

                    default:
                        break;
                }
            }
        }

        protected virtual async Task ConnectionCommandExecute()
        {
            // Clearing the error first lets a retry start from a clean state; Init is awaited
            // before any connection attempt.
            ConnectionError = false;
            await BluetoothBLEHandler.Init();
            System.Console.WriteLine("[Bluetooth] Connection");
            // IsBusy is set before the attempt, so the notifications that come while Connect is
            // awaited can clear it. In this class StationConnected, StationDisconnected and a
            // station answer clear it.
            IsBusy = true;
            var connection = await BluetoothBLEHandler.Connect();

            // A failed Connect is reported as a StationConnectionErrorReceived notification, the
            // type that BleMessageReceived routes to StationConnectionErrorReceived.
            if (!connection)
                Mvx.IoCProvider.IoCConstruct<BluetoothBLEHandler>().NotifyViewModel(BleMessageType.StationConnectionErrorReceived);
        }

        protected virtual void PingCommandExecute()
        {
            BluetoothBLEHandler.FormatAndSendMessage(BleInstruction.Ping);
        }

        /// <summary>
        /// Authenticate the user with this command
        /// </summary>
        protected virtual void AuthCommandExecute()
        {
            BluetoothBLEHandler.FormatAndSendMessage(BleInstruction.Auth);
        }

        protected virtual void KeepAliveCommandCommandExecute()
        {
            BluetoothBLEHandler.FormatAndSendMessage(BleInstruction.Checkin);
        }

        protected virtual void GetVersionCommandExecute()
        {
            // IsBusy is set after the send and is cleared again when BleStationMessageReceived
            // gets any answer.
            expectedAnswerType = BleDataAnswerType.Version;
            BluetoothBLEHandler.FormatAndSendMessage(BleInstruction.GetVersion);
            IsBusy = true;
        }

        protected virtual void GetConfigCommandExecute()
        {
            // The answer arrives later through BleStationMessageReceived, which stores the raw
            // config and starts the parse and authentication chain.
            expectedAnswerType = BleDataAnswerType.Config;
            BluetoothBLEHandler.FormatAndSendMessage(BleInstruction.GetConfig);
            IsBusy = true;
        }

        protected virtual void DisconnectCommandExecute()
        {
            // IsConnected is cleared right away instead of waiting for a StationDisconnected
            // notification.
            System.Console.WriteLine("[Bluetooth] Disconnection");
            BluetoothBLEHandler.Disconnect();
            IsConnected = false;

        }
        protected virtual void SetAnimation()
        {
            // Sends a fixed payload; the answer only triggers SetAnimationReceived, which does
            // nothing here.
            BluetoothBLEHandler.FormatAndSendMessage(BleInstruction.SetAnimation, "000FFF0BE37B00");
        }
        /// <summary>
        /// SetPlugE, SetPlug2 and SetNoPlug back the three plug commands and do nothing unless a
        /// subclass overrides them.
        /// </summary>
        protected virtual void SetPlugE()
        {
        }

        protected virtual void SetPlug2()
        {
        }

        protected virtual void SetNoPlug()
        {
        }

        protected virtual void CheckOut()
        {
            // A successful answer sets CheckoutDone through StationCheckoutDone.
            BluetoothBLEHandler.FormatAndSendMessage(BleInstruction.CheckOut);
        }
        protected virtual void SynchroOut()
        {
            // The answer is parsed in the SynchroOut branch of BleStationMessageReceived and
            // handed to StationSynchroReceived.
            BluetoothBLEHandler.FormatAndSendMessage(BleInstruction.SynchroOut, "10");
        }

        /// <summary>
        /// Hook for the SetAnimation answer; it is called whether or not the answer is an error.
        /// </summary>
        protected virtual void SetAnimationReceived()
        {

        }

        /// <summary>
        /// Has no body and finishes at once.
        /// </summary>
        protected async Task EndBookingCommandExecute()
        {
        }

        #endregion

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            //Disconnecting here because we don't want to keep the connection alive for the moment..
            BluetoothBLEHandler.Disconnect();
            IsConnected = false;
            IsAuthentified = false;
            IsPlugged = false;
            CheckoutDone = false;
            // Called after Disconnect and the flag resets.
            BluetoothBLEHandler.ResetAll();
            var messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            // Uses the token stored in ViewAppearing; after this call, messages no longer reach
            // BleMessageReceived.
            messenger.Unsubscribe<BleReceivedMessage>(bleNotifMessageSubscriptionToken);
        }
    }
}
