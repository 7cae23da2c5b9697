/*
 * Shows the report type currently held by the shared report view model as a single vertical list,
 * and hands the actual choice off to a separate selection activity. OnCreateView inflates the
 * layout and records on the view model that this tab was the last one shown. It then sets the
 * fixed texts and calls UpdateView, which builds the adapter from IssueReportType with
 * RowItemClicked as its tap callback. A tap starts ReportTypeSelectionActivity for a result
 * through the hosting activity. UpdateReportType pushes a new category and type into the adapter
 * that UpdateView built, so it only works after OnCreateView has run.
 */
using FFImageLoading;
using FFImageLoading.Drawables;
using FFImageLoading.Transformations;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.ExifInterface.Media;
using AndroidX.RecyclerView.Widget;
using AndroidX.CoordinatorLayout.Widget;
using Google.Android.Material.Snackbar;
using Android.Graphics;
using Selvavan.Antenno.Mobile.AndroidApp.Helpers;
using Selvavan.Antenno.Mobile.Shared.BusinessRules;
using Selvavan.Antenno.Mobile.Shared.Helpers;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Services;
using Selvavan.Antenno.Mobile.Shared.Types;
using Selvavan.Antenno.Mobile.Shared.Utilities;
using static Android.Widget.AdapterView;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Locations;
using AndroidX.AppCompat.App;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using Selvavan.Antenno.Mobile.AndroidApp.Activities;
using Selvavan.Antenno.Mobile.AndroidApp.Adapters;
using Selvavan.Antenno.Mobile.Shared.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;
using Selvavan.Antenno.Mobile.Shared.Utilities.Extensions;
using Debounce = Selvavan.Antenno.Mobile.Shared.Utilities.Debounce;

namespace Selvavan.Antenno.Mobile.AndroidApp.Fragments.Reports
{
    /// <summary>
    /// The base class supplies ViewModel, typed here as IReportViewModel, which this fragment both
    /// reads from and writes to.
    /// </summary>
    public class ReportTypeFragment : BaseViewModelFragment<IReportViewModel>
    {
        private CoordinatorLayout _reportTypesCoordinatorLayout;
        private RecyclerView _reportTypeRecyclerView;
        /// <summary>
        /// Stays null until UpdateView runs inside OnCreateView; UpdateReportType dereferences it
        /// without a check.
        /// </summary>
        private ReportTypeRecyclerAdapter _reportTypeRecyclerAdapter;
        private RecyclerView.LayoutManager _reportTypeRecyclerViewLayoutManager;
        private TextView _businessHoursTextView;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var rootView = inflater.Inflate(Resource.Layout.report_type_fragment, container, false);
            // Writes to the shared view model, so the rest of the report flow can see that the
            // report type tab was the last one opened.
            ViewModel.LastIssueReportTab = IssueReportTab.ReportType;

            var reportTypeTitleTextView = rootView.FindViewById<TextView>(Resource.Id.reportTypeTitle);
            reportTypeTitleTextView.Text = "Report type";
            _reportTypesCoordinatorLayout = rootView.FindViewById<CoordinatorLayout>(Resource.Id.reportTypesCoordinatorLayout);
            _reportTypeRecyclerView = rootView.FindViewById<RecyclerView>(Resource.Id.reportTypeRecyclerView);
            // Only created here; UpdateView attaches it to the recycler once the adapter is set.
            _reportTypeRecyclerViewLayoutManager = new LinearLayoutManager(Activity, LinearLayoutManager.Vertical, false);
            _businessHoursTextView = rootView.FindViewById<TextView>(Resource.Id.businessHoursLabelTextView);
            _businessHoursTextView.Text = Resources.GetString(Resource.String.businessHours);

            UpdateView();

            return rootView;
        }

        public override void OnResume()
        {
            base.OnResume();
        }

        public override void OnPause()
        {
            base.OnPause();
        }

        private void UpdateView()
        {
            // OnCreateView runs on the UI thread, and RunOnUiThread runs the action at once in
            // that case, so the adapter is attached before the view is returned.
            Activity.RunOnUiThread(() =>
            {
                // The adapter is built from the view model's current report type; it is rebuilt
                // only when the view is recreated, otherwise UpdateReportType changes it in place.
                _reportTypeRecyclerAdapter = new ReportTypeRecyclerAdapter(Activity, ViewModel.IssueReportType, RowItemClicked);
                _reportTypeRecyclerView.HasFixedSize = true;
                _reportTypeRecyclerView.SetAdapter(_reportTypeRecyclerAdapter);
                _reportTypeRecyclerView.SetLayoutManager(_reportTypeRecyclerViewLayoutManager);
            });
        }

        /// <summary>
        /// Both strings passed by the adapter are ignored; every tap opens the same selection
        /// activity.
        /// </summary>
        private void RowItemClicked(string arg1, string arg2)
        {
            Intent intent = new Intent(Activity, typeof(ReportTypeSelectionActivity));
            intent.AddFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTop | ActivityFlags.ClearTask);
            // Started through the hosting activity, so the result arrives in that activity's
            // OnActivityResult under this request code, not in this fragment.
            Activity.StartActivityForResult(intent, AndroidConstants.ReportTypeSelectionRequestCode);
        }

        public void UpdateReportType(string reportCategory, string reportType)
        {
            // Precondition: OnCreateView must already have run, since the adapter is created
            // there.
            _reportTypeRecyclerAdapter.UpdateSelectedReportType(reportCategory, reportType);
           
        }
    }
}
