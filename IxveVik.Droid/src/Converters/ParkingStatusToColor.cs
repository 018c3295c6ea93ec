/*
 * Converts a parking status to a Color by calling ParkingStatusExtension.ToColor.
 * ParkingStatusToButtonColor uses this as its base class for bookable statuses.
 */
using System;
using System.Globalization;
using Android.Graphics;
using Android.Views;
using TALNENOR.ViewModels.Extensions;
using IxveVik.Droid.Extensions;
using MvvmCross.Converters;
using TALNENOR.Models.Enum;
using AndroidColor = Android.Graphics.Color;
using AndroidApp = Android.App.Application;
using AndroidResource = Android.Resource.Color;

namespace IxveVik.Droid.Converters
{
    public class ParkingStatusToColor : MvxValueConverter<ParkingStatus>
    {
        protected override object Convert(ParkingStatus value, Type targetType, object parameter, CultureInfo culture)
            => value.ToColor();
    }
}
