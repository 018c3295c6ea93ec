/*
 * Refit client with one call that reads owner information for the user whose id fills {uid}. It
 * takes only that id, with no header, query or body values.
 */
using System.Threading.Tasks;
using TALNENOR.Interop.Common;
using TALNENOR.Models.Diagnostics;
using TALNENOR.Models.Entities.Account;
using Refit;
using Refit.Insane.PowerPack.Attributes;

namespace TALNENOR.Interop.Services
{
    [ApiDefinition("https://api.parkingservice.example/api", typeof(HttpDiagnosticsHandler))]
    public interface IUserOwnerService :IService
    {
        [Get("/user/{uid}/ownerinfo")]
        Task<UserInfo> GetOwnerInfos(string uid);
    }
}
