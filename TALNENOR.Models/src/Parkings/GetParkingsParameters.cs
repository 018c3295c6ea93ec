namespace TALNENOR.Models.Entities.Parkings
{
    /// <summary>
    /// Query of the car park search, sent under the property names; null values are left out.
    /// </summary>
    public class GetParkingsParameters
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public string StartDate { get; set; }

        public string EndDate { get; set; }

        /// <summary>
        /// Search radius in kilometres.
        /// </summary>
        public double Radius { get; set; }

        /// <summary>
        /// Ids of the characteristics asked for, written "[3,7]".
        /// </summary>
        public string Filters { get; set; }

        /// <summary>
        /// Height of the car in metres.
        /// </summary>
        public double? MaxHeight { get; set; }

        /// <summary>
        /// Longest accepted wait in minutes.
        /// </summary>
        public int? TimeToWait { get; set; }
    }
}
