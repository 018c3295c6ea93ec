/*
 * Runs Refit calls through IRestService and folds every failure into the returned Response, so
 * callers check IsSuccess and ErrorMessages instead of catching. An optional retry provider wraps
 * the call in a Polly policy. That policy's per-retry handler can repair state, such as refreshing
 * tokens, before the next attempt. MakeRequestPostFile is a separate path: it posts a multipart
 * form with its own HttpClient and only logs the outcome.
 */
using System;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using TALNENOR.Interop.Common;
using TALNENOR.Interop.Logics;
using TALNENOR.Logic.Services;
using TALNENOR.Models.Common;
using Newtonsoft.Json;
using Polly;
using Refit;
using Refit.Insane.PowerPack.Data;
using Refit.Insane.PowerPack.Services;

namespace TALNENOR.Logic.Service
{
    public class ServiceLogic : IServiceLogic
    {
        private readonly IRestService restService;

        public ServiceLogic(IRestService restService)
        {
            this.restService = restService;
        }

        public async Task<Response<A>> MakeRequest<I, A>(Expression<Func<I, Task<A>>> expression,
            Action<ApiException, Response<A>> apiExceptionAction = null,
            Action<HttpRequestException, Response<A>> httpRequestExceptionAction = null,
            Action<JsonSerializationException, Response> jsonExceptionAction = null,
            Func<RetryParams> retryParamsProvider = null) where I : IService where A : class
        {
            // Stays this empty response whenever the call throws, so the error messages below are
            // attached to it.
            Response<A> response = new Response<A>();
            try
            {
                if (retryParamsProvider != null)
                {
                    var retryParams = retryParamsProvider.Invoke();

                    // Any exception triggers a retry. RetryCount 1 means up to two attempts: the
                    // handler runs and the delay is waited before the second. The last exception
                    // escapes the policy and lands in the catches below.
                    response = await Policy.Handle<Exception>()
                            .WaitAndRetryAsync(retryParams.RetryCount, retryParams.DelayProvider, retryParams.ExceptionHandler)
                            .ExecuteAsync(() => restService.Execute(expression));
                }
                else
                {
                    response = await restService.Execute(expression);
                }
            }
            catch (ApiException e)
            {
                response.AddErrorMessage(e.Message);
                // May replace response through ref with one built from the error body. The custom
                // callback then receives that replacement.
                ServiceHelpers.HandleApiResponse(e, ref response);
                apiExceptionAction?.Invoke(e, response);
            }
            catch (HttpRequestException e)
            {
                // When present, the inner exception's message is recorded before the outer one.
                var inner = e.InnerException?.Message;
                if(!string.IsNullOrEmpty(inner))
                {
                    response.AddErrorMessage(inner);
                }
                response.AddErrorMessage(e.Message);
                httpRequestExceptionAction?.Invoke(e, response);
            }
            catch (JsonSerializationException e)
            {
                response.AddErrorMessage(e.Message);
                jsonExceptionAction?.Invoke(e, response);
            }
            catch (Exception e)
            {
                // Any other exception only records its message; no callback runs.
                response.AddErrorMessage(e.Message);
            }
            return response;
        }

        public async Task MakeRequestPostFile(string url, string userToken, System.Collections.Generic.Dictionary<string, HttpContent> parameters)
        {
            // A new client per call, independent of IRestService and its retry handling.
            using var httpClient = new HttpClient();

            using var form = new MultipartFormDataContent();
            foreach (var parameter in parameters)
            {
                // Each dictionary key becomes the form part name of its content.
                form.Add(parameter.Value, parameter.Key);
            }

            // The token is sent in a user_token header on this client only.
            httpClient.DefaultRequestHeaders.Add("user_token", userToken);
            try
            {
                // PostAsync does not throw on error status codes, so error bodies are printed just
                // like successes. No failure reaches the caller.
                using var response = await httpClient.PostAsync(url, form);
                var result = await response.Content.ReadAsStringAsync();
                Console.WriteLine(result);
            }
            catch (JsonException e)
            {
                Console.WriteLine(e.Message);
            }
            catch(Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
    }
}
