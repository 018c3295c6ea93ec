using MvvmCross.Plugin.Messenger;

namespace TALNENOR.Models.Messages
{
    /// <summary>
    /// Asks the view to close the booking bottom sheet.
    /// </summary>
    public class CloseBottomSheetMessage : MvxMessage
    {
        public CloseBottomSheetMessage(object sender) : base(sender)
        {
        }
    }
}
