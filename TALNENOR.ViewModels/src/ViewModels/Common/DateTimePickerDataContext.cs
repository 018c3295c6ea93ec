/*
 * Holds a start and end date-time for a picker view and exposes them as hour, date and duration
 * labels that refresh whenever either date is set. Two async commands do something only in edit
 * mode. Each opens a date picker screen through the navigation service and applies the chosen date
 * when its local date string differs from the old one. It then keeps the end at least a configured
 * number of minutes after the start. Both constructors funnel into Init, which falls back to
 * default dates and to the IoC-resolved navigation service. Listeners learn of user edits through
 * a DateChanged property notification rather than a changing value.
 */
namespace TALNENOR.ViewModels.ViewModels.Common
{
    using System;
    using System.Linq.Expressions;
    using System.Threading.Tasks;
    using TALNENOR.Content.Translations;
    using TALNENOR.Models.Entities.Common;
    using TALNENOR.ViewModels.Helpers;
    using TALNENOR.ViewModels.ViewModels.Common.Modal;
    using MvvmCross;
    using MvvmCross.Commands;
    using MvvmCross.Navigation;
    using MvvmCross.ViewModels;

    public class DateTimePickerDataContext : MvxNotifyPropertyChanged
    {
        private bool isStartDateInEdition;

        private bool isEndDateInEdition;

        private string previousStartDate;

        private string previousEndDate;

        private MvxAsyncCommand startDatePickerCommand;

        private MvxAsyncCommand endDatePickerCommand;

        private IMvxNavigationService navigationService;

        /// <summary>
        /// Created on first read and stored in the field, so later reads return the same command
        /// instance.
        /// </summary>
        public MvxAsyncCommand EndDatePickerCommand =>
            this.endDatePickerCommand = this.endDatePickerCommand ?? new MvxAsyncCommand(this.EndDatePickerCommandExecute);

        public MvxAsyncCommand StartDatePickerCommand =>
            this.startDatePickerCommand = this.startDatePickerCommand ?? new MvxAsyncCommand(this.StartDatePickerCommandExecute);

        public bool EditMode { get; set; }

        public DateTime DateFilterStart
        {
            get
            {
                return this.dateFilterStart;
            }

            set
            {
                // The hour label, date label and duration text all derive from the start, so each
                // gets its own change notification after the value is stored.
                this.SetProperty(ref this.dateFilterStart, value);
                this.RaisePropertyChanged(() => this.StartHoursLabel);
                this.RaisePropertyChanged(() => this.StartDateLabel);
                this.RaisePropertyChanged(() => this.CalculedPriceLabel);
            }
        }

        public DateTime DateFilterEnd
        {
            get
            {
                return this.dateFilterEnd;
            }

            set
            {
                // Mirrors the start setter for the end-side labels and the shared duration text.
                this.SetProperty(ref this.dateFilterEnd, value);
                this.RaisePropertyChanged(() => this.EndHoursLabel);
                this.RaisePropertyChanged(() => this.EndDateLabel);
                this.RaisePropertyChanged(() => this.CalculedPriceLabel);
            }
        }

        public string StartHoursLabel
        {
            get
            {
                // Uses a 24-hour clock, so a quarter past two in the afternoon shows as 14:15.
                return this.DateFilterStart.ToString("HH:mm");
            }
        }

        public string EndHoursLabel
        {
            get
            {
                return this.DateFilterEnd.ToString("HH:mm");
            }
        }

        public string StartDateLabel
        {
            get
            {
                // In .NET custom formats the '/' is replaced by the current culture's date
                // separator, so the output may not contain a slash.
                return this.DateFilterStart.ToString("dd/MM");
            }
        }

        public string EndDateLabel
        {
            get
            {
                return this.DateFilterEnd.ToString("dd/MM");
            }
        }

        public bool IsStartDateInEdition
        {
            get
            {
                return this.isStartDateInEdition;
            }

            set
            {
                this.SetProperty(ref this.isStartDateInEdition, value);
            }
        }

        public bool IsEndDateInEdition
        {
            get
            {
                return this.isEndDateInEdition;
            }

            set
            {
                this.SetProperty(ref this.isEndDateInEdition, value);
            }
        }

        /// <summary>
        /// Never assigned in this class; only its property-changed notification is raised, to
        /// signal that a date was edited.
        /// </summary>
        public bool DateChanged { get; set; }

        public string CalculedPriceLabel
        {
            get
            {
                // Reads the backing fields directly. For 10:00 to 11:30 the total is 90 minutes,
                // leaving 30 minutes over and 1 whole hour.
                var diff = this.dateFilterEnd.Subtract(this.dateFilterStart);
                var durationText = string.Empty;
                var _min = diff.TotalMinutes % 60;
                var _hours = (diff.TotalMinutes - _min) / 60;

                // When the minutes component is zero, as for an exact 2-hour span, the minutes
                // wording is cut from the resource text and an empty string fills that slot.
                if (diff.Minutes > 0)
                {
                    durationText = string.Format(
                        Resources.CalculedPriceLabel,
                        _hours, _min);
                }
                else
                {
                    durationText = string.Format(
                    Resources.CalculedPriceLabel.Replace(Resources.Minutes, string.Empty),
                    _hours, string.Empty);
                }

                return durationText;
            }
        }

