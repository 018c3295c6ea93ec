using System.Threading.Tasks;
using TALNENOR.Models.Common;
using TALNENOR.Models.Entities;
using TALNENOR.Models.Entities.Account;
using TALNENOR.Models.Entities.Common;
using TALNENOR.Models.Firebase;
using Refit.Insane.PowerPack.Data;

namespace TALNENOR.Interop.Logics
{
    public interface IUserLogic : IUserCarLogic, IUserFavoritesLogic, IUserBookingsLogic, IUserOwnerLogic
    {
        /// <summary>
        /// Read-only flag kept separate from the settable UserPosition.
        /// </summary>
        bool HasUserPosition { get; }

        Coordinates UserPosition { get; set; }

        string FBUserToken { get; set; }

        string FBUserId { get; set; }

        string FBRefreshToken { get; set; }

        bool IsUserLogged { get; }

        void ClearCurrentUser();

        Task<Response<UserInfo>> CreateAccount(string firstName, string lastName, string email, bool IsMailSubscriptionAccepted, bool IsPartnersMailSubscriptionAccepted);

        /// <summary>
        /// Returns the info directly rather than inside a Response. The refresh flag defaults to
        /// false.
        /// </summary>
        Task<UserInfoWithToggle> GetCurrentUserInfo(bool refresh = false);

        Task<Response> PatchUserAdress(Address userInfo);

        Task<Response> PatchUserInformations(UserInfoWithToggle userInfo);

        Task<Response<ApiResponse>> PatchFCMToken(string fcmToken);

        Task<Response> RequestDeletion();

        Task<Response<LoginResult>> Login(string email, string password);

        Task<Response<LoginResult>> CreateUser(string email, string password);

        /// <summary>
        /// Takes an ID token rather than a user id.
        /// </summary>
        Task<Response<DeleteResult>> DeleteUser(string idToken);

        Task<Response<RefreshTokenResult>> RefreshToken(string refreshToken);

        Task<Response<ForgottenPasswordResult>> ForgottenPassword(string email);
    }
}
