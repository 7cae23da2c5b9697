/*
 * Lets the user set the location of an issue report on a map, by picking a Places autocomplete
 * suggestion, tapping the map or using the device's position, and writes the chosen point and
 * address into the shared report view model. OnCreateView seeds the coordinates and wiring, and
 * OnMapReady attaches the map handlers. Every source of a point funnels into _lat/_lng,
 * ViewModel.PopulateLocationDetail and UpdateView, which moves the camera, places the single
 * marker and toggles the activity's Next button. Reverse geocoding runs off the UI thread and
 * posts its text back through Activity.RunOnUiThread. _stopUpdatingLocation keeps automatic camera
 * moves from overriding a user who has scrolled or tapped the map.
 */
using System;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.CoordinatorLayout.Widget;
using AndroidX.Fragment.App;
using Selvavan.Antenno.Mobile.AndroidApp.Activities;
using Selvavan.Antenno.Mobile.AndroidApp.Adapters;
using Selvavan.Antenno.Mobile.Shared;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;
using Selvavan.Antenno.Mobile.Shared.Types;
using Selvavan.Antenno.Mobile.Shared.Utilities;
using Google.Places;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Gms.Tasks;
using Android.Locations;
using Android.Text;
using comhub.Shared.Domain.Utilities;
using Exception = System.Exception;

namespace Selvavan.Antenno.Mobile.AndroidApp.Fragments.Reports
{
    public class ReportLocationFragment : BaseViewModelFragment<IReportViewModel>, IOnMapReadyCallback
    {
        /// <summary>
        /// Zoom level used both for the initial camera position and for every later MoveMapCamera
        /// call.
        /// </summary>
        public const int CameraZoom = 18;
        private AddressAutoCompleteAdapter _addressAutoCompleteAdapter;

        private IDeviceManager _deviceManager = BootStrapper.Resolve<IDeviceManager>();

        private IPlacesClient _placesClient;
        private AutocompleteSessionToken _autocompleteSessionToken;
        private CoordinatorLayout _reportLocationCoordinatorLayout;
        private TextView _reportLocationTitleTextView;
        private TextView _reportLocationInstructionsTextView;

        private AutoCompleteTextView _reportAddressHintText;

        private AutoCompleteTextView _reportAddressAutoCompleteText;

        private Button _clearAddressTextButton;

        /// <summary>
        /// Callback that enables or disables the host's Next button; set by the second constructor
        /// or, failing that, in OnAttach from a ReportProgressActivity host.
        /// </summary>
        private Action<bool> _enableNextButtonAction;

        private SupportMapFragment _mapFragment;
        private GoogleMap _map;
        private Marker _reportMarker;

        private ReportProgressActivity _currentActivity;
        /// <summary>
        /// The setter refreshes the view only once the map exists and the value is non-null;
        /// OnResume writes the backing field directly, so it clears the value without a refresh.
        /// </summary>
        private Location DeviceLocation
        {
            get => _deviceLocation;
            set
            {
                _deviceLocation = value;
                if (_map != null && value != null)
                {
                    UpdateView();
                }
            }
        }

        /// <summary>
        /// Chosen report coordinates; both stay null until GetLatLng, a reverse geocode or a
        /// fetched place supplies a point.
        /// </summary>
        private double? _lat;
        private double? _lng;
        /// <summary>
        /// When true, UpdateView draws the marker at _lat/_lng; a map tap sets it false because the
        /// tap has already placed the marker itself.
        /// </summary>
        private bool _useLocationForMarker;
        private Location _deviceLocation;
        /// <summary>
        /// Set when the user moves the camera or taps the map so that later automatic updates leave
        /// the camera where it is; the my-location button and a picked address clear it again.
        /// </summary>
        private bool _stopUpdatingLocation;

        /// <summary>
        /// Android re-creates fragments through the public parameterless constructor, in which case
        /// the Next-button callback comes from OnAttach instead.
        /// </summary>
        public ReportLocationFragment()
        {
        }

