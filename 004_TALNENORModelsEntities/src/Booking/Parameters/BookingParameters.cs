namespace TALNENOR.Models.Entities.Booking.Parameters
{
    /// <summary>
    /// Query of the bookings list, sent under the property names: the order status and the page,
    /// from StartIndex (included) to EndIndex (excluded). A new instance is on the first page.
    /// </summary>
    public class BookingParameters
    {
        private readonly int pageSize;

        public BookingParameters(int pageSize)
        {
            this.pageSize = pageSize;
            EndIndex = pageSize;
        }

        /// <summary>
        /// "pending", "to come up" or "finished".
        /// </summary>
        public string OrderStatus { get; set; }

        public int StartIndex { get; set; }

        public int EndIndex { get; set; }

        /// <summary>
        /// Goes back before the first page, so the next GoToNextIndexes reads the first page.
        /// </summary>
        public void ResetIndexes()
        {
            StartIndex = -pageSize;
            EndIndex = 0;
        }

        public void GoToNextIndexes()
        {
            StartIndex += pageSize;
            EndIndex += pageSize;
        }
    }
}
