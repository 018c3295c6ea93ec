/*
 * Declares the favorite-parking operations: toggle a parking with a flag, read favorites over a
 * date range, add one from a body, and delete one by parking id. Results come wrapped in a
 * Response.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TALNENOR.Models.Entities;
using TALNENOR.Models.Entities.Parkings;
using Refit.Insane.PowerPack.Data;

namespace TALNENOR.Interop.Logics
{
    public interface IUserFavoritesLogic
    {
        Task<Response<ApiResponse>> UpdateFavoriteParking(string parkingId, bool isFavorite);

        Task<Response<List<ParkingPreview>>> GetFavorites(
            string startDate,
            string endDate,
            bool noExpirationTokenRedirection = false);

        /// <summary>
        /// Overload of the string-date version that takes DateTime values, with the same optional
        /// flag.
        /// </summary>
        Task<Response<List<ParkingPreview>>> GetFavorites(DateTime startDate, DateTime endDate, bool noExpirationTokenRedirection = false);

        Task<Response<ApiResponse>> PostFavorite(AddFavBody addFavBody);

        Task<Response<ApiResponse>> DeleteFavorite(string parkingId);
    }
}
