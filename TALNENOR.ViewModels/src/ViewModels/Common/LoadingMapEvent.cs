/*
 * MvvmCross messenger message that carries nothing beyond its sender.
 */
namespace TALNENOR.ViewModels.ViewModels.Common
{
    using MvvmCross.Plugin.Messenger;

    public class LoadingMapEvent : MvxMessage
    {
        public LoadingMapEvent(object sender) : base(sender)
        {
        }
    }
}
