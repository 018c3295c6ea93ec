/*
 * Contract for a view model that shows a layer to extend an existing booking.
 */
using TALNENOR.Models.Entities.Booking;

namespace TALNENOR.ViewModels.ViewModels.Common {
  public interface IExtendBooking {
    bool ShouldDisplayExtendBookingLayer { get; set; }

    BookingPreview BookingInfo { get; }
  }
}
