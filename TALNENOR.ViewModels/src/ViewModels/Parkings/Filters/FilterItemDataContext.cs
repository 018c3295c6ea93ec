/*
 * Backs one filter row, described either by a ParkingFilter value or by a server-supplied
 * FilterCharacteristic. The title, description and description flag are computed from these two,
 * and only IsActivated raises a change.
 */
using TALNENOR.Models.Entities.Parkings;
using TALNENOR.Models.Enum;
using TALNENOR.ViewModels.Extensions;
using MvvmCross.ViewModels;

namespace TALNENOR.ViewModels.ViewModels.Parkings.Filters
{
    public class FilterItemDataContext : MvxNotifyPropertyChanged
    {
        public ParkingFilter FilterType { get; set; }

        public FilterCharacteristic Characteristic { get; set; }

        public string Title
        {
            get
            {
                // The default enum value means "no filter type", and the name then comes from
                // Characteristic. If neither is set, the title is null.
                if (FilterType != default)
                {
                    return FilterType.ToText();
                }

                return Characteristic?.Name;
            }
        }

        /// <summary>
        /// This reads only FilterType, so a characteristic-based row gives whatever ToDescription
        /// returns for the default value.
        /// </summary>
        public string Description => FilterType.ToDescription();

        public bool HasDescription => FilterType.HasDescription();

        /// <summary>
        /// The copy is shallow: it shares the same Characteristic instance and keeps the runtime
        /// type, so a slider row stays a slider row with its value.
        /// </summary>
        public FilterItemDataContext Copy() => (FilterItemDataContext)MemberwiseClone();

        private bool isActivated;
        public bool IsActivated
        {
            get => isActivated;
            set
            {
                SetProperty(ref isActivated, value);
            }
        }
    }
}
