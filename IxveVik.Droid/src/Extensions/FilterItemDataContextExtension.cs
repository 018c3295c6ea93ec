/*
 * Picks a filter item's image id from its filter type. Characteristic filters defer to their
 * characteristic's icon name, the other two listed types use fixed icons, and unknown types give
 * 0.
 */
using TALNENOR.Models.Enum;
using TALNENOR.ViewModels.ViewModels.Parkings.Filters;

namespace IxveVik.Droid.Extensions
{
    public static class FilterItemDataContextExtension
    {
        public static int ToImage(this FilterItemDataContext filter)
            => filter.FilterType switch
            {
                ParkingFilter.Characteristic => filter.Characteristic.IconName.ToImage(),
                ParkingFilter.ChargingStationType => Resource.Drawable.ic_filter_plug_icon,
                ParkingFilter.AvailableParkings => Resource.Drawable.ic_parking,
                _ => default
            };
    }
}
