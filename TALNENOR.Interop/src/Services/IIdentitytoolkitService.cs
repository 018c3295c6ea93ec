/*
 * Refit client for the Google Identity Toolkit REST endpoints used by Firebase Authentication:
 * password sign-in, sign-up, account deletion, and the out-of-band code request used for password
 * reset. Each call posts a request object as the body and sends the API key as the key query
 * parameter. No x-access-token header is declared.
 */
using System.Threading.Tasks;
using TALNENOR.Interop.Common;
using TALNENOR.Models.Diagnostics;
using TALNENOR.Models.Firebase;
using Refit;
using Refit.Insane.PowerPack.Attributes;

namespace TALNENOR.Interop.Services
{
    [ApiDefinition("https://identitytoolkit.googleapis.com", typeof(HttpDiagnosticsHandler))]
    public interface IIdentitytoolkitService : IService
    {
        [Post("/v1/accounts:signInWithPassword")]
        Task<LoginResult> Login([Body] LoginRequest loginParam, [Query] string key);

        [Post("/v1/accounts:signUp")]
        Task<LoginResult> CreateUser([Body] LoginRequest createParam, [Query] string key);

        [Post("/v1/accounts:delete")]
        Task<DeleteResult> DeleteUser([Body] DeleteRequest deleteParam, [Query] string key);

        /// <summary>
        /// The result type names the password-reset use of sendOobCode.
        /// </summary>
        [Post("/v1/accounts:sendOobCode")]
        Task<ForgottenPasswordResult> ResetPassword([Body] ForgottenPasswordRequest param, [Query] string key);
    }
}
