/*
 * Lists the report types of one category and passes the one the user taps to the hosting
 * ReportTypeSelectionActivity. The category and its list normally come in through the two-argument
 * constructor. When the fragment is rebuilt through the parameterless constructor, OnCreate reads
 * both back from the saved bundle. OnSaveInstanceState fills that bundle with the category string
 * and a byte array made from the list. OnCreateView builds the list and sets the action bar title.
 * ItemClicked sends the stored category together with the tapped type to the activity.
 */
using System;
using System.Collections.Generic;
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
using System.Collections;
using Android.Graphics;
using AndroidX.AppCompat.App;
using Selvavan.Antenno.Mobile.AndroidApp.Activities;
using Selvavan.Antenno.Mobile.AndroidApp.Adapters;
using Selvavan.Antenno.Mobile.Shared.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;
using Selvavan.Antenno.Mobile.Shared.Utilities.Extensions;
using Exception = System.Exception;

namespace Selvavan.Antenno.Mobile.AndroidApp.Fragments.Reports
{
    public class ReportTypesFragment : AndroidX.Fragment.App.Fragment
    {
        private CoordinatorLayout _reportTypesCoordinatorLayout;
        private RecyclerView _reportTypesRecyclerView;
        private ReportTypesRecyclerAdapter _reportTypesRecyclerAdapter;
        private RecyclerView.LayoutManager _reportTypesRecyclerViewLayoutManager;

        private string _selectedReportCategory;
        private IList<string> _reportTypes;

        /// <summary>
        /// Leaves the category null, which OnCreate treats as the sign to restore state from the
        /// saved bundle; the empty list remains if nothing can be restored.
        /// </summary>
        public ReportTypesFragment()
        {
            _selectedReportCategory = null;
            _reportTypes = new List<string>();
        }
        /// <summary>
        /// Keeps the caller's list by reference rather than copying it.
        /// </summary>
        public ReportTypesFragment(string selectedReportCategory, IList<string> reportTypes)
        {
            _selectedReportCategory = selectedReportCategory;
            _reportTypes = reportTypes;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // On this path the bundle is read without a null check, so a fragment built with the
            // parameterless constructor needs saved state to exist.
            if (_selectedReportCategory == null)
            {
                _selectedReportCategory = savedInstanceState.GetString("SelectedReportCategoryBundleKey", null);
                // The bytes are turned back into an object and cast with as; anything that is not
                // an IList<string> becomes null, and the empty list from the constructor is kept.
                var availableReportTypes = savedInstanceState.GetByteArray("AvailableReportTypesForCategoryBundleKey").ToObject() as IList<string>;
                if (availableReportTypes != null)
                {
                    _reportTypes = availableReportTypes;
                }
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var rootView = inflater.Inflate(Resource.Layout.report_types_fragment, container, false);
            
            _reportTypesCoordinatorLayout = rootView.FindViewById<CoordinatorLayout>(Resource.Id.reportTypesCoordinatorLayout);
            _reportTypesRecyclerView = rootView.FindViewById<RecyclerView>(Resource.Id.reportTypesRecyclerView);
            // Vertical, non-reversed layout; it is attached to the recycler in UpdateView, after
            // the adapter.
            _reportTypesRecyclerViewLayoutManager = new LinearLayoutManager(Activity, LinearLayoutManager.Vertical, false);
            ((AppCompatActivity)Activity).SupportActionBar.Title = "Choose a report type";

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

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            // These two keys must match the strings read back in OnCreate, or restore silently
            // yields a null category and an empty list.
            outState.PutString("SelectedReportCategoryBundleKey", _selectedReportCategory);
            // The list is stored as bytes because a bundle has no entry type for an arbitrary
            // IList<string>; OnCreate reverses this with ToObject.
            var serialisedAvailableReportTypes = _reportTypes.ToByteArray();
            outState.PutByteArray("AvailableReportTypesForCategoryBundleKey", serialisedAvailableReportTypes);
        }

        private void UpdateView()
        {
            Activity.RunOnUiThread(() =>
            {
                // The as cast gives the adapter null if the host is not an AppCompatActivity.
                _reportTypesRecyclerAdapter = new ReportTypesRecyclerAdapter(Activity as AppCompatActivity, _reportTypes, ItemClicked);
                _reportTypesRecyclerView.SetAdapter(_reportTypesRecyclerAdapter);
                _reportTypesRecyclerView.SetLayoutManager(_reportTypesRecyclerViewLayoutManager);
            });
        }

        private void ItemClicked(string selectedReportType)
        {
            // Writes a console trace of the category and type on every tap.
            Console.WriteLine("Report Types Item clicked: " + _selectedReportCategory + " - " + selectedReportType);
            
            // A direct cast: any host other than ReportTypeSelectionActivity throws here, and the
            // null-conditional call below only guards against a null Activity.
            var reportTypeSelectionActivity = (ReportTypeSelectionActivity)Activity;
            reportTypeSelectionActivity?.UpdateSelectedReportType(_selectedReportCategory, selectedReportType);
        }
    }
}
