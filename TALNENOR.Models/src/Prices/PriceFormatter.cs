using System.Globalization;

namespace TALNENOR.Models.Prices
{
    /// <summary>
    /// Writes prices for display.
    /// </summary>
    public static class PriceFormatter
    {
        /// <summary>
        /// Two decimals with a comma, then the currency: 4.5 and "€" give "4,50€". A null currency
        /// leaves the number alone.
        /// </summary>
        public static string FormatPrice(double price, string currency)
        {
            return price.ToString("0.00", CultureInfo.GetCultureInfo("fr-FR")) + currency;
        }
    }
}
