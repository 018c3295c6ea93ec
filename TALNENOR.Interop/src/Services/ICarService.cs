/*
 * Refit interface from which Refit generates an HTTP client for the user's cars, one verb and
 * route per method. The {uid} and {carId} placeholders are filled from the parameters of the same
 * name, and the token goes in the x-access-token header. Cars are serialized as the request body.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TALNENOR.Interop.Common;
using TALNENOR.Models.Diagnostics;
using TALNENOR.Models.Entities;
using TALNENOR.Models.Entities.Cars;
using Refit;
using Refit.Insane.PowerPack.Attributes;

namespace TALNENOR.Interop.Services
{
    /// <summary>
    /// The Refit.Insane.PowerPack ApiDefinition attribute supplies the base address and the
    /// HttpDiagnosticsHandler type for these calls.
    /// </summary>
    [ApiDefinition("https://api.parkingservice.example/api", typeof(HttpDiagnosticsHandler))]
    public interface ICarService : IService
    {
        [Get("/user/{uid}/cars")]
        Task<List<Car>> GetCars([Header("x-access-token")] string fbToken, string uid);

        [Post("/user/{uid}/cars")]
        Task<Car> CreateCar([Header("x-access-token")] string fbToken, string uid, [Body] Car car);

        /// <summary>
        /// Update is PATCH on one carId, while create is POST on the collection route.
        /// </summary>
        [Patch("/user/{uid}/cars/{carId}")]
        Task<ApiResponse> UpdateCar([Header("x-access-token")] string fbToken, string uid, string carId, [Body] Car car);

        [Delete("/user/{uid}/cars/{carId}")]
        Task<ApiResponse> DeleteCar([Header("x-access-token")] string fbToken, string uid, string carId);
    }
}
