/*
 * An MvvmCross value converter that turns a ParkingStatus into a localized opening-state label.
 * Register adds one instance to the converter registry under the class name.
 */
using TALNENOR.Models.Enum;
using TALNENOR.Content.Translations;
using MvvmCross.Converters;
using System;
using System.Globalization;

namespace TALNENOR.ViewModels.Converters
{
    public class ParkingStatusToOpeningStateLabel : MvxValueConverter<ParkingStatus, string>
    {
        #region Constant Fields

        /// <summary>
        /// Bindings look the converter up by this key.
        /// </summary>
        public const string ConverterName = nameof(ParkingStatusToOpeningStateLabel);

        #endregion

        #region Class Methods

        public static void Register(IMvxValueConverterRegistry registry)
        {
            // AddOrOverwrite means a second Register call replaces the earlier instance instead of
            // failing.
            registry.AddOrOverwrite(ConverterName, new ParkingStatusToOpeningStateLabel());
        }

        #endregion

        #region Instance Methods

        /// <summary>
        /// Five statuses share three labels. Open gives the open label. Soon and Warning give the
        /// soon label. Busy, Closed and any other value give the busy label.
        /// </summary>
        protected override string Convert(ParkingStatus value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case ParkingStatus.Open:
                    return Resources.MapCard_Label_OpeningStateOpen;
                case ParkingStatus.Soon:
                    return Resources.MapCard_Label_OpeningStateSoon;
                case ParkingStatus.Busy:
                    return Resources.MapCard_Label_OpeningStateBusy;
                case ParkingStatus.Warning:
                    return Resources.MapCard_Label_OpeningStateSoon;
                case ParkingStatus.Closed:
                    return Resources.MapCard_Label_OpeningStateBusy;
                default:
                    return Resources.MapCard_Label_OpeningStateBusy;
            }
        }

        #endregion
    }
}
