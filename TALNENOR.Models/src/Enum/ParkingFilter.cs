namespace TALNENOR.Models.Enum
{
    /// <summary>
    /// Kind of a map filter row. Characteristic must stay the default value: a row holding a car
    /// park characteristic is told from the others by it.
    /// </summary>
    public enum ParkingFilter
    {
        Characteristic,
        // The two slider filters: height in centimetres, wait in minutes.
        MaxHeight,
        Availability,
        // Only drawn by the Android views.
        ChargingStationType,
        AvailableParkings
    }
}
