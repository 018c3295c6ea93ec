/*
 * Turns a bool into view visibility. True gives Visible and false gives Invisible, which hides the
 * view but, unlike Gone, keeps its space in the layout.
 */
using System;
using System.Globalization;
using Android.Views;
using MvvmCross.Converters;
using MvvmCross.Base;

namespace IxveVik.Droid.Converters
{
    public class BoolToVisibilityConverter : MvxValueConverter<bool, ViewStates>
    {
        public const string Name = "BoolToVisibility";

        public static void Register(IMvxValueConverterRegistry registry)
            => registry.AddOrOverwrite(Name, new BoolToVisibilityConverter());

        protected override ViewStates Convert(bool value, Type targetType, object parameter, CultureInfo culture)
            => value
                ? ViewStates.Visible
                : ViewStates.Invisible;
    }
}
