/*
 * Resolves the user's last used car. It reads the cache first, falls back to the server's list of
 * cars, and then caches the car it picked so later calls are served from the cache.
 */
using System.Linq;
using System.Threading.Tasks;

using TALNENOR.Interop.Logics;
using TALNENOR.Models.Enum;
using TALNENOR.ViewModels.Helpers;
using MvvmCross;

namespace TALNENOR.ViewModels.Extensions
{
    public static class ICarLogicExtension
    {
        public static async Task<Models.Entities.Cars.Car> GetLastCarUsed(this IUserCarLogic carLogic)
        {
            Models.Entities.Cars.Car lastUsedCar = await CacheHandler.Get<Models.Entities.Cars.Car>(CacheKeys.Last_Used_Car);

            // Fetch If Not On Cache
            if (lastUsedCar == null &&
                Mvx.IoCProvider.Resolve<IUserLogic>().IsUserLogged)
            {
                // Reached only on a cache miss for a logged-in user. In every other case the
                // cached value, possibly null, is returned.
                var response = await carLogic.GetAllCars();

                if (response.IsSuccess)
                {
                    var cars = response.Results;

                    if (cars?.Count > 0)
                    {
                        // The last element of the returned list is taken as the last used car.
                        lastUsedCar = cars.Last();
                        await carLogic.CacheLastCarUsed(lastUsedCar);
                    }
                }
                else if (!response.HandleGenericErrors())
                {
                    // Reached only for failures that HandleGenericErrors did not treat as network
                    // errors. A successful response with an empty list logs nothing and returns
                    // null.
                    System.Console.WriteLine($"Warning GetLastCarUsed User has no car registered");
                }
            }

            return lastUsedCar;
        }

        public static Task CacheLastCarUsed(this IUserCarLogic carLogic, Models.Entities.Cars.Car car)
        {
            return CacheHandler.Save(CacheKeys.Last_Used_Car, car);
        }
    }
}
