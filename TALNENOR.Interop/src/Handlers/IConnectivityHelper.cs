using MvvmCross.ViewModels;

namespace TALNENOR.Interop.Handlers
{
    /// <summary>
    /// Connectivity helper.
    /// Use this class to know the state of Internet connection.
    /// </summary>
    public interface IConnectivityHelper : IMvxNotifyPropertyChanged
    {
        /// <summary>
        /// The interface raises property change notices, so bindings to this value update when
        /// connectivity changes.
        /// </summary>
        bool HasInternet { get; }
    }
}
