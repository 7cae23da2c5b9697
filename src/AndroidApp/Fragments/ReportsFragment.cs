/*
 * Shows the user's issue reports, or one of several empty-state messages, and decides whether the
 * add-place button and the add-report button are shown and enabled. OnCreateView binds the views
 * and queues LoadReportTypes on the thread pool. That method fills _availableReportTypes, which
 * the click handlers and the view updates all read, and then calls UpdateView. OnResume subscribes
 * to view-model changes, loads data, registers a local receiver for new responses and fetches
 * missed responses; OnPause undoes the subscription and the registration. UpdateView picks the
 * visible state and ends with UpdateNoNetworkView, which applies the connectivity and app-version
 * rules to the banner and buttons.
 */
using _Microsoft.Android.Resource.Designer;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using AndroidX.AppCompat.App;
using AndroidX.CoordinatorLayout.Widget;
using AndroidX.Core.Content;
using Selvavan.Antenno.Mobile.AndroidApp.Activities;
using Selvavan.Antenno.Mobile.AndroidApp.Adapters;
using AndroidX.RecyclerView.Widget;
using Selvavan.Antenno.Mobile.AndroidApp.Helpers;
using Android.Graphics;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Domain.Models;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Managers;
using Selvavan.Antenno.Mobile.Shared.Interfaces.ViewModels;
using Selvavan.Antenno.Mobile.Shared.Types;
using comhub.Shared.Domain.Exceptions;
using Selvavan.Antenno.Mobile.Shared.Utilities.Extensions;
using Android.Util;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Services;
using Selvavan.Antenno.Mobile.Shared.Interfaces.Repository;
using Selvavan.Antenno.Mobile.Shared;
using AndroidX.LocalBroadcastManager.Content;
using IntentKeys = Selvavan.Antenno.Mobile.AndroidApp.Helpers.AndroidConstants;
using ActivityRequestCodes = Selvavan.Antenno.Mobile.AndroidApp.Helpers.AndroidConstants;

namespace Selvavan.Antenno.Mobile.AndroidApp.Fragments
{
    public class ReportsFragment : BaseViewModelFragment<IReportsViewModel>
    {
        #region Controls

        CoordinatorLayout _reportCoordinatorLayout;
        RecyclerView _reportsRecyclerView;
        RecyclerView.LayoutManager _reportsRecyclerViewLayoutManager;
        ReportsRecyclerAdapter _reportsRecyclerAdapter;
        TextView _noReportsTextView1;
        TextView _noReportsTextView2;
        TextView _businessHoursTextView;
        ProgressBar _loadingReportTypesProgressBar;
        Button _addPlaceButton;
        TextView _noNetworkView;
        private BroadcastReceiver _broadCastReceiver;

        #endregion

        #region Class Variables

        Google.Android.Material.FloatingActionButton.FloatingActionButton _addReportFloatingActionButton;
        /// <summary>
        /// Holds null until LoadReportTypes finishes its refresh on a worker thread; UpdateView
        /// treats null as "types not loaded" and shows the no-reports messages without the
        /// add-report button.
        /// </summary>
        List<IIssueReportType> _availableReportTypes;
        IDeviceManager _deviceManager;
        ILoggingManager _loggingManager;
        IIssueReportManager _issueReportManager;
        private View _fragmentView;
        private ITrackingService _trackingService;
        private IIssueReportService _issueReportService;
        private IAntennoRepository _antennoRepository;
        #endregion

        #region LifeCycle

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The base call runs before anything else here; ViewModel, which comes from the base
            // class and is used in OnResume and UpdateView, is not set anywhere in this file.
            base.OnCreateView(inflater, container, savedInstanceState);

