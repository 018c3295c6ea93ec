/*
 * Wraps the backend and identity calls of a signed-in user and keeps the session state they share.
 * Each call goes through serviceLogic.MakeRequest with a service interface and a lambda that
 * builds the request. Identity calls pass handlers that rewrite the error messages. Most user
 * calls pass FBUserToken and FBUserId with the refresh-token error handler and retry parameters.
 * The tokens come only through the public setters, since Login and CreateUser just return the
 * answer, so they must be set before any user call. A cached profile and two cached booking lists
 * are kept: calls that change the profile drop the cached user, and the booking reads refill the
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using TALNENOR.Interop.Logics;
using TALNENOR.Interop.Services;
using TALNENOR.Logic.Services;
using TALNENOR.Models.Common;
using TALNENOR.Models.Constants;
using TALNENOR.Models.Entities.Account;
using TALNENOR.Models.Entities.Booking;
using TALNENOR.Models.Entities.Booking.Parameters;
using TALNENOR.Models.Entities.Cars;
using TALNENOR.Models.Entities.Common;
using TALNENOR.Models.Entities.Parkings;
using TALNENOR.Models.Firebase;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Refit;
using Refit.Insane.PowerPack.Data;
using ApiResponse = TALNENOR.Models.Entities.ApiResponse;

namespace TALNENOR.Logic.User
{
    /// <summary>
    /// Every user call reads FBUserToken when it runs, so the retry after a token refresh sends
    /// the new token.
    /// </summary>
    public class UserLogic : IUserLogic
    {
        /// <summary>
        /// The texts the sign-up screen compares, as the identity SDK reported them.
        /// </summary>
        const string EmailAlreadyInUse = "ERROR_EMAIL_ALREADY_IN_USE";
        /// <summary>
        /// Replaces all error messages whenever the request throws an HttpRequestException, so
        /// callers can compare one fixed text.
        /// </summary>
        const string NetworkError = "A network error (such as timeout, interrupted connection or unreachable host) has occurred.";
        /// <summary>
        /// Size of the first page of the pending and to-come lists: the query asks items 0 to 20.
        /// </summary>
        const int BookingsPageSize = 20;

        readonly IServiceLogic serviceLogic;
        /// <summary>
        /// Cached profile; null means the next GetCurrentUserInfo reads it from the backend. Calls
        /// that change the profile, address, cars or start a booking set it back to null.
        /// </summary>
        UserInfoWithToggle currentUser;

        public UserLogic(IServiceLogic serviceLogic)
        {
            this.serviceLogic = serviceLogic;
        }

        public bool HasUserPosition => UserPosition != null;
        public Coordinates UserPosition { get; set; }
        public string FBUserToken { get; set; }
        public string FBUserId { get; set; }
        public string FBRefreshToken { get; set; }
        /// <summary>
        /// Both the token and the user id must be non-empty; one without the other counts as signed
        /// out.
        /// </summary>
        public bool IsUserLogged => !string.IsNullOrEmpty(FBUserToken) && !string.IsNullOrEmpty(FBUserId);
        /// <summary>
        /// Null until the first successful read and again after ClearCurrentUser.
        /// </summary>
        public List<BookingPreview> PendingBookings { get; set; }
        public List<BookingPreview> ToComeBookings { get; set; }

        public void ClearCurrentUser()
        {
            // The chained assignment clears all three tokens in one statement, so no stale id or
            // refresh token survives a sign-out.
            FBUserToken = FBUserId = FBRefreshToken = null;
            currentUser = null;
            PendingBookings = ToComeBookings = null;
        }

        #region Identity

        public async Task<Response<LoginResult>> Login(string email, string password)
        {
            // ReturnSecureToken asks the identity service to put the id and refresh tokens in the
            // answer.
            return await serviceLogic.MakeRequest<IIdentitytoolkitService, LoginResult>(
                api => api.Login(new LoginRequest { Email = email, Password = password, ReturnSecureToken = true }, SystemConstants.IdentityKey),
                HandleIdentityException, HandleNetworkException);
        }

        public async Task<Response<LoginResult>> CreateUser(string email, string password)
        {
            return await serviceLogic.MakeRequest<IIdentitytoolkitService, LoginResult>(
                api => api.CreateUser(new LoginRequest { Email = email, Password = password, ReturnSecureToken = true }, SystemConstants.IdentityKey),
                HandleIdentityException, HandleNetworkException);
        }

        /// <summary>
        /// Deleting the signed-in account also ends its session.
        /// </summary>
        public async Task<Response<DeleteResult>> DeleteUser(string idToken)
        {
            // The same identity error handlers as Login apply, so a failed delete reports the
            // identity code or the network text.
            var response = await serviceLogic.MakeRequest<IIdentitytoolkitService, DeleteResult>(
                api => api.DeleteUser(new DeleteRequest { IdToken = idToken }, SystemConstants.IdentityKey),
                HandleIdentityException, HandleNetworkException);
            // A token that belongs to another session leaves the current one alone, as does a
            // failed delete.
            if (response.IsSuccess && idToken == FBUserToken)
            {
                ClearCurrentUser();
            }
            return response;
        }

        /// <summary>
        /// Never retried; the callers store the new tokens themselves.
        /// </summary>
        public async Task<Response<RefreshTokenResult>> RefreshToken(string refreshToken)
        {
            // "refresh_token" is the grant type sent with the refresh token; the result carries
            // the new tokens but nothing here stores them.
            return await serviceLogic.MakeRequest<ISecureTokenService, RefreshTokenResult>(
                api => api.RefreshToken("refresh_token", refreshToken, SystemConstants.IdentityKey),
                HandleIdentityException, HandleNetworkException);
        }

        public async Task<Response<ForgottenPasswordResult>> ForgottenPassword(string email)
        {
            // The request type selects the password-reset kind of request for that email.
            return await serviceLogic.MakeRequest<IIdentitytoolkitService, ForgottenPasswordResult>(
                api => api.ResetPassword(new ForgottenPasswordRequest { RequestType = "PASSWORD_RESET", Email = email }, SystemConstants.IdentityKey),
                HandleIdentityException, HandleNetworkException);
        }

        /// <summary>
        /// The identity service answers {"error":{"message":"EMAIL_EXISTS"}}; that code replaces
        /// the messages, under the name the identity SDK gave it.
        /// </summary>
        static void HandleIdentityException<T>(ApiException apiException, Response<T> response) where T : class
        {
            try
            {
                // The null-conditional chain gives null when the body lacks error.message, and the
                // messages are then left as they are. A body that is not JSON throws and is caught
                // below, with the same effect.
                var code = JsonConvert.DeserializeObject<JObject>(apiException.Content)?["error"]?["message"]?.ToString();
                if (code != null)
                {
                    response.ErrorMessages.Clear();
                    // Example: "EMAIL_EXISTS" becomes ERROR_EMAIL_ALREADY_IN_USE, and any other
                    // code such as "INVALID_PASSWORD" is kept as is, as the only message.
                    response.AddErrorMessage(code == "EMAIL_EXISTS" ? EmailAlreadyInUse : code);
                }
            }
            catch (Exception e)
            {
                // A parse failure is only logged, so the response keeps the messages the request
                // already set.
                Console.WriteLine("HandleIdentityException failed to deserialize " + e.Message);
            }
        }

        static void HandleNetworkException<T>(HttpRequestException exception, Response<T> response) where T : class
        {
            // Whatever the exception said is dropped, leaving NetworkError as the single message.
            response.ErrorMessages.Clear();
            response.AddErrorMessage(NetworkError);
        }

        #endregion

        #region Account

        public async Task<Response<UserInfo>> CreateAccount(string firstName, string lastName, string email, bool IsMailSubscriptionAccepted, bool IsPartnersMailSubscriptionAccepted)
        {
            // Dropping the cache makes the next GetCurrentUserInfo read the new account instead of
            // a previous user's profile.
            currentUser = null;
            var userInfo = new UserInfoWithToggle
            {
                FirstName = firstName,
                LastName = lastName,
                Email = email,
                OptinMailNortaTo = IsMailSubscriptionAccepted,
                OptinMailPartenaires = IsPartnersMailSubscriptionAccepted,
                OptinCGV = true
            };
            // Only the token is passed, with no error handler or retry parameters, so an expired
            // token is not refreshed for this call.
            return await serviceLogic.MakeRequest<IUserService, UserInfo>(api => api.Create(FBUserToken, userInfo));
        }

        /// <summary>
        /// The user read is kept until a refresh is asked or the logic changes it; null on failure.
        /// </summary>
        public async Task<UserInfoWithToggle> GetCurrentUserInfo(bool refresh = false)
        {
            // A cached profile is returned without a request unless refresh is true.
            if (currentUser == null || refresh)
            {
                var response = await serviceLogic.MakeRequest<IUserService, UserInfoWithToggle>(
                    api => api.GetUser(FBUserToken, FBUserId),
                    ServiceHelpers.HandleRefreshTokenException,
                    retryParamsProvider: ServiceHelpers.ProvideRefreshTokenRetryParams);
                // A failed read clears the cache rather than keeping the old profile, so the next
                // call tries the backend again.
                currentUser = response.IsSuccess ? response.Results : null;
            }
            return currentUser;
        }

        /// <summary>
        /// An address without id is created, one with an id replaced.
        /// </summary>
        public async Task<Response> PatchUserAdress(Address userInfo)
        {
            currentUser = null;
            // Also true for a null address, which is then sent to the create route.
            if (userInfo?.Id == null)
            {
                return await serviceLogic.MakeRequest<IUserService, Address>(
                    api => api.PostAddress(FBUserToken, FBUserId, userInfo),
                    ServiceHelpers.HandleRefreshTokenException,
                    retryParamsProvider: ServiceHelpers.ProvideRefreshTokenRetryParams);
            }
            // The answer of the replace route is an ApiResponse, not the address, so the caller
            // only gets success and messages.
            return await serviceLogic.MakeRequest<IUserService, ApiResponse>(
                api => api.PutAdress(FBUserToken, FBUserId, userInfo),
                ServiceHelpers.HandleRefreshTokenException,
                retryParamsProvider: ServiceHelpers.ProvideRefreshTokenRetryParams);
        }

        public async Task<Response> PatchUserInformations(UserInfoWithToggle userInfo)
        {
            currentUser = null;
            return await serviceLogic.MakeRequest<IUserService, ApiResponse>(
                api => api.PatchUser(FBUserToken, FBUserId, userInfo),
                ServiceHelpers.HandleRefreshTokenException,
                retryParamsProvider: ServiceHelpers.ProvideRefreshTokenRetryParams);
        }

        /// <summary>
        /// The caller handles an expired session from the 401 code itself.
        /// </summary>
        public async Task<Response<ApiResponse>> PatchFCMToken(string fcmToken)
        {
            // No error handler is passed, only retry parameters, so a 401 reaches the caller
            // unchanged.
            return await serviceLogic.MakeRequest<IUserService, ApiResponse>(
                api => api.PatchUser(FBUserToken, FBUserId, new UserInfo { FcmToken = fcmToken }),
                retryParamsProvider: ServiceHelpers.ProvideRefreshTokenRetryParams);
        }

        /// <summary>
        /// The caller signs out and leaves the screen whatever the answer.
        /// </summary>
        public async Task<Response> RequestDeletion()
        {
            // Like PatchFCMToken, no error handler is passed here.
            return await serviceLogic.MakeRequest<IUserService, ApiResponse>(
                api => api.RequestDeletion(FBUserToken, FBUserId),
                retryParamsProvider: ServiceHelpers.ProvideRefreshTokenRetryParams);
        }

        public async Task<Response<UserInfo>> GetOwnerInfos()
        {
            // Sent with the user id only, without the token, error handler or retry parameters.
            return await serviceLogic.MakeRequest<IUserOwnerService, UserInfo>(api => api.GetOwnerInfos(FBUserId));
        }

        #endregion

        #region Cars

        public async Task<Response<List<Car>>> GetAllCars()
        {
            return await serviceLogic.MakeRequest<ICarService, List<Car>>(
                api => api.GetCars(FBUserToken, FBUserId),
                ServiceHelpers.HandleRefreshTokenException,
                retryParamsProvider: ServiceHelpers.ProvideRefreshTokenRetryParams);
        }

        /// <summary>
        /// The update route answers no car, so the car sent is returned once it succeeds.
        /// </summary>
        public async Task<Response<Car>> CreateOrUpdateCar(Car car)
        {
            currentUser = null;
            // A null or empty id means the car is new; any other id updates the car with that id.
            if (string.IsNullOrEmpty(car.Id))
            {
                return await serviceLogic.MakeRequest<ICarService, Car>(
                    api => api.CreateCar(FBUserToken, FBUserId, car),
                    ServiceHelpers.HandleRefreshTokenException,
                    retryParamsProvider: ServiceHelpers.ProvideRefreshTokenRetryParams);
            }
            var response = await serviceLogic.MakeRequest<ICarService, ApiResponse>(
                api => api.UpdateCar(FBUserToken, FBUserId, car.Id, car),
                ServiceHelpers.HandleRefreshTokenException,
                retryParamsProvider: ServiceHelpers.ProvideRefreshTokenRetryParams);
            // Example: a successful update of car "c1" returns car "c1" as sent; a failure returns
            // null results with the update's messages.
            var result = new Response<Car>(response.IsSuccess ? car : null);
            // Copying the messages keeps the update's errors visible through the Response<Car>
            // type the caller expects.
            foreach (var message in response.ErrorMessages)
            {
                result.AddErrorMessage(message);
            }
            return result;
        }

        public async Task<Response<ApiResponse>> RemoveCar(Car car)
        {
            // Removing a car changes the profile, so the cached user is dropped like for the other
            // car changes.
            currentUser = null;
            return await serviceLogic.MakeRequest<ICarService, ApiResponse>(
                api => api.DeleteCar(FBUserToken, FBUserId, car.Id),
                ServiceHelpers.HandleRefreshTokenException,
                retryParamsProvider: ServiceHelpers.ProvideRefreshTokenRetryParams);
        }

        #endregion

        #region Favorites

        public Task<Response<ApiResponse>> UpdateFavoriteParking(string parkingId, bool isFavorite)
        {
            // true posts the favorite and false deletes it; both return the same response type.
            return isFavorite ? PostFavorite(new AddFavBody { ParkingId = parkingId }) : DeleteFavorite(parkingId);
        }

        public async Task<Response<List<ParkingPreview>>> GetFavorites(string startDate, string endDate, bool noExpirationTokenRedirection = false)
        {
            // The choice only swaps the error handler; the request and the retry parameters stay
            // the same.
            return await serviceLogic.MakeRequest<IUserFavoritesService, List<ParkingPreview>>(
                api => api.GetFavorite(FBUserToken, FBUserId, new DateParameters { StartDate = startDate, EndDate = endDate }, SystemConstants.ImageSize),
                noExpirationTokenRedirection ? ServiceHelpers.HandleRefreshTokenExceptionWithoutRedirection : ServiceHelpers.HandleRefreshTokenException,
                retryParamsProvider: ServiceHelpers.ProvideRefreshTokenRetryParams);
        }

        /// <summary>
        /// Sent like the other dates: "o" with the device's offset.
        /// </summary>
        public Task<Response<List<ParkingPreview>>> GetFavorites(DateTime startDate, DateTime endDate, bool noExpirationTokenRedirection = false)
        {
            // SpecifyKind keeps the clock value and marks it Local, so "o" writes the device
            // offset after the time, such as +02:00; an Unspecified kind would write no offset.
            return GetFavorites(DateTime.SpecifyKind(startDate, DateTimeKind.Local).ToString("o"),
                DateTime.SpecifyKind(endDate, DateTimeKind.Local).ToString("o"), noExpirationTokenRedirection);
        }

        public async Task<Response<ApiResponse>> PostFavorite(AddFavBody addFavBody)
        {
            return await serviceLogic.MakeRequest<IUserFavoritesService, ApiResponse>(
                api => api.PostFavorite(FBUserToken, FBUserId, addFavBody),
                ServiceHelpers.HandleRefreshTokenException,
                retryParamsProvider: ServiceHelpers.ProvideRefreshTokenRetryParams);
        }

        public async Task<Response<ApiResponse>> DeleteFavorite(string parkingId)
        {
            return await serviceLogic.MakeRequest<IUserFavoritesService, ApiResponse>(
                api => api.DeleteFavorite(FBUserToken, FBUserId, parkingId),
                ServiceHelpers.HandleRefreshTokenException,
                retryParamsProvider: ServiceHelpers.ProvideRefreshTokenRetryParams);
        }

        #endregion

        #region Bookings

        /// <summary>
        /// A booking paid with a new card saves that card on the profile.
        /// </summary>
        public async Task<Response<BookingInit>> InitBooking(string startDate, BookingBody bookingParameters)
        {
            currentUser = null;
            // Starting a booking may save a new card on the profile, hence the cache drop before
            // the request.
            return await serviceLogic.MakeRequest<IUserBookingService, BookingInit>(
                api => api.InitBooking(FBUserToken, FBUserId, startDate, bookingParameters),
                ServiceHelpers.HandleRefreshTokenException,
                retryParamsProvider: ServiceHelpers.ProvideRefreshTokenRetryParams);
        }

        public async Task<Response<BookingList>> GetBookings(BookingParameters bookingParameters = null)
        {
            // A null parameter object is passed through as is, leaving the query to the service
            // interface.
            return await serviceLogic.MakeRequest<IUserBookingService, BookingList>(
                api => api.GetBookings(FBUserToken, FBUserId, bookingParameters, SystemConstants.ImageSize),
                ServiceHelpers.HandleRefreshTokenException,
                retryParamsProvider: ServiceHelpers.ProvideRefreshTokenRetryParams);
        }

        public async Task<Response<Booking>> GetDetailBooking(string bookingId)
        {
            return await serviceLogic.MakeRequest<IUserBookingService, Booking>(
                api => api.GetDetailBooking(FBUserToken, FBUserId, bookingId, SystemConstants.ImageSize),
                ServiceHelpers.HandleRefreshTokenException,
                retryParamsProvider: ServiceHelpers.ProvideRefreshTokenRetryParams);
        }

        public async Task<Response<Booking>> PostExtendBooking(string bookingId, long expendDuration)
        {
            return await serviceLogic.MakeRequest<IUserBookingService, Booking>(
                api => api.PostExtendBooking(FBUserToken, FBUserId, bookingId, new ExtendBookingParameters { Duration = expendDuration }),
                ServiceHelpers.HandleRefreshTokenException,
                retryParamsProvider: ServiceHelpers.ProvideRefreshTokenRetryParams);
        }

        /// <summary>
        /// The first page of pending bookings becomes PendingBookings when it is read.
        /// </summary>
        public async Task<Response<BookingList>> GetPendingBookings()
        {
            // The new parameters ask StartIndex 0 to EndIndex 20 of the pending bookings.
            var response = await GetBookings(new BookingParameters(BookingsPageSize) { OrderStatus = "pending" });
            if (response.IsSuccess)
            {
                // A success with no results sets the list to null; a failure keeps the previous
                // list.
                PendingBookings = response.Results?.Parkings;
            }
            return response;
        }

        /// <summary>
        /// The first page of bookings to come, nearest first, becomes ToComeBookings when it is read.
        /// </summary>
        public async Task<Response<BookingList>> GetNearestToComeBookings()
        {
            // Same first page as the pending read, filtered on "to come up".
            var response = await GetBookings(new BookingParameters(BookingsPageSize) { OrderStatus = "to come up" });
            if (response.IsSuccess)
            {
                ToComeBookings = response.Results?.Parkings;
            }
            return response;
        }

        public Task<Response<BookingList>> GetToComeBookings()
        {
            // Goes through the same read, so ToComeBookings is refreshed too.
            return GetNearestToComeBookings();
        }

        public async Task<Response> CancelToComeUpBooking(BookingPreview bookingToRemove)
        {
            // The booking is cancelled by its id; the preview object itself is not sent.
            var response = await serviceLogic.MakeRequest<IUserBookingService, ApiResponse>(
                api => api.DeleteBooking(FBUserToken, FBUserId, bookingToRemove.Id),
                ServiceHelpers.HandleRefreshTokenException,
                retryParamsProvider: ServiceHelpers.ProvideRefreshTokenRetryParams);
            if (response.IsSuccess)
            {
                // Removing the booking from the cache keeps the list in step without another read;
                // the null-conditional skips a list never loaded.
                ToComeBookings?.RemoveAll(b => b.Id == bookingToRemove.Id);
            }
            return response;
        }

        public async Task<Response<ApiResponse>> ReportAnIssue(string bookingId, ReportIssueBody report)
        {
            return await serviceLogic.MakeRequest<IUserBookingService, ApiResponse>(
                api => api.PostBookingIssue(FBUserToken, FBUserId, bookingId, report),
                ServiceHelpers.HandleRefreshTokenException,
                retryParamsProvider: ServiceHelpers.ProvideRefreshTokenRetryParams);
        }

        /// <summary>
        /// A booking to come that has started belongs to the pending ones now.
        /// </summary>
        public bool NeedRefreshToComeBookings()
        {
            // Dates are parsed with the current culture; a null or unreadable StartDate is
            // skipped. Example: a start one minute ago gives true. The "== true" turns a null list
            // into false.
            return ToComeBookings?.Any(b => DateTime.TryParse(b?.StartDate, out DateTime start) && start <= DateTime.Now) == true;
        }

        /// <summary>
        /// Without a session there is nothing to read, and the call would end in the expired
        /// session flow.
        /// </summary>
        public async Task RefreshBookingsLists()
        {
            // Returns at once without a session, so both cached lists keep their current values.
            if (!IsUserLogged)
            {
                return;
            }
            // The reads run one after the other, pending first, so each list is replaced only by
            // its own successful answer.
            await GetPendingBookings();
            await GetNearestToComeBookings();
        }

        #endregion
    }
}
