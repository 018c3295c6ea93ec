/*
 * Drives the reset-password screen. It takes one email field, keeps the reset command enabled only
 * while that field has a value, and on execution checks the field, asks
 * IUserLogic.ForgottenPassword to send the reset, and closes with a BoolParam. Text changes reach
 * the command through weak subscriptions made in Initialize, so the enabled state only tracks
 * typing after Initialize has run.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TALNENOR.Content.Translations;
using TALNENOR.Interop.Common;
using TALNENOR.Interop.Handlers;
using TALNENOR.Interop.Logics;
using TALNENOR.Models.Entities.Common;
using TALNENOR.ViewModels.Common;
using TALNENOR.ViewModels.Helpers;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using MvvmCross.WeakSubscription;

namespace TALNENOR.ViewModels.ViewModels.Onboarding
{
    public class ResetPasswordViewModel : Base.BaseViewModel, IMvxViewModelResult<BoolParam>
    {
        /// <summary>
        /// Fields that both CanExecute and Execute iterate. It holds the EmailText instance present
        /// at construction, so that is the checker those methods see.
        /// </summary>
        private readonly List<ICheckable> checkableFields;

        #region CLASS MEMBERS

        private MvxAsyncCommand resetPasswordCommand;
        private readonly IUserLogic userLogic;
        /// <summary>
        /// Subscription tokens are kept here so the weak subscriptions stay referenced for the life
        /// of the view model.
        /// </summary>
        private List<MvxNotifyPropertyChangedEventSubscription> fieldChangedTokens;
        #endregion

        #region CommandAndProperties

        /// <summary>
        /// Validates its text with RegularExpressionsHandler.CheckEmail when Check() is called.
        /// </summary>
        private TextFieldChecker emailText  = new TextFieldChecker(RegularExpressionsHandler.CheckEmail);

        public ResetPasswordViewModel(IUserLogic userLogic)
        {
            checkableFields = new List<ICheckable>
                {
                    EmailText,
                };
            this.userLogic = userLogic;
            fieldChangedTokens = new List<MvxNotifyPropertyChangedEventSubscription>();
        }

        public MvxAsyncCommand ResetPasswordCommand =>
            resetPasswordCommand ?? (resetPasswordCommand = new MvxAsyncCommand(ResetPasswordCommandExecute, ResetPasswordCommandCommandCanExecute));

        public TextFieldChecker EmailText
        {
            get => emailText;
            set => SetProperty(ref emailText, value);
        }

        #endregion

        #region Navigation
        public override async Task Initialize()
        {
            await base.Initialize();
            // Only TextFieldChecker entries are subscribed; any change on them re-evaluates
            // whether the reset command can run.
            checkableFields.OfType<TextFieldChecker>().ForEachItem(f => { fieldChangedTokens.Add(f.WeakSubscribe(OnTextFieldChanged)); });

        }

        protected override Task CloseViewModelCommandExecute()
        {
            // NOTE - if false means that user cancel the view by swiping down
            return NavigationService.Close(this, new BoolParam(false));
        }
        #endregion

        #region Value Changed

        private void OnTextFieldChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            ResetPasswordCommand.RaiseCanExecuteChanged();
        }
        #endregion

        #region ResetPassword

        private bool ResetPasswordCommandCommandCanExecute()
        {
            // True when every field reports HasValue; an empty list would also give true. This
            // gates presence only, and format checks happen in Execute.
            bool allFieldComplete = !checkableFields.Exists(f => !f.HasValue());
            return allFieldComplete;
        }

        private async Task ResetPasswordCommandExecute()
        {
            bool hasInvalidField = false;
            foreach (ICheckable field in checkableFields)
            {
                // Uses |= rather than || so Check() runs on every field even after one fails.
                // hasInvalidField ends true if any field failed.
                hasInvalidField |= !field.Check();
            }

            // When a field fails Check(), nothing is sent and the screen stays open.
            if (!hasInvalidField)
            {
                Refit.Insane.PowerPack.Data.Response response = await userLogic.ForgottenPassword(EmailText.TextFieldValue);

                if (response.IsSuccess)
                {
                    // Closing with true tells the caller the reset request succeeded, unlike the
                    // false used on swipe-down.
                    await NavigationService.Close(this, new BoolParam(true));
                }
                else
                {
                    // Any unsuccessful response shows the same generic error, whatever the cause.
                    DialogHelper.ShowErrorToast(Resources.UserGenericError);
                }
            }
        }

        #endregion
    }
}
