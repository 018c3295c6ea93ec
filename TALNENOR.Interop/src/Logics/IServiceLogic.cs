using System;
using System.Net.Http;
using System.Threading.Tasks;
using TALNENOR.Models.Common;
using TALNENOR.Interop.Common;
using Newtonsoft.Json;
using TALNENOR.Models.Firebase;
using Refit;
using Refit.Insane.PowerPack.Data;
using System.Linq.Expressions;

namespace TALNENOR.Interop.Logics
{
    public interface IServiceLogic
    {
        /// <summary>
        /// Each exception callback and the retry provider default to null; the JSON callback
        /// receives the non-generic Response rather than Response&lt;A&gt;.
        /// </summary>
        Task<Response<A>> MakeRequest<I, A>(
                    Expression<Func<I, Task<A>>> expression,
                    Action<ApiException, Response<A>> apiExceptionAction = null,
                    Action<HttpRequestException, Response<A>> httpRequestExeptionAction = null,
                    Action<JsonSerializationException, Response> jsonExceptionAction = null,
                    Func<RetryParams> retryParamsProvider = null)
                where I : IService
                where A : class;
    }
}
