using System;
using TALNENOR.ViewModels.Helpers;
using TALNENOR.ViewModels.ViewModels.Common.Modal;

namespace TALNENOR.ConsoleHost
{
    /// <summary>
    /// What the Android DateTimePickerFragment does to the chosen time: its wheels offer only the
    /// minutes of the MapPickerMinutesGapBetweenTwoDates grid (a typed time moves on to the next
    /// one) and nothing before the default start, or end.
    /// </summary>
    public static class DatePicker
    {
        public static void Join(DatePickerViewModel picker) => picker.PropertyChanged += (s, e) =>
        {
            if (e.PropertyName != nameof(DatePickerViewModel.ChoosenTime))
                return;
            var time = picker.ChoosenTime;
            var gap = ConfigurationProvider.MapPickerMinutesGapBetweenTwoDates;
            time = new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, 0, time.Kind);
            if (gap > 0 && time.Minute % gap != 0)
                time = time.AddMinutes(gap - time.Minute % gap);
            var earliest = picker.IsEndDate ? DateHelper.GetDefaultEndDateTime() : DateHelper.GetDefaultStartDateTime();
            picker.ChoosenTime = time < earliest ? earliest : time;
        };
    }
}
