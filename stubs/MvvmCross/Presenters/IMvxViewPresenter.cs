// Stand-in for MvvmCross: what a host implements (and registers in IoC) to show and remove view models.
using MvvmCross.ViewModels;

namespace MvvmCross.Presenters
{
    public interface IMvxViewPresenter
    {
        // Called after Initialize, before ViewAppearing.
        void Show(IMvxViewModel viewModel);

        // Called before ViewDisappearing.
        void Close(IMvxViewModel viewModel);
    }
}