            // Services are resolved again each time the view is created, so these fields always
            // refer to whatever BootStrapper returns at that moment.
            _deviceManager = BootStrapper.Resolve<IDeviceManager>();
            _loggingManager = BootStrapper.Resolve<ILoggingManager>();
            _issueReportManager = BootStrapper.Resolve<IIssueReportManager>();
            _trackingService = BootStrapper.Resolve<ITrackingService>();
            _issueReportService = BootStrapper.Resolve<IIssueReportService>();
            _antennoRepository = BootStrapper.Resolve<IAntennoRepository>();

            // attachToRoot is false because the fragment returns the view for the host to attach;
            // passing true would attach it to the container a second time.
            _fragmentView = inflater.Inflate(Resource.Layout.fragment_reports, container, false);
            _reportCoordinatorLayout = _fragmentView.FindViewById<CoordinatorLayout>(Resource.Id.reportCoordinatorLayout);
            _addPlaceButton = _fragmentView.FindViewById<Button>(Resource.Id.addPlaceButton);
            _noReportsTextView1 = _fragmentView.FindViewById<TextView>(Resource.Id.noReportsTextView);
            _noReportsTextView1.Text = Resources.GetString(Resource.String.Reports__CalloutStatus__NoReports);
            _noReportsTextView2 = _fragmentView.FindViewById<TextView>(Resource.Id.noReportsTextView2);
            _noReportsTextView2.Text = Resources.GetString(Resource.String.Reports__CalloutStatus__NoReports2);
            _businessHoursTextView = _fragmentView.FindViewById<TextView>(Resource.Id.businessHoursDetailsTextView);
            _loadingReportTypesProgressBar = _fragmentView.FindViewById<ProgressBar>(Resource.Id.loadingReportTypesProgressBar);
            _reportsRecyclerView = _fragmentView.FindViewById<RecyclerView>(Resource.Id.reportsRecyclerView);
            // The layout manager is only created here; UpdateView attaches it to the RecyclerView
            // when the adapter is first created.
            _reportsRecyclerViewLayoutManager = new LinearLayoutManager(Activity, LinearLayoutManager.Vertical, false);
            _noNetworkView = _fragmentView.FindViewById<TextView>(Resource.Id.noNetworkText);
            _noNetworkView.Text = Resources.GetString(Resource.String.CommonText__NoNetworkText);

            // When the app version is too old, the banner text explains that case instead.
            // UpdateNoNetworkView later shows the banner whenever the device is offline or the
            // version is too old.
            if (_deviceManager.CurrentConfigProfile.AppVersionIsTooOld) {
                _noNetworkView.Text = Resources.GetString(Resource.String.Reports__CalloutStatus__UnsupportedVersionNoNetwork);
            }
            // Opens the add/edit place screen through the host activity, so the result is
            // delivered to the activity. On Lollipop and later it runs with a scene transition; on
            // older versions it starts plainly.
            _addPlaceButton.Click += (sender, args) =>
            {
                Intent addEditPlaceIntent = new Intent(Activity, typeof(AddEditPlaceActivity));

                AndroidHelpers.RunAsBackwardCompatible(() =>
                {
                    ActivityOptions options =
                        ActivityOptions.MakeSceneTransitionAnimation(Activity);
                    Activity.StartActivityForResult(addEditPlaceIntent, ActivityRequestCodes.AddEditPlaceRequestCode, options.ToBundle());
                }, () =>
                {
                    Activity.StartActivityForResult(addEditPlaceIntent, ActivityRequestCodes.AddEditPlaceRequestCode);
                }, BuildVersionCodes.Lollipop);
            };
            // Created once per view. It is registered in OnResume and unregistered in OnPause, not
            // here.
            _broadCastReceiver = new ReportDataChangeBroadcastReceiver(this);
            // Set up FAB to allow user to report an issue
            _addReportFloatingActionButton = _fragmentView.FindViewById<Google.Android.Material.FloatingActionButton.FloatingActionButton>(Resource.Id.addReportFloatingActionButton);
            // Starts disabled so no report can be started before the report types are known;
            // UpdateNoNetworkView enables it once types are loaded or connectivity allows.
            SetAddReportButtonEnabled(false);
            // The report types go to the progress screen as a byte array extra, so that screen
            // does not need to load them again.
            _addReportFloatingActionButton.Click += (sender, args) =>
            {
                Intent reportProgressIntent = new Intent(Activity, typeof(ReportProgressActivity));
                byte[] issueReportTypesArray = _availableReportTypes.ToByteArray();
                reportProgressIntent.PutExtra(IntentKeys.AvailableIssueReportTypesBundleKey, issueReportTypesArray);

                Activity.StartActivityForResult(reportProgressIntent, ActivityRequestCodes.AddEditReportRequestCode);
            };

