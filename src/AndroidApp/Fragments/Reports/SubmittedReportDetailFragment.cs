/*
 * Shows the details of one submitted report. OnCreateView first loads the view model for the
 * report id in the fragment arguments, blocking until it finishes. It then resolves the device
 * manager and finds the child views. OnViewCreated fills those views from the view model: provider
 * logo, extra photos, address with a map, description and contact fields. Because of this order,
 * every fill step can read loaded data and found views. The map is created in a child container
 * and reports back through OnMapReady, which places the report marker.
 */
using System;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Widget;
using Selvavan.Antenno.Mobile.AndroidApp.Helpers;
using Selvavan.Antenno.Mobile.Shared;
using Selvavan.Antenno.Mobile.Shared.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;
using Selvavan.Antenno.Mobile.Shared.Types;
using Selvavan.Antenno.Mobile.Shared.Utilities;
using FFImageLoading;
using FFImageLoading.Views;
using Java.Lang;
using Xamarin.Essentials;

namespace Selvavan.Antenno.Mobile.AndroidApp.Fragments.Reports
{
    /// <summary>
    /// Implements IOnMapReadyCallback so the map fragment can hand back its GoogleMap once it is
    /// ready.
    /// </summary>
    public class SubmittedReportDetailFragment : BaseViewModelFragment<IReportViewModel>, IOnMapReadyCallback
    {
        private IDeviceManager _deviceManager;
        private SupportMapFragment _mapFragment;
        /// <summary>
        /// Stays null until OnMapReady runs, so marker code checks it before use.
        /// </summary>
        private GoogleMap _map;
        /// <summary>
        /// Kept so that a later call moves the existing marker instead of adding a second one.
        /// </summary>
        private Marker _reportMarker;

        private ImageViewAsync SubmittedReportProviderLogo { get; set; }
        private LinearLayout SubmittedReportPhotoView { get; set; }
        private TextView SubmittedReportPhotoText { get; set; }
        private ImageView SubmittedReportSecondPhoto { get; set; }
        private ImageView SubmittedReportThirdPhoto { get; set; }
        private TextView SubmittedReportLocationText { get; set; }
        private TextView SubmittedReportDescriptionText { get; set; }
        private TextView SubmittedReportContactText { get; set; }
        private TextView SubmittedReportPhoneText { get; set; }
        private TextView SubmittedReportEmailText { get; set; }
        /// <summary>
        /// Inflated root view; InitialiseViews looks up all child views from it.
        /// </summary>
        private View view;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // attachToRoot is false because the fragment manager attaches the returned view to the
            // container itself.
            view = inflater.Inflate(Resource.Layout.SubmittedReportDetailFragment, container, false);

            // Loading comes first so the view model is filled before UpdateViews reads it in
            // OnViewCreated.
            LoadModelData();
            InitialiseInstances();
            InitialiseViews();

            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            UpdateViews();
        }

        private void InitialiseInstances()
        {
            _deviceManager = BootStrapper.Resolve<IDeviceManager>();
        }

        private void InitialiseViews()
        {
            SubmittedReportProviderLogo = view.FindViewById<ImageViewAsync>(Resource.Id.SubmittedReportProviderLogo);
            SubmittedReportPhotoView = view.FindViewById<LinearLayout>(Resource.Id.SubmittedReportPhotos);
            SubmittedReportPhotoText = view.FindViewById<TextView>(Resource.Id.SubmittedReportPhotoText);
            SubmittedReportSecondPhoto = view.FindViewById<ImageView>(Resource.Id.SubmittedReportPhoto2);
            SubmittedReportThirdPhoto = view.FindViewById<ImageView>(Resource.Id.SubmittedReportPhoto3);
            SubmittedReportLocationText = view.FindViewById<TextView>(Resource.Id.SubmittedReportAddress);
            SubmittedReportDescriptionText = view.FindViewById<TextView>(Resource.Id.SubmittedReportDescription);
            SubmittedReportContactText = view.FindViewById<TextView>(Resource.Id.SubmittedReportContactText);
            SubmittedReportPhoneText = view.FindViewById<TextView>(Resource.Id.SubmittedReportPhoneText);
            SubmittedReportEmailText = view.FindViewById<TextView>(Resource.Id.SubmittedReportEmailText);
        }

        private void UpdateViews()
        {
            RetrieveProviderLogo();
            SetupReportPhotos();
            SetupReportLocation();
            SetupReportDescription();
            SetupReportContact();
            SetupReportPhoneNumber();
            SetupReportEmail();
        }

        private void LoadModelData()
        {
            // Without the "IssueReportIdBundleKey" argument nothing is loaded here, and the fill
            // steps read whatever the view model already holds.
            if (Arguments.ContainsKey("IssueReportIdBundleKey"))
            {
                var reportId = Arguments.GetString("IssueReportIdBundleKey");

                // The async load runs on a pool thread, and Wait blocks the calling thread until
                // it completes. This makes the load finish before the views are filled.
                var task = Task.Run(async () =>
                {
                    await ViewModel.LoadViewModelData(reportId, true);
                });

                task.Wait();
            }
        }

