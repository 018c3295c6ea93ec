/*
 * Fragment for a single onboarding page: it inflates view_onboarding_item bound to the
 * OnboardingItemViewModel the pager gives it, and OnCreateView simply defers to the base.
 */
using Android.OS;
using Android.Views;
using TALNENOR.ViewModels.ViewModels.Onboarding;
using IxveVik.Droid.Views.Base;

namespace IxveVik.Droid.Views.Onboarding
{
	public class OnboardingFragment : BaseFragment<OnboardingItemViewModel>
	{
		protected override int LayoutId => Resource.Layout.view_onboarding_item;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return base.OnCreateView(inflater, container, savedInstanceState);
		}
	}
}
