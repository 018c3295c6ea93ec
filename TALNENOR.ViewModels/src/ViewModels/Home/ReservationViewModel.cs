/*
 * Backs a reservations screen with two tabs, one for bookings still to come (pending plus
 * upcoming) and one for passed bookings. LoadContent fetches passed, pending and to-come-up
 * bookings through userLogic, and it merges pending and to-come-up into one list. It asks
 * userLogic to rebuild its cached lists when the server returns ids the cache lacks. Three
 * BookingParameters objects keep the paging state for each status and are changed in place by
 * LoadMoreReservations. A BookingDoneMessage subscription made in Initialize reloads the content,
 * and ClickBookingCommand publishes that message after a detail screen reports a change.
 */
#region


using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using TALNENOR.Interop.Logics;
using TALNENOR.Models.Entities.Booking;
using TALNENOR.Models.Entities.Booking.Parameters;
using TALNENOR.Models.Entities.Common;
using TALNENOR.Models.Enum;
using TALNENOR.Models.Messages;
using TALNENOR.ViewModels.Extensions;
using TALNENOR.ViewModels.Helpers;
using TALNENOR.ViewModels.ViewModels.Base;
using TALNENOR.ViewModels.ViewModels.Booking;
using TALNENOR.ViewModels.ViewModels.Common;
using TALNENOR.ViewModels.ViewModels.Common.Modal;
using Ikotools.Shared.Mvvm.Extensions;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.IoC;
using MvvmCross.Plugin.Messenger;

#endregion


namespace TALNENOR.ViewModels.ViewModels.Home
{
    public class ReservationViewModel : BaseViewModel, IManualLoadingViewModel, IExtendBooking
    {
        /// <summary>
        /// Page size given to each of the three BookingParameters objects below.
        /// </summary>
        private const int PageSize = 20;

        /// <summary>
        /// Source of the booking requests, the login state and the cached PendingBookings and
        /// ToComeBookings lists used to decide when to refresh.
        /// </summary>
        private readonly IUserLogic userLogic;

        /// <summary>
        /// Holds pending and to-come-up items in one list, pending first, shown on the not-passed
        /// tab.
        /// </summary>
        private List<ReservationItemViewModel> toComeUpBookings;
        private List<ReservationItemViewModel> passedBookings;
        private MvxAsyncCommand<ReservationItemViewModel> clickBookingCommand;
        /// <summary>
        /// Selects the tab; HasReservation reads it to pick which list to test.
        /// </summary>
        private bool isPassedBooking;
        private MvxCommand pendingCommand;
        private MvxCommand toComeUpCommand;
        private MvxCommand passedCommand;
        private MvxCommand noReservationCommand;
        private MvxAsyncCommand loadMoreItemsCommand;

        private BookingPreview extendBookingContext;

        private MvxAsyncCommand extendBookingCommand;
        /// <summary>
        /// Kept in a field so the subscription stays alive and ViewDestroy can remove it.
        /// </summary>
        private MvxSubscriptionToken bookingDoneSubscriptionToken;
        private bool isRefreshing;
        private MvxAsyncCommand refreshPendingBookingIfNeededCommand;
        private IMvxAsyncCommand refreshCommand;

        private bool shouldDisplayExtendBookingLayer;

        private bool isRefreshingOld;
        private IMvxAsyncCommand refreshOldCommand;

        /// <summary>
        /// Each command is built on first access; ??= returns the same instance afterwards.
        /// </summary>
        public MvxCommand PendingCommand
        {
            get
            {
                return pendingCommand ??= new MvxCommand(PendingCommandExecute);
            }
        }

        public MvxCommand ToComeUpCommand
        {
            get
            {
                return toComeUpCommand ??= new MvxCommand(ToComeUpCommandExecute);
            }
        }

        public MvxCommand PassedCommand
        {
            get
            {
                return passedCommand ??= new MvxCommand(PassedCommandExecute);
            }
        }

