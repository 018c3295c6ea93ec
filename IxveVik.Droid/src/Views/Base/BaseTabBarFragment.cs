/*
 * Tab fragment base that loads its view model only the first time the tab is shown: when
 * UserVisibleHint turns true on a visible fragment, FragmentAppeared calls Load once, if the view
 * model implements IManualLoadingViewModel.
 */
using TALNENOR.ViewModels.ViewModels.Common;
using MvvmCross.ViewModels;

namespace IxveVik.Droid.Views.Base
{
	public abstract class BaseTabBarFragment<T> : BaseFragment<T> where T : MvxViewModel
	{
		private bool hasLoadedOnce;

		public override bool UserVisibleHint {
			get {
				return base.UserVisibleHint;
			}
			set {
				base.UserVisibleHint = value;
				if (IsVisible && value)
				{
					FragmentAppeared();
				}
			}
		}

		public virtual void FragmentAppeared()
		{
			if (!hasLoadedOnce)
			{
				hasLoadedOnce = true;

				(ViewModel as IManualLoadingViewModel)?.Load();
			}
		}
	}
}
