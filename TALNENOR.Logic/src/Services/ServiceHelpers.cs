/*
 * Shared handlers that turn Refit ApiExceptions into user-facing error messages and keep Firebase
 * tokens fresh. The RetryParams built here plug HandleRefreshTokenRetryException into
 * ServiceLogic.MakeRequest's Polly policy, so a 401 refreshes the stored tokens before the retry.
 * HandleApiResponse parses the server's error body into a "message (Code :n)" entry. The
 * refresh-token handlers build on it: they replace the messages with the expired-token text and
 * ask an INavigationHandler, if one is registered, to react.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using TALNENOR.Content.Translations;
using TALNENOR.Interop.Handlers;
using TALNENOR.Interop.Logics;
using TALNENOR.Models.Common;
using TALNENOR.Models.Common.ApiResponses;
using TALNENOR.Models.Entities;
using TALNENOR.Models.Firebase;
using MvvmCross;
using Newtonsoft.Json;
using Refit;
using Refit.Insane.PowerPack.Data;

namespace TALNENOR.Logic.Services
{
    public static class ServiceHelpers
    {
        public static async Task HandleRefreshTokenRetryException(Exception exception, TimeSpan timeSpan)
        {
            // Acts only on a 401 ApiException, and only if an IUserLogic is registered; any other
            // failure lets the retry go ahead unchanged.
            if(exception is ApiException apiException &&
               apiException.StatusCode == HttpStatusCode.Unauthorized && Mvx.IoCProvider.TryResolve(out IUserLogic userLogic))
            {
                var refreshTokenResponse = await userLogic.RefreshToken(userLogic.FBRefreshToken);

                // Tokens are replaced only when the refresh succeeds and returns a non-empty
                // refresh token; otherwise the retry runs with the old ones.
                if (refreshTokenResponse.IsSuccess && !string.IsNullOrEmpty(refreshTokenResponse.Results.RefreshToken))
                {
                    userLogic.FBRefreshToken = refreshTokenResponse.Results.RefreshToken;
                    userLogic.FBUserToken = refreshTokenResponse.Results.IdToken;
                }
            }
        }

        public static void HandleRefreshTokenException<T>(ApiException apiException, Response<T> response) where T : class
        {
            HandleRefreshTokenException(true, apiException, response);
        }

        public static void HandleRefreshTokenExceptionWithoutRedirection<T>(ApiException apiException, Response<T> response) where T : class
        {
            HandleRefreshTokenException(false, apiException, response);
        }

        [Obsolete]
        public static void HandleBookingApiResponse<T>(ApiException apiException, Response<T> response)
        {
            try
            {
                // Any failure here, including a body without the expected Message, is caught and
                // logged, leaving the existing messages untouched.
                var apiResponse = JsonConvert.DeserializeObject<BookingApiResponse>(apiException.Content);
                response.ErrorMessages.Clear();
                response.ErrorMessages.Add(apiResponse.Message.Msg + " (Code :" + apiResponse.Message.Code + ")");
            }
            catch (Exception e)
            {
                Console.WriteLine("HandleBookingApiResponse failed to deserialize " + e.Message);
            }
        }

        public static RetryParams ProvideRefreshTokenRetryParams()
        {
            return new RetryParams
            {
                RetryCount = 1,
                DelayProvider = i => TimeSpan.FromSeconds(2),
                ExceptionHandler = HandleRefreshTokenRetryException
            };
        }

        public static RetryParams ProvideRefreshTokenRetryParamsWithRetryCountZero()
        {
            return new RetryParams
            {
                RetryCount = 0,
                DelayProvider = i => TimeSpan.FromSeconds(2),
                ExceptionHandler = HandleRefreshTokenRetryException
            };
        }

        public static void HandleApiResponse<T>(ApiException apiException, ref Response<T> response) where T : class
        {
            try
            {
                var apiResponse = JsonConvert.DeserializeObject<Models.Entities.ApiResponse>(apiException.Content)
                    ?? throw new JsonSerializationException("Empty body");
                response.ErrorMessages.Clear();
                response.ErrorMessages.Add($"{apiResponse.Message} (Code :{apiResponse.Code})");
                
                // When the caller expects ApiResponse itself, the parsed body becomes the result.
                // The replacement response carries the bare message as its error, and the
                // formatted message added above stays only on the discarded response.
                if (typeof(T) == typeof(Models.Entities.ApiResponse))
                {
                    response = new Response<T>(apiResponse as T);
                    response.ErrorMessages.Add(apiResponse.Message ?? "");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("HandleApiResponse failed to deserialize " + e.Message);
            }
        }

        static void HandleRefreshTokenException<T>(bool redirection, ApiException apiException, Response<T> response) where T : class
        {
            if (apiException.StatusCode == HttpStatusCode.Unauthorized)
            {
                // Copying the reference keeps the caller's response from being swapped by
                // HandleApiResponse. Only its messages change, and the next two lines overwrite
                // them with the expired-token text alone.
                var handledResponse = response;
                HandleApiResponse(apiException, ref handledResponse);
                response.ErrorMessages.Clear();
                response.AddErrorMessage(Resources.ExpiredToken_Toast_Message);
                // The flag tells the navigation handler whether to redirect; with no registered
                // handler, only the message is set.
                if(Mvx.IoCProvider.TryResolve(out INavigationHandler navigationHandler))
                {
                    navigationHandler.HandleExpiredTokenMessage(redirection);
                }
            }
        }
    }
}
