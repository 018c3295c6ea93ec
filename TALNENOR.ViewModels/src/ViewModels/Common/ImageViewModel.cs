/*
 * View model built on the base entity view model with a string type argument; its constructors
 * only forward to the base class.
 */
namespace TALNENOR.ViewModels.ViewModels.Common
{
    using MvvmCross.Navigation;
    using MvvmCross.ViewModels;

    public class ImageViewModel : Base.BaseEntityViewModel<string>
    {
        public ImageViewModel()
        {
        }

        public ImageViewModel(IMvxNavigationService navigationService) : base(navigationService)
        {
        }
    }
}
