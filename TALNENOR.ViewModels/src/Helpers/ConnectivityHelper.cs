using TALNENOR.Interop.Handlers;
using MvvmCross.ViewModels;
using Xamarin.Essentials;

namespace TALNENOR.ViewModels.Helpers
{
    /// <summary>
    /// Follows the device connectivity; HasInternet raises a change each time Internet access
    /// comes or goes.
    /// </summary>
    public class ConnectivityHelper : MvxNotifyPropertyChanged, IConnectivityHelper
    {
        private bool hasInternet;

        public ConnectivityHelper()
        {
            hasInternet = Connectivity.NetworkAccess == NetworkAccess.Internet;
            Connectivity.ConnectivityChanged += (sender, e) => HasInternet = Connectivity.NetworkAccess == NetworkAccess.Internet;
        }

        public bool HasInternet
        {
            get => hasInternet;
            private set => SetProperty(ref hasInternet, value);
        }
    }
}
