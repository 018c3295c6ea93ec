/*
 * Drives the sign-in screen, where an email checker with a format check and a password checker
 * feed a login command. The command's enabled state is refreshed through weak PropertyChanged
 * subscriptions made in Initialize. Running it validates both fields, logs in through the user
 * logic, stores the returned tokens on the logic and in the cache, then closes this screen and
 * opens the main view model. A separate command opens the password reset screen and shows a
 * confirmation toast when that screen returns true.
 */
using TALNENOR.ViewModels.Common;
using TALNENOR.Interop.Logics;
using MvvmCross.Commands;
using System.ComponentModel;
using System.Linq;
using MvvmCross.ViewModels;
using TALNENOR.Interop.Common;
using System.Threading.Tasks;
using MvvmCross.Presenters.Hints;
using System.Collections.Generic;
using MvvmCross.WeakSubscription;
using TALNENOR.ViewModels.ViewModels.Home;
using TALNENOR.ViewModels.Helpers;
using TALNENOR.ViewModels.ViewModels.Base;
namespace TALNENOR.ViewModels.ViewModels.Onboarding
{
    public class LoginViewModel : BaseViewModel
    {
        MvxAsyncCommand loginCommand;
        public MvxAsyncCommand LoginCommand => loginCommand ?? (loginCommand = new MvxAsyncCommand(LoginCommandExecute, LoginCommandCommandCanExecute));
        MvxAsyncCommand forgotPasswordCommand;
        public MvxAsyncCommand ForgotPasswordCommand => forgotPasswordCommand ?? (forgotPasswordCommand = new MvxAsyncCommand(ForgotPasswordCommandExecute));

        TextFieldChecker emailText = new TextFieldChecker(RegularExpressionsHandler.CheckEmail);
        public TextFieldChecker EmailText
        {
            get => emailText;
            set => SetProperty(ref emailText, value);
        }
        /// <summary>
        /// Unlike the sign-up screen, the password checker here is built without a format check.
        /// </summary>
        TextFieldChecker passwordText = new TextFieldChecker();
        public TextFieldChecker PasswordText
        {
            get => passwordText;
            set => SetProperty(ref passwordText, value);
        }

        readonly List<ICheckable> checkableFields;
        List<MvxNotifyPropertyChangedEventSubscription> fieldChangedTokens;
        readonly IUserLogic userLogic;

        public LoginViewModel(IUserLogic userLogic)
        {
            // Holds the same instances the properties return at construction, so a checker later
            // set through a setter is neither checked nor subscribed to.
            checkableFields = new List<ICheckable> { EmailText, PasswordText };
            this.userLogic = userLogic;
            fieldChangedTokens = new List<MvxNotifyPropertyChangedEventSubscription>();
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            // Each checker's weak subscription token is kept in fieldChangedTokens, so any text
            // change re-queries LoginCommandCommandCanExecute.
            checkableFields.OfType<TextFieldChecker>().ForEachItem(f => fieldChangedTokens.Add(f.WeakSubscribe(OnTextFieldChanged)));
        }

        void OnTextFieldChanged(object sender, PropertyChangedEventArgs e)
        {
            LoginCommand.RaiseCanExecuteChanged();
        }

        bool LoginCommandCommandCanExecute()
        {
            // Enabled once both fields have a value; the email format is checked only when the
            // command runs, through Check.
            return !checkableFields.Exists(f => !f.HasValue());
        }

        async Task LoginCommandExecute()
        {
            bool hasInvalidField = false;
            foreach (var f in checkableFields)
            {
                // Checks every field with no early exit, so each failing field runs its own Check
                // before the method returns.
                hasInvalidField |= f.Check() == false;
            }

            if (hasInvalidField == true)
            {
                return;
            }

            var result = await userLogic.Login(EmailText?.TextFieldValue, PasswordText?.TextFieldValue);
            if (result.IsSuccess == true)
            {
                var content = result.Results;
                userLogic.FBUserToken = content.IdToken;
                userLogic.FBUserId = content.LocalId;
                userLogic.FBRefreshToken = content.RefreshToken;
                // The identifier goes to the cache even when it is empty, but the id and both
                // tokens are saved under their cache keys only when the user id is non-empty.
                CacheHandler.UserIdentifier = userLogic.FBUserId;
                if (!string.IsNullOrEmpty(userLogic.FBUserId))
                {
                    CacheHandler.Save(Models.Enum.CacheKeys.FBId, userLogic.FBUserId);
                    CacheHandler.Save(Models.Enum.CacheKeys.FBAccessToken, userLogic.FBUserToken);
                    CacheHandler.Save(Models.Enum.CacheKeys.FBRefreshToken, userLogic.FBRefreshToken);
                }
                // Closes this screen, then opens the main view model.
                NavigationService?.ChangePresentation(new MvxClosePresentationHint(this));
                NavigationService?.Navigate<MainViewModel>();
            }
            else
            {
                // Every login failure, whatever its cause, shows the same generic error toast.
                DialogHelper.ShowErrorToast(Content.Translations.Resources.UserGenericError);
            }
        }

        async Task ForgotPasswordCommandExecute()
        {
            // Awaits the reset screen's BoolParam result; a null result or a false value shows
            // nothing.
            var result = await NavigationService.Navigate<ResetPasswordViewModel, Models.Entities.Common.BoolParam>();
            if (result?.Value == true)
            {
                // Waits 100 ms after the reset screen returns, then shows the success toast.
                await Task.Delay(100);
                DialogHelper.ShowOkToast(Content.Translations.Resources.Toast_ResetPassword_Ok);
            }
        }
    }
}
