using MvvmCross.Plugin.Messenger;
using TALNENOR.Models.Bluetooth;
using TALNENOR.Models.Enum.Bluetooth;

namespace TALNENOR.Models.Messages
{
    /// <summary>
    /// Bluetooth news for the station screens: a link change, or a station answer (type Response).
    /// </summary>
    public class BleReceivedMessage : MvxMessage
    {
        public BleReceivedMessage(object sender, BleMessageType type) : base(sender)
        {
            Type = type;
        }

        public BleReceivedMessage(object sender, BleInstructionWithResponse response) : base(sender)
        {
            Type = BleMessageType.Response;
            Response = response;
        }

        public BleMessageType Type { get; }

        public BleInstructionWithResponse Response { get; }
    }
}
