/*
 * Colours a title label from a booking status. Active resolves appTintColor and every other status
 * resolves blackTwo, returned as a Color built through the application context.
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
    public class BookingStatusTitlelabelToColor : MvxValueConverter<BookingStatus>
    {

        public const string Name = "BookingStatusTitlelabelToColor";

        /// <summary>
        /// Registered under the Name constant with AddOrOverwrite, so this instance replaces any
        /// converter that held the name before.
        /// </summary>
        public static void Register(IMvxValueConverterRegistry registry)
            => registry.AddOrOverwrite(Name, new BookingStatusTitlelabelToColor());

        protected override object Convert(BookingStatus value, Type targetType, object parameter, CultureInfo culture)
        => value == BookingStatus.Active
            ? new AndroidColor(ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.appTintColor))
            : new AndroidColor(ContextCompat.GetColor(
                Android.App.Application.Context, Resource.Color.blackTwo));

    }
}
