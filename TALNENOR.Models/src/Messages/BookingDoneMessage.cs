using MvvmCross.Plugin.Messenger;

namespace TALNENOR.Models.Messages
{
    /// <summary>
    /// Sent when a booking was made, changed or ended, so booking lists reload.
    /// </summary>
    public class BookingDoneMessage : MvxMessage
    {
        public BookingDoneMessage(object sender) : base(sender)
        {
        }
    }
}
