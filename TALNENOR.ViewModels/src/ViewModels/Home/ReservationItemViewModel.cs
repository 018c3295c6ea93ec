/*
 * View model for one booking row that wraps a BookingPreview, builds date and hour labels when the
 * model is set, and exposes extend, stop and cancel commands. Stop and cancel both run a logic
 * call inside the parent's busy context. On success they reload the parent and publish a
 * BookingDoneMessage; on failure they show an error toast. Parent must be assigned before stop or
 * cancel runs, because both dereference it directly.
 */
using Acr.UserDialogs;
using TALNENOR.Content.Translations;
using TALNENOR.Interop.Logics;
using TALNENOR.Models.Entities.Booking;
using TALNENOR.Models.Enum;
using TALNENOR.Models.Messages;
using TALNENOR.ViewModels.Helpers;
using TALNENOR.ViewModels.ViewModels.Base;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using Newtonsoft.Json;
using Refit.Insane.PowerPack.Data;
using System;
using System.Threading.Tasks;

namespace TALNENOR.ViewModels.ViewModels.Home
{
    public class ReservationItemViewModel : BaseEntityViewModel<BookingPreview>
    {
        private bool isChecked;
        private MvxCommand extandCommand;
        private MvxAsyncCommand stopCommand;
        private MvxAsyncCommand cancelCommand;
        /// <summary>
        /// Both logic services are resolved from the IoC container on first use and then reused.
        /// </summary>
        private IParkingLogic parkingLogic;
        private IUserLogic userLogic;
        
        public ReservationViewModel Parent { get; set; }

        public bool IsChecked { get => isChecked; set => SetProperty(ref isChecked, value); }
        /// <summary>
        /// A booking counts as in progress only while its status is InProgress.
        /// </summary>
        public bool IsBookingInProgress => Model != null && Model.Status == BookingStatus.InProgress;
        /// <summary>
        /// False when no model is set.
        /// </summary>
        public bool IsToComeUpBooking => Model != null && Model.Status == BookingStatus.ToComeUp;
        /// <summary>
        /// Each command is created on first access and the same instance is returned afterwards.
        /// </summary>
        public MvxCommand ExtendCommand => extandCommand ?? (extandCommand = new MvxCommand(ExtendCommandExecute));
        public MvxAsyncCommand StopCommand => stopCommand ?? (stopCommand = new MvxAsyncCommand(StopCommandExecute));
        public MvxAsyncCommand CancelCommand => cancelCommand ?? (cancelCommand = new MvxAsyncCommand(CancelCommandExecute));

        public string DateLabel { get; set; }
        public string HoursLabel { get; set; }

        protected override void OnModelSet()
        {
            base.OnModelSet();

            // Labels are set only when both dates parse; otherwise they keep their earlier values,
            // which are null on a new instance.
            if(DateHelper.TryParseDateTimeLocalKind(Model?.EndDate, out DateTime endDate) 
                && DateHelper.TryParseDateTimeLocalKind(Model?.StartDate, out DateTime startDate))
            {
                // "D" is the current culture's long date pattern, and "t" below is its short time
                // pattern.
                DateLabel = startDate.ToString("D");
                // The format string receives the start time as its first argument and the end time
                // as its second.
                HoursLabel = string.Format(Resources.Booking_Cell_Hours, startDate.ToString("t"), endDate.ToString("t"));
            }   
        }

        private async Task StopCommandExecute()
        {
            parkingLogic = parkingLogic ?? Mvx.IoCProvider.Resolve<IParkingLogic>();
            userLogic = userLogic ?? Mvx.IoCProvider.Resolve<IUserLogic>();

            Response response = null;
            // The busy context is disposed before the response is handled, so it has ended by the
            // time the reload starts or the toast appears.
            using (var ctx = Parent.StartBusyContext())
            {
                // A missing energy value is sent as 0.
                response = await parkingLogic.ForceStopSynchro(
                    userLogic.FBUserToken, Model?.Parking?.Id, Model.StationId, Model.Id, Model.MinPower, 
                    Model.MaxPower, Model.CalendarPower, Model.Energy?.Value ?? 0);
            }

            if (response.IsSuccess)
            {
                // The parent list is reloaded before the message is published.
                await Parent.Load();
                Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new BookingDoneMessage(this));
            }
            else
            {
                DialogHelper.ShowErrorToast(response.FormattedErrorMessages);
            }
        }

        private void ExtendCommandExecute()
        {
            // Does nothing when Parent is null.
            Parent?.OpenExtendBooking(Model);
        }

        private async Task CancelCommandExecute()
        {
            userLogic = userLogic ?? Mvx.IoCProvider.Resolve<IUserLogic>();

            Response response = null;
            using (var ctx = Parent.StartBusyContext())
            {
                response = await userLogic.CancelToComeUpBooking(Model);
            }

            if (response.IsSuccess)
            {
                await Parent.Load();
                Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new BookingDoneMessage(this));
            }
            else
            {
                DialogHelper.ShowErrorToast(response.FormattedErrorMessages);
            }
        }
    }
}
