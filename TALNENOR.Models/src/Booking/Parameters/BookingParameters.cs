namespace TALNENOR.Models.Entities.Booking.Parameters
{
    /// <summary>
    /// Query of the bookings list, sent under the property names: the order status and the items
    /// from StartIndex (included) to EndIndex (excluded). A new instance is on the first page; each
    /// next page adds to the items asked, from the first one, since the answer replaces the list.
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
            EndIndex = 0;
        }

        public void GoToNextIndexes()
        {
            EndIndex += pageSize;
        }
    }
}
