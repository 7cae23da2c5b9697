/*
 * Builds the list of report categories from the view model's issue report types and, on a tap,
 * opens the list of report types in that category. OnCreateView binds the views, resolves the
 * device manager and tracking service, sets the toolbar title and calls UpdateView. UpdateView
 * turns the report types into sorted category entries and hands them to the recycler adapter with
 * ItemClicked as the tap callback. ItemClicked sends a tracking event when online, then replaces
 * the progress frame with a ReportTypesFragment.
 */
using Android.OS;
using System.Linq;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.CoordinatorLayout.Widget;
using Selvavan.Antenno.Mobile.AndroidApp.Adapters;
using Selvavan.Antenno.Mobile.Shared;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Services;
using Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;
using System;
using System.Collections.Generic;
using Selvavan.Antenno.Mobile.Shared.Types;
using Selvavan.Antenno.Mobile.Shared.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Utilities;
using Android.Graphics;
using static Xamarin.Essentials.Platform;

namespace Selvavan.Antenno.Mobile.AndroidApp.Fragments.Reports
{
    public class ReportCategoryFragment : BaseViewModelFragment<IReportViewModel>
    {
        private CoordinatorLayout _reportCategoryCoordinatorLayout;

        private RecyclerView _reportCategoryRecyclerView;
        private ReportCategoryRecyclerAdapter _reportCategoryRecyclerAdapter;
        private RecyclerView.LayoutManager _reportCategoryRecyclerViewLayoutManager;
        /// <summary>
        /// Kept after UpdateView so ItemClicked can map the tapped category name back to its id; it
        /// stays null if the view model or its report types are null.
        /// </summary>
        private List<IssueReportCategory> _uniqueCategories;
        private IDeviceManager _deviceManager;
        private ITrackingService _trackingService;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = inflater.Inflate(Resource.Layout.fragment_report_category_list, container, false);

            _reportCategoryCoordinatorLayout = view.FindViewById<CoordinatorLayout>(Resource.Id.reportCategoryCoordinatorLayout);
            _reportCategoryRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.reportCategoryListRecyclerView);
            _reportCategoryRecyclerViewLayoutManager = new LinearLayoutManager(Activity);

            // These are resolved here rather than in OnCreate, so ItemClicked depends on
            // OnCreateView having run first.
            _deviceManager = BootStrapper.Resolve<IDeviceManager>();
            _trackingService = BootStrapper.Resolve<ITrackingService>();

            //Update the title
            Activity.SupportActionBar.Title = "Choose a category";
            UpdateView();

            return view;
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
            // Guards against the fragment being detached, since the work below needs both the
            // Activity and the adapter context.
            if (Activity != null && IsAdded)
            {
                Activity.RunOnUiThread(() =>
                {
                    // Each report type becomes an id/name pair, and Distinct compares them with
                    // IssueReportCategory's own equality. With types in "Roads", "Lights" and
                    // "Roads", the list is ordered Lights then Roads. A null ViewModel or
                    // IssueReportTypes makes the result null, not empty.
                    _uniqueCategories = ViewModel?.IssueReportTypes?.Select(n => new IssueReportCategory { CategoryId = n.ReportTypeCategoryId , CategoryType = n.ReportTypeCategory}).Distinct().OrderBy(n => n.CategoryType).ToList();

                    if (_uniqueCategories != null)
                    {
                        _reportCategoryRecyclerAdapter = new ReportCategoryRecyclerAdapter(Activity, _uniqueCategories, ItemClicked);
                        _reportCategoryRecyclerView.SetAdapter(_reportCategoryRecyclerAdapter);
                        _reportCategoryRecyclerView.SetLayoutManager(_reportCategoryRecyclerViewLayoutManager);
                    }
                    ;
                });
            }
        }

        /// <summary>
        /// selectedCategory is the category name, not its id, so both the tracking lookup and the
        /// type filter below match on CategoryType text.
        /// </summary>
        private void ItemClicked(string selectedCategory)
        {
            //Send a tracking event
            if (_deviceManager.IsOnline)
            {
                // Every unique category whose name equals the tap sends its own event, so one tap
                // sends one event per matching id.
                _uniqueCategories.ForEach(c =>
                {
                    if (selectedCategory == c.CategoryType)
                        _trackingService.SendTrackableActionToServerNoWait(TrackableObjectType.IssueReportTrackingId, ViewModel.IssueReport.TrackingId, "UPDATE_REPORT_CATEGORY", TrackableObjectType.IssueReportCategory, c.CategoryId);
                });
            }
            
            // Collects the type names in the chosen category, sorted ascending, as the list for
            // the next screen.
            var reportTypes = ViewModel.IssueReportTypes.Where(n => n.ReportTypeCategory == selectedCategory).Select(n => n.ReportType).OrderBy(n => n).ToList();
            var transaction = FragmentManager.BeginTransaction();
            transaction.Replace(Resource.Id.reportProgressFrameLayout, new ReportTypesFragment(selectedCategory, reportTypes),
                "ReportTypesFragmentTag");
            // Putting the replacement on the back stack lets Back return to this category list.
            transaction.AddToBackStack(null);
            transaction.Commit();
        }
    }
}