        /// <summary>
        /// Tries three sources for the logo in turn. First is a bitmap already held in the device
        /// manager's logo dictionary. Second is a file path in that dictionary, which is decoded
        /// and then cached back as the bitmap. Third is a download from the configured logos URI. A
        /// null logo name clears the view and logs an error.
        /// </summary>
        private void RetrieveProviderLogo()
        {
            string logo = ViewModel.LogoFileName;
            if (logo != null)
            {
                bool showFromCache = false;
                if (_deviceManager.ProviderLogoDictionary.ContainsKey(logo)) //Image already in local memory.
                {
                    if (_deviceManager.ProviderLogoDictionary[logo].ImageBitMap != null)
                    {
                        showFromCache = true;
                        SubmittedReportProviderLogo.SetImageBitmap(_deviceManager.ProviderLogoDictionary[logo].ImageBitMap);
                    }
                    else if (_deviceManager.ProviderLogoDictionary[logo] != null && !string.IsNullOrEmpty(_deviceManager.ProviderLogoDictionary[logo].PathToFile))  //Image has been saved to file system already.
                    {
                        // A null result means the file could not be decoded; showFromCache then
                        // stays false and the logo is downloaded again.
                        var imageFromFile = BitmapFactory.DecodeFile(_deviceManager.ProviderLogoDictionary[logo].PathToFile);
                        if (imageFromFile != null)
                        {
                            showFromCache = true;
                            _deviceManager.ProviderLogoDictionary[logo].ImageBitMap = imageFromFile;
                            SubmittedReportProviderLogo.SetImageBitmap(imageFromFile);
                        }
                    }
                }

                if (!showFromCache) //Image not saved, go and download it.
                {
                    var imageUrl = _deviceManager.CurrentConfigProfile.LogosUri;
                    if (imageUrl != null && logo != null)
                    {
                        // The file name is appended to the base URI with a slash; for example,
                        // base "L" and logo "x.png" give "L/x.png".
                        imageUrl = imageUrl + "/" + logo;

                        SubmittedReportProviderLogo.SetImageResource(0);  //Clean up last image, before loading new one.
                        // FFImageLoading fetches the URL, downsamples it to 180 by 80 dip and puts
                        // it into the logo view.
                        ImageService.Instance.LoadUrl(imageUrl).DownSampleInDip(180, 80).Success((imageInfo, loadingResult) =>
                        {
                            // The logo is recorded with the cached file path and no bitmap. On the
                            // next visit the file-path branch decodes it from disk instead of
                            // downloading again.
                            var providerLogo = new ProviderLogo() { ProviderCode = ViewModel.ProviderCode, LogoFilename = logo, PathToFile = imageInfo.FilePath, ImageBitMap = null };
                            _deviceManager.UpdateProviderLogoTable(providerLogo);
                        }).Into(SubmittedReportProviderLogo);
                    }
                    else
                    {
                        SubmittedReportProviderLogo.SetImageResource(0); //Clear out the image view just incase old image is in there.
                    }
                }
            }
            else
            {
                SubmittedReportProviderLogo.SetImageResource(0);//Clear out the image view just incase old image is in there.
                BootStrapper.Resolve<ILoggingManager>().Log("SubmittedReportDetailFragment.RetrieveProviderLogo", $"ProviderLogo is empty DeviceId:{_deviceManager.CurrentDevice.DeviceId}, TrackingId:{ViewModel?.IssueReport?.TrackingId}", LogLevel.Error, TrackEventType.LogMessage);
            }
        }