        public MvxCommand NoReservationCommand
        {
            get
            {
                return noReservationCommand ??= new MvxCommand(NoReservationCommandExecute);
            }
        }

        public MvxAsyncCommand LoadMoreItemsCommand =>
            loadMoreItemsCommand ??= new MvxAsyncCommand(LoadMoreItemsCommandExecute);

        public MvxAsyncCommand ExtendBookingCommand =>
            extendBookingCommand ??= new MvxAsyncCommand(ExtendBookingCommandExecute);

        public IMvxAsyncCommand RefreshCommand =>
            refreshCommand ??= new MvxAsyncCommand(RefreshCommandExecute);

        public MvxAsyncCommand RefreshPendingBookingIfNeededCommand =>
            refreshPendingBookingIfNeededCommand ??= new MvxAsyncCommand(RefreshPendingBookingIfNeededCommandExecute);

        public IMvxAsyncCommand RefreshOldCommand =>
            refreshOldCommand ??= new MvxAsyncCommand(RefreshOldCommandExecute);

        public virtual bool IsRefreshing
        {
            get => isRefreshing;
            set => SetProperty(ref isRefreshing, value);
        }

        public virtual bool IsRefreshingOld
        {
            get => isRefreshingOld;
            set => SetProperty(ref isRefreshingOld, value);
        }

        /// <summary>
        /// The setter raises a change even when the same preview is set again.
        /// </summary>
        public BookingPreview ExtendBookingContext
        {
            get => extendBookingContext;
            set
            {
                extendBookingContext = value;
                RaisePropertyChanged(() => ExtendBookingContext);
            }
        }

        /// <summary>
        /// IsNotPassedBooking is derived, so it is raised here too; HasReservation is not, so the
        /// tab commands raise it themselves.
        /// </summary>
        public bool IsPassedBooking
        {
            get => isPassedBooking;
            set
            {
                SetProperty(ref isPassedBooking, value);
                RaisePropertyChanged(() => IsNotPassedBooking);
            }
        }

        /// <summary>
        /// Each parameters object keeps its own page index between calls, and its OrderStatus
        /// carries the status filter for that list.
        /// </summary>
        private BookingParameters bookingParametersPending = new BookingParameters(PageSize)
        {
            OrderStatus = "pending"
        };

        private BookingParameters bookingParametersToComeUp = new BookingParameters(PageSize)
        {
            OrderStatus = "to come up"
        };

        private BookingParameters bookingParametersPassed = new BookingParameters(PageSize)
        {
            OrderStatus = "finished"
        };

        /// <summary>
        /// A null list counts as empty because a null Count is not greater than 0. For example, on
        /// the passed tab with PassedBookings null it returns false, and on the other tab with
        /// three items it returns true.
        /// </summary>
        public bool HasReservation
        {
            get
            {
                if (IsPassedBooking && passedBookings?.Count > 0)
                {
                    return true;
                }
                if (IsNotPassedBooking && toComeUpBookings?.Count > 0)
                {
                    return true;
                }

                return false;
            }
        }

        public bool IsNotPassedBooking => !IsPassedBooking;

        public List<ReservationItemViewModel> ToComeUpBookings
        {
            get => toComeUpBookings;
            set => SetProperty(ref toComeUpBookings, value);
        }

        public List<ReservationItemViewModel> PassedBookings
        {
            get => passedBookings;
            set => SetProperty(ref passedBookings, value);
        }

        public MvxAsyncCommand<ReservationItemViewModel> ClickBookingCommand =>
            clickBookingCommand ??= new MvxAsyncCommand<ReservationItemViewModel>(ClickBookingCommandExecute);

        /// <summary>
        /// Same object as ExtendBookingContext, exposed through the IExtendBooking contract.
        /// </summary>
        public BookingPreview BookingInfo => ExtendBookingContext;

        public bool ShouldDisplayExtendBookingLayer
        {
            get => shouldDisplayExtendBookingLayer;
            set => SetProperty(ref shouldDisplayExtendBookingLayer, value);
        }

