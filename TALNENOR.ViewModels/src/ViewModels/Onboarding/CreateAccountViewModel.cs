/*
 * Drives the sign-up screen, where four text field checkers and three toggles feed one
 * create-account command. The email and password checkers are built with format checks. The
 * command's enabled state is recomputed whenever a checked field raises PropertyChanged, through
 * weak subscriptions made in Initialize and disposed in ViewDestroy, and whenever the terms toggle
 * changes. Running it validates every field, creates the authentication user, stores that user's
 * tokens on the user logic, and then creates the account profile. If the profile step fails, the
 * user just created is deleted again; on success this screen closes and the main view model opens.
 */
using System;
using TALNENOR.Content.Translations;
using TALNENOR.ViewModels.Common;
using TALNENOR.Interop.Logics;
using MvvmCross.Commands;
using System.ComponentModel;
using MvvmCross.ViewModels;
using MvvmCross.WeakSubscription;
using TALNENOR.Interop.Common;
using System.Threading.Tasks;
using MvvmCross.Presenters.Hints;
using TALNENOR.ViewModels.Helpers;
using System.Linq;
using System.Collections.Generic;
using TALNENOR.Interop.Handlers;
using TALNENOR.ViewModels.ViewModels.Base;
using System.Windows.Input;
using TALNENOR.ViewModels.ViewModels.Home;
using TALNENOR.ViewModels.Extensions;
using Xamarin.Essentials;

namespace TALNENOR.ViewModels.ViewModels.Onboarding
{
    public class CreateAccountViewModel : BaseViewModel
    {
        TextFieldChecker nameText = new TextFieldChecker();
        public TextFieldChecker NameText
        {
            get => nameText;
            set => SetProperty(ref nameText, value);
        }
        TextFieldChecker firstnameText = new TextFieldChecker();
        public TextFieldChecker FirstnameText
        {
            get => firstnameText;
            set => SetProperty(ref firstnameText, value);
        }
        TextFieldChecker emailText = new TextFieldChecker(RegularExpressionsHandler.CheckEmail);
        public TextFieldChecker EmailText
        {
            get => emailText;
            set => SetProperty(ref emailText, value);
        }
        TextFieldChecker passwordText = new TextFieldChecker(RegularExpressionsHandler.CheckPassword);
        public TextFieldChecker PasswordText
        {
            get => passwordText;
            set => SetProperty(ref passwordText, value);
        }

        bool isMailSubscriptionAccepted;
        /// <summary>
        /// Setting this also re-evaluates CreateAccountCommand, because
        /// CreateAccountCommandCanExecute requires it to be true; the two mail-subscription flags
        /// have no effect on the command.
        /// </summary>
        public bool IsCGUAccepted
        {
            get => isCGUAccepted;
            set
            {
                SetProperty(ref isCGUAccepted, value);
                CreateAccountCommand.RaiseCanExecuteChanged();
            }
        }

        public bool IsMailSubscriptionAccepted
        {
            get => isMailSubscriptionAccepted;
            set
            {
                SetProperty(ref isMailSubscriptionAccepted, value);
            }
        }

        bool isPartnersMailSubscriptionAccepted;

        public bool IsPartnersMailSubscriptionAccepted
        {
            get => isPartnersMailSubscriptionAccepted;
            set => SetProperty(ref isPartnersMailSubscriptionAccepted, value);
        }

        bool isCGUAccepted;
        MvxAsyncCommand createAccountCommand;
        MvxAsyncCommand goToCGUCommand;
        ICommand updateCGUCommand;
        ICommand updateMailSubCommand;
        ICommand updatePartnersMailSubCommand;

        /// <summary>
        /// Each toggle command flips its flag through the property setter, so toggling the terms
        /// also refreshes the create command's enabled state.
        /// </summary>
        public ICommand UpdateCGUCommand => updateCGUCommand ?? (updateCGUCommand = new MvxCommand(() =>
        {
            IsCGUAccepted = !IsCGUAccepted;
        }));

        public ICommand UpdateMailSubscriptionCommand => updateMailSubCommand ?? (updateMailSubCommand = new MvxCommand(() =>
        {
            IsMailSubscriptionAccepted = !IsMailSubscriptionAccepted;
        }));

        public ICommand UpdatePartnersMailSubscriptionCommand => updatePartnersMailSubCommand ?? (updatePartnersMailSubCommand = new MvxCommand(() =>
        {
            IsPartnersMailSubscriptionAccepted = !IsPartnersMailSubscriptionAccepted;
        }));

        /// <summary>
        /// Holds the fields validated on create and tested for a value by the can-execute check.
        /// </summary>
        readonly List<ICheckable> checkableFields;
        readonly IUserLogic userLogic;

        public MvxAsyncCommand CreateAccountCommand => createAccountCommand ?? (createAccountCommand = new MvxAsyncCommand(CreateAccountCommandExecute, CreateAccountCommandCanExecute));
        public MvxAsyncCommand GoToCGUCommand => goToCGUCommand ?? (goToCGUCommand = new MvxAsyncCommand(GoToCGUCommandCommandExecute));