        /// <summary>
        /// Chooses which extra photo slots to show from the photo count. With 1 photo the photo
        /// text is shown and both slots hidden. With 2, only the second slot is filled. With 3,
        /// both are filled. With 0 or more than 3, the whole photo layout is hidden. The first
        /// photo, at index 0, is never loaded into these views.
        /// </summary>
        private void SetupReportPhotos()
        {
            Android.Net.Uri secondPhotoUri = null;
            Android.Net.Uri thirdPhotoUri = null;

            switch (ViewModel.Photos.Count)
            {
                case 1:
                    SubmittedReportPhotoText.Visibility = ViewStates.Visible;
                    SubmittedReportSecondPhoto.Visibility = ViewStates.Gone;
                    SubmittedReportThirdPhoto.Visibility = ViewStates.Gone;
                    break;

                case 2:
                    secondPhotoUri = Android.Net.Uri.Parse(ViewModel.Photos[1].Url);
                    SubmittedReportThirdPhoto.Visibility = ViewStates.Gone;
                    break;

                case 3:
                    secondPhotoUri = Android.Net.Uri.Parse(ViewModel.Photos[1].Url);
                    thirdPhotoUri = Android.Net.Uri.Parse(ViewModel.Photos[2].Url);
                    break;

                default:
                    SubmittedReportPhotoView.Visibility = ViewStates.Gone;
                    break;
            }

            // https://stackoverflow.com/a/27499765, A rounded ImageView programmatically in android is actually really simple with ViewOutlineProvider indirect call    
            AndroidHelpers.RunAsBackwardCompatible(() =>
            {
                SubmittedReportSecondPhoto.ClipToOutline = true;
                SubmittedReportThirdPhoto.ClipToOutline = true;
            }, null, BuildVersionCodes.Lollipop);

            // The bitmaps are decoded off the UI thread, and the method waits for them; the photos
            // are set on the UI thread once this returns.
            var task = Task.Run(async () =>
            {
                // A URI is still null when the count did not reach that photo, so that slot is
                // skipped.
                if (secondPhotoUri != null)
                {
                    var bitmap = await AndroidHelpers.LoadAndResizeBitmapAsync(secondPhotoUri, Activity.ContentResolver);
                    Activity.RunOnUiThread(() => SubmittedReportSecondPhoto.SetImageBitmap(bitmap));
                }

                if (thirdPhotoUri != null)
                {
                    var bitmap = await AndroidHelpers.LoadAndResizeBitmapAsync(thirdPhotoUri, Activity.ContentResolver);
                    Activity.RunOnUiThread(() => SubmittedReportThirdPhoto.SetImageBitmap(bitmap));
                }
            });

            task.Wait();
        }

        /// <summary>
        /// Fills the address text and puts a map centred on the report's position into the map
        /// container. Lat and Lng are nullable and read with Value, so both must be set.
        /// </summary>
        private void SetupReportLocation()
        {
            SubmittedReportLocationText.Text = ViewModel.AddressTextByLocationDistance;

            var position = new LatLng(ViewModel.Lat.Value, ViewModel.Lng.Value);
            // Zoom 18 with tilt 0 and bearing 0 gives a flat, street-level view of the report
            // position.
            var cameraPosition = new CameraPosition(position, 18.0f, 0.0f, 0.0f);

            var mapOptions = new GoogleMapOptions().InvokeMapType(GoogleMap.MapTypeNormal)
                                                   .InvokeCamera(cameraPosition);

            var transaction = FragmentManager.BeginTransaction();

            _mapFragment = SupportMapFragment.NewInstance(mapOptions);
            // The map goes into the SubmittedReportMap container, tagged "map", replacing the map an
            // earlier view left there.
            transaction.Replace(Resource.Id.SubmittedReportMap, _mapFragment, "map");
            // Commit only schedules the transaction. The map fragment is attached later on the
            // main thread.
            transaction.Commit();

            // OnMapReady on this fragment is called with the map once it is available.
            _mapFragment.GetMapAsync(this);
        }

        /// <summary>
        /// Keeps the map so ShowReportMarker and later calls can use it.
        /// </summary>
        public void OnMapReady(GoogleMap googleMap)
        {
            _map = googleMap;
            ShowReportMarker();
        }

        /// <summary>
        /// Moves the camera to the report position at zoom 18, the same position as the initial
        /// camera. It then either repositions the existing marker or adds one the first time.
        /// </summary>
        private void ShowReportMarker()
        {
            //Move to the current location.
            if (_map != null)
            {
                var latLng = new LatLng(ViewModel.Lat.Value, ViewModel.Lng.Value);
                var updatePosition = CameraUpdateFactory.NewLatLngZoom(latLng, 18.0f);
                _map.MoveCamera(updatePosition);

                if (_reportMarker != null)
                    _reportMarker.Position = latLng;
                else
                {
                    //Draw the marker onto the map.
                    var markerOptions = new MarkerOptions();
                    markerOptions.SetPosition(latLng);

                    _reportMarker = _map.AddMarker(markerOptions);
                }
            }
        }

        private void SetupReportDescription()
        {
            SubmittedReportDescriptionText.Text = ViewModel.Description;
        }

        private void SetupReportContact()
        {
            // A null or empty name shows the shared "not provided" message instead; the phone and
            // email fields below follow the same rule.
            SubmittedReportContactText.Text = string.IsNullOrEmpty(ViewModel.ContactName) ? CommonConstants.Messages.ReportSend_NotProvided : ViewModel.ContactName;
        }

        private void SetupReportPhoneNumber()
        {
            SubmittedReportPhoneText.Text = string.IsNullOrEmpty(ViewModel.PhoneNumber) ? CommonConstants.Messages.ReportSend_NotProvided : ViewModel.PhoneNumber;
        }

        private void SetupReportEmail()
        {
            SubmittedReportEmailText.Text = string.IsNullOrEmpty(ViewModel.EmailAddress) ? CommonConstants.Messages.ReportSend_NotProvided : ViewModel.EmailAddress;
        }
    }
}
