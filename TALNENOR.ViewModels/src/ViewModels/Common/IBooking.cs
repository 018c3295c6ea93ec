/*
 * Contract for a view model that can show a booking layer for a parking, with a date picker.
 */
using Akavache;
using TALNENOR.Models.Entities.Parkings;

namespace TALNENOR.ViewModels.ViewModels.Common {
  public interface IBooking : IWithDatePicker {
    bool ShouldDisplayBookingLayer { get; set; }

    ParkingPreview CurrentParking { get;}
  }
}
