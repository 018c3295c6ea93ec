namespace TALNENOR.Models.Enum
{
    /// <summary>
    /// Names of the values kept in the local cache; each value is stored under one name only.
    /// </summary>
    public enum CacheKeys
    {
        FBId,
        FBAccessToken,
        FBRefreshToken,
        HasSeenOnboarding,
        Last_Used_Car,
        Last_Used_Payment,
        // Bookings in progress and to come, as last loaded.
        UserBookings,
        ComingSoonUserBookings,
        // Public IP of the phone, sent to the station as the wallet IP.
        ConnectionIP,
        // Station checkouts read offline, waiting to be sent.
        PendingCheckoutSynchro,
        LastMapSearchs,
        ColorPresets,
        FavoriteColorPreset
    }
}