        public ReservationViewModel(IUserLogic userLogic)
        {
            this.userLogic = userLogic;
        }

        /// <summary>
        /// The busy context is disposed when LoadContent finishes or throws.
        /// </summary>
        public async Task Load()
        {
            using (StartBusyContext())
            {
                await LoadContent();
            }
        }

        /// <summary>
        /// Only stores the preview; ExtendBookingCommand later hands it to BookingViewModel.
        /// </summary>
        public void OpenExtendBooking(BookingPreview bookingPreview)
        {
            ExtendBookingContext = bookingPreview;
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            // Unsubscribe before the base teardown, only when the screen goes for good: Initialize
            // does not run again for a view that comes back. Clearing the field leaves nothing to
            // dispose on a later call.
            if (viewFinishing && bookingDoneSubscriptionToken != null)
            {
                Mvx.IoCProvider.Resolve<IMvxMessenger>().Unsubscribe<BookingDoneMessage>(bookingDoneSubscriptionToken);
                bookingDoneSubscriptionToken?.Dispose();
                bookingDoneSubscriptionToken = null;
            }
            base.ViewDestroy(viewFinishing);
        }

        /// <summary>
        /// Subscribed here and removed in ViewDestroy, so each Initialize should be paired with a
        /// finishing ViewDestroy.
        /// </summary>
        public override Task Initialize()
        {
            var messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            bookingDoneSubscriptionToken =
                messenger.Subscribe<BookingDoneMessage>(BookingDoneMessageReceived);
            return base.Initialize();
        }

        /// <summary>
        /// Requests the passed list at whatever page index bookingParametersPassed currently holds
        /// and replaces PassedBookings with it. A null Parkings list sets PassedBookings to null.
        /// </summary>
        private async Task LoadOldBookings()
        {
            var oldBookingResponse = await userLogic.GetBookings(bookingParametersPassed);
            if (oldBookingResponse.IsSuccess)
            {
                var pastBookingsPreview = oldBookingResponse.Results.Parkings;
                PassedBookings = pastBookingsPreview?.ToViewModels<BookingPreview, ReservationItemViewModel>();
            }
            else
            {
                oldBookingResponse.HandleGenericErrors();
            }
        }

