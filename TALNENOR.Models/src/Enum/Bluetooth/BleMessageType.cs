namespace TALNENOR.Models.Enum.Bluetooth
{
    /// <summary>
    /// What the Bluetooth handler tells the station screens.
    /// </summary>
    public enum BleMessageType
    {
        // The station link is up and its write characteristic found.
        DeviceReady,
        // The station was found by the scan; its characteristics are being discovered.
        StationFound,
        StationDisconnected,
        // A station answer or event, carried by the message.
        Response,
        StationConnectionErrorReceived
    }
}
