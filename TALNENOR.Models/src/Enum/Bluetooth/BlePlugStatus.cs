namespace TALNENOR.Models.Enum.Bluetooth
{
    /// <summary>
    /// Plug state last reported by the station; Unknow until a first report.
    /// </summary>
    public enum BlePlugStatus
    {
        Unknow,
        Plugged,
        Unplugged
    }
}
