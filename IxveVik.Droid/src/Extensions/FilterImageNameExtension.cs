/*
 * Maps a filter icon name to a drawable resource id, which FilterItemDataContextExtension uses for
 * characteristic filters. A name with no case returns default, 0, which is not a resource id.
 */
using TALNENOR.Models.Enum;

namespace IxveVik.Droid.Extensions
{
    public static class FilterImageNameExtension
    {
        public static int ToImage(this FilterImageName filterImageName)
            => filterImageName switch
            {
                FilterImageName.PaymentCard => Resource.Drawable.ic_filter_payment,
                FilterImageName.Location => Resource.Drawable.ic_filter_location,
                FilterImageName.SecuritySignal => Resource.Drawable.ic_filter_alarm,
                FilterImageName.Wheelchair => Resource.Drawable.ic_filter_accessible,
                FilterImageName.Plug => 2131165373,
                FilterImageName.Pin => 2131165372,
                _ => default
            };
    }
}
