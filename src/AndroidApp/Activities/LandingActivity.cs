using System;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Google.Android.Material.Snackbar;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Selvavan.Antenno.Mobile.AndroidApp.Fragments;
using Selvavan.Antenno.Mobile.AndroidApp.Helpers;
using Selvavan.Antenno.Mobile.Shared;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Selvavan.Antenno.Mobile.Shared.Types;
using Selvavan.Antenno.Mobile.Shared.Utilities;

namespace Selvavan.Antenno.Mobile.AndroidApp.Activities
{
    /// <summary>
    /// The launcher: a toolbar as action bar over one of the four tabs (posts, places, reports,
    /// more). It does the start-up work nothing else does and takes the results of the screens the
    /// tabs start, since those are started on this activity.
    /// </summary>
    [Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Icon = "@mipmap/ic_launcher")]
    public class LandingActivity : BaseActivity
    {
        private View fragmentContainer;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (!AppCenter.Configured)
            {
                AppCenter.Start(CommonConstants.AppCenterConstants.AppSecret, typeof(Analytics), typeof(Crashes));
            }

            SetContentView(Resource.Layout.activity_landing);

            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.landingToolbar);
            SetSupportActionBar(toolbar);

            fragmentContainer = FindViewById<View>(Resource.Id.landingFragmentContainer);

            FindViewById<Button>(Resource.Id.postsTabButton).Click += (sender, args) => ShowTab(AndroidConstants.ContentItemsFragmentTag);
            FindViewById<Button>(Resource.Id.placesTabButton).Click += (sender, args) => ShowTab(AndroidConstants.PlacesFragmentTag);
            FindViewById<Button>(Resource.Id.reportsTabButton).Click += (sender, args) => ShowTab(AndroidConstants.ReportsFragmentTag);
            FindViewById<Button>(Resource.Id.moreTabButton).Click += (sender, args) => ShowTab(AndroidConstants.MoreMenuFragmentTag);

            // Registration refreshes the profile on every launch; the app start is told to the
            // server only for a device that was registered before.
            BootStrapper.Resolve<IPlatformDeviceRegistrationManager>().RegisterConfigurationNoWait(true);
            ThreadPool.QueueUserWorkItem(_ =>
            {
                var deviceManager = BootStrapper.Resolve<IDeviceManager>();
                deviceManager.PreloadProviderLogos();
                if (deviceManager.CurrentDevice.DeviceId != 0)
                {
                    deviceManager.InformAppStart(deviceManager.CurrentDevice.DeviceId);
                }
            });

            // A caller (such as a notification) may name the tab to open; the posts tab otherwise.
            Enum.TryParse(Intent?.Extras?.GetString(AndroidConstants.SelectedNavbarTabBundleKey), out AntennoNavigationTab selectedTab);
            ShowTab(selectedTab);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            switch (requestCode)
            {
                case AndroidConstants.AddEditReportRequestCode:
                case AndroidConstants.SubmittedReportRequestCode:
                    ShowTab(AntennoNavigationTab.Reports);
                    break;
            }

            // Add/edit place always answers with a message; the other screens may.
            var message = data?.Extras?.GetString(AndroidConstants.ActivityMessageBundleKey);
            if (!string.IsNullOrEmpty(message))
            {
                AndroidHelpers.ShowSnackBar(fragmentContainer, message, Snackbar.LengthLong, GetType().Name, nameof(OnActivityResult));
            }
        }

        private void ShowTab(AntennoNavigationTab tab)
        {
            switch (tab)
            {
                case AntennoNavigationTab.Places:
                    ShowTab(AndroidConstants.PlacesFragmentTag);
                    break;
                case AntennoNavigationTab.Reports:
                    ShowTab(AndroidConstants.ReportsFragmentTag);
                    break;
                default:
                    ShowTab(AndroidConstants.ContentItemsFragmentTag);
                    break;
            }
        }

        /// <summary>
        /// Replaces the shown tab with a new fragment of the one asked for; nothing happens when it
        /// is already showing.
        /// </summary>
        private void ShowTab(string tag)
        {
            if (!CheckFragmentNotShowing(tag))
                return;

            AndroidX.Fragment.App.Fragment fragment;
            switch (tag)
            {
                case AndroidConstants.PlacesFragmentTag:
                    fragment = new PlacesFragment();
                    break;
                case AndroidConstants.ReportsFragmentTag:
                    fragment = new ReportsFragment();
                    break;
                case AndroidConstants.MoreMenuFragmentTag:
                    fragment = new MoreMenuFragment();
                    break;
                default:
                    fragment = new ContentItemsHostFragment();
                    break;
            }

            SupportFragmentManager.BeginTransaction()
                .Replace(Resource.Id.landingFragmentContainer, fragment, tag)
                .Commit();
        }
    }
}
