/*
 * Groups the selected dates, a parking preview and a booking id into one parameter object.
 */
using TALNENOR.Models.Entities.Parkings;
using TALNENOR.ViewModels.ViewModels.Common;

namespace TALNENOR.ViewModels.Parameters
{
    public class BookingLayerParameters
    {
        public DateTimePickerDataContext Dates { get; set; }

        public ParkingPreview Parking { get; set; }

        public string BookingId { get; set; }
    }
}
