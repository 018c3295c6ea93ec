/*
 * Refit client for the parking endpoints: search parkings, fetch or patch one, get its price for
 * dates, list filter characteristics, and post checkout results for a station. Parameters marked
 * [Query] become query-string values, and object parameters are flattened by Refit into key/value
 * pairs. The firebaseId header is optional on the read calls and defaults to null.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TALNENOR.Interop.Common;
using TALNENOR.Models.Diagnostics;
using TALNENOR.Models.Entities;
using Refit;
using TALNENOR.Models.Entities.Parkings;
using Refit.Insane.PowerPack.Attributes;

namespace TALNENOR.Interop.Services
{
    [ApiDefinition("https://api.parkingservice.example/api", typeof(HttpDiagnosticsHandler))]
    public interface IParkingService : IService
    {
        /// <summary>
        /// size travels as its own query value beside the flattened search parameters.
        /// </summary>
        [Get("/parkings")]
        Task<ParkingsResult> GetParkings([Query] GetParkingsParameters parkingParameters, [Query] string size, [Header("firebaseId")] string firebaseUserId = null);

        [Get("/parkings/{parkingId}")]
        Task<Parking> GetParking(string parkingId, [Query] DateParameters dates, [Query] string size, [Header("firebaseId")] string firebaseUserId = null);

        [Patch("/parkings/{parkingId}")]
        Task<Parking> PatchParking(string parkingId, [Body] Parking param);

        /// <summary>
        /// The dates are flattened into the query string, like GetParking.
        /// </summary>
        [Get("/parkings/{parkingId}/prices")]
        Task<ParkingPrice> GetParkingPrice(string parkingId, [Query] DateParameters dates, [Header("firebaseId")] string firebaseUserId = null);

        [Get("/characteristics")]
        Task<List<FilterCharacteristic>> GetCharacteristics();

        /// <summary>
        /// The only call in this interface with an x-access-token header. Its body is a list of
        /// CheckoutBody items, and the route needs both parkingId and stationId.
        /// </summary>
        [Post("/parkings/{parkingId}/stations/{stationId}/checkouts")]
        Task<ApiResponse> PostSyncroResults([Header("x-access-token")] string fbToken, string parkingId, string stationId, [Body] List<CheckoutBody> synchroResults);


    }
}
