/*
 * Refit client for Google's Secure Token endpoint, which trades a Firebase refresh token for new
 * tokens. grant_type, refresh_token and key are sent as query parameters under the declared
 * form-urlencoded content type.
 */
using TALNENOR.Interop.Common;
using TALNENOR.Models.Diagnostics;
using TALNENOR.Models.Firebase;
using Refit;
using System.Threading.Tasks;
using Refit.Insane.PowerPack.Attributes;

namespace TALNENOR.Interop.Services
{

    [ApiDefinition("https://securetoken.googleapis.com", typeof(HttpDiagnosticsHandler))]
    public interface ISecureTokenService : IService
    {
        [Post("/v1/token")]
        [Headers("Content-Type: application/x-www-form-urlencoded")]
        Task<RefreshTokenResult> RefreshToken([Query] string grant_type, [Query] string refresh_token, [Query] string key);
    }
}
