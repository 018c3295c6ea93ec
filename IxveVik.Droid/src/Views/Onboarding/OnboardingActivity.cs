/*
 * Onboarding screen that shows one OnboardingFragment per view-model page in a
 * NonSwipeableViewPager and plays one Lottie animation segment per step. The pager is built in
 * OnCreate when Pages is already set, and rebuilt whenever the view model raises a Pages change. A
 * CurrentPage change moves the pager forward and plays that step's frame range. The view model
 * drives navigation, including after a permission prompt returns, when it is asked for the next
 * page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android.App;
using Android.Runtime;
using Android.Content.PM;
using IxveVik.Droid.UserControls;
using CheeseBind;
using IxveVik.Droid.Views.Base;
using TALNENOR.ViewModels.ViewModels.Onboarding;
using MvvmCross.Platforms.Android.Views.ViewPager;
using MvvmCross.ViewModels;
using Android.OS;
using Com.Airbnb.Lottie;

namespace IxveVik.Droid.Views.Onboarding
{
    [Activity]
    public class OnboardingActivity : BaseActivity<OnboardingViewModel>
    {
        [BindView(Resource.Id.viewPager)]
        NonSwipeableViewPager viewPager;

        [BindView(Resource.Id.animation)]
        LottieAnimationView animation;

        MvxCachingFragmentStatePagerAdapter pagerAdapter;

        protected override int LayoutId => Resource.Layout.view_onboarding;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SubscribeToPropertyChanged();
            InjectCheese();
            // Frames 0 to 30 play when the screen opens, before any step change.
            animation?.SetMinAndMaxFrame(0, 30);
            animation?.PlayAnimation();

            if (ViewModel?.Pages != null)
                InitializeViewPager();
        }

        protected override void OnStop()
        {
            base.OnStop();

            // Stopping the screen clears the view animation; the Lottie frame range stays as it
            // was.
            animation?.ClearAnimation();
        }


        protected override void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(nameof(ViewModel.Pages)))
            {
                InitializeViewPager();
            }
            else if (e.PropertyName.Equals(nameof(ViewModel.CurrentPage)))
            {
                // Finds the page whose Type equals CurrentPage. If none matches, IndexOf returns
                // -1 and the forward check below fails.
                var currentPage = ViewModel.Pages.FirstOrDefault(p => p.Type == ViewModel.CurrentPage);
                var indexOfCurrentPage = ViewModel.Pages.IndexOf(currentPage);

                // Only forward moves are animated. For example, going from item 1 to a page at
                // index 2 slides the pager and plays frames 120 to 160; moving back or staying on
                // the same page changes nothing.
                if (indexOfCurrentPage > viewPager.CurrentItem && animation != null)
                {
                    viewPager.SetCurrenItemWithAnimation(indexOfCurrentPage);
                    // Index 0, or any index above 3, keeps the previous frame range, which
                    // PlayAnimation then replays.
                    switch (indexOfCurrentPage)
                    {
                        case 1:
                            animation?.SetMinAndMaxFrame(30, 120);
                            break;
                        case 2:
                            animation?.SetMinAndMaxFrame(120, 160);
                            break;
                        case 3:
                            animation?.SetMinAndMaxFrame(160, 240);
                            break;
                    }
                    animation?.PlayAnimation();
                }
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            // The next page is requested for every result, whether the permission was granted or
            // denied.
            ViewModel?.NavigateToNextPage();
        }

        private void InitializeViewPager()
        {
            if (ViewModel?.Pages == null)
            {
                Console.WriteLine("Pages is null, unable to initialize onboardingViewPager");
                return;
            }

            // Each page gets its own entry, with that page passed as the view-model instance, so
            // its fragment binds to that object instead of building a new view model.
            var fragmentInfoList = new List<MvxViewPagerFragmentInfo>();
            foreach (var page in ViewModel.Pages)
            {
                fragmentInfoList.Add(new MvxViewPagerFragmentInfo(
                    nameof(OnboardingFragment),
                    nameof(OnboardingFragment),
                    typeof(OnboardingFragment),
                    new MvxViewModelInstanceRequest(page)));
            }

            // Each call creates a new adapter that replaces the previous one, so a Pages change
            // rebuilds every fragment entry.
            pagerAdapter = new MvxCachingFragmentStatePagerAdapter(this, SupportFragmentManager, fragmentInfoList);
            viewPager.Adapter = pagerAdapter;
        }
    }
}