        /// <summary>
        /// Does nothing when no user is logged in. The order is passed (unless notLoadPassed), then
        /// pending, then to-come-up, which puts the pending items first in the merged list.
        /// </summary>
        private async Task LoadContent(bool notLoadPassed = false)
        {
            if (userLogic.IsUserLogged)
            {
                var localToComeUpBookings = new List<ReservationItemViewModel>();

                if (!notLoadPassed)
                {
                    await LoadOldBookings();
                }

                // A failed response is passed to HandleGenericErrors and the merge continues with
                // the to-come-up request.
                var pendingBookingResponse = await userLogic.GetBookings(bookingParametersPending);
                if (pendingBookingResponse.IsSuccess)
                {
                    if (pendingBookingResponse.Results?.Parkings != null)
                    {
                        var preview = pendingBookingResponse.Results?.Parkings
                          .ToViewModels<BookingPreview, ReservationItemViewModel>();
                        if (preview != null)
                        {
                            localToComeUpBookings.AddRange(preview);

                            //refresh CACHE
                            var serverIds = preview.Select(x => x.Model.Id).ToList();
                            //current device
                            var cachedIds = userLogic.PendingBookings.Select(b => b.Id);

                            // Rebuilds the cache when the server holds an id the device lacks, or
                            // when both are empty. With server ids [5, 7] and cache [5], 7 is
                            // missing, so it refreshes. With server [5] and cache [5, 9], it does
                            // not. With both empty, it refreshes. cachedIds is re-enumerated for
                            // each server id.
                            if (serverIds.Any(id => !cachedIds.Contains(id))
                                || serverIds.Count == 0 && cachedIds.Count() == 0)
                            {
                                // With ConfigureAwait(false), the rest of LoadContent may continue
                                // without the captured synchronization context, including the
                                // later property assignments.
                                await userLogic.RefreshBookingsLists().ConfigureAwait(false);
                            }
                        }
                    }
                }
                else
                {
                    pendingBookingResponse.HandleGenericErrors();
                }

                // Same pattern as the pending request, checked against ToComeBookings, so one load
                // may call RefreshBookingsLists twice.
                var ToComeUpBookingResponse = await userLogic.GetBookings(bookingParametersToComeUp);

                if (ToComeUpBookingResponse.IsSuccess)
                {
                    if (ToComeUpBookingResponse.Results?.Parkings != null)
                    {
                        var toComeUpBookingsPreview = ToComeUpBookingResponse.Results?.Parkings?.ToViewModels<BookingPreview, ReservationItemViewModel>();
                        if (toComeUpBookingsPreview != null)
                        {

                            localToComeUpBookings.AddRange(toComeUpBookingsPreview);

                            //refresh CACHE
                            var serverIds = toComeUpBookingsPreview.Select(x => x.Model.Id).ToList();
                            var cachedIds = userLogic.ToComeBookings.Select(b => b.Id);

                            if (serverIds.Any(id => !cachedIds.Contains(id))
                                || serverIds.Count == 0 && cachedIds.Count() == 0)
                            {
                                await userLogic.RefreshBookingsLists().ConfigureAwait(false);
                            }
                        }
                    }
                }
                else
                {
                    ToComeUpBookingResponse.HandleGenericErrors();
                }

                // Each item gets this view model as Parent before the list is published.
                localToComeUpBookings.ForEachItem(i => i.Parent = this);
                
                ToComeUpBookings = localToComeUpBookings;

                // HasReservation depends on list contents, which the ToComeUpBookings setter does
                // not report, so it is raised explicitly.
                await RaisePropertyChanged(() => HasReservation);
            }
        }

