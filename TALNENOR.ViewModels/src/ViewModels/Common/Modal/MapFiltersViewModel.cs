/*
 * Drives a filter modal for parking results: it takes a list of filter items, works on copies of
 * them, and hands the edited list back on validate or reset, or null when dismissed. Prepare
 * builds or copies the list, and assigning Filters splits it into type, detail and availability
 * groups. The same assignment also picks out the busy-time and max-height slider items, whose
 * values seed the TimeSlider and HeightSlider properties. Those two integers are edited freely and
 * are only written back into the slider items when ValidateCommand runs. Three flags choose which
 * of the three pages is visible.
 */
using TALNENOR.Interop.Logics;
using TALNENOR.Models.Entities.Parkings;
using TALNENOR.Models.Enum;
using TALNENOR.ViewModels.Extensions;
using TALNENOR.ViewModels.ViewModels.Base;
using TALNENOR.ViewModels.ViewModels.Parkings.Filters;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TALNENOR.ViewModels.ViewModels.Common.Modal
{
    public class MapFiltersViewModel : BaseViewModel, IMvxViewModel<List<FilterItemDataContext>, List<FilterItemDataContext>>
    {
        #region Statics

        /// <summary>
        /// Lowest value TimeSlider accepts, read as minutes by TimeLabel.
        /// </summary>
        private const int MinTimeSlider = 15;
        /// <summary>
        /// Lowest value HeightSlider accepts, read as centimetres by HeightLabel.
        /// </summary>
        private const int MinHeightSlider = 170;

        #endregion

        private readonly IParkingLogic parkingLogic;
        private List<FilterItemDataContext> filters;

        public bool IsTypePageDisplayed
        {
            get => isTypePageDisplayed;
            set => SetProperty(ref isTypePageDisplayed, value);
        }

        /// <summary>
        /// The type page is the one shown first, because the other two flags start false.
        /// </summary>
        private bool isTypePageDisplayed = true;
        public bool IsDetailPageDisplayed
        {
            get => isDetailPageDisplayed;
            set => SetProperty(ref isDetailPageDisplayed, value);
        }

        public bool IsAvailabilityPageDisplayed
        {
            get => isAvailabilityPageDisplayed;
            set => SetProperty(ref isAvailabilityPageDisplayed, value);
        }

        public int TimeSlider
        {
            get => timeSlider;
            set
            {
                // Any value at or below the minimum is replaced by it, so 10 becomes 15 and 15
                // stays 15.
                value = value > MinTimeSlider ? value : MinTimeSlider;
                SetProperty(ref timeSlider, value);

                // TimeLabel is computed from this value, so bindings to it must be told to refresh
                // as well.
                RaisePropertyChanged(() => TimeLabel);
            }
        }

        private int timeSlider = MinTimeSlider;

        public int HeightSlider
        {
            get => heightSlider;
            set
            {
                // Same clamp as TimeSlider, so 120 becomes 170.
                value = value > MinHeightSlider ? value : MinHeightSlider;
                SetProperty(ref heightSlider, value);

                RaisePropertyChanged(() => HeightLabel);
            }
        }

        private int heightSlider = MinHeightSlider;

        public string TimeLabel
        {
            get
            {
                // Whole hours and leftover minutes. For 135, hours is (135 - 15) / 60 = 2 and
                // minutes is 15, which gives "2 h 15 min". For 60 the result is "1 h " with a
                // trailing space, and a zero part is left out.
                var hours = (TimeSlider - TimeSlider % 60) / 60;
                var minutes = TimeSlider - (hours * 60);

                return (hours > 0 ? $"{hours} h " : string.Empty) + (minutes > 0 ? $"{minutes} min" : string.Empty);
            }
        }

        /// <summary>
        /// Converts centimetres to metres with floating-point division, so 170 shows as "1.7 m" in
        /// the current culture's number format.
        /// </summary>
        public string HeightLabel => $"{HeightSlider / 100.0} m";

        public MvxAsyncCommand ResetCommand => resetCommand ??= new MvxAsyncCommand(ResetCommandExecute);
        public MvxAsyncCommand ValidateCommand => validateCommand ??= new MvxAsyncCommand(ValidateCommandExecute);
        public MvxCommand DisplayTypePageCommand => displayTypePageCommand ??= new MvxCommand(() => UpdatePageCommandExecute(toType: true));
        public MvxCommand DisplayDetailPageCommand => displayDetailPageCommand ??= new MvxCommand(() => UpdatePageCommandExecute(toDetail: true));
        public MvxCommand DisplayAvailabilityPageCommand => displayAvailabilityPageCommand ??= new MvxCommand(() => UpdatePageCommandExecute(toAvail: true));
        public MvxCommand<FilterItemDataContext> ItemClickCommand => itemClickCommand ??= new MvxCommand<FilterItemDataContext>(ItemClickCommandExecute);
        public MvxCommand UpdateMaxHeightFilterCommand => updateMaxHeightFilterCommand ??= new MvxCommand(() => UpdateFilter(MaxHeightFilter));
        public MvxCommand UpdateBusyFilterCommand => updateBusyFilterCommand ??= new MvxCommand(() => UpdateFilter(BusyFilter));

        /// <summary>
        /// These three views are recomputed from Filters on every read and return null while
        /// Filters is null; each read of Types or Details builds a new list.
        /// </summary>
        public List<FilterItemDataContext> Types => Filters?.Where(f => f.FilterType == ParkingFilter.Characteristic && f.Characteristic.Type == FilterCharacteristicType.Type).ToList();
        public List<FilterItemDataContext> Details => Filters?.Where(f => f.FilterType == ParkingFilter.Characteristic && f.Characteristic.Type == FilterCharacteristicType.Detail).ToList();
        public SliderFilterItemDataContext Slider => Filters?.Where(f => f.FilterType == ParkingFilter.Availability).FirstOrDefault() as SliderFilterItemDataContext;

        public SliderFilterItemDataContext MaxHeightFilter
        {
            get => maxHeightFilter;
            set
            {
                SetProperty(ref maxHeightFilter, value);
                // Copies the item's stored value into the editable slider, clamped by the
                // HeightSlider setter.
                if (maxHeightFilter is not null)
                    HeightSlider = maxHeightFilter.SliderValue;
            }
        }

        public SliderFilterItemDataContext BusyFilter
        {
            get => busyFilter;
            set
            {
                SetProperty(ref busyFilter, value);
                if (busyFilter is not null)
                    TimeSlider = busyFilter.SliderValue;
            }
        }

        public List<FilterItemDataContext> Filters
        {
            get => filters;
            set
            {
                // The derived groups have no backing fields, so change notifications are raised
                // for them by hand.
                SetProperty(ref filters, value);
                RaisePropertyChanged(() => Types);
                RaisePropertyChanged(() => Details);
                RaisePropertyChanged(() => Slider);

                // Each lookup yields null if that filter kind is absent or is not a slider item,
                // and the matching setter then leaves its slider value unchanged.
                BusyFilter = Filters.FirstOrDefault(f => f.FilterType == ParkingFilter.Availability) as SliderFilterItemDataContext;
                MaxHeightFilter = Filters.FirstOrDefault(f => f.FilterType == ParkingFilter.MaxHeight) as SliderFilterItemDataContext;
            }
        }

        private SliderFilterItemDataContext maxHeightFilter;
        private SliderFilterItemDataContext busyFilter;
        private bool isDetailPageDisplayed;
        private bool isAvailabilityPageDisplayed;

        private MvxAsyncCommand validateCommand;
        private MvxAsyncCommand resetCommand;

        private MvxCommand displayTypePageCommand;
        private MvxCommand displayDetailPageCommand;
        private MvxCommand displayAvailabilityPageCommand;
        private MvxCommand<FilterItemDataContext> itemClickCommand;
        private MvxCommand updateMaxHeightFilterCommand;
        private MvxCommand updateBusyFilterCommand;

        public MapFiltersViewModel(IParkingLogic parkingLogic)
        {
            this.parkingLogic = parkingLogic;
        }

        /// <summary>
        /// MvvmCross calls Prepare with the navigation parameter before Initialize, so Filters is
        /// still null here only when no parameter was delivered; default filters are built in that
        /// case.
        /// </summary>
        public override async Task Initialize()
        {
            await base.Initialize();

            if (Filters is null)
                Prepare(null);
        }

        public void Prepare(List<FilterItemDataContext> parameter)
        {
            // Null and empty input are treated alike. Both build one characteristic item for each
            // entry in parkingLogic.FilterCharacteristics, plus one item for every other
            // ParkingFilter value.
            if (parameter is null || parameter.Count is 0)
            {
                parameter = new List<FilterItemDataContext>();
                parkingLogic.FilterCharacteristics?.ForEach(c => parameter.Add(new FilterItemDataContext { Characteristic = c }));

                foreach (ParkingFilter filter in Enum.GetValues(typeof(ParkingFilter)))
                {
                    // Characteristic filters come from the logic layer's characteristic list
                    // above, so the enum value itself gets no item.
                    if (filter is ParkingFilter.Characteristic)
                        continue;

                    parameter.Add(filter.ToFilterItemDataContext());
                }
            }

            // Copies are edited, so closing without validating leaves the caller's filters as they were.
            Filters = parameter.Select(f => f.Copy()).ToList();
        }

        /// <summary>
        /// Slider edits stay in TimeSlider and HeightSlider until this point and are written into
        /// the copied items only now, just before the list is returned to the caller.
        /// </summary>
        private Task ValidateCommandExecute()
        {
            BusyFilter.SliderValue = TimeSlider;
            MaxHeightFilter.SliderValue = HeightSlider;

            return NavigationService.Close(this, Filters);
        }

        private Task ResetCommandExecute()
        {
            // Rebuilds the default filters and returns them at once, so a reset also closes the
            // modal.
            Prepare(null);
            return NavigationService.Close(this, Filters);
        }

        protected override Task CloseViewModelCommandExecute()
        {
            // Null tells the caller nothing was chosen, as distinct from the list returned by
            // validate or reset.
            return NavigationService.Close(this, null as List<FilterItemDataContext>);
        }

        /// <summary>
        /// Each command sets exactly one flag and clears the other two, so only one page is visible
        /// at a time.
        /// </summary>
        private void UpdatePageCommandExecute(bool toType = false, bool toDetail = false, bool toAvail = false)
        {
            IsTypePageDisplayed = toType;
            IsDetailPageDisplayed = toDetail;
            IsAvailabilityPageDisplayed = toAvail;
        }

        private void ItemClickCommandExecute(FilterItemDataContext dataContext)
        {
            dataContext.IsActivated = !dataContext.IsActivated;
        }

        /// <summary>
        /// Toggles whether the slider filter is applied; its value is still set only on validate.
        /// </summary>
        private void UpdateFilter(FilterItemDataContext filterItemDataContext)
        {
            filterItemDataContext.IsActivated = !filterItemDataContext.IsActivated;
        }
    }
}
