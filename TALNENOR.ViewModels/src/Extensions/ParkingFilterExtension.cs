/*
 * Describes each parking filter for the filter UI: which data context type it gets, whether it has
 * a slider or a description, and its label. MaxHeight and Availability are the only filters that
 * get a slider and the only ones with text. Every other filter gets a plain context and null text.
 */
using TALNENOR.Content.Translations;
using TALNENOR.Models.Enum;
using TALNENOR.ViewModels.ViewModels.Parkings.Filters;

namespace TALNENOR.ViewModels.Extensions
{
    public static class ParkingFilterExtension
    {
        public static FilterItemDataContext ToFilterItemDataContext(this ParkingFilter parkingFilter)
        {
            switch (parkingFilter)
            {
                // This case list must match HasSlider, which tests the same two filters.
                case ParkingFilter.MaxHeight:
                case ParkingFilter.Availability:
                    return new SliderFilterItemDataContext { FilterType = parkingFilter };
                default:
                    return new FilterItemDataContext { FilterType = parkingFilter };
            }
        }

        /// <summary>
        /// True for MaxHeight as well as Availability, the same set that gets a slider.
        /// </summary>
        public static bool HasSlider(this ParkingFilter parkingFilter) =>
            parkingFilter == ParkingFilter.MaxHeight || parkingFilter == ParkingFilter.Availability;

        /// <summary>
        /// Returns false for every filter, consistent with ToDescription, which returns null for
        /// every filter.
        /// </summary>
        public static bool HasDescription(this ParkingFilter parkingFilter)
        {
            return false;
        }

        public static string ToText(this ParkingFilter parkingFilter)
        {
            switch (parkingFilter)
            {
                case ParkingFilter.MaxHeight:
                    return Resources.Parking_Filter_MaxHeight;
                case ParkingFilter.Availability:
                    return Resources.Parking_Filter_Availability_Busy;
            }

            return null;
        }

        public static string ToDescription(this ParkingFilter parkingFilter)
        {
            return null;
        }
    }
}
