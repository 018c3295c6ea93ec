/*
 * Favorites tab fragment using the fragment_favorites layout. Each time the tab appears it reloads
 * its view model's content, and it does nothing while no view model is attached.
 */
using TALNENOR.ViewModels.ViewModels.Common;
using TALNENOR.ViewModels.ViewModels.Home;
using IxveVik.Droid.Views.Base;

namespace IxveVik.Droid.Views.Home
{
    public class FavoritesFragment : BaseTabBarFragment<FavoritesViewModel>
    {
        protected override int LayoutId => Resource.Layout.fragment_favorites;

        public override void FragmentAppeared()
        {
            ViewModel?.Load();
        }
    }
}