        /// <summary>
        /// Field initializers run before any constructor body, so Init can fall back to these
        /// defaults when no date is given.
        /// </summary>
        private DateTime dateFilterStart = DateHelper.GetDefaultStartDateTime();

        private DateTime dateFilterEnd = DateHelper.GetDefaultEndDateTime();

        public DateTimePickerDataContext(DateTime? startDate = null, DateTime? endDate = null, IMvxNavigationService navigationService = null, bool editMode = false)
        {
            this.Init(startDate, endDate, navigationService, editMode);
        }

        /// <summary>
        /// The chained constructor already runs Init with defaults; this body runs it again with
        /// the parsed values, and an empty or unparseable string leaves that side at its default.
        /// </summary>
        public DateTimePickerDataContext(string startDate, string endDate, IMvxNavigationService navigationService = null, bool editMode = false)
                                    : this((DateTime?)null, null, null, false)
        {
            DateTime? _startDate = null;
            DateTime? _endDate = null;

            // DateTime.TryParse uses the current culture, so which string layouts are accepted
            // depends on the device settings.
            if (!string.IsNullOrEmpty(startDate) && DateTime.TryParse(startDate, out var _dtStart))
            {
                _startDate = _dtStart;
            }

            if (!string.IsNullOrEmpty(endDate) && DateTime.TryParse(endDate, out var _dtEnd))
            {
                _endDate = _dtEnd;
            }

            this.Init(_startDate, _endDate, navigationService, editMode);
        }

        private void Init(DateTime? startDate = null, DateTime? endDate = null, IMvxNavigationService navigationServiceParam = null, bool editMode = false)
        {
            // A null argument is replaced by the navigation service registered in the MvvmCross
            // IoC container.
            this.navigationService = navigationServiceParam ?? Mvx.IoCProvider.Resolve<IMvxNavigationService>();

            // Fields are assigned directly rather than through the setters, so no change
            // notifications are raised while constructing.
            this.dateFilterStart = startDate ?? this.dateFilterStart;
            this.dateFilterEnd = endDate ?? this.dateFilterEnd;

            this.EditMode = editMode;
        }

        private async Task StartDatePickerCommandExecute()
        {
            // Outside edit mode the command returns without doing anything.
            if (this.EditMode)
            {
                // The pick only counts as a change when its local date string differs from this
                // one.
                this.previousStartDate = DateHelper.ToLocalDateString(this.dateFilterStart);

                // Flipped here and flipped back at the end, so the flag is set while the picker
                // screen is open.
                this.IsStartDateInEdition = !this.IsStartDateInEdition;

                // The tuple's false marks this as the start date for the picker screen.
                var result = await this.navigationService?.Navigate<(DateTime dateParam, bool isEndDate), DateTimeParam>(
                    typeof(DatePickerViewModel), (this.DateFilterStart, false));

                if (result != null &&
                    DateHelper.ToLocalDateString(result.Value) != this.previousStartDate)
                {
                    this.DateFilterStart = result.Value;
                    // The default add=true keeps the new start and pushes the end forward if the
                    // gap became too small.
                    this.CheckMinimumDiff();

                    await this.RaisePropertyChanged(nameof(this.DateChanged));
                }

                this.IsStartDateInEdition = !this.IsStartDateInEdition;
            }
        }

        private async Task EndDatePickerCommandExecute()
        {
            if (this.EditMode)
            {
                this.previousEndDate = DateHelper.ToLocalDateString(this.dateFilterEnd);

                this.IsEndDateInEdition = !this.IsEndDateInEdition;

                var result = await this.navigationService?.Navigate<(DateTime dateParam, bool isEndDate), DateTimeParam>(
                    typeof(DatePickerViewModel), (this.DateFilterEnd, true));

                if (result != null &&
                    DateHelper.ToLocalDateString(result.Value) != this.previousEndDate)
                {
                    this.DateFilterEnd = result.Value;
                    // Passing false keeps the newly chosen end and pulls the start back instead.
                    this.CheckMinimumDiff(false);

                    await this.RaisePropertyChanged(nameof(this.DateChanged));
                }

                this.IsEndDateInEdition = !this.IsEndDateInEdition;
            }
        }

        /// <summary>
        /// The minimum gap comes from configuration, in minutes. With a 60-minute minimum, start
        /// 10:00 and end 10:30 give 30 minutes, so end becomes 11:00 when add is true, or start
        /// becomes 9:30 when false. Both changes go through the setters, so the labels refresh.
        /// </summary>
        public void CheckMinimumDiff(bool add = true)
        {
            var diff = this.DateFilterEnd - this.DateFilterStart;
            long minimumDiff = ConfigurationProvider.MapPickerEndTimeOffsetFromStartTime;

            if (diff.TotalMinutes < minimumDiff)
            {
                if (add)
                {
                    this.DateFilterEnd = this.DateFilterStart.AddMinutes(minimumDiff);
                }
                else
                {
                    this.DateFilterStart = this.DateFilterEnd.AddMinutes(-minimumDiff);
                }
            }
        }

        /// <summary>
        /// Raises the DateChanged notification without altering either date.
        /// </summary>
        public void NotifyHourModification()
        {
            this.RaisePropertyChanged("DateChanged");
        }
    }
}
