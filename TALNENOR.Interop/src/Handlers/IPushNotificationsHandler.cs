using System.Threading.Tasks;

namespace TALNENOR.Interop.Handlers
{
    /// <summary>
    /// Interface to implement on platform for PushNotifications
    /// </summary>
    public interface IPushNotificationsHandler
    {
        /// <summary>
        /// Subscribes on viewmodel subscription.
        /// </summary>
        /// <returns>boolean for subscribe</returns>
        Task<bool> Subscribe();

        /// <summary>
        /// Unsubscribes on viewmodel subscription.
        /// </summary>
        void Unsubscribe();

        /// <summary>
        /// Gets FCM Token.
        /// </summary>
        /// <returns>string token</returns>
        string GetFCMToken();
    }
}
