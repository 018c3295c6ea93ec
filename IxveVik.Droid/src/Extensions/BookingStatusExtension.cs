/*
 * Maps booking statuses to resource ids. ToCircleDrawable gives the status circle drawable and
 * ToColor gives a colour id, both unresolved, so callers must load them through a context.
 */
using TALNENOR.Models.Enum;

namespace IxveVik.Droid.Extensions
{
    public static class BookingStatusExtension
    {
        /// <summary>
        /// Statuses other than InProgress, Active and Booked fall back to the framework white
        /// colour id.
        /// </summary>
        public static int ToCircleDrawable(this BookingStatus status)
            => status switch
            {
                BookingStatus.InProgress => Resource.Drawable.circle_in_progress,
                BookingStatus.Active => Resource.Drawable.circle_active,
                BookingStatus.Booked => Resource.Drawable.circle_completed,
                _ => Android.Resource.Color.White
            };

        /// <summary>
        /// Statuses other than InProgress, Active and Booked fall back to silver.
        /// </summary>
        public static int ToColor(this BookingStatus status)
            => status switch
            {
                BookingStatus.InProgress => Resource.Color.blackTwo,
                BookingStatus.Active => Resource.Color.appTintColor,
                BookingStatus.Booked => Resource.Color.brightTurquoise,
                _ => Resource.Color.silver
            };
    }
}
