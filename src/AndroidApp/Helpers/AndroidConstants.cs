/*
 * Holds app-wide Android constants: fragment tags, Bundle and extra keys, activity and permission
 * request codes, runtime permission groups, alpha levels for enabled and disabled controls, and
 * the folder for photos. Only PhotoDirectory does work. It computes the folder on each read and
 * creates it when it is absent.
 */
using System;
using Android;
using Android.Content;
using Android.OS;
using Android.Provider;
using System.IO;
using Android.App;
using Java.IO;

namespace Selvavan.Antenno.Mobile.AndroidApp.Helpers
{
    public static class AndroidConstants
    {
        //fragment tags
        public const string ContentItemsFragmentTag = "ContentItemsFragmentTag";
        public const string PlacesFragmentTag = "PlacesFragmentTag";
        public const string ReportsFragmentTag = "ReportsFragmentTag";
        public const string ReportTypeFragmentTag = "ReportTypeFragmentTag";
        public const string ReportCategoryFragmentTag = "ReportCategoryFragmentTag";
        public const string ReportTypesFragmentTag = "ReportTypesFragmentTag";
        public const string ReportPhotoFragmentTag = "ReportPhotoFragmentTag";
        public const string ReportLocationFragmentTag = "ReportLocationFragmentTag";
        public const string ReportDetailFragmentTag = "ReportDetailFragmentTag";
        public const string SendReportFragmentTag = "SendReportFragmentTag";
        public const string MoreMenuFragmentTag = "MoreMenuFragmentTag";

        //bundle names
        public const string ActivityMessageBundleKey = "ActivityMessageBundleKey";
        public const string SelectedReportCategoryBundleKey = "SelectedReportCategoryBundleKey";
        public const string SelectedReportTypeBundleKey = "SelectedReportTypeBundleKey";
        public const string AvailableReportTypesForCategoryBundleKey = "AvailableReportTypesForCategoryBundleKey";
        public const string SelectedNavbarTabBundleKey = "SelectedNavbarTabBundleKey";
        public const string LocationIdBundleKey = "LocationIdBundleKey";
        public const string AvailableIssueReportTypesBundleKey = "AvailableIssueReportTypesBundleKey";
        public const string ContentItemIdBundleKey = "ContentItemIdBundleKey";
        public const string ProcessedContentItemIdBundleKey = "ProcessedContentItemIdBundleKey";
        public const string IssueReportIdBundleKey = "IssueReportIdBundleKey";
        public const string IssueReportViewModelChangedBundleKey = "IssueReportViewModelChangedBundleKey";
        /// <summary>
        /// Two distinct prefixes, so a post notification tag and a report notification tag never
        /// match when followed by the same text.
        /// </summary>
        public const string NotificationTagPrefixPost = "post:";
        public const string NotificationTagPrefixReport = "report:";
        public const string IssueReportCurrentTabBundleKey = "IssueReportCurrentTabBundleKey";
        public const string IssueReportSelectedMenuItemBundleKey = "IssueReportSelectedMenuItemBundleKey";
        public const string IssueReportPhotoFragmentFileBundleKey = "IssueReportPhotoFragmentFileBundleKey";
        public const string IssueReportTrackableActivitiesBundleKey = "IssueReportTrackableActivitiesBundleKey";
        public const string IssueReportResponseSelectedTabKey = "IssueReportResponseTabSelectedKey";
        public const string ShouldRetrieveUnreceivedResponses = "ShouldRetrieveUnreceivedResponses";

        //request codes
        public const int AddEditPlaceRequestCode = 999;
        public const int ViewContentItemRequestCode = 998;
        public const int AddEditReportRequestCode = 997;
        public const int ReportTypeSelectionRequestCode = 996;
        public const int SelectImageRequestCode = 995;
        public const int TakePhotoRequestCode = 994;
        public const int SubmittedReportRequestCode = 993;
        /// <summary>
        /// Permission results arrive through a callback separate from activity results, so these
        /// ids may overlap the values above without clashing.
        /// </summary>
        public const int CameraPermissionRequestId = 1;
        public const int SelectPhotoPermissionRequestId = 2;

        //request keys
        /// <summary>
        /// Any activityResult launched by app will have this key in the bundle if came from notification raised message
        /// </summary>
        public const string BundleKeyFromNotification = "FromNotification";

        /// <summary>
        /// Runtime permission groups. The camera set adds external storage read and write to the
        /// camera permission, while selecting a photo needs only read access.
        /// </summary>
        public static readonly string[] Camera_Permissions =
        {
            Manifest.Permission.Camera,
            Manifest.Permission.WriteExternalStorage,
            Manifest.Permission.ReadExternalStorage
        };

        public static readonly string[] SelectPhoto_Permissions =
        {
            Manifest.Permission.ReadExternalStorage
        };

        /// <summary>
        /// If used as a FileProvider authority, it must match the authority declared for that
        /// provider in the manifest, or content URIs for photo files cannot be built.
        /// </summary>
        public const string ImageFileProviderAuthorityName = "nz.co.selvavan.antenno.android.fileprovider";
        public const string Camera_Permission = Manifest.Permission.Camera;
        public const string SelectPhoto_Permission = Manifest.Permission.ReadExternalStorage;
        /// <summary>
        /// Integer alphas are on a 0–255 scale and float ones on 0–1. For example, 130/255 is about
        /// 0.51, and 80/255 is 0.3137255, so AlphaDisabledOnWhite and TextAlphaDisabledOnWhite give
        /// the same opacity in the two scales.
        /// </summary>
        public const int AlphaEnabled = 255;       // 1.0f
        public const float TextAlphaEnabled = 1.0f;       // 1.0f
        public const int AlphaDisabled = 130;      // 0.5f
        public const int AlphaDisabledOnWhite = 80;
        public const float TextAlphaDisabledOnWhite = 0.3137255f;

        /// <summary>
        /// Recomputed on every read, so it follows the running OS and is recreated if deleted. Only
        /// SDK 29 exactly takes the first branch; 28, 30 and later use a subfolder of the shared
        /// public Pictures directory.
        /// </summary>
        public static Java.IO.File PhotoDirectory
        {
            get
            {
                Java.IO.File photoDirectory;

                if (Build.VERSION.SdkInt == BuildVersionCodes.Q)
                {
                    // The app-specific external Pictures folder, with a Camera subfolder; the app
                    // can write here without storage permissions.
                    photoDirectory = new Java.IO.File(
                        Application.Context.GetExternalFilesDir(Android.OS.Environment.DirectoryPictures),
                        "Camera");
                }
                else
                {
                    photoDirectory =
                        new Java.IO.File(
                            Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures) +
                            "/Antenno");
                }
               
                // Mkdirs also creates any missing parent folders.
                if (!photoDirectory.Exists())
                {
                    photoDirectory.Mkdirs();
                }

                return photoDirectory;
            }
        }
    }
}
