using System;
using TALNENOR.ViewModels.Helpers;
using TALNENOR.ViewModels.ViewModels.Common;

namespace TALNENOR.ViewModels.ViewModels.Base {
    public class BaseWithDatePickerViewModel 
        : BaseViewModel
        , IWithDatePicker {
        private DateTimePickerDataContext dateTimePickerData;
        
        public DateTimePickerDataContext DateTimePickerDataContext {
            // Created lazily, so the getter returns null only after null is assigned through the
            // setter.
            get => dateTimePickerData ?? (dateTimePickerData = new DateTimePickerDataContext((DateTime?)null, null, NavigationService));
            set => SetProperty(ref dateTimePickerData, value);
        }

        public void UpdateDatePickerWithHourOfNow () {
            //In case of user set current date and set "any" time then switch on this day again => set current hour instead of 00
            DateTime savedDate = DateTimePickerDataContext.DateFilterStart;
            DateTime roundedNow = DateHelper.GetRoundedStartDateTime (DateTime.Now);
            // Only a start earlier than the rounded current time is moved forward; later starts
            // are kept.
            if (savedDate < roundedNow) {
                DateTimePickerDataContext.DateFilterStart = roundedNow;
                DateTimePickerDataContext.CheckMinimumDiff (true);
                DateTimePickerDataContext.NotifyHourModification ();
            }
        }
    }
}
