/*
 * Lists the user's cars plus a trailing add-a-car row, checks the last car used, and lets the user
 * pick another. Prepare's flag makes the screen a picker: when it is true, picking a car or
 * closing returns currentSelectedCar to the caller. LoadAllCars fetches the cars and the cached
 * last car. It runs on Initialize, on refresh and after a car is saved from the add row. Picking a
 * different car caches it as the last car used through IUserCarLogic.
 */
using TALNENOR.Interop.Logics;
using TALNENOR.Models.Entities.Cars;
using TALNENOR.ViewModels.Extensions;
using TALNENOR.ViewModels.ViewModels.Base;
using Ikotools.Shared.Mvvm.Extensions;
using MvvmCross.Commands;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TALNENOR.ViewModels.ViewModels.Cars
{
    public class MyCarsViewModel : BaseViewModel,
                                   MvvmCross.ViewModels.IMvxViewModel<bool, Car>,
                                   MvvmCross.ViewModels.IMvxViewModelResult<Car>
    {
        private readonly IUserCarLogic carLogic;
        private bool expectingSelectedCard;
        private Car currentSelectedCar;
        private MvxAsyncCommand<CarItemViewModel> itemClickCommand;
        private bool isRefreshing;
        private List<CarItemViewModel> items;
        private IMvxAsyncCommand refreshCommand;

        public IMvxAsyncCommand RefreshCommand => refreshCommand ?? (refreshCommand = new MvxAsyncCommand(RefreshCommandExecute));
        public virtual bool IsRefreshing { get => isRefreshing; set => SetProperty(ref isRefreshing, value); }
        public List<CarItemViewModel> Items { get => items; set => SetProperty(ref items, value); }
        public MvxAsyncCommand<CarItemViewModel> ItemClickCommand => itemClickCommand ?? (itemClickCommand = new MvxAsyncCommand<CarItemViewModel>(ItemClickCommandExecute));
        
        public MyCarsViewModel(IUserCarLogic carLogic)
        {
            this.carLogic = carLogic;
        }
        #region navigation
        public void Prepare(bool parameter)
        {
            expectingSelectedCard = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            using(StartBusyContext())
            {
                await LoadAllCars();
            }
        }
        #endregion

        #region Navigation
        protected override async Task CloseViewModelCommandExecute()
        {
            if (expectingSelectedCard)
            {
                // currentSelectedCar is null when no last car was cached and none has been picked.
                await NavigationService.Close(this, currentSelectedCar);
            }
            else
            {
                await base.CloseViewModelCommandExecute();
            }
        }
        #endregion

        #region Data fetching
        private async Task LoadAllCars()
        {
            var response = await carLogic.GetAllCars();

            if (response.IsSuccess)
            {
                List<Car> allCars = response.Results;

                // The null entry becomes the add cell (IsAddCell). It is appended last, so it
                // appears after the cars.
                allCars.Add(null); //add AddCarItem

                List<CarItemViewModel> carsVm = allCars.ToViewModels<Car, CarItemViewModel>();

                currentSelectedCar = await carLogic.GetLastCarUsed();

                // When no last car is cached the right side is null, so the first item whose
                // Model?.Id is null is checked, including the add cell. IsCheckDisplayed keeps the
                // mark hidden on the add cell.
                CarItemViewModel selectedItem = carsVm.FirstOrDefault(c => c.Model?.Id == currentSelectedCar?.Id);

                if (selectedItem != null)
                    selectedItem.IsChecked = true;

                Items = carsVm;
            }
            else
            {
                // On failure only the add cell is listed, so a car can still be created.
                response.HandleGenericErrors();
                //Show the AddCell
                Items = new List<Car> { null }.ToViewModels<Car, CarItemViewModel>();
            }
        }
        #endregion

        #region Commands
        private async Task RefreshCommandExecute()
        {
            IsRefreshing = true;

            await LoadAllCars();

            IsRefreshing = false;
        }

        private async Task ItemClickCommandExecute(CarItemViewModel carItemVM)
        {
            if (carItemVM.Model == null) //We clicked on the AddCarItem
            {
                // The empty Car has no Id, so CarViewModel treats it as a new car. The list is
                // reloaded only when a car was saved, meaning a non-null result.
                var response = await NavigationService.Navigate<Car, Car>(typeof(CarViewModel), new Car());

                if (response != null)
                {
                    using (StartBusyContext())
                    {
                        await LoadAllCars();
                    }
                }
            }
            else
            {
                //Deseelect all
                if (currentSelectedCar == null || currentSelectedCar.Id != carItemVM.Model.Id)
                {
                    // Reached only when the tapped car's Id differs from the current one. Clearing
                    // every item first leaves a single check, and the toggle then sets the tapped
                    // item to true because it was just cleared.
                    using (StartBusyContext())
                    {
                        Items.ForEach(i => i.IsChecked = false);

                        carItemVM.IsChecked = !carItemVM.IsChecked;

                        //Persist the current selected car globally
                        currentSelectedCar = carItemVM.Model;
                        await carLogic.CacheLastCarUsed(carItemVM.Model);

                        // In picker mode, CloseViewModelCommandExecute returns the car just stored
                        // in currentSelectedCar.
                        if (expectingSelectedCard)
                        {
                            await CloseViewModelCommand.ExecuteAsync(null);
                        }
                    }
                }
                else if (expectingSelectedCard)
                {
                    // The car already in use is returned as it is.
                    await CloseViewModelCommand.ExecuteAsync(null);
                }
            }
        }
        #endregion

    }
}
