using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Views;
using Google.Android.Material.Tabs;
using Selvavan.Antenno.Mobile.AndroidApp.Adapters;
using Selvavan.Antenno.Mobile.AndroidApp.CustomViews;
using Selvavan.Antenno.Mobile.AndroidApp.Fragments.Reports;
using Selvavan.Antenno.Mobile.AndroidApp.Helpers;
using Selvavan.Antenno.Mobile.Shared;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Services;
using Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;
using Selvavan.Antenno.Mobile.Shared.Types;
using Selvavan.Antenno.Mobile.Shared.Utilities;

namespace Selvavan.Antenno.Mobile.AndroidApp.Activities
{
    /// <summary>
    /// A sent report in two tabs, its details and the council's responses, for the report whose
    /// local id arrives under IssueReportIdBundleKey (from the reports list, or from a response
    /// notification, which opens the responses tab). Showing the responses marks them viewed and
    /// clears the report's notification.
    /// </summary>
    [Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Icon = "@mipmap/ic_launcher")]
    public class SubmittedReportActivity : BaseViewModelActivity<IReportViewModel>
    {
        private const int ResponsesTabPosition = 1;

        private CustomViewPager _viewPager;
        private SubmittedReportViewPagerAdapter _viewPagerAdapter;
        private SubmittedReportResponseFragment _responseFragment;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_submitted_report);

            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.submittedReportToolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            var issueReportId = Intent.Extras.GetString(AndroidConstants.IssueReportIdBundleKey);
            Task.Run(async () =>
            {
                await ViewModel.LoadViewModelData(issueReportId, true);
                ViewModel.LoadIssueReportResponses();
            }).Wait();
            SupportActionBar.Title = ViewModel.IssueReportTypeName;

            // Both tabs load the report themselves from the same argument.
            var arguments = new Bundle();
            arguments.PutString(AndroidConstants.IssueReportIdBundleKey, issueReportId);
            var detailFragment = new SubmittedReportDetailFragment { Arguments = arguments };
            _responseFragment = new SubmittedReportResponseFragment { Arguments = arguments };

            _viewPagerAdapter = new SubmittedReportViewPagerAdapter(SupportFragmentManager);
            _viewPagerAdapter.AddFragment(detailFragment);
            _viewPagerAdapter.AddFragment(_responseFragment);
            _viewPagerAdapter.NumOfResponses = ViewModel.NumberOfResponses;

            _viewPager = FindViewById<CustomViewPager>(Resource.Id.submittedReportViewPager);
            _viewPager.Adapter = _viewPagerAdapter;
            _viewPager.PageSelected += ViewPager_PageSelected;
            FindViewById<TabLayout>(Resource.Id.submittedReportTabLayout).SetupWithViewPager(_viewPager);

            BootStrapper.Resolve<ITrackingService>().SendTrackableActionToServerNoWait(TrackableObjectType.IssueReportTrackingId, ViewModel.IssueReport.TrackingId, CommonConstants.TrackableAction.Report_Submitted_View);

            // A response notification opens the responses.
            if (Intent.Extras.GetBoolean(AndroidConstants.BundleKeyFromNotification, false))
            {
                _viewPager.CurrentItem = ResponsesTabPosition;
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

            // The tabs' fragments exist from here on; a page selected while the activity was
            // created is only marked viewed now.
            if (_viewPager.CurrentItem == ResponsesTabPosition)
            {
                ShowResponses();
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        private void ViewPager_PageSelected(object sender, AndroidX.ViewPager.Widget.ViewPager.PageSelectedEventArgs e)
        {
            var trackingId = ViewModel.IssueReport.TrackingId;
            if (e.Position != ResponsesTabPosition)
            {
                BootStrapper.Resolve<ITrackingService>().SendTrackableActionToServerNoWait(TrackableObjectType.IssueReportTrackingId, trackingId, CommonConstants.TrackableAction.Submitted_Report_Detail);
                return;
            }

            BootStrapper.Resolve<ITrackingService>().SendTrackableActionToServerNoWait(TrackableObjectType.IssueReportTrackingId, trackingId, CommonConstants.TrackableAction.Submitted_Report_Responses);
            ShowResponses();
        }

        /// <summary>
        /// The responses are on screen: they are marked viewed, here and on the server, and the
        /// report's notification goes. The list keeps showing which were new until the next visit.
        /// </summary>
        private void ShowResponses()
        {
            _responseFragment.HasViewedResponses = true;
            _responseFragment.MarkResponsesViewed();
            _responseFragment.ClearAllNotifications();
        }
    }
}
