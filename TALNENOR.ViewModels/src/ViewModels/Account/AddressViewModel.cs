/*
 * Edits the current user's postal address through four text-field checkers. Initialize subscribes
 * weakly to each checker's property changes, loads the user info and fills the fields, then resets
 * the changed flag. Any later field change marks the form as changed, shows the call to action and
 * re-evaluates the save command. Saving fetches the user info again, patches a new Address built
 * from the fields, and either shows an error toast or closes with BoolParam(true). ViewDestroy
 * disposes the subscriptions.
 */
using TALNENOR.Models.Entities.Common;
using TALNENOR.ViewModels.Common;
using TALNENOR.ViewModels.ViewModels.Base;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Translations = TALNENOR.Content.Translations;
using IoCProvider = MvvmCross.Mvx;
using MvvmCross.Commands;
using MvvmCross.Core;
using MvvmCross.ViewModels;
using TALNENOR.Interop.Logics;
using TALNENOR.Interop.Common;
using System.ComponentModel;
using MvvmCross.WeakSubscription;
using System;
using TALNENOR.ViewModels.Helpers;
using TALNENOR.Models.Entities.Account;

namespace TALNENOR.ViewModels.ViewModels.Account
{
    public class AddressViewModel
        : BaseViewModel
        , IMvxViewModel<BoolParam, BoolParam>
    {
        private readonly IUserLogic userLogic;
        bool isCompleteNeeded = false;
        bool isValueChanged = false;
        bool isCtaVisible = false;

        private MvxAsyncCommand updateAdresseCommand;

        public AddressViewModel(IUserLogic userLogic)
        {
            this.userLogic = userLogic;
            // Field initializers have already run, so the list holds the four initial checker
            // instances; the save check and the subscriptions follow these instances, not any
            // later value assigned through the setters.
            checkableFields = new List<ICheckable> { Street, PostalCode, City, Country };
            fieldChangedTokens = new List<MvxNotifyPropertyChangedEventSubscription>();
        }

        readonly List<ICheckable> checkableFields;
        List<MvxNotifyPropertyChangedEventSubscription> fieldChangedTokens;
        UserInfo userInfo;

        public override async Task Initialize()
        {
            await base.Initialize();

            // Subscribing before the values are loaded means filling the fields raises
            // OnTextFieldChanged, so the flags are reset after loading.
            checkableFields
                .OfType<TextFieldChecker>()
                .ForEachItem(f => fieldChangedTokens.Add(f.WeakSubscribe(OnTextFieldChanged)));

            userInfo = await userLogic?.GetCurrentUserInfo(false);
            if (userInfo != null)
            {
                Street.TextFieldValue = userInfo.Address?.Street;
                PostalCode.TextFieldValue = userInfo.Address?.ZipCode;
                City.TextFieldValue = userInfo.Address?.City;
                Country.TextFieldValue = userInfo.Address?.Country;
            }

            // Clears the change recorded during loading, so the save command stays disabled until
            // the user edits a field.
            IsValueChanged = false;
            // The call to action starts visible only when Prepare asked for completion.
            IsCtaVisible = IsCompleteNeeded;
            UpdateAdresseCommand.RaiseCanExecuteChanged();
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            // Disposing the weak subscriptions stops the checkers from calling OnTextFieldChanged
            // after the view is gone.
            fieldChangedTokens.ForEach(t =>
            {
                t?.Dispose();
                t = null;
            });

            base.ViewDestroy(viewFinishing);
        }

        public void Prepare(BoolParam mustClose)
        {
            // A null parameter counts as false; MvvmCross calls Prepare before Initialize, so this
            // value is already set when Initialize reads IsCompleteNeeded.
            isCompleteNeeded = mustClose?.Value ?? false;

            if (isCompleteNeeded == true)
                IsCtaVisible = true;
        }

        public bool IsCompleteNeeded
        {
            get => isCompleteNeeded;
            set => SetProperty(ref isCompleteNeeded, value);
        }
        public bool IsCtaVisible
        {
            get => isCtaVisible;
            set => SetProperty(ref isCtaVisible, value);
        }
        public bool IsValueChanged
        {
            get => isValueChanged;
            set => SetProperty(ref isValueChanged, value);
        }

        TextFieldChecker street = new TextFieldChecker();
        public TextFieldChecker Street
        {
            get => street;
            set
            {
                // The setter writes through to userInfo.Address, so it needs Initialize to have
                // loaded a user whose Address is not null.
                SetProperty(ref street, value);
                userInfo.Address.Street = value.TextFieldValue;
            }
        }
        TextFieldChecker postalCode = new TextFieldChecker();
        public TextFieldChecker PostalCode
        {
            get => postalCode;
            set
            {
                SetProperty(ref postalCode, value);
                userInfo.Address.ZipCode = value.TextFieldValue;
            }
        }
        TextFieldChecker city = new TextFieldChecker();
        public TextFieldChecker City
        {
            get => city;
            set
            {
                SetProperty(ref city, value);
                userInfo.Address.City = value.TextFieldValue;
            }
        }
        TextFieldChecker country = new TextFieldChecker();
        public TextFieldChecker Country
        {
            get => country;
            set
            {
                SetProperty(ref country, value);
                userInfo.Address.Country = value.TextFieldValue;
            }
        }

        /// <summary>
        /// The can-execute delegate is queried again only when RaiseCanExecuteChanged is called,
        /// which Initialize and OnTextFieldChanged do.
        /// </summary>
        public MvxAsyncCommand UpdateAdresseCommand => updateAdresseCommand ?? (updateAdresseCommand = new MvxAsyncCommand(UpdateAdresseCommandExecute, UpdateAdresseCommandCanExecute));

        async Task UpdateAdresseCommandExecute()
        {
            // The local userInfo hides the field; the patch uses freshly fetched user info rather
            // than the copy loaded in Initialize.
            var userInfo = await userLogic.GetCurrentUserInfo(false);

            // Only the Id is kept from the stored address; the other members come from the text
            // fields, and a missing stored address gives a null Id.
            userInfo.Address = new Address
            {
                Id = userInfo?.Address?.Id,
                Street = Street.TextFieldValue,
                ZipCode = PostalCode.TextFieldValue,
                City = City.TextFieldValue,
                Country = Country.TextFieldValue,
            };

            var patchAddressResponse = await userLogic.PatchUserAdress(userInfo.Address);

            // On failure the screen stays open with the edited values, so the user can retry.
            if (patchAddressResponse.IsSuccess == false)
            {
                DialogHelper.ShowErrorToast(patchAddressResponse.FormattedErrorMessages);
                return;
            }

            // BoolParam(true) tells the caller the address was saved.
            await NavigationService.Close(this, new BoolParam(true));
        }

        private void OnTextFieldChanged(object sender, PropertyChangedEventArgs e)
        {
            IsValueChanged = true;
            IsCtaVisible = true;
            UpdateAdresseCommand.RaiseCanExecuteChanged();
        }        

        private bool UpdateAdresseCommandCanExecute()
        {
            // Example: three filled fields and one empty gives false whatever IsValueChanged is;
            // all four filled still needs a recorded change.
            return checkableFields.Exists(f => !f.HasValue()) == false && IsValueChanged;
        }
    }
}
