/*
 * Declares navigation actions for expired sessions, booking prerequisites and discovery mode, plus
 * a flag gating the expired-session message.
 */
using System.Threading.Tasks;

namespace TALNENOR.Interop.Handlers
{
    public interface INavigationHandler
    {
        bool ShouldDisplayExpiredSessionMessage { get; set; }

        void HandleExpiredTokenMessage(bool redirection = true);

        Task<bool> CheckBookingPrerequisitesProcess();

        void ShowDiscoveryModePopUp();
    }
}
