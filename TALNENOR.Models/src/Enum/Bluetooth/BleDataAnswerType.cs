namespace TALNENOR.Models.Enum.Bluetooth
{
    /// <summary>
    /// Answer a station screen waits for.
    /// </summary>
    public enum BleDataAnswerType
    {
        Version,
        Config
    }
}
