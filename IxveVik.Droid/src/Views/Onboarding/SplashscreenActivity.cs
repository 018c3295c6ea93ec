/*
 * Launcher activity shown in portrait with the splash theme and kept out of the back stack by
 * NoHistory. After the base inflates view_splashscreen, it initializes the current-activity plugin
 * and Xamarin.Essentials with this activity and its saved state.
 */
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using TALNENOR.ViewModels.ViewModels.Onboarding;
using IxveVik.Droid.Views.Base;

namespace IxveVik.Droid.Views.Onboarding
{
	[Activity(Theme = "@style/MyTheme.Splashscreen", MainLauncher = true, NoHistory = true, ScreenOrientation = ScreenOrientation.Portrait)]
    public class SplashscreenActivity : BaseActivity<SplashscreenViewModel>
    {
        protected override int LayoutId => Resource.Layout.view_splashscreen;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
			Plugin.CurrentActivity.CrossCurrentActivity.Current.Init(this, savedInstanceState);
			Xamarin.Essentials.Platform.Init(this, savedInstanceState);
		}
	}
}
