using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Selvavan.Antenno.Mobile.AndroidApp.Fragments.Reports;
using Selvavan.Antenno.Mobile.AndroidApp.Helpers;

namespace Selvavan.Antenno.Mobile.AndroidApp.Activities
{
    /// <summary>
    /// Picks a report category and then one of its types; the choice goes back to the report wizard
    /// as Result.Ok with the category and type under SelectedReportCategoryBundleKey and
    /// SelectedReportTypeBundleKey. Back steps from the types to the categories, then cancels.
    /// </summary>
    [Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Icon = "@mipmap/ic_launcher")]
    public class ReportTypeSelectionActivity : BaseActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_report_type_selection);

            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.reportTypeSelectionToolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            // The categories come from the report view model the wizard has already filled; the
            // category fragment replaces itself with the types of the one tapped.
            var transaction = SupportFragmentManager.BeginTransaction();
            transaction.Replace(Resource.Id.reportProgressFrameLayout, new ReportCategoryFragment(), AndroidConstants.ReportCategoryFragmentTag);
            transaction.Commit();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Called by ReportTypesFragment when a type is tapped: hands the choice back and closes.
        /// </summary>
        public void UpdateSelectedReportType(string reportCategory, string reportType)
        {
            var returnIntent = new Intent();
            returnIntent.PutExtra(AndroidConstants.SelectedReportCategoryBundleKey, reportCategory);
            returnIntent.PutExtra(AndroidConstants.SelectedReportTypeBundleKey, reportType);
            SetResult(Result.Ok, returnIntent);
            Finish();
        }
    }
}