        public ReportLocationFragment(Action<bool> enableNextButtonAction)
        {
            _enableNextButtonAction = enableNextButtonAction;
        }

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);
            // Only fills the callback when the constructor did not, so an explicitly passed action
            // is never replaced.
            if (_enableNextButtonAction == null && context is ReportProgressActivity progressActivity)
            {
                _enableNextButtonAction = progressActivity.UpdateNextButton;
            }
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            _currentActivity = (ReportProgressActivity)Activity;
            var view = inflater.Inflate(Resource.Layout.fragment_reportlocation, container, false);

            // Records this step as the last visited report tab in the shared view model.
            ViewModel.LastIssueReportTab = IssueReportTab.Location;
            _reportLocationCoordinatorLayout = view.FindViewById<CoordinatorLayout>(Resource.Id.reportLocationCoordinatorLayout);

            _reportLocationTitleTextView = view.FindViewById<TextView>(Resource.Id.reportLocationTitleTextView);
            _reportLocationTitleTextView.Text = CommonConstants.Messages.ReportLocation_Title;

            _reportLocationInstructionsTextView = view.FindViewById<TextView>(Resource.Id.reportLocationInstructionsTextView);
            _reportLocationInstructionsTextView.Text = CommonConstants.Messages.ReportLocation_Instructions;
            _reportLocationInstructionsTextView.Hint = CommonConstants.Messages.ReportLocation_AddressPlaceHolder_EnterAddress;

            _reportAddressAutoCompleteText = view.FindViewById<AutoCompleteTextView>(Resource.Id.reportAddressAutoCompleteText);
            _clearAddressTextButton = view.FindViewById<Button>(Resource.Id.clearTextButton);
            _reportAddressHintText = view.FindViewById<AutoCompleteTextView>(Resource.Id.reportAddressHintText);

            // Offline, the editable autocomplete field is hidden and the read-only grey hint field
            // shows the address instead, since suggestions cannot be fetched.
            if (!_deviceManager.IsOnline)
            {
                _reportLocationInstructionsTextView.Text = CommonConstants.Messages.ReportLocation_AddressHintLabel_Offline;
                _reportAddressAutoCompleteText.Visibility = ViewStates.Gone;
                _clearAddressTextButton.Visibility = ViewStates.Invisible;
                _reportAddressHintText.Visibility = ViewStates.Visible;
                _reportAddressHintText.SetTextColor(Android.Graphics.Color.LightGray);

            }


            // Runs before the map exists, so it only fills the fields and may start a reverse
            // geocode; the camera is positioned through the map options below instead.
            GetLatLng(out _lat, out _lng, out _useLocationForMarker);

            // Start point falls back in order: report or device coordinates, then the device's
            // place-bounds point, then the fixed coordinate below.
            var lat = _lat ?? _deviceManager.CurrentDevice.placeBoundsLat;
            var lng = _lng ?? _deviceManager.CurrentDevice.placeBoundsLng;
            // Fixed fallback point used when none of the earlier sources gives a latitude or
            // longitude, so the casts below never see null.
            lat = lat ?? -36.846721;
            lng = lng ?? 174.754382;

            var cameraTarget = new LatLng((double) lat,
                                      (double) lng);
            var camPos = new CameraPosition(cameraTarget,
                                            CameraZoom, 0,
                                            0);

            var options = new GoogleMapOptions()
                          .InvokeMapType(GoogleMap.MapTypeNormal)
                          .InvokeCamera(camPos);

            // The map fragment goes through this fragment's FragmentManager into the layout's
            // container, replacing the map an earlier view of this step left there. GetMapAsync
            // calls OnMapReady later, and only then is _map set.
            var ft = FragmentManager.BeginTransaction();
            _mapFragment = SupportMapFragment.NewInstance(options);
            ft.Replace(Resource.Id.reportLocationMapContainer, _mapFragment, "map");
            ft.Commit();
            _mapFragment.GetMapAsync(this);
            // _map is still null here, so this call only decides whether Next is enabled.
            UpdateView();

