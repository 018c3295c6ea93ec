/*
 * Drives a screen for talking to a charging station over Bluetooth LE: it connects, tracks the
 * connection in a user-facing state string, and enables the communication commands only when
 * connected. The state string does double duty, since the station-connected and
 * station-disconnected callbacks set it and BleCommunicationCanExecute compares it, so every
 * connection change is followed by a refresh of the commands' enabled state. Incoming Bluetooth
 * messages arrive through an MvvmCross messenger subscription made in the constructor.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using TALNENOR.Interop.Logics;
using TALNENOR.Models.Messages;
using TALNENOR.ViewModels.Common;
using TALNENOR.ViewModels.Extensions;
using TALNENOR.ViewModels.Helpers;
using TALNENOR.ViewModels.ViewModels.Base;
using TALNENOR.ViewModels.ViewModels.Bluetooth;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MvvmCross.WeakSubscription;

namespace TALNENOR.ViewModels.ViewModels.Account
{
    public class BleViewModel : BaseBleViewModel
    {
        private MvxAsyncCommand connectionCommand;
        private MvxCommand pingCommand;
        private MvxCommand authCommand;
        private MvxCommand keepAliveCommand;
        private MvxCommand getVersionCommand;
        private MvxCommand disconnectCommand;

        /// <summary>
        /// Holding the token keeps the messenger subscription alive for the life of this view
        /// model; MvvmCross drops a subscription once its token is collected.
        /// </summary>
        private MvxSubscriptionToken bleNotifMessageSubscriptionToken;

        private string bleMessageInProgress = string.Empty;
        private string bleJsonCompleteMessage;
        private string connectionState = "pour commencer veuillez vous connecter à la borne";

        public BleViewModel()
        {
            var messenger = Mvx.IoCProvider.Resolve<MvvmCross.Plugin.Messenger.IMvxMessenger>();
            bleNotifMessageSubscriptionToken = messenger.Subscribe<BleReceivedMessage>(BleMessageReceived);
        }

        public override async Task Initialize()
        {
            await base.Initialize();
        }

        protected override Task CloseViewModelCommandExecute()
        {
            // The Bluetooth link is dropped before the base close runs, so leaving the screen also
            // ends the station session.
            BluetoothBLEHandler.Disconnect();
            return base.CloseViewModelCommandExecute();
        }

        public string BleJsonCompleteMessage
        {
            get => bleJsonCompleteMessage;
            set => SetProperty(ref bleJsonCompleteMessage, value);
        }

        public string ConnectionState
        {
            get => connectionState;
            set => SetProperty(ref connectionState, value);
        }

        /// <summary>
        /// No can-execute check is passed, so connecting stays available whatever the busy or
        /// connection state.
        /// </summary>
        public MvxAsyncCommand ConnectionCommand
        {
            get
            {
                connectionCommand ??= new MvxAsyncCommand(ConnectionCommandExecute);
                return connectionCommand;
            }
        }

        public MvxCommand PingCommand
        {
            get
            {
                pingCommand ??= new MvxCommand(PingCommandExecute, BleCommunicationCanExecute);
                return pingCommand;
            }
        }

        public MvxCommand AuthCommand
        {
            get
            {
                authCommand ??= new MvxCommand(AuthCommandExecute, BleCommunicationCanExecute);
                return authCommand;
            }
        }

        public MvxCommand KeepAliveCommandCommand
        {
            get
            {
                keepAliveCommand ??= new MvxCommand(KeepAliveCommandCommandExecute, BleCommunicationCanExecute);
                return keepAliveCommand;
            }
        }

        public MvxCommand GetVersionCommand
        {
            get
            {
                getVersionCommand ??= new MvxCommand(GetVersionCommandExecute, BleCommunicationCanExecute);
                return getVersionCommand;
            }
        }

        public MvxCommand DisconnectCommand
        {
            get
            {
                disconnectCommand ??= new MvxCommand(DisconnectCommandExecute, BleCommunicationCanExecute);
                return disconnectCommand;
            }
        }

        /// <summary>
        /// Each communication command depends on IsBusy, so a busy change must make all five
        /// re-query BleCommunicationCanExecute or their buttons keep a stale enabled state.
        /// </summary>
        protected override void OnIsBusyChanged()
        {
            base.OnIsBusyChanged();
            PingCommand.RaiseCanExecuteChanged();
            AuthCommand.RaiseCanExecuteChanged();
            KeepAliveCommandCommand.RaiseCanExecuteChanged();
            GetVersionCommand.RaiseCanExecuteChanged();
            DisconnectCommand.RaiseCanExecuteChanged();
        }

        protected override void StationDisconnected()
        {
            base.StationDisconnected();
            // This exact text is what BleCommunicationCanExecute tests against, so any other value
            // disables the communication commands.
            ConnectionState = "Borne déconnectée !";
            // Re-raises can-execute because the state string changed, not IsBusy.
            OnIsBusyChanged();
        }

        protected override void StationConnected()
        {
            base.StationConnected();
            // Must match the literal in BleCommunicationCanExecute character for character; edit
            // both together.
            ConnectionState = "Borne connectée !";
            OnIsBusyChanged();
        }

        protected override async Task ConnectionCommandExecute()
        {
            // The using block disposes the busy context whether the base connection completes or
            // throws.
            using (StartBusyContext())
            {
                await base.ConnectionCommandExecute();
            }
        }

        protected override void AuthCommandExecute()
        {
            base.AuthCommandExecute();
        }

        private bool BleCommunicationCanExecute()
        {
            // Enabled only when not busy and the state equals the connected text, e.g. not busy
            // but "Borne déconnectée !" gives false.
            return !IsBusy && ConnectionState == "Borne connectée !";
        }
    }
}
