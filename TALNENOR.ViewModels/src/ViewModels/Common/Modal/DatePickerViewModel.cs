/*
 * Drives a modal date picker. Prepare takes the start value and an end-date flag, and both
 * currentDateTime and ChoosenTime start at that value. ValidateCommand closes with the date the
 * user picked. The close command instead returns the untouched original, so dismissing the modal
 * leaves the caller's date as it was.
 */
using System;
using System.Threading.Tasks;
using TALNENOR.Models.Entities.Common;
using TALNENOR.ViewModels.ViewModels.Base;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace TALNENOR.ViewModels.ViewModels.Common.Modal
{
    public class DatePickerViewModel : BaseViewModel, IMvxViewModel<ValueTuple<DateTime, bool>, DateTimeParam>
    {
        private DateTime currentDateTime;

        #region Fields
        private DateTime choosenDateTime;

        private MvxAsyncCommand validateCommand;
        #endregion
        #region Properties
        public DateTime ChoosenTime
        {
            get => choosenDateTime;
            set => SetProperty(ref choosenDateTime, value);
        }
        public bool IsEndDate { get; set; }
        #endregion
        #region Commands
        public MvxAsyncCommand ValidateCommand
        {
            get { return validateCommand ?? (validateCommand = new MvxAsyncCommand(() => NavigationService.Close(this, new DateTimeParam(ChoosenTime)))); }
        }
        #endregion

        public void Prepare(ValueTuple<DateTime, bool> parameter)
        {
            this.currentDateTime = parameter.Item1;
            this.choosenDateTime = parameter.Item1;
            this.IsEndDate = parameter.Item2;
        }

        protected override Task CloseViewModelCommandExecute()
        {
            return NavigationService.Close(this, new DateTimeParam(currentDateTime));
        }
    }
}
