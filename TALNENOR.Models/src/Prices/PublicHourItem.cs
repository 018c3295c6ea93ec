namespace TALNENOR.Models.Prices
{
    /// <summary>
    /// One line of the price list: the period on the left, the price on the right.
    /// </summary>
    public class PublicHourItem
    {
        public string LeftLabel { get; set; }

        public string RightLabel { get; set; }
    }
}
