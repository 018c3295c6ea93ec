/*
 * Hosts the four-tab home screen: a view pager that cannot be swiped is filled with the map,
 * favorites, reservation and account fragments and linked to a tab layout with a custom view per
 * tab. Once the views are bound in OnCreate, the activity subscribes to the MvvmCross messenger,
 * so other code can switch tabs or reveal the tab bar by publishing messages. It drops those
 * subscriptions in OnDestroy. Back presses go to an open modal fragment's view model before the
 * app is allowed to close.
 */
using Android.App;
using Android.OS;
using Android.Views;
using TALNENOR.ViewModels.ViewModels.Home;
using MvvmCross.ViewModels;
using System.Linq;

using IxveVik.Droid.Views.Base;
using IxveVik.Droid.Views.Modals;
using AndroidX.AppCompat.App;
using Google.Android.Material.Tabs;
using Xamarin.Essentials;
using System;
using System.Collections.Generic;
using MvvmCross;
using MvvmCross.IoC;
using IxveVik.Droid.UserControls;
using AndroidX.Fragment.App;
using TALNENOR.Models.Messages;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Platforms.Android.Views.ViewPager;
using TALNENOR.Models.Enum;
using Android.Content;
using CheeseBind;
using MvvmCross.Platforms.Android.Views.Fragments;
using TALNENOR.ViewModels.ViewModels.Base;
using TALNENOR.ViewModels.ViewModels.Common;
using TALNENOR.ViewModels.ViewModels.Common.Modal;

namespace IxveVik.Droid.Views.Home
{
    [Activity(Label = "MainActivity")]
    public class MainActivity : BaseActivity<MainViewModel>
    {
        [BindView(Resource.Id.tabs)]
        TabLayout tabs;
        [BindView(Resource.Id.view_pager)]
        NonSwipeableViewPager viewPager;
        /// <summary>
        /// Messenger subscriptions stay active only while their token is referenced, so both tokens
        /// are kept in fields for the life of the activity.
        /// </summary>
        MvxSubscriptionToken pageChangeMessageSubscriptionToken;
        MvxSubscriptionToken loadedToken;

        protected override int LayoutId => Resource.Layout.tabbar;
        #region System methods

        /// <summary>
        /// Looks for the first fragment marked IModalFragment. If it is an MvxFragment whose view
        /// model derives from BaseViewModel, that view model's close command runs and the activity
        /// stays open. A loading view model instead swallows the press, so nothing closes. In every
        /// other case, including no modal at all, FinishAffinity closes this activity together with
        /// the activities below it that share its affinity.
        /// </summary>
        public override void OnBackRequested()
        {
            var modalFragment = SupportFragmentManager.Fragments?
                .FirstOrDefault(f => f is IModalFragment);

            if (modalFragment is MvxFragment mvxModalFragment &&
                            mvxModalFragment.ViewModel is BaseViewModel baseViewModel)
            {
                if (!(baseViewModel is LoadingViewModel))
                {
                    baseViewModel.CloseViewModelCommand?.Execute();
                    return;
                }
            }
            else
            {
                FinishAffinity();
            }
        }
            
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Fills the BindView fields; InitTabLayout reads tabs and viewPager, so it must come
            // after this call.
            InjectCheese();

            InitTabLayout();

            IMvxMessenger messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            pageChangeMessageSubscriptionToken = messenger.Subscribe<ChangeTabBarPageMessage>(ChangeTabBarPageMessageReceived);
            loadedToken = messenger.Subscribe<LoadingMapEvent>(ShowTabBar);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            IMvxMessenger messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            messenger.Unsubscribe<BookingDoneMessage>(loadedToken);
            // Disposing a token ends its messenger subscription, so no handler runs against this
            // activity afterwards.
            loadedToken?.Dispose();
            loadedToken = null;
            pageChangeMessageSubscriptionToken?.Dispose();
            pageChangeMessageSubscriptionToken = null;
        }

        #endregion

        #region Member methods

        private void InitTabLayout()
        {
            // With four pages, a limit of 4 keeps every tab's fragment alive while another tab is
            // shown, instead of rebuilding it.
            viewPager.OffscreenPageLimit = 4;
            viewPager.Adapter = new MvxCachingFragmentStatePagerAdapter(this,
                SupportFragmentManager,
                new List<MvxViewPagerFragmentInfo>
                {
                    new MvxViewPagerFragmentInfo($"{TabPage.Map}", $"{TabPage.Map}", typeof(MapFragment),
                        new MvxViewModelRequest<TALNENOR.ViewModels.ViewModels.Home.MapViewModel>()),

                    new MvxViewPagerFragmentInfo($"{TabPage.Favorites}", $"{TabPage.Favorites}", typeof(FavoritesFragment),
                        new MvxViewModelRequest<TALNENOR.ViewModels.ViewModels.Home.FavoritesViewModel>()),

                    new MvxViewPagerFragmentInfo($"{TabPage.Reservation}", $"{TabPage.Reservation}", typeof(ReservationFragment),
                        new MvxViewModelRequest<TALNENOR.ViewModels.ViewModels.Home.ReservationViewModel>()),

                    new MvxViewPagerFragmentInfo($"{TabPage.Compte}", $"{TabPage.Compte}", typeof(AccountFragment),
                        new MvxViewModelRequest<TALNENOR.ViewModels.ViewModels.Home.AccountViewModel>())
                });
            // SetupWithViewPager creates one tab per adapter page, so tabs 0 to 3 exist only after
            // this call, and their indices follow the order of the list above.
            tabs.SetupWithViewPager(viewPager);
            tabs.GetTabAt(0).SetCustomView(Resource.Layout.tabbar_map);
            tabs.GetTabAt(1).SetCustomView(Resource.Layout.tabbar_favorites);
            tabs.GetTabAt(2).SetCustomView(Resource.Layout.tabbar_reservation);
            tabs.GetTabAt(3).SetCustomView(Resource.Layout.tabbar_account);
        }
        #endregion

        #region Messages

        /// <summary>
        /// Uses the numeric value of DestinationPage directly as the tab index, so the TabPage
        /// values must line up with the adapter order Map, Favorites, Reservation, Compte. A null
        /// message, a Map destination or unbound tabs leave the current tab as it is.
        /// </summary>
        void ChangeTabBarPageMessageReceived(ChangeTabBarPageMessage message)
        {
            if (message is null || message.DestinationPage is TabPage.Map || tabs == null)
                return;

            tabs.GetTabAt((int)message.DestinationPage).Select();
        }
        /// <summary>
        /// Runs when a LoadingMapEvent is published and makes the tab layout visible; the optional
        /// parameter is not read.
        /// </summary>
        void ShowTabBar(MvxMessage message = null)
        {
            if(tabs != null)
            {
                tabs.Visibility = ViewStates.Visible;
            }

        }
        #endregion
    }
}