            // Reload the report types if necessary
            System.Threading.ThreadPool.QueueUserWorkItem(o => LoadReportTypes());

            return _fragmentView;
        }

        /// <summary>
        /// Runs on a thread-pool thread and blocks it with Wait at each step: show the progress
        /// bar, refresh the report types, push the messaging token, update the view, then hide the
        /// progress bar. If any step throws, the remaining steps are skipped, including hiding the
        /// progress bar, and the exception is only logged.
        /// </summary>
        private void LoadReportTypes()
        {
            try
            {
                Activity.RunOnUiThread(() =>
                {
                    _loadingReportTypesProgressBar.Visibility = ViewStates.Visible;
                });
                // Wait wraps any failure in an AggregateException, which the general catch below
                // handles.
                var task = _issueReportManager.RefreshReportTypesIfNecessary();
                task.Wait();
                _availableReportTypes = task.Result;
                // Because this runs before UpdateView, a failure here leaves the new report types
                // stored but not yet shown until the next view-model change calls UpdateView.
                var task2 = AndroidDeviceRegistrationManager.UpdateMessagingTokenToServer();
                task2.Wait();

                // Called from the worker thread; UpdateView moves its view changes onto the UI
                // thread itself.
                UpdateView();
                Activity.RunOnUiThread(() =>
                {
                    _loadingReportTypesProgressBar.Visibility = ViewStates.Gone;
                });
            }
            catch (Exception e)
            {
                Log.Error("ReportsFragments",
                    "Exception get caught in ReportsFragments:LoadReportTypes, exception detail: " + e.ToString());
            }


        }

        /// <summary>
        /// The order is title, connectivity check, event subscription, data load, receiver
        /// registration, then background response fetch. Subscribing before LoadViewModelData lets
        /// a change event raised by the load reach UpdateView.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();

            // The cast throws if the fragment is hosted by an activity other than LandingActivity.
            if (Activity != null && this.IsAdded)
            {
                ((LandingActivity)this.Activity).SupportActionBar.SetTitle(Resource.String.Reports__CalloutStatus__YourReports);
            }

            DoRecheckConnectivity();

