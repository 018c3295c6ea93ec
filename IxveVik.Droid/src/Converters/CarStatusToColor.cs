/*
 * Maps a bool car status to a Color. True resolves brightTurquoise and false resolves blackTwo,
 * each read through the application context on every conversion.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;
using AndroidColor = Android.Graphics.Color;

namespace IxveVik.Droid.Converters
{
    public class CarStatusToColor : MvxValueConverter<bool>
    {
        protected override object Convert(bool value, Type targetType, object parameter, CultureInfo culture)
            => value
            ? new AndroidColor(AndroidX.Core.Content.ContextCompat.GetColor(
                    Android.App.Application.Context,
                    Resource.Color.brightTurquoise))
            : new AndroidColor(AndroidX.Core.Content.ContextCompat.GetColor(
                    Android.App.Application.Context,
                    Resource.Color.blackTwo));
    }
}