            // Suggestion bounds are built around the same start point as the camera, so
            // autocomplete results are restricted to the area shown.
            var bounds = BootStrapper.Resolve<IDeviceManager>().GetAutoCompleteLatLngBounds((double)lat, (double)lng);

            var autoCompleteLocationRestriction = new Android.Gms.Maps.Model.LatLngBounds(new LatLng(bounds.SouthWest.Latitude,
                    bounds.SouthWest.Longitude),
                new LatLng(bounds.NorthEast.Latitude,
                    bounds.NorthEast.Longitude));
            _addressAutoCompleteAdapter = new AddressAutoCompleteAdapter(this.Context, autoCompleteLocationRestriction);
            _reportAddressAutoCompleteText.Adapter = _addressAutoCompleteAdapter;
            // Selecting a suggestion starts the place fetch in OnAddressAutoCompleteTextItemClick.
            _reportAddressAutoCompleteText.ItemClick += OnAddressAutoCompleteTextItemClick;

            _reportAddressAutoCompleteText.TextChanged += _reportAddressAutoCompleteText_TextChanged;
            // Restores any address already held by the view model, which hides it behind a
            // placeholder when its stored distance exceeds the limit.
            SetAddressText(ViewModel.AddressText,
                ViewModel.LocationDistance,
                ViewModel.LocationSource);

            _clearAddressTextButton.Touch += _clearAddressTextButton_Touch;


            _reportLocationCoordinatorLayout.Touch += ReportLocationCoordinatorLayout_Touch;


            // The Places SDK is initialised once per process; later views of this step skip this
            // and only create a client.
            if (!PlacesApi.IsInitialized)
            {
                PlacesApi.Initialize(Android.App.Application.Context, "YOUR_GOOGLE_PLACES_API_KEY");
            }

            _placesClient = PlacesApi.CreateClient(this.Context);

            // The adapter and the later place fetch share this token, so the suggestion requests
            // and the fetch that follows count as one autocomplete session.
            _autocompleteSessionToken = AutocompleteSessionToken.NewInstance();
            _addressAutoCompleteAdapter.SetGooglePlacesClient(_placesClient);
            _addressAutoCompleteAdapter.SetAutocompleteSessionToken(_autocompleteSessionToken);

