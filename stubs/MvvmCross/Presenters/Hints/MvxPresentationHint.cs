// Stand-in for MvvmCross: presentation hints passed to IMvxNavigationService.ChangePresentation.
using System;
using MvvmCross.ViewModels;

namespace MvvmCross.Presenters.Hints
{
    /// <summary>
    /// Unlike the MvvmCross class, this stub has no Body bundle and no constructors that take one.
    /// </summary>
    public abstract class MvxPresentationHint
    {
    }

    public class MvxClosePresentationHint : MvxPresentationHint
    {
        public MvxClosePresentationHint(IMvxViewModel viewModelToClose)
        {
            ViewModelToClose = viewModelToClose ?? throw new ArgumentNullException(nameof(viewModelToClose));
        }

        public IMvxViewModel ViewModelToClose { get; }
    }
}
