/*
 * Refit client for bookings under a user's path: initialize, list, detail, extend and delete a
 * booking, and post an issue about it. Every call sends the token in the x-access-token header.
 * The user placeholder is {uid} in four routes and {userid} in two. Each is filled from the
 * parameter with that exact name, so renaming only one side breaks the URL.
 */
using System.Threading.Tasks;
using TALNENOR.Interop.Common;
using TALNENOR.Models.Diagnostics;
using TALNENOR.Models.Entities;
using TALNENOR.Models.Entities.Booking;
using TALNENOR.Models.Entities.Booking.Parameters;
using TALNENOR.Models.Entities.Parkings;
using Refit;
using Refit.Insane.PowerPack.Attributes;

namespace TALNENOR.Interop.Services
{
    [ApiDefinition("https://api.parkingservice.example/api", typeof(HttpDiagnosticsHandler))]
    public interface IUserBookingService : IService
    {
        /// <summary>
        /// startDate goes in the query string, while the booking parameters are the body.
        /// </summary>
        [Post("/user/{uid}/initbooking")]
        Task<BookingInit> InitBooking([Header("x-access-token")] string fbToken, string uid, [Query] string startDate,[Body] BookingBody bookingParameters);

        [Get("/user/{uid}/bookings")]
        Task<BookingList> GetBookings([Header("x-access-token")] string fbToken, string uid, [Query] BookingParameters bookingParameters, [Query] string size);

        [Get("/user/{uid}/bookings/{bookingId}")]
        Task<Booking> GetDetailBooking([Header("x-access-token")] string fbToken, string uid, string bookingId, [Query] string size);

        /// <summary>
        /// The extension is sent as an ExtendBookingParameters body.
        /// </summary>
        [Post("/user/{uid}/bookings/{bookingId}/extend")]
        Task<Booking> PostExtendBooking([Header("x-access-token")] string fbToken, string uid, string bookingId, [Body] ExtendBookingParameters extendParameters);

        [Delete("/user/{userid}/bookings/{bookingId}")]
        Task<ApiResponse> DeleteBooking([Header("x-access-token")] string fbToken, string userid, string bookingId);

        [Post("/user/{userid}/bookings/{bookingId}/issues")]
        Task<ApiResponse> PostBookingIssue([Header("x-access-token")] string fbToken, string userid, string bookingId, [Body] ReportIssueBody issueBody);
    }
}
