/*
 * Account-creation screen: a toolbar activity bound to CreateAccountViewModel that inflates
 * view_create_account and takes its toolbar title from the localized create-account string.
 */
using Android.App;
using TALNENOR.ViewModels.ViewModels.Onboarding;
using IxveVik.Droid.Views.Base;
using Strings = TALNENOR.Content.Translations.Resources;

namespace IxveVik.Droid.Views.Onboarding
{
    [Activity]
    public class CreateAccountActivity : BaseToolBarActivity<CreateAccountViewModel>
    {
        protected override int LayoutId => Resource.Layout.view_create_account;

        protected override string ToolBarTitle => Strings.OnboardingCreateAccount_Title;
    }
}
