using System.Collections.Generic;
using System.Threading.Tasks;
using TALNENOR.Models.Entities;
using TALNENOR.Models.Entities.Cars;
using Refit.Insane.PowerPack.Data;

namespace TALNENOR.Interop.Logics
{
    public interface IUserCarLogic
    {
        Task<Response<List<Car>>> GetAllCars();

        /// <summary>
        /// One method covers both cases, while ICarService has separate create and update
        /// endpoints.
        /// </summary>
        Task<Response<Car>> CreateOrUpdateCar(Car car);

        Task<Response<ApiResponse>> RemoveCar(Car car);
    }
}
