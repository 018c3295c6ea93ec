/*
 * Implements the app's navigation handler on top of the view model base. It starts the booking
 * prerequisites state machine and handles an expired session by logging out and sending the user
 * to the welcome screen. It also offers a discovery mode prompt that leads to the same screen.
 * ShouldDisplayExpiredSessionMessage is the only state it sets.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using TALNENOR.Content.Translations;
using TALNENOR.Interop.Handlers;
using TALNENOR.Interop.Logics;
using TALNENOR.ViewModels.Processes;
using TALNENOR.ViewModels.Extensions;
using TALNENOR.ViewModels.ViewModels.Base;

namespace TALNENOR.ViewModels.Helpers
{
    public class NavigationHandler : BaseViewModel, INavigationHandler
    {
        #region Dependency Injection

        /// <summary>
        /// Set to true on an expired-session redirect; nothing in this class resets it.
        /// </summary>
        public bool ShouldDisplayExpiredSessionMessage { get; set; }

        private readonly IUserLogic _userLogic;
        private readonly IUserDialogs _userDialogs;

        public NavigationHandler(IUserLogic userLogic,
                                 IUserDialogs userDialogs) : base()
        {
            _userLogic = userLogic;
            _userDialogs = userDialogs;
        }

        #endregion

        /// <summary>
        /// Opens the booking prerequisites process.
        /// </summary>
        /// <returns>BookingPrerequisites process task.</returns>
        public Task<bool> CheckBookingPrerequisitesProcess()
        {
            // A new state machine is created on each call, so no progress is kept between calls.
            // The returned bool comes from its first MoveNextAsync.
            var bookingPrequisitesProcess = new BookingPrerequisitesProcessStateMachineViewModel(_userLogic, _userDialogs);

            return bookingPrequisitesProcess.MoveNextAsync();
        }

        /// <summary>
        /// Prompt a message and reset the current user cached and server side information 
        /// </summary>
        public void HandleExpiredTokenMessage(bool redirection = true)
        {
            Console.WriteLine("HandleExpiredTokenMessage Logout");
            _userLogic.LogOut();

            if (redirection)
            {
                // Set before navigating, so it is already true when the welcome screen opens. If
                // NavigationService is null, the flag is still set but no navigation happens.
                ShouldDisplayExpiredSessionMessage = true;
                NavigationService?.Navigate<ViewModels.Onboarding.WelcomeScreenViewModel>();
            }
        }

        public void ShowDiscoveryModePopUp()
        {
            var config = new ConfirmConfig()
            {
                Title = Resources.DiscoveryModeTitle,
                Message = Resources.DiscoveryModeMessage,
                CancelText = Resources.DiscoveryMode_Answer_No,
                OkText = Resources.DiscoveryMode_Answer_Yes,
                OnAction = (isOk) =>
                {
                    if (isOk)
                    {
                        NavigationService.Navigate<ViewModels.Onboarding.WelcomeScreenViewModel>();
                    }
                }
            };

            // Confirm does not wait for an answer. Navigation happens later in OnAction, and only
            // when the user picks the yes answer.
            _userDialogs.Confirm(config);
        }
    }
}
