/*
 * Account tab fragment: it shows AccountViewModel in the fragment_account layout and adds no
 * behaviour beyond the shared tab base.
 */
using TALNENOR.ViewModels.ViewModels.Home;
using IxveVik.Droid.Views.Base;

namespace IxveVik.Droid.Views.Home
{
    public class AccountFragment : BaseTabBarFragment<AccountViewModel>
    {
        protected override int LayoutId => Resource.Layout.fragment_account;
    }
}
