/*
 * Refit client for the user profile: create a user, read and patch one, send the postal address,
 * and request a deletion token. Each call sends the token in the x-access-token header. The id
 * placeholder is {uid} in some routes and {userId} in others, each filled from the parameter with
 * that exact name.
 */
using System.Threading.Tasks;
using TALNENOR.Interop.Common;
using TALNENOR.Models.Diagnostics;
using TALNENOR.Models.Entities;
using TALNENOR.Models.Entities.Account;
using TALNENOR.Models.Entities.Common;
using Refit;
using Refit.Insane.PowerPack.Attributes;

namespace TALNENOR.Interop.Services
{
    [ApiDefinition("https://api.parkingservice.example/api", typeof(HttpDiagnosticsHandler))]
    public interface IUserService : IService
    {
        [Post("/user")]
        Task<UserInfo> Create([Header("x-access-token")] string fbToken, [Body] UserInfo param);

        /// <summary>
        /// The read returns UserInfoWithToggle, while Create and PatchUser send a plain UserInfo
        /// body.
        /// </summary>
        [Get("/user/{uid}")]
        Task<UserInfoWithToggle> GetUser([Header("x-access-token")] string fbToken, string uid);

        [Patch("/user/{uid}")]
        Task<ApiResponse> PatchUser([Header("x-access-token")] string fbToken, string uid, [Body] UserInfo param);

        /// <summary>
        /// PUT and POST share this route: PUT returns only an ApiResponse, while POST returns an
        /// Address.
        /// </summary>
        [Put("/user/{userId}/address")]
        Task<ApiResponse> PutAdress([Header("x-access-token")] string fbToken, string userId, [Body] Address param);

        [Post("/user/{userId}/address")]
        Task<Address> PostAddress([Header("x-access-token")] string fbToken, string userId, [Body] Address param);

        [Post("/user/{userId}/deletion_token")]
        Task<ApiResponse> RequestDeletion([Header("x-access-token")] string fbToken, string userId);
    }
}
