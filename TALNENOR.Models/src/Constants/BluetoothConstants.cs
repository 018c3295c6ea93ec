using System.Collections.Generic;
using TALNENOR.Models.Enum.Bluetooth;

namespace TALNENOR.Models.Constants
{
    /// <summary>
    /// Text frames of the station protocol (ASCII, one frame ends with "\r"):
    /// app to station "&lt;N" code(3) token(4) [length(4 digits) data] "\r";
    /// station answer "&lt;v" code(3) result(3) "=" data "\r", possibly cut into several notifications;
    /// station event "N001" followed by an answer frame, in one notification, for an instruction the
    /// app did not send (plug status, checkout).
    /// </summary>
    public static class BluetoothConstants
    {
        /// <summary>
        /// Frame template of each instruction: "Token" is replaced by the session token, "{0}" by
        /// the data length and "{1}" by the data.
        /// </summary>
        public static Dictionary<BleInstruction, string> InstructionMessageDictionnary { get; } = new Dictionary<BleInstruction, string>
        {
            { BleInstruction.Ping, "<N002Token\r" },
            { BleInstruction.GetConfig, "<N003Token\r" },
            { BleInstruction.Auth, "<N004Token{0}{1}\r" },
            { BleInstruction.Checkin, "<N005Token\r" },
            { BleInstruction.GetVersion, "<N006Token\r" },
            { BleInstruction.SetAnimation, "<N007Token{0}{1}\r" },
            { BleInstruction.Config, "<N008Token{0}{1}\r" },
            { BleInstruction.SynchroOut, "<N009Token{0}{1}\r" },
            { BleInstruction.CheckOut, "<N010Token\r" },
            { BleInstruction.GetPlugStatus, "<N011Token\r" }
        };
    }
}