        /// <summary>
        /// One weak subscription token per checker; they are disposed in ViewDestroy.
        /// </summary>
        List<MvxNotifyPropertyChangedEventSubscription> fieldChangedTokens;

        public CreateAccountViewModel(IUserLogic userLogic)
        {
            // The properties are read here, so the list holds the same checker instances that the
            // field initializers created. A checker later assigned through a setter would be
            // neither in this list nor subscribed to.
            checkableFields = new List<ICheckable> { NameText, FirstnameText, EmailText, PasswordText };
            fieldChangedTokens = new List<MvxNotifyPropertyChangedEventSubscription>();
            this.userLogic = userLogic;
        }

        /// <summary>
        /// Disposes each field subscription, so text changes no longer reach OnTextFieldChanged
        /// once the view is destroyed.
        /// </summary>
        public override void ViewDestroy(bool viewFinishing = true)
        {
            fieldChangedTokens.ForEach(t =>
            {
                t?.Dispose();
                t = null;
            });
            base.ViewDestroy(viewFinishing);
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            // Subscribes weakly to PropertyChanged on each checker, so any text change re-queries
            // CreateAccountCommandCanExecute.
            checkableFields.OfType<TextFieldChecker>().ForEachItem(f => fieldChangedTokens.Add(f.WeakSubscribe(OnTextFieldChanged)));
        }

        void OnTextFieldChanged(object sender, PropertyChangedEventArgs e)
        {
            CreateAccountCommand.RaiseCanExecuteChanged();
        }

        bool CreateAccountCommandCanExecute()
        {
            // True only when no field lacks a value and the terms are accepted. For example, all
            // four fields filled with the terms unticked gives false. Format rules are applied
            // only when the command runs, through Check.
            return !checkableFields.Exists(f => !f.HasValue()) && IsCGUAccepted;
        }

        async Task GoToCGUCommandCommandExecute()
        {
            await Browser.OpenAsync("https://app.chargepark.example/faq/term-and-condition", BrowserLaunchMode.SystemPreferred);
        }

        async Task CreateAccountCommandExecute()
        {
            bool hasInvalidField = false;
            // Every field is checked, with no early exit, so all invalid fields get flagged at
            // once. hasInvalidField ends up true when at least one field failed.
            foreach (var f in checkableFields)
            {
                hasInvalidField |= f.Check() == false;
            }


            if (hasInvalidField == true)
            {
                // Stops before any remote call when at least one field failed its check.
                return;
            }
            // First step: creates the authentication user from the email and password. Its result
            // carries the id token, local id and refresh token used below.
            var resultFB = await userLogic?.CreateUser(EmailText?.TextFieldValue, PasswordText?.TextFieldValue);
            if (resultFB.IsSuccess)
            {
                // The tokens are stored on the user logic and the identifier in the cache before
                // CreateAccount is called with the names, the email and both mail-subscription
                // choices.
                userLogic.FBUserToken = resultFB.Results.IdToken;
                userLogic.FBUserId = resultFB.Results.LocalId;
                userLogic.FBRefreshToken = resultFB.Results.RefreshToken;
                CacheHandler.UserIdentifier = userLogic.FBUserId;
                var result = await userLogic?.CreateAccount(FirstnameText?.TextFieldValue, NameText?.TextFieldValue, emailText?.TextFieldValue, IsMailSubscriptionAccepted, IsPartnersMailSubscriptionAccepted);

                if (result.IsSuccess == true)
                {
                    // Closes this screen first, then opens the main view model.
                    await NavigationService?.ChangePresentation(new MvxClosePresentationHint(this));
                    await NavigationService?.Navigate<MainViewModel>();
                    return;
                }

                // Generic errors are shown by HandleGenericErrors itself; the authentication user
                // is still removed before returning early.
                if (result.HandleGenericErrors())
                {
                    // Removes the authentication user created above by its id token, so a failed
                    // profile creation does not leave that user in place.
                    await userLogic.DeleteUser(resultFB.Results.IdToken);
                    return;
                }

                // Any other profile failure shows its formatted error messages, then removes the
                // authentication user the same way.
                Console.WriteLine("Error create account");
                DialogHelper.ShowErrorToast(result.FormattedErrorMessages);

                await userLogic.DeleteUser(resultFB.Results.IdToken);
            }
            else if (resultFB.FormattedErrorMessages == "ERROR_EMAIL_ALREADY_IN_USE")
            {
                // When the failure text matches the email-in-use message, a specific error label
                // is set on the email field instead of showing a toast.
                EmailText.SetCustomErrorLabel(Resources.CreateAccountAlreadyUsedEmailError);
            }
            else if (resultFB.FormattedErrorMessages == "A network error (such as timeout, interrupted connection or unreachable host) has occurred.")
            {
                // A message equal to the fixed network-error text shows the no-network toast. Any
                // other failure text falls through to the generic error toast.
                DialogHelper.ShowErrorToast(Resources.NoNetworkError);
            }
            else
            {
                DialogHelper.ShowErrorToast(Resources.UserGenericError);
            }
        }
    }
}
