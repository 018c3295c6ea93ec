/*
 * Password-reset screen: a toolbar activity for ResetPasswordViewModel using view_reset_password
 * and the localized reset title. Its attribute asks for pan rather than resize when the keyboard
 * opens.
 */
using Android.App;
using TALNENOR.ViewModels.ViewModels.Onboarding;
using IxveVik.Droid.Views.Base;
using Strings = TALNENOR.Content.Translations.Resources;

namespace IxveVik.Droid.Views.Onboarding
{
    [Activity(WindowSoftInputMode = Android.Views.SoftInput.AdjustPan)]
    public class ResetPasswordActivity : BaseToolBarActivity<ResetPasswordViewModel>
    {
        protected override int LayoutId => Resource.Layout.view_reset_password;

        protected override string ToolBarTitle => Strings.OnboardingResetPassword_Title;
    }
}
