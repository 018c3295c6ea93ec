/*
 * Turns the reservations read in a synchronisation result into the bodies used for checkout. Each
 * reservation gives one CheckoutBody. Along the way its packed power text becomes two numbers, six
 * "ddMMyyHHmm" date strings become round-trip "o" strings, and its energy text is passed through
 * ToDeFormattedEnergy. Parse failures are written to the console and never stop the conversion, so
 * a body is built from default values instead.
 */
using TALNENOR.Models.Bluetooth;
using TALNENOR.Models.Entities.Parkings;
using System;
using System.Collections.Generic;

namespace TALNENOR.ViewModels.Extensions
{
    public static class SynchroResultsExtension
    {
        /// <summary>
        /// Two digits each for day, month, year, hour and minute, so a valid date string is exactly
        /// ten digits.
        /// </summary>
        private const string DateFormatConst = "ddMMyyHHmm";

        public static List<CheckoutBody> ToCheckoutBodies(this SynchroResults synchroResults)
        {
            List<CheckoutBody> checkoutBodies = null;

            // The method returns null, not an empty list, both for null input and for a result
            // with no reservations.
            if (synchroResults != null)
            {
                if (synchroResults.Resas?.Count > 0)
                {
                    checkoutBodies = new List<CheckoutBody>();

                    // The bodies follow the order of Resas, one per item.
                    foreach (SynchroResult item in synchroResults.Resas)
                    {
                        //Fix min/max power

                        string minPower = item.MinMaxPower.Substring(0, 4).Replace("_", "");
                        // MinMaxPower must hold at least eight characters, or Substring throws.
                        // Characters 0 to 3 are the minimum and characters 4 to 7 are the maximum,
                        // each with its underscore padding removed.
                        string maxPower = item.MinMaxPower.Substring(4, 4).Replace("_", "");

                        // The last digit becomes the decimal part, so "_110" gives "110" and then
                        // "11.0". The dot is then read by double.TryParse under the invariant
                        // culture; a power of padding only gives "." and fails to parse.
                        minPower = minPower.Insert(Math.Max(minPower.Length - 1, 0), ".");
                        maxPower = maxPower.Insert(Math.Max(maxPower.Length - 1, 0), ".");

                        //Parse dates

                        if (!DateTime.TryParseExact(item.StartBookingDate, DateFormatConst, null, System.Globalization.DateTimeStyles.None, out DateTime bookingAt))
                        {
                            // The provider is null, so the current culture is used. On failure
                            // bookingAt keeps DateTime.MinValue and is still sent. The other five
                            // dates behave the same way.
                            Console.WriteLine("Erreur lors de l'authentification Parsing Booking Start Date KO");
                        }
                        if (!DateTime.TryParseExact(item.EndBookingDate, DateFormatConst, null, System.Globalization.DateTimeStyles.None, out DateTime bookingDeparture))
                        {
                            Console.WriteLine("Erreur lors de l'authentification Parsing Booking End Date KO");
                        }
                        if (!DateTime.TryParseExact(item.StartEffectivChargeDate, DateFormatConst, null, System.Globalization.DateTimeStyles.None, out DateTime startChargeAt))
                        {
                            Console.WriteLine("Erreur lors de l'authentification Parsing Effective Start Date KO");
                        }
                        if (!DateTime.TryParseExact(item.EndEffectivChargeDate, DateFormatConst, null, System.Globalization.DateTimeStyles.None, out DateTime endChargeAt))
                        {
                            Console.WriteLine("Erreur lors de l'authentification Parsing Effective End Date KO");
                        }
                        if (!DateTime.TryParseExact(item.StartUnplugDate, DateFormatConst, null, System.Globalization.DateTimeStyles.None, out DateTime startUnplugAt))
                        {
                            Console.WriteLine("Erreur lors de l'authentification Parsing Unplug Start Date KO");
                        }
                        if (!DateTime.TryParseExact(item.EndUnplugDate, DateFormatConst, null, System.Globalization.DateTimeStyles.None, out DateTime endUnplugAt))
                        {
                            Console.WriteLine("Erreur lors de l'authentification Parsing Unplug End Date KO");
                        }
                        if (!double.TryParse(minPower, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double minPowerParsed))
                        {
                            // A failed parse leaves 0 in the body.
                            Console.WriteLine("Erreur lors de l'authentification Parsing minPower KO");
                        }
                        if (!double.TryParse(maxPower, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double maxPowerParsed))
                        {
                            Console.WriteLine("Erreur lors de l'authentification Parsing maxPower KO");
                        }

                        // The null is replaced on the caller's SynchroResult itself, not on a
                        // copy, before ToDeFormattedEnergy reads it.
                        if (item.CharginPower == null)
                            item.CharginPower = "0";

                        // The dates are parsed with DateTimeStyles.None, so their kind is
                        // Unspecified and the "o" strings carry no time-zone offset.
                        checkoutBodies.Add(new CheckoutBody
                        {
                            WalletIp = item.WalletIp,
                            BookingId = item.BookingId.ToDeFormattedBid(),
                            StartDate = bookingAt.ToString("o"),
                            EndDate = bookingDeparture.ToString("o"),
                            RechargeStartDate = startChargeAt.ToString("o"),
                            RechargeEndDate = endChargeAt.ToString("o"),
                            ConnectionDate = startUnplugAt.ToString("o"),
                            DisconnectionDate = endUnplugAt.ToString("o"),
                            MinPower = minPowerParsed,
                            MaxPower = maxPowerParsed,
                            CalendarPower = item.PowerCalendarHours,
                            Energy = item.CharginPower.ToDeFormattedEnergy()
                        });
                    }
                }
            }

            return checkoutBodies;
        }
    }
}
