/*
 * Drives a booking screen made of a web view plus two dropdowns, one for choosing a payment card
 * and one for extending the booking, and pushes the user's choices into BookingViewModel. When the
 * view model's Url changes, the fragment sets IsBusy and loads that address. The web view client
 * reports each URL change back through OnUrlChanged, which clears IsBusy and forwards a differing
 * URL to UpdateUrlCommand. Widget handlers are attached in OnCreateView and detached in
 * OnDestroyView.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Webkit;
using Android.Widget;

using AndroidX.AppCompat.Widget;
using AndroidX.Core.Content;

using CheeseBind;

using MvvmCross.WeakSubscription;
using MvvmCross.Platforms.Android.Presenters.Attributes;

using TALNENOR.Content.Translations;
using TALNENOR.ViewModels.ViewModels.Base;
using TALNENOR.ViewModels.ViewModels.Home;
using TALNENOR.ViewModels.ViewModels.Common.Modal;

using Application = Android.App.Application;

using IxveVik.Droid.Handlers;
using IxveVik.Droid.Views.Base;
using TALNENOR.ViewModels.ViewModels.Parkings;

namespace IxveVik.Droid.Views.Modals
{
    /// <summary>
    /// The fragment can be shown in either of two containers, depending on which of these host view
    /// models presents it.
    /// </summary>
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, EnterAnimation = Resource.Animation.right_2_left, ExitAnimation = Resource.Animation.left_2_right)]
    [MvxFragmentPresentation(typeof(ParkingDetailsViewModel), Resource.Id.detailsFrame, EnterAnimation = Resource.Animation.right_2_left, ExitAnimation = Resource.Animation.left_2_right)]
    public class BookingFragment : BaseOverlayFragment<BookingViewModel>, IModalFragment
    {
        protected override int LayoutId => Resource.Layout.fragment_booking;

        [BindView(Resource.Id.webViewPage)] WebView webView;
        [BindView(Resource.Id.card_spinner)] AppCompatSpinner cardSpinner;
        [BindView(Resource.Id.extendSpinner)] Spinner extendSpinner;
        [BindView(Resource.Id.endTimeTextView)] TextView endTimeTextView;
        [BindView(Resource.Id.extendLayer)] LinearLayout extendLayer;
        [BindView(Resource.Id.CGVTextView)] TextView cgvTextView;

        /// <summary>
        /// Keeping this token keeps the weak subscription to ViewModel.PropertyChanged alive while
        /// the fragment exists.
        /// </summary>
        private MvxNotifyPropertyChangedEventSubscription? propertyChangedToken;
        /// <summary>
        /// Holds the cardview_dark_background colour, resolved once in OnCreateView and reused for
        /// the end-time text and the selected extension item.
        /// </summary>
        private Color aquaBlueColor;

        #region Control Life Cycle
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            View view = base.OnCreateView(inflater, container, savedInstanceState);
            // Binds the [BindView] fields from the inflated view, so it must run before any widget
            // field below is touched.
            InjectCheese(view);

            aquaBlueColor = new Color(ContextCompat.GetColor(Application.Context, Resource.Color.cardview_dark_background));

            // Every page navigation is handed to OnUrlChanged.
            var webViewClient = new NoBrowserRedirectionWebViewClient
            {
                OnUrlChanged = OnUrlChanged
            };

            webView.Settings.JavaScriptEnabled = true;

            webView.SetWebViewClient(webViewClient);

            // Subscribed only after the widgets are bound, because OnPropertyChanged writes to
            // cardSpinner and webView.
            propertyChangedToken = ViewModel.WeakSubscribe(OnPropertyChanged);
            if (cardSpinner != null)
            {
                var adapter = new ArrayAdapter<string>(this.Context, Resource.Layout.title_layout, ViewModel?.CardsActionDropdownWordings);

                // The handler is attached before the adapter, so the selection Android reports for
                // the first item also reaches ObjectSpinnerItemSelected.
                cardSpinner.ItemSelected += ObjectSpinnerItemSelected;

                cardSpinner.Adapter = adapter;
            }


            if (extendSpinner != null)
            {
                extendSpinner.ItemSelected += ObjectExtendSpinnerItemSelected;
                extendSpinner.Adapter = new ArrayAdapter<string>(this.Context, Resource.Layout.simple_extend_title, ViewModel?.ExtendBookingTime);
            }

            if (endTimeTextView != null)
            {
                if (ViewModel.IsExtendContext)
                    endTimeTextView.SetTextColor(aquaBlueColor);
            }

            if (extendLayer != null)
                extendLayer.Click += EndTimeTextViewClick;

            if (cgvTextView != null)
            {
                string str = TALNENOR.Content.Translations.Resources.Booking_CGV_Low_Res;
                var span = new SpannableString(str);

                // Bolds and underlines the three characters of the first "CGV", for example 10 to
                // 12 when it starts at index 10; without a match the layout's own text stays.
                if (str.Contains("CGV"))
                {
                    int index = str.IndexOf("CGV");

                    span?.SetSpan(new StyleSpan(TypefaceStyle.Bold), index, index + 3, SpanTypes.ExclusiveExclusive);
                    span?.SetSpan(new UnderlineSpan(), index, index + 3, SpanTypes.ExclusiveExclusive);

                    cgvTextView.TextFormatted = span;
                }
            }
            return view;
        }

        /// <summary>
        /// Detaches the handlers attached in OnCreateView so the widgets stop calling into this
        /// fragment.
        /// </summary>
        public override void OnDestroyView()
        {
            if (cardSpinner != null)
                cardSpinner.ItemSelected -= ObjectSpinnerItemSelected;
            if (extendSpinner != null)
                extendSpinner.ItemSelected -= ObjectExtendSpinnerItemSelected;
            if (extendLayer != null)
                extendLayer.Click -= EndTimeTextViewClick;
            base.OnDestroyView();
        }

        private void EndTimeTextViewClick(object sender, System.EventArgs e)
        {
            extendSpinner?.PerformClick();
        }

        /// <summary>
        /// The bound is checked against CardsWithPlaceholder, but the card is taken from
        /// UserPayementWay at the same position; with a count of 3, positions 0 to 2 set
        /// CardSelected and any higher one is ignored.
        /// </summary>
        private void ObjectSpinnerItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            if (ViewModel != null)
            {
                var count = ViewModel.CardsWithPlaceholder?.Count;
                if (count > e.Position && count != null)
                    ViewModel.CardSelected = ViewModel.UserPayementWay![e.Position];
            }
        }

        /// <summary>
        /// Recolours the spinner's first child, the view showing the current choice, then converts
        /// position to minutes in 30-minute steps: position 0 gives 30 and position 2 gives 90. The
        /// price update is started but not awaited.
        /// </summary>
        private void ObjectExtendSpinnerItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            ((TextView)((ViewGroup)e.Parent).GetChildAt(0)).SetTextColor(aquaBlueColor);
            if (ViewModel != null)
            {
                var count = ViewModel.ExtendBookingTime?.Count;
                if (count > e.Position && count != null && ViewModel != null)
                {
                    ViewModel.ExtendTime = (e.Position + 1) * 30;
                    ViewModel?.UpdatePriceCommand.ExecuteAsync();
                }
            }
        }

        void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("CardsActionDropdownWordings"))
                cardSpinner.Adapter = new ArrayAdapter<string>(this.Context, Resource.Layout.title_layout, ViewModel?.CardsActionDropdownWordings);
            else if (e.PropertyName.Equals("Url"))
            {
                ViewModel.IsBusy = true;
                webView.LoadUrl(ViewModel.Url);
            }
        }

        /// <summary>
        /// A report of the URL the view model already holds is ignored; any other URL clears IsBusy
        /// and goes to UpdateUrlCommand.
        /// </summary>
        void OnUrlChanged(string url)
        {
            if (ViewModel != null && !string.Equals(ViewModel?.Url, url))
            {
                ViewModel.IsBusy = false;
                ViewModel?.UpdateUrlCommand.Execute(url);
            }
        }
        #endregion
    }
}
