/*
 * Login screen: a toolbar activity for LoginViewModel that uses view_login and the localized login
 * title.
 */
using Android.App;
using TALNENOR.ViewModels.ViewModels.Onboarding;
using IxveVik.Droid.Views.Base;
using Strings = TALNENOR.Content.Translations.Resources;

namespace IxveVik.Droid.Views.Onboarding
{
	[Activity]
	public class LoginActivity : BaseToolBarActivity<LoginViewModel>
	{
		protected override int LayoutId => Resource.Layout.view_login;

		protected override string ToolBarTitle => Strings.OnboardingLogin_Title;
	}
}
