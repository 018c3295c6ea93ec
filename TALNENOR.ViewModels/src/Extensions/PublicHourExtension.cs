/*
 * Turns a parking's public opening hours into display rows, each with a left label and right price
 * text. Each slot's start and end times pass through ToHourLabel. That method shortens clock
 * strings to forms like "08h30" or "14h", or to the midnight text for the day's bounds.
 */
using System;
using System.Collections.Generic;
using TALNENOR.Content.Translations;
using TALNENOR.Models.Entities.Parkings;
using TALNENOR.Models.Prices;

namespace TALNENOR.ViewModels.Extensions
{
    public static class PublicHourExtension
    {
        const string HourLetter = "h";
        const string DayStart = "0000";
        const string DayEnd = "2359";
        const string MinutesToHide = "00";

        public static List<PublicHourItem> ToItems(this PublicHour publicHour)
        {
            var priceItems = new List<PublicHourItem>();

            // A null or empty slot list yields a single closed row.
            if (publicHour.Slots?.Count > 0)
            {
                foreach (Slot slot in publicHour.Slots)
                {
                    var start = slot.StartDate.ToHourLabel();
                    var end = slot.EndDate.ToHourLabel();

                    // Equal labels give a row without a time range. A slot from "00:00" to "23:59"
                    // lands here because both ends map to the midnight text, and so does a slot
                    // where both labels are null.
                    if (string.Equals(start, end))
                    {
                        priceItems.Add(new PublicHourItem
                        {
                            LeftLabel = publicHour.Label,
                            RightLabel = $"{slot.Price}{slot.Currency} {Resources.Parking_Prices_ByHour}"
                        });
                    }
                    else
                    {
                        priceItems.Add(new PublicHourItem
                        {
                            LeftLabel = $"{publicHour.Label} {Resources.Parking_Prices_FirstSeparator} {start} {Resources.Parking_Prices_SecondSeparator} {end}",
                            RightLabel = $"{slot.Price}{slot.Currency} {Resources.Parking_Prices_ByHour}"
                        });
                    }
                }
            }
            else
            {
                priceItems.Add(new PublicHourItem
                {
                    LeftLabel = publicHour.Label,
                    RightLabel = Resources.Parking_Prices_Closed
                });
            }

            return priceItems;
        }


        public static string ToHourLabel(this string hour)
        {
            string text = null;

            if (hour.Contains(":"))
            {
                hour = hour.Replace(":", string.Empty);
            }

            // Keeps only HHmm: "08:30:00" becomes "083000" after the colons are removed, then
            // "0830".
            if (hour.Length > 4)
            {
                hour = hour.Remove(4, hour.Length - 4);   // We don't care about the seconds...
            }

            if (string.Equals(hour, DayStart) || string.Equals(hour, DayEnd))
            {
                text = Resources.Parking_Prices_Midnight;
            }
            else if (hour.Length == 4)
            {
                // Only four-character strings are formatted. Anything shorter, such as "930",
                // leaves text null.
                text = hour?.Insert(2, HourLetter);

                // Remove the minutes if this are "00"
                if (text.EndsWith(MinutesToHide, StringComparison.InvariantCulture))
                {
                    // Drops trailing "00" minutes: "1400" becomes "14h00" and then "14h".
                    text = text.Remove(3, 2);
                }
            }

            return text;
        }
    }
}
