namespace TALNENOR.Models.Enum
{
    /// <summary>
    /// Status of a booking, read from JSON in camelCase ("toComeUp", "inProgress", "terminated").
    /// An unknown value reads as the first member.
    /// </summary>
    public enum BookingStatus
    {
        ToComeUp,
        InProgress,
        Terminated,
        // The two statuses below are only drawn by the Android views.
        Active,
        Booked
    }
}
