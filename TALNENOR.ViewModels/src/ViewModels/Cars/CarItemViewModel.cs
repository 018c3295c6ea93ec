/*
 * Wraps one Car as a list row, where a row with a null Model is the add-a-car cell and never shows
 * a check mark. Update opens the car editor with the current Model, and only a non-null result
 * replaces Model and notifies the view.
 */
using TALNENOR.Models.Entities.Cars;
using TALNENOR.ViewModels.ViewModels.Base;
using Ikotools.Shared.Mvvm.Extensions;
using MvvmCross.Commands;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace TALNENOR.ViewModels.ViewModels.Cars
{
    public class CarItemViewModel : BaseEntityViewModel<Car>
    {
        private bool isChecked;
        private MvxAsyncCommand updateCommand;

        /// <summary>
        /// IsCheckDisplayed is derived from IsChecked, so its change has to be raised here as well.
        /// </summary>
        public bool IsChecked { get { return isChecked; } set { SetProperty(ref isChecked, value); RaisePropertyChanged(nameof(IsCheckDisplayed)); } }
        public bool IsAddCell => Model == null;
        public bool IsCheckDisplayed => !IsAddCell && IsChecked;

        public MvxAsyncCommand UpdateCommand => updateCommand ?? (updateCommand = new MvxAsyncCommand(UpdateCommandExecute));
        private async Task UpdateCommandExecute()
        {
            Car response = await NavigationService?.Navigate<Car, Car>(typeof(CarViewModel), Model);

            if (response != null)
            {
                Model = response;
                await RaisePropertyChanged(() => Model);
            }
        }
    }
}
