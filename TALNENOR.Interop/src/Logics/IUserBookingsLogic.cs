/*
 * Declares the booking operations of the user logic layer: initialize, list, detail, extend and
 * cancel bookings, and report an issue on one, each result wrapped in a Response. It also exposes
 * two settable preview lists, pending and to-come, beside a refresh method and a check that says
 * whether the to-come list should be reloaded.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TALNENOR.Models.Entities;
using TALNENOR.Models.Entities.Booking;
using TALNENOR.Models.Entities.Booking.Parameters;
using Refit.Insane.PowerPack.Data;

namespace TALNENOR.Interop.Logics
{
    public interface IUserBookingsLogic
    {
        List<BookingPreview> PendingBookings { get; set; }

        List<BookingPreview> ToComeBookings { get; set; }

        Task<Response<BookingInit>> InitBooking(string startDate, BookingBody bookingParameters);

        /// <summary>
        /// The filter argument defaults to null, so callers may omit it.
        /// </summary>
        Task<Response<BookingList>> GetBookings(BookingParameters bookingParameters = null);

        Task<Response<Booking>> GetDetailBooking(string bookingId);

        /// <summary>
        /// Only a booking id and a long duration are taken here.
        /// </summary>
        Task<Response<Booking>> PostExtendBooking(string bookingId, long expendDuration);

        Task<Response<BookingList>> GetPendingBookings();

        Task<Response<BookingList>> GetToComeBookings();

        Task<Response<BookingList>> GetNearestToComeBookings();

        Task<Response> CancelToComeUpBooking(BookingPreview bookingToRemove);

        Task<Response<ApiResponse>> ReportAnIssue(string bookingId, ReportIssueBody report);

        bool NeedRefreshToComeBookings();

        Task RefreshBookingsLists();
    }
}
