/*
 * Picks one of two resource ids from a bool. One converter class serves four value-converter
 * names, each registered with its own true/false pair of drawable or colour ids. Convert returns
 * the chosen id unresolved, so the binding that receives it must load the resource, as
 * ResTextColorBinding does for an int colour id.
 */
using MvvmCross.Converters;
using System;
using System.Globalization;
using MvvmCross.Base;

namespace IxveVik.Droid.Converters
{
    public class BoolToResourceInt : MvxValueConverter<bool, int>
    {
        public const string Name = "BoolToResourceInt";

        public static void RegisterBoolToFavoriteImageConverter(IMvxValueConverterRegistry registry)
        {
            // True shows the full heart icon and false shows the empty one.
            registry.AddOrOverwrite("BoolToFavoriteImage", new BoolToResourceInt(
                Resource.Drawable.ic_heart_full_icon,
                Resource.Drawable.ic_heart_empty_icon));
        }

        public static void RegisterBoolToBlackGreyConverter(IMvxValueConverterRegistry registry)
        {
            registry.AddOrOverwrite("BoolToBlackGrey", new BoolToResourceInt(
                Resource.Color.blackTwo,
                2131034156));
        }

        public static void RegisterBoolToWhiteBlackConverter(IMvxValueConverterRegistry registry)
        {
            registry.AddOrOverwrite("BoolToWhiteBlack", new BoolToResourceInt(
                Android.Resource.Color.White,
                Resource.Color.blackTwo));
        }

        public static void RegisterBoolToBlueWhiteConverter(IMvxValueConverterRegistry registry)
        {
            registry.AddOrOverwrite("BoolToBlueWhite", new BoolToResourceInt(
                Resource.Color.brightTurquoise,
                Android.Resource.Color.White));
        }

        private readonly int trueResource;
        private readonly int falseResource;

        /// <summary>
        /// The two ids are fixed per instance. For example, the BoolToBlueWhite instance returns
        /// the brightTurquoise id for true and the framework white id for false.
        /// </summary>
        public BoolToResourceInt(int trueResource, int falseResource)
        {
            this.trueResource = trueResource;
            this.falseResource = falseResource;
        }

        protected override int Convert(bool value, Type targetType, object parameter, CultureInfo culture)
            => value
                ? trueResource
                : falseResource;
    }
}
