/*
 * Creates or edits a Car through a form of TextFieldChecker fields. Prepare stores the car to
 * edit, and a car with no Id counts as a new car. Initialize then fills the fields from that car.
 * Each field in checkableFields is weakly subscribed, so any change re-evaluates whether Validate
 * may run and refreshes the fuel or plug label. Validate checks the fields and builds a Car from
 * their text. It saves the Car through IUserCarLogic, caches the saved car as the last car used
 * and closes with it as the result. Cancelling closes with null.
 */
using TALNENOR.Content.Translations;
using TALNENOR.Interop.Common;
using TALNENOR.Interop.Logics;
using TALNENOR.Models.Entities.Cars;
using TALNENOR.Models.Enum;
using TALNENOR.ViewModels.Common;
using TALNENOR.ViewModels.Extensions;
using TALNENOR.ViewModels.Helpers;
using TALNENOR.ViewModels.ViewModels.Base;
using MvvmCross.Commands;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MvvmCross.WeakSubscription;
using Ikotools.Shared.Mvvm.Extensions;

namespace TALNENOR.ViewModels.ViewModels.Cars
{
    public class CarViewModel : BaseViewModel,
                                MvvmCross.ViewModels.IMvxViewModel<Car, Car>,
                                MvvmCross.ViewModels.IMvxViewModelResult<Car>
    {
        private Car paramCar;
        private MvxAsyncCommand validateCommand;
        private MvxCommand<string> fuelSelectedCommand;
        private MvxCommand<string> plugSelectedCommand;
        private readonly IUserCarLogic carLogic;

        public MvxAsyncCommand ValidateCommand => validateCommand ?? (validateCommand = new MvxAsyncCommand(ValidateCommandExecute, ValidateCommandCanExecute));
        public MvxCommand<string> FuelSelectedCommand => fuelSelectedCommand ?? (fuelSelectedCommand = new MvxCommand<string>(FuelSelectedCommandExecute));
        public MvxCommand<string> PlugSelectedCommand => plugSelectedCommand ?? (plugSelectedCommand = new MvxCommand<string>(PlugSelectedCommandExecute));

        public string PageTitle => IsNewCar ? Resources.Car_Title_New : Resources.Car_Title_Update;
        public string CTAText => IsNewCar ? Resources.Car_SaveCar_CTA : Resources.Car_UpdateCar_CTA;

        public TextFieldChecker Name { get => name; set => SetProperty(ref name, value); }
        public TextFieldChecker Registration { get => registration; set => SetProperty(ref registration, value); }

        public TextFieldChecker Brand { get => brand; set => SetProperty(ref brand, value); }
        public TextFieldChecker CarModel { get => carModel; set => SetProperty(ref carModel, value); }
        public TextFieldChecker Year { get => year; set => SetProperty(ref year, value); }
        public TextFieldChecker Country { get => country; set => SetProperty(ref country, value); }
        public TextFieldChecker Fuel
        {
            get => fuel;
            set { SetProperty(ref fuel, value); RaisePropertyChanged(() => FuelLabel); }
        }

        public TextFieldChecker Plug
        {
            get => plug;
            set { SetProperty(ref plug, value); RaisePropertyChanged(() => PlugLabel); }
        }

        #region specific properties
        /// <summary>
        /// Fuel and Plug hold enum member names, not display text; a value that is empty or unknown,
        /// as it is for a new car before a choice is made, gives no label.
        /// </summary>
        public string FuelLabel => Enum.TryParse(Fuel.TextFieldValue, out FuelType fuelType) ? CarSelectionExtension.FuelTypeToText(fuelType) : null;
        /// <summary>
        /// Works like FuelLabel. For example, Plug holding "Type2" parses and maps to that plug's
        /// display text, while an empty Plug gives null.
        /// </summary>
        public string PlugLabel => Enum.TryParse(Plug.TextFieldValue, out PlugType plugType) ? CarSelectionExtension.PlugTypeToText(plugType) : null;
        #endregion

        public List<string> FuelSelectionDropdown => new List<string>
        {
            CarSelectionExtension.FuelTypeToText(FuelType.Electric),
            CarSelectionExtension.FuelTypeToText(FuelType.LPG),
            CarSelectionExtension.FuelTypeToText(FuelType.Petrol),
            CarSelectionExtension.FuelTypeToText(FuelType.Diesel),
            CarSelectionExtension.FuelTypeToText(FuelType.E85)
        };

        public List<string> PlugSelectionDropdown => new List<string>
        {
            CarSelectionExtension.PlugTypeToText(PlugType.TypeE),
            CarSelectionExtension.PlugTypeToText(PlugType.Type2)
        };

        private bool IsNewCar => paramCar == null;
        private TextFieldChecker name = new TextFieldChecker();
        private TextFieldChecker registration = new TextFieldChecker();
        private TextFieldChecker brand = new TextFieldChecker();
        private TextFieldChecker carModel = new TextFieldChecker();
        private TextFieldChecker year = new TextFieldChecker();
        private TextFieldChecker country = new TextFieldChecker();
        private TextFieldChecker fuel = new TextFieldChecker();
        private TextFieldChecker plug = new TextFieldChecker();
        private readonly List<ICheckable> checkableFields = new List<ICheckable>();
        /// <summary>
        /// Keeps the weak subscription tokens referenced. MvvmCross weak subscriptions stop
        /// delivering events once their token is collected.
        /// </summary>
        private List<MvxNotifyPropertyChangedEventSubscription> fieldChangedTokens = new List<MvxNotifyPropertyChangedEventSubscription>();

        public CarViewModel(IUserCarLogic carLogic)
        {
            this.carLogic = carLogic;

            // Year and Country are left out. They are not required for ValidateCommandCanExecute,
            // are not run through Check and are not subscribed for changes.
            checkableFields.AddRange(new List<TextFieldChecker>
            {
                Name, Brand, CarModel, Registration, Fuel, Plug
            });

            //Start listening to those fields modifications
            checkableFields.OfType<TextFieldChecker>().ForEachItem(f => { fieldChangedTokens.Add(f.WeakSubscribe(OnTextFieldChanged)); });
        }

        #region navigation
        public void Prepare(Car car)
        {
            // Callers creating a car pass a new Car with no Id, as MyCarsViewModel does. In that
            // case paramCar stays null, so IsNewCar picks the "new" title and button text.
            if (car.Id == null)
                car = null;

            paramCar = car;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            if(paramCar != null)
            {
                //Prefill the fields
                Name.TextFieldValue = paramCar.Name;
                Brand.TextFieldValue = paramCar.Brand;
                CarModel.TextFieldValue = paramCar.Model;
                Year.TextFieldValue = paramCar.Year;
                Country.TextFieldValue = paramCar.Country;
                // Fuel and Plug are stored as enum member names, which is the form FuelLabel,
                // PlugLabel and ValidateCommandExecute parse back.
                Fuel.TextFieldValue = paramCar.FuelType.ToString();
                Plug.TextFieldValue = paramCar.PlugType.ToString();
                // The registration is shown upper-cased, and a null Immat becomes an empty field
                // rather than null.
                Registration.TextFieldValue = paramCar.Immat?.ToUpper() ?? string.Empty;
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Receives every property change of a subscribed field, with sender being the
        /// TextFieldChecker that changed.
        /// </summary>
        private void OnTextFieldChanged(object sender, PropertyChangedEventArgs e)
        {
            ValidateCommand.RaiseCanExecuteChanged();
            if (sender == Fuel)
                RaisePropertyChanged(() => FuelLabel);
            if (sender == Plug)
                RaisePropertyChanged(() => PlugLabel);
        }

        /// <summary>
        /// Enabled only when every checkable field HasValue. This says nothing about whether Check
        /// will pass.
        /// </summary>
        private bool ValidateCommandCanExecute()
        {
            return !checkableFields.Exists(f => !f.HasValue());
        }

        private async Task ValidateCommandExecute()
        {
            bool hasError = false;
            foreach (ICheckable field in checkableFields)
            {
                // With |= the loop does not stop at the first failure, so Check runs on every
                // field. For example, Name failing and Plug passing still leaves hasError true.
                hasError |= !field.Check();
            }

            if (hasError)
                return;

            // The parse result is not checked. If the text is not a member name, the out value is
            // the enum's default.
            Enum.TryParse(Fuel.TextFieldValue, out FuelType fuelType);
            Enum.TryParse(Plug.TextFieldValue, out PlugType plugType);

            // Id is copied from paramCar, so it is null for a new car. Picture is always sent as
            // null.
            Car newCarInformations = new Car
            {
                Id = paramCar?.Id,
                Name = Name.TextFieldValue,
                Brand = Brand.TextFieldValue,
                Model = CarModel.TextFieldValue,
                Year = Year.TextFieldValue,
                Country = Country.TextFieldValue,
                FuelType = fuelType,
                PlugType = plugType,
                Immat = Registration.TextFieldValue,
                Picture = null
            };

            var result = await carLogic.CreateOrUpdateCar(newCarInformations);

            // The Car returned by the logic layer, not the local newCarInformations, is cached and
            // handed back to the caller.
            if (result.IsSuccess)
            {
                Car newCar = result.Results;
                await carLogic.CacheLastCarUsed(newCar);
                await NavigationService.Close(this, newCar);
            }
            else if (!result.HandleGenericErrors())
            {
                // Reached only when HandleGenericErrors returns false. A null message is shown as
                // an empty toast.
                DialogHelper.ShowErrorToast(result.FormattedErrorMessages ?? "");
            }
        }

        protected override Task CloseViewModelCommandExecute()
        {
            // Cancelling returns a null Car, which CarItemViewModel and MyCarsViewModel treat as
            // nothing saved.
            return NavigationService.Close(this, (Car)null);
        }

        private void FuelSelectedCommandExecute(string fuelType)
        {
            // The dropdown passes display text. It is mapped back to the enum and stored by member
            // name, so FuelLabel and the parse in ValidateCommandExecute can read it.
            Fuel.TextFieldValue = CarSelectionExtension.FuelTextToType(fuelType).ToString();
        }

        private void PlugSelectedCommandExecute(string plugType)
        {
            Plug.TextFieldValue = CarSelectionExtension.PlugTextToType(plugType).ToString();
        }
        #endregion
    }
}
