/*
 * Reservation tab fragment that listens to its view model. Each time the tab appears it refreshes
 * any pending booking. When the view model sets a non-null ExtendBookingContext, the fragment runs
 * ExtendBookingCommand to start extending that booking.
 */
using Android.OS;
using Android.Views;
using TALNENOR.ViewModels.ViewModels.Home;
using IxveVik.Droid.Views.Base;

namespace IxveVik.Droid.Views.Home
{
    public class ReservationFragment : BaseTabBarFragment<ReservationViewModel>
    {
        protected override int LayoutId => Resource.Layout.fragment_reservation;
        
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = base.OnCreateView(inflater, container, savedInstanceState);

            // Without this subscription, OnViewModelPropertyChanged below would never be called.
            SubscribeToPropertyChanged();
            
            return view;
        }

        public override void FragmentAppeared()
        {
            ViewModel?.RefreshPendingBookingIfNeededCommand.Execute();
        }
        
        protected override void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Setting the context back to null does not trigger the command.
            if (e.PropertyName.Equals(nameof(ReservationViewModel.ExtendBookingContext)) && ViewModel.ExtendBookingContext != null)
            {
                ViewModel.ExtendBookingCommand.Execute();
            }
        }
    }
}
