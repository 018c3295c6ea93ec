/*
 * Lists the signed-in user's payment ways, checks the one last used, and lets the user switch to
 * another, which is then cached as the last used payment. PaymentItemViewModel wraps a PaymentWay
 * with a checked flag; Initialize builds the items and marks the match by Id, and
 * ItemClickCommandExecute moves the check and stores the new choice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TALNENOR.Interop.Handlers;
using TALNENOR.Interop.Logics;
using TALNENOR.Models.Common;
using TALNENOR.Models.Entities.Account;
using TALNENOR.ViewModels.Extensions;
using TALNENOR.ViewModels.ViewModels.Base;
using Ikotools.Shared.Mvvm.Extensions;
using MvvmCross;
using MvvmCross.Commands;

namespace TALNENOR.ViewModels.ViewModels.Account
{
    public class PaymentItemViewModel : BaseEntityViewModel<PaymentWay>
    {
        private bool isChecked;

        public bool IsChecked
        {
            get => isChecked;
            set => SetProperty(ref isChecked, value);
        }
    }
    public class PaymentModeViewModel : BaseViewModel
    {
        private MvxAsyncCommand<PaymentItemViewModel> itemClickCommand;

        /// <summary>
        /// The payment currently shown as checked; clicks are compared with it by Id.
        /// </summary>
        private PaymentWay currentSelectedPayment;
        private List<PaymentItemViewModel> items;
        private readonly IUserLogic userLogic;
        private UserInfo userInfo;

        public List<PaymentItemViewModel> Items
        {
            get => items;
            set =>SetProperty(ref items, value);
        }

        public MvxAsyncCommand<PaymentItemViewModel> ItemClickCommand
        {
            get
            {
                itemClickCommand ??= new MvxAsyncCommand<PaymentItemViewModel>(ItemClickCommandExecute);
                return itemClickCommand;
            }
        }

        public PaymentModeViewModel(IUserLogic userLogic)
        {
            this.userLogic = userLogic;
        }
        public override async Task Initialize()
        {
            await base.Initialize();

            using (StartBusyContext())
            {
                userInfo = await userLogic?.GetCurrentUserInfo(true);

                if (userInfo != null)
                {
                    // With no payment ways this is null and Items ends up null.
                    List<PaymentItemViewModel> paymentsVm = userInfo.PaymentWays?.ToViewModels<PaymentWay, PaymentItemViewModel>();
                    if (paymentsVm?.Count > 0)
                    {
                        currentSelectedPayment = await userLogic.GetLastPaymentUsed();
                        // Matched by Id; when the last used payment is missing or absent from the
                        // list, no item is checked.
                        PaymentItemViewModel selectedPaymentItemVM = paymentsVm.FirstOrDefault(c => c.Model?.Id == currentSelectedPayment?.Id);
                        if(selectedPaymentItemVM != null)
                        {
                            selectedPaymentItemVM.IsChecked = true;
                        }
                    }
                    this.Items = paymentsVm;
                }
            }
        }

        private async Task ItemClickCommandExecute(PaymentItemViewModel paymentItemVM)
        {
            // A click does nothing when no payment is selected yet or the same one is clicked,
            // e.g. current Id 3 and click Id 3 is ignored, while click Id 5 moves the selection.
            if(currentSelectedPayment != null && currentSelectedPayment.Id != paymentItemVM.Model.Id)
            {
                using (StartBusyContext())
                {
                    this.Items.ForEach(i => i.IsChecked = false);

                    // All items were just unchecked, so this toggle always leaves the clicked item
                    // checked.
                    paymentItemVM.IsChecked = !paymentItemVM.IsChecked;

                    currentSelectedPayment = paymentItemVM.Model;

                    await userLogic.CacheLastPaymentUsed(paymentItemVM.Model);
                }
            }
        }
    }
}
