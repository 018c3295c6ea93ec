namespace TALNENOR.Models.Enum.Bluetooth
{
    /// <summary>
    /// Instructions sent to the charging station; the value is the NXXX code of the instruction
    /// (see BluetoothConstants). N000 stands for no instruction: a station event, which names the
    /// instruction it reports in its own code.
    /// </summary>
    public enum BleInstruction
    {
        N000 = 0,
        Ping = 2,
        GetConfig = 3,
        Auth = 4,
        Checkin = 5,
        GetVersion = 6,
        SetAnimation = 7,
        // Plug choice: T for Type 2, E for Type E, N for none.
        Config = 8,
        SynchroOut = 9,
        CheckOut = 10,
        GetPlugStatus = 11,
        // Never sent; its answers are ignored.
        Authentification = 12
    }
}
