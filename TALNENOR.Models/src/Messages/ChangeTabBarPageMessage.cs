using MvvmCross.Plugin.Messenger;
using TALNENOR.Models.Enum;

namespace TALNENOR.Models.Messages
{
    /// <summary>
    /// Asks the main screen to show another tab.
    /// </summary>
    public class ChangeTabBarPageMessage : MvxMessage
    {
        public ChangeTabBarPageMessage(object sender, TabPage destinationPage) : base(sender)
        {
            DestinationPage = destinationPage;
        }

        public TabPage DestinationPage { get; }
    }
}