        /// <summary>
        /// Handlers from the messenger return void, so the method is async void. The empty catch
        /// keeps an exception from escaping it, since an async void method has no task to carry the
        /// exception.
        /// </summary>
        private async void BookingDoneMessageReceived(BookingDoneMessage message)
        {
            try
            {
                await Load();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Null until the first return from a detail screen, then the flag that screen reported.
        /// </summary>
        private bool? needRefreshWhenBackFromDetail;
        /// <summary>
        /// Runs only when not busy, so overlapping calls are dropped. With incremental false,
        /// paging starts again from the first page. The fetched page always replaces the shown
        /// list, after the pending bookings in the to-come-up list.
        /// </summary>
        private async Task LoadMoreReservations(bool incremental = false)
        {
            if (IsNotBusy)
            {
                IsBusy = true;
                if (isPassedBooking)
                {
                    if (!incremental)
                    {
                        bookingParametersPassed.ResetIndexes();
                    }
                    // The index is advanced before every request, including the first one after a
                    // reset.
                    bookingParametersPassed.GoToNextIndexes();
                    // The passed tab replaces PassedBookings outright and does not set Parent on
                    // the new items.
                    var oldBookingResponse = await userLogic.GetBookings(bookingParametersPassed);
                    if (oldBookingResponse.IsSuccess)
                    {
                        var pastBookingsPreview = oldBookingResponse.Results.Parkings;
                        PassedBookings =
                          pastBookingsPreview?.ToViewModels<BookingPreview, ReservationItemViewModel>();
                    }
                    else
                    {
                        oldBookingResponse.HandleGenericErrors();
                    }
                }
                else
                {

                    if (!incremental)
                    {

                        bookingParametersToComeUp.ResetIndexes();
                    }

                    bookingParametersToComeUp.GoToNextIndexes();

                    var response = await userLogic.GetBookings(bookingParametersToComeUp);
                    if (response.IsSuccess)
                    {
                        // The new page replaces the to-come-up bookings; the pending bookings
                        // loaded by LoadContent stay first, and every item gets this parent.
                        var toComeUpBookingsPreview = response.Results?.Parkings?.ToViewModels<BookingPreview, ReservationItemViewModel>();
                        var localToComeUpBookings = toComeUpBookings?.Where(i => i.IsBookingInProgress).ToList()
                            ?? new List<ReservationItemViewModel>();

                        localToComeUpBookings.AddRange(toComeUpBookingsPreview ?? new List<ReservationItemViewModel>());
                        localToComeUpBookings.ForEachItem(i => i.Parent = this);

                        ToComeUpBookings = localToComeUpBookings;
                    }
                    else
                    {
                        response.HandleGenericErrors();
                    }
                }
                IsBusy = false;
            }
        }

        /// <summary>
        /// Opens the detail screen with the booking id and awaits its BoolParam result. A null
        /// result counts as false.
        /// </summary>
        private async Task ClickBookingCommandExecute(ReservationItemViewModel bookingPreview)
        {
            var value = await NavigationService?.Navigate<string, BoolParam>(typeof(BookingDetailViewModel), bookingPreview.Model.Id);
            needRefreshWhenBackFromDetail = value?.Value ?? false;
            if (needRefreshWhenBackFromDetail == true)
            {
                await Load();
                // This view model is itself a subscriber, so BookingDoneMessageReceived also runs
                // here and calls Load a second time.
                Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new BookingDoneMessage(this));
            }
            // The tab follows the tapped booking. A Terminated status shows the passed list, and any
            // other status shows the to-come-up list.
            IsPassedBooking = bookingPreview.Model.Status == BookingStatus.Terminated;
        }

        /// <summary>
        /// Same effect as ToComeUpCommand, because pending and to-come-up items share one list.
        /// </summary>
        private void PendingCommandExecute()
        {
            IsPassedBooking = false;
            RaisePropertyChanged(() => HasReservation);
        }

        private void ToComeUpCommandExecute()
        {
            IsPassedBooking = false;
            RaisePropertyChanged(() => HasReservation);
        }

        private void PassedCommandExecute()
        {
            IsPassedBooking = true;
            RaisePropertyChanged(() => HasReservation);
        }

        /// <summary>
        /// Incremental, so paging continues from the current index instead of restarting.
        /// </summary>
        private Task LoadMoreItemsCommandExecute()
        {
            return LoadMoreReservations(true);
        }

        /// <summary>
        /// Passes the stored preview on, which is null if OpenExtendBooking was never called.
        /// </summary>
        protected Task ExtendBookingCommandExecute()
        {
            return NavigationService.Navigate<BookingPreview>(typeof(BookingViewModel), ExtendBookingContext);
        }

        /// <summary>
        /// Asks the tab bar, by message, to switch to the map page.
        /// </summary>
        private void NoReservationCommandExecute()
        {
            Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new ChangeTabBarPageMessage(this, TabPage.Map));
        }

        /// <summary>
        /// Reloads pending and to-come-up only. IsRefreshing stays true until the reload finishes,
        /// and an exception would leave it true.
        /// </summary>
        private async Task RefreshCommandExecute()
        {
            IsRefreshing = true;
            await LoadContent(true);
            IsRefreshing = false;
        }

        /// <summary>
        /// Reloads only the passed list, at the page index bookingParametersPassed currently holds.
        /// </summary>
        private async Task RefreshOldCommandExecute()
        {
            IsRefreshingOld = true;
            await LoadOldBookings();
            IsRefreshingOld = false;
        }

        /// <summary>
        /// Rebuilds userLogic's lists first when it reports they are stale, then reloads. The
        /// passed list is fetched again only while PassedBookings is null, that is, never loaded or
        /// last loaded with null Parkings.
        /// </summary>
        private async Task RefreshPendingBookingIfNeededCommandExecute()
        {
            if (userLogic.NeedRefreshToComeBookings())
            {
                await userLogic.RefreshBookingsLists();
            }
            using (StartBusyContext())
            {
                await LoadContent(PassedBookings != null);
            }
        }
    }
}
