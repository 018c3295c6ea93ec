/*
 * Maps a BLE animation state to a resolved Android colour, reading each colour resource through
 * the application context on every call. StopAnimation and any state not listed get
 * brightTurquoise. The looking-for-parking, charging, network, finish-booking and booking-off
 * animations get appTintColor, and the two parking-error animations get pinkish_red.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;
using AndroidColor = Android.Graphics.Color;
using AndroidApp = Android.App.Application;
using AndroidResource = Android.Resource.Color;
using TALNENOR.Models.Enum;

namespace IxveVik.Droid.Converters
{
    public class BleAnimStateToColor : MvxValueConverter<BleAnimationState>
    {
        /// <summary>
        /// The result is boxed as object: a Color built from the int that ContextCompat.GetColor
        /// returns. The binding target therefore receives a Color rather than a resource id.
        /// </summary>
        protected override object Convert(BleAnimationState value, Type targetType, object parameter, CultureInfo culture)
            => value switch
                {
                    BleAnimationState.StopAnimation => new AndroidColor(AndroidX.Core.Content.ContextCompat.GetColor(
                        AndroidApp.Context,
                        Resource.Color.brightTurquoise)),
                    BleAnimationState.LookingForParking or
                    BleAnimationState.ChargingProgressAnimation or
                    BleAnimationState.BleToNetworkAnimation or
                    BleAnimationState.FinishBookingAnimation or
                    BleAnimationState.FinishBookingSecondAnimation or
                    BleAnimationState.BookingOffAnimation => new AndroidColor(AndroidX.Core.Content.ContextCompat.GetColor(
                        AndroidApp.Context,
                        Resource.Color.appTintColor)),
                    BleAnimationState.ParkingErrorAnimation or
                    BleAnimationState.ParkingErrorSecondAnimation => 
                        new AndroidColor(AndroidX.Core.Content.ContextCompat.GetColor(AndroidApp.Context,
                            Resource.Color.pinkish_red)),
                    _ => new AndroidColor(AndroidX.Core.Content.ContextCompat.GetColor(
                        AndroidApp.Context,
                        Resource.Color.brightTurquoise))
                };
    }
}
