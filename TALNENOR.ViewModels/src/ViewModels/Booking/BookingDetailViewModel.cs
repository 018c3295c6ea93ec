/*
 * Shows the detail of one booking. Prepare stores the booking id, then Initialize loads the
 * booking through the user logic inside a busy context, copies its start and end dates into the
 * date picker, and picks the page title and status flags from the booking status. The cost
 * properties build a total from the original price plus the first prolongation entry and the first
 * penalty entry among the additional costs, each formatted in the parking's currency. The commands
 * open the extension layer, navigate to the booking view, force-stop the booking or cancel an
 * upcoming one; a successful stop or cancel closes the view with a true result.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using TALNENOR.Content.Translations;
using TALNENOR.Interop.Logics;
using TALNENOR.Models.Entities;
using TALNENOR.Models.Entities.Booking;
using TALNENOR.Models.Entities.Common;
using TALNENOR.Models.Prices;
using TALNENOR.ViewModels.Extensions;
using TALNENOR.ViewModels.Helpers;
using TALNENOR.ViewModels.ViewModels.Base;
using TALNENOR.ViewModels.ViewModels.Common;
using TALNENOR.ViewModels.ViewModels.Common.Modal;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Refit.Insane.PowerPack.Data;

namespace TALNENOR.ViewModels.ViewModels.Booking
{
    /// <summary>
    /// Takes the booking id as its navigation parameter and hands a BoolParam back to the caller
    /// when it closes.
    /// </summary>
    public class BookingDetailViewModel
        : BaseWithDatePickerViewModel,
            IMvxViewModel<string, BoolParam>,
            IExtendBooking
    {
        private readonly IUserLogic userLogic;
        /// <summary>
        /// Set by Prepare and read once by Initialize, so Prepare has to run first or the detail
        /// request is sent with a null id.
        /// </summary>
        private string bookingId;

        /// <summary>
        /// Title of current page, depends of booking status
        /// </summary>
        private string pageTitle;

        /// <summary>
        /// Should display layer to chose extend booking period
        /// </summary>
        private bool shouldDisplayExtendBookingLayer = false;

        /// <summary>
        /// Stays null until a load succeeds, which is why the members below reach it through
        /// null-conditional access.
        /// </summary>
        private Models.Entities.Booking.Booking booking;

        #region Commands

        #region Commands : Extend booking

        private MvxAsyncCommand extendBookingCommand;

        /// <summary>
        /// Each command is built on first read and the same instance is returned afterwards.
        /// </summary>
        public MvxAsyncCommand ExtendBookingCommand =>
            extendBookingCommand ?? (extendBookingCommand = new MvxAsyncCommand(ExtendBookingCommandExecute));

        #endregion

        #region Commands : Stop booking

        private MvxAsyncCommand stopBookingCommand;

        public MvxAsyncCommand StopBookingCommand =>
            stopBookingCommand ?? (stopBookingCommand = new MvxAsyncCommand(StopBookingCommandExecute));

        #endregion

        #region Commands : Pdf booking

        private MvxAsyncCommand pdfCommand;

        public MvxAsyncCommand PdfCommand => pdfCommand ?? (pdfCommand = new MvxAsyncCommand(PdfCommandExecute));

        #endregion

        #region Commands : Mail booking

        private MvxAsyncCommand mailCommand;

        public MvxAsyncCommand MailCommand => mailCommand ?? (mailCommand = new MvxAsyncCommand(MailCommandExecute));

        #endregion

        #region Commands : Cancel booking

        private MvxAsyncCommand cancelCommand;

        public MvxAsyncCommand CancelCommand =>
            cancelCommand ?? (cancelCommand = new MvxAsyncCommand(CancelCommandExecute));

        #endregion

        #region Commands : Navigate to booking view

        private MvxAsyncCommand navigateToBookingCommand;

        public MvxAsyncCommand NavigateToBookingCommand =>
            navigateToBookingCommand ??
            (navigateToBookingCommand = new MvxAsyncCommand(NavigateExtendBookingCommandExecute));

        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// Exposes the loaded booking as a BookingPreview, the type that navigation, cancel and
        /// stop use.
        /// </summary>
        public BookingPreview BookingInfo => Booking;

        /// <summary>
        /// Has to display layout for extend booking duration ?
        /// </summary>
        public bool ShouldDisplayExtendBookingLayer
        {
            get => shouldDisplayExtendBookingLayer;
            set => SetProperty(ref shouldDisplayExtendBookingLayer, value);
        }

        public Models.Entities.Booking.Booking Booking
        {
            get => booking;
            private set
            {
                base.SetProperty(ref booking, value);

                // Many members below are computed from the booking and raise no change of their
                // own, so every binding is refreshed after a new booking is set.
                RaiseAllPropertiesChanged();
            }
        }

        /// <summary>
        /// Title of page
        /// </summary>
        public string PageTitle
        {
            get => pageTitle;
            set => SetProperty(ref pageTitle, value);
        }

        public string StationId
            => Resources.DetailReservation_Station_Label + " " + BookingInfo?.StationPublicId;

        public bool HasStationPublicId
            => !string.IsNullOrEmpty(BookingInfo?.StationPublicId);

        #region Total booking cost

        public string TotalCostWording
            => Resources.DetailReservation_Total_Billing;

        /// <summary>
        /// The comma is swapped for a dot before an invariant-culture parse, so "12,50" and "12.50"
        /// both give 12.5. With no booking loaded, or no original price, the value is 0.
        /// </summary>
        private double OriginalPrice
            => double.Parse(Booking?.OriginalPrice?.Replace(",", ".") ?? "0", CultureInfo.InvariantCulture);

        /// <summary>
        /// Yields 0 when the booking has no penalty entry, so the total still adds up.
        /// </summary>
        private double AdditionalPenaltyCost
            => additionalPenaltyCost?.Price ?? 0;

        private double AdditionalProlongationCost
            => additionalProlongationCost?.Price ?? 0;

        /// <summary>
        /// For example, an original price of "10,00", a prolongation of 2.5 and no penalty give 10
        /// + 0 + 2.5 = 12.5.
        /// </summary>
        private double CalculedTotalCost
            => OriginalPrice + AdditionalPenaltyCost + AdditionalProlongationCost;

        /// <summary>
        /// Reads the currency from BookingInfo.Parking with no null guard, so it must only be read
        /// once a booking with a parking is loaded.
        /// </summary>
        public string TotalCost
            => PriceFormatter.FormatPrice(CalculedTotalCost, BookingInfo.Parking.Currency);

        #endregion

        private bool isToComeUpVisible;

        public bool FooterPassedContainerVisibility => false;

        public bool IsToComeUpVisible
        {
            get => isToComeUpVisible;
            set => SetProperty(ref isToComeUpVisible, value);
        }

        private bool isInProgressVisible;

        public bool IsInProgressVisible
        {
            get => isInProgressVisible;
            set => SetProperty(ref isInProgressVisible, value);
        }

        public bool IsPaymentVisible => false;

        /// <summary>
        /// The original price row shows whenever the price string is present, even if it parses to
        /// 0.
        /// </summary>
        public bool IsAdditionalBookingCostVisible => Booking?.OriginalPrice != null;

        public bool IsAdditionalProlongationCostVisible => additionalProlongationCost != null;

        public bool IsAdditionalPenaltyCostVisible => additionalPenaltyCost != null;

        #region Cost Additional booking

        private AdditionalCost additionalBookingCost =>
            Booking?.AdditionalCosts?.FirstOrDefault(x => x.Type == Models.Enum.CostType.Booking);

        public string AdditionalBookingWording
            => Resources.DetailReservation_Reservation;

        public string AdditionalBookingPrice
            => PriceFormatter.FormatPrice(OriginalPrice, BookingInfo.Parking.Currency);

        #endregion

        #region Cost Additional booking prolongation

        /// <summary>
        /// Only the first Prolongation entry counts; any later entries are ignored by both the
        /// price and the wording.
        /// </summary>
        private AdditionalCost additionalProlongationCost =>
            Booking?.AdditionalCosts?.FirstOrDefault(x => x.Type == Models.Enum.CostType.Prolongation);

        /// <summary>
        /// A prolongation with a duration of 3 gives the label followed by " +3h", and with no
        /// entry it reads " +0h".
        /// </summary>
        public string AdditionalProlongationWording
            => $"{Resources.DetailReservation_Prolongation} +{additionalProlongationCost?.Duration ?? 0}h";

        public string AdditionalProlongationPrice
            => PriceFormatter.FormatPrice(AdditionalProlongationCost, BookingInfo.Parking.Currency);

        #endregion

        #region Cost Additional booking Penalty

        private AdditionalCost additionalPenaltyCost =>
            Booking?.AdditionalCosts?.FirstOrDefault(x => x.Type == Models.Enum.CostType.Penality);

        public string AdditionalPenaltyWording
            => Resources.DetailReservation_Penalty;

        public string AdditionalPenaltyPrice
            => PriceFormatter.FormatPrice(AdditionalPenaltyCost, BookingInfo.Parking.Currency);

        #endregion

        #endregion

        public BookingDetailViewModel(IUserLogic userLogic)
        {
            this.userLogic = userLogic;
        }

        public override async Task Initialize()
        {
            using (var context = StartBusyContext())
            {
                await base.Initialize();

                // Uses the id stored by Prepare; the whole load runs inside the busy context
                // started above.
                var res = await userLogic.GetDetailBooking(bookingId);

                if (res.IsSuccess)
                {
                    Booking = res.Results;

                    // Both dates are parsed with the invariant culture, and the picker is updated
                    // only when both parse; since && stops early, the start date is not parsed if
                    // the end date fails.
                    if (DateTime.TryParse(
                            Booking.EndDate,
                            CultureInfo.InvariantCulture,
                            DateTimeStyles.None,
                            out DateTime endDate) &&
                        DateTime.TryParse(
                            Booking.StartDate,
                            CultureInfo.InvariantCulture,
                            DateTimeStyles.None,
                            out DateTime startDate))
                    {
                        DateTimePickerDataContext.DateFilterStart = startDate;
                        DateTimePickerDataContext.DateFilterEnd = endDate;
                    }
                    else
                    {
                        // A date that cannot be parsed goes to the generic handler of an otherwise
                        // successful response; the general error toast shows only when the handler
                        // does not take it.
                        if (!res.HandleGenericErrors())
                            DialogHelper.ShowErrorToast(Resources.Error_General_Message);
                    }


                    await RaisePropertyChanged(() => StationId);
                    await RaisePropertyChanged(() => HasStationPublicId);
                }
                else if (!res.HandleGenericErrors())
                {
                    DialogHelper.ShowErrorToast(res.FormattedErrorMessages);
                }

                // This runs even when the load failed; BookingInfo is then null and the default
                // case sets the passed title. The visibility flags are only ever set to true here.
                switch (BookingInfo?.Status)
                {
                    case Models.Enum.BookingStatus.Terminated:
                        PageTitle = Resources.DetailReservation_Passed_Title;
                        break;
                    case Models.Enum.BookingStatus.InProgress:
                        IsInProgressVisible = true;
                        PageTitle = Resources.DetailReservation_InProgress_Title;
                        break;
                    case Models.Enum.BookingStatus.ToComeUp:
                        IsToComeUpVisible = true;
                        PageTitle = Resources.DetailReservation_ToComeUp_Title;
                        break;
                    default:
                        PageTitle = Resources.DetailReservation_Passed_Title;
                        break;
                }
            }
        }

        /// <summary>
        /// Called by MvvmCross with the navigation parameter before Initialize.
        /// </summary>
        public void Prepare(string bookingId)
        {
            this.bookingId = bookingId;
        }

        public Task NavigateExtendBookingCommandExecute()
        {
            // Opens BookingViewModel with the current preview as its parameter.
            return NavigationService.Navigate<BookingPreview>(typeof(BookingViewModel), BookingInfo);
        }

        private async Task ExtendBookingCommandExecute()
        {
            // Only shows the layer for choosing a new period; the command performs no extension
            // itself.
            ShouldDisplayExtendBookingLayer = true;
            await Task.FromResult(true);
        }

        private async Task StopBookingCommandExecute()
        {
            // The parking logic is resolved from the IoC container at the time of the call rather
            // than given to the constructor.
            var parkingLogic = Mvx.IoCProvider.Resolve<IParkingLogic>();

            Response res = null;

            // The busy context covers only the request; the close or error toast happens after it
            // is disposed.
            using (StartBusyContext())
            {
                // Missing powers and energy are sent as 0, while the ids become null when no
                // booking is loaded.
                res = await parkingLogic.ForceStopSynchro(
                    userLogic.FBUserToken,
                    BookingInfo?.Parking?.Id,
                    BookingInfo?.StationId,
                    BookingInfo?.Id.ToString(),
                    Booking?.MinPower ?? 0,
                    Booking?.MaxPower ?? 0,
                    BookingInfo?.CalendarPower,
                    BookingInfo?.Energy?.Value ?? 0);
            }

            if (res.IsSuccess)
            {
                // Closing with true lets the caller know the booking was changed.
                await NavigationService.Close(this, new BoolParam(true));
            }
            else
            {
                DialogHelper.ShowErrorToast(res.FormattedErrorMessages);
            }
        }

        private async Task PdfCommandExecute()
        {
        }

        private async Task MailCommandExecute()
        {
        }

        private async Task CancelCommandExecute()
        {
            Response res = null;

            using (StartBusyContext())
            {
                // The whole preview is sent for cancellation, and the result is handled the same
                // way as a stop: close with true on success, or a toast with the formatted errors.
                res = await userLogic.CancelToComeUpBooking(BookingInfo);
            }

            if (res.IsSuccess)
            {
                await NavigationService.Close(this, new BoolParam(true));
            }
            else
            {
                DialogHelper.ShowErrorToast(res.FormattedErrorMessages);
            }
        }
    }
}
