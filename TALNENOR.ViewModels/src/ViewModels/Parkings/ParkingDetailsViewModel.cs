/*
 * Shows the details of one parking chosen on an earlier screen and keeps its price in step with
 * the date picker. Prepare copies the parking, distance, dates and flags from the navigation
 * parameters. Initialize then loads the full details for that parking over those dates, builds one
 * filter row per characteristic, and only afterwards subscribes to the picker. Each later change
 * of the date range asks for a new price and writes it onto both CurrentParkingDetails and
 * CurrentParking. Three lazily created commands open the prices, energy and privilege screens.
 */
using System;
using System.Threading.Tasks;
using TALNENOR.Interop.Handlers;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using TALNENOR.Interop.Logics;
using TALNENOR.Models.Entities.Parkings;
using TALNENOR.Models.Enum;
using TALNENOR.ViewModels.Parameters;
using System.ComponentModel;
using TALNENOR.ViewModels.ViewModels.Parkings.Filters;
using TALNENOR.ViewModels.ViewModels.Base;
using TALNENOR.ViewModels.ViewModels.Common;
using System.Collections.Generic;
using TALNENOR.ViewModels.Extensions;
using TALNENOR.ViewModels.Helpers;

namespace TALNENOR.ViewModels.ViewModels.Parkings
{
    public class ParkingDetailsViewModel : BaseMiniCardViewModel, IMvxViewModel<ParkingDetailsParameters>
    {
        #region instance Fields

        /// <summary>
        /// This holds the full server result, whereas the base CurrentParking starts as the parking
        /// passed in Prepare.
        /// </summary>
        private Parking currentParkingDetails;
        /// <summary>
        /// This and the next field hold the last range a price was requested for. Picker
        /// notifications that leave the range unchanged are ignored by comparing against them.
        /// </summary>
        private DateTime oldStartDateTime;
        private DateTime oldEndDateTime;

        private MvxAsyncCommand goToEnergyCommand;
        private MvxAsyncCommand goToPricesCommand;
        private MvxAsyncCommand goToPrivilegeCommand;

        private List<FilterItemDataContext> characteristicsDataContexts;
        #endregion

        #region Services

        private readonly IUserLogic userLogic;

        #endregion

        #region instance Properties
        public Parking CurrentParkingDetails
        {
            get
            {
                return currentParkingDetails;
            }
            // Assigning CurrentParking here makes base bindings show the loaded details.
            // IsPricesVisible is raised because it is derived from PublicHours and has no setter
            // of its own.
            set
            {
                SetProperty(ref currentParkingDetails, value);
                CurrentParking = value;
                RaisePropertyChanged(() => IsPricesVisible);
            }
        }

        /// <summary>
        /// Gets or sets the filter characteristics.
        /// </summary>
        /// <value>The filter characteristics.</value>
        public List<FilterItemDataContext> CharacteristicsDataContexts
        {
            get
            {
                return characteristicsDataContexts;
            }
            set { SetProperty(ref characteristicsDataContexts, value); }
        }

        public bool CustomAnimation { get; private set; }

        #region Visibility

        public bool IsPricesVisible => CurrentParkingDetails?.PublicHours != null;

        public bool IsPrivilegeVisible { get; private set; }

        public bool IsEnergyVisible { get; private set; }

        #endregion Visibility

        #endregion

        #region Commands

        /// <summary>
        /// Each command is built on first access and the same instance is returned afterwards.
        /// </summary>
        public MvxAsyncCommand GoToPricesCommand => goToPricesCommand ?? (goToPricesCommand = new MvxAsyncCommand(GoToPricesCommandExecute));
        public MvxAsyncCommand GoToEnergyCommand => goToEnergyCommand ?? (goToEnergyCommand = new MvxAsyncCommand(GoToEnergyCommandExecute));
        public MvxAsyncCommand GoToPrivilegeCommand => goToPrivilegeCommand ?? (goToPrivilegeCommand = new MvxAsyncCommand(GoToPrivilegeCommandExecute));

        #endregion

        #region Constructor

        public ParkingDetailsViewModel(
            IParkingLogic parkingLogic,
            INavigationHandler navigationHandler,
            IUserFavoritesLogic favoritesLogic,
            IUserLogic userLogic)
            : base(parkingLogic, navigationHandler, favoritesLogic)
        {
            // Prepare replaces this picker with a new one that is also created in edit mode.
            DateTimePickerDataContext.EditMode = true;

            this.userLogic = userLogic;
        }

        #endregion

        #region IMvxViewModel

        public void Prepare(ParkingDetailsParameters parameters)
        {
            // The picker starts on the range passed by the calling screen.
            DateTimePickerDataContext = new DateTimePickerDataContext(parameters?.DateTimePickerDataContext.DateFilterStart, parameters?.DateTimePickerDataContext.DateFilterEnd, editMode: true);
            // ChoosenParking must not be null, because IsPrivilege is read from it two lines
            // below.
            CurrentParking = parameters.ChoosenParking;
            DistanceFromParking = parameters.DistanceFromParking;
            CustomAnimation = parameters.CustomAnimation;
            IsPrivilegeVisible = parameters.ChoosenParking.IsPrivilege;
        }

        #endregion

