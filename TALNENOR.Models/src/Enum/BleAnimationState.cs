namespace TALNENOR.Models.Enum
{
    /// <summary>
    /// Stage of the charging-station animation; the view model and the Android views name their
    /// stages differently.
    /// </summary>
    public enum BleAnimationState
    {
        Loading,
        Initializing,
        PlugSelection,
        Plugged,
        Charging,
        Unplugged,
        CheckoutDone,
        Error,
        // Stages named by the Android views.
        StopAnimation,
        LookingForParking,
        ChargingProgressAnimation,
        BleToNetworkAnimation,
        FinishBookingAnimation,
        FinishBookingSecondAnimation,
        BookingOffAnimation,
        ParkingErrorAnimation,
        ParkingErrorSecondAnimation
    }
}
