/*
 * Drives a booking confirmation sheet that runs in one of two modes: booking a parking spot
 * (prepared with BookingLayerParameters) or extending an existing booking (prepared with
 * BookingPreview, which sets IsExtendContext). A Prepare overload fills the parking and dates,
 * then Initialize loads the last used car and price (new booking only) and builds the payment-way
 * list, with an add-new placeholder entry at the end. ConfirmCommand extends the booking, books
 * with a saved payment way, or starts a booking with an empty payment way and shows a web page
 * whose later URLs OnUrlChanged inspects for success, error or cancel markers. Each success path
 * calls BookingFinishing, which publishes BookingDoneMessage, while error, cancel and back publish
 * CloseBottomSheetMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TALNENOR.Content.Translations;
using TALNENOR.Interop.Logics;
using TALNENOR.Models.Entities.Account;
using TALNENOR.Models.Entities.Booking;
using TALNENOR.Models.Entities.Booking.Parameters;
using TALNENOR.Models.Entities.Cars;
using TALNENOR.Models.Entities.Parkings;
using TALNENOR.Models.Enum;
using TALNENOR.Models.Messages;
using TALNENOR.Models.Prices;
using TALNENOR.ViewModels.Extensions;
using TALNENOR.ViewModels.Helpers;
using TALNENOR.ViewModels.Parameters;
using TALNENOR.ViewModels.ViewModels.Base;
using TALNENOR.ViewModels.ViewModels.Cars;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

namespace TALNENOR.ViewModels.ViewModels.Common.Modal
{
    public class BookingViewModel : BaseWebPageViewModel, IMvxViewModel<BookingLayerParameters>,IMvxViewModel<BookingPreview>
    {
        private readonly IUserLogic userLogic;
        private readonly IParkingLogic parkingLogic;
        private MvxAsyncCommand confirmCommand;
        private MvxCommand backCommand;
        private MvxAsyncCommand changeCarCommand;
        private MvxAsyncCommand updatePriceCommand;
        private MvxAsyncCommand goToCgvCommand;

        /// <summary>
        /// Set to true only by BookingFinishing; once true, CardCTALabel is empty and Initialize no
        /// longer enables card selection.
        /// </summary>
        private bool isBookingFinish;
        private bool isSelectCardEnable;
        private bool isSelectCardVisible = true;
        private bool isWebViewVisible;
        /// <summary>
        /// Chooses the mode: Prepare(BookingLayerParameters) sets it to false and
        /// Prepare(BookingPreview) sets it to true, and Initialize, ConfirmCommandExecute and
        /// UpdatePriceCommandExecute branch on it.
        /// </summary>
        private bool isExtendContext=false;
        private string terminalNumber;
        private string carName;
        private Car car;
        private bool energyVisibility;
        private string richValueText;
        private string richLabelText;
        private PaymentWay cardSelected;

        /// <summary>
        /// Stored from the InitBooking response in ConfirmCommandExecute, and read later by
        /// OnUrlChanged to fetch the finished booking once the payment page reports success.
        /// </summary>
        private string bookingId;
        private ParkingPreview selectedParking;
        private DateTimePickerDataContext dates;
        /// <summary>
        /// Length of the extension in minutes, 30 by default. It is added to the preview end date
        /// when pricing, and sent as-is to PostExtendBooking.
        /// </summary>
        private long extendTime = 30;
        private List<PaymentWay> userPayementWay;
        /// <summary>
        /// Assigned only by Prepare(BookingPreview) when its argument is not null; while it is
        /// null, an extension can neither be priced nor confirmed.
        /// </summary>
        private BookingPreview bookingPreviewContext;
        /// <summary>
        /// These markers are matched as lowercase substrings of the whole URL, not as an exact
        /// fragment.
        /// </summary>
        public const string SucessHash = "success";
        public const string ErrorHash = "error";
        public const string CancelHash = "cancel";

        private string priceLabel;
        private readonly string extendLabel = Resources.ExtendBookingCell;


        public List<PaymentWay> UserPayementWay
        {
            get => userPayementWay;
            set => SetProperty(ref userPayementWay, value);
        }

        /// <summary>
        /// Ten labels in 30-minute steps, from 30min to 5h, each followed by the localized extend
        /// text; the list is rebuilt on every read.
        /// </summary>
        public List<String> ExtendBookingTime =>
            new List<String> { "30min " + extendLabel, "1h " + extendLabel, "1h30 " + extendLabel, "2h "+extendLabel, "2h30 " + extendLabel, "3h " + extendLabel,
                "3h30 " + extendLabel, "4h " + extendLabel, "4h30 " + extendLabel, "5h " + extendLabel };

        public long ExtendTime
        {
            get => extendTime;
            set => SetProperty(ref extendTime, value);
        }

        /// <summary>
        /// ExtendPriceLabel is derived from this value, so its change is raised here as well.
        /// </summary>
        public string PriceLabel
        {
            get => priceLabel; 
            set { 
                SetProperty(ref priceLabel, value);
                RaisePropertyChanged(() => ExtendPriceLabel);
        } }
        /// <summary>
        /// A PriceLabel of "X" gives "+X", and a null PriceLabel gives just "+".
        /// </summary>
        public string ExtendPriceLabel => "+" + PriceLabel;

        public string CGVLabel => Resources.Booking_CGV_Low_Res;

        private string[] cardsActionDropdownWordings = new string[] { };



        /// <summary>
        /// The getter returns a new array copy, so callers cannot change the stored array, and a
        /// null field reads as an empty array. The setter also raises CardsWithPlaceholder, which
        /// is built from these wordings.
        /// </summary>
        public string[] CardsActionDropdownWordings
        {
            get { return (this.cardsActionDropdownWordings?.ToList() ?? new List<string>()).ToArray(); }
            set { SetProperty(ref cardsActionDropdownWordings, value); RaisePropertyChanged(() => CardsWithPlaceholder); }
        }

        /// <summary>
        /// Each command is created on its first read and then reused for later reads.
        /// </summary>
        public MvxAsyncCommand ConfirmCommand =>
            confirmCommand ?? (confirmCommand = new MvxAsyncCommand(ConfirmCommandExecute));

        public MvxCommand BackCommand =>
            backCommand ?? (backCommand = new MvxCommand(BackCommandExecute));

        public MvxAsyncCommand ChangeCarCommand =>
            changeCarCommand ?? (changeCarCommand = new MvxAsyncCommand(ChangeCarCommandExecute));

        public MvxAsyncCommand UpdatePriceCommand =>
            updatePriceCommand ?? (updatePriceCommand = new MvxAsyncCommand(UpdatePriceCommandExecute));

        public MvxAsyncCommand GoToCGVCommand =>
            goToCgvCommand ?? (goToCgvCommand = new MvxAsyncCommand(GoToCGVCommandExecute));

        /// <summary>
        /// The setter stores the localized station label followed by a space and the value, so the
        /// getter returns the prefixed text: a value of "12" is read back as "&lt;label&gt; 12".
        /// </summary>
        public string TerminalNumber
        {
            get => terminalNumber;
            set => SetProperty(ref terminalNumber, $"{Resources.Booking_Station_Number} {value}");
        }

        private string titleScreen = Resources.Booking_Layer_Title_Confirmation;
        public string TitleScreen
        {
            get => titleScreen;
            set {
                SetProperty(ref titleScreen, value );
            }
        }
        public bool IsWebViewVisible
        {
            get => isWebViewVisible;
            set => SetProperty(ref isWebViewVisible, value);
        }
        /// <summary>
        /// CardCTALabel depends on this flag, so its change is raised too.
        /// </summary>
        public bool IsBookingFinish
        {
            get => isBookingFinish;
            set
            {
                SetProperty(ref isBookingFinish, value);
                RaisePropertyChanged(() => CardCTALabel);
            }
        }

        public bool IsExtendContext
        {
            get => isExtendContext;
            set => SetProperty(ref isExtendContext, value);
        }

        public bool EnergyVisibility
        {
            get => energyVisibility;
            set => SetProperty(ref energyVisibility, value);
        }
        public bool IsSelectCardVisible
        {
            get => isSelectCardVisible;
            set => SetProperty(ref isSelectCardVisible, value);
        }

        public bool IsSelectCardEnable
        {
            get => isSelectCardEnable;
            set => SetProperty(ref isSelectCardEnable, value);
        }

        public ParkingPreview SelectedParking
        {
            get => selectedParking;
            set => SetProperty(ref selectedParking, value);
        }
        public string RichLabelText
        {
            get => richLabelText;
            set => SetProperty(ref richLabelText, value);
        }

        public string RichValueText
        {
            get => richValueText;
            set => SetProperty(ref richValueText, value);
        }

        public DateTimePickerDataContext DateTimePickerDataContext
        {
            get => dates;
            set => SetProperty(ref dates, value);
        }

        public string CardCTALabel
        {
            get
            {
                if (IsBookingFinish)
                {
                    return "";
                }
                return Resources.Booking_Layer_Payment_Change_CTA;
            }
        }


        public string CarName
        {
            get => carName;
            set => SetProperty(ref carName, value);
        }

        public Car Car
        {
            get => car;
            set => SetProperty(ref car, value);
        }


        /// <summary>
        /// Builds a new list on each read; the placeholder check is an exact string match against
        /// the wordings.
        /// </summary>
        public List<string> CardsWithPlaceholder
        {
            get
            {
                // The placeholder text is put first here only while the wordings lack it;
                // UserPayementWay already ends with a placeholder, and the wordings follow it.
                var with = this.CardsActionDropdownWordings != null ? new List<string>(this.CardsActionDropdownWordings) : new List<string>() { };
                if (!with.Contains(Resources.Booking_AddNewPaymentWay))
                    with.Insert(0, Resources.Booking_AddNewPaymentWay);
                return with;
            }
        }

        /// <summary>
        /// CardChoiceLabel mirrors the selected card's name, so its change is raised with each
        /// assignment.
        /// </summary>
        public PaymentWay CardSelected
        {
            get => cardSelected;
            set
            {
                SetProperty(ref cardSelected, value);
                RaisePropertyChanged(() => CardChoiceLabel);
            }
        }

        public string CardChoiceLabel => CardSelected?.Name;

        /// <summary>
        /// Constructor for callers that supply the user and parking logic directly.
        /// </summary>
        public BookingViewModel(IUserLogic userLogic, IParkingLogic parkingLogic )
        {
            this.userLogic = userLogic;
            this.parkingLogic = parkingLogic;
        }

        /// <summary>
        /// Parameterless constructor that takes both logic services from the MvvmCross IoC
        /// container.
        /// </summary>
        public BookingViewModel()
        {
            this.userLogic = Mvx.IoCProvider.Resolve<IUserLogic>();
            this.parkingLogic = Mvx.IoCProvider.Resolve<IParkingLogic>();
        }

        /// <summary>
        /// A null parameter leaves the parking and dates unset. Whatever the parameter, this
        /// prepare forces the new-booking mode and hides the energy block.
        /// </summary>
        public void Prepare(BookingLayerParameters parameter)
        {
            if (parameter != null)
            {
                SelectedParking = parameter.Parking;
                DateTimePickerDataContext = parameter.Dates;
                // Only a parking whose status is EnRetard has its hours shifted.
                if(parameter.Parking?.Status == ParkingStatus.EnRetard)
                    EnsureRightHours(parameter);
            }

            EnergyVisibility = false;
            IsExtendContext = false;

        }

        /// <summary>
        /// Moves the start later by the parking's wait time and rounds it, then makes sure at least
        /// one hour is left before the end. If less than an hour remains, the end is replaced by
        /// the default end and pushed up to the next picker step. For example, with a step of 15
        /// and a default end of 10:40, 40 % 15 = 10, so 5 minutes are added and the end becomes
        /// 10:45.
        /// </summary>
        private void EnsureRightHours(BookingLayerParameters parameter)
        {
            double waitTime = 0;
            // WaitTime is parsed from its string form; if the dates or wait time are missing, or
            // parsing fails, a warning is logged and the dates stay as they were.
            if(parameter.Dates != null && parameter.Parking?.WaitTime != null
                                       && Double.TryParse(parameter.Parking?.WaitTime?.ToString(), out waitTime))
            {
                
            }
            else
            {
                Console.WriteLine("Warning BookingViewModel EnsureRightHours erreur on waitTime");
                return;
            }
            
            // The parsed wait time is taken as minutes.
            DateTime newDateStart = parameter.Dates.DateFilterStart.AddMinutes(waitTime);
            newDateStart = DateHelper.GetRoundedStartDateTime(newDateStart);
            DateTime newDateEnd = parameter.Dates.DateFilterEnd;
            // The whole span counts, so a span of 1 day 0h30 keeps its end. A negative span also
            // counts as less than one hour.
            if (parameter.Dates.DateFilterEnd.Subtract(newDateStart).TotalHours < 1 )
            {
                newDateEnd = DateHelper.GetDefaultEndDateTime(newDateStart);
                var minutesPastStep = (newDateEnd.Minute % ConfigurationProvider.MapPickerMinutesGapBetweenTwoDates);
                if (minutesPastStep != 0)
                {
                    var minutesToNextStep = ConfigurationProvider.MapPickerMinutesGapBetweenTwoDates - minutesPastStep;
                    newDateEnd = newDateEnd.AddMinutes(minutesToNextStep);
                }
            }
            
            // DateTimePickerDataContext was assigned parameter.Dates in Prepare, so these writes
            // also change the dates object that came in with the parameter.
            DateTimePickerDataContext.DateFilterStart = newDateStart;
            DateTimePickerDataContext.DateFilterEnd = newDateEnd;
        }
        

        /// <summary>
        /// The extend flags and title are set before the null check, so a null preview still leaves
        /// the sheet in extend mode, with no preview stored and an error toast shown.
        /// </summary>
        public void Prepare(BookingPreview parameter)
        {
            this.IsExtendContext = true;
            this.EnergyVisibility = true;
            this.TitleScreen = Resources.ExtendBookingTitle;
            if (parameter == null)
            {
                DialogHelper.ShowErrorToast(Resources.Error_Missing_Booking_information);
                return;
            }
            SelectedParking = parameter?.Parking;
            // The picker dates come from the preview's start and end values.
            DateTimePickerDataContext = new DateTimePickerDataContext(parameter?.StartDate, parameter?.EndDate,null, false);
            bookingPreviewContext = parameter;
        }




        /// <summary>
        /// All loading runs inside one busy context. Car and price are fetched only for a new
        /// booking, because an extension gets its price from UpdatePriceCommand.
        /// </summary>
        public override async Task Initialize()
        {
            await base.Initialize();
            using (var busyContext = this.StartBusyContext())
            {
                if (!IsExtendContext)
                {
                    var defaultCar = await this.userLogic?.GetLastCarUsed();
                    this.Car = defaultCar;
                    this.CarName = Car?.Name; 
                    // The price is requested for the selected parking over the picker's start and
                    // end, as local date strings (null when there are no dates), together with the
                    // user's FB id.
                    var priceResponse = await  this.parkingLogic.GetParkingPrice(SelectedParking?.Id, new DateParameters
                    {
                        StartDate = DateTimePickerDataContext != null ? DateHelper.ToLocalDateString(DateTimePickerDataContext.DateFilterStart) : null,
                        EndDate = DateTimePickerDataContext != null ? DateHelper.ToLocalDateString(DateTimePickerDataContext.DateFilterEnd) : null,
                    }, this.userLogic.FBUserId);
                    
                    if (priceResponse.IsSuccess)
                    {
                        var value = priceResponse.Results;
                        PriceLabel = PriceFormatter.FormatPrice(value.CalculedPrice, SelectedParking.Currency);
                    }
                    else
                    {
                        // On failure the generic error handling runs and PriceLabel keeps its
                        // previous value.
                        priceResponse.HandleGenericErrors();
                    }
                }


                var userinfo = await this.userLogic?.GetCurrentUserInfo(false);
                if (userinfo != null)
                {
                    var cardWithPlaceholder = new PaymentWay() {Name = Resources.Booking_AddNewPaymentWay};
                    // Copies the saved payment ways, or starts from an empty list, and then
                    // appends the placeholder as the last entry.
                    var paymentWays = userinfo.PaymentWays?.Count > 0 ? userinfo.PaymentWays?.ToList() : new List<PaymentWay>();
                    paymentWays.Add(cardWithPlaceholder);
                   
                    var lastPaymentUsed = await this.userLogic?.GetLastPaymentUsed();
                    if (lastPaymentUsed != null)
                    {
                        // The last used payment is matched by Id against the saved payment ways
                        // only, so the placeholder can never be chosen here.
                        var item = userinfo.PaymentWays?.Where(p=>p.Id == lastPaymentUsed.Id).FirstOrDefault();
                        if (item != null)
                        {
                            Console.WriteLine($@"Booking Last payment used found {item.Name}");
                            CardSelected = item;
                        }
                        
                    }

                    // Sorting on a bool key puts the entries whose name equals the selected card's
                    // name first and keeps the order of the rest: with [A, B, placeholder] and B
                    // selected, the result is [B, A, placeholder]. The sort runs before the
                    // placeholder fallback below.
                    UserPayementWay = paymentWays?.OrderByDescending(c => c.Name == CardSelected?.Name)?.ToList();
                    if (CardSelected == null)
                    {
                        CardSelected = cardWithPlaceholder;
                    }
                    // The dropdown wordings are the payment-way names, in the same order as
                    // UserPayementWay.
                    CardsActionDropdownWordings = UserPayementWay.Select(c=>c.Name).ToArray();
                    if(!IsBookingFinish)
                        this.IsSelectCardEnable = true;
                }
            }
        }

        /// <summary>
        /// Each marker is checked on its own, so a URL that contains more than one marker runs each
        /// matching branch.
        /// </summary>
        protected override async Task OnUrlChanged()
        {
            Console.WriteLine("OnUrlChanged " + base.Url);
            if (Url.ToLowerInvariant().Contains(SucessHash))
            {
                IsWebViewVisible = false;
                // Uses the bookingId saved when the payment page was opened in
                // ConfirmCommandExecute; on success the sheet switches to its finished state and
                // shows the station and dates from the returned booking.
                var response = await userLogic.GetDetailBooking(this.bookingId);
                if (!response.IsSuccess)
                {
                    DialogHelper.ShowErrorToast(response.FormattedErrorMessages);
                }
                else
                {
                    var booking = response.Results;
                    BookingFinishing();
                    TerminalNumber = booking.StationPublicId;
                    DateTimePickerDataContext = new DateTimePickerDataContext(booking?.StartDate,booking?.EndDate,null, false);
                }
            }

            // A payment error hides the web view, closes the sheet and shows a transaction error
            // toast.
            if (Url.ToLowerInvariant().Contains(ErrorHash))
            {
                IsWebViewVisible = false;
                Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new CloseBottomSheetMessage(this));
                DialogHelper.ShowErrorToast(Resources.Error_Booking_During_Transaction);
            }

            // A cancel hides the web view and closes the sheet, with no toast.
            if (Url.ToLowerInvariant().Contains(CancelHash))
            {
                IsWebViewVisible = false;
                Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new CloseBottomSheetMessage(this));     
            }
        }

        /// <summary>
        /// Takes one of three paths: extend the current booking, book with a saved payment way, or
        /// start a booking with an empty payment way that may redirect to a payment page.
        /// needToStayBusy keeps the view busy after the busy context ends while that page is shown.
        /// </summary>
        private async Task ConfirmCommandExecute()
        {
            bool needToStayBusy = false;
            using (var busyContext = this.StartBusyContext())
            {
                if (IsExtendContext)
                {
                    if (bookingPreviewContext == null)
                    {
                        DialogHelper.ShowErrorToast(Resources.Error_Missing_Booking_information);
                        return;
                    }
                    // The extension is posted with the preview's Id and the number of minutes in
                    // ExtendTime.
                    var response = await this.userLogic.PostExtendBooking(bookingPreviewContext.Id, ExtendTime);
                    if (!response.IsSuccess)
                    {
                        DialogHelper.ShowErrorToast(response.FormattedErrorMessages);
                    }
                    else
                    {
                        var booking = response.Results;
                        BookingFinishing();
                        TerminalNumber = booking.StationPublicId;
                        DateTimePickerDataContext = new DateTimePickerDataContext(booking?.StartDate,booking?.EndDate,null, false);
                    }
                }
                else if (UserPayementWay?.Count() > 0 && CardSelected?.Name != Resources.Booking_AddNewPaymentWay)
                {
                    var paramBooking = new BookingBody
                    {
                        ParkingId = SelectedParking.Id,
                        Car = Car,
                        StartDate = DateHelper.ToLocalDateString(DateTimePickerDataContext.DateFilterStart),
                        EndDate = DateHelper.ToLocalDateString(DateTimePickerDataContext.DateFilterEnd),
                        PaymentWay = CardSelected
                    };

                    // InitBooking receives the end date again as a separate argument, alongside
                    // the body.
                    var initBookingResponse = await this.userLogic.InitBooking(
                        DateHelper.ToLocalDateString(DateTimePickerDataContext.DateFilterEnd), paramBooking);
                    if (initBookingResponse.IsSuccess)
                    {
                        bookingId = initBookingResponse.Results.Message.BookingId;
                        TerminalNumber = initBookingResponse.Results.Message.StationPublicId;
                        RichLabelText = initBookingResponse.Results.Message.Energy?.RichLabelText;
                        RichValueText = initBookingResponse.Results.Message.Energy?.RichValueText;
                        EnergyVisibility = true;
                        // Caching the chosen card lets the next Initialize preselect it through
                        // GetLastPaymentUsed.
                        this.userLogic.CacheLastPaymentUsed(CardSelected);
                        BookingFinishing();
                    }
                    else
                    {
                        DialogHelper.ShowErrorToast(initBookingResponse.FormattedErrorMessages);
                    }
                }
                else
                {
                    // With no saved card selected, the booking is started with an empty
                    // PaymentWay, and the response may carry a payment page URL.
                    var newPaymentWay = new BookingBody
                    {
                        ParkingId = SelectedParking.Id,
                        Car = Car,
                        StartDate = DateHelper.ToLocalDateString(DateTimePickerDataContext.DateFilterStart),
                        EndDate = DateHelper.ToLocalDateString(DateTimePickerDataContext.DateFilterEnd),
                        PaymentWay = new PaymentWay()
                    };

                    var bookingResponse = await this.userLogic.InitBooking(DateHelper.ToLocalDateString(DateTimePickerDataContext.DateFilterEnd), newPaymentWay);
                    
                    if (bookingResponse.IsSuccess)
                    {
                        this.bookingId = bookingResponse.Results.Message.BookingId;
                        TerminalNumber = bookingResponse.Results.Message.StationPublicId;
                        // Setting Url is what later reaches OnUrlChanged, where the payment page's
                        // result is handled.
                        this.Url = bookingResponse.Results?.Message?.MoneyInWeb?.RedirectURL;
                       
                        if (!string.IsNullOrEmpty(this.Url))
                        {
                            needToStayBusy = true;
                            IsWebViewVisible = true;
                        }
                        else
                        {
                            // With no redirect URL, the booking is treated as finished right away.
                            BookingFinishing();
                        }
                    }
                    else
                    {
                        DialogHelper.ShowErrorToast(bookingResponse.FormattedErrorMessages ?? "");
                    }

                }
            }

            // Runs after the busy context has ended, so busy is kept only when the payment web
            // view is showing.
            IsBusy = needToStayBusy;

        }

        /// <summary>
        /// Closing works by publishing a message that the hosting sheet handles.
        /// </summary>
        private void BackCommandExecute()
        {
            Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new CloseBottomSheetMessage(this));
        }

        /// <summary>
        /// Opens the car list with true and waits for the car it returns. A null result leads to
        /// the last used car being loaded again, inside a busy context.
        /// </summary>
        private async Task ChangeCarCommandExecute()
        {
            var newCar = await NavigationService.Navigate<bool, Models.Entities.Cars.Car>(typeof(MyCarsViewModel), true);
            if (newCar != null)
            {
                CarName = newCar.Name;
                Car = newCar;
            }
            else
            {
                using (var busyContext = this.StartBusyContext())
                {
                    Car = await this.userLogic.GetLastCarUsed();
                    CarName = Car?.Name;
                }
            }
        }

        /// <summary>
        /// Switches the sheet to its finished state: validation title, the card CTA hidden through
        /// IsBookingFinish, card selection locked, and BookingDoneMessage published.
        /// </summary>
        private void BookingFinishing()
        {
            TitleScreen = Resources.Booking_Layer_Title_Validation;
            IsBookingFinish = true;
            IsSelectCardEnable = false;
            Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new BookingDoneMessage(this));
        }

        /// <summary>
        /// Runs only in extend mode with a stored preview. The new end is the preview's end plus
        /// ExtendTime minutes, and the price is asked for only the added span, from the old end to
        /// the new end. For example, an end of 18:00 with ExtendTime 90 gives a priced span of
        /// 18:00 to 19:30.
        /// </summary>
        private async Task UpdatePriceCommandExecute()
        {
            if (IsExtendContext && bookingPreviewContext != null)
            {
                var startDate = bookingPreviewContext.EndDate; 
                DateTime.TryParse(bookingPreviewContext.EndDate, out var endDate);
                DateTimePickerDataContext.DateFilterEnd = endDate.AddMinutes(extendTime);
                var endDateString = DateHelper.ToLocalDateString(DateTimePickerDataContext.DateFilterEnd);
                // The picker leaves edit mode once the extended end has been applied.
                DateTimePickerDataContext.EditMode = false;
                var dateparam = new DateParameters()
                {
                    StartDate = startDate,
                    EndDate = endDateString
                };

                using (var busyContext = this.StartBusyContext())
                {
                    var priceResponse = await this.parkingLogic.GetParkingPrice(bookingPreviewContext.Parking?.Id, dateparam, this.userLogic.FBUserId);
                    if (priceResponse.IsSuccess)
                    {
                        var value = priceResponse.Results;
                        // The price is formatted in the currency of the preview's parking.
                        PriceLabel = PriceFormatter.FormatPrice(value.CalculedPrice, bookingPreviewContext.Parking.Currency);
                    }
                    else
                    {
                        priceResponse.HandleGenericErrors();
                    }
                }
            }
        }

        /// <summary>
        /// Opens the terms and conditions page in the in-app web view, titled with the
        /// terms-of-service text.
        /// </summary>
        private Task GoToCGVCommandExecute()
        {
            return base.NavigationService.Navigate<InAppWebViewModel, (string url, string title)>(("https://app.parking.example/faq/term-and-condition", Resources.Account_About_TOS));
        }
    }
}