        public override async Task Initialize()
        {
            await base.Initialize();

            // Request dates are sent as text from ToLocalDateString, the same form used later to
            // detect stale price answers.
            DateParameters dateParameters = new DateParameters()
            {
                StartDate = DateTimePickerDataContext.DateFilterStart.ToLocalDateString(),
                EndDate = DateTimePickerDataContext.DateFilterEnd.ToLocalDateString()
            };
            // The busy state covers only the details request and ends when the using block is
            // disposed.
            using (BusyContext busyContext = StartBusyContext())
            {
                // The "is var suc" pattern always matches. It only binds the result so that
                // IsSuccess can be tested in the same condition.
                if (await ParkingLogic.GetParking(CurrentParking?.Id, dateParameters, userLogic.FBUserId) is var suc && suc.IsSuccess)
                {
                    CurrentParkingDetails = suc.Results;
                    if (CurrentParkingDetails?.Address != null && string.IsNullOrEmpty(CurrentParkingDetails.Address.AccessDescription))
                    {
                        // A default access text is put in place when the server sends an address
                        // without one.
                        CurrentParkingDetails.Address.AccessDescription = Content.Translations.Resources.ParkingDetail_Default_Access_Description;
                        // The access text was changed on the existing object rather than through
                        // the setter, so bindings are told explicitly.
                        RaisePropertyChanged(() => CurrentParkingDetails);
                    }

                    List<FilterItemDataContext> listCharacteristics = new List<FilterItemDataContext>();

                    if (CurrentParkingDetails.Characteristics != null)
                    {
                        foreach (FilterCharacteristic characteristic in CurrentParkingDetails.Characteristics)
                        {
                            // Only Characteristic is set, so FilterType keeps its default and the
                            // row's Title falls back to the characteristic name.
                            FilterItemDataContext filterItem = new FilterItemDataContext()
                            {
                                Characteristic = characteristic
                            };
                            listCharacteristics.Add(filterItem);
                        }
                    }

                    // With no characteristics the property is left unchanged, which is null on
                    // first load, rather than set to an empty list.
                    if (listCharacteristics?.Count > 0)
                    {
                        CharacteristicsDataContexts = listCharacteristics;
                    }
                }
                else
                {
                    // The specific toast appears only when HandleGenericErrors returns false.
                    if (!suc.HandleGenericErrors())
                    {
                        DialogHelper.ShowErrorToast(Content.Translations.Resources.Error_No_Parking_Detail);
                    }
                }
            }

            // Subscribing after the load means picker changes made during Initialize do not
            // trigger a price request.
            DateTimePickerDataContext.PropertyChanged += DateTimePickerDataContextPropertyChanged;

            // This baseline stops the first picker notification with an unchanged range from
            // refetching the price.
            oldStartDateTime = DateTimePickerDataContext.DateFilterStart;
            oldEndDateTime = DateTimePickerDataContext.DateFilterEnd;
        }

        private async Task GoToPricesCommandExecute()
        {
            // With no public hours no navigation happens. Otherwise the list becomes the argument
            // of ParkingsPricesViewModel.Prepare.
            if (CurrentParkingDetails?.PublicHours == null)
            {
                DialogHelper.ShowErrorToast(Content.Translations.Resources.Error_No_Prices_Parking_Detail);
                return;
            }

            await NavigationService.Navigate<ParkingsPricesViewModel, List<PublicHour>>(CurrentParkingDetails?.PublicHours);
        }

        private async Task GoToPrivilegeCommandExecute()
        {
            await NavigationService.Navigate<ParkingsPrivilegeViewModel>();
        }

        private async void DateTimePickerDataContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The snapshot is updated before the request, so later events compare against the
            // newest range.
            if (oldStartDateTime != DateTimePickerDataContext.DateFilterStart || oldEndDateTime != DateTimePickerDataContext.DateFilterEnd)
            {
                oldStartDateTime = DateTimePickerDataContext.DateFilterStart;
                oldEndDateTime = DateTimePickerDataContext.DateFilterEnd;

                DateParameters dateParameters = new DateParameters()
                {
                    StartDate = DateTimePickerDataContext.DateFilterStart.ToLocalDateString(),
                    EndDate = DateTimePickerDataContext.DateFilterEnd.ToLocalDateString()
                };
                // Until the details have loaded there is nothing to attach a price to, and the
                // change is only recorded.
                if (CurrentParkingDetails != null)
                {
                    using (BusyContext busyContext = StartBusyContext())
                    {
                        if (await ParkingLogic.GetParkingPrice(CurrentParking?.Id, dateParameters, userLogic.FBUserId) is var suc && suc.IsSuccess)
                        {
                            // A later date change has asked for its own price; this older answer
                            // is dropped.
                            if (dateParameters.StartDate != oldStartDateTime.ToLocalDateString() || dateParameters.EndDate != oldEndDateTime.ToLocalDateString()) return;
                            ParkingPrice parkingPrice = suc.Results;
                            // Only CurrentParking is raised afterwards, because CalculedPrice is
                            // changed on the existing objects.
                            CurrentParkingDetails.CalculedPrice = parkingPrice.CalculedPrice;
                            CurrentParking.CalculedPrice = parkingPrice.CalculedPrice;

                            RaisePropertyChanged(() => CurrentParking);
                        }
                        else
                        {
                            suc.HandleGenericErrors();
                        }
                    }
                }
            }
        }

        private async Task GoToEnergyCommandExecute()
        {
            await NavigationService.Navigate<ParkingsEnergyViewModel>();
        }
    }
}
