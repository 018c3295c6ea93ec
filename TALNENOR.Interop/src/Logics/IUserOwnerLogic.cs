/*
 * Declares one call that reads owner information as a UserInfo in a Response. No user id is
 * passed, unlike IUserOwnerService.GetOwnerInfos, which takes one.
 */
using System.Threading.Tasks;
using TALNENOR.Models.Entities.Account;
using Refit.Insane.PowerPack.Data;

namespace TALNENOR.Interop.Logics
{
    public interface IUserOwnerLogic
    {
        Task<Response<UserInfo>> GetOwnerInfos();
    }
}
