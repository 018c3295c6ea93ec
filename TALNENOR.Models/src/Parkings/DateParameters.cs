namespace TALNENOR.Models.Entities.Parkings
{
    /// <summary>
    /// Period of a request, sent as the StartDate and EndDate query values (ISO 8601 text).
    /// </summary>
    public class DateParameters
    {
        public string StartDate { get; set; }

        public string EndDate { get; set; }
    }
}
