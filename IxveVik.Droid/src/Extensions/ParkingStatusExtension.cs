/*
 * Maps a parking status either to a resolved Color or to a map pin drawable id. ToColor looks up
 * the colour resource through the application context and returns a ready Color, while
 * ToPinDrawable returns only the id for the caller to load.
 */
using TALNENOR.Models.Enum;
using AndroidColor = Android.Graphics.Color;
using AndroidApp = Android.App.Application;
using AndroidResource = Android.Resource.Color;

namespace IxveVik.Droid.Extensions
{
    public static class ParkingStatusExtension
    {
        public static AndroidColor ToColor(this ParkingStatus parkingStatus)
            => new AndroidColor(AndroidX.Core.Content.ContextCompat.GetColor(
                AndroidApp.Context,
                parkingStatus switch
                {
                    ParkingStatus.Available => Resource.Color.appTintColor,
                    ParkingStatus.NonBookable => 2131034350,
                    ParkingStatus.OutOfService => Resource.Color.pinkish_red,
                    _ => Resource.Color.blackThree
                }));

        public static int ToPinDrawable(this ParkingStatus parkingStatus)
            => parkingStatus switch
            {
                ParkingStatus.Available => 2131165430,
                ParkingStatus.NonBookable => Resource.Drawable.ic_non_bookable_parking,
                ParkingStatus.OutOfService => Resource.Drawable.ic_out_of_service_parking,
                ParkingStatus.OffLine or ParkingStatus.InUse => Resource.Drawable.ic_non_bookable_parking,
                _ => Resource.Drawable.ic_non_bookable_parking
            };
    }
}
