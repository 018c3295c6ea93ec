/*
 * Converts parameter text to and from fixed-width fields padded with '_'. The widths are calendar
 * 24, bid 10, wip 15, charging power 6 and min/max power 4. Every ToValidLength method goes
 * through one formatter that left-pads or truncates to its width. ToDeFormattedBid and
 * ToDeFormattedWip strip the leading padding again, and ToDeFormattedEnergy removes every '_'
 * before parsing a number.
 */
using System;
namespace TALNENOR.ViewModels.Extensions
{
    public static class BluetoothParametersExtension
    {
        const int CalendarSize = 24;
        const int BidSize = 10;
        const int WipSize = 15;
        const int CharginPowerSize = 6;
        const int MinMaxPowerSize = 4;

        const char FillChar = '_';
        const char BidFillChar = FillChar;
        const char WipFillChar = FillChar;

        public static string ToValidLengthCalendarHours(this string calendarHours)
        {
            return FormatBluetoothParameter(calendarHours, CalendarSize, FillChar);
        }

        public static string ToValidLengthBid(this string bid)
        {
            return FormatBluetoothParameter(bid, BidSize, FillChar);
        }

        public static string ToValidLengthWip(this string wip)
        {
            return FormatBluetoothParameter(wip, WipSize, FillChar);
        }

        public static string ToValidLengthCharginPower(this string charginPower)
        {
            return FormatBluetoothParameter(charginPower, CharginPowerSize, FillChar);
        }

        public static string ToValidLengthMinMaxPower(this string minMaxPower)
        {
            return FormatBluetoothParameter(minMaxPower, MinMaxPowerSize, FillChar);
        }

        public static string ToDeFormattedBid(this string bid)
        {
            return DeFormatBluetoothParameter(bid, BidFillChar);
        }

        public static string ToDeFormattedWip(this string wip)
        {
            return DeFormatBluetoothParameter(wip, WipFillChar);
        }

        public static double ToDeFormattedEnergy(this string energy)
        {
            return DeFormatBluetoothParameterDouble(energy);
        }

        /// <summary>
        /// Null or whitespace gives a field made only of fill characters. A value at or over the
        /// width keeps only its first valueMaxLength characters. A shorter value is left-padded:
        /// bid "123" with width 10 gets offset 7 and becomes "_______123".
        /// </summary>
        static string FormatBluetoothParameter(string value, uint valueMaxLength, char valueFill)
        {
            if (string.IsNullOrEmpty(value) || string.IsNullOrWhiteSpace(value))
            {
                return new string(valueFill, (int)valueMaxLength);
            }

            if (value.Length >= valueMaxLength)
            {
                return value.Substring(0, (int)valueMaxLength);
            }

            var offset = valueMaxLength - value.Length;

            return new string(valueFill, (int)offset) + value;
        }

        /// <summary>
        /// Removes underscores anywhere in the text, not only leading ones, then parses with the
        /// current culture. When parsing fails, TryParse leaves result at 0, so "__abc" returns 0.
        /// </summary>
        static double DeFormatBluetoothParameterDouble(string value)
        {
            value = value.Replace("_", "");
            double.TryParse(value, out double result);

            return result;
        }

        static string DeFormatBluetoothParameter(string value, char valueFill)
        {
            if (string.IsNullOrEmpty(value) || string.IsNullOrWhiteSpace(value))
            {
                return string.Empty;
            }

            if (value[0] != valueFill)
            {
                return value;
            }

            // Counts the leading fill characters. An all-fill value such as "__________" reaches
            // offset 10 and yields an empty string. Leading '_' characters that belonged to the
            // value itself are stripped along with the padding.
            int offset = 0;

            for (; offset < value.Length && value[offset] == valueFill; )
            {
                ++offset;
            }

            return value.Substring(offset, value.Length - offset);
        }
    }
}
