namespace TALNENOR.Models.Enum.Bluetooth
{
    /// <summary>
    /// Result code of a station answer, the three digits after the instruction code.
    /// </summary>
    public enum BleResponse
    {
        Ok = 0,
        BadToken = 1,
        // Data "000P" when plugged, "000U" when unplugged.
        PlugStatus = 2
    }
}
