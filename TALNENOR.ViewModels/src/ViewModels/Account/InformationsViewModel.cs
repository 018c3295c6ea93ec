/*
 * Edits the signed-in user's profile: last name, first name, phone, email and two mailing opt-ins,
 * saved through userLogic.PatchUserInformations, along with logout and account deletion. The four
 * TextFieldChecker fields are gathered in checkableFields, which drives both the save button's
 * enabled state and validation on save. Prepare runs before Initialize in MvvmCross navigation and
 * records whether the form must be completed, which keeps the call-to-action visible. Initialize
 * subscribes to field changes, then loads and fills the current values and clears the change flag.
 * Any later edit or toggle marks the form changed, shows the call-to-action and re-evaluates
 * SaveInfosCommand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using TALNENOR.Interop.Common;
using TALNENOR.Interop.Handlers;
using TALNENOR.Interop.Logics;
using TALNENOR.Models.Entities.Account;
using TALNENOR.Models.Entities.Common;
using TALNENOR.ViewModels.Common;
using TALNENOR.ViewModels.Extensions;
using TALNENOR.ViewModels.Helpers;
using TALNENOR.ViewModels.ViewModels.Base;
using TALNENOR.ViewModels.ViewModels.Onboarding;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Presenters.Hints;
using MvvmCross.ViewModels;
using MvvmCross.WeakSubscription;
using Refit.Insane.PowerPack.Data;

namespace TALNENOR.ViewModels.ViewModels.Account
{
    public class InformationsViewModel : BaseViewModel, IMvxViewModel<BoolParam, BoolParam>
    {
        private TextFieldChecker lastname = new TextFieldChecker();
        private TextFieldChecker firstname = new TextFieldChecker();
        private TextFieldChecker phone = new TextFieldChecker();
        /// <summary>
        /// Only the mail field gets a validator, the email regular expression; the others use the
        /// default checker.
        /// </summary>
        private TextFieldChecker mail = new TextFieldChecker(RegularExpressionsHandler.CheckEmail);

        private bool isMailSubscriptionAccepted;
        private bool isPartnersMailSubscriptionAccepted;
        /// <summary>
        /// Set from the Prepare parameter; when true the call-to-action stays visible even before
        /// any edit.
        /// </summary>
        private bool isCompleteNeeded;
        private bool isValueChanged;
        private bool isCtaVisible; 

        private MvxAsyncCommand saveInfosCommand;
        private MvxAsyncCommand logoutCommand;
        private ICommand updateMailSubCommand;
        private ICommand updatePartnersMailSubCommand;
        private MvxAsyncCommand requestDeletionCommand;
        /// <summary>
        /// Holds the checker instances that exist at construction; a checker later assigned through
        /// a property setter is not in this list.
        /// </summary>
        private readonly List<ICheckable> checkableFields;
        private readonly IUserLogic userLogic;
        /// <summary>
        /// Weak subscriptions to each field's property changes, kept here so they stay alive and
        /// disposed in ViewDestroy.
        /// </summary>
        private List<MvxNotifyPropertyChangedEventSubscription> fieldChangedTokens;
        private UserInfoWithToggle userInfo;

        public bool IsValueChanged
        {
            get => isValueChanged;
            set
            {
                SetProperty(ref isValueChanged, value);
                // Save depends on this flag, so the command is re-queried on every assignment.
                SaveInfosCommand.RaiseCanExecuteChanged();
            }
        }
        public bool IsCtaVisible
        {
            get => isCtaVisible;
            set
            {
                SetProperty(ref isCtaVisible, value);
            }
        }
        public bool IsMailSubscriptionAccepted
        {
            get => isMailSubscriptionAccepted;
            set
            {
                // The SetProperty result is ignored, so any assignment, even of the same value,
                // marks the form changed and shows the call-to-action.
                SetProperty(ref isMailSubscriptionAccepted, value);
                IsValueChanged = true;
                IsCtaVisible = true;
            }
        }
        public bool IsPartnersMailSubscriptionAccepted
        {
            get => isPartnersMailSubscriptionAccepted;
            set
            {
                SetProperty(ref isPartnersMailSubscriptionAccepted, value);
                IsValueChanged = true;
                IsCtaVisible = true;
            }
        }
        public MvxAsyncCommand SaveInfosCommand
        {
            get
            {
                saveInfosCommand ??= new MvxAsyncCommand(SaveInfosCommandExecute, SaveInfosCommandCanExecute);
                return saveInfosCommand;
            }
        }
        public MvxAsyncCommand LogoutCommand
        {
            get
            {
                logoutCommand ??= new MvxAsyncCommand(LogoutCommandExecute);
                return logoutCommand;
            }
        }
        public MvxAsyncCommand RequestDeletionCommand
        {
            get
            {
                requestDeletionCommand ??= new MvxAsyncCommand(RequestDeletionCommandExecute);
                return requestDeletionCommand;
            }
        }
        public ICommand UpdateMailSubscriptionCommand
        {
            get
            {
                // Toggling through the property setter rather than the field is what flags the
                // change.
                updateMailSubCommand ??= new MvxCommand(() =>
                {
                    IsMailSubscriptionAccepted = !IsMailSubscriptionAccepted;
                });

                return updateMailSubCommand;
            }
        }
        public ICommand UpdatePartnersMailSubscriptionCommand
        {
            get
            {
                updatePartnersMailSubCommand ??= new MvxCommand(() =>
                {
                    IsPartnersMailSubscriptionAccepted = !IsPartnersMailSubscriptionAccepted;
                });

                return updatePartnersMailSubCommand;
            }
        }
        public TextFieldChecker Lastname
        {
            get => lastname;
            set
            {
                SetProperty(ref lastname, value);
                // Keeps the loaded userInfo's name in step with a replaced checker; the mail
                // setter has no such copy.
                userInfo.LastName = value.TextFieldValue;
            }
        }
        public TextFieldChecker Firstname
        {
            get => firstname;
            set
            {
                SetProperty(ref firstname, value);
                userInfo.FirstName = value.TextFieldValue;
            }
        }
        public TextFieldChecker Phone
        {
            get => phone;
            set
            {
                SetProperty(ref phone, value);
                userInfo.PhoneNumber = value.TextFieldValue;
            }
        }
        public TextFieldChecker Mail
        {
            get => mail;
            set
            {
                SetProperty(ref mail, value);
            }
        }

        public InformationsViewModel(IUserLogic userLogic)
        {
            // The properties return the initial backing checkers here, so the list and the
            // properties share the same instances.
            this.checkableFields = new List<ICheckable>
            {
                Lastname,
                Firstname,
                Phone,
                Mail
            };
            this.fieldChangedTokens = new List<MvxNotifyPropertyChangedEventSubscription>();
            this.userLogic = userLogic;
        }


        public override void ViewDestroy(bool viewFinishing = true)
        {
            fieldChangedTokens.ForEach(t =>
            {
                t?.Dispose();
                t = null;
            });
            base.ViewDestroy(viewFinishing);
        }
        /// <summary>
        /// A null parameter counts as false, so the call-to-action starts hidden.
        /// </summary>
        public void Prepare(BoolParam mustClose)
        {
            this.isCompleteNeeded = mustClose?.Value ?? false;
            if(this.isCompleteNeeded)
            {
                this.IsCtaVisible = true;
            }
        }
        public override async Task Initialize()
        {
            await base.Initialize();

            // Subscribing before the values load means filling the fields below can itself fire
            // OnTextFieldChanged.
            this.checkableFields.OfType<TextFieldChecker>().ForEachItem(f =>
            {
                this.fieldChangedTokens.Add(f.WeakSubscribe(OnTextFieldChanged));
            });

            userInfo = await userLogic?.GetCurrentUserInfo();

            // With no user info the fields stay empty, so save remains disabled until every field
            // has a value.
            if (userInfo != null)
            {
                this.Firstname.TextFieldValue = userInfo.FirstName;
                this.Lastname.TextFieldValue = userInfo.LastName;
                this.Phone.TextFieldValue = userInfo.PhoneNumber;
                this.Mail.TextFieldValue = userInfo.Email;
                // These opt-in setters always set IsValueChanged and IsCtaVisible, which is why
                // both are reset right after.
                this.IsMailSubscriptionAccepted = userInfo.OptinMailNortaTo;
                this.IsPartnersMailSubscriptionAccepted = userInfo.OptinMailPartenaires;
                // Reset after every assignment so the freshly loaded data does not count as a user
                // change; the call-to-action falls back to what Prepare asked for.
                this.IsValueChanged = false;
                this.IsCtaVisible = this.isCompleteNeeded;
                SaveInfosCommand.RaiseCanExecuteChanged();
            }
        }

        private void OnTextFieldChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.IsValueChanged = true;
            this.IsCtaVisible = true;
            SaveInfosCommand.RaiseCanExecuteChanged();
        }
        private bool SaveInfosCommandCanExecute()
        {
            // True only when every field has a value and something changed, e.g. all four filled
            // with IsValueChanged true enables save, and one empty field disables it.
            return !this.checkableFields.Exists(f => !f.HasValue()) && IsValueChanged;
        }
        private async Task SaveInfosCommandExecute()
        {
            bool isErrorFormat = false;

            foreach (ICheckable checkableField in this.checkableFields)
            {
                // The non-short-circuit OR makes every field's Check run even after one fails,
                // instead of stopping at the first error.
                isErrorFormat |= !checkableField.Check();
            }

            if (isErrorFormat)
                return;

            // A new object is built from the current field values rather than editing the loaded
            // userInfo, and OptinCGV is always sent as true.
            UserInfoWithToggle userInfo = new UserInfoWithToggle()
            {
                FirstName = this.Firstname.TextFieldValue,
                LastName = this.Lastname.TextFieldValue,
                PhoneNumber = this.Phone.TextFieldValue,
                Email = this.Mail.TextFieldValue,
                OptinMailNortaTo = this.IsMailSubscriptionAccepted,
                OptinMailPartenaires = this.IsPartnersMailSubscriptionAccepted,
                OptinCGV = true
            };

            Response response;

            // Only the network call runs inside the busy context; navigation and error display
            // happen after it is released.
            using (StartBusyContext())
            {
                response = await userLogic.PatchUserInformations(userInfo);
            }

            if (response.IsSuccess)
            {
                // Closing with true hands the caller a result showing the profile was saved.
                await this.NavigationService.Close(this,new BoolParam(true));
            }
            else if(!response.HandleGenericErrors())
            {
                DialogHelper.ShowErrorToast(response.FormattedErrorMessages);
            }
        }
        private async Task LogoutCommandExecute()
        {
            this.userLogic.LogOut();
            // This is a deliberate logout, so the expired-session message is turned off before
            // leaving.
            if (Mvx.IoCProvider.TryResolve(out INavigationHandler navigationHandler))
            {
                navigationHandler.ShouldDisplayExpiredSessionMessage = false;
            }

            await this.NavigationService?.Navigate<WelcomeScreenViewModel>();
        }
      
        private async Task RequestDeletionCommandExecute()
        {
            // When no dialog service can be resolved, the confirmation and deletion request are
            // skipped, yet the user is still logged out and sent to the welcome screen.
            if (Mvx.IoCProvider.TryResolve(out IUserDialogs dialogService))
            {
                ConfirmConfig config = new ConfirmConfig();
                config.Title = "Supprimer mon compte";
                config.Message = "Cette opération supprimera définitivement toutes vos données personnelles. Vous serez déconnecté et recevrez un email afin de valider votre demande de suppression.";
                config.OkText = "Confirmer";
                config.CancelText = "Annuler";

                try
                {
                    if(!await dialogService.ConfirmAsync(config))
                    {
                        // Cancelling leaves the user signed in on this screen.
                        return;
                    }

                    await userLogic.RequestDeletion();
                } catch(Exception)
                {
                    // If the request fails the user stays logged in and on this screen, with only
                    // a generic toast.
                    DialogHelper.ShowErrorToast("Une erreur s'est produite");
                    return;
                }
            }

            userLogic.LogOut();
            
            if (Mvx.IoCProvider.TryResolve(out INavigationHandler navigationHandler))
            {
                navigationHandler.ShouldDisplayExpiredSessionMessage = false;
            }

            // This view is closed before the welcome screen is pushed.
            await NavigationService?.ChangePresentation(new MvxClosePresentationHint(this));
            await NavigationService?.Navigate<WelcomeScreenViewModel>();
        }

    }
}
