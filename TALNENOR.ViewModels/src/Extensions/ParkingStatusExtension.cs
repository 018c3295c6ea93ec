/*
 * A parking status counts as bookable only when it is Available or Low.
 */
using TALNENOR.Models.Enum;

namespace TALNENOR.ViewModels.Extensions
{
    public static class ParkingStatusExtension
    {
        public static bool IsBookable(this ParkingStatus parkingStatus) => parkingStatus == ParkingStatus.Available || parkingStatus == ParkingStatus.Low;
    }
}
