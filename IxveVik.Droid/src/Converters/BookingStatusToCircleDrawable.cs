/*
 * Turns a booking status into a ready Drawable. BookingStatusExtension.ToCircleDrawable picks the
 * resource id, and ContextCompat.GetDrawable loads it through the application context, so each
 * conversion requests the drawable again.
 */
using System;
using System.Globalization;
using IxveVik.Droid.Extensions;
using MvvmCross.Converters;
using MvvmCross.Base;
using TALNENOR.Models.Enum;

namespace IxveVik.Droid.Converters
{
    public class BookingStatusToCircleDrawable : MvxValueConverter<BookingStatus, Android.Graphics.Drawables.Drawable>
    {
        public const string Name = "BookingStatusToCircleDrawable";

        public static void Register(IMvxValueConverterRegistry registry)
            => registry.AddOrOverwrite(Name, new BookingStatusToCircleDrawable());

        protected override Android.Graphics.Drawables.Drawable Convert(BookingStatus value, Type targetType, object parameter, CultureInfo culture)
            => AndroidX.Core.Content.ContextCompat.GetDrawable(
                Android.App.Application.Context,
                value.ToCircleDrawable());
    }
}