            return view;
        }

        /// <summary>
        /// Clears the field on any touch of the button; passing false to SetText suppresses the
        /// autocomplete filtering.
        /// </summary>
        private void _clearAddressTextButton_Touch(object sender, View.TouchEventArgs e)
        {
            _reportAddressAutoCompleteText.SetText("", false);
        }

        private void _reportAddressAutoCompleteText_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_deviceManager.IsOnline)
            {
                // The clear button is shown only while there is text; offline it stays hidden as
                // set in OnCreateView.
                _clearAddressTextButton.Visibility = string.IsNullOrEmpty(_reportAddressAutoCompleteText.Text) ? ViewStates.Invisible : ViewStates.Visible;
            }

        }

        /// <summary>
        /// A touch anywhere on the layout hides the soft keyboard of whichever view currently has
        /// focus, if any.
        /// </summary>
        private void ReportLocationCoordinatorLayout_Touch(object sender, View.TouchEventArgs e)
        {
            var currentFocus = Activity.CurrentFocus;
            if (currentFocus != null)
            {
                var service = (InputMethodManager) Activity.GetSystemService(Context.InputMethodService);
                service.HideSoftInputFromWindow(currentFocus.WindowToken, 0);
            }

        }

        /// <summary>
        /// Tries GetLatLng again when no point is known yet, for example after a device location
        /// has arrived.
        /// </summary>
        private void UpdateView()
        {
            if (_lat == null || _lng == null)
            {
                GetLatLng(out _lat, out _lng, out _useLocationForMarker);
            }

            // With no point, Next is enabled only offline, so an online report cannot advance
            // without a location.
            if (_lat == null || _lng == null)
            {
                if (_deviceManager.IsOnline)
                {
                    _enableNextButtonAction(false);
                }
                else
                {
                    _enableNextButtonAction(true);
                }
            }
            else
            {
                _enableNextButtonAction(true);
                if (_map != null)
                {
                    var cll = new LatLng(_lat.Value, _lng.Value);
                    MoveMapCamera(_lat.Value, _lng.Value);
                    // The camera still follows the point when this is false; only the marker is
                    // left where a map tap put it.
                    if (_useLocationForMarker)
                    {
                        RenderLocationMarker(cll);
                    }
                }
            }
        }

        /// <summary>
        /// Requires _map to be set; does nothing once the user has moved the map or tapped it,
        /// until _stopUpdatingLocation is cleared again.
        /// </summary>
        private void MoveMapCamera(double lat, double lng)
        {
            if (!_stopUpdatingLocation)
            {
                var cll = new LatLng(lat, lng);
                var cameraUpdate = CameraUpdateFactory.NewLatLngZoom(cll, CameraZoom);
                _map.MoveCamera(cameraUpdate);
            }
        }

        /// <summary>
        /// Keeps a single marker: the first call adds it to the map and later calls only move it.
        /// </summary>
        private void RenderLocationMarker(LatLng cameraLL)
        {
            if (_reportMarker != null)
            {
                _reportMarker.Position = cameraLL;
            }
            else
            {
                var markerOptions = new MarkerOptions();
                markerOptions.SetPosition(cameraLL);
                _reportMarker = _map.AddMarker(markerOptions);
            }
        }



        public override void OnResume()
        {
            base.OnResume();
            // Clearing the backing field makes IsLocationBetter accept whatever location the host
            // activity currently holds.
            _deviceLocation = null;
            GetLocationFromParentActivity();
        }

        public override void OnPause()
        {
            base.OnPause();
            // Hides the keyboard when leaving the step so it does not stay over the next screen.
            var service = (InputMethodManager) Activity.GetSystemService(Context.InputMethodService);
            service.HideSoftInputFromWindow(_reportAddressAutoCompleteText.WindowToken, 0);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
        }

        public void OnMapReady(GoogleMap map)
        {
            _map = map;
            var hasLocationPermission = false;
            // Runtime permissions exist from API 23; older versions grant manifest permissions at
            // install, so the permission is treated as held.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                hasLocationPermission = Context.CheckSelfPermission(Android.Manifest.Permission.AccessFineLocation) == Permission.Granted;
            }
            else
            {
                hasLocationPermission = true;
            }


            // The blue dot and the my-location button are shown only with fine-location
            // permission; OnLocationChanged later hides the button while no device location is
            // known.
            _map.MyLocationEnabled = hasLocationPermission;
            _map.UiSettings.MyLocationButtonEnabled = hasLocationPermission;
            _map.UiSettings.MapToolbarEnabled = false;

            _map.MyLocationButtonClick +=UseCurrentLocation_Click;
            _map.MapClick += MapTappedByUser;

            _map.CameraMoveStarted+= _map_CameraMoveStarted;


            // Now that _map is set, this moves the camera and draws the marker for any point
            // already known.
            UpdateView();
        }

        /// <summary>
        /// Stops updating the location whenever the camera is moved by anything other than
        /// an animation started by the app, e.g. the user scrolling the map
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _map_CameraMoveStarted(object sender, GoogleMap.CameraMoveStartedEventArgs e)
        {
            // Reason 3 is the map's developer-animation reason, so the camera moves made by
            // MoveMapCamera itself do not stop tracking.
            if (e.Reason != 3)
            {
                _stopUpdatingLocation = true;
            }
        }

        private void MapTappedByUser(object sender, GoogleMap.MapClickEventArgs e)
        {
            // updateView is false because the marker is placed right here and the camera should
            // stay where the user tapped.
            ReverseGeocode(e.Point.Latitude, e.Point.Longitude, false, LocationSource.SelectedOnMap);

            RenderLocationMarker(new LatLng(e.Point.Latitude, e.Point.Longitude));

            // Clearing these keeps later UpdateView calls from moving the camera or redrawing the
            // marker away from the tapped spot.
            _useLocationForMarker = false;
            _stopUpdatingLocation = true;
        }

        /// <summary>
        /// Chooses the report point: the view model's coordinates first, then the device location,
        /// otherwise none; both non-null branches set the out values and start side effects.
        /// </summary>
        private void GetLatLng(out double? lat, out double? lng, out bool useLocationForMarker)
        {
            lat = ViewModel.Lat;
            lng = ViewModel.Lng;
            if (lat != null && lng != null)
            {
                // With coordinates but no address yet, the address is looked up; with an address
                // already stored it is only shown in the hint field.
                if (string.IsNullOrEmpty(ViewModel.AddressText))
                {
                    ReverseGeocode(lat.Value, lng.Value, false, ViewModel.LocationSource);
                    if (ViewModel.LocationSource == LocationSource.Photo)
                    {
                        _currentActivity?.AddTrackableActivity(new TrackableActivity { Activity = "FROM_PHOTO_LOCATION" });
                    }

                }
                else
                {
                    SetAddressHintText(ViewModel.AddressText, ViewModel.LocationSource);
                }
                useLocationForMarker = true;
                // A stored point is enough to allow the user to move on, whether or not its
                // address is known yet.
                _enableNextButtonAction(true);
            }
            else if (_deviceLocation != null)
            {
                lat = _deviceLocation.Latitude;
                lng = _deviceLocation.Longitude;
                ReverseGeocode(lat.Value, lng.Value, false, LocationSource.DeviceLocation);
                useLocationForMarker = true;
                _currentActivity?.AddTrackableActivity(new TrackableActivity { Activity = "FROM_CURRENT_LOCATION" });
            }
            else
            {
                // lat and lng keep the null view-model values here, which UpdateView treats as no
                // point chosen.
                useLocationForMarker = false;
            }
        }

        /// <summary>
        /// Runs the Geocoder on a thread-pool task and asks for at most one address. On success the
        /// requested point, not the address's own coordinates, becomes _lat/_lng, and the view
        /// model gets both plus their distance in metres.
        /// </summary>
        private void ReverseGeocode(double lat, double lng, bool updateView, LocationSource locationSource)
        {
            System.Threading.Tasks.Task.Run(async () =>
            {
                try
                {
                    var geoCoder = new Geocoder(Activity);
                    var addresses = await geoCoder.GetFromLocationAsync(lat, lng, 1);
                    var finalAddress = "";
                    double? addressLat=null;
                    double? addressLng=null;
                    double? locationDistance = null;
                    // With no result, finalAddress stays empty, both address coordinates stay null
                    // and no text is shown, but the point is still stored below.
                    if (addresses.Any())
                    {
                        var address = addresses.FirstOrDefault();
                        finalAddress = address.GetAddressLine(0);

                        addressLat = address.Latitude;

                        addressLng = address.Longitude;

                        // Distance between the requested point and the address found, e.g. a tap
                        // in a park whose nearest street address lies 300 m away gives 300, which
                        // SetAddressText compares with the limit.
                        if (addressLat != null && addressLng != null)
                        {
                            Location srcLocation = new Location("");
                            srcLocation.Latitude = lat;
                            srcLocation.Longitude = lng;
                            Location addressLocation = new Location("");
                            addressLocation.Latitude = (double)addressLat;
                            addressLocation.Longitude = (double)addressLng;

                            locationDistance = srcLocation.DistanceTo(addressLocation);
                        }

                        // The text is set only while the fragment is still attached, since its
                        // views belong to that activity.
                        if (Activity != null && IsAdded)
                        {
                            Activity.RunOnUiThread(() =>
                            {
                                // Offline the address goes to the read-only hint field; online it
                                // goes to the editable field, which checks the distance.
                                if (!_deviceManager.IsOnline)
                                {
                                    SetAddressHintText(finalAddress, locationSource);
                                }
                                else
                                {
                                    SetAddressText(finalAddress, locationDistance, locationSource);
                                }
                            });
                        }
                    }

                    _lat = lat;
                    _lng = lng;
                    ViewModel.PopulateLocationDetail(finalAddress, addressLat, addressLng, lat, lng, locationDistance, locationSource);
                    // A step left while the lookup ran has no activity; the view is not touched then.
                    Activity?.RunOnUiThread(() =>
                    {
                        _enableNextButtonAction(true);
                        // Only the my-location button path passes true, so the camera and marker
                        // follow the point once it has been stored.
                        if (updateView)
                        {
                            UpdateView();
                        }
                    });
                }
                catch (System.Exception e)
                {
                    BootStrapper.Resolve<ILoggingManager>().Log("ReportLocationFragment.ReverseGeocode",
                        $"Error reversing geocode: {e.Message}",
                        LogLevel.Error, TrackEventType.GooglePlayServiceCall);
                    ViewModel.PopulateLocationDetail(null, null, null, lat, lng, null, locationSource);
                    Activity?.RunOnUiThread(() => { SetAddressHintText(null, locationSource); });
                }
            });
        }

        /// <summary>
        /// Shows the address, or, when it lies further from the point than the limit, a placeholder
        /// naming the source instead. A null distance always shows the address; an entered address
        /// over the limit leaves the field unchanged.
        /// </summary>
        private void SetAddressText(string addressText, double? locationDistance, LocationSource locationSource)
        {
            if (locationDistance != null && locationDistance > CommonConstants.Validations.ReportClearAddress_MaxDistance)
            {
                switch (locationSource)
                {
                    case LocationSource.EnteredAddress:
                        break;
                    case LocationSource.Photo:
                        _reportAddressAutoCompleteText.SetText(CommonConstants.Messages.ReportLocation_AddressPlaceHolder_PhotoLocation, false);
                        break;
                    case LocationSource.DeviceLocation:
                        _reportAddressAutoCompleteText.SetText(CommonConstants.Messages.ReportLocation_AddressPlaceHolder_DeviceLocation, false);
                        break;
                    case LocationSource.SelectedOnMap:
                        _reportAddressAutoCompleteText.SetText(CommonConstants.Messages.ReportLocation_AddressPlaceHolder_MapLocation, false);
                        break;
                }
            }
            else
            {
                _reportAddressAutoCompleteText.SetText(addressText, false);

            }
        }

        /// <summary>
        /// A null address shows the placeholder for the source; any other string, empty included,
        /// is shown as it is. An entered address with no text leaves the field unchanged.
        /// </summary>
        private void SetAddressHintText(string addressText, LocationSource locationSource)
        {
            if (addressText != null)
            {
                _reportAddressHintText.SetText(addressText, false);
            }
            else
            {
                switch (locationSource)
                {
                    case LocationSource.Photo:
                        _reportAddressHintText.SetText(CommonConstants.Messages.ReportLocation_AddressPlaceHolder_PhotoLocation, false);
                        break;
                    case LocationSource.DeviceLocation:
                        _reportAddressHintText.SetText(CommonConstants.Messages.ReportLocation_AddressPlaceHolder_DeviceLocation, false);
                        break;
                    case LocationSource.SelectedOnMap:
                        _reportAddressHintText.SetText(CommonConstants.Messages.ReportLocation_AddressPlaceHolder_MapLocation, false);
                        break;
                    case LocationSource.EnteredAddress:
                        break;
                }

            }
        }


        /// <summary>
        /// Re-enables camera following and rereads the host's latest location; nothing happens when
        /// the host has none.
        /// </summary>
        private void UseCurrentLocation_Click(object sender, EventArgs e)
        {
            _stopUpdatingLocation = false;
            if (Activity is ReportProgressActivity activity)
            {
                _deviceLocation = activity.DeviceLocation;
            }

            if (_deviceLocation != null)
            {
                _useLocationForMarker = true;
                MoveMapCamera(_deviceLocation.Latitude, _deviceLocation.Longitude);
                // updateView is true so that once the lookup has stored the point, UpdateView
                // moves the camera there again and places the marker.
                ReverseGeocode(_deviceLocation.Latitude, _deviceLocation.Longitude, true, LocationSource.DeviceLocation);
                _currentActivity?.AddTrackableActivity(new TrackableActivity { Activity = "USE_CURRENT_LOCATION" });
            }
        }

        private void OnAddressAutoCompleteTextItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            _useLocationForMarker = true;
            _stopUpdatingLocation = false;
            // ResultDictionary is indexed by the clicked row's position and its Key holds the
            // place id passed to the fetch.
            var placeTuple = _addressAutoCompleteAdapter.ResultDictionary[e.Position];

            var placeID = placeTuple.Key;

            // Only the id, address and coordinates are requested, which is all FetchPlaceOnSuccess
            // reads.
            var placeFields = new List<Place.Field>
            {
                Place.Field.Id, Place.Field.Address, Place.Field.LatLng
            };

            var requestBuilder = FetchPlaceRequest.InvokeBuilder(placeID, placeFields);
            requestBuilder.SetSessionToken(_autocompleteSessionToken);
            var request = requestBuilder.Build();
            // The used token ends the session, so the field gets a new one for the next fetch.
            _autocompleteSessionToken = AutocompleteSessionToken.NewInstance();

            // One delegate object handles both outcomes and forwards them to the two methods
            // below.
            var fetchPlaceListener = new ReportFetchPlaceDelegate(this);

            _placesClient.FetchPlace(request)
                                         .AddOnSuccessListener(fetchPlaceListener).AddOnFailureListener(fetchPlaceListener);
        }

        /// <summary>
        /// Logs the failure, then clears the typed address and hides the keyboard on the UI thread;
        /// errors there are logged and not rethrown, and a toast asks for another address.
        /// </summary>
        public void FetchPlaceOnFailure(Java.Lang.Exception e)
        {
            BootStrapper.Resolve<ILoggingManager>().Log("ReportLocationFragment.OnAddressAutoCompleteTextItemClick",
                e, "FetchPlace OnFailure", TrackEventType.GooglePlayServiceCall);

            Activity.RunOnUiThread(() =>
            {
                try
                {
                    _reportAddressAutoCompleteText.SetText("", false);
                    var service = (InputMethodManager) Activity.GetSystemService(Context.InputMethodService);
                    service.HideSoftInputFromWindow(_reportAddressAutoCompleteText.WindowToken, 0);
                }
                catch (Exception ex)
                {
                    BootStrapper.Resolve<ILoggingManager>().Log("ReportLocationFragment.OnAddressAutoCompleteTextItemClick",
                        $"Error clearing text and hiding keyboard: {ex.Message}",
                        LogLevel.Error, TrackEventType.GooglePlayServiceCall);
                }
            });

            Toast.MakeText(Context,
                "Sorry, we can't determine precise coordinates for that place.\nPlease try another address nearby",
                ToastLength.Long).Show();
        }

        public void FetchPlaceOnSuccess(Java.Lang.Object result)
        {
            // The successful result is a FetchPlaceResponse; a missing place leaves the view and
            // the view model unchanged.
            var fetchPlaceResponse = (FetchPlaceResponse)result;
            if (fetchPlaceResponse != null && fetchPlaceResponse.Place != null)
            {
                _reportAddressAutoCompleteText.Text = fetchPlaceResponse.Place.Address;
                _lat = fetchPlaceResponse.Place.LatLng.Latitude;
                _lng = fetchPlaceResponse.Place.LatLng.Longitude;
                // The distance is 0 because the stored point and the address coordinates are the
                // same place.
                ViewModel.PopulateLocationDetail(_reportAddressAutoCompleteText.Text,
                    fetchPlaceResponse.Place.LatLng.Latitude,
                    fetchPlaceResponse.Place.LatLng.Longitude,
                    fetchPlaceResponse.Place.LatLng.Latitude,
                    fetchPlaceResponse.Place.LatLng.Longitude,
                    0,
                    LocationSource.EnteredAddress);
                // _useLocationForMarker was set in the click handler, so this moves the camera and
                // the marker to the place when the map exists.
                UpdateView();
                var service = (InputMethodManager) Activity.GetSystemService(Context.InputMethodService);
                service.HideSoftInputFromWindow(_reportAddressAutoCompleteText.WindowToken, 0);
                _reportAddressAutoCompleteText.DismissDropDown();
                _currentActivity?.AddTrackableActivity(new TrackableActivity { Activity = "USE_ADDRESS" });

                // Needs _map to be set, as MoveMapCamera uses it directly.
                MoveMapCamera(_lat.Value, _lng.Value);
            }
        }

        /// <summary>
        /// Bridges the Places task's Java success and failure listeners to the fragment; it is a
        /// Java.Lang.Object so the Java side can hold it.
        /// </summary>
        public class ReportFetchPlaceDelegate : Java.Lang.Object, IOnSuccessListener, IOnFailureListener
        {
            private ReportLocationFragment fragment;

            public ReportFetchPlaceDelegate(ReportLocationFragment fragment)
            {
                this.fragment = fragment;
            }

            public void OnFailure(Java.Lang.Exception e)
            {
                fragment.FetchPlaceOnFailure(e);
            }

            public void OnSuccess(Java.Lang.Object result)
            {
                fragment.FetchPlaceOnSuccess(result);
            }
        }

        /// <summary>
        /// Prefers any location over none. Fixes less than 120000 ms (two minutes) apart are
        /// compared by accuracy radius, where smaller wins; otherwise the newer fix wins. For
        /// example, old at 50000 ms with 30 m and new at 100000 ms with 10 m gives true, while a
        /// new fix 200000 ms later wins whatever its accuracy.
        /// </summary>
        private bool IsLocationBetter(Location newLoc, Location oldLoc)
        {
            if (newLoc == null)
            {
                return false;
            }

            if (oldLoc == null)
            {
                return true;
            }

            if (Math.Abs(newLoc.Time - oldLoc.Time) < 120000)
            {
                return (newLoc.Accuracy < oldLoc.Accuracy);
            }

            return (newLoc.Time > oldLoc.Time);
        }

        /// <summary>
        /// Pulls the host activity's current location, or null for any other host, through the same
        /// path as a pushed update.
        /// </summary>
        private void GetLocationFromParentActivity()
        {
            Location location = null;
            if (Activity is ReportProgressActivity activity)
            {
                location = activity.DeviceLocation;
            }
            OnLocationChanged(location);

        }

        /// <summary>
        /// A null location is never better, so it cannot clear a known one; a better one goes
        /// through the property setter, which refreshes the view once the map exists.
        /// </summary>
        public void OnLocationChanged(Location location)
        {
            if (IsLocationBetter(location, DeviceLocation))
            {
                DeviceLocation = location;
                if (_map != null)
                {
                    if (_map.UiSettings != null)
                    {
                        // The my-location button stays available only while a device location is
                        // known.
                        _map.UiSettings.MyLocationButtonEnabled = _deviceLocation != null;
                    }
                }

            }
        }
    }
}
