/*
 * Checks the booking prerequisites in a fixed order: login, phone number, address, then car. Each
 * step reads the user's data through IUserLogic. If an item is missing, the step opens the screen
 * that edits it, waits for that screen to close and checks again. A step that still fails shows an
 * alert or toast and returns false; a step that passes advances the state and calls MoveNextAsync
 * again. The whole chain therefore runs inside one awaited call.
 */
using Acr.UserDialogs;
using TALNENOR.Content.Translations;
using TALNENOR.Interop.Logics;
using TALNENOR.Models.Enum.Processes;
using TALNENOR.Models.Extensions;
using TALNENOR.ViewModels.Extensions;
using TALNENOR.ViewModels.Helpers;
using TALNENOR.ViewModels.ViewModels.Account;
using TALNENOR.ViewModels.ViewModels.Base;
using TALNENOR.ViewModels.ViewModels.Cars;
using System.Threading.Tasks;

namespace TALNENOR.ViewModels.Processes
{
    public class BookingPrerequisitesProcessStateMachineViewModel : BaseViewModel
    {
        #region Properties & Variables Declaration

        private readonly IUserLogic userLogic;
        /// <summary>
        /// Starts at the enum default and is never reset, so calling MoveNextAsync again on the
        /// same instance resumes at the step last reached instead of at the login check.
        /// </summary>
        private BookingPrerequisitesState state = default(BookingPrerequisitesState);
        private IUserDialogs dialogs;

        #endregion

        #region Constructor

        public BookingPrerequisitesProcessStateMachineViewModel(IUserLogic userLogic, IUserDialogs dialogs)
        {
            this.userLogic = userLogic;
            this.dialogs = dialogs;
        }

        #endregion

        #region Method Declarations

        /// <summary>
        /// Returns true only after the car check passes; any failing step ends the chain with false
        /// and leaves the state on that step.
        /// </summary>
        public Task<bool> MoveNextAsync()
        {
            return state switch
            {
                BookingPrerequisitesState.CheckLoggedState => CheckLoggedStateAsync(),
                BookingPrerequisitesState.CheckIfUserHasPhone => CheckIfUserHasPhone(),
                BookingPrerequisitesState.CheckIfUserHasAddress => CheckIfUserHasAddress(),
                BookingPrerequisitesState.CheckIfUserHasCar => CheckIfUserHasCar(),
                _ => throw new System.InvalidOperationException("There are no other possible states.")
            };
        }

        /// <summary>
        /// Check if the user is connected or not. Alert if not
        /// </summary>
        private async Task<bool> CheckLoggedStateAsync()
        {
            if (userLogic.IsUserLogged)
            {
                state = BookingPrerequisitesState.CheckIfUserHasPhone;
                return await MoveNextAsync();
            }
            else
            {
                // The caller is not navigated anywhere and only receives false.
                dialogs.Alert(Resources.Popup_MustBeConnected);
                return false;
            }
        }

        /// <summary>
        /// Check if the user has a phone number. Send a message if not
        /// </summary>
        private async Task<bool> CheckIfUserHasPhone()
        {
            // Called with false, so the user info held in memory is used when there is one; the
            // user info is read again after navigation to see edits.
            var userInfo = await userLogic.GetCurrentUserInfo(false);
            if (!userInfo.HasPhoneNumber())
            {
                // Waits until the informations screen closes, so the phone number is read again
                // only after any edit made there.
                await NavigationService?.Navigate<Models.Entities.Common.BoolParam, Models.Entities.Common.BoolParam>(typeof(InformationsViewModel), new Models.Entities.Common.BoolParam(true));

                userInfo = await userLogic.GetCurrentUserInfo(false);
                // Still no phone after the screen closes, so the booking stops here.
                if (!userInfo.HasPhoneNumber())
                {
                    DialogHelper.ShowErrorToast(Resources.Toast_MustHaveAPhone);
                    return false;
                }
            }

            state = BookingPrerequisitesState.CheckIfUserHasAddress;
            return await MoveNextAsync();
        }

        /// <summary>
        /// Check if the user has an adress. Send a message if not
        /// </summary>
        private async Task<bool> CheckIfUserHasAddress()
        {
            var userInfo = await userLogic.GetCurrentUserInfo(false);
            if (!userInfo.HasAddress())
            {
                await Task.Delay(10);
                // Same pattern as the phone step: open the address screen, wait for it to close,
                // then read the user info again.
                await NavigationService?.Navigate<Models.Entities.Common.BoolParam, Models.Entities.Common.BoolParam>(typeof(AddressViewModel), new Models.Entities.Common.BoolParam(true));

                userInfo = await userLogic.GetCurrentUserInfo(false);
                if (!userInfo.HasAddress())
                {
                    DialogHelper.ShowErrorToast(Resources.Toast_MustHaveAnAdress);
                    return false;
                }
            }

            state = BookingPrerequisitesState.CheckIfUserHasCar;
            return await MoveNextAsync();
        }

        /// <summary>
        /// Check if the user has a car. Send a message if not.
        /// </summary>
        private async Task<bool> CheckIfUserHasCar()
        {
            // Only the last car used is checked; a null value sends the user to the car screen
            // with an empty Car.
            var car = await userLogic.GetLastCarUsed();
            if (car == null)
            {
                await Task.Delay(10);
                var result = await NavigationService?.Navigate<Models.Entities.Cars.Car, Models.Entities.Cars.Car>(typeof(CarViewModel), new Models.Entities.Cars.Car());
                // A null result from the car screen stops the booking; any non-null result is
                // accepted without reading the car again.
                if (result == null)
                {
                    DialogHelper.ShowErrorToast(Resources.Toast_MustHaveACar);
                    return false;
                }
            }

            // All four checks passed; the state stays at the car check.
            return true;
        }

        #endregion
    }
}
