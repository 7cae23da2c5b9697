/*
 * Shows a read-only summary of a report before it is sent: the provider logo, report type, up to
 * three photos, a map pinned at the report's coordinates, an optional address, the description and
 * contact details, all read from the shared IReportViewModel. OnAttach, OnCreate and OnDestroyView
 * tell the hosting ReportProgressActivity to enable its next button and to set or clear its
 * active-fragment flag. OnCreateView fills the texts and adds a map fragment whose ready callback
 * places the marker. OnViewCreated waits for the first layout pass to learn the photo width before
 * drawing photos, and starts the logo and address lookups. The logo comes from a cached bitmap,
 * else a cached file, else a download; each branch ends with a background connectivity recheck,
 * which is also queued on every resume.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using FFImageLoading;
using FFImageLoading.Work;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.ExifInterface.Media;
using Exception = System.Exception;
using Path = System.IO.Path;
using Uri = Android.Net.Uri;
using JsonConvert = Newtonsoft.Json.JsonConvert;
using Selvavan.Antenno.Mobile.AndroidApp.Activities;
using Selvavan.Antenno.Mobile.AndroidApp.Helpers;
using Selvavan.Antenno.Mobile.Shared;
using Selvavan.Antenno.Mobile.Shared.BusinessRules;
using Selvavan.Antenno.Mobile.Shared.Helpers;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Selvavan.Antenno.Mobile.Shared.Types;
using Selvavan.Antenno.Mobile.Shared.Utilities;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using AndroidX.AppCompat.App;
using AndroidX.CoordinatorLayout.Widget;
using AndroidX.Fragment.App;
using Selvavan.Antenno.Mobile.Shared.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;
using Firebase.Messaging;
using Debounce = Selvavan.Antenno.Mobile.Shared.Utilities.Debounce;

namespace Selvavan.Antenno.Mobile.AndroidApp.Fragments.Reports
{
    /// <summary>
    /// Implementing IOnMapReadyCallback lets GetMapAsync(this) call OnMapReady on this fragment
    /// once the map is ready.
    /// </summary>
    public class SendReportFragment : BaseViewModelFragment<IReportViewModel>, IOnMapReadyCallback
    {
        /// <summary>
        /// Resolved in OnCreateView and used for the logo cache, the logo download location and
        /// connectivity rechecks.
        /// </summary>
        private IDeviceManager _deviceManager;


        private CoordinatorLayout _sendReportCoordinatorLayout;
        private TextView _sendReportTitleTextView;
        private TextView _sendReportInstructionsTextView;
        private TextView _sendReportProviderLogoTitle;
        private FFImageLoading.Views.ImageViewAsync _providerLogoImageView;
        private TextView _sendReportTypeTitle;
        private TextView _sendReportReportTypeTextView;
        private TextView _sendReportPhotosTitle;
        /// <summary>
        /// Holds exactly three views, which is why AddImage only accepts indexes 0 to 2.
        /// </summary>
        private Android.Widget.ImageView[] _imageViews;
        private TextView _sendReportLocationTitle;
        private SupportMapFragment _mapFragment;
        private GoogleMap _map;
        /// <summary>
        /// Kept so that a second ShowReportMarker call moves the existing marker instead of adding
        /// another one.
        /// </summary>
        private Marker _reportMarker;
        private TextView _sendReportDescriptionTitle;
        private TextView _sendReportReportDescriptionTextView;
        private TextView _sendReportContactNameTitle;
        private TextView _sendReportReportContactNameTextView;
        private TextView _sendReportContactPhoneTitle;
        private TextView _sendReportReportContactPhoneTextView;
        private TextView _sendReportContactEmailTitle;
        private TextView _sendReportReportContactEmailTextView;
        private TextView _photoCollectionNotProvided;
        private LinearLayout _photoCollectionLayout;
        private TextView _sendReportLocation;
        /// <summary>
        /// Width of the first photo view after layout, reused as the height of every photo so each
        /// is drawn square; it is 0 until GlobalLayoutHandler sets it.
        /// </summary>
        private int _imageWidth;
        private ReportProgressActivity _reportProgressActivity;
        
        public override void OnAttach(Context context)
        {
            base.OnAttach(context);

            // Only a ReportProgressActivity host is told to enable its next button; other hosts
            // are left alone.
            if (context is ReportProgressActivity)
            {
                ((ReportProgressActivity) context).UpdateNextButton(true);
            }
        }
        
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Marks this fragment as active on the host; OnDestroyView clears the same flag.
            if (Activity is ReportProgressActivity)
            {
                ((ReportProgressActivity) Activity)._isSendReportFragmentActive = true;
            }
        }

        /// <summary>
        /// Unlike OnCreate, this casts without a type check, so the fragment must be hosted by
        /// ReportProgressActivity.
        /// </summary>
        public override void OnDestroyView()
        {
            base.OnDestroyView();
            ((ReportProgressActivity) Activity)._isSendReportFragmentActive = false;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var rootView = inflater.Inflate(Resource.Layout.send_report_fragment, container, false);

            // Resolved each time the view is created, before any of the logo or connectivity
            // methods that use it can run.
            _deviceManager = BootStrapper.Resolve<IDeviceManager>();
            ViewModel.LastIssueReportTab = IssueReportTab.SendReport;

            _sendReportCoordinatorLayout = rootView.FindViewById<CoordinatorLayout>(Resource.Id.sendReportCoordinatorLayout);

            _sendReportTitleTextView = rootView.FindViewById<TextView>(Resource.Id.sendReportTitleTextView);
            _sendReportTitleTextView.Text = CommonConstants.Messages.ReportSend_Title;

            _sendReportInstructionsTextView = rootView.FindViewById<TextView>(Resource.Id.sendReportInstructionsTextView);
            _sendReportInstructionsTextView.Text = CommonConstants.Messages.ReportSend_Instructions;

            _sendReportProviderLogoTitle = rootView.FindViewById<TextView>(Resource.Id.sendReportProviderLogoTitle);
            _sendReportProviderLogoTitle.Text = CommonConstants.Messages.ReportSend_ProviderLogoTitle;

            _providerLogoImageView = rootView.FindViewById<FFImageLoading.Views.ImageViewAsync>(Resource.Id.sendReportProviderLogoImageView);

            _sendReportTypeTitle = rootView.FindViewById<TextView>(Resource.Id.sendReportTypeTitle);
            _sendReportTypeTitle.Text = CommonConstants.Messages.ReportSend_ReportTypeTitle;

            _sendReportReportTypeTextView = rootView.FindViewById<TextView>(Resource.Id.sendReportReportTypeTextView);
            // The type name is read once here; it is not refreshed if the view model changes while
            // this view exists.
            _sendReportReportTypeTextView.Text = ViewModel.IssueReportTypeName;

            _sendReportPhotosTitle = rootView.FindViewById<TextView>(Resource.Id.sendReportPhotosTitle);
            _sendReportPhotosTitle.Text = CommonConstants.Messages.ReportSend_PhotosTitle;

            var imageViewOne = rootView.FindViewById<Android.Widget.ImageView>(Resource.Id.sendReportPhotoOne);
            var imageViewTwo = rootView.FindViewById<Android.Widget.ImageView>(Resource.Id.sendReportPhotoTwo);
            // These three ids map to the three photo slots, in order, for AddImage's index.
            var imageViewThree = rootView.FindViewById<Android.Widget.ImageView>(Resource.Id.sendReportPhotoThree);
            //set corner radius to image
            AndroidHelpers.RunAsBackwardCompatible(() =>
            {
                // ClipToOutline makes each photo follow its view's outline, which gives the
                // rounded corners; the property exists from Lollipop on.
                imageViewOne.ClipToOutline = true;
                imageViewTwo.ClipToOutline = true;
                imageViewThree.ClipToOutline = true;
            }, null, BuildVersionCodes.Lollipop);

            _imageViews = new[] {imageViewOne, imageViewTwo, imageViewThree };

            _photoCollectionNotProvided = rootView.FindViewById<TextView>(Resource.Id.photoCollectionNotProvided);
            _photoCollectionLayout = rootView.FindViewById<LinearLayout>(Resource.Id.photoCollectionLayout);

            _sendReportLocationTitle = rootView.FindViewById<TextView>(Resource.Id.sendReportLocationTitle);
            _sendReportLocationTitle.Text = CommonConstants.Messages.ReportSend_LocationTitle;

            // Reading .Value throws when either coordinate is unset, so this view requires both
            // Lat and Lng to be present.
            LatLng targetLoc = new LatLng(ViewModel.Lat.Value, ViewModel.Lng.Value);

            // Zoom 18 with no tilt or bearing; ShowReportMarker later moves the camera to the same
            // zoom.
            CameraPosition camPosition = new CameraPosition(targetLoc, 18f, 0, 0);
            var options = new GoogleMapOptions().InvokeMapType(GoogleMap.MapTypeNormal).InvokeCamera(camPosition);
            var fragTx = FragmentManager.BeginTransaction();
            _mapFragment = SupportMapFragment.NewInstance(options);
            // The map fragment goes into the container through FragmentManager with the tag "map".
            // Each new view replaces the map an earlier one left there.
            fragTx.Replace(Resource.Id.sendReportMapFragmentLayout, _mapFragment, "map");

            // The commit is queued rather than run at once; GetMapAsync can still be registered
            // right away, and OnMapReady fires once the map is ready.
            fragTx.Commit();

            _mapFragment.GetMapAsync(this);

            _sendReportLocation = rootView.FindViewById<TextView>(Resource.Id.sendReportLocation);
            // The address is shown only when a distance is known and is at most the allowed
            // maximum, with a distance equal to the maximum still shown because the test is <=; a
            // null distance hides the line.
            if (ViewModel.LocationDistance != null && ViewModel.LocationDistance.Value <= CommonConstants.Validations.ReportClearAddress_MaxDistance)
            {
                _sendReportLocation.Text = ViewModel.AddressTextWithoutCountry;
                _sendReportLocation.Visibility = ViewStates.Visible;
            }
            else
            {
                _sendReportLocation.Visibility = ViewStates.Gone;
            }
            _sendReportDescriptionTitle = rootView.FindViewById<TextView>(Resource.Id.sendReportDescriptionTitle);
            _sendReportDescriptionTitle.Text = CommonConstants.Messages.ReportSend_DescriptionTitle;

            _sendReportReportDescriptionTextView = rootView.FindViewById<TextView>(Resource.Id.sendReportReportDescriptionTextView);
            _sendReportReportDescriptionTextView.Text = ViewModel.Description;

            _sendReportContactNameTitle = rootView.FindViewById<TextView>(Resource.Id.sendReportContactNameTitle);
            _sendReportContactNameTitle.Text = CommonConstants.Messages.ReportSend_ContactNameTitle;

            _sendReportReportContactNameTextView = rootView.FindViewById<TextView>(Resource.Id.sendReportReportContactNameTextView);
            // A null or empty name shows the not-provided text instead; the phone and email lines
            // below follow the same rule.
            _sendReportReportContactNameTextView.Text = string.IsNullOrEmpty(ViewModel.ContactName) ? CommonConstants.Messages.ReportSend_NotProvided : ViewModel.ContactName;

            _sendReportContactPhoneTitle = rootView.FindViewById<TextView>(Resource.Id.sendReportContactPhoneTitle);
            _sendReportContactPhoneTitle.Text = CommonConstants.Messages.ReportSend_ContactPhoneTitle;

            _sendReportReportContactPhoneTextView = rootView.FindViewById<TextView>(Resource.Id.sendReportReportContactPhoneTextView);
            _sendReportReportContactPhoneTextView.Text = string.IsNullOrEmpty(ViewModel.PhoneNumber) ? CommonConstants.Messages.ReportSend_NotProvided : ViewModel.PhoneNumber;

            _sendReportContactEmailTitle = rootView.FindViewById<TextView>(Resource.Id.sendReportContactEmailTitle);
            _sendReportContactEmailTitle.Text = CommonConstants.Messages.ReportSend_ContactEmailTitle;

            _sendReportReportContactEmailTextView = rootView.FindViewById<TextView>(Resource.Id.sendReportReportContactEmailTextView);
            _sendReportReportContactEmailTextView.Text = string.IsNullOrEmpty(ViewModel.EmailAddress) ? CommonConstants.Messages.ReportSend_NotProvided : ViewModel.EmailAddress;

            return rootView;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // The first photo view has no width until layout, so GlobalLayoutHandler waits for the
            // first layout pass before drawing photos.
            _imageViews[0].ViewTreeObserver.GlobalLayout += GlobalLayoutHandler;

            // The logo and address lookups start after the view exists because both write into
            // views found in OnCreateView.
            RetrieveProviderLogo();
            RetrieveLocationData();
        }

        private void RetrieveProviderLogo()
        {
            var currentLogoFilename = ViewModel.LogoFileName;

            // Without a logo file name the image is cleared and an error is logged with the device
            // and tracking ids.
            if (currentLogoFilename != null)
            {
                var providerLogoSet = false;

                // First attempt to load image from image set
                if (_deviceManager.ProviderLogoDictionary.ContainsKey(currentLogoFilename))
                {
                    // The first choice is a bitmap already held in the device manager's logo
                    // dictionary.
                    if (_deviceManager.ProviderLogoDictionary[currentLogoFilename].ImageBitMap != null)
                    {
                        providerLogoSet = true;

                        _providerLogoImageView.SetImageBitmap(_deviceManager.ProviderLogoDictionary[currentLogoFilename].ImageBitMap);
                    }
                    else if (_deviceManager.ProviderLogoDictionary[currentLogoFilename] != null && !string.IsNullOrEmpty(_deviceManager.ProviderLogoDictionary[currentLogoFilename].PathToFile))
                    {
                        // The second choice is the cached file; a successful decode is stored back
                        // on the same entry, so the next visit takes the bitmap branch, while a
                        // null result falls through to the download.
                        var newBitMap = BitmapFactory.DecodeFile(_deviceManager.ProviderLogoDictionary[currentLogoFilename].PathToFile);

                        if (newBitMap != null)
                        {
                            providerLogoSet = true;
                            
                            _deviceManager.ProviderLogoDictionary[currentLogoFilename].ImageBitMap = newBitMap;

                            _providerLogoImageView.SetImageBitmap(newBitMap);
                        }
                    }
                }


                // Reached when the file name is unknown to the dictionary, or when neither a
                // bitmap nor a decodable file was available.
                if (!providerLogoSet)
                {
                    // If file is not present in image set, download it
                    var logoUrl = _deviceManager.CurrentConfigProfile.LogosUri;
                    if (logoUrl != null && currentLogoFilename != null)
                    {
                        // The download URL is the profile's logos base with the file name appended
                        // after a slash, for example base X and name logo.png gives X/logo.png.
                        logoUrl = logoUrl + "/" + currentLogoFilename;

                        // Clears the previous image so no stale logo shows while the download
                        // runs.
                        _providerLogoImageView.SetImageResource(0);

                        // The loaded image is downsampled to 180 by 80 dip; on success its local
                        // file path is passed to UpdateProviderLogoTable with no bitmap, so only a
                        // decode from that path can fill the bitmap later.
                        ImageService.Instance.LoadUrl(
                            logoUrl).DownSampleInDip(180, 80, false).Success((imageInfo, loadingResult) =>
                        {
                            var providerLogo = new ProviderLogo
                            {
                                ProviderCode = ViewModel.ProviderCode,
                                LogoFilename = currentLogoFilename,
                                PathToFile = imageInfo.FilePath,
                                ImageBitMap = null
                            };

                            _deviceManager.UpdateProviderLogoTable(providerLogo);
                        }).Into(_providerLogoImageView);
                    }
                    else
                    {


                        // With no logos base URI configured the logo stays blank, and no log is
                        // written.
                        _providerLogoImageView.SetImageResource(0);
                    }
                }

            }
            else
            {
                // Clearing with resource 0 leaves the logo view empty.
                _providerLogoImageView.SetImageResource(0);

                //Log the issue report tracking id if provider logo doesn't exist
                BootStrapper.Resolve<ILoggingManager>().Log("SendReportFragment.RetrieveProviderLogo",
                    $"ProviderLogo is empty DeviceId:{_deviceManager.CurrentDevice.DeviceId}  TrackingId:{ViewModel?.IssueReport?.TrackingId}", LogLevel.Error,
                    TrackEventType.IssueReportUpload);
            }
            // Reached after every logo branch, including the missing-name case.
            DoRecheckConnectivity();
        }

        /// <summary>
        /// One instance is shared by all retries of the address lookup below.
        /// </summary>
        private Debounce _retryReverseGeocodeDebounce = new Debounce(2);
        private void RetrieveLocationData()
        {
            // The lookup runs only while there is no address text and both coordinates are set.
            if (string.IsNullOrEmpty(ViewModel.AddressText))
            {
                if (ViewModel.Lat.HasValue && ViewModel.Lng.HasValue)
                {
                    // The reverse geocode runs on a thread-pool task, so it does not hold up view
                    // creation.
                    Task.Run(async () =>
                    {
                        try
                        {
                            AndroidHelpers.ReverseGeocodeCoords(Activity, _sendReportLocation, false, ViewModel);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Exception in GeoLocation: " + ex.Message);
                            // A retry is scheduled only while the fragment still has an activity
                            // and is added; because the retry re-enters this method, it stops as
                            // soon as address text exists.
                            if (Activity != null && IsAdded)
                            {
                                _retryReverseGeocodeDebounce.Execute(RetrieveLocationData);
                            }
                            else
                            {
                                Console.WriteLine("Fragment is no longer added, abandoning attempt");
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Fires after a layout pass of the first photo view's tree; it runs its work once, then
        /// removes itself.
        /// </summary>
        private void GlobalLayoutHandler(object sender, EventArgs e)
        {
            var ob = (ViewTreeObserver)sender;

            // A ViewTreeObserver that is no longer alive throws on use, so the handler only
            // removes itself from a live observer.
            if (ob.IsAlive)
            {
                ob.GlobalLayout -= GlobalLayoutHandler;

                _imageWidth = _imageViews[0].Width;

                // Not awaited: photo loading continues asynchronously after this handler returns.
                RenderPhotos();
            }
        }

        private async Task RenderPhotos()
        {
            // With no photos the whole photo row is hidden and the not-provided text is shown in
            // its place.
            if (!ViewModel.Photos.Any())
            {
                _photoCollectionLayout.Visibility = ViewStates.Gone;
                _photoCollectionNotProvided.Visibility = ViewStates.Visible;
                _photoCollectionNotProvided.Text = CommonConstants.Messages.ReportSend_NotProvided;
                return;
            }

            var idx = 0;
            // Photos load one after another in list order; index 0 goes to the first slot, and
            // from the fourth photo on AddImage returns before loading anything.
            foreach (var photo in ViewModel.Photos)
            {
                var uri = Uri.Parse(photo.Url);
                await AddImage(uri, idx);

                idx++;
            }
        }

        /// <summary>
        /// Every resume also queues a connectivity recheck.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            DoRecheckConnectivity();
        }

        public override void OnPause()
        {
            base.OnPause();
        }

        public void OnMapReady(GoogleMap map)
        {
            // Kept in a field so ShowReportMarker can act on the map, and does nothing while it is
            // still null.
            _map = map;
            ShowReportMarker();
        }

        private void ShowReportMarker()
        {
            if (_map != null)
            {
                // Uses .Value, so both coordinates must still be set when the map becomes ready.
                LatLng reportLoc = new LatLng(ViewModel.Lat.Value, ViewModel.Lng.Value);

                var cameraUpdate = CameraUpdateFactory.NewLatLngZoom(reportLoc, 18.0f);
                _map.MoveCamera(cameraUpdate);
                
                if (_reportMarker != null)
                {
                    _reportMarker.Position = reportLoc;
                }
                else
                {
                    MarkerOptions markerOpt1 = new MarkerOptions();
                    markerOpt1.SetPosition(reportLoc);
                    _reportMarker = _map.AddMarker(markerOpt1);
                }
            }
        }
        
        /// <summary>
        /// Loads a photo from its URI, scales it through the helper and shows it in the slot given
        /// by its index.
        /// </summary>
        public async Task AddImage(Uri imageUri, int idx)
        {
            // Indexes outside 0 to 2 have no view slot and are dropped without loading.
            if (idx < 0 || idx > 2)
            {
                return;
            }

            // The resize helper reads the image through the activity's ContentResolver, so the
            // fragment must still be attached here.
            var actualBitmap = await AndroidHelpers.LoadAndResizeBitmapAsync(imageUri, Activity.ContentResolver);

            _imageViews[idx].SetImageBitmap(actualBitmap);
            // Setting the height to the stored width makes the slot square; RequestLayout then
            // applies the new size.
            _imageViews[idx].LayoutParameters.Height = _imageWidth;
            _imageViews[idx].RequestLayout();

            // A full garbage collection is forced after each image is set.
            GC.Collect();
        }
        private void DoRecheckConnectivity()
        {
            // The recheck is queued on the thread pool, so callers on the UI thread never wait for
            // it.
            System.Threading.ThreadPool.QueueUserWorkItem(o => _deviceManager.RecheckConnectivity());
        }
    }

}
