/*
 * Shows a modal date and time picker over the main view and writes the chosen moment back to its
 * view model. InitDateTimePicker loads the date, hour, minute and, for 12-hour cultures, AM/PM
 * pickers from ChoosenTime, optionally rounding minutes up to a configured step. OnCreateView then
 * fixes the earliest and latest allowed moments and hooks the change handlers. Every change from
 * any picker funnels into CheckMinDate, which rebuilds a DateTime from the pickers and pushes them
 * back to minDate when the selection falls below it. Validate sends the rebuilt value to the view
 * model, and Reset reloads the pickers from ChoosenTime.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using CheeseBind;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using TALNENOR.Content.Translations;
using TALNENOR.ViewModels.Helpers;
using TALNENOR.ViewModels.ViewModels.Common.Modal;
using Google.Android.Material.BottomSheet;
using AndroidX.Core.Content;
using Android.Net;
using Android.Widget;
using System.Linq;
using Android.Views;
using Android.Views.InputMethods;
using IxveVik.Droid.Views.Base;
using Java.Util;
using System.Globalization;
using TALNENOR.ViewModels.ViewModels.Home;
using Calendar = Java.Util.Calendar;

namespace IxveVik.Droid.Views.Modals
{
	[MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.Popup, Resource.Animation.abc_popup_enter, Resource.Animation.abc_popup_exit)] 
	public class DateTimePickerFragment : BaseOverlayFragment<DatePickerViewModel>, IModalFragment, Android.Widget.DatePicker.IOnDateChangedListener
	{
		/// <summary>
		/// Earliest allowed moment, taken from DateHelper's default start or end time depending on
		/// IsEndDate; CheckMinDate compares the picker values against it.
		/// </summary>
		DateTime minDate;
		DateTime maxDate;
		protected override int LayoutId => Resource.Layout.fragment_date_picker;
		#region UI Elements

		[BindView(Resource.Id.hourPicker)]
		private NumberPicker hourPicker;

		[BindView(Resource.Id.minutesPicker)]
		private NumberPicker minutesPicker;

		[BindView(Resource.Id.datePicker)]
		private DatePicker datePicker;

		[BindView(Resource.Id.amPmPicker)]
		private NumberPicker amPmPicker;

		[BindView(Resource.Id.resetButton)]
		private Button resetButton;

		[BindView(Resource.Id.validateButton)]
		private Button validateButton;

		#endregion

		#region Member variables

		/// <summary>
		/// Set from the current culture's short time pattern and shared by the init, snap and
		/// extract methods. It decides whether the AM/PM picker is used and which parse pattern
		/// ExtractPickersValue applies.
		/// </summary>
		bool isAMPMCulture;
		/// <summary>
		/// One two-digit label per minute step; whenever a step is configured, the minute picker's
		/// value is an index into this list, not a minute count.
		/// </summary>
		private List<string> minutesDisplayValues;
		/// <summary>
		/// The step minutes in ascending order plus a final 60, which GetClosestStep can return to
		/// mean the next full hour; with a step of 15 this is 0, 15, 30, 45, 60.
		/// </summary>
		private List<long> minutesValues;

		#endregion

		public override void OnStop()
		{
			#region Tools

			// Hides the soft keyboard for each picker's window before stopping, since the pickers
			// can hold a text field with keyboard focus.
			var inputMethodManager = (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);
			inputMethodManager.HideSoftInputFromWindow(hourPicker.WindowToken, HideSoftInputFlags.NotAlways);
			inputMethodManager.HideSoftInputFromWindow(datePicker.WindowToken, HideSoftInputFlags.NotAlways);
			inputMethodManager.HideSoftInputFromWindow(amPmPicker.WindowToken, HideSoftInputFlags.NotAlways);
			inputMethodManager.HideSoftInputFromWindow(minutesPicker.WindowToken, HideSoftInputFlags.NotAlways);
			#endregion

			base.OnStop();
		}

		public override void OnDestroy()
		{
			#region UI Elements

			if(validateButton != null)
			{
				validateButton.Click -= ValidateButtonClick;
			}

			if (resetButton != null)
			{
				resetButton.Click -= ResetButtonClick;
			}

			if(hourPicker != null)
			{
				hourPicker.ValueChanged -= DatePickerMinutesChanged;
			}
			
			if(minutesPicker != null)
			{
				minutesPicker.ValueChanged -= DatePickerMinutesChanged;
			}

			if(amPmPicker != null)
			{
				amPmPicker.ValueChanged -= DatePickerMinutesChanged;
			}
			

			#endregion

			base.OnDestroy();
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var result = base.OnCreateView(inflater, container, savedInstanceState);
			InitDateTimePicker();

			validateButton.Click += ValidateButtonClick;
			resetButton.Click += ResetButtonClick;
			minDate = ViewModel.IsEndDate ? DateHelper.GetDefaultEndDateTime() : DateHelper.GetDefaultStartDateTime();

			// A positive MapPickerUpperLimit is a number of days after minDate, and zero or below
			// falls back to two years; a limit of 30 puts maxDate 30 days after minDate at the
			// same time of day.
			var maxLimit = ConfigurationProvider.MapPickerUpperLimit;
			if (maxLimit > 0)
				maxDate = minDate.AddDays(maxLimit);
			else
                maxDate = minDate.AddYears(2);

			// DatePicker.MaxDate expects milliseconds since the Unix epoch, hence the subtraction
			// from DateTime.UnixEpoch.
			datePicker.MaxDate = (long)(maxDate - DateTime.UnixEpoch).TotalMilliseconds;

			hourPicker.ValueChanged += DatePickerMinutesChanged;
			minutesPicker.ValueChanged += DatePickerMinutesChanged;
			amPmPicker.ValueChanged += DatePickerMinutesChanged;
			return result;
		}

		/// <summary>
		/// Called by the date picker because InitDateTimePicker registers this fragment as its
		/// listener, so a day change goes through the same minimum check as the time pickers.
		/// </summary>
		public void OnDateChanged(DatePicker view, int year, int monthOfYear, int dayOfMonth)
		{
			DatePickerMinutesChanged(this,null);
		}

		private void DatePickerMinutesChanged(object sender, EventArgs e)
        {
			CheckMinDate();
		}

		/// <summary>
		/// A failed parse yields default(DateTime), which is below any minDate, so it also resets
		/// the pickers to minDate.
		/// </summary>
		private void CheckMinDate()
        {
			var currentPickerValue = ExtractPickersValue();
			if (currentPickerValue.Ticks < minDate.Ticks)
			{
				AffectDatetimeToPickers(minDate);
			}
		}
		

        #region Member methods

        void ValidateButtonClick(object sender, System.EventArgs e)
		{

			var result = ExtractPickersValue();
			Console.WriteLine(result);
			// Only a successfully parsed value reaches the view model; if the pickers cannot be
			// parsed, tapping Validate does nothing.
			if (result != default(DateTime))
			{
				ViewModel.ChoosenTime = result;
				ViewModel.ValidateCommand.Execute();
			}
		}

		/// <summary>
		/// The date is formatted with the invariant culture as MM/dd/yyyy and the minutes are read
		/// from the displayed strings, or from the picker value when there is no minute step and so
		/// no displayed strings, so the parse pattern must match that exact layout, e.g.
		/// "03/07/2025 9:30 PM" or "03/07/2025 21:30".
		/// </summary>
		DateTime ExtractPickersValue()
		{
			var datePart = "";

			if (isAMPMCulture)
			{
				// The 12-hour pattern uses h, which accepts one or two digits, so the hour is not
				// padded. The AM/PM label is read from the displayed values by index. With hour 9,
				// minute label 30 and PM, the string parses to 21:30.
				datePart = $"{datePicker.DateTime.ToString("d", CultureInfo.InvariantCulture)} {hourPicker.Value}:{minutesPicker.GetDisplayedValues()?[minutesPicker.Value] ?? minutesPicker.Value.ToString("00")}";
				datePart += " " + amPmPicker.GetDisplayedValues()?[amPmPicker.Value];
				return DateTime.TryParseExact(datePart, "MM/dd/yyyy h:mm tt", CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime date) ? date : default(DateTime);
			}

			// HH needs two digits, so the hour is padded; for example, 7 becomes 07.
			datePart = datePicker.DateTime.ToString("d", CultureInfo.InvariantCulture) + " " + hourPicker.Value.ToString("00") + ":" + (minutesPicker.GetDisplayedValues()?[minutesPicker.Value] ?? minutesPicker.Value.ToString("00"));
			return DateTime.TryParseExact(datePart, "MM/dd/yyyy HH:mm", CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime date2) ? date2 : default(DateTime);
		}

		/// <summary>
		/// Only the hour, minute and AM/PM pickers are written. The calendar takes its day from
		/// ChoosenTime and only the hour and minute from dateTime, and the date picker keeps its
		/// current day.
		/// </summary>
		void AffectDatetimeToPickers(DateTime dateTime)
		{
			var cultureInfo = CultureInfo.CurrentCulture;
			Calendar calendar = Calendar.GetInstance(new Locale(cultureInfo.ToString()));
			calendar.Set(CalendarField.Year, ViewModel.ChoosenTime.Year);
			calendar.Set(CalendarField.Month, ViewModel.ChoosenTime.Month - 1);
			calendar.Set(CalendarField.DayOfMonth, ViewModel.ChoosenTime.Day);
			calendar.Set(CalendarField.HourOfDay, dateTime.Hour);
			calendar.Set(CalendarField.Minute, dateTime.Minute);
			// A short time pattern without H, such as h:mm tt, means a 12-hour clock; a pattern
			// such as HH:mm means a 24-hour clock.
			isAMPMCulture = !cultureInfo.DateTimeFormat.ShortTimePattern.Contains('H');
			
			if (isAMPMCulture)
			{
				amPmPicker.Value = dateTime.TimeOfDay.Hours >= 12 ? 1 : 0;
				hourPicker.Value = GetTwelveHourValue(calendar);
			}
			else
			{
				hourPicker.Value = calendar.Get(CalendarField.HourOfDay);
			}

			// With a step, the minute is rounded up to the next step and written as an index into
			// minutesDisplayValues. A result of 60 moves the hour forward and uses the first step,
			// so 10:52 with a step of 15 becomes 11:00.
			if (ConfigurationProvider.MapPickerMinutesGapBetweenTwoDates != 0)
			{
				var minutes = calendar.Get(CalendarField.Minute);
				long gap = GetClosestStep(minutes);
				if (gap == 60)
				{
					calendar.Add(isAMPMCulture ? CalendarField.Hour : CalendarField.HourOfDay, 1);
					hourPicker.Value = isAMPMCulture ? GetTwelveHourValue(calendar) : calendar.Get(CalendarField.HourOfDay);
					gap = minutesValues[0];
				}
				minutesPicker.Value = minutesDisplayValues.IndexOf(gap.ToString("00"));
			}
			else
			{
				// Without a step, the picker range is 0 to 59 and its value is the minute itself.
				minutesPicker.Value = calendar.Get(CalendarField.Minute);
			}
		}
		#endregion

		#region UI events

		private void ResetButtonClick(object sender, EventArgs e)
		{
			InitDateTimePicker();
		}

		private void InitDateTimePicker()
        {
			var cultureInfo = CultureInfo.CurrentCulture;
			Calendar calendar = Calendar.GetInstance(new Locale(cultureInfo.ToString()));

			minutesValues = new List<long>();
			minutesDisplayValues = new List<string>();

			datePicker.Init(ViewModel.ChoosenTime.Year, ViewModel.ChoosenTime.Month - 1, ViewModel.ChoosenTime.Day, this);
			// A fresh Calendar instance holds the current time, so today is the earliest day the
			// date picker offers; only after this is the same instance set to ChoosenTime.
			datePicker.MinDate = calendar.TimeInMillis;
			
			calendar.Set(CalendarField.Year, ViewModel.ChoosenTime.Year);
			calendar.Set(CalendarField.Month, ViewModel.ChoosenTime.Month - 1);
			calendar.Set(CalendarField.DayOfMonth, ViewModel.ChoosenTime.Day);
			calendar.Set(CalendarField.HourOfDay, ViewModel.ChoosenTime.Hour);
			calendar.Set(CalendarField.Minute, ViewModel.ChoosenTime.Minute);
			calendar.Add(CalendarField.Year, 1);
			isAMPMCulture = !cultureInfo.DateTimeFormat.ShortTimePattern.Contains('H');
			
			if (isAMPMCulture)
			{
				amPmPicker.MinValue = 0;
				amPmPicker.MaxValue = 1;
				// Index 0 is AM and 1 is PM, matching the hours >= 12 test used for the value
				// below.
				amPmPicker.SetDisplayedValues(new string[] { "AM", "PM" });
				amPmPicker.Visibility = ViewStates.Visible;
				amPmPicker.Value = ViewModel.ChoosenTime.TimeOfDay.Hours >= 12 ? 1 : 0;

				hourPicker.MinValue = 1;
				hourPicker.MaxValue = 12;
				hourPicker.Value = GetTwelveHourValue(calendar);
			}
			else
			{
				amPmPicker.Visibility = ViewStates.Gone;
				hourPicker.MinValue = 0;
				hourPicker.MaxValue = 23;
				hourPicker.Value = calendar.Get(CalendarField.HourOfDay);
			}

			var stepInMinutes = ConfigurationProvider.MapPickerMinutesGapBetweenTwoDates;
			if (stepInMinutes != 0)
			{
				// Integer division: a step of 15 gives the four labels 00, 15, 30, 45. Then 60 is
				// appended to minutesValues only, so the two lists differ in length by one.
				var numberOfSteps = 60 / stepInMinutes;
				for (int i = 0; i < numberOfSteps; i++)
				{
                    minutesDisplayValues.Add((i * stepInMinutes).ToString("00"));
					minutesValues.Add(i * stepInMinutes);
				}
				minutesValues.Add(60);
				var minutes = calendar.Get(CalendarField.Minute);
				long gap = GetClosestStep(minutes);
				if (gap == 60)
				{
					calendar.Add(isAMPMCulture ? CalendarField.Hour : CalendarField.HourOfDay, 1);
					hourPicker.Value = isAMPMCulture ? GetTwelveHourValue(calendar) : calendar.Get(CalendarField.HourOfDay);
					gap = minutesValues[0];
				}
				minutesPicker.MinValue = 0;
				// MaxValue is set to the label count minus one, so the displayed array covers the
				// whole range when SetDisplayedValues is called.
				minutesPicker.MaxValue = minutesDisplayValues.Count - 1;
				minutesPicker.Value = minutesDisplayValues.IndexOf(gap.ToString("00"));
				minutesPicker.SetDisplayedValues(minutesDisplayValues.ToArray());
			}
			else
			{
				minutesPicker.MinValue = 0;
				minutesPicker.MaxValue = 59;
				minutesPicker.Value = calendar.Get(CalendarField.Minute);
			}
			// Gives the minute picker's inner text field a number-only input type, so typing a
			// minute opens a numeric keyboard.
			for (var i = 0; i < minutesPicker.ChildCount; i++)
			{
				var child = minutesPicker.GetChildAt(i);
				if (child is EditText editText)
				{
					editText.InputType = Android.Text.InputTypes.ClassNumber;
				}
    		}
        }

		#endregion
	
		/// <summary>
		/// Takes the listed value nearest to minutes, keeping the later one on a tie, and moves to
		/// the next value when that one is below minutes. For minutes 0 to 59 the result is
		/// therefore the smallest listed value not below minutes. With a step of 15, 37 gives
		/// closest 30 and then 45, and 52 gives closest 45 and then 60.
		/// </summary>
		private long GetClosestStep(int minutes)
        {
			long gap = minutesValues.Aggregate((x, y) => Math.Abs(x - minutes) < Math.Abs(y - minutes) ? x : y);
            if (gap < minutes)
            {
				if (minutesValues.IndexOf(gap) == minutesValues.Count-1)
                {
					gap = minutesValues[0];
                } else
                {
					gap = minutesValues[minutesValues.IndexOf(gap) + 1];
				}
            }
			return gap;
        }

		/// <summary>
		/// Calendar.Hour runs 0 to 11 and gives 0 for both midnight and noon, which a 1 to 12
		/// picker shows as 12; 13:00 gives 1.
		/// </summary>
		private int GetTwelveHourValue(Calendar calendar)
		{
			var hour = calendar.Get(CalendarField.Hour);
			return hour == 0 ? 12 : hour;
		}
	}
}
