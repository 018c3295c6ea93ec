/*
 * Converts a filter item into a drawable resource id by delegating to
 * FilterItemDataContextExtension.ToImage. A filter type that the extension does not map yields 0,
 * which is not a valid resource id.
 */
using System;
using System.Globalization;
using TALNENOR.ViewModels.ViewModels.Parkings.Filters;
using IxveVik.Droid.Extensions;
using MvvmCross.Base;
using MvvmCross.Converters;

namespace IxveVik.Droid.Converters
{
    public class FilterItemDataContextToImageConverter : MvxValueConverter<FilterItemDataContext, int>
    {
        public const string Name = "FilterItemDataContextToImage";

        public static void Register(IMvxValueConverterRegistry registry)
            => registry.AddOrOverwrite(Name, new FilterItemDataContextToImageConverter());

        protected override int Convert(FilterItemDataContext value, Type targetType, object parameter, CultureInfo culture)
            => value.ToImage();
    }
}
