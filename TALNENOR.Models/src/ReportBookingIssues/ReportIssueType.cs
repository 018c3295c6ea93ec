using MvvmCross.ViewModels;

namespace TALNENOR.Models.ReportBookingIssues
{
    /// <summary>
    /// One issue type offered on the report screen; the screen keeps exactly one activated.
    /// </summary>
    public class ReportIssueType : MvxNotifyPropertyChanged
    {
        private string label;
        private bool isActivated;

        public string Label
        {
            get => label;
            set => SetProperty(ref label, value);
        }

        public bool IsActivated
        {
            get => isActivated;
            set => SetProperty(ref isActivated, value);
        }
    }
}
