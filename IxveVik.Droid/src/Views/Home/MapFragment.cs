/*
 * Draws a Google map of parkings as custom bitmap pins and keeps it in step with MapViewModel.
 * OnViewCreated hosts a SupportMapFragment and asks for the map asynchronously. OnMapReady then
 * wires the listeners, reports the centre point, draws the pins and centres the camera.
 * Afterwards, view model property changes act as one-shot signals: they move the camera, redraw
 * pins, highlight the selected parking or open booking screens. Marker taps and camera events flow
 * back into view model commands. Shared state ties it together: mapPins, the selected-pin
 * bookkeeping, currentZoom and movementInitiatedByApp, which stops camera moves made by the app
 * from triggering a parking refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Gms.Common.Apis;
using Android.Gms.Location;
using Android.Graphics;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics.Drawables;
using Android.Locations;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Content;
using IxveVik.Droid.Extensions;
using TALNENOR.Models.Enum;
using TALNENOR.ViewModels.Helpers;
using TALNENOR.ViewModels.ViewModels.Base;
using TALNENOR.ViewModels.ViewModels.Home;
using AndroidX.Core.Content;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using TALNENOR.Models.Common;
using TALNENOR.Models.Entities.Parkings;
using TALNENOR.Models.Extensions;
using IxveVik.Droid.Views.Base;
using TALNENOR.Content.Translations;
using CheeseBind;
using Google.Android.Material.BottomSheet;
using Xamarin.Essentials;
using static Android.Gms.Maps.GoogleMap;
using static Google.Android.Material.BottomSheet.BottomSheetBehavior;

namespace IxveVik.Droid.Views.Home
{
    /// <summary>
    /// Listens to the map itself for marker taps, info-window taps, camera idle and camera move
    /// start, so all map callbacks land in this fragment.
    /// </summary>
    public class MapFragment : BaseTabBarFragment<MapViewModel>, IOnMapReadyCallback, IOnMarkerClickListener, IOnInfoWindowClickListener, IOnCameraIdleListener, IOnCameraMoveStartedListener
    {
        private const float DefaultZoom = 12f;
        /// <summary>
        /// Zoom used when focusing a parking or search result; MoveCameraTo raises it to the
        /// current zoom if the user is already closer in.
        /// </summary>
        private const float ZoomOnParking = 14f;
        /// <summary>
        /// Request code that ties the system's location-settings dialog result back to
        /// OnActivityResult.
        /// </summary>
        private const int REQUEST_CHECK_SETTINGS = 1;

        /// <summary>
        /// Becomes true only at the end of OnMapReady; MoveCameraTo ignores every call before that.
        /// </summary>
        private bool mapReady;
        private bool shouldKeepMinicard;
        private SupportMapFragment supportMapFragment;
        private GoogleMap googleMap;
        private Marker searchResultMarker;

        /// <summary>
        /// Reusable template views. Each pin is drawn by filling one template and snapshotting it
        /// to a bitmap straight away, so one view serves every marker.
        /// </summary>
        private View pinView, pinViewWithoutTime;

        /// <summary>
        /// Every parking marker currently on the map, including the highlighted one; the search
        /// result marker is kept apart.
        /// </summary>
        private List<Marker> mapPins = new List<Marker>();

        /// <summary>
        /// Zoom read at the last camera idle; MoveCameraTo never zooms out below it. It is zero
        /// until the first idle.
        /// </summary>
        private float currentZoom;
        private View selectedPinView;
        private ParkingPreview previousSelectedParking;
        /// <summary>
        /// Id of the marker last drawn in the selected style, used to skip re-highlighting the same
        /// marker when CurrentParking is raised again.
        /// </summary>
        private string previousSelectedMarkerId;
        /// <summary>
        /// Set just before the app animates the camera, so the following OnCameraIdle skips the
        /// parking refresh and then clears the flag.
        /// </summary>
        private bool movementInitiatedByApp;
        /// <summary>
        /// Holds the bitmap last rendered by CreatePin or CreateSelectedPin.
        /// </summary>
        private Bitmap bitmapPin;

        [BindView(Resource.Id.centerMap)]
        private ImageView centerMap;

        [BindView(Resource.Id.mapFragmentLayout)]
        private FrameLayout layout;

        protected override int LayoutId => Resource.Layout.fragment_map;
        
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // The returned view is the one inflated here with MvvmCross bindings; InjectCheese
            // then fills the BindView fields centerMap and layout from it.
            var view = this.BindingInflate(LayoutId, null);
            InjectCheese(view);

            // The pin layouts are inflated against layout only to get layout parameters, and they
            // are not attached. LoadBitmapFromView sizes its bitmap from those parameters, so they
            // must hold fixed positive sizes.
            pinView = inflater.Inflate(Resource.Layout.pin_view, layout, false);
            pinViewWithoutTime = inflater.Inflate(Resource.Layout.pin_view_without_time, layout, false);
            selectedPinView = inflater.Inflate(Resource.Layout.pin_selected_view, layout, false);

            // Routes view model property changes to OnViewModelPropertyChanged below.
            SubscribeToPropertyChanged();
            
            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            // When returning with the minicard still shown for a parking that has coordinates, the
            // camera re-centres on that parking. Before the map is ready, MoveCameraTo ignores
            // this.
            if (ViewModel?.CurrentParking?.Address != null && ViewModel.IsMiniCardVisible && ViewModel.CurrentParking.HasCoordinates())
            {
                shouldKeepMinicard = true;
                MoveCameraTo((double)ViewModel.CurrentParking.Address.Latitude, (double)ViewModel.CurrentParking.Address.Longitude, ZoomOnParking);
            }

            // The date picker is reset to the current hour on every resume, before any pending
            // booking is refreshed.
            ViewModel?.UpdateDatePickerWithHourOfNow();
            ViewModel?.RefreshPendingBookingIfNeededCommand.Execute();
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            
            var options = new GoogleMapOptions();
            
            // The map lives in a child SupportMapFragment placed in mapFragmentLayout; GetMapAsync
            // calls OnMapReady once the map can be used.
            supportMapFragment = SupportMapFragment.NewInstance(options);
            SetFragment(Resource.Id.mapFragmentLayout, supportMapFragment);
            supportMapFragment.GetMapAsync(this);
            
            centerMap.Click += ClickCenterMap;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            
            // Detaches the handlers added in OnMapReady and OnViewCreated so a destroyed view
            // holds no handlers; the null checks cover a view torn down before the map arrived.
            if (googleMap != null)
            {
                googleMap.CameraChange -= OnMapPositionChanged;
            }
            if (centerMap != null)
            {
                centerMap.Click -= ClickCenterMap;
            }
        }

        public void ClickCenterMap(object o, EventArgs e)
        {
            // The recentre button does not move the camera directly. It first checks the device
            // location settings, and centring happens through CenterCameraCommand once they pass.
            DisplayLocationSettingsRequest();
        }

        /// <summary>
        /// Renders a view off-screen into an ARGB bitmap whose size comes from its layout
        /// parameters. The background, or a plain colour if none, is painted first, and then the
        /// view is measured, laid out at the origin and drawn over it.
        /// </summary>
        public Bitmap LoadBitmapFromView(View v)
        {
            Bitmap bitmap = Bitmap.CreateBitmap(v.LayoutParameters.Width, v.LayoutParameters.Height, Bitmap.Config.Argb8888);
            Drawable bgDrawable = v.Background;
            Canvas canvas = new Canvas(bitmap);
            if (bgDrawable != null)
            {
                bgDrawable.Draw(canvas);
            }
            else
            {
                canvas.DrawColor(Color.AliceBlue);
            }

            v.Measure(65, 65);
            v.Layout(0, 0, v.LayoutParameters.Width, v.LayoutParameters.Height);

            v.Draw(canvas);

            return bitmap;
        }
        

        public void OnMapReady(GoogleMap googleMap)
        {
            // InitMap must run first: it stores googleMap, which the centre-point report and the
            // CameraChange subscription use.
            InitMap(googleMap);
            RegisterCoordinatesOfMapCenterPoint();

            this.googleMap.CameraChange += OnMapPositionChanged;

            // Pins for parkings that arrived before the map was ready are drawn here, because
            // AddPinToMap skips them while googleMap is null.
            CreateParkingsPin();

            // mapReady is set before recentring; otherwise MoveCameraTo would drop the initial
            // camera move.
            mapReady = true;
            HandleClickOnRecenterCTA();
        }
        
        /// <summary>
        /// Returning true consumes the tap, so the map shows no default info window and does not
        /// run its own camera move.
        /// </summary>
        public bool OnMarkerClick(Marker marker)
        {
            // While the view model is busy, taps are swallowed without changing the selection.
            if (ViewModel.IsBusy)
            {
                shouldKeepMinicard = false;
                return true;
            }
            
            // A tap on the search result marker only moves the camera. Any other marker makes its
            // coordinates the current parking, passed as a latitude/longitude tuple, and draws it
            // as selected.
            if (searchResultMarker?.Id != marker.Id)
            {
                ViewModel?.UpdateCurrentParkingCommand?.Execute((marker.Position.Latitude, marker.Position.Longitude));
                AddSelectedPin(ViewModel?.CurrentParking);
            }
            shouldKeepMinicard = true;
            
            MoveCameraTo(marker.Position.Latitude, marker.Position.Longitude, ZoomOnParking);

            return true;
        }

        public void OnInfoWindowClick(Marker marker)
        {
            
        }
        
        public void OnCameraMoveStarted(int reason)
        {
            // Only a user gesture hides the minicard; moves started by the app or by the map's own
            // animations leave it as is.
            if ((GoogleMap.OnCameraMoveStartedListener.ReasonGesture == reason)) {
                ViewModel.IsMiniCardVisible = false;
            }
        }
        
        public void OnCameraIdle()
        {
            // A parking refresh runs only after camera moves the app did not start, and not while
            // a refresh is already running.
            if (!movementInitiatedByApp && !ViewModel.RefreshParkingsAfterCameraMovementCommand.IsRunning)
            {
                ViewModel.RefreshParkingsAfterCameraMovementCommandExecute();
            }
            movementInitiatedByApp = false;
            
            shouldKeepMinicard = false;
            // Records the settled zoom for MoveCameraTo's floor, falling back to ZoomOnParking if
            // no camera position is available.
            currentZoom = googleMap?.CameraPosition?.Zoom ?? ZoomOnParking;
        }

        public override void FragmentAppeared()
        {
            ViewModel?.RefreshPendingBookingIfNeededCommand.Execute();
            ViewModel?.RefreshColorPresetCommand.Execute();
        }
        
        protected override void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A new search position centres the map on it and drops the search marker there.
            if (e.PropertyName.Equals(nameof(MapViewModel.SearchPosition)))
            {
                MoveCameraTo(ViewModel.SearchPosition.Latitude, ViewModel.SearchPosition.Longitude, ZoomOnParking);
                AddSearchResultPin(ViewModel.SearchPosition.Latitude, ViewModel.SearchPosition.Longitude);
            }
            else if (e.PropertyName.Equals(nameof(MapViewModel.ShouldDisplayBookingLayer)) && ViewModel.ShouldDisplayBookingLayer)
            {
                // Each Should... flag is a one-shot signal. It is reset before its action runs, so
                // the handler does not act on it twice.
                ViewModel.ShouldDisplayBookingLayer = false;
                ViewModel.NavigateToBookingCommand.Execute();
            }
            else if (e.PropertyName.Equals(nameof(MapViewModel.ShouldCenterCamera)) && ViewModel.ShouldCenterCamera)
            {
                ViewModel.ShouldCenterCamera = false;
                HandleClickOnRecenterCTA();
            }
            else if (e.PropertyName.Equals(nameof(MapViewModel.CurrentParking)))
            {
                // The selected-pin redraw happens only when CurrentParking has a marker on the map
                // that is not already drawn as selected.
                var marker = GetMarkerFromParkingPreview(ViewModel.CurrentParking);
                if (marker != null && marker.Id != previousSelectedMarkerId)
                {
                    AddSelectedPin(ViewModel.CurrentParking);
                }
            }
            else if (e.PropertyName.Equals(nameof(MapViewModel.Parkings)))
            {
                CreateParkingsPin();
            }
            else if (e.PropertyName.Equals(nameof(MapViewModel.ShouldClearMapPins)))
            {
                // Clearing removes every parking marker and the search marker from the map and
                // from this fragment's state, then lowers the flag.
                if (ViewModel.ShouldClearMapPins)
                {
                    mapPins.ForEachItem(p => p.Remove());
                    mapPins.Clear();
                    searchResultMarker?.Remove();
                    searchResultMarker = null;
                    ViewModel.ShouldClearMapPins = false;
                }
            }
            else if (e.PropertyName.Equals(nameof(MapViewModel.ShouldDisplayExtendBookingLayer)) && ViewModel.ShouldDisplayExtendBookingLayer)
            {
                ViewModel.ShouldDisplayExtendBookingLayer = false;
                ViewModel.NavigateExtendBookingCommandExecute();
            }
        }
        
        #region Private Methods
        
        /// <summary>
        /// Each camera change reports the new centre point to the view model.
        /// </summary>
        private void OnMapPositionChanged(object sender, CameraChangeEventArgs e)
        {
            RegisterCoordinatesOfMapCenterPoint();
        }
        
        private void MoveCameraTo(double latitude, double longitude, float zoom)
        {
            if(mapReady)
            {
                movementInitiatedByApp = true;
                // The zoom is never lowered. For example, with currentZoom 16 a request for 14
                // animates at 16, while with currentZoom 10 it animates at 14.
                zoom = zoom < currentZoom ? currentZoom : zoom;
                CameraUpdate cam = CameraUpdateFactory.NewLatLngZoom(new LatLng(latitude, longitude), zoom);
                googleMap?.AnimateCamera(cam);
            }
        }
        
        private void InitMap(GoogleMap map)
        {
            if (map != null)
            {
                // The listeners are set here, so callbacks only start after OnMapReady.
                googleMap = map;
                googleMap.SetOnMarkerClickListener(this);
                googleMap.SetOnInfoWindowClickListener(this);
                googleMap.SetOnCameraIdleListener(this);
                googleMap.SetOnCameraMoveStartedListener(this);
                
                googleMap.UiSettings.CompassEnabled = false;
                googleMap.UiSettings.MyLocationButtonEnabled = false;
                googleMap.UiSettings.ZoomControlsEnabled = false;
                googleMap.UiSettings.MapToolbarEnabled = false;
                googleMap.UiSettings.IndoorLevelPickerEnabled = false;
                // Users cannot zoom out below level 8.
                googleMap.SetMinZoomPreference(8);
                
                try
                {
                    // Turning on the my-location layer throws when location permission has not
                    // been granted; the map then works without it and the error is only logged.
                    googleMap.MyLocationEnabled = true;
                }
                catch (Exception e)
                {
                    System.Console.WriteLine($"{nameof(MapFragment)} Don't have permissions ? {e}");
                }
            }
        }
        
        private void RegisterCoordinatesOfMapCenterPoint()
        {
            var center = googleMap.CameraPosition.Target;
            // The view model receives null when the camera has no target.
            Coordinates coordinates = googleMap?.CameraPosition == null || center == null ? null : new Coordinates
            {
                Latitude = center.Latitude,
                Longitude = center.Longitude
            };
            ViewModel.RegisterCoordinatesOfMapCenterPoint(coordinates);
        }
        
        private void AddPinToMap(ParkingPreview parking)
        {
            // Parkings without coordinates never get a marker.
            if (!parking.HasCoordinates())
            {
                return;
            }
            
            // Adds a marker only if none already sits at these exact coordinates, which is why
            // reloading the parking list adds no duplicates. Before the map is ready nothing is
            // added; OnMapReady draws the pins then.
            if (mapPins != null && googleMap != null && !ExistMarkerFromParkingPreview(parking))
            {
                MarkerOptions markerOptions = new MarkerOptions();
                markerOptions.SetTitle(parking.Name);
                markerOptions.SetIcon(BitmapDescriptorFactory.FromBitmap(CreatePin(parking)));
                markerOptions.SetPosition(new LatLng((double)parking.Address.Latitude, (double)parking.Address.Longitude));
                
                // The new marker is recorded in mapPins so that the lookup and selection methods
                // can find it later.
                mapPins?.Add(googleMap?.AddMarker(markerOptions));
            }
        }

        /// <summary>
        /// Keeps at most one search marker. It is replaced only when the position changes, so
        /// repeated searches for the same point do not redraw it. The first call has no marker, so
        /// the comparison with null fails and the marker is added.
        /// </summary>
        private void AddSearchResultPin(double lat, double lon)
        {
            MarkerOptions markerOptions = new MarkerOptions();
            markerOptions.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.marker_search_result));
            markerOptions.SetPosition(new LatLng(lat, lon));
            if (!Equals(searchResultMarker?.Position, new LatLng(lat, lon)))
            {
                searchResultMarker?.Remove();
                searchResultMarker = googleMap?.AddMarker(markerOptions);
            }
        }

        /// <summary>
        /// Swaps pin styles. The previously selected marker is removed and redrawn as a normal pin
        /// through AddPinToMap. The new parking's marker is then removed and redrawn with the
        /// selected bitmap, and its id and parking are remembered for the next swap.
        /// </summary>
        private void AddSelectedPin(ParkingPreview parking)
        {
            if (!parking.HasCoordinates())
            {
                return;
            }

            if (previousSelectedParking != null)
            {
                var previousMarker = GetMarkerFromParkingPreview(previousSelectedParking);
                if (previousMarker != null)
                {
                    // Removing the marker from mapPins first lets AddPinToMap's existence check
                    // pass, so the normal pin is drawn again.
                    mapPins.Remove(previousMarker);
                    previousMarker.Remove();
                    AddPinToMap(previousSelectedParking);
                }
            }

            var marker = GetMarkerFromParkingPreview(parking);
            // If the parking has no marker yet, nothing is highlighted and the remembered
            // selection stays unchanged.
            if (marker != null)
            {
                mapPins.Remove(marker);
                marker.Remove();
                MarkerOptions markerOptions = new MarkerOptions();
                markerOptions.SetTitle(parking.Name);
                markerOptions.SetIcon(BitmapDescriptorFactory.FromBitmap(CreateSelectedPin(parking)));
                markerOptions.SetPosition(new LatLng((double)parking.Address.Latitude, (double)parking.Address.Longitude));
                Marker selectedPinMarker = googleMap?.AddMarker(markerOptions);
                mapPins?.Add(selectedPinMarker);
                previousSelectedMarkerId = selectedPinMarker.Id;
                previousSelectedParking = parking;
            }
        }

        private void HandleClickOnRecenterCTA()
        {
            // Centres on the user's position, posted to the main thread, when the view model has
            // one; otherwise it centres on the configured default coordinates. Both use the view
            // model's initial zoom.
            if (ViewModel != null && ViewModel.HasUserPosition)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    MoveCameraTo(ViewModel.UserPosition.Latitude, ViewModel.UserPosition.Longitude, ViewModel.InitMapZoom);
                });
            }
            else
            {
                MoveCameraTo(ConfigurationProvider.DefaultMapGeolocationLatitude, ConfigurationProvider.DefaultMapGeolocationLongitude, ViewModel.InitMapZoom);
            }
        }
        
        private void CreateParkingsPin()
        {
            // A null Parkings list makes the comparison false, so nothing is drawn. Parkings with
            // Unknown status are skipped.
            if (ViewModel?.Parkings?.Count > 0)
            {
                foreach (var parking in ViewModel.Parkings)
                {
                    if (parking.Status != ParkingStatus.Unknown)
                    {
                        AddPinToMap(parking);
                    }
                }
            }
        }
        
        /// <summary>
        /// Open, Soon and Full parkings use the template with a time slot. Open shows the wait time
        /// in the timer, while Soon and Full hide the timer and show a translated label. For
        /// example, a Full parking gets the Full label in its status colour on its status pin
        /// background. Every other status uses the template without time.
        /// </summary>
        private Bitmap CreatePin(ParkingPreview parking)
        {
            if (parking.Status == ParkingStatus.Open || parking.Status == ParkingStatus.Soon || parking.Status == ParkingStatus.Full) 
            {
                
                var pinTimer = pinView.FindViewById<FrameLayout>(Resource.Id.pin_timer);

                if (parking.Status == ParkingStatus.Open)
                {
                    pinTimer.Visibility = ViewStates.Visible;
                }
                else
                {
                    // Gone removes the timer's space from the layout, so the pin shrinks for Soon
                    // and Full.
                    pinTimer.Visibility = ViewStates.Gone;
                }
                
                var time = pinView.FindViewById<TextView>(Resource.Id.pin_time);
                

                switch (parking.Status)
                {
                    case ParkingStatus.Open:
                        time.Text = parking.LabelWaitTime;
                        break;
                    case ParkingStatus.Soon:
                        time.Text = TALNENOR.Content.Translations.Resources.MapPin_Label_Soon;
                        break;
                    case ParkingStatus.Full:
                        time.Text = TALNENOR.Content.Translations.Resources.MapPin_Label_Full;
                        break;
                }
                
                time.SetTextColor(parking.Status.ToColor());

                pinView.FindViewById<FrameLayout>(Resource.Id.pin).Background =
                    ContextCompat.GetDrawable(Context, parking.Status.ToPinDrawable());
                
                var mainPrice = pinView.FindViewById<TextView>(Resource.Id.pin_mainPrice);
                mainPrice.Text = parking.PriceCalculed.Price1;
                // Normal pins use size 16 for the main price, and the selected pin uses 24, which
                // makes the selected one stand out.
                mainPrice.TextSize = 16f;
                
                var priceNumber = pinView.FindViewById<TextView>(Resource.Id.pin_price_number);
                var priceDecimal = pinView.FindViewById<TextView>(Resource.Id.pin_price_decimal);
                var priceDevise = pinView.FindViewById<TextView>(Resource.Id.pin_price_devise);
                priceNumber.Text = parking.PriceCalculed.Price2Number;
                priceDecimal.Text = parking.PriceCalculed.Price2Decimal;
                priceDevise.Text = parking.PriceCalculed.Price2Currency;
                
                bitmapPin = LoadBitmapFromView(pinView);
            }
            else
            {
                pinViewWithoutTime.FindViewById<FrameLayout>(Resource.Id.pin_without_time).Background =
                    ContextCompat.GetDrawable(Context, parking.Status.ToPinDrawable());

                var barMainPrice=  pinViewWithoutTime.FindViewById<TextView>(Resource.Id.pin_without_time_mainPrice);
                barMainPrice.TextSize = 16f;
                barMainPrice.Text = parking.PriceCalculed.Price1;
                
                var barPriceNumber = pinViewWithoutTime.FindViewById<TextView>(Resource.Id.pin_without_time_price_number);
                var barPriceDecimal = pinViewWithoutTime.FindViewById<TextView>(Resource.Id.pin_without_time_price_decimal);
                var barPriceDevise = pinViewWithoutTime.FindViewById<TextView>(Resource.Id.pin_without_time_price_devise);
                barPriceNumber.Text = parking.PriceCalculed.Price2Number;
                barPriceDecimal.Text = parking.PriceCalculed.Price2Decimal;
                barPriceDevise.Text = parking.PriceCalculed.Price2Currency;
                
                var privateIcon = pinViewWithoutTime.FindViewById<ImageView>(Resource.Id.pin_without_time_private);
                
                // The private icon shows only for an Anytime parking with IsPrivilege. Invisible
                // rather than Gone keeps the pin the same size either way.
                if (parking.Status == ParkingStatus.Anytime && parking.IsPrivilege)
                {
                    privateIcon.Visibility = ViewStates.Visible;
                }
                else
                {
                    privateIcon.Visibility = ViewStates.Invisible;
                }
                
                bitmapPin = LoadBitmapFromView(pinViewWithoutTime);
            }
           
            return bitmapPin;
        }

        /// <summary>
        /// Fills the selected template with the parking's prices. Soon parkings get a black
        /// background and all others a blue one. Full parkings draw their prices in the asparagus
        /// colour, and others in their status colour.
        /// </summary>
        private Bitmap CreateSelectedPin(ParkingPreview parking)
        {
            var selectedMainPrice = selectedPinView.FindViewById<TextView>(Resource.Id.pin_mainPrice);
            selectedMainPrice.Text = parking.PriceCalculed.Price1;
            selectedMainPrice.TextSize = 24f;
            
            var priceNumber = selectedPinView.FindViewById<TextView>(Resource.Id.pin_price_number);
            var priceDecimal = selectedPinView.FindViewById<TextView>(Resource.Id.pin_price_decimal);
            var priceDevise = selectedPinView.FindViewById<TextView>(Resource.Id.pin_price_devise);
            priceNumber.Text = parking.PriceCalculed.Price2Number;
            priceDecimal.Text = parking.PriceCalculed.Price2Decimal;
            priceDevise.Text = parking.PriceCalculed.Price2Currency;

            if (parking.Status == ParkingStatus.Soon)
            {
                selectedPinView.Background = ContextCompat.GetDrawable(Context, Resource.Drawable.black_pin);
            }
            else
            {
                selectedPinView.Background = ContextCompat.GetDrawable(Context, Resource.Drawable.blue_pin);
            }

            if (parking.Status == ParkingStatus.Full)
            {
                selectedMainPrice.SetTextColor(new Color(ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.asparagus)));
                priceNumber.SetTextColor(new Color(ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.asparagus)));
                priceDecimal.SetTextColor(new Color(ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.asparagus)));
                priceDevise.SetTextColor(new Color(ContextCompat.GetColor(Android.App.Application.Context, Resource.Color.asparagus)));
            }
            else
            {
                selectedMainPrice.SetTextColor(parking.Status.ToColor());
                priceNumber.SetTextColor(parking.Status.ToColor());
                priceDecimal.SetTextColor(parking.Status.ToColor());
                priceDevise.SetTextColor(parking.Status.ToColor());
            }
            
            bitmapPin = LoadBitmapFromView(selectedPinView);
            
            return bitmapPin;
        }

        /// <summary>
        /// Finds the first marker whose position matches the parking's address, comparing each
        /// coordinate with static Equals; a null parking yields null.
        /// </summary>
        private Marker GetMarkerFromParkingPreview(ParkingPreview parking)
        {
            if (parking == null)
            {
                return null;
            }
            return mapPins?.FirstOrDefault(p => Equals(p.Position.Latitude, parking.Address.Latitude) && Equals(p.Position.Longitude, parking.Address.Longitude));
        }

        /// <summary>
        /// Same coordinate comparison as the lookup above, returning false when mapPins is null.
        /// </summary>
        private bool ExistMarkerFromParkingPreview(ParkingPreview parking)
        {
            return mapPins?.Exists(p => Equals(p.Position.Latitude, parking.Address.Latitude) && Equals(p.Position.Longitude, parking.Address.Longitude)) ?? false;
        }

        private void DisplayLocationSettingsRequest()
        {
            // A Play Services client is built just for one location-settings check, asking for
            // high accuracy with 10-second updates and 5-second fastest updates.
            GoogleApiClient googleApiClient = new GoogleApiClient.Builder(this.Activity).AddApi(LocationServices.API).Build();
            googleApiClient.Connect();

            LocationRequest locationRequest = LocationRequest.Create();
            locationRequest.SetPriority(LocationRequest.PriorityHighAccuracy);
            locationRequest.SetInterval(10 * 1000);
            locationRequest.SetFastestInterval(5 * 1000);
            LocationSettingsRequest.Builder builder = new LocationSettingsRequest.Builder().AddLocationRequest(locationRequest);

            // SetAlwaysShow asks for the enable-location dialog to be shown even when the user has
            // not turned location on before.
            builder.SetAlwaysShow(true);

            LocationServices.SettingsApi.CheckLocationSettings(googleApiClient, builder.Build()).SetResultCallback<LocationSettingsResult>((callback) =>
            {
                // The client is only needed for this one check.
                googleApiClient.Disconnect();
                switch (callback.Status.StatusCode)
                {
                    case CommonStatusCodes.Success:
                        //Si l'utilisateur accepte, on centre la position sur la géoloc
                        ViewModel?.CenterCameraCommand.Execute();
                        break;
                    case CommonStatusCodes.ResolutionRequired:
                        try
                        {
                            //Si l'utilisateur a désactivé le GPS, on lui demande de l'activer
                            this.StartIntentSenderForResult(callback.Status.Resolution.IntentSender, REQUEST_CHECK_SETTINGS, null, 0, 0, 0, null);
                        }
                        catch (IntentSender.SendIntentException) {}
                        break;
                    default:
                        // For any other status, the user is sent to the system location settings
                        // screen instead.
                        this.StartActivity(new Intent(Android.Provider.Settings.ActionLocationSourceSettings));
                        break;
                }
            });
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            // Only the result of the settings dialog started above is handled; a refusal leaves
            // the camera where it is.
            if (requestCode == REQUEST_CHECK_SETTINGS)
            {
                if(resultCode == (int)Android.App.Result.Ok)
                {
                    //Si l'utilisateur a accepté, on centre la position sur la géoloc
                    ViewModel?.CenterCameraCommand.Execute();
                }
                else
                {
                    return;
                }
            }
        }
        #endregion
    }
}
