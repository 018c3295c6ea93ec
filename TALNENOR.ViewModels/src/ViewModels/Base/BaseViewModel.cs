using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Newtonsoft.Json;

namespace TALNENOR.ViewModels.ViewModels.Base
{
    /// <summary>
    /// Base of every view model: navigation, busy state and closing. Public members are kept out
    /// of JSON, because some view models are cached.
    /// </summary>
    public abstract class BaseViewModel : MvxViewModel
    {
        private IMvxNavigationService navigationService;
        private bool isBusy;
        private IMvxAsyncCommand closeViewModelCommand;

        protected BaseViewModel()
        { }

        protected BaseViewModel(IMvxNavigationService navigationService)
        {
            this.navigationService = navigationService;
        }

        /// <summary>
        /// Resolved on first use, as some view models are built before every service is
        /// registered.
        /// </summary>
        protected IMvxNavigationService NavigationService => navigationService ?? (navigationService = Mvx.IoCProvider.Resolve<IMvxNavigationService>());

        [JsonIgnore]
        public bool IsBusy
        {
            get => isBusy;
            set
            {
                if (SetProperty(ref isBusy, value))
                {
                    RaisePropertyChanged(nameof(IsNotBusy));
                    OnIsBusyChanged();
                }
            }
        }

        [JsonIgnore]
        public bool IsNotBusy => !IsBusy;

        [JsonIgnore]
        public IMvxAsyncCommand CloseViewModelCommand => closeViewModelCommand ?? (closeViewModelCommand = new MvxAsyncCommand(CloseViewModelCommandExecute));

        /// <summary>
        /// Completed by the navigation service when a result screen closes.
        /// </summary>
        [JsonIgnore]
        public TaskCompletionSource<object> CloseCompletionSource { get; set; }

        /// <summary>
        /// Sets IsBusy until the returned context is disposed.
        /// </summary>
        public BusyContext StartBusyContext()
        {
            IsBusy = true;
            return new BusyContext(() => IsBusy = false);
        }

        protected virtual void OnIsBusyChanged()
        { }

        protected virtual Task CloseViewModelCommandExecute() => NavigationService.Close(this);

        public override void ViewDestroy(bool viewFinishing = true)
        {
            // A screen destroyed without being closed gives its caller no result.
            if (viewFinishing && CloseCompletionSource?.Task.IsCompleted == false)
            {
                CloseCompletionSource.TrySetCanceled();
            }

            base.ViewDestroy(viewFinishing);
        }
    }
}
