/*
 * Models a parking read from JSON and derives display values from it: wait-time visibility and
 * label, a formatted price, a split price for pins, an energy range label, an opening month label
 * and address parts. These derived properties are JsonIgnore and recomputed on every read, so they
 * follow changes to CalculedPrice, Status, WaitTime, EnergyRange, OpeningDate or Address. The
 * status and thumbnail pass through the custom converters: an unreadable status becomes the zero
 * ParkingStatus, and a "{size}" thumbnail URL is resolved to the screen density.
 */
using System;
using System.Linq;
using TALNENOR.Content.Translations;
using TALNENOR.Models.Common;
using TALNENOR.Models.Entities.Common;
using TALNENOR.Models.Entities.Converter;
using TALNENOR.Models.Enum;
using TALNENOR.Models.Prices;
using Newtonsoft.Json;

namespace TALNENOR.Models.Entities.Parkings
{
    public class ParkingPreview
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("user_id")]
        public string UserId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("picture")]
        public string Picture { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("address")]
        public Address Address { get; set; }

        [JsonProperty("status")]
        [JsonConverter(typeof(CustomStringEnumConverter), true)]
        public ParkingStatus Status { get; set; }

        [JsonProperty("calculedPrice")]
        public double CalculedPrice { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }

        [JsonProperty("waitTime")]
        public long? WaitTime { get; set; }

        [JsonProperty("creationDate ")]
        public string CreationDate { get; set; }

        [JsonProperty("maxHeight ")]
        public string MaxHeight { get; set; }

        [JsonProperty("isFavorite")]
        public bool IsFavorite { get; set; }

        [JsonProperty("isPrivilege")]
        public bool IsPrivilege { get; set; }

        [JsonProperty("energyRange")]
        public EnergyRange EnergyRange { get; set; }

        [JsonProperty("thumbnail")]
        [JsonConverter(typeof(ImageUrlConverter))]
        public string Thumbnail { get; set; }

        [JsonProperty("ratingsAverage")]
        public long? RatingsAverage { get; set; }

        [JsonProperty("ratingsNumber")]
        public long? RatingsNumber { get; set; }

        [JsonProperty("openingDate")]
        public string OpeningDate { get; set; }

        [JsonIgnore]
        public bool IsWaitTimeVisible {
            get {
                // Shown only for an AvailableSoon parking with a positive wait; a null or zero
                // WaitTime hides it.
                return WaitTime != null && WaitTime > 0 && Status == ParkingStatus.AvailableSoon;
            }
        }

        [JsonIgnore]
        public string LabelWaitTime {
            get {
                // A null WaitTime formats as empty text, leaving only the space and the unit.
                return String.Format("{0} {1}", WaitTime, Resources.MapCard_Label_WaitTimeUnit);
            }
        }

        [JsonIgnore]
        public string LabelPrice {
            get {
                // Formatting of the amount and currency is left to PriceFormatter.
                return PriceFormatter.FormatPrice(CalculedPrice, Currency);
            }
        }

        [JsonIgnore]
        public PriceCalculed PriceCalculed
        {
            get
            {
                // Built anew by GetPinPrice from CalculedPrice on every read.
                return GetPinPrice(CalculedPrice);
            }
        }

        [JsonIgnore]
        public string EnergyDetailLabel
        {
            get
            {
                // EnergyRange is read without a null check, so the parking must carry one. Equal
                // bounds give a single value, such as the label followed by "22 kW". Different
                // bounds give the variable label with "3 à 22 kW".
                if (EnergyRange.Min == EnergyRange.Max)
                {
                    return Resources.DetailParking_Energy_Label + " " + EnergyRange.Min + " kW";
                }
                return Resources.DetailParking_Energy_Variable_Label + " " + EnergyRange.Min + " à " + EnergyRange.Max + " kW";
            }
        }

        [JsonIgnore]
        public bool IsEnergyVisible
        {
            get
            {
                // Reads EnergyDetailLabel, so it carries the same EnergyRange requirement.
                return !String.IsNullOrEmpty(this.EnergyDetailLabel);
            }
        }

        [JsonIgnore]
        public string OpeningDateLabel
        {
            get
            {
                string label = null; 
                // OpeningDate holds Unix seconds as text. A null or non-numeric value leaves the
                // label null.
                if (long.TryParse(OpeningDate, out long openingDate))
                {
                    DateTimeOffset openingDatetime = DateTimeOffset.FromUnixTimeSeconds(openingDate);
                    // The month and year are taken at UTC offset zero, since that is what
                    // FromUnixTimeSeconds returns. The abbreviation comes from the fr-FR culture
                    // whatever the device culture is.
                    string openingDateMonth = System.Globalization.CultureInfo.GetCultureInfo("fr-FR").DateTimeFormat.GetAbbreviatedMonthName(openingDatetime.Month);
                    // Only the first letter is upper-cased, e.g. "janv." becomes "Janv.", and the
                    // label is then that month, a space and the year.
                    openingDateMonth = openingDateMonth.First().ToString().ToUpper() + openingDateMonth.Substring(1);
                    label = string.Format("{0} {1}", openingDateMonth, openingDatetime.Year);
                }

                return label;
            }
        }

        [JsonIgnore]
        public string AddressStreet
        {
            get
            {
                // An absent address or street gives an empty string.
                return Address?.Street ?? "";
            }
        }

        [JsonIgnore]
        public string AddressCity
        {
            get
            {
                // Null parts concatenate as empty, so a missing address gives a single space.
                return Address?.ZipCode + " " + Address?.City;
            }
        }

        #region Methods 
        /// <summary>
        /// True only when the address exists and both latitude and longitude are present.
        /// </summary>
        public bool HasCoordinates()
        {
            return Address?.Latitude != null && Address.Longitude != null;
        }

        /// <summary>
        /// Null when the address has no coordinates.
        /// </summary>
        public Coordinates ToCoordinates()
        {
            // The .Value reads rely on HasCoordinates having checked both coordinates first.
            return HasCoordinates() ? new Coordinates { Latitude = Address.Latitude.Value, Longitude = Address.Longitude.Value } : null;
        }

        /// <summary>
        /// Builds the pin price in one of two shapes. Whole amounts go in Price1 with Currency1;
        /// amounts below 10 are split into number, decimal part and currency across the Price2
        /// fields.
        /// </summary>
        private PriceCalculed GetPinPrice(double calculedPrice)
        {
            PriceCalculed priceCalc = new PriceCalculed
            {
                Price1 = "",
                Currency1 = "€",
                Price2Currency = "",
                Price2Decimal = "",
                Price2Number = ""
            };

            // A ComingSoon parking shows no price: every field stays empty except Currency1, which
            // is still "€".
            if (Status == ParkingStatus.ComingSoon)
            {
                return priceCalc;
            }
            if (calculedPrice == 0)
            {
                // Zero shows as "0€".
                priceCalc.Price1 = calculedPrice.ToString("0") + priceCalc.Currency1;
            }
            else if (calculedPrice >= 0 && calculedPrice < 10)
            {
                string calculPriceRound = Math.Round(CalculedPrice, 2).ToString("0.00");   // 4.40
                // The last three characters are the separator and two decimals, e.g. "4.40" gives
                // ".40". The separator follows the current culture.
                priceCalc.Price2Decimal = calculPriceRound.Substring(calculPriceRound.Length - 3);
                priceCalc.Price2Number = Math.Floor(CalculedPrice).ToString("0"); // 4
                priceCalc.Price2Currency = "€";
                // Currency1 is cleared so that only the split form carries a currency sign.
                priceCalc.Currency1 = "";
            }
            else if (calculedPrice >= 10 && calculedPrice < 1000)
            {
                // Rounded up to a whole euro, e.g. 12.10 shows as "13€".
                priceCalc.Price1 = Math.Ceiling(calculedPrice).ToString("0") + priceCalc.Currency1;
            }
            else if (calculedPrice >= 1000)
            {
                // Any price of 1000 or more is capped as "+999€". A negative price matches no
                // branch and leaves Price1 empty.
                priceCalc.Price1 = "+999€";
            }
            return priceCalc;
        }
        #endregion Methods 
    }

    /// <summary>
    /// Holds the two pin-price shapes that GetPinPrice fills: Price1 with Currency1 for whole
    /// amounts, or the three Price2 fields for amounts under 10.
    /// </summary>
    public class PriceCalculed
    {
        public string Price1 { get; set; }

        public string Currency1 { get; set; }

        public string Price2Number { get; set; }

        public string Price2Decimal { get; set; }

        public string Price2Currency { get; set; }
    }
}
