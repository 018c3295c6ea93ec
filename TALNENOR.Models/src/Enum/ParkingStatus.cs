namespace TALNENOR.Models.Enum
{
    /// <summary>
    /// Status of a car park for the chosen period, read from JSON in camelCase ("available",
    /// "availableSoon", "enRetard"); an unknown value reads as Unknown, whose pin is not drawn.
    /// </summary>
    public enum ParkingStatus
    {
        Unknown,
        // Available and Low can be booked.
        Available,
        Low,
        AvailableSoon,
        ComingSoon,
        Open,
        Soon,
        Busy,
        Warning,
        Closed,
        // Late: the booking start is moved by the wait time.
        EnRetard,
        Full,
        Anytime,
        NonBookable,
        OutOfService,
        OffLine,
        InUse
    }
}