            // Paired with the removal in OnPause, so each resume adds exactly one handler.
            ViewModel.OnViewModelDataChanged += OnViewModelDataChanged;
            ViewModel.LoadViewModelData();
            RegisterDataChangeBroadCastReceiver();
            GetUnreceivedResponses();
        }

        public override void OnPause()
        {
            base.OnPause();

            ViewModel.OnViewModelDataChanged -= OnViewModelDataChanged;
            UnregisterDataChangeBroadCastReceiver();
       
        }
        /// <summary>
        /// Guards against registering the same receiver twice if
        /// RegisterDataChangeBroadCastReceiver runs more than once without a pause in between.
        /// </summary>
        private bool _isReceiverRegistered { get; set; }

        private void RegisterDataChangeBroadCastReceiver()
        {
            
            if (!_isReceiverRegistered)
            {
                // The action string has to match the one used by whoever sends the local
                // broadcast; otherwise OnReceive never fires.
                var intentFilter = new IntentFilter("NewResponseReceived");
                LocalBroadcastManager
                    .GetInstance(this.Context)
                    .RegisterReceiver(_broadCastReceiver,
                        intentFilter);
                _isReceiverRegistered = true;
            }
           
        }

        /// <summary>
        /// Unregisters without checking the flag and then clears it, so the next OnResume registers
        /// again.
        /// </summary>
        private void UnregisterDataChangeBroadCastReceiver()
        {
            LocalBroadcastManager
                .GetInstance(this.Context)
                .UnregisterReceiver(_broadCastReceiver);
            _isReceiverRegistered = false;
        }
        /// <summary>
        /// Holds a reference to its fragment and, on any broadcast it receives, reloads the view
        /// model, which raises OnViewModelDataChanged and so reaches UpdateView.
        /// </summary>
        public class ReportDataChangeBroadcastReceiver : BroadcastReceiver
        {
            private ReportsFragment parent;
            public ReportDataChangeBroadcastReceiver(ReportsFragment parentFragment)
            {
                this.parent = parentFragment;
            }
            public override void OnReceive(Context context, Intent intent)
            {
                // The reload is started and not awaited, so OnReceive returns right away.
                parent.ViewModel.LoadViewModelData();
            }
        }
        #endregion

        #region Event Handlers

        private void OnViewModelDataChanged(object sender, EventArgs eventArgs)
        {
            UpdateView();
        }

        #endregion

        #region Other Methods

        /// <summary>
        /// Task.Run moves the async place check off the caller, and Wait blocks the caller until it
        /// completes, so placesExist holds the real result before the branches run. placesExist
        /// stays true only if the check returns true.
        /// </summary>
        void UpdateView()
        {
            // Check places, reports and list of issue report type to find out what to show
            bool placesExist = true;

            var task = Task.Run(async () =>
            {
                placesExist = await ViewModel.CheckIfAnyPlaceExist();
            });
            task.Wait();

            // Skips all view changes when the fragment is detached, because Resources and the
            // views are not usable then.
            if (Activity != null && this.IsAdded)
            {
                Activity.RunOnUiThread(() =>
                {
                    // Branches are checked in priority order: no places, then report types not
                    // loaded, then reports present, then no reports. The first two branches change
                    // only texts and the two buttons and leave the visibility of the text views
                    // and the list as earlier calls set them.
                    try { 
                    if (!placesExist)
                    {
                        _noReportsTextView1.Text = Resources.GetString(Resource.String.Reports__CalloutStatus__ZeroPlaces);
                        _noReportsTextView2.Text = Resources.GetString(Resource.String.Reports__CalloutStatus__ZeroPlaces2);
                        _addPlaceButton.Visibility = ViewStates.Visible;
                        _addReportFloatingActionButton.Visibility = ViewStates.Gone;
                    }
                    else if (_availableReportTypes == null)
                    {
                        _noReportsTextView1.Text = Resources.GetString(Resource.String.Reports__CalloutStatus__NoReports);
                        _noReportsTextView2.Text = Resources.GetString(Resource.String.Reports__CalloutStatus__NoReports2);
                        _addPlaceButton.Visibility = ViewStates.Gone;
                        _addReportFloatingActionButton.Visibility = ViewStates.Gone;
                    }
                    else if (ViewModel.AllReports != null && ViewModel.AllReports.Count > 0)
                    {
                        // The adapter is created the first time reports exist, and the layout
                        // manager is attached with it; later calls only pass the new list to
                        // UpdateDataSet.
                        if (_reportsRecyclerAdapter == null)
                        {
                                _reportsRecyclerAdapter = new ReportsRecyclerAdapter(Activity, _fragmentView,
                                    ViewModel.AllReports,
                                    ReportsRecyclerViewOnItemClick, ReportsRecyclerViewOnItemDelete);
                            _reportsRecyclerView.SetAdapter(_reportsRecyclerAdapter);
                            _reportsRecyclerView.SetLayoutManager(_reportsRecyclerViewLayoutManager);
                        }
                        else
                        {
                            _reportsRecyclerAdapter.UpdateDataSet(ViewModel.AllReports);
                        }

                        _noReportsTextView1.Visibility = ViewStates.Gone;
                        _noReportsTextView2.Visibility = ViewStates.Gone;
                        _businessHoursTextView.Visibility = ViewStates.Gone;
                        _reportsRecyclerView.Visibility = ViewStates.Visible;
                        _addReportFloatingActionButton.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        // Example: with three report types and zero reports, the
                        // out-of-business-hours texts appear and the add-report button is visible;
                        // with an empty type list, the unsupported-version texts appear and the
                        // button is hidden.
                        if ((_availableReportTypes != null && _availableReportTypes.Count > 0))
                        {
                            _noReportsTextView1.Text = Resources.GetString(Resource.String.Reports__CalloutStatus__OutOfBusinessHours);
                            _noReportsTextView2.Text = Resources.GetString(Resource.String.Reports__CalloutStatus__OutOfBusinessHours2);
                            _businessHoursTextView.Text = Resources.GetString(Resource.String.Reports__CalloutStatus__BusinessHoursDetails);

                            _addReportFloatingActionButton.Visibility = ViewStates.Visible;
                        }
                        else
                        {
                            _noReportsTextView1.Text = Resources.GetString(Resource.String.Reports__CalloutStatus__UnsupportedVersion);
                            _noReportsTextView2.Text = Resources.GetString(Resource.String.Reports__CalloutStatus__UnsupportedVersion2);
                            _addReportFloatingActionButton.Visibility = ViewStates.Gone;
                        }

                        _addPlaceButton.Visibility = ViewStates.Gone;
                        _reportsRecyclerView.Visibility = ViewStates.Gone;
                        _noReportsTextView1.Visibility = ViewStates.Visible;
                        _noReportsTextView2.Visibility = ViewStates.Visible;
                        _businessHoursTextView.Visibility = ViewStates.Visible;
                    }

                    // Runs last so the connectivity rules can override the button state set by the
                    // branches above; it posts its own UI-thread work.
                    UpdateNoNetworkView();
                    }
                    catch (Exception ex)
                    {
                        // Any exception from the view changes is logged, and the rest of this
                        // update is dropped.
                        _loggingManager.Log( "ReportsFragment", ex,
                            "Exception caught in ReportsFragment.UpdateView");
                    }
                });
            }
        }

        /// <summary>
        /// Margins are in pixels: right 60 and bottom 60 when online, and bottom 300 when offline
        /// or the app version is too old.
        /// </summary>
        void UpdateAddReportButtonLayout(bool isOnline)
        {
            CoordinatorLayout.LayoutParams lp = (CoordinatorLayout.LayoutParams)_addReportFloatingActionButton.LayoutParameters;

            if (isOnline)
                lp.SetMargins(0, 0, 60, 60);
            else
                lp.SetMargins(0, 0, 60, 300);

            _addReportFloatingActionButton.LayoutParameters = lp;
        }

        /// <summary>
        /// The Enabled flag is always set. The alpha (0.5 when disabled) and the matching selector
        /// drawable are applied only when the fragment is attached, because the drawable lookup
        /// needs the activity.
        /// </summary>
        private void SetAddReportButtonEnabled(bool enabled)
        {
            _addReportFloatingActionButton.Enabled = enabled;
            if (Activity != null && this.IsAdded)
            {
                float alpha = 1f;
                int drawableId = Resource.Drawable.fab_button_selector;
                if (!enabled)
                {
                    alpha = 0.5f;
                    drawableId = Resource.Drawable.fab_button_selector_disabled;
                }

                _addReportFloatingActionButton.Alpha = alpha;
                _addReportFloatingActionButton.SetImageDrawable(ContextCompat.GetDrawable(Activity, drawableId));
            }
        }

        /// <summary>
        /// Draft reports open the progress screen so they can be edited; other reports open the
        /// submitted-report screen, each with its own request code. Both get the report types and
        /// the report id. The flags clear the task, and both version branches start the activity
        /// the same way.
        /// </summary>
        private void ReportsRecyclerViewOnItemClick(string issueReportId)
        {
            Intent reportItemIntent = null;
            int requestCode = 0;

            // GetReport's result is used directly here, unlike in the delete path, which checks it
            // for null.
            if (ViewModel.GetReport(issueReportId).IsDraft)
            {
                reportItemIntent = new Intent(Activity, typeof(ReportProgressActivity));
                requestCode = ActivityRequestCodes.AddEditReportRequestCode;
            }
            else
            {
                reportItemIntent = new Intent(Activity, typeof(SubmittedReportActivity));
                requestCode = ActivityRequestCodes.SubmittedReportRequestCode;
            }

            if (reportItemIntent != null)
            {
                byte[] issueReportTypesArray = _availableReportTypes.ToByteArray();
                reportItemIntent.PutExtra(IntentKeys.AvailableIssueReportTypesBundleKey, issueReportTypesArray);
                reportItemIntent.PutExtra(IntentKeys.IssueReportIdBundleKey, issueReportId);

                reportItemIntent.AddFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTop | ActivityFlags.ClearTask);

                AndroidHelpers.RunAsBackwardCompatible(() =>
                {
                    Activity.StartActivityForResult(reportItemIntent, requestCode);
                }, () =>
                {
                    Activity.StartActivityForResult(reportItemIntent, requestCode);
                }, BuildVersionCodes.Lollipop);
            }
        }

        /// <summary>
        /// Deletes a draft report
        /// </summary>
        /// <param name="issueReportId"></param>
        private void ReportsRecyclerViewOnItemDelete(string issueReportId)
        {
            // Deleting is offered only when the device is online and the app version is supported;
            // otherwise the tap does nothing and gives no feedback.
            if (_deviceManager.IsOnline && !_deviceManager.CurrentConfigProfile.AppVersionIsTooOld)
            {
                try
                {
                    var report = ViewModel.GetReport(issueReportId);
                    if (report != null)
                    {
                        // The dialog asks for confirmation, with a different message for drafts
                        // than for submitted reports.
                        AndroidX.AppCompat.App.AlertDialog.Builder alert = new AndroidX.AppCompat.App.AlertDialog.Builder(this.Context);
                        if (report.IsDraft)
                        {
                            alert.SetMessage("You haven't sent this report yet. Are you sure you want to delete it?");
                        }
                        else
                        {
                            alert.SetMessage("Delete this report?");
                        }

                        // Only DELETE goes on to the deletion; CANCEL just closes the dialog.
                        alert.SetPositiveButton("DELETE",
                            (senderAlert, args) => {
                                
                                DeleteReportRefreshAndToast(issueReportId);
                            });
                        alert.SetNegativeButton("CANCEL",
                            (senderAlert, args) => {
                            });
                        var Dialog = alert.Create();
                        Dialog.Show();
                        
                    }
                }
                catch (Exception ex)
                {
                BootStrapper.Resolve<ILoggingManager>().Log(
                            "Exception caught in ReportsFragment.ReportsRecyclerViewOnItemDelete", ex);
                }
            }
        }
        /// <summary>
        /// Checks the report, connectivity and app version again because they may have changed
        /// while the dialog was open. The success and failure callbacks both refresh the view and
        /// show the returned message in a long snackbar.
        /// </summary>
        private void DeleteReportRefreshAndToast(string issueReportId)
        {
            var issueReport = ViewModel.AllReports.FirstOrDefault(n => n.IssueReportId == issueReportId);
            if (issueReport != null && _deviceManager.IsOnline && !_deviceManager.CurrentConfigProfile.AppVersionIsTooOld)
            {

                ViewModel.DeleteReport(issueReportId, msg => {
                    UpdateView();
                    AndroidHelpers.ShowSnackBar(_reportCoordinatorLayout,
                        msg, Google.Android.Material.Snackbar.Snackbar.LengthLong, GetType().Name,
                        MethodBase.GetCurrentMethod().Name);

                }, msg => {
                    UpdateView();
                    AndroidHelpers.ShowSnackBar(_reportCoordinatorLayout,
                        msg, Google.Android.Material.Snackbar.Snackbar.LengthLong, GetType().Name,
                        MethodBase.GetCurrentMethod().Name);

                });
            }
        }
        /// <summary>
        /// The connectivity recheck runs on a worker thread, and the banner is refreshed after it;
        /// UpdateNoNetworkView moves that work onto the UI thread.
        /// </summary>
        private void DoRecheckConnectivity()
        {
            System.Threading.ThreadPool.QueueUserWorkItem(o =>
            {
                _deviceManager.RecheckConnectivity();
                UpdateNoNetworkView();
            });
        }

        /// <summary>
        /// Fetches and stores missed report responses, then reloads the view model so the list
        /// reflects them. ApiConnectionException is ignored without logging, and other failures are
        /// logged as warnings.
        /// </summary>
        private void GetUnreceivedResponses()
        {
            System.Threading.ThreadPool.QueueUserWorkItem(async o =>
            {
                try
                {
                        await  _issueReportManager.GetAndSaveIssueReportResponses();
                        await ViewModel.LoadViewModelData();                   
                }
                catch (ApiConnectionException ) { }
                catch (Exception e)
                {
                    BootStrapper.Resolve<ILoggingManager>().Log("ReportsFragment",
                            "Exception in GetUnreceivedResponses: "+e.Message, LogLevel.Warn);
                }
            });
        }

        /// <summary>
        /// The app counts as usable only when it is online and its version is supported; a too-old
        /// version takes the offline path even with a network.
        /// </summary>
        private void UpdateNoNetworkView()
        {
            if (Activity != null && this.IsAdded)
            {
                Activity.RunOnUiThread(() =>
                {
                    if (_deviceManager.IsOnline && !_deviceManager.CurrentConfigProfile.AppVersionIsTooOld)
                    {
                        _noNetworkView.Visibility = ViewStates.Gone;
                        // A null list gives a null count, and the comparison is then false, so the
                        // button stays disabled until the report types arrive.
                        SetAddReportButtonEnabled(_availableReportTypes?.Count > 0);
                        UpdateAddReportButtonLayout(true);

                        // The add-place button's enabled state and color change only while it is
                        // visible; a hidden button keeps its previous state.
                        if (_addPlaceButton.Visibility == ViewStates.Visible)
                        {
                            _addPlaceButton.Enabled = true;
                            _addPlaceButton.SetBackgroundColor(new Color(ContextCompat.GetColor(
                                Application.Context,
                                Resource.Color.COMPONENT_PRIMARY)));
                        }
                    }
                    else
                    {
                        // Offline with cached report types, the banner switches to the offline
                        // last-updated text and reports can still be started. Without types, the
                        // banner keeps its earlier text and the button is disabled.
                        if (_availableReportTypes != null && _availableReportTypes.Count > 0)
                        {
                            _noNetworkView.Visibility = ViewStates.Visible;
                            // This text is not reset when the device comes back online; the banner
                            // is only hidden then.
                            _noNetworkView.Text = Resources.GetString(Resource.String.Reports__CalloutStatus__OfflineLastUpdatedListTypes);
                            SetAddReportButtonEnabled(true);
                        }
                        else
                        {
                            _noNetworkView.Visibility = ViewStates.Visible;

                            SetAddReportButtonEnabled(false);
                        }

                        // The bottom margin is raised while the banner is visible.
                        UpdateAddReportButtonLayout(false);

                        if (_addPlaceButton.Visibility == ViewStates.Visible)
                        {
                            _addPlaceButton.Enabled = false;
                            _addPlaceButton.SetBackgroundColor(Color.LightGray);
                        }
                    }
                });
            }
        }
        #endregion
    }
}
