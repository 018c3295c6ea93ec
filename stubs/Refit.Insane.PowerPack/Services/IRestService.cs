// Stand-in for Refit.Insane.PowerPack (IRestService): runs a call of a service interface and wraps
// its result.
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Refit.Insane.PowerPack.Data;

namespace Refit.Insane.PowerPack.Services
{
    public interface IRestService
    {
        /// <summary>
        /// Runs the call on the client of TApi; exceptions of the call reach the caller.
        /// </summary>
        Task<Response<TResult>> Execute<TApi, TResult>(Expression<Func<TApi, Task<TResult>>> executeApiMethod);
    }
}
