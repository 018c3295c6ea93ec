/*
 * Colours a label from a booking status. Active resolves appTintColor and every other status
 * resolves wintergreen, both as Color values read through the application context.
 */
using System;
using System.Globalization;
using Android.Graphics.Drawables;
using AndroidX.Core.Content;
using IxveVik.Droid.Extensions;
using MvvmCross.Converters;
using MvvmCross.Base;
using TALNENOR.Models.Enum;
using AndroidColor = Android.Graphics.Color;

namespace IxveVik.Droid.Converters
{
    public class BookingStatusBornelabelToColor : MvxValueConverter<BookingStatus>
    {

        public const string Name = "BookingStatusBornelabelToColor";

        /// <summary>
        /// AddOrOverwrite replaces any converter already registered under the same name, so calling
        /// Register twice leaves a single instance.
        /// </summary>
        public static void Register(IMvxValueConverterRegistry registry)
            => registry.AddOrOverwrite(Name, new BookingStatusBornelabelToColor());

        protected override object Convert(BookingStatus value, Type targetType, object parameter, CultureInfo culture)
        => value == BookingStatus.Active
            ? new AndroidColor(ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.appTintColor))
            : new AndroidColor(ContextCompat.GetColor(
                Android.App.Application.Context, Resource.Color.wintergreen));

    }
}
