/*
 * Chooses a background drawable id for a map search item from its status. Available, OutOfService
 * and NonBookable each have their own background. Any other status falls back to the non-bookable
 * background, so every status gets a drawable id.
 */
using System;
using System.Globalization;
using MvvmCross.Base;
using MvvmCross.Converters;
using TALNENOR.Models.Enum;

namespace IxveVik.Droid.Converters
{
    public class MapSearchItemStatusToDrawable : MvxValueConverter<MapSearchItemStatus, int>
    {
        public const string Name = "MapSearchItemStatusToDrawable";

        public static void Register(IMvxValueConverterRegistry registry)
            => registry.AddOrOverwrite(Name, new MapSearchItemStatusToDrawable());

        /// <summary>
        /// The returned int is a resource id, not a drawable, so the binding target must resolve
        /// it.
        /// </summary>
        protected override int Convert(MapSearchItemStatus value, Type targetType, object parameter, CultureInfo culture)
            => value switch
            {
                MapSearchItemStatus.Available => Resource.Drawable.background_map_search_item_status_available,
                MapSearchItemStatus.OutOfService => Resource.Drawable.background_map_search_item_status_out_of_service,
                MapSearchItemStatus.NonBookable => Resource.Drawable.background_map_search_item_status_non_bookable,
                _ => Resource.Drawable.background_map_search_item_status_non_bookable
            };
    }
}
