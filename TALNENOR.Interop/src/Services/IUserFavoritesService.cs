/*
 * Refit client for a user's favorite parkings: read them for a date range, add one, and delete one
 * by parking id. All three calls send the token in the x-access-token header and fill {uid} from
 * the uid parameter.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TALNENOR.Interop.Common;
using TALNENOR.Models.Diagnostics;
using TALNENOR.Models.Entities;
using TALNENOR.Models.Entities.Parkings;
using Refit;
using Refit.Insane.PowerPack.Attributes;

namespace TALNENOR.Interop.Services
{
    [ApiDefinition("https://api.parkingservice.example/api", typeof(HttpDiagnosticsHandler))]
    public interface IUserFavoritesService : IService
    {
        /// <summary>
        /// The dates object is flattened into query values next to size, and the call returns a
        /// list despite the singular name.
        /// </summary>
        [Get("/user/{uid}/favorites")]
        Task<List<ParkingPreview>> GetFavorite([Header("x-access-token")] string fbToken, string uid, [Query]DateParameters dates, [Query] string size);

        [Post("/user/{uid}/favorites")]
        Task<ApiResponse> PostFavorite([Header("x-access-token")] string fbToken, string uid, [Body] AddFavBody addFavBody);

        /// <summary>
        /// The parking id is only in the route, with no body.
        /// </summary>
        [Delete("/user/{uid}/favorites/{parkingId}")]
        Task<ApiResponse> DeleteFavorite([Header("x-access-token")] string fbToken, string uid, string parkingId);
    }
}
