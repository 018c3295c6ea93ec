// Stand-in for MvvmCross: value converters and the named registry that a host fills.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace MvvmCross.Converters
{
    public interface IMvxValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class MvxValueConverter<TFrom, TTo> : IMvxValueConverter
    {
        object IMvxValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            Convert(value == null ? default : (TFrom)value, targetType, parameter, culture);

        protected abstract TTo Convert(TFrom value, Type targetType, object parameter, CultureInfo culture);
    }

    public interface IMvxValueConverterRegistry
    {
        // Replaces any converter already registered under the name.
        void AddOrOverwrite(string name, IMvxValueConverter converter);

        // The converter registered under the name, or null.
        IMvxValueConverter Find(string name);
    }

    public class MvxValueConverterRegistry : IMvxValueConverterRegistry
    {
        private readonly Dictionary<string, IMvxValueConverter> converters = new Dictionary<string, IMvxValueConverter>();

        public void AddOrOverwrite(string name, IMvxValueConverter converter)
        {
            lock (converters) converters[name] = converter;
        }

        public IMvxValueConverter Find(string name)
        {
            lock (converters) return converters.TryGetValue(name, out var converter) ? converter : null;
        }
    }
}
