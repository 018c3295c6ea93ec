/*
 * Colours a parking button from its status. Statuses that IsBookable accepts keep the colour
 * ParkingStatusToColor gives them, and all others get veryLightPink.
 */
using System;
using System.Globalization;
using Android.Graphics;
using TALNENOR.ViewModels.Extensions;
using IxveVik.Droid.Extensions;
using MvvmCross.Converters;
using MvvmCross.Base;
using TALNENOR.Models.Enum;
using AndroidColor = Android.Graphics.Color;
using AndroidApp = Android.App.Application;
using AndroidResource = Android.Resource.Color;

namespace IxveVik.Droid.Converters
{
    public class ParkingStatusToButtonColor : ParkingStatusToColor
    {
        /// <summary>
        /// Resolved once, when the class is first used, and shared by every instance instead of
        /// being read from resources on each conversion.
        /// </summary>
        private static AndroidColor VeryLightPink = new AndroidColor(AndroidX.Core.Content.ContextCompat.GetColor(
            AndroidApp.Context,
            Resource.Color.veryLightPink));

        public static void RegisterParkingStatusToButtonColor(IMvxValueConverterRegistry registry)
            => registry.AddOrOverwrite(nameof(ParkingStatusToButtonColor), new ParkingStatusToButtonColor());

        protected override object Convert(ParkingStatus value, Type targetType, object parameter, CultureInfo culture)
            => value.IsBookable()
                ? base.Convert(value, targetType, parameter, culture)
                : VeryLightPink;
    }
}
