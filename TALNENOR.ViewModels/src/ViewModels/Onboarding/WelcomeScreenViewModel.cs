/*
 * Shows the welcome screen for signed-out or offline users, along with the user's current or next
 * cached booking. It resolves the user id and a connectivity helper. RefreshCurrentBooking picks a
 * booking from the two cache lists, fills the date and hour labels, and arms a single static
 * timer. That timer calls RefreshCurrentBooking again when the booking starts or ends, so the
 * displayed state moves from upcoming to in progress to the next booking. Computed properties
 * depend on CurrentBooking and HasInternet, and their setters raise change notifications for them.
 * ViewDestroy drops the connectivity subscription and the timer.
 */
using TALNENOR.Content.Translations;
using TALNENOR.Interop.Handlers;
using TALNENOR.Interop.Logics;
using TALNENOR.Models.Entities.Booking;
using TALNENOR.Models.Enum;
using TALNENOR.ViewModels.Helpers;
using TALNENOR.ViewModels.ViewModels.Bluetooth;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Presenters.Hints;
using MvvmCross.ViewModels;
using MvvmCross.WeakSubscription;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace TALNENOR.ViewModels.ViewModels.Onboarding
{
    public class WelcomeScreenViewModel : Base.BaseViewModel
    {
        /// <summary>
        /// Static, so one timer is shared by every instance. StartTimer and StopTimer only touch it
        /// on the main thread.
        /// </summary>
        private static System.Timers.Timer CheckBookingTimer;

        /// <summary>
        /// In seconds; the offline reload path waits 1 * 1000 = 1000 ms before clearing
        /// IsLookingForInternet.
        /// </summary>
        private const short FakeWaitInternetTimeInSecond = 1;

        private MvxAsyncCommand goToLoginScreenCommand;

        private MvxAsyncCommand goToCreateAccountCommand;

        private MvxAsyncCommand goToConnectToBornCommand;

        private MvxAsyncCommand goToReloadCheckInternetCommand;

        /// <summary>
        /// Weak subscription to the helper's HasInternet; ViewDestroy disposes it.
        /// </summary>
        private MvxNotifyPropertyChangedEventSubscription connectivityChangedToken;

        private INavigationHandler navigationHandler;

        private IConnectivityHelper connectivityHelper;

        private IUserLogic userLogic;

        /// <summary>
        /// Chosen by RefreshCurrentBooking; null means no booking to show.
        /// </summary>
        private BookingPreview currentBooking;

        /// <summary>
        /// FB user id used as the cache identifier when reading booking lists; empty means bookings
        /// are never read.
        /// </summary>
        private string userIdentifier;

        private bool hasInternet;

        private string dateLabel;

        private string hoursLabel;

        private bool isLookingForInternet;

        /// <summary>
        /// Message priority: a booking in progress first, then any booking, and otherwise the
        /// generic no-internet text.
        /// </summary>
        public string NoInternetText
        {
            get
            {
                if (this.IsBookingInProgress)
                {
                    return Resources.OnboardingWelcome_Label_No_Internet_Booking_In_Progress;
                }

                if (CurrentBooking != null)
                {
                    return Resources.OnboardingWelcome_Label_No_Internet_Booking;
                }

                return Resources.WelcomeScreen_NoInternet_Booking;
            }
        }

        /// <summary>
        /// ShowNoInternetBookingView depends on this value, so its change is raised too.
        /// </summary>
        public bool HasInternet
        {
            get => hasInternet;
            set
            {
                SetProperty(ref hasInternet, value);
                RaisePropertyChanged(() => ShowNoInternetBookingView);
            }
        }
        public bool IsLookingForInternet
        {
            get => isLookingForInternet;
            set => SetProperty(ref isLookingForInternet, value);
        }

        /// <summary>
        /// True only when offline and a booking is selected.
        /// </summary>
        public bool ShowNoInternetBookingView => !HasInternet && CurrentBooking != null;

        /// <summary>
        /// Every computed property derived from the booking is raised here, because none of them
        /// has its own backing field.
        /// </summary>
        public BookingPreview CurrentBooking
        {
            get => currentBooking;
            set
            {
                SetProperty(ref currentBooking, value);
                RaisePropertyChanged(() => ShowNoInternetBookingView);
                RaisePropertyChanged(() => BorneNumberLabel);
                RaisePropertyChanged(() => IsBookingInProgress);
                RaisePropertyChanged(() => NoInternetText);
            }
        }

        /// <summary>
        /// False when CurrentBooking is null, since the null-conditional comparison yields false.
        /// </summary>
        public bool IsBookingInProgress => this.CurrentBooking?.Status == BookingStatus.InProgress;

        public string BorneNumberLabel
        {
            get
            {
                if (this.IsBookingInProgress)
                {
                    return Resources.OnboardingWelcome_Label_Booking_In_Progress;
                }

                // With no booking this is null.
                return this.CurrentBooking?.StationPublicId;
            }
        }
        public string DateLabel
        {
            get => dateLabel;
            set => SetProperty(ref dateLabel, value);
        }
        public string HoursLabel
        {
            get => hoursLabel;
            set => SetProperty(ref hoursLabel, value);
        }

        public WelcomeScreenViewModel(INavigationHandler navigationHandler, IUserLogic userLogic)
        {
            this.navigationHandler = navigationHandler;
            this.userLogic = userLogic;

        }

        public MvxAsyncCommand GoToLoginScreenCommand => goToLoginScreenCommand ?? (goToLoginScreenCommand = new MvxAsyncCommand(GoToLoginScreenCommandExecute));

        public MvxAsyncCommand GoToCreateAccountCommand => goToCreateAccountCommand ?? (goToCreateAccountCommand = new MvxAsyncCommand(GoToCreateAccountCommandExecute));

        public MvxAsyncCommand GoToConnectToBornCommand => goToConnectToBornCommand ?? (goToConnectToBornCommand = new MvxAsyncCommand(GoToConnectToBornCommandExecute));

        public MvxAsyncCommand GoToReloadCheckInternetCommand => goToReloadCheckInternetCommand ?? (goToReloadCheckInternetCommand = new MvxAsyncCommand(GoToReloadCheckInternetCommandExecute));

        #region LifeCycle

        /// <summary>
        /// The user id comes from IUserLogic, or from the cache if that is empty. Only in the cache
        /// case is it pushed to CacheHandler.UserIdentifier here.
        /// </summary>
        public override async Task Initialize()
        {
            await base.Initialize();

            this.userIdentifier = this.userLogic?.FBUserId;

            if (string.IsNullOrEmpty(this.userIdentifier))
            {
                this.userIdentifier = await CacheHandler.Get<string>(CacheKeys.FBId);

                // NOTE : need to wait for Id to be correct before fetching cache data
                CacheHandler.UserIdentifier = this.userIdentifier;
            }

            // The helper is optional. Without it HasInternet stays false, so ViewAppeared never
            // auto-navigates, and RefreshBookingIfNeeded only reports a diagnostic.
            if (Mvx.IoCProvider.TryResolve(out IConnectivityHelper connectivityHelper))
            {
                this.connectivityHelper = connectivityHelper;

                this.HasInternet = connectivityHelper.HasInternet;

                this.connectivityChangedToken = this.connectivityHelper.WeakSubscribe(nameof(this.connectivityHelper.HasInternet), this.OnConnectivityChanged);

            }

            // Not awaited, so Initialize completes before the booking is read from cache.
            this.RefreshCurrentBooking();
        }

        /// <summary>
        /// Runs each time the view appears. The expired-session toast is shown once and its flag
        /// cleared.
        /// </summary>
        public override async void ViewAppeared()
        {
            base.ViewAppeared();

            if (this.navigationHandler != null && this.navigationHandler.ShouldDisplayExpiredSessionMessage)
            {
                DialogHelper.ShowErrorToast(Resources.ExpiredToken_Toast_Message);
                this.navigationHandler.ShouldDisplayExpiredSessionMessage = false;
            }

            if (!this.HasInternet)
            {
                // do not try to navigate to main view as I should have no internet to login
                return;
            }

            // A non-null FB user id is treated as logged in, sending the user straight to
            // MainViewModel; exceptions from navigation are only logged.
            try
            {
                // must check for fb id as it is used
                if (this.userLogic.FBUserId != null)
                {
                    //logged so navigate to main
                    System.Console.WriteLine("[Error] WelcomeScreenViewModel Logged so navigate to MainViewModel");
                    await NavigationService?.Navigate<Home.MainViewModel>();
                }
                else
                {
                    // should probably never happen
                    System.Console.WriteLine("[Warning] WelcomeScreenViewModel LoadContent AuthHandler user not logged in");
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e);
            }
        }

        /// <summary>
        /// Public entry point for outside callers. It does nothing but report when the connectivity
        /// helper was never resolved.
        /// </summary>
        public void RefreshBookingIfNeeded()
        {
            if (this.connectivityHelper == null)
            {
                if (Mvx.IoCProvider.TryResolve(out IDiagnosticsHandler diagnosticsHandler))
                {
                    // Account has been reset so connectivityHelper has logged out 
                    // related to issue #3875352446
                    string message = $"{nameof(WelcomeScreenViewModel)}" +
                        $" {nameof(this.RefreshBookingIfNeeded)}" +
                        $" this.{nameof(this.connectivityHelper)} is null." +
                        $"Related to issue #3875352446u. Ignore Refresh";
                    NullReferenceException exception = new NullReferenceException(message);

                    diagnosticsHandler.HandleError(exception, null);
                }

                return;
            }

            // The cached booking is re-read only while offline; when online this call does
            // nothing.
            if (!this.connectivityHelper.HasInternet)
            {
                // only try to refresh booking before the connectivity is lost
                this.RefreshCurrentBooking();
            }
        }

        /// <summary>
        /// Stopping the timer here also unhooks this instance's Elapsed handler from the static
        /// timer.
        /// </summary>
        public override void ViewDestroy(bool viewFinishing = true)
        {
            this.connectivityChangedToken?.Dispose();
            this.connectivityChangedToken = null;

            // The static timer holds this view model's handler, so it goes with the screen.
            this.StopTimer();

            base.ViewDestroy(viewFinishing);
        }
        #endregion


        private Task GoToLoginScreenCommandExecute()
        {
            return NavigationService.Navigate<LoginViewModel>();
        }

        private Task GoToCreateAccountCommandExecute()
        {
            return NavigationService.Navigate<CreateAccountViewModel>();
        }

        private Task GoToConnectToBornCommandExecute()
        {
            // Passes CurrentBooking to the pairing screen, which may be null.
            return NavigationService.Navigate<BlePairingViewModel,BookingPreview>(this.CurrentBooking);
        }

        /// <summary>
        /// When the helper reports internet, this restarts the flow through the splash screen. That
        /// is the only way back from the offline state here, since OnConnectivityChanged ignores
        /// regained connectivity.
        /// </summary>
        private async Task GoToReloadCheckInternetCommandExecute()
        {
            this.IsLookingForInternet = true;

            if (this.connectivityHelper?.HasInternet == true)
            {
                // Has internet
                this.IsLookingForInternet = false;
                await NavigationService?.ChangePresentation(new MvxClosePresentationHint(this));
                await NavigationService?.Navigate<SplashscreenViewModel>();
            }
            else
            { 
                // Keeps the searching state visible for one second before reporting that nothing
                // changed.
                await Task.Delay(FakeWaitInternetTimeInSecond * 1000);
                this.IsLookingForInternet = false;
            }
        }

        private void OnConnectivityChanged(object sender, PropertyChangedEventArgs e)
        {
            System.Console.WriteLine($"OnConnectivityChanged HasInternet {this.connectivityHelper.HasInternet}");

            // Only a loss of connectivity is copied to HasInternet. Regaining it leaves
            // HasInternet false until the user reloads.
            if (!this.connectivityHelper.HasInternet)
            {
                this.HasInternet = this.connectivityHelper.HasInternet;
            }
        }

        /// <summary>
        /// Elapsed runs on a thread-pool thread and starts a fresh refresh, which stops and
        /// replaces the timer.
        /// </summary>
        private void RaiseCheckingTimerEvent(Object source, EventArgs e)
        {
            Console.WriteLine($"RaiseCheckingEndBookingTimerEvent {DateTime.Now}");

            this.RefreshCurrentBooking();
        }

        /// <summary>
        /// Choose current booking
        ///  > if a an already started booking => Take it as the current one
        ///  > else take the booking with the lowest delta if isnot finished as the current one
        /// </summary>
        private async Task RefreshCurrentBooking()
        {
            // Any pending timer is cleared first, so a refresh never leaves an old trigger running
            // beside the new one.
            await this.StopTimer();

            // With no user identifier the cache is not read, and whatever CurrentBooking already
            // holds goes on to the label and timer step.
            if (!string.IsNullOrEmpty(this.userIdentifier))
            {

                // Cleared up front, so the search below starts from nothing.
                this.CurrentBooking = null;
                CacheHandler.UserIdentifier = this.userIdentifier;

                // get the booking in progress
                List<BookingPreview> ongoingBooking = await CacheHandler.Get<List<BookingPreview>>(CacheKeys.UserBookings);

                // Only the first entry of the ongoing list is considered. It is taken only if now
                // lies between its parsed start and end, and its stored Status is kept as is.
                if (ongoingBooking?.Count > 0)
                {
                    // there should no be two booking in same time
                    BookingPreview booking = ongoingBooking.FirstOrDefault();

                    if (booking != null && DateHelper.TryParseDateTimeLocalKind(booking.StartDate, out DateTime startDateTime) && DateHelper.TryParseDateTimeLocalKind(booking.EndDate, out DateTime endDateTime) && DateTime.Now >= startDateTime && DateTime.Now <= endDateTime)
                    {
                        this.CurrentBooking = booking;
                    }
                }

             
                // Upcoming list: a booking whose window contains now is marked InProgress and
                // taken. Otherwise, among bookings not yet ended, the earliest start wins.
                // Example: at 10:00, with A from 12:00 to 13:00 and B from 11:00 to 12:00, B is
                // kept. Bookings with unparsable dates or a past end are skipped.
                if (this.CurrentBooking == null)
                {
                    // if no ongoing booking get the closest booking in cache that isnot finished
                    List<BookingPreview> upcomingBooking = await CacheHandler.Get<List<BookingPreview>>(CacheKeys.ComingSoonUserBookings);

                    if (upcomingBooking?.Count > 0)
                    {
                        foreach (BookingPreview bookingPreview in upcomingBooking)
                        {
                            if (bookingPreview != null && DateHelper.TryParseDateTimeLocalKind(bookingPreview.StartDate, out DateTime startDateTime) && DateHelper.TryParseDateTimeLocalKind(bookingPreview.EndDate, out DateTime endDateTime))
                            {

                                if (DateTime.Now >= startDateTime && DateTime.Now <= endDateTime)
                                {
                                    bookingPreview.Status = BookingStatus.InProgress;
                                    this.CurrentBooking = bookingPreview;
                                }
                                else if (DateTime.Now <= endDateTime)
                                {
                                    if (this.CurrentBooking == null)
                                    {
                                        this.CurrentBooking = bookingPreview;
                                    }
                                    else
                                    {
                                        // If the held booking's start cannot be parsed, it stays
                                        // selected.
                                        if (DateHelper.TryParseDateTimeLocalKind(this.CurrentBooking.StartDate, out DateTime currentStartDateTime))
                                        {
                                            if (startDateTime < currentStartDateTime)
                                            {
                                                this.CurrentBooking = bookingPreview;
                                            }
                                        }
                                    }
                                }
                            }

                            // An in-progress booking ends the scan, so later entries cannot
                            // replace it.
                            if (this.CurrentBooking != null && this.CurrentBooking.Status == BookingStatus.InProgress)
                            {
                                // one is ongoing so stop searching
                                break;
                            }
                        }
                    }
                }
            }

            // Labels are only set when both dates parse; otherwise they keep their previous text.
            if (this.CurrentBooking != null)
            {
                if (DateHelper.TryParseDateTimeLocalKind(this.CurrentBooking.EndDate, out DateTime endDateTime) && DateHelper.TryParseDateTimeLocalKind(this.CurrentBooking.StartDate, out DateTime startDateTime))
                {
                    // initiation label
                    this.DateLabel = startDateTime.ToString("D");
                    this.HoursLabel = String.Format(Resources.Booking_Cell_Hours, startDateTime.ToString("t"), endDateTime.ToString("t"));
                }

                // The timer targets the next state change: the start for a ToComeUp booking, the
                // end for an InProgress one. Any other status, or an unparsable date, clears the
                // booking.
                if (((this.CurrentBooking.Status == BookingStatus.ToComeUp) && DateHelper.TryParseDateTimeLocalKind(this.CurrentBooking.StartDate, out DateTime triggerDate)) ||
                    ((this.CurrentBooking.Status == BookingStatus.InProgress) && DateHelper.TryParseDateTimeLocalKind(this.CurrentBooking.EndDate, out triggerDate)))
                {
                    TimeSpan delta = triggerDate.Subtract(DateTime.Now);

                    // A trigger already in the past leaves the booking shown with no timer.
                    // Example: a ToComeUp booking whose start has passed.
                    if (delta.TotalMilliseconds < 0)
                    {
                        Console.WriteLine($"RefreshCurrentBooking negative delta {delta.TotalMilliseconds}");
                        return;
                    }

                    // Adds 5 seconds so that now is past the boundary when the refresh runs.
                    // Example: start 14:00, now 13:30 gives 1,800,000 ms plus 5000, so it fires at
                    // 14:00:05. A timer waits at most Int32.MaxValue ms (about 24.8 days); the
                    // refresh then sets the next one.
                    StartTimer(Math.Min(delta.TotalMilliseconds + 5000, int.MaxValue), triggerDate);
                }
                else
                {
                    // Setting null here also raises the dependent properties so the view hides the
                    // booking.
                    Console.WriteLine("Error RefreshCurrentBooking trigger configuration");
                    this.CurrentBooking = null;
                }
            }
            else
            {
                // to reset label
                this.CurrentBooking = null;
            }
        }

        /// <summary>
        /// Runs on the main thread, replacing any timer left in the static field.
        /// </summary>
        private Task StartTimer(double interval, DateTime triggerDateTime)
        {
            return MainThread.InvokeOnMainThreadAsync(() =>
            {
                // AutoReset defaults to true, but the first Elapsed event runs a refresh that
                // stops and replaces this timer. A timer that another refresh started meanwhile
                // is stopped before it is replaced.
                CheckBookingTimer?.Stop();
                CheckBookingTimer = new System.Timers.Timer(interval);
                CheckBookingTimer.Elapsed += RaiseCheckingTimerEvent;
                CheckBookingTimer.Start();

                Console.WriteLine($"RefreshCurrentBooking CheckTimer started for booking {this.CurrentBooking.Id} triggered at {triggerDateTime}");
            });
        }

        /// <summary>
        /// Unhooks the handler before stopping, so a tick already queued does not start another
        /// refresh. The null assignment lets StartTimer and later calls see that no timer is
        /// pending.
        /// </summary>
        private Task StopTimer()
        {
            return MainThread.InvokeOnMainThreadAsync(() =>
            {
                if (CheckBookingTimer != null)
                {
                    CheckBookingTimer.Elapsed -= RaiseCheckingTimerEvent;
                    CheckBookingTimer.Stop();
                    CheckBookingTimer = null;

                    Console.WriteLine("RefreshCurrentBooking CheckBookingEndTimer stopped");
                }
            });
        }
    }
}
